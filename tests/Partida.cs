using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's state is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the game through the start's scene and commands, with its own PlayerPrefs file.</summary>
public abstract class Partida
{
    protected Escena escena;

    protected Partida() => PlayerPrefs.file = Path.GetTempFileName();

    protected Escena Nueva(params string[] args) => escena = new Escena(args);

    protected void Hacer(params string[] ordenes)
    {
        foreach (var orden in ordenes) escena.Ejecutar(orden);
    }

    /// <summary>Runs frames until the countdown is over and the timer runs.</summary>
    protected void Empezar()
    {
        while (CrearCartas.inicio != -1) Engine.Frame(Escena.Paso);
    }

    protected GameObject[] Cartas => escena.Cartas().ToArray();

    /// <summary>The board's card indices, grouped by picture.</summary>
    protected int[][] Grupos() => Cartas.Select((c, i) => (c.GetComponent<Carta>().numCarta, i))
        .GroupBy(p => p.numCarta, p => p.i).Select(g => g.ToArray()).ToArray();

    /// <summary>Touches each card of the group, then waits for the match to resolve.</summary>
    protected void Acertar(int[] grupo)
    {
        foreach (int i in grupo) Hacer("tocar " + i);
        Hacer("esperar 1");
    }

    /// <summary>Asserts that a game that has just ended goes back to the menu 3.5 s later, not before.</summary>
    protected void VuelveAlMenu()
    {
        Hacer("esperar 3");
        Assert.False(escena.EnMenu);
        Hacer("esperar 0.6");
        Assert.True(escena.EnMenu);
    }

    protected static string Texto(GameObject g) => g.GetComponent<Text>().text;
}
