/*
 * Checks misses, level progression, per-level boards and the end of a one-player game. Tests play
 * with Grupos and Acertar, then read the cards' faces, the UI texts and the saved PlayerPrefs
 * values. The record tests rely on each test having its own prefs file, which persists across
 * Engine.Quit and a second Nueva.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 2 to 4: misses, levels and the end of a single-player game.</summary>
public class NivelesTests : Partida
{
    [Fact]
    public void UnFalloTapaLasCartasYUnToqueEnLaCuentaNoHaceNada()
    {
        Nueva();
        // A tap during the countdown turns nothing over, and all eight cards stay up.
        Hacer("tocar 0", "esperar 0.5");
        Assert.Equal(8, Cartas.Count(Escena.BocaArriba));
        Empezar();
        var grupos = Grupos();
        // A mismatched pair stays face up for at least 0.4 s and is covered by 0.6 s, scoring
        // nothing.
        Hacer("tocar " + grupos[0][0], "tocar " + grupos[1][0], "esperar 0.4");
        Assert.Equal(2, Cartas.Count(Escena.BocaArriba));
        Hacer("esperar 0.2");
        Assert.Equal(0, Cartas.Count(Escena.BocaArriba));
        Assert.Equal("0", Texto(escena.juego.textPuntos1));
    }

    [Fact]
    public void LimpiarUnTableroLanzaElSiguienteNivelConGlobos()
    {
        Nueva();
        Empezar();
        // Clearing level 1 starts level 2 with six cards and one balloon under the canvas, and
        // stores maxlevel as 2.
        foreach (var grupo in Grupos()) Acertar(grupo);
        Assert.Equal("NIVEL 2\n\n¿LISTO?", Texto(escena.juego.textFase));
        Assert.Equal(6, Cartas.Length);
        Assert.Single(Engine.objects, g => g.name == "globo(Clone)" && g.transform.parent == escena.canvas.transform);
        Assert.Equal(2, PlayerPrefs.GetInt("maxlevel", 0));
    }

    [Fact]
    public void CadaNivelTieneSuTablero()
    {
        // Card counts for levels 1 to 11 in order. Level 4's nine cards are three pictures of
        // three.
        int[] cartas = { 8, 6, 12, 9, 12, 6, 14, 12, 18, 24, 8 };
        for (int nivel = 1; nivel <= 11; nivel++)
        {
            Nueva("--practicar", nivel.ToString());
            Assert.Equal(cartas[nivel - 1], Cartas.Length);
        }
    }

    [Fact]
    public void UnNivelDeTresPideTresCartasDeUnDibujo()
    {
        Nueva("--practicar", "4");
        Empezar();
        int[] trio = Grupos()[0];
        // Two cards of a trio stay face up after a second, unlike a miss, and the third tap
        // completes the group for three points.
        Hacer("tocar " + trio[0], "tocar " + trio[1], "esperar 1");
        Assert.Equal(2, Cartas.Count(Escena.BocaArriba));
        Acertar(trio.Skip(2).ToArray());
        Assert.Equal(3, Cartas.Count(c => !c.activeSelf));
        Assert.Equal("3", Texto(escena.juego.textPuntos1));
    }

    [Fact]
    public void UnRecordSeGuardaYSeVeEnLaPartidaSiguiente()
    {
        // The prefs file starts empty, so one pair worth 2 points is a new record.
        Nueva();
        Empezar();
        Acertar(Grupos()[0]);
        Hacer("esperar 10");
        Assert.Equal("¡NUEVO\nRÉCORD!\n2", Texto(escena.juego.textFase));
        Assert.Equal("2", Texto(escena.juego.textRecord));
        VuelveAlMenu();
        Engine.Quit();

        // Reuses the same prefs file, so the saved record shows in the next game.
        Nueva();
        Assert.Equal("2", Texto(escena.juego.textRecord));
    }

    [Fact]
    public void SinRecordGameOverDestapaLasCartasYUnToqueVuelveAlMenu()
    {
        // A record of 50 cannot be beaten with one pair, so the game ends in GAME OVER.
        File.WriteAllText(PlayerPrefs.file, "record=50");
        Nueva();
        Empezar();
        Acertar(Grupos()[0]);
        Hacer("esperar 10");
        Assert.Equal("GAME\nOVER", Texto(escena.juego.textFase));
        Assert.All(Cartas.Where(c => c.activeSelf), c => Assert.True(Escena.BocaArriba(c)));
        // The second AudioSource on the game object is playing.
        Assert.True(escena.juego.GetComponents<AudioSource>()[1].isPlaying);
        Hacer("esperar 1.5");
        Assert.False(escena.EnMenu);
        // After the 1.5 s wait a tap returns to the menu, and the stored record of 50 is
        // unchanged.
        Hacer("tocar 2");
        Assert.True(escena.EnMenu);
        Assert.Equal(50, PlayerPrefs.GetInt("record", 0));
    }
}
