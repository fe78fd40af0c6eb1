using UnityEngine;

/// <summary>
/// Starts offset by desplazax/desplazay on local axes and slides back at velocidad per second per
/// axis. Each axis stops within 0.05 of rest, or on the frame that it passes rest.
/// </summary>
public class entrada : MonoBehaviour {

	public float 	desplazax;
	public float 	desplazay;
	public float	velocidad;

	private float	muevex, muevey;

	void Awake() {
		transform.Translate(new Vector3(desplazax, desplazay, 0));
		muevex = 0;
		if (desplazax < 0) {
			muevex = (velocidad);
		} else if (desplazax > 0) {
			muevex = (-velocidad);
		}
		muevey = 0;
		if (desplazay < 0) {
			muevey = velocidad;
		} else if (desplazay > 0) {
			muevey = -velocidad;
		}
	}

	void Update () {
		float deltaT = Time.deltaTime;
		if (muevex != 0 || muevey != 0) {
			transform.Translate(new Vector3(muevex*deltaT, muevey*deltaT, 0));
			desplazax = desplazax + muevex * deltaT;
			desplazay = desplazay + muevey * deltaT;
			if ((desplazax < 0.05 && desplazax > -0.05) || desplazax * muevex > 0) {
				muevex = 0;
			}
			if ((desplazay < 0.05 && desplazay > -0.05) || desplazay * muevey > 0) {
				muevey = 0;
			}
		}
	}
}
