/*
 * Stand-in for the game gmneo and the player's mouse, not the game. It registers, in the desktop of
 * escritorio.h, a hidden window, a splash owned by its main window, then the framed main window
 * with one child over its client area. It prints "ventana L T R B estilo XXXXXXXX" for the main
 * window at start and whenever its rect or style changes, and reads commands on standard input:
 *   tam W H | marco | min | max | restaurar | baja X Y | mueve X Y | suelta X Y | salir
 * Started as: gmneo [x y ancho alto [estilo]]   (client size; default 100 100 1280 720, framed)
 */
#include <poll.h>
#include <stdio.h>
#include <string.h>
#include "escritorio.h"

static int Nueva(int visible, int padre, unsigned estilo, RECT r)
{
    for (intptr_t h = 1; h <= MAXV; h++)
        if (!Ven(h))
        {
            E->v[h - 1] = (Ventana){ 1, getpid(), 0, padre, visible, 0, 0, estilo, 0, r };
            return h;
        }
    abort();
}

// Sizes the main window, at its place, to a client area of w x alto under its style, and the child to match.
static void Tam(int princ, int hijo, int w, int alto)
{
    Ventana *v = &E->v[princ - 1]; unsigned e = v->estilo; int b = Borde(e);
    v->r.R = v->r.L + w + 2 * b; v->r.B = v->r.T + alto + 2 * b + Titulo(e);
    E->v[hijo - 1].r = (RECT){ 0, 0, w, alto };
}

static void Raton(int msg, int x, int y)
{
    E->ev[E->escritos % MAXE] = (Evento){ msg, x, y };
    E->escritos++;
}

int main(int argc, char **argv)
{
    int x = 100, y = 100, w = 1280, alto = 720; unsigned estilo = WS_OVERLAPPEDWINDOW;
    if (argc > 4) { x = atoi(argv[1]); y = atoi(argv[2]); w = atoi(argv[3]); alto = atoi(argv[4]); }
    if (argc > 5) estilo = strtoul(argv[5], 0, 0);
    Abrir();
    Nueva(0, 0, 0, (RECT){ 0, 0, 100, 100 });
    int splash = Nueva(1, 0, 0, (RECT){ 0, 0, 300, 200 });
    int princ = Nueva(1, 0, estilo, (RECT){ x, y, x, y });
    int hijo = Nueva(1, princ, 0x40000000 /*WS_CHILD*/, (RECT){ 0 });
    E->v[splash - 1].duena = princ;
    Tam(princ, hijo, w, alto);
    Soltar();

    char buf[4096]; int n = 0, fin = 0; RECT ant = { 0 }; unsigned estAnt = 0;
    for (int primera = 1; !fin; primera = 0)
    {
        Abrir(); Ventana v = E->v[princ - 1]; Soltar();
        if (primera || memcmp(&v.r, &ant, sizeof ant) || v.estilo != estAnt)
        {
            printf("ventana %d %d %d %d estilo %08X\n", v.r.L, v.r.T, v.r.R, v.r.B, v.estilo);
            fflush(stdout); ant = v.r; estAnt = v.estilo;
        }
        struct pollfd pf = { 0, POLLIN, 0 };
        if (poll(&pf, 1, 5) <= 0) continue;
        int r = read(0, buf + n, sizeof buf - 1 - n);
        if (r <= 0) break;
        n += r; buf[n] = 0;
        char *p = buf, *nl;
        for (; !fin && (nl = strchr(p, '\n')); p = nl + 1)
        {
            *nl = 0; int a = 0, b = 0; char c[16] = "";
            sscanf(p, "%15s %d %d", c, &a, &b);
            Abrir(); Ventana *m = &E->v[princ - 1];
            if (!strcmp(c, "tam")) Tam(princ, hijo, a, b);
            else if (!strcmp(c, "marco")) m->estilo |= WS_OVERLAPPEDWINDOW;
            else if (!strcmp(c, "min")) m->min = 1;
            else if (!strcmp(c, "max")) m->max = 1;
            else if (!strcmp(c, "restaurar")) m->min = m->max = 0;
            else if (!strcmp(c, "baja")) Raton(513, a, b);
            else if (!strcmp(c, "mueve")) Raton(512, a, b);
            else if (!strcmp(c, "suelta")) Raton(514, a, b);
            else if (!strcmp(c, "salir")) fin = 1;
            Soltar();
        }
        n -= p - buf; memmove(buf, p, n);
    }
    Abrir();
    for (int h = 1; h <= MAXV; h++) if (E->v[h - 1].pid == getpid()) E->v[h - 1].usada = 0;
    Soltar();
    return 0;
}
