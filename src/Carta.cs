/*
 * A memory card that flips by rotating 180 degrees about X, comparing its faces' world heights to
 * tell which side is up, with an optional flip sound. Tocada reveals the card, outlines its back
 * and sets the shared CrearCartas.statusGame to 2.
 */
using UnityEngine;

public class Carta : MonoBehaviour
{
    public Material tipoCarta;
    public int numCarta;
    public MeshRenderer MeshFront;
    MeshRenderer MeshBack;
    public GameObject facefront;
    public GameObject faceback;
    public Material outline;
    Material fondo;
    Vector2 screenPoint;
    bool tapada;
    AudioSource audioSrc;


    void Awake ()
    {
        tapada = false;
        audioSrc = GetComponent<AudioSource>();
        MeshBack = GetComponent<MeshRenderer>();
    }

    public void Tocada()
    {
        // Taps only count while the game isn't paused and statusGame is 1 or 2.
        if(Time.timeScale != 0 && CrearCartas.statusGame>0 && CrearCartas.statusGame<3) {
            Destapar(true);
            MeshBack.material = outline;
            CrearCartas.statusGame = 2;
        }
    }

    public void girar() {
        transform.Rotate(new Vector3(180, 0, 0));
    }

    public void cambiarTipo(Material tipo) {
        MeshFront.material = tipo;
        tipoCarta = tipo;
    }

    public void cambiarFondo(Material f) {
        fondo = f;
        MeshBack.material = fondo;
    }

    public void Tapar(bool conSonido) {
        tapada = true;
        // Only flips when the front is above the back, so covering an already covered card does
        // nothing; tapada is set regardless.
        if (facefront.transform.position.y > faceback.transform.position.y)
        {
            if (conSonido) { audioSrc.Stop(); audioSrc.Play();}
            MeshBack.material = fondo;
            girar();
        }
    }

    public void Destapar(bool conSonido) {
        tapada = false;
        if (facefront.transform.position.y < faceback.transform.position.y)
        {
            if (conSonido) { audioSrc.Stop(); audioSrc.Play();}
            girar();
        }
    }

    public bool estaTapada() {
        return tapada;
    }
}
