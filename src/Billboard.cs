/*
 * Wraps a particle system, reporting when it has finished playing and swapping its material by
 * index.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{

    public Material[] materials;
    public GameObject psystem;


    public bool disponible() {
        return !psystem.GetComponent<ParticleSystem>().IsAlive();
    }

    public void CambiarMaterial(int mat) {
        psystem.GetComponent<Renderer>().material = materials[mat];
    }
}
