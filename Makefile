# make: the program and the stand-ins in bin/; make test: the tests under Xvfb;
# make run [CARPETA=folder]: the program under Xvfb, with the stand-ins beside it.
BIN = bin
CFLAGS = -Wall -O2 -fPIC

all: $(BIN)/IxvaRel.exe $(BIN)/libuser32.so $(BIN)/libkernel32.so $(BIN)/gmneo

$(BIN)/IxvaRel.exe: IxvaRel.csproj src/ixvarel.cs
	dotnet build IxvaRel.csproj -o $(BIN)

$(BIN)/libuser32.so: stubs/user32.c stubs/escritorio.h
	mkdir -p $(BIN) && gcc $(CFLAGS) -shared -o $@ stubs/user32.c -lpthread

$(BIN)/libkernel32.so: stubs/kernel32.c
	mkdir -p $(BIN) && gcc $(CFLAGS) -shared -o $@ stubs/kernel32.c -ldl

$(BIN)/gmneo: stubs/gmneo.c stubs/escritorio.h
	mkdir -p $(BIN) && gcc $(CFLAGS) -o $@ stubs/gmneo.c

test: all
	xvfb-run -a dotnet test tests

# Mono maps kernel32.dll to its own entries; preloaded, the stand-in's GetModuleHandle is found there.
run: all
	xvfb-run -a env LD_PRELOAD=$(CURDIR)/$(BIN)/libkernel32.so mono $(BIN)/IxvaRel.exe $(CARPETA)

.PHONY: all test run
