// The start: does Unity's part for the game's scripts. As the menu scene would, it makes the ad
// object and sets the mode; then it builds the game scene, runs frames, turns typed commands into
// touches and keys, and prints what the screen shows. The tests reuse its scene and commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Escena
{
    /// <summary>Seconds a frame.</summary>
    public const float Paso = 0.02f;
    const string Ordenes = "órdenes: esperar S | tocar N | escape | seguir | confirmar | salir";

    public readonly CrearCartas juego;
    public readonly GameObject canvas, fondo, cartaPrefab;
    readonly Text centro, tiempo, puntos, record, ptos1, ptos2, jug1;

    /// <summary>Arguments: --practicar N, --dosj 1, --editor.</summary>
    public Escena(params string[] args)
    {
        // Clears the object list, time, input, orientation and platform, and makes PlayerPrefs
        // read its file again, so each Escena built in the same process starts from an empty
        // scene.
        Engine.Reset();
        // The ads object is active from birth, so AddComponent runs its Awake at once, and the
        // zero-length frame then runs its Start with Time.time still 0. This happens before any
        // object of the game scene exists.
        var ads = new GameObject("myAdsObject");
        ads.AddComponent<Ads>();
        Engine.Frame(0);
        // A flag that is absent gives 0, so both static modes are off unless passed. Because they
        // are static, they must be set before the control object is activated.
        CrearCartas.practicar = Opcion(args, "--practicar");
        CrearCartas.dosj = Opcion(args, "--dosj");
        // With the editor platform, "tocar" presses the mouse button instead of sending a touch.
        if (args.Contains("--editor")) Application.platform = RuntimePlatform.WindowsEditor;

        // As a scene load does: each object is filled in while inactive, then activated.
        SceneManager.LoadScene("Juego");
        // Canvas is a root, so it starts inactive. Every object placed under it is inactive in the
        // hierarchy until the activation at the end of the constructor.
        canvas = Objeto("Canvas", null);
        for (int i = 1; i <= 3; i++) Objeto("ImgRegalo" + i, canvas).AddComponent<ImgRegalo>();
        var pnl1j = Panel("pnl1j");
        var pnl2j = Panel("pnl2j");
        centro = Texto("textFase", canvas);
        tiempo = Texto("textTiempo", canvas);
        puntos = Texto("textPuntos1", pnl1j, "0");
        record = Texto("textRecord", pnl1j);
        ptos1 = Texto("textPtos1", pnl2j, "0");
        ptos2 = Texto("textPtos2", pnl2j, "0");
        jug1 = Texto("textJug1", pnl2j);
        var salir = Objeto("Pnl_Salir", canvas);

        // Euler(90, 0, 0) turns the camera's forward z axis to point down y, so from a height of
        // 25 it looks straight down at the board.
        var camara = Objeto("Main Camera", null, 0, 25, 0);
        camara.transform.localRotation = Quaternion.Euler(90, 0, 0);
        camara.AddComponent<Camera>().fieldOfView = 20;
        fondo = Objeto("fondo", null);
        fondo.AddComponent<fondo1>();

        // The prefab root stays inactive for good: it is never woken or updated, and Cartas leaves
        // it out by reference.
        cartaPrefab = Objeto("carta", null);
        cartaPrefab.transform.localScale = new Vector3(1, 0.1f, 1);
        var carta = cartaPrefab.AddComponent<Carta>();
        cartaPrefab.AddComponent<MeshRenderer>();
        cartaPrefab.AddComponent<AudioSource>();
        cartaPrefab.AddComponent<Rigidbody>();
        cartaPrefab.AddComponent<Collider>();
        // The faces sit 0.6 above and below in local y. The root's y scale of 0.1 makes that 0.06
        // in the world, and BocaArriba reads which face is higher.
        carta.facefront = Objeto("facefront", cartaPrefab, 0, 0.6f, 0);
        carta.MeshFront = carta.facefront.AddComponent<MeshRenderer>();
        carta.faceback = Objeto("faceback", cartaPrefab, 0, -0.6f, 0);
        carta.outline = new Material("contorno");

        var destelloPrefab = Objeto("destello", null);
        var brillo = destelloPrefab.AddComponent<Billboard>();
        destelloPrefab.AddComponent<ParticleSystem>();
        destelloPrefab.AddComponent<Renderer>();
        brillo.psystem = destelloPrefab;
        brillo.materials = Materiales("estrellas", 2);

        var control = Objeto("CrearCartas", null);
        // Four sources are added. GetComponents returns them in the order they were added, so
        // indexes 2 and 3 are the third and fourth.
        for (int i = 0; i < 4; i++) control.AddComponent<AudioSource>();
        juego = control.AddComponent<CrearCartas>();
        var sonidos = control.GetComponents<AudioSource>();
        juego.exitoSound = sonidos[2];
        juego.fracasoSound = sonidos[3];
        juego.Color_materials = Materiales("color", 8);
        juego.BW_materials = Materiales("bn", 8);
        juego.fondos = Materiales("reverso", 3);
        juego.cartaPrefab = cartaPrefab;
        juego.parc_stars = destelloPrefab;
        juego.regaloPrefab = Objeto("regalo", null);
        juego.globosPrefab = Objeto("globo", null);
        juego.textFase = centro.gameObject;
        juego.textTiempo = tiempo.gameObject;
        juego.textPuntos1 = puntos.gameObject;
        juego.textRecord = record.gameObject;
        juego.textPtos1 = ptos1.gameObject;
        juego.textPtos2 = ptos2.gameObject;
        juego.textJug1 = jug1.gameObject;
        juego.textJug2 = Texto("textJug2", pnl2j).gameObject;
        juego.sizeFicha = 1.5f;
        juego.cam = camara.GetComponent<Camera>();
        juego.Pnl_Salir = salir;
        juego.pnl1j = pnl1j;
        juego.pnl2j = pnl2j;
        // Only these four roots are activated, and in this order, so the Awake of CrearCartas runs
        // after those of the panels, ImgRegalo, camera and background. The prefab roots (carta,
        // destello, regalo, globo) stay inactive.
        foreach (var g in new[] { canvas, camara, fondo, control }) g.SetActive(true);
    }

    static int Opcion(string[] args, string nombre)
    {
        int i = Array.IndexOf(args, nombre);
        // The value is the next argument parsed as an int, for example "--practicar 3" gives 3.
        return i < 0 ? 0 : int.Parse(args[i + 1]);
    }

    /// <summary>A root object starts inactive; a child goes under its parent.</summary>
    static GameObject Objeto(string nombre, GameObject padre, float x = 0, float y = 0, float z = 0)
    {
        var g = new GameObject(nombre);
        // A child keeps its local coordinates and takes its activity from its parent through
        // activeInHierarchy.
        if (padre == null) g.SetActive(false);
        else g.transform.SetParent(padre.transform, false);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    static Text Texto(string nombre, GameObject padre, string texto = "")
    {
        var t = Objeto(nombre, padre).AddComponent<Text>();
        t.text = texto;
        return t;
    }

    GameObject Panel(string nombre)
    {
        var panel = Objeto(nombre, canvas);
        var e = panel.AddComponent<entrada>();
        // Each panel is built with desplazay 2 and velocidad 4. The tests see such a panel start 2
        // above its place and reach 0 within a second.
        e.desplazay = 2;
        e.velocidad = 4;
        return panel;
    }

    static Material[] Materiales(string nombre, int cuantos) =>
        Enumerable.Range(0, cuantos).Select(i => new Material(nombre + i)).ToArray();

    public bool EnMenu => SceneManager.GetActiveScene().name == "Menu";

    /// <summary>The cards of the board, by index.</summary>
    public List<GameObject> Cartas() =>
        Engine.objects.Where(g => g.GetComponent<Carta>() != null && g != cartaPrefab).ToList();

    public static bool BocaArriba(GameObject carta)
    {
        var c = carta.GetComponent<Carta>();
        // Compares world heights, so it stays right however the card has been turned.
        return c.facefront.transform.position.y > c.faceback.transform.position.y;
    }

    /// <summary>Runs one typed command; false once the start should stop.</summary>
    public bool Ejecutar(string linea)
    {
        // Appending an empty word guarantees that partes[1] exists. A bare "esperar" or "tocar"
        // then fails its parse and falls to the default, which prints the command list.
        var partes = linea.Split(' ', StringSplitOptions.RemoveEmptyEntries).Append("").ToArray();
        int n;
        switch (partes[0])
        {
            case "esperar" when float.TryParse(partes[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s):
                // "esperar 1" runs Math.Round(1 / 0.02) = 50 frames of 0.02 s. The loop stops
                // early once the game has switched to the Menu scene.
                for (int i = (int)Math.Round(s / Paso); i > 0 && !EnMenu; i--) Engine.Frame(Paso);
                break;
            // A card number out of range, or one that is not a number, also falls to the default.
            case "tocar" when int.TryParse(partes[1], out n) && n >= 0 && n < Cartas().Count:
                var v = Camera.main.WorldToViewportPoint(Cartas()[n].transform.position);
                // Viewport values run from 0 to 1, and are scaled here to the 480 by 800 screen. A
                // card straight below the camera lands at (240, 400).
                var punto = new Vector2(v.x * Screen.width, v.y * Screen.height);
                Input.mousePosition = punto;
                // The button or touch lasts exactly one frame and is cleared right after it, so
                // one command makes one press.
                Input.buttonHeld = Application.platform == RuntimePlatform.WindowsEditor;
                if (!Input.buttonHeld) Input.touches = new[] { new Touch { position = punto, phase = TouchPhase.Began } };
                Engine.Frame(Paso);
                Input.buttonHeld = false;
                Input.touches = new Touch[0];
                break;
            case "escape":
                // The key is held for a single frame only.
                Input.keysHeld.Add("escape");
                Engine.Frame(Paso);
                Input.keysHeld.Clear();
                break;
            // The exit panel's buttons can be pressed only while it is shown.
            case "seguir" when juego.Pnl_Salir.activeInHierarchy:
                juego.QuitarMenuSalir();
                break;
            case "confirmar" when juego.Pnl_Salir.activeInHierarchy:
                juego.ConfirmaSalir();
                break;
            case "salir":
                return false;
            default:
                Console.WriteLine(Ordenes);
                break;
        }
        // False once the scene is Menu, which ends the loop in Main.
        return !EnMenu;
    }

    /// <summary>What the screen shows.</summary>
    public string Pantalla()
    {
        var l = new List<string>();
        // The centre text may hold several lines; they are joined into one line of the printout.
        if (centro.gameObject.activeInHierarchy) l.Add(string.Join(" ", centro.text.Split('\n', StringSplitOptions.RemoveEmptyEntries)));
        if (tiempo.gameObject.activeInHierarchy) l.Add("tiempo: " + tiempo.text);
        if (puntos.gameObject.activeInHierarchy) l.Add($"puntos: {puntos.text} | récord: {record.text}");
        if (ptos1.gameObject.activeInHierarchy)
            l.Add($"jugador 1: {ptos1.text} | jugador 2: {ptos2.text} | turno: jugador {(jug1.color == Color.yellow ? 1 : 2)}");
        if (juego.Pnl_Salir.activeInHierarchy) l.Add("panel de salida: seguir | confirmar");
        // Only active clones are counted. The destellos count takes each particle system that is
        // still alive, whatever its object's name.
        l.Add($"globos: {Contar("globo(Clone)")} | regalos: {Contar("regalo(Clone)")} | destellos: "
            + Engine.objects.Count(g => g.GetComponent<ParticleSystem>()?.IsAlive() == true)
            + " | fondo: " + (0 - fondo.transform.position.y).ToString("0.00", CultureInfo.InvariantCulture));
        l.Add("cartas:" + string.Concat(Cartas().Select((c, i) => $" {i}={Cara(c)}")));
        return string.Join("\n", l);
    }

    static int Contar(string nombre) => Engine.objects.Count(g => g.name == nombre && g.activeInHierarchy);

    /// <summary>
    /// A deactivated card prints "fuera", a face-up card prints the name of its tipoCarta, and any
    /// other card prints "tapada".
    /// </summary>
    static string Cara(GameObject carta) => !carta.activeSelf ? "fuera"
        : BocaArriba(carta) ? carta.GetComponent<Carta>().tipoCarta.name : "tapada";

    public static void Main(string[] args)
    {
        var escena = new Escena(args);
        Console.WriteLine(escena.Pantalla());
        string linea;
        while ((linea = Console.ReadLine()) != null && escena.Ejecutar(linea)) Console.WriteLine(escena.Pantalla());
        if (escena.EnMenu) Console.WriteLine("escena: Menu");
        // Deactivates the root objects, which runs OnDisable on their behaviours, and then writes
        // PlayerPrefs to its file.
        Engine.Quit();
    }
}
