/*
 * Checks practice mode and two-player mode. Jugar plays the board from Grupos in order, so tests
 * can script hits and misses as strings. In two-player games the yellow tint marks whose turn it
 * is, and it moves to the other player after each play, hit or miss. Winners and ties are read
 * from the phase text after the board empties or the clock runs out.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Jobs 5 and 6: practice and two players.</summary>
public class ModosTests : Partida
{
    /// <summary>Plays the board in order: 'a' matches the next picture, 'f' misses with it and the one after.</summary>
    void Jugar(string jugadas)
    {
        var grupos = Grupos();
        int g = 0;
        foreach (char jugada in jugadas)
            Acertar(jugada == 'a' ? grupos[g++] : new[] { grupos[g][0], grupos[g + 1][0] });
    }

    static Color Tinta(GameObject texto) => texto.GetComponent<UnityEngine.UI.Text>().color;

    [Fact]
    public void LaPracticaJuegaSoloSuNivelYNoGuardaNada()
    {
        // Seeds a record and a maxlevel so the test can show that practice leaves them unchanged.
        File.WriteAllText(PlayerPrefs.file, "record=5\nmaxlevel=1");
        Nueva("--practicar", "2");
        Assert.Equal("NIVEL 2\n\n¿LISTO?", Texto(escena.juego.textFase));
        Assert.Equal("", Texto(escena.juego.textRecord));
        Empezar();
        // Level 2 has six cards, three pairs, so three hits clear it.
        Jugar("aaa");
        Assert.Equal("¡NIVEL\nCOMPLETADO!\n", Texto(escena.juego.textFase));
        VuelveAlMenu();
        Engine.Quit();
        // The only change to the file is an appended publi entry.
        Assert.Equal("record=5\nmaxlevel=1\npubli=1\n", File.ReadAllText(PlayerPrefs.file));
    }

    [Fact]
    public void DosJugadoresSeTurnanYCadaUnoPuntuaLoSuyo()
    {
        Nueva("--practicar", "1", "--dosj", "1");
        Assert.True(escena.juego.pnl2j.activeSelf);
        Assert.False(escena.juego.pnl1j.activeSelf);
        Empezar();
        Assert.Equal(Color.yellow, Tinta(escena.juego.textJug1));
        Assert.Equal(Color.gray, Tinta(escena.juego.textPtos2));

        Jugar("f");
        Assert.Equal(Color.yellow, Tinta(escena.juego.textJug2));
        Assert.Equal(Color.gray, Tinta(escena.juego.textPtos1));
        // Player 2's match scores for player 2 alone, and the turn returns to player 1.
        Jugar("a");
        Assert.Equal("2", Texto(escena.juego.textPtos2));
        Assert.Equal("0", Texto(escena.juego.textPtos1));
        Assert.Equal(Color.yellow, Tinta(escena.juego.textPtos1));
    }

    /// <summary>
    /// Level 1 has four pairs and turns alternate after every play. "aaaa" gives each player two
    /// pairs. "afaaa" gives player 1 three pairs to one. "fafaaa" gives player 2 three pairs to
    /// one.
    /// </summary>
    [Theory]
    [InlineData("aaaa", "¡EMPATE!\n")]
    [InlineData("afaaa", "¡GANADOR\nJUGADOR 1!\n")]
    [InlineData("fafaaa", "¡GANADOR\nJUGADOR 2!\n")]
    public void LaPartidaDeDosAcabaConGanadorOEmpate(string jugadas, string final)
    {
        Nueva("--practicar", "1", "--dosj", "1");
        Empezar();
        Jugar(jugadas);
        Assert.Equal(final, Texto(escena.juego.textFase));
    }

    [Fact]
    public void LaPartidaDeDosAcabaConGanadorCuandoSeAcabaElTiempo()
    {
        Nueva("--dosj", "1");
        Empezar();
        Jugar("a");
        // Jugar's one-second wait plus ten more uses up the eleven seconds, with player 1 ahead by
        // 2 to 0.
        Hacer("esperar 10");
        Assert.Equal("¡GANADOR\nJUGADOR 1!\n", Texto(escena.juego.textFase));
        VuelveAlMenu();
    }
}
