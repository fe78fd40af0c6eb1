/*
 * Tests the game's visual effects by building an Escena through the Partida base, driving it with
 * typed commands and raw frames, and asserting on scene objects. The effects checked are sparkles
 * on matched cards that become free after a second, a gift after consecutive matches, camera
 * framing and centring, the scrolling and wrapping background, slide-in panels, and mouse input in
 * the editor. Each test starts with Nueva; most then call Empezar and choose cards through the
 * index groups from Grupos.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 9 to 14: sparkles, gifts, camera, background, slide-in and editor input.</summary>
public class EfectosTests : Partida
{
    /// <summary>
    /// The inactive destello prefab is left out, as are used clones that have been deactivated.
    /// </summary>
    static GameObject[] Destellos() =>
        Engine.objects.Where(g => g.activeInHierarchy && g.GetComponent<Billboard>() != null).ToArray();

    [Fact]
    public void UnAciertoMarcaSusCartasConDestellosQueLuegoQuedanLibres()
    {
        Nueva();
        Empezar();
        var grupos = Grupos();
        var cartas = Cartas;
        Hacer("tocar " + grupos[0][0]);
        Assert.Empty(Destellos());
        Hacer("tocar " + grupos[0][1]);
        var destellos = Destellos();
        // Each sparkle sits on one of the matched cards, in the same order as the group.
        Assert.Equal(grupos[0].Select(i => cartas[i].transform.position), destellos.Select(d => d.transform.position));
        Assert.All(destellos, d => Assert.False(d.GetComponent<Billboard>().disponible()));
        Hacer("esperar 1");
        Assert.All(destellos, d => Assert.True(d.GetComponent<Billboard>().disponible()));
        // A miss shows no sparkles. The used clones stay in the scene, inactive, which is what the
        // count of four checks.
        Hacer("tocar " + grupos[1][0], "tocar " + grupos[2][0]);
        Assert.Empty(Destellos());
        Assert.Equal(4, Engine.objects.Count(g => g.name == "destello(Clone)"));

        var brillo = destellos[0].GetComponent<Billboard>();
        brillo.CambiarMaterial(1);
        Assert.Same(brillo.materials[1], destellos[0].GetComponent<Renderer>().material);
    }

    [Fact]
    public void TresAciertosSeguidosDanUnRegaloYUnFalloEmpiezaLaCuenta()
    {
        Nueva();
        Empezar();
        var grupos = Grupos();
        Acertar(grupos[0]);
        // A miss sits between the first match and the next three, so no gift appears until the
        // third match after that miss.
        Acertar(new[] { grupos[1][0], grupos[2][0] });
        Acertar(grupos[1]);
        Acertar(grupos[2]);
        Assert.DoesNotContain(Engine.objects, g => g.name == "regalo(Clone)");
        Acertar(grupos[3]);
        Assert.Single(Engine.objects, g => g.name == "regalo(Clone)" && g.transform.parent == escena.canvas.transform);
        for (int i = 1; i <= 3; i++)
            Assert.Equal(Cartas, GameObject.Find("ImgRegalo" + i).GetComponent<ImgRegalo>().lista);
    }

    /// <summary>Both corners of every card on the board lie in the central 80% of the view.</summary>
    bool TodasALaVista() => Cartas.Where(c => c.activeSelf).All(c =>
    {
        var caja = c.GetComponent<Renderer>().bounds;
        return new[] { caja.min, caja.max }.Select(Camera.main.WorldToViewportPoint)
            .All(v => v.z > 0.1f && v.x > 0.1f && v.x < 0.9f && v.y > 0.1f && v.y < 0.9f);
    });

    [Fact]
    public void LaCamaraEncuadraElTableroYSeCentraEnLasCartasQueQuedan()
    {
        Nueva();
        // While this card keeps moving down, ten seconds pass with CrearCartas.inicio still 0.
        var carta = Cartas[5].GetComponent<Rigidbody>();
        carta.velocity = new Vector3(0, -1, 0);
        Hacer("esperar 10");
        Assert.Equal(0, CrearCartas.inicio);
        carta.velocity = new Vector3(0, 0, 0);
        Empezar();
        var camara = Camera.main.transform;
        Assert.True(TodasALaVista());
        // A forward step of only 0.05 pushes a card out of the central 80%, so the framing must be
        // tight.
        camara.Translate(new Vector3(0, 0, 0.05f));
        Assert.False(TodasALaVista());
        camara.Translate(new Vector3(0, 0, -0.05f));

        var grupos = Grupos();
        Acertar(grupos[0]);
        Hacer("esperar 3");
        var quedan = Cartas.Where(c => c.activeSelf).Select(c => c.transform.position).ToArray();
        // Three seconds after a match, the camera is centred within 0.06 on the x and z span of
        // the cards left.
        Assert.InRange(camara.position.x - (quedan.Min(p => p.x) + quedan.Max(p => p.x)) / 2, -0.06f, 0.06f);
        Assert.InRange(camara.position.z - (quedan.Min(p => p.z) + quedan.Max(p => p.z)) / 2, -0.06f, 0.06f);
        Assert.True(TodasALaVista());
    }

    [Fact]
    public void ElFondoBajaYSeRepiteYEnHorizontalEsDobleDeAncho()
    {
        Nueva();
        Hacer("esperar 3");
        Assert.Equal(-1.5f, escena.fondo.transform.position.y, 3);
        // 950 frames add 19 seconds. The y then reads -1 rather than lower, which shows that it
        // wrapped.
        for (int frame = 0; frame < 950; frame++) Engine.Frame(Escena.Paso);
        Assert.Equal(-1f, escena.fondo.transform.position.y, 3);
        Assert.Equal(1, escena.fondo.transform.localScale.x);

        Engine.Reset();
        // Orientation is set before fondo1 is added, because its Awake runs inside AddComponent on
        // an active object.
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        var fondo = new GameObject("fondo");
        fondo.AddComponent<fondo1>();
        Assert.Equal(2, fondo.transform.localScale.x);
    }

    [Fact]
    public void LosPanelesEntranDesdeFueraHastaSuSitio()
    {
        Nueva();
        var panel = escena.juego.pnl1j.transform;
        Assert.Equal(2, panel.localPosition.y);
        Hacer("esperar 1");
        Assert.InRange(panel.localPosition.y, -0.05f, 0.05f);

        // A step of 0.3 a frame passes rest without landing near it, and stops there.
        var rapido = new GameObject("rapido");
        rapido.SetActive(false);
        var e = rapido.AddComponent<entrada>();
        e.desplazay = 2;
        e.velocidad = 15;
        rapido.SetActive(true);
        Hacer("esperar 1");
        Assert.InRange(rapido.transform.localPosition.y, -0.3f, 0);
    }

    [Fact]
    public void EnElEditorElRatonTocaLasCartas()
    {
        // With the editor flag, "tocar" holds the mouse button instead of sending a touch.
        Nueva("--editor");
        Empezar();
        Hacer("tocar 3");
        Assert.True(Escena.BocaArriba(Cartas[3]));
    }
}
