using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

/// <summary>
/// The real IxvaRel.exe and game stand-ins from bin/, sharing a desktop file of their own.
/// </summary>
sealed class Escena : IDisposable
{
    static readonly string Bin = Raiz();
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "ixvarel-" + Guid.NewGuid().ToString("N"));
    readonly List<Process> procesos = new List<Process>();

    public Escena() { Directory.CreateDirectory(Dir); }

    static string Raiz()
    {
        var d = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(d, "IxvaRel.csproj"))) d = Path.GetDirectoryName(d.TrimEnd('/'));
        return Path.Combine(d, "bin");
    }

    Process Lanzar(string exe, string args)
    {
        var si = new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        si.EnvironmentVariables["IXVAREL_ESCRITORIO"] = Path.Combine(Dir, "escritorio");
        // Mono maps kernel32.dll to its own entries; preloaded, the stand-in's GetModuleHandle is found there.
        si.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Bin, "libkernel32.so");
        var p = Process.Start(si);
        procesos.Add(p);
        return p;
    }

    public Process Ix;
    public void IxvaRel(string args = "") { Ix = Lanzar("mono", Path.Combine(Bin, "IxvaRel.exe") + " " + args); }

    /// <summary>
    /// Starts a game, from a copy in Dir/carpeta when one is named, and reads its first line.
    /// </summary>
    public Juego Juego(string args = "", string carpeta = null)
    {
        var exe = Path.Combine(Bin, "gmneo");
        if (carpeta != null)
        {
            var d = Directory.CreateDirectory(Path.Combine(Dir, carpeta)).FullName;
            File.Copy(exe, exe = Path.Combine(d, "gmneo"));
            // Mono reads a backslash in a program's path as a slash, and arguments by shell rules;
            // env runs the quoted path as it is.
            return new Juego(Lanzar("env", "'" + exe + "' " + args));
        }
        return new Juego(Lanzar(exe, args));
    }

    public void Dispose()
    {
        foreach (var p in procesos) if (!p.HasExited) p.Kill();
        Directory.Delete(Dir, true);
    }
}

sealed class Juego
{
    readonly Process p;
    readonly BlockingCollection<string> lineas = new BlockingCollection<string>();

    public Juego(Process p)
    {
        this.p = p;
        p.OutputDataReceived += (s, e) => { if (e.Data != null) lineas.Add(e.Data); };
        p.BeginOutputReadLine();
        Siguiente();
    }

    public void Enviar(params string[] ordenes)
    {
        foreach (var o in ordenes) p.StandardInput.WriteLine(o);
        p.StandardInput.Flush();
    }

    /// <summary>
    /// The next line the game prints about its main window, or null when none comes in time.
    /// </summary>
    public string Siguiente(int ms = 10000)
    {
        string l;
        return lineas.TryTake(out l, ms) ? l : null;
    }

    /// <summary>
    /// Skips the lines before the one expected, such as a style already stripped before the move,
    /// and returns it, or the last line read when it does not come.
    /// </summary>
    public string Hasta(string esperada)
    {
        string l, ultima = null;
        while ((l = Siguiente()) != null && (ultima = l) != esperada) { }
        return ultima;
    }
}
