/*
 * Stand-in for kernel32.dll, not Windows: GetModuleHandle alone, which gives the running program's
 * handle whatever the name; the user32 stand-in's hook does not use it.
 */
#include <dlfcn.h>

void *GetModuleHandle(const char *n) { return dlopen(0, RTLD_LAZY); }
