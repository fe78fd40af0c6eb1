/*
 * Runs one memory-matching session. Awake picks the starting level and calls lanzafase, which
 * chooses grid size, cards per group, card set, time factor and an optional mask, then hands them
 * to Crear to spawn, label and shuffle the cards. Update drives each frame: it forwards taps to
 * the Carta under a raycast, frames the camera until every active card is in view and still, runs
 * the countdown and level clock, and resolves picks through the static statusGame codes. Matches
 * remove cards and score points, failures turn cards back down, and clearing the board starts the
 * next level or ends practice. finpartida ends the game and returns to the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CrearCartas : MonoBehaviour {

	/// <summary>
	/// 0 plays levels in order from 1. Any other value is the single level played, and clearing it
	/// goes to finpractica instead of advancing.
	/// </summary>
	public static int practicar;
	/// <summary>
	/// 0 is single player. 1 or 2 is the player whose turn it is, and Update swaps it after every
	/// resolved pick.
	/// </summary>
	public static int dosj;

	// Colores y dibujos
	public Material[] Color_materials;
	public Material[] BW_materials;
	public Material[] fondos;

	public GameObject cartaPrefab;
	public GameObject parc_stars;
	public GameObject regaloPrefab;
	/// <summary>
	/// 1 zooms in. 2 means a card left the view, so zooming stops. 3 means framing is done and the
	/// countdown may run.
	/// </summary>
	public static int estadoCamara = 1;
	/// <summary>
	/// Pan target: x is compared with the camera's world x, y with its world z.
	/// </summary>
	private Vector2 CamDestino;
	public GameObject textFase, textTiempo, textPuntos1, textRecord;
	public GameObject textPtos1;
	public GameObject textPtos2;
	public GameObject textJug1;
	public GameObject textJug2;
	public GameObject globosPrefab;

	private ImgRegalo[] imgregalo; 

	public float ancho;
	private Vector2 size;
	private GameObject canvas;
	public float sizeFicha;
	/// <summary>
	/// Distance per axis under which panning toward CamDestino counts as arrived.
	/// </summary>
	private const float minDDestino = 0.05f;
	private int grupos = 2; 
    Color yellowColor = new Color(1f, 1f, 0f, 1f);
    Color redColor = Color.red;

    // Cartas:
    private GameObject[] lista;
	// Copia de seguridad de las que se quedan tapadas al pulsar ESC
	private int[] listabk;
	/// <summary>
	/// Per drawing index, how many cards of that drawing Crear placed. A pick is complete when that
	/// many matching cards are face up.
	/// </summary>
	private int[] cuantosHay;
	/// <summary>
	/// Pool of max_stars particle objects, reused across levels for face-up matching cards.
	/// </summary>
	private GameObject[] l_parc;

	public AudioSource exitoSound, fracasoSound;

	// Avisos:
	private bool cambioCamDestino = false;

	private Text textCenter, textTime, textScore1, textScore2, textJugador1, textJugador2, textMaxPuntos;

	private bool audioON;

	// Variables a mostrar en pantalla:
	private int record, publicidad;

	private const int cuentaPubli = 1;
	public Camera cam;
	private int totalLista;
	/// <summary>
	/// Countdown seconds elapsed while &gt;= 0. It is -1 once play has started, which also gates
	/// the level clock and the Escape key.
	/// </summary>
	public static float inicio;
	const float tiempoShow = 4;
	const float waitTimeExito = .8f;
	const float waitTimeFracaso = .5f;
	private float waitTmp;
	const int max_stars = 4;
	/// <summary>
	/// Seconds left on the level clock. After the game ends it is set to 1.5 and keeps falling,
	/// which times the exit.
	/// </summary>
	private float tiempo;
	// -1 Esperar, 1 Juego, 2 Comprobar coincidencias, 3 Acierto, 4 Fallo, 5 Final juego

	public GameObject Pnl_Salir;
	private int tDestapada, numDestapada;
	private AudioSource[] audios; // 0 Musica de fondo, 1 Sonido de pierde
	private int fase;
	public static int puntosPly1;		// Por partida (cuando se pasa fase)
	public static int puntosPly2;		// Por partida (cuando se pasa fase
	private int puntosPly1_copia;
	// Dificultad: 1 es media; 1.25 es mas facil: 0.75 es mas dificil
	private float dificultad;
	/// <summary>
	/// Consecutive matches. The third in a row spawns a gift and resets it, and any failure resets
	/// it.
	/// </summary>
	private int exitosSeguidos;
	/// <summary>
	/// Highest level reached. It is loaded from PlayerPrefs once and saved when a normal
	/// single-player run passes it.
	/// </summary>
	private int maxlevel;
	public GameObject pnl1j;
	public GameObject pnl2j;

	private Ads bannerWrapper;

	/// <summary>
	/// Statics survive scene loads, so scores, camera state and flags are reset here before the
	/// first level is built.
	/// </summary>
	void Awake() {
		Screen.orientation = ScreenOrientation.Portrait;
		Input.simulateMouseWithTouches = false;

		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;

		exitosSeguidos = 0;

		audios = GetComponents<AudioSource>();
		fondo = -1;
		estadoCamara = 1;
		cambioCamDestino = false;

		puntosPly1 = 0;
		puntosPly2 = 0;
		puntosPly1_copia = puntosPly1;
		// The text components must be looked up before lanzafase, because Crear writes textCenter
		// and, in two-player mode, colours the player labels.
		textCenter = textFase.GetComponent<Text>();
		textTime = textTiempo.GetComponent<Text>();
		// Two-player mode uses its own score and name labels. In single player only textScore1 is
		// set, so textScore2 and the player labels stay null.
		if (dosj > 0) {
			textScore1 = textPtos1.GetComponent<Text>();
			textScore2 = textPtos2.GetComponent<Text>();
			textJugador1 = textJug1.GetComponent<Text>();
			textJugador2 = textJug2.GetComponent<Text>();
		} else {
			textScore1 = textPuntos1.GetComponent<Text>();
		}
		textMaxPuntos = textRecord.GetComponent<Text>();

		canvas = GameObject.Find("Canvas");

		Pnl_Salir.SetActive (false);
		// Practice starts at the chosen level, otherwise play starts at level 1.
		if (practicar == 0) {
			fase = 1;
		} else {
			fase = practicar;
		}
		lanzafase (fase);

		// The saved record is shown only in normal runs.
		record = PlayerPrefs.GetInt ("record", 0);
		if (practicar == 0) {
			textMaxPuntos.text = record.ToString ();
		} else {
			textMaxPuntos.text = string.Empty;
		}

		// The stored counter goes up by one each load until it exceeds cuentaPubli, then it is
		// reset to 0 and an interstitial is requested. From a stored 0, successive loads store 1,
		// 2, then 0 with an ad.
		publicidad = PlayerPrefs.GetInt ("publi", 0);
		if (publicidad > cuentaPubli) {
			PlayerPrefs.SetInt ("publi", 0);
		} else {
			PlayerPrefs.SetInt ("publi", publicidad + 1);
		}

		// The ads object is optional. Without it no banner is hidden and no interstitial is
		// requested or shown.
		GameObject adsWrapper = GameObject.Find ("myAdsObject");
		if (adsWrapper != null) {
			bannerWrapper = adsWrapper.GetComponent<Ads> ();
			bannerWrapper.bannerView.Hide ();
			if (publicidad > cuentaPubli) {
				bannerWrapper.RequestInterstitial();
			}
		}
	}

	// Volver al menú:
	public void VolverAlMenu() {
		// An interstitial is shown only on loads where Awake requested one.
		if (bannerWrapper != null) {
			bannerWrapper.bannerView.Hide ();
			if (publicidad > cuentaPubli) {
				bannerWrapper.ShowInterstitial();
			}
		}
		// timeScale is global and may be 0 from the exit panel, so it is restored before the menu
		// scene loads.
		Time.timeScale = 1;
		SceneManager.LoadScene ("Menu");
	}

	// Confirmar abandono partida 
	public void ConfirmaSalir() {
		Pnl_Salir.SetActive (false);
		Time.timeScale = 1;
		// Single player goes through finpartida to show the record or game-over screen, while
		// two-player leaves at once.
		if (dosj == 0) {
			finpartida();
		} else {
			VolverAlMenu ();
		}
	}
	// Pulsado Salir
	public void MenuSalir() {
		Pnl_Salir.SetActive (true);
		// With timeScale 0, Update skips its game block, so the clock and camera freeze.
		Time.timeScale = 0;
	}
	// Quitar Salir
	public void QuitarMenuSalir() {
		// Relies on listabk being filled by the Escape handler in Update, with indices matching
		// lista. Cards marked 2 were face up and are turned back up.
		int i = 0;
		foreach (var estado in listabk) {
			if (estado == 2) {
				lista [i].GetComponent<Carta>().Destapar(false);
			}
			i++;
		}
		Pnl_Salir.SetActive (false);
		Time.timeScale = 1;
	}

	/* 
	 * Crea una lista de cartas a partir de tx filas x tz líneas
	 * Ademas, en materials se pasan color o tipos de carta a usar  
	 */ 
	private void Crear(int tx, int tz, int grupos, Material[] materials, int[] cadena) {
		if (dosj > 0) {
			this.pnl1j.SetActive (false);
			this.pnl2j.SetActive (true);
		} else {
			this.pnl2j.SetActive (false);
			this.pnl1j.SetActive (true);
		}
		textFase.SetActive (true);
		textCenter.text = "NIVEL " + fase.ToString () + "\n\n¿LISTO?";
		textCenter.fontSize = 60;
		// The star pool is created on the first level and only hidden on later ones.
		if (l_parc == null) {
			l_parc = new GameObject[max_stars];
			for (int i = 0; i < max_stars; i++) {
				l_parc [i] = Instantiate (parc_stars);
				l_parc [i].SetActive (false);
			}
		} else {
			for (int i = 0; i < max_stars; i++) {
				l_parc [i].SetActive (false);
			}
		}
		// Cards of the previous level are destroyed before lista is replaced.
		if (lista != null) {
			for (int x = 0; x < lista.Length; x++) {
				Destroy (lista [x]);
			}
		}
		cuantosHay = new int[materials.Length];
		// State 0 keeps picks from being checked until the countdown sets state 1.
		statusGame = 0;
		// tx*tz debe ser par, sino dividir una variable entre 2 y usar el resto.
		int total = 0;

		// Without a mask every cell gets a card. With one, only nonzero entries count, so the mask
		// length must be tx*tz. Example: the min mask has 6 ones, giving 3 pairs.
		if (cadena == null) {
			total = tx * tz;
		} else {
			foreach (var i in cadena) {
				if (i != 0) {
					total++;
				}
			}
		}
		lista = new GameObject[total];
		for (int i = 0; i < cuantosHay.Length; i++) {
			cuantosHay [i] = 0;
		}
		// inicio 0 restarts the countdown in Update.
		inicio = 0;
		totalLista = 0;
		Quaternion carta_rot = cartaPrefab.transform.localRotation;

		// Drawings are dealt in order from a random start: each gets grupos cards, then the next
		// index follows, wrapping at the end of materials. If the card count is not a multiple of
		// grupos, the last drawing gets fewer, which cuantosHay records.
		int numDibujo = Random.Range (0, materials.Length);
		// The background moves to the next entry each level, wrapping to 0.
		fondo++;
		if (fondo >= fondos.Length) {
			fondo = 0;
		}
		textTiempo.SetActive (false);
		// Centres the camera on the grid. Example: tx 4 gives centrox 1.5*sizeFicha.
		float centrox = (tx - 1) * sizeFicha / 2;
		float centroy = (tz - 1) * sizeFicha / 2;
		cam.transform.position = new Vector3(centrox, cam.transform.position.y, centroy);
		CamDestino = new Vector2 (centrox, centroy);

		int cuenta = 0;
		for (int i = 0; i < tx; i++) {
			for (int j = 0; j < tz; j++) {
				// cuenta walks the mask as i*tz + j, so each written row of a mask holds one x
				// column of tz cells.
				if (cadena == null || cadena [cuenta] != 0) {
					// Each card starts 0.2 higher than the one before, so the cards fall and
					// settle, and Update waits for them to stop.
					lista [totalLista] = Instantiate (cartaPrefab, new Vector3 (i * sizeFicha, 1.0f + 0.2f * totalLista, j * sizeFicha), carta_rot);
					lista [totalLista].GetComponent<Carta> ().cambiarTipo (materials [numDibujo]);
					lista [totalLista].GetComponent<Carta> ().cambiarFondo (fondos [fondo]);
					lista [totalLista].GetComponent<Carta> ().numCarta = numDibujo;
					totalLista++;
					cuantosHay [numDibujo]++;
					if (cuantosHay [numDibujo] >= grupos) { // debe haber grupos iguales de cada, por defecto son 2.
						numDibujo++;
						if (numDibujo >= materials.Length) {
							numDibujo = 0;
						}
					}
				}
				cuenta++;
			}
		}
		// Mezcla cartas
		for (int i = 0; i < totalLista * 2; i++) {
			int c1 = Random.Range(0, totalLista);
			int c2 = Random.Range(0, totalLista);
			Vector3 posicion = lista [c1].transform.position;
			lista [c1].transform.position = lista [c2].transform.position;
			lista [c2].transform.position = posicion;
		}

		exitosSeguidos = 0;
		// maxlevel is read from PlayerPrefs only while it is still 0, that is, on the first level.
		if (maxlevel == 0) {
			maxlevel = PlayerPrefs.GetInt ("maxlevel", 1);			
		}
		if (dosj == 0) {
			// The three gift images get the new card array each level.
			imgregalo = new ImgRegalo[3]; 
			imgregalo [0] = GameObject.Find ("ImgRegalo1").GetComponent<ImgRegalo> ();
			imgregalo [1] = GameObject.Find ("ImgRegalo2").GetComponent<ImgRegalo> ();
			imgregalo [2] = GameObject.Find ("ImgRegalo3").GetComponent<ImgRegalo> ();
			imgregalo [0].lista = lista;
			imgregalo [1].lista = lista;
			imgregalo [2].lista = lista;
			if (fase > maxlevel && practicar == 0) {
				maxlevel = fase;
				PlayerPrefs.SetInt ("maxlevel", maxlevel);
				PlayerPrefs.Save ();
			}
		} else {
			coloresJugadores (dosj);
		}
		// Music starts only if it is not already playing, so it carries on across levels.
		if (!(audios [0].isPlaying)) {
			audios [0].Play ();
		}
	}

	/// <summary>
	/// Balloons appear only in single player and are parented to the UI canvas.
	/// </summary>
	private void crearGlobos(int cuantos) {
		if (dosj == 0) {
			for (int i = 0; i < cuantos; i++) {
				GameObject globo = Instantiate(globosPrefab);
				globo.transform.SetParent(canvas.transform, false);
			}
		}
	}
	/// <summary>
	/// Gifts, like balloons, appear only in single player.
	/// </summary>
	private void crearRegalo() {
		if (dosj == 0) {
			GameObject regalo = Instantiate (regaloPrefab);
			regalo.transform.SetParent(canvas.transform, false);
		}
	}

	/// <summary>
	/// True only if both corners of the renderer bounds lie inside the middle 80% of the viewport
	/// and more than 0.1 in front of the camera.
	/// </summary>
	private bool isInCamera(GameObject obj, Camera cam) {
		Bounds objBounds = obj.GetComponent<Renderer> ().bounds;

		Vector3 min = cam.WorldToViewportPoint (objBounds.min);
		Vector3 max = cam.WorldToViewportPoint (objBounds.max);

		bool boundVisible = 
			(min.z > 0.1f &&
				min.x > 0.1f && min.x < 0.9f &&
				min.y > 0.1f && min.y < 0.9f) &&
			(max.z > 0.1f &&
				max.x > 0.1f && max.x < 0.9f &&
				max.y > 0.1f && max.y < 0.9f);

		return (boundVisible);
	}

	/// <summary>
	/// Midpoint of the x and z extents of the active cards, with y 0. With no active card it
	/// returns the origin.
	/// </summary>
	private Vector3 centroCartas() {
		Vector3 centro = Vector3.zero;
		float minx = 0, minz = 0, maxx = 0, maxz = 0;
		bool first = true;
		foreach (var elem in lista) {
			if (elem.activeSelf) {
				if (first) {
					first = false;
					minx = elem.transform.position.x;
					maxx = elem.transform.position.x;
					minz = elem.transform.position.z;
					maxz = elem.transform.position.z;
				} else {
					if (elem.transform.position.x < minx) {
						minx = elem.transform.position.x;
					}
					if (elem.transform.position.z < minz) {
						minz = elem.transform.position.z;
					}
					if (elem.transform.position.x > maxx) {
						maxx = elem.transform.position.x;
					}
					if (elem.transform.position.z > maxz) {
						maxz = elem.transform.position.z;
					}
				}
			}
		}
		centro.Set ((maxx + minx)/2, 0, (maxz + minz)/2);
		return centro;
	}

	/// <summary>
	/// Shows level complete, or in two-player mode the winner or a draw, then enters state 5 with
	/// tiempo 1.5. The level clock keeps running, so finpartida later returns to the menu.
	/// </summary>
	private void finpractica() {
		textCenter.text = "¡NIVEL\nCOMPLETADO!\n";
		if (dosj != 0) {
			if (puntosPly1 > puntosPly2) {
				textCenter.text = "¡GANADOR\nJUGADOR 1!\n";
			} else if (puntosPly1 < puntosPly2) {
				textCenter.text = "¡GANADOR\nJUGADOR 2!\n";
			} else {
				textCenter.text = "¡EMPATE!\n";
			}
		}
		textCenter.fontSize = 60;
		textFase.SetActive (true);
		textTiempo.SetActive (false);
		statusGame = 5;
		tiempo = 1.5f;
	}

	/// <summary>
	/// The first call ends the game. In single player, a new record outside practice is saved and
	/// shown; otherwise the covered cards are revealed with a game-over message and sound.
	/// Two-player goes to finpractica. Both paths set state 5 and tiempo 1.5.
	/// </summary>
	private void finpartida() {
		if (statusGame != 5) {
			if (dosj == 0) {
				if (record < puntosPly1 && practicar == 0) {
					record = puntosPly1;
					PlayerPrefs.SetInt ("record", record);
					PlayerPrefs.Save ();
					textCenter.text = "¡NUEVO\nRÉCORD!\n" + record;
					textCenter.fontSize = 60;
					textMaxPuntos.text = record.ToString ();
				} else {
					foreach (var elem in lista) {
						if (elem.activeSelf) {
							if (elem.GetComponent<Carta> ().estaTapada ()) {
								elem.GetComponent<Carta> ().Destapar (false);
							}
						}
					}
					textCenter.text = "GAME\nOVER";
					textCenter.fontSize = 90;
					if (!(audios [1].isPlaying)) {
						audios [1].Play ();
					}
				}
				textFase.SetActive (true);
				textTiempo.SetActive (false);
				statusGame = 5; // Fin
				tiempo = 1.5f;
			} else {
				finpractica ();
			}
		} else if (statusGame != 5 || Input.touchCount > 0 || tiempo < -2) {
			VolverAlMenu ();
		}
	}

	/// <summary>
	/// Maps a level number to grid size, cards per group, card set, time factor and mask, then
	/// builds it with Crear.
	/// </summary>
	private void lanzafase(int fase) {
		Material[] mats = Color_materials; 
		// Fases normales: Color
		int[] min = {
			 0,1,1,0,
			 1,0,0,1,
			 0,1,1,0
		};
		int[] med = {
			 1, 1, 1, 1,
			 1, 0, 0, 1,
			 1, 0, 0, 1,
			 1, 1, 1, 1
		};
		int[] max = {
			 1, 1, 1, 1,
			 0, 1, 1, 0,
			 0, 1, 1, 0,
			 1, 1, 1, 1
		};
		// Fases de blanco y negro: Dibujos
		int[] min9x8 = {
			 0, 0, 1, 1, 0,
			 0, 1, 1, 0, 1,
			 1, 1, 0, 1, 1,
			 1, 0, 1, 1, 0,
			 0, 1, 1, 0, 0
		};
		int[] max9x8 = {
			 1, 1, 0, 1, 1,
			 1, 1, 0, 1, 1,
			 1, 0, 0, 0, 1,
			 1, 1, 0, 1, 1,
			 1, 1, 0, 1, 1
		};
		int[] max11x10 = {
			 1, 1, 1, 1, 1, 1,
			 1, 1, 0, 0, 1, 1,
			 1, 0, 1, 1, 0, 1,
			 1, 1, 0, 0, 1, 1,
			 1, 1, 1, 1, 1, 1
		};

		int[] seleccionada = null;

		switch (fase)
		{
			// Any level outside 2 to 10, including 11 onward, builds the level-1 layout: 2x4 cards
			// in 4 pairs.
			default:
				size.Set (2, 4);
				grupos = 2; 
				mats = Color_materials;
				dificultad = 1.25f;
				fase = 1;
				break;
			// 2x3 grupos
			case 2:
				size.Set (3, 4);
				grupos = 2; 
				mats = Color_materials;
				dificultad = 1.25f;
				seleccionada = min;
				break;
			// 2x6 grupos
            case 3:
                size.Set (4, 4);
				grupos = 2; 
				mats = Color_materials;
				dificultad = 1.25f;
				seleccionada = med;
				break;
			// 3x3 grupos
			case 4:
				// No mask: all 9 cells, in 3 groups of 3.
				size.Set (3, 3);
				grupos = 3; 
				mats = Color_materials;
				dificultad = 1.25f;
				break;
			// 3x4 grupos
            case 5:
                size.Set (4, 4);
				grupos = 3; 
				mats = Color_materials;
				dificultad = 1.25f;
				seleccionada = max;
				break;
			// 2x3 grupos nuevas. BW
			case 6:
				size.Set (3, 4);
				grupos = 2; 
				mats = BW_materials;
				dificultad = 1.0f;
				seleccionada = min;
				break;
			// 2x7 grupos nuevas. BW. 
			case 7:
				size.Set (5, 5);
				grupos = 2; 
				mats = BW_materials;
				dificultad = 1.0f;
				seleccionada = min9x8;
				break;
			// 3x4 grupos nuevas. BW
			case 8:
				// No mask: 12 cells, in 4 groups of 3.
				size.Set (3, 4);
				grupos = 3; 
				mats = BW_materials;
				dificultad = 1.0f;
				break;
			// 3x6 grupos nuevas. BW
			case 9:
				size.Set (5, 5);
				grupos = 3; 
				mats = BW_materials;
				dificultad = 1.0f;
				seleccionada = max9x8;
				break;
			// 3x8 grupos nuevas. BW
			case 10:
				size.Set (5, 6);
				grupos = 3; 
				mats = BW_materials;
				dificultad = 1.0f;
				seleccionada = max11x10;
				break;
		}
		Crear ((int)size.x, (int)size.y, grupos, mats, seleccionada);
	}

	/// <summary>
	/// Yellow marks the player whose turn it is and grey the other. Any other value leaves the
	/// colours unchanged.
	/// </summary>
	private void coloresJugadores(int dosj) {
		if (dosj == 1) {
			textJugador1.color = Color.yellow;
			textJugador2.color = Color.gray;
			textScore2.color = Color.gray;
			textScore1.color = Color.yellow;
		} else if (dosj == 2) {
			textJugador2.color = Color.yellow;
			textJugador1.color = Color.gray;
			textScore1.color = Color.gray;
			textScore2.color = Color.yellow;
		}
	}

	private int fondo;
	public static int statusGame; // 0 Comenzando, 1 En marcha, 2 Comprobar, 3 Acierto, 4 Fallo, 5 Final, -1 Esperar 
	/// <summary>
	/// Runs input, camera framing, countdown, clock and pick resolution in that order. Several
	/// steps return early, so later steps run only once the camera is framed and the cards are
	/// still.
	/// </summary>
	void Update () {
		// In the Windows editor the mouse stands in for touch and calls Tocada on every frame the
		// button is held. On devices only touches that begin this frame count, and only with one
		// or two fingers down.
		if (Application.platform == RuntimePlatform.WindowsEditor) {
			if (Input.GetMouseButton(0)) {
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				if ((Physics.Raycast(ray, out hit)) && (hit.collider != null)) {
					Carta carta = hit.transform.gameObject.GetComponent<Carta>();
					if (carta != null) {
						carta.Tocada();
					}
				}
			}
		} else {
			if (Input.touchCount > 0 && Input.touchCount < 3) {
				foreach (Touch toqueo in Input.touches) {
					if (toqueo.phase == TouchPhase.Began) {
						Ray ray = Camera.main.ScreenPointToRay(toqueo.position);
						RaycastHit hit;
						if ((Physics.Raycast(ray, out hit)) && (hit.collider != null)) {
							Carta carta = hit.transform.gameObject.GetComponent<Carta>();
							if (carta != null) {
								carta.Tocada();
							}
						}
					}
				}
			}
		}
		// With timeScale 0 (exit panel open) nothing below runs.
		if (Time.timeScale != 0) {
			float deltaT = Time.deltaTime;

			// Escape works only after the countdown. On the end screen it confirms exit. Otherwise
			// it records each card as 0 inactive, 1 face down or 2 face up, covers the face-up
			// ones, and opens the exit panel.
			if (Input.GetKey ("escape") && inicio == -1) {
				if (statusGame == 5) {
					ConfirmaSalir ();
					return;
				} else {
					listabk = new int[lista.Length];
					int i = 0;
					foreach (var elem in lista) {
						if (!elem.activeSelf) {
							listabk [i] = 0;
						} else if (elem.GetComponent<Carta> ().estaTapada ()) {
							listabk [i] = 1;
						} else {
							elem.GetComponent<Carta> ().Tapar (false);
							listabk [i] = 2;
						}
						i++;
					}
					MenuSalir ();
				}
			}

			// If any active card is outside the view, the camera backs off and the frame ends
			// here, so the countdown and clock wait until everything fits.
			foreach (var elem in lista) {
				if (elem.activeSelf) {
					if (!isInCamera (elem, cam)) {
						cam.transform.Translate (new Vector3 (0, 0, -deltaT));
						estadoCamara = 2;
						return;
					}
				}
			}

			// Mover Camara:
			if (cambioCamDestino) {
				// Pans toward CamDestino at one unit per second per axis until both gaps are
				// within minDDestino. Example: gap_x 0.3 moves deltaT along x, while gap_x 0.04
				// stops that axis. Once both are 0, zooming in resumes.
				float gap_x = CamDestino.x - cam.transform.position.x;
				float sign_x = Mathf.Sign(gap_x);			
				float gap_y = CamDestino.y - cam.transform.position.z;
				float sign_y = Mathf.Sign(gap_y);			
				if ((gap_x*sign_x) > minDDestino) {
					gap_x = deltaT* sign_x;
				} else {
					gap_x = 0;
				}
				if ((gap_y*sign_y) > minDDestino) {
					gap_y = deltaT*sign_y;
				} else {
					gap_y = 0;
				}
				if (gap_x == 0 && gap_y == 0) {
					estadoCamara = 1;
					cambioCamDestino = false;
				} else {
					cam.transform.Translate (new Vector3(gap_x,gap_y,0));
				}
			} else if (estadoCamara == 1) {
				// Se acerca la camara. Si todas las cartas estan dentro, sigue, sino, aleja y sigue estado 2
				cam.transform.Translate (new Vector3(0, 0, deltaT));
				foreach (var elem in lista) {
					if (elem.activeSelf) {
						if (!isInCamera (elem, cam)) {
							// Undo the step that pushed a card out, and stop zooming.
							cam.transform.Translate (new Vector3 (0, 0, -deltaT));
							estadoCamara = 2;
							break;
						}
					}
				}
			} else {
				// Reached with estadoCamara 2 or 3 and no pan pending.
				estadoCamara = 3; // Sigue en partida
			}
			// Any active card still moving faster than 0.1 restarts the zoom and ends the frame,
			// so the countdown waits for the cards to settle.
			foreach (var elem in lista) {
				if (elem.activeSelf) {
					Rigidbody objetoRB = elem.GetComponent<Rigidbody>();
					if (objetoRB.velocity.magnitude > 0.1) {
						estadoCamara = 1;
						return;
					}
				}
			}

			// Conteo inicial.
			if (estadoCamara == 3 && inicio >= 0) {
				// Cuenta Inicial de juego.
				if (inicio < tiempoShow) {
					// segundos counts 3, 2, 1 and the last second shows ¡YA! Example: inicio 2.4
					// gives (int)1.6 = 1, and inicio 3.2 gives 0.
					inicio += deltaT;
					int segundos = (int)(tiempoShow - inicio);
					if (segundos >= 1) {
						textCenter.text = segundos.ToString ();
						textCenter.fontSize = 90 + (int)(30 * inicio);
					} else {
						textCenter.text = "¡YA!";
						textCenter.fontSize = 90 + (int)(inicio * inicio * 10);
					}
				} else {
					// After tiempoShow seconds every card is covered, play starts, and the clock
					// is set from the card count and dificultad: 8 cards at 1.25 give 1 + 10 = 11
					// seconds.
					foreach (var elem in lista) {
						elem.GetComponent<Carta> ().Tapar (false);
					}
					inicio = -1;
					statusGame = 1; // Comienza juego
					textFase.SetActive (false);
					tiempo = 1 +  (int)(lista.Length * dificultad);
					textTime.text = ((int) tiempo).ToString ();
                    textTime.color = yellowColor;
                    textTiempo.SetActive (true);
				}
			} else if (inicio == -1) {
				// The clock runs whenever play has started, including on the end screen, where it
				// times the return to the menu.
				tiempo -= deltaT;
				textTime.text = ((int) tiempo).ToString ();
				if (tiempo <= 10) // 10 Seg o menos:
                {
                    textTime.color = redColor;
                } 
				if (tiempo <= 0) {
					finpartida ();
				}
			}
			// Refreshes the score label when puntosPly1 has changed since the last frame.
			if (puntosPly1 != puntosPly1_copia) {
				puntosPly1_copia = puntosPly1;
				textScore1.text = puntosPly1.ToString ();
			}
			if (statusGame == 3 || statusGame == 4) {
				if (waitTmp >= 0) {
					waitTmp -= deltaT; // Espera entre Acierto y Fallo para volver a estado 1 
				} else {
					// A match removes every active card of the matched drawing and gives one point
					// each to the current player (player 1 in single player too), so a group of 3
					// is worth 3.
					if (statusGame == 3) {
						bool quedan = false;
						foreach (var elem in lista) {
							if (elem.activeSelf) {
								if (elem.GetComponent<Carta> ().numCarta == numDestapada) {
									if (dosj < 2) {
										puntosPly1++;
									} else {
										puntosPly2++;
									}
									elem.SetActive (false);
								} else {
									quedan = true;
								}
							}
						}
						if (dosj == 0) {
							puntosPly1_copia = puntosPly1;
						}
						if (dosj < 2) {
							textScore1.text = puntosPly1.ToString ();
						} else {
							textScore2.text = puntosPly2.ToString ();
						}
						// Every third consecutive match spawns a gift.
						exitosSeguidos++;
						if (exitosSeguidos > 2) {
							crearRegalo ();
							exitosSeguidos = 0;
						}
						// Board cleared: normal runs get one balloon per 5 seconds left (23.7 s
						// gives 4) and the next level. Returning here skips the turn swap and the
						// reset to state 1, since Crear sets state 0.
						if (!quedan) {
							if (practicar == 0) {
								crearGlobos((int) (tiempo / 5));
								fase++;
								lanzafase (fase);
								return;
							} else {
								finpractica ();
								return;
							}
						} else {
							// Se Alejan antes de volver a jugar:
							estadoCamara = 1;
							// Pan to the middle of the remaining cards, then zoom in again from
							// estadoCamara 1.
							Vector3 centro = centroCartas ();
							CamDestino.x = centro.x;
							CamDestino.y = centro.z;
							cambioCamDestino = true;
						}
					} else {
						// A failure turns the face-up cards back down and breaks the streak.
						foreach (var elem in lista) {
							if (elem.activeSelf) {
								if (!elem.GetComponent<Carta> ().estaTapada ()) {
									elem.GetComponent<Carta> ().Tapar (true);
								}
							}
						}
						exitosSeguidos = 0;
					}
					// In two-player mode the turn passes after every resolved pick, match or not.
					if (dosj == 2) {
						dosj = 1;
						coloresJugadores (dosj);
					} else if (dosj == 1) {
						dosj = 2;
						coloresJugadores (dosj);
					}
					statusGame = 1;
				}
			}
			// Checks the face-up cards. All must share the first one's numCarta, and a different
			// one is an immediate failure. Reaching cuantosHay face-up cards of that drawing is a
			// match. Otherwise the state returns to 1 and more cards can be turned.
			if (statusGame == 2) {
				tDestapada = 0;
				numDestapada = -1;
				statusGame = 1;
				foreach (var elem in lista) {
					if (elem.activeSelf && !elem.GetComponent<Carta>().estaTapada()) {
						if (tDestapada == 0 || numDestapada == elem.GetComponent<Carta>().numCarta) {
							if (numDestapada == -1) {
								numDestapada = elem.GetComponent<Carta> ().numCarta;
							}
							tDestapada++;
							// Each matching face-up card takes the first inactive or free star
							// from the pool. Toggling the star off and on restarts its effect.
							foreach (var v in l_parc) {
								if (!v.activeSelf || v.GetComponent<Billboard>().disponible() ) {
									v.transform.position = elem.transform.position;
									// Para reniciar animación:
									v.SetActive (false);
									v.SetActive (true);
									break;
								}
							}
							// Comparing with cuantosHay rather than grupos keeps a shorter last
							// group matchable.
							if (tDestapada == cuantosHay [numDestapada]) {
								statusGame = 3; // Acierto
								waitTmp = waitTimeExito - deltaT;
								exitoSound.Stop ();
								exitoSound.Play ();
								return;
							}
						} else {
							statusGame = 4; // Fallo
							waitTmp = waitTimeFracaso - deltaT;
							foreach (var elem2 in l_parc) {
								elem2.SetActive (false);
							}
							fracasoSound.Stop ();
							fracasoSound.Play ();
							return;
						}
					}
				}
				// With no match or failure yet, the stars are hidden again, so they stay visible
				// only on a match.
				foreach (var elem in l_parc) {
					elem.SetActive (false);
				}
			}
		}
	}
}
