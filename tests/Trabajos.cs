using System.Threading;
using Xunit;

public class Trabajos
{
    // A framed 1280x720 client, stripped and centred in the 1920x1040 work area.
    const string Centrado = "ventana 320 160 1600 880 estilo 80020000";

    /// <summary>
    /// Centring works out as (1920−1280)/2 = 320 and (1040−720)/2 = 160, so the client spans
    /// 320..1600 across and 160..880 down.
    /// </summary>
    static Juego Limpio(Escena e)
    {
        var j = e.Juego();
        e.IxvaRel();
        Assert.Equal(Centrado, j.Hasta(Centrado));
        return j;
    }

    [Fact]
    public void ConCarpetaSoloTomaElJuegoDeEsaCarpeta()
    {
        using (var e = new Escena())
        {
            var otro = e.Juego("", "otros");
            var juego = e.Juego("", "juegos\\");
            // Single quotes keep the folder's trailing backslash in one argument, since Mono
            // splits arguments by shell rules.
            e.IxvaRel("'" + e.Dir + "/juegos\\'");
            Assert.Equal(Centrado, juego.Hasta(Centrado));
            Assert.Null(otro.Siguiente(500));
        }
    }

    [Fact]
    public void QuitaElMarcoYCentraCuandoElTamanoEsEstable()
    {
        using (var e = new Escena()) Limpio(e);
    }

    [Fact]
    public void QuitaOtraVezElMarcoSinMoverElAreaDeJuego()
    {
        using (var e = new Escena())
        {
            var j = Limpio(e);
            // With the frame back inside the same window rect, the client is 320+8 = 328, 160+8+23
            // = 191, 1600−8 = 1592 and 880−8 = 872.
            j.Enviar("marco");
            // The new window rect is the old client rect: 8 px border, 23 px caption.
            const string area = "ventana 328 191 1592 872 estilo 80020000";
            Assert.Equal(area, j.Hasta(area));
        }
    }

    [Fact]
    public void ArrastraDesdeUnaVentanaHija()
    {
        using (var e = new Escena())
        {
            var j = Limpio(e);
            j.Enviar("baja 400 300", "mueve 430 320", "suelta 430 320");
            // The pointer moved 30 right and 20 down, so each edge shifts by that much: 320+30 =
            // 350 and 160+20 = 180.
            Assert.Equal("ventana 350 180 1630 900 estilo 80020000", j.Siguiente());
        }
    }

    [Fact]
    public void TerminaConElJuego()
    {
        using (var e = new Escena())
        {
            var j = Limpio(e);
            j.Enviar("salir");
            Assert.True(e.Ix.WaitForExit(5000));
            Assert.Equal(0, e.Ix.ExitCode);
        }
    }

    [Fact]
    public void UnClicSinMovimientoOEnOtraVentanaNoMueve()
    {
        using (var e = new Escena())
        {
            var j = Limpio(e);
            j.Enviar("baja 400 300", "mueve 404 296", "suelta 404 296"); // 4 px no es arrastre
            j.Enviar("baja 10 10", "mueve 60 60", "suelta 60 60");        // sobre el splash
            Assert.Null(j.Siguiente(1000));
        }
    }

    [Fact]
    public void UnJuegoMinimizadoEsperaHastaRestaurarse()
    {
        using (var e = new Escena())
        {
            var j = e.Juego();
            j.Enviar("min");
            e.IxvaRel();
            // Four silent seconds show that a minimized game is left untouched.
            Assert.Null(j.Siguiente(4000));
            j.Enviar("restaurar");
            Assert.Equal(Centrado, j.Hasta(Centrado));
        }
    }

    [Fact]
    public void UnJuegoMayorQueElAreaDeTrabajoVaASuEsquina()
    {
        using (var e = new Escena())
        {
            var j = e.Juego("50 50 2000 1100");
            e.IxvaRel();
            // Left and top go to 0 while the 2000x1100 size is kept.
            const string esquina = "ventana 0 0 2000 1100 estilo 80020000";
            Assert.Equal(esquina, j.Hasta(esquina));
        }
    }

    [Fact]
    public void UnJuegoYaSinMarcoSeQuedaDondeEsta()
    {
        using (var e = new Escena())
        {
            var j = e.Juego("100 100 800 600 0x80000000");
            e.IxvaRel();
            Thread.Sleep(3000);
            // Dragging works only once IxvaRel has taken the window as clean; it starts from where it was.
            j.Enviar("baja 500 400", "mueve 530 420", "suelta 530 420");
            // The 800x600 window keeps its size and style and moves by the 30, 20 drag: 130+800 =
            // 930 and 120+600 = 720.
            Assert.Equal("ventana 130 120 930 720 estilo 80000000", j.Siguiente());
        }
    }
}
