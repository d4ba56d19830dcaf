/*
 * Waits for a process named gmneo, optionally one running from the folder given as the first
 * argument, then runs everything from a formless Windows Forms message loop on the main thread. A
 * 100 ms timer calls Revisar, which finds the game's window, stores it in H, waits until its size
 * is steady, then strips its frame and centres it once, and afterwards strips it again without
 * moving it. A global mouse hook, Gancho, records a left-button drag that starts on H and stores a
 * target position, and a 16 ms timer, Mover, applies that position. The loop ends when the game
 * exits, and the hook is then removed.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

internal static class IxvaRel
{
    // window styles
    const int GWL_STYLE = -16, GWL_EXSTYLE = -20;
    /// <summary>
    /// Frame bits that Limpiar clears; WS_POPUP is set in their place.
    /// </summary>
    const uint WS_CAPTION = 0xC00000, WS_THICKFRAME = 0x40000,
               WS_SYSMENU = 0x80000, WS_MAXIMIZEBOX = 0x10000,
               WS_POPUP = 0x80000000, WS_BORDER = 0x800000, WS_DLGFRAME = 0x400000;
    const uint WS_EX_DLGMODALFRAME = 1, WS_EX_CLIENTEDGE = 512,
               WS_EX_STATICEDGE = 0x20000, WS_EX_WINDOWEDGE = 256;
    const uint SWP_NOZORDER = 4, SWP_FRAMECHANGED = 32, SWP_NOACTIVATE = 0x10;

    [StructLayout(LayoutKind.Sequential)]
    struct RECT { public int L, T, R, B; }
    [StructLayout(LayoutKind.Sequential)]
    struct MONITORINFO { public int cb; public RECT mon, work; public uint flags; }

    delegate bool EnumProc(IntPtr h, IntPtr l);

    [DllImport("user32.dll")] static extern bool EnumWindows(EnumProc cb, IntPtr l);
    [DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr h, out uint pid);
    [DllImport("user32.dll")] static extern bool IsWindowVisible(IntPtr h);
    [DllImport("user32.dll")] static extern IntPtr GetWindow(IntPtr h, uint cmd);
    [DllImport("user32.dll")] static extern int GetWindowLong(IntPtr h, int i);
    [DllImport("user32.dll")] static extern int SetWindowLong(IntPtr h, int i, int v);
    [DllImport("user32.dll")] static extern bool GetClientRect(IntPtr h, out RECT r);
    [DllImport("user32.dll")] static extern bool ClientToScreen(IntPtr h, ref RECT p);
    [DllImport("user32.dll")] static extern bool SetWindowPos(IntPtr h, IntPtr after, int x, int y, int w, int hgt, uint f);
    [DllImport("user32.dll")] static extern bool IsZoomed(IntPtr h);
    [DllImport("user32.dll")] static extern bool IsIconic(IntPtr h);
    [DllImport("user32.dll")] static extern IntPtr MonitorFromWindow(IntPtr h, uint f);
    [DllImport("user32.dll")] static extern bool GetMonitorInfo(IntPtr m, ref MONITORINFO mi);
    [DllImport("user32.dll")] static extern bool SetProcessDPIAware();

    [StructLayout(LayoutKind.Sequential)] struct PUNTO { public int X, Y; }
    [StructLayout(LayoutKind.Sequential)]
    struct MSLL { public PUNTO pt; public uint data; public uint flags; public uint time; public IntPtr extra; }
    delegate IntPtr HookProc(int code, IntPtr wp, IntPtr lp);
    [DllImport("user32.dll")] static extern IntPtr SetWindowsHookEx(int id, HookProc fn, IntPtr mod, uint hilo);
    [DllImport("user32.dll")] static extern bool UnhookWindowsHookEx(IntPtr h);
    [DllImport("user32.dll")] static extern IntPtr CallNextHookEx(IntPtr h, int code, IntPtr wp, IntPtr lp);
    [DllImport("kernel32.dll")] static extern IntPtr GetModuleHandle(string n);
    [DllImport("user32.dll")] static extern IntPtr WindowFromPoint(PUNTO p);
    [DllImport("user32.dll")] static extern IntPtr GetAncestor(IntPtr h, uint f);
    [DllImport("user32.dll")] static extern bool GetWindowRect(IntPtr h, out RECT r);

    static Process Juego;
    /// <summary>
    /// Empty matches any gmneo process; otherwise a folder prefix ending in one backslash.
    /// </summary>
    static string carpeta = "";
    static Process BuscarJuego()
    {
        foreach (var p in Process.GetProcessesByName("gmneo"))
        {
            // Reading MainModule can throw for some processes; those are skipped rather than
            // ending the search.
            try { if (carpeta == "" || p.MainModule.FileName.StartsWith(carpeta, StringComparison.OrdinalIgnoreCase)) return p; }
            catch { }
        }
        return null;
    }

    /// <summary>
    /// Returns the first visible, unowned top-level window of pid, or IntPtr.Zero; returning false
    /// stops EnumWindows early.
    /// </summary>
    static IntPtr VentanaDe(int pid)
    {
        IntPtr res = IntPtr.Zero;
        EnumWindows(delegate(IntPtr h, IntPtr l)
        {
            uint p; GetWindowThreadProcessId(h, out p);
            if (p == pid && IsWindowVisible(h) && GetWindow(h, 4 /*GW_OWNER*/) == IntPtr.Zero)
            {
                res = h; return false;
            }
            return true;
        }, IntPtr.Zero);
        return res;
    }

    /// <summary>
    /// Returns true only when it actually changed the window.
    /// </summary>
    static bool Limpiar(IntPtr h, bool centrar)
    {
        int estilo = GetWindowLong(h, GWL_STYLE);
        uint marco = WS_CAPTION | WS_THICKFRAME | WS_SYSMENU | WS_MAXIMIZEBOX
                   | WS_BORDER | WS_DLGFRAME;
        // Because an already borderless window returns here, repeated calls cost little, and a
        // frame the game puts back is removed on the next call.
        if ((((uint)estilo) & marco) == 0) return false; // ya limpia
        if (IsIconic(h) || IsZoomed(h)) return false;    // no tocar min/max
        RECT cr; GetClientRect(h, out cr);
        // A zeroed RECT's L and T are converted as a point, the client origin on screen, so
        // without centring the game area stays put while the frame disappears.
        RECT org = new RECT(); ClientToScreen(h, ref org);
        int w = cr.R - cr.L, hh = cr.B - cr.T;
        if (w < 50 || hh < 50) return false;             // juego no listo
        // unchecked is needed because WS_POPUP does not fit in a positive int.
        SetWindowLong(h, GWL_STYLE, (int)(((uint)estilo) & ~marco) | unchecked((int)WS_POPUP));
        uint exE = (uint)GetWindowLong(h, GWL_EXSTYLE);
        SetWindowLong(h, GWL_EXSTYLE, (int)(exE & ~(WS_EX_DLGMODALFRAME | WS_EX_CLIENTEDGE | WS_EX_STATICEDGE | WS_EX_WINDOWEDGE)));
        int x = org.L, y = org.T;
        if (centrar)
        {
            MONITORINFO mi = new MONITORINFO(); mi.cb = Marshal.SizeOf(mi);
            if (GetMonitorInfo(MonitorFromWindow(h, 2 /*NEAREST*/), ref mi))
            {
                int mw = mi.work.R - mi.work.L, mh = mi.work.B - mi.work.T;
                // Example: a work area from 0,0 of 1920x1040 and a 1280x720 client give x = 320, y
                // = 160; a larger window is clamped to the work area's top-left corner.
                x = mi.work.L + Math.Max(0, (mw - w) / 2);
                y = mi.work.T + Math.Max(0, (mh - hh) / 2);
            }
        }
        SetWindowPos(h, IntPtr.Zero, x, y, w, hh, SWP_FRAMECHANGED | SWP_NOZORDER | SWP_NOACTIVATE);
        return true;
    }

    /// <summary>
    /// Rewritten on every Revisar tick and read by Gancho and Mover; Zero disables both.
    /// </summary>
    static IntPtr H = IntPtr.Zero;
    static bool primera = true;
    /// <summary>
    /// estable counts consecutive ticks with an unchanged client size at least 400 wide.
    /// </summary>
    static int estable = 0, wAnt = 0, aAnt = 0;
    static void Revisar()
    {
        // Ending the loop lets Main remove the hook and release the mutex.
        if (Juego.HasExited) { Application.ExitThread(); return; }
        H = VentanaDe(Juego.Id);
        if (H == IntPtr.Zero) return;
        if (primera)
        {
            RECT cr; GetClientRect(H, out cr); int w = cr.R - cr.L, ah = cr.B - cr.T;
            // At 100 ms per tick, 15 matching ticks is about 1.5 s of steady size; any change
            // restarts the count.
            if (w == wAnt && ah == aAnt && w >= 400) estable++; else estable = 0;
            wAnt = w; aAnt = ah;
            int est = GetWindowLong(H, GWL_STYLE);
            // A window that is already borderless at a usable width is left where it is.
            if (w >= 400 && (((uint)est) & (WS_CAPTION | WS_THICKFRAME)) == 0) { primera = false; return; }
            // If Limpiar declines because the window is minimised, maximised or too small, primera
            // stays true and it is tried again on a later tick.
            if (estable >= 15 && Limpiar(H, true)) { primera = false; }
        }
        else { Limpiar(H, false); }
    }

    // Posición propia: corregir win-drag y arrastre en ventanas-hijo del juego.
    static IntPtr gancho = IntPtr.Zero;
    /// <summary>
    /// Held in a static field so the delegate given to SetWindowsHookEx stays alive while the hook
    /// is installed.
    /// </summary>
    static HookProc ganchoProc;
    static bool apretado = false, arrastrando = false;
    static int inicioX, inicioY, offX, offY, destX, destY;
    /// <summary>
    /// Set by the hook and cleared by Mover, so at most one move is issued per 16 ms tick however
    /// many mouse events arrive.
    /// </summary>
    static volatile bool pendiente = false;

    static void Mover()
    {
        if (!pendiente || H == IntPtr.Zero) return;
        pendiente = false;
        SetWindowPos(H, IntPtr.Zero, destX, destY, 0, 0, 0x4000 | 0x200 | SWP_NOACTIVATE | SWP_NOZORDER | 0x01); // ASYNC|NOOWNERZORDER|NOACTIVATE|NOZORDER|NOSIZE
    }

    static IntPtr Gancho(int code, IntPtr wp, IntPtr lp)
    {
        // Nothing is tracked before the first cleanup, and events with negative code are only
        // passed on.
        if (code >= 0 && H != IntPtr.Zero && !primera)
        {
            MSLL s = (MSLL)Marshal.PtrToStructure(lp, typeof(MSLL));
            int m = wp.ToInt32();
            if (m == 513) // bajó
            {
                // The press counts when the window under the cursor has H as its root, so child
                // windows of the game start a drag too; the offset keeps the grab point under the
                // cursor.
                IntPtr raiz = GetAncestor(WindowFromPoint(s.pt), 2); // GA_ROOT
                if (raiz == H) { RECT r; GetWindowRect(H, out r); apretado = true; arrastrando = false;
                    inicioX = s.pt.X; inicioY = s.pt.Y; offX = s.pt.X - r.L; offY = s.pt.Y - r.T; }
            }
            else if (m == 512 && apretado) // movió con botón apretado
            {
                // Moving more than 4 pixels on either axis turns the press into a drag, so plain
                // clicks don't move the window.
                if (!arrastrando && (Math.Abs(s.pt.X - inicioX) > 4 || Math.Abs(s.pt.Y - inicioY) > 4)) arrastrando = true;
                if (arrastrando) { destX = s.pt.X - offX; destY = s.pt.Y - offY; pendiente = true; }
            }
            else if (m == 514) { apretado = false; arrastrando = false; } // soltó (no bloqueamos el clic)
        }
        // Every event is passed on, so the game still gets its clicks.
        return CallNextHookEx(gancho, code, wp, lp);
    }

    [STAThread]
    static void Main(string[] args)
    {
        try { SetProcessDPIAware(); } catch { }
        // A folder given with or without a trailing backslash ends with exactly one, so the
        // StartsWith test in BuscarJuego only matches files inside it.
        if (args.Length > 0) carpeta = System.IO.Path.GetFullPath(args[0]).TrimEnd('\\') + "\\";
        bool simple;
        using (var mutex = new Mutex(true, "IxvaRel", out simple))
        {
            if (!simple) return;              // ya corriendo: seguro singleton
            Process p = null;
            // 240 tries 250 ms apart give about 60 s.
            for (int i = 0; i < 240 && p == null; i++)  // espera hasta ~60s a que arranque el juego
            { p = BuscarJuego(); if (p == null) Thread.Sleep(250); }
            if (p == null) return;
            Juego = p;
            var t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += delegate { Revisar(); };
            t.Start();
            var tm = new System.Windows.Forms.Timer { Interval = 16 };  // mueve suavemente
            tm.Tick += delegate { Mover(); };
            tm.Start();
            ganchoProc = Gancho;
            // The hook is global and runs on this thread, so it needs the message loop
            // Application.Run pumps; the timers run on the same thread, so the shared fields are
            // not touched concurrently.
            using (var curMod = Process.GetCurrentProcess().MainModule)
                gancho = SetWindowsHookEx(14, ganchoProc, GetModuleHandle(curMod.ModuleName), 0);
            Application.Run();
            if (gancho != IntPtr.Zero) UnhookWindowsHookEx(gancho);
        }
    }
}
