using Xunit;

/// <summary>Jobs 1 and 2: starting a game and tapping cards.</summary>
public class JugarTests : Partida
{
    [Fact]
    public void DosCartasDeUnDibujoSeVanYPuntuanDos()
    {
        Nueva();
        Hacer("esperar 10");
        int[] par = Grupos()[0];
        var cartas = Cartas;

        Hacer("tocar " + par[0], "esperar 1");
        Assert.True(Escena.BocaArriba(cartas[par[0]]));
        Assert.Equal("0", Texto(escena.juego.textPuntos1));

        Hacer("tocar " + par[1], "esperar 1");
        Assert.False(cartas[par[0]].activeSelf);
        Assert.False(cartas[par[1]].activeSelf);
        Assert.Equal("2", Texto(escena.juego.textPuntos1));
    }
}
