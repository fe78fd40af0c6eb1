/*
 * Checks starting a level-one game and tapping cards. A new game shows all eight cards face up and
 * counts down before hiding them, and two cards of one picture leave the board for two points.
 * Each test builds a scene with Nueva, drives it with Hacer commands or single engine frames, and
 * reads the UI text components.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 1 and 2: starting a game and tapping cards.</summary>
public class JugarTests : Partida
{
    [Fact]
    public void ElNivelUnoCuentaAtrasTapaLasCartasYDaOnceSegundos()
    {
        Nueva();
        Assert.Equal(8, Cartas.Count(Escena.BocaArriba));
        // Each distinct value of the phase text is appended only when it changes, so a text shown
        // for many frames is recorded once.
        var textos = new List<string> { Texto(escena.juego.textFase) };
        // The phase text is hidden once the countdown ends, which stops the loop.
        while (escena.juego.textFase.activeSelf)
        {
            if (textos.Last() != Texto(escena.juego.textFase)) textos.Add(Texto(escena.juego.textFase));
            Engine.Frame(Escena.Paso);
        }
        Assert.Equal(new[] { "NIVEL 1\n\n¿LISTO?", "3", "2", "1", "¡YA!" }, textos);
        Assert.Equal(0, Cartas.Count(Escena.BocaArriba));
        Assert.Equal("11", Texto(escena.juego.textTiempo));
    }

    [Fact]
    public void DosCartasDeUnDibujoSeVanYPuntuanDos()
    {
        Nueva();
        // Waits out the countdown, since taps made during it do nothing.
        Hacer("esperar 10");
        int[] par = Grupos()[0];
        var cartas = Cartas;

        Hacer("tocar " + par[0], "esperar 1");
        Assert.True(Escena.BocaArriba(cartas[par[0]]));
        // A single face-up card scores nothing until its partner is tapped.
        Assert.Equal("0", Texto(escena.juego.textPuntos1));

        Hacer("tocar " + par[1], "esperar 1");
        Assert.False(cartas[par[0]].activeSelf);
        Assert.False(cartas[par[1]].activeSelf);
        Assert.Equal("2", Texto(escena.juego.textPuntos1));
    }
}
