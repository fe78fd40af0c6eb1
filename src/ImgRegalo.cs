using UnityEngine;

/// <summary>
/// A gift image; CrearCartas hands it the cards of each new board.
/// </summary>
public class ImgRegalo : MonoBehaviour
{
    public GameObject[] lista;
}
