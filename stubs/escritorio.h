/*
 * Stand-in for the Windows desktop, not Windows: the windows and the queued mouse events that
 * libuser32.so (user32.c) and the game stand-in (gmneo.c) share through one mapped file, named by
 * IXVAREL_ESCRITORIO (default /tmp/ixvarel-escritorio). A handle is a slot's index plus one. A
 * top-level window's rect is in screen coordinates, a child's in its parent's client coordinates.
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <stdlib.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <unistd.h>

#define WS_BORDER 0x800000u
#define WS_DLGFRAME 0x400000u
#define WS_CAPTION (WS_BORDER | WS_DLGFRAME)
#define WS_THICKFRAME 0x40000u
#define WS_OVERLAPPEDWINDOW 0xCF0000u
#define BORDE 8   // cualquier borde
#define TITULO 23 // barra de título
#define MAXV 64
#define MAXE 64

typedef struct { int L, T, R, B; } RECT;
typedef struct { int usada, pid, duena, padre, visible, min, max; unsigned estilo, exEstilo; RECT r; } Ventana;
typedef struct { int msg, x, y; } Evento;
typedef struct { Ventana v[MAXV]; unsigned escritos; Evento ev[MAXE]; } Escritorio;

static Escritorio *E;
static int fdE = -1;
static pthread_mutex_t cerrojo = PTHREAD_MUTEX_INITIALIZER;

// Maps the desktop on first use and locks it against the other threads and processes.
static void Abrir(void)
{
    pthread_mutex_lock(&cerrojo);
    if (!E)
    {
        const char *ruta = getenv("IXVAREL_ESCRITORIO");
        fdE = open(ruta ? ruta : "/tmp/ixvarel-escritorio", O_RDWR | O_CREAT, 0666);
        if (fdE < 0 || ftruncate(fdE, sizeof *E) < 0) abort();
        E = mmap(0, sizeof *E, PROT_READ | PROT_WRITE, MAP_SHARED, fdE, 0);
    }
    flock(fdE, LOCK_EX);
}
static void Soltar(void) { flock(fdE, LOCK_UN); pthread_mutex_unlock(&cerrojo); }

// Null for no window, a free slot, or a window whose process has ended.
static Ventana *Ven(intptr_t h)
{
    if (h < 1 || h > MAXV || !E->v[h - 1].usada) return 0;
    Ventana *v = &E->v[h - 1];
    return kill(v->pid, 0) == 0 || errno == EPERM ? v : 0;
}

// The frame follows the style: a border for any frame bit, a caption when WS_CAPTION is whole.
static int Borde(unsigned e) { return e & (WS_CAPTION | WS_THICKFRAME) ? BORDE : 0; }
static int Titulo(unsigned e) { return (e & WS_CAPTION) == WS_CAPTION ? TITULO : 0; }

static RECT Cliente(intptr_t h);
static RECT EnPantalla(intptr_t h)
{
    Ventana *v = Ven(h); RECT r = v->r;
    if (Ven(v->padre)) { RECT c = Cliente(v->padre); r.L += c.L; r.T += c.T; r.R += c.L; r.B += c.T; }
    return r;
}
// Client area in screen coordinates.
static RECT Cliente(intptr_t h)
{
    RECT r = EnPantalla(h); unsigned e = Ven(h)->estilo; int b = Borde(e);
    r.L += b; r.T += b + Titulo(e); r.R -= b; r.B -= b;
    return r;
}
