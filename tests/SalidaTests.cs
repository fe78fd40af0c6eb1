/*
 * Checks the exit panel and the ad sequence. Escape opens the panel only after the countdown.
 * While the panel is open the clock stops and the cards are covered, and seguir restores them,
 * while confirmar ends the game. The interstitial test captures Console.Out across three
 * two-player games and checks which ad messages each game writes.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Jobs 7 and 8: the exit panel and the ads.</summary>
public class SalidaTests : Partida
{
    [Fact]
    public void ElPanelDeSalidaPausaTapaYDevuelveLasCartas()
    {
        Nueva();
        // Escape during the countdown does not open the panel.
        Hacer("escape");
        Assert.False(escena.juego.Pnl_Salir.activeSelf);
        Empezar();
        var cartas = Cartas;
        Hacer("tocar 0", "escape");
        Assert.False(Escena.BocaArriba(cartas[0]));
        Assert.True(escena.juego.Pnl_Salir.activeSelf);
        string tiempo = Texto(escena.juego.textTiempo);
        // While paused the clock text stays the same and a tap turns nothing over.
        Hacer("esperar 2", "tocar 1");
        Assert.Equal(tiempo, Texto(escena.juego.textTiempo));
        Assert.False(Escena.BocaArriba(cartas[1]));

        // Seguir hides the panel, turns card 0 back up and restarts the clock.
        Hacer("seguir", "esperar 2");
        Assert.True(Escena.BocaArriba(cartas[0]));
        Assert.False(escena.juego.Pnl_Salir.activeSelf);
        Assert.NotEqual(tiempo, Texto(escena.juego.textTiempo));

        // In a one-player game, confirming ends the game with GAME OVER instead of going to the
        // menu.
        Hacer("escape", "confirmar");
        Assert.False(escena.juego.Pnl_Salir.activeSelf);
        Assert.Equal("GAME\nOVER", Texto(escena.juego.textFase));
    }

    [Fact]
    public void ConfirmarConDosJugadoresVuelveAlMenu()
    {
        Nueva("--practicar", "1", "--dosj", "1");
        Empezar();
        Hacer("escape", "confirmar");
        Assert.True(escena.EnMenu);
    }

    [Fact]
    public void CadaTerceraPartidaMuestraUnIntersticial()
    {
        // Ad messages go to Console.Out, so it is swapped per game and restored in finally.
        var consola = Console.Out;
        try
        {
            for (int partida = 1; partida <= 3; partida++)
            {
                var salida = new StringWriter();
                Console.SetOut(salida);
                Nueva("--practicar", "1", "--dosj", "1");
                // A second request, after the one made as the game starts, destroys the ad that that one loaded.
                if (partida == 3) GameObject.Find("myAdsObject").GetComponent<Ads>().RequestInterstitial();
                Empezar();
                Hacer("escape", "confirmar");
                // Quitting writes the closing "banner destruido" line before the output is
                // checked.
                Engine.Quit();
                // The load, destroy, load sequence appears only in game 3, where the extra request
                // is made.
                Assert.Equal(partida == 3, salida.ToString().Contains(
                    "anuncio: intersticial cargado\nanuncio: intersticial destruido\nanuncio: intersticial cargado\n"));
                Assert.Equal(partida == 3, salida.ToString().Contains("anuncio: intersticial mostrado\n"));
                Assert.StartsWith("anuncio: banner cargado\nanuncio: banner oculto\n", salida.ToString());
                Assert.EndsWith("anuncio: banner destruido\n", salida.ToString());
            }
            // After the third game the stored publi value is 0, where ModosTests finds 1 after one
            // game.
            Assert.Equal("publi=0\n", File.ReadAllText(PlayerPrefs.file));
        }
        finally
        {
            Console.SetOut(consola);
        }
    }
}
