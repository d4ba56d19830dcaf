/*
 * Stand-in for user32.dll, not Windows: the entries that ixvarel.cs imports, served from the shared
 * desktop of escritorio.h. One monitor, 1920x1080, work area 0,0 to 1920,1040. The low-level mouse
 * hook gets the events that the game stand-in queues, on a thread of its own.
 */
#include <stdint.h>
#include <time.h>
#include "escritorio.h"

typedef struct { int x, y; } POINT;
typedef struct { int cb; RECT mon, work; unsigned flags; } MONITORINFO;
typedef struct { POINT pt; unsigned data, flags, time; uintptr_t extra; } MSLL;
typedef int (*EnumProc)(intptr_t h, intptr_t l);
typedef intptr_t (*HookProc)(int code, intptr_t wp, intptr_t lp);

int EnumWindows(EnumProc cb, intptr_t l)
{
    intptr_t hs[MAXV]; int n = 0;
    Abrir();
    for (intptr_t h = 1; h <= MAXV; h++) if (Ven(h) && !Ven(h)->padre) hs[n++] = h;
    Soltar();
    // The callback runs unlocked, since it calls back in here.
    for (int i = 0; i < n; i++) if (!cb(hs[i], l)) break;
    return 1;
}

unsigned GetWindowThreadProcessId(intptr_t h, unsigned *pid)
{
    Abrir(); Ventana *v = Ven(h); *pid = v ? v->pid : 0; Soltar();
    return *pid;
}

int IsWindowVisible(intptr_t h) { Abrir(); Ventana *v = Ven(h); int r = v && v->visible; Soltar(); return r; }
int IsIconic(intptr_t h) { Abrir(); Ventana *v = Ven(h); int r = v && v->min; Soltar(); return r; }
int IsZoomed(intptr_t h) { Abrir(); Ventana *v = Ven(h); int r = v && v->max; Soltar(); return r; }

intptr_t GetWindow(intptr_t h, unsigned cmd)
{
    Abrir(); Ventana *v = Ven(h); intptr_t r = v && cmd == 4 /*GW_OWNER*/ ? v->duena : 0; Soltar();
    return r;
}

int GetWindowLong(intptr_t h, int i)
{
    Abrir(); Ventana *v = Ven(h); int r = !v ? 0 : i == -16 ? (int)v->estilo : i == -20 ? (int)v->exEstilo : 0; Soltar();
    return r;
}

int SetWindowLong(intptr_t h, int i, int nuevo)
{
    Abrir(); Ventana *v = Ven(h); unsigned *c = !v ? 0 : i == -16 ? &v->estilo : i == -20 ? &v->exEstilo : 0;
    int ant = c ? (int)*c : 0;
    if (c) *c = (unsigned)nuevo;
    Soltar();
    return ant;
}

int GetWindowRect(intptr_t h, RECT *r)
{
    Abrir(); int ok = Ven(h) != 0; if (ok) *r = EnPantalla(h); Soltar();
    return ok;
}

int GetClientRect(intptr_t h, RECT *r)
{
    Abrir(); int ok = Ven(h) != 0;
    if (ok) { RECT c = Cliente(h); r->L = r->T = 0; r->R = c.R - c.L; r->B = c.B - c.T; }
    Soltar();
    return ok;
}

int ClientToScreen(intptr_t h, POINT *p)
{
    Abrir(); int ok = Ven(h) != 0;
    if (ok) { RECT c = Cliente(h); p->x += c.L; p->y += c.T; }
    Soltar();
    return ok;
}

int SetWindowPos(intptr_t h, intptr_t despues, int x, int y, int w, int alto, unsigned f)
{
    Abrir(); Ventana *v = Ven(h);
    if (v)
    {
        if (f & 1 /*NOSIZE*/) { w = v->r.R - v->r.L; alto = v->r.B - v->r.T; }
        if (f & 2 /*NOMOVE*/) { x = v->r.L; y = v->r.T; }
        v->r = (RECT){ x, y, x + w, y + alto };
    }
    Soltar();
    return v != 0;
}

intptr_t MonitorFromWindow(intptr_t h, unsigned f) { return 1; }

int GetMonitorInfo(intptr_t m, MONITORINFO *mi)
{
    mi->mon = (RECT){ 0, 0, 1920, 1080 }; mi->work = (RECT){ 0, 0, 1920, 1040 }; mi->flags = 1;
    return m == 1;
}

int SetProcessDPIAware(void) { return 1; }

static int Dentro(RECT r, POINT p) { return p.x >= r.L && p.x < r.R && p.y >= r.T && p.y < r.B; }

// Deepest visible window under p, below h (0 for the desktop).
static intptr_t Hondo(intptr_t h, POINT p)
{
    if (h && !Dentro(Cliente(h), p)) return h;
    for (intptr_t c = 1; c <= MAXV; c++)
    {
        Ventana *v = Ven(c);
        if (v && v->padre == h && v->visible && Dentro(EnPantalla(c), p)) return Hondo(c, p);
    }
    return h;
}

intptr_t WindowFromPoint(POINT p) { Abrir(); intptr_t r = Hondo(0, p); Soltar(); return r; }

// Only GA_ROOT is served: the top-level window above h.
intptr_t GetAncestor(intptr_t h, unsigned f)
{
    Abrir();
    if (f != 2) h = 0;
    while (Ven(h) && Ven(Ven(h)->padre)) h = Ven(h)->padre;
    Soltar();
    return Ven(h) ? h : 0;
}

static HookProc gancho;
static volatile int activo;
static pthread_t hilo;

// Hands each mouse event queued after the hook was set to the hook, in order.
static void *Entregar(void *arg)
{
    Abrir(); unsigned leidos = E->escritos; Soltar();
    while (activo)
    {
        Evento ev; int hay = 0;
        Abrir();
        if (E->escritos - leidos > MAXE) leidos = E->escritos - MAXE;
        if (leidos != E->escritos) { ev = E->ev[leidos++ % MAXE]; hay = 1; }
        Soltar();
        if (!hay) { usleep(2000); continue; }
        struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t);
        MSLL s = { { ev.x, ev.y }, 0, 0, (unsigned)(t.tv_sec * 1000 + t.tv_nsec / 1000000), 0 };
        gancho(0, ev.msg, (intptr_t)&s);
    }
    return 0;
}

intptr_t SetWindowsHookEx(int id, HookProc fn, intptr_t mod, unsigned hilo_)
{
    if (id != 14 /*WH_MOUSE_LL*/ || activo) return 0;
    gancho = fn; activo = 1;
    if (pthread_create(&hilo, 0, Entregar, 0)) { activo = 0; return 0; }
    return 1;
}

int UnhookWindowsHookEx(intptr_t h)
{
    if (h != 1 || !activo) return 0;
    activo = 0; pthread_join(hilo, 0);
    return 1;
}

intptr_t CallNextHookEx(intptr_t h, int code, intptr_t wp, intptr_t lp) { return 0; }
