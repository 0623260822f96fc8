// The host's part: builds the demo scene in code, as a Unity scene would hold it, runs its frames
// on the engine stand-in and takes a player's actions as typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DiceSuite;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Builds one complete demo scene on construction and then drives it: each command becomes a menu
/// change or simulated touches, followed by frames run through Host until the dice come to rest.
/// </summary>
public class DemoScene
{
    /// <summary>
    /// Command prints this for any line it does not recognise, and Main prints it once after the
    /// first settle.
    /// </summary>
    public const string Usage = "commands: slider white|red|blue|black|aa VALUE, toggle postprocessing|shadows|triggers|allatonce, settings, quit, tap X Y, drag X1 Y1 X2 Y2, show, wait SECONDS";
    /// <summary>
    /// Dice prefabs go on layer 8, and both DieClicker and DieGather get the mask 1 &lt;&lt; 8 =
    /// 256, so their picks see only dice.
    /// </summary>
    public const int DiceLayer = 8;
    /// <summary>
    /// Each colour gets this many position markers, and each colour slider is given this as its
    /// starting value.
    /// </summary>
    public const int SpotsPerColor = 5;
    // Face n shows on the side FaceSides[n - 1] of a die, and on top when it is turned by
    // FaceTurns[n - 1]; opposite faces add up to 7.
    public static readonly Vector3[] FaceSides = { Vector3.up, new Vector3(0, 0, 1), new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, 0, -1), new Vector3(0, -1, 0) };
    /// <summary>
    /// Worked example: face 2 sits on side (0, 0, 1), and Euler (270, 0, 0) is a 270-degree turn
    /// about x that carries (0, 0, 1) to (0, 1, 0), so face 2 ends on top.
    /// </summary>
    static readonly Vector3[] FaceTurns = { Vector3.zero, new Vector3(270, 0, 0), new Vector3(0, 0, 90), new Vector3(0, 0, 270), new Vector3(90, 0, 0), new Vector3(180, 0, 0) };

    public readonly Camera Camera;
    public readonly DieManager Manager;
    public readonly DemoUI Menu;
    public readonly DieAudio Audio;
    public readonly DieColor[] Colors;
    public readonly DieCollide[] Walls;
    public readonly GameObject Floor;
    public readonly DiceCounter[] Counters = new DiceCounter[4];
    /// <summary>
    /// MenuState pairs the first four keys with Counters by position, so the colour sliders are
    /// added in Counters' order before "aa".
    /// </summary>
    public readonly Dictionary<string, Slider> Sliders = new Dictionary<string, Slider>();
    public readonly Dictionary<string, Toggle> Toggles = new Dictionary<string, Toggle>();

    /// <summary>
    /// Everything is built under an inactive root, which is turned on at the end, so the scripts
    /// wake with their fields set, as when Unity loads a scene.
    /// </summary>
    public DemoScene(bool gather)
    {
        var root = new GameObject("Scene");
        root.SetActive(false);
        Transform scene = root.transform;
        // Prefabs, sound prefabs and the markers for DieVectorGeneration never run.
        Transform prefabs = Make("Prefabs", scene);
        prefabs.gameObject.SetActive(false);

        // With the 1000 by 600 screen set below, this rectangle is the 120-pixel strip from x 880
        // to the right edge, at full height.
        Add<EventSystem>("EventSystem", scene).menuArea = new Rect(880, 0, 120, 600);
        Camera = Add<Camera>("Main Camera", scene);
        // Euler 90 about x turns the camera's forward (0, 0, 1) to (0, -1, 0), so it looks
        // straight down from y 20. With orthographic size 6 and aspect 1000/600 it sees x from -10
        // to 10 and z from -6 to 6. The far plane of 20 reaches the y 0 plane.
        Camera.transform.SetPositionAndRotation(new Vector3(0, 20, 0), Quaternion.Euler(new Vector3(90, 0, 0)));
        Camera.orthographic = true;
        Camera.orthographicSize = 6;
        Camera.farClipPlane = 20;
        Camera.pixelWidth = 1000;
        Camera.pixelHeight = 600;
        Camera.gameObject.AddComponent<UniversalAdditionalCameraData>();

        Audio = Add<DieAudio>("DieAudio", scene);
        // Each clip's sample count is its length times 44100, mono: 0.15 seconds gives 6615
        // samples. The sources are made under the inactive prefabs object.
        Audio.SoundLibrary = new[] { ("DieHit", 0.15f), ("DiePull", 0.05f), ("CanToss", 0.5f), ("WallHit", 0.15f) }.Select(sound =>
        {
            var source = Add<AudioSource>(sound.Item1, prefabs);
            source.clip = AudioClip.Create(sound.Item1, (int)(sound.Item2 * 44100), 1, 44100, false);
            return source;
        }).ToArray();
        // poolMax is private, so it is set by reflection through Set.
        Set(Audio, "poolMax", 2);

        // DieBox places the walls, floor and top box from the camera; the walls are 2 thick.
        var box = Add<DieBox>("DieBox", scene);
        box.cam = Camera;
        box.LeftScreenBox = Block("LeftScreenBox", new Vector3(2, 20, 14), scene);
        box.RightScreenBox = Block("RightScreenBox", new Vector3(2, 20, 14), scene);
        box.TopScreenBox = Block("TopScreenBox", new Vector3(22, 20, 2), scene);
        box.BottomScreenBox = Block("BottomScreenBox", new Vector3(22, 20, 2), scene);
        box.TopBox = Block("TopBox", new Vector3(22, 2, 14), scene);
        // Floor and box.DiceFloor are the same object.
        box.DiceFloor = Floor = Block("DiceFloor", new Vector3(22, 2, 14), scene);
        Walls = new[] { box.LeftScreenBox, box.RightScreenBox, box.TopScreenBox, box.BottomScreenBox }.Select(wall =>
        {
            var collide = wall.AddComponent<DieCollide>();
            collide.OnCollisionEvents = new UnityEvent();
            // The listener looks up DieAudio.Instance when a wall is hit, not when it is added,
            // and does not use the Audio field.
            collide.OnCollisionEvents.AddListener(() => DieAudio.Instance.PlaySound("WallHit"));
            return collide;
        }).ToArray();

        Transform managerObject = Make("DieManager", scene);
        // Left inactive, so DieManager, DieClicker and DieGather do not wake when the root turns
        // on, since Host only wakes active children. The object is handed to DieBox in the next
        // line.
        managerObject.gameObject.SetActive(false);
        box.DieManager = managerObject.gameObject;
        Manager = managerObject.gameObject.AddComponent<DieManager>();
        Transform pools = Make("DicePools", managerObject);
        // Objects kept under this inactive object get no Start, FixedUpdate or Update, since Host
        // runs only active and enabled scripts.
        pools.gameObject.SetActive(false);
        Set(Manager, "DicePoolsTransform", pools.gameObject);
        // The entry and the exit lie outside the left and right walls, where no thrown die goes.
        Manager.DieEnterTransform = Make("DieEnter", scene);
        Manager.DieEnterTransform.position = new Vector3(-12, 2.5f, 0);
        Manager.DieExit = Add<DieRemover>("DieExit", scene);
        Manager.DieExit.transform.position = new Vector3(12, 2.5f, 0);
        var exitBox = Manager.DieExit.gameObject.AddComponent<BoxCollider>();
        exitBox.isTrigger = true;
        // A trigger box 3 units on each side, centred on the exit point.
        exitBox.size = new Vector3(3, 3, 3);
        Manager.dieClicker = managerObject.gameObject.AddComponent<DieClicker>();
        Manager.dieClicker.cam = Camera;
        Manager.dieClicker.dieMask = 1 << DiceLayer;
        // The gather argument picks exactly one input mode: DieClicker when it is false, DieGather
        // when it is true.
        Manager.dieClicker.enabled = !gather;
        Manager.dieGather = managerObject.gameObject.AddComponent<DieGather>();
        Manager.dieGather.cam = Camera;
        Manager.dieGather.dieMask = 1 << DiceLayer;
        Manager.dieGather.enabled = gather;
        Manager.ForceMulti = 8;
        Manager.TorqueMulti = 0.02f;
        Manager.WiggleDivisor = 4;

        var rotations = ScriptableObject.CreateInstance<DieRotations>();
        // One marker per face, all at the origin and turned by FaceTurns, listed in face order 1
        // to 6.
        rotations.rotationVectors = Generate(FaceTurns.Select(euler => (Vector3.zero, euler)), true, prefabs);
        string[] names = { "white", "red", "blue", "black" };
        Colors = new DieColor[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            Colors[i] = ScriptableObject.CreateInstance<DieColor>();
            Colors[i].name = names[i];
            Colors[i].RotationVectors = rotations;
            // Copies the loop index so each position lambda keeps this colour's row.
            int row = i;
            // Spot j of row r sits at x = 2j - 4 and z = 3 - 2r. White's five spots run from (-4,
            // 2.5, 3) to (4, 2.5, 3), and black's lie at z -3.
            Colors[i].PositionVectors = Generate(Enumerable.Range(0, SpotsPerColor).Select(j => (new Vector3(2 * j - 4, 2.5f, 3 - 2 * row), Vector3.zero)), false, prefabs);
            // DiePrefab reads color.name for the prefab's name, so the name must be set first.
            Colors[i].DicePrefab = DiePrefab(Colors[i], prefabs);
        }
        Colors[3].LimitDieTo = 3;
        Manager.AllUsedColors = Colors;

        Menu = Add<DemoUI>("Menu", scene);
        Menu.mainCamera = Camera;
        Menu.dieManager = Manager;
        Menu.SettingsMenu = Make("SettingsMenu", Menu.transform).gameObject;
        // MenuState reports the settings menu as shown only while it is within 0.001 of the
        // origin, so placing it at z -40 starts it hidden.
        Menu.SettingsMenu.transform.position = new Vector3(0, 0, -40);
        Menu.AAValue = Add<TextMeshProUGUI>("AAValue", Menu.transform);
        for (int i = 0; i < names.Length; i++)
        {
            var slider = Sliders[names[i]] = Add<Slider>(names[i], Menu.transform);
            Counters[i] = Add<DiceCounter>("Count", slider.transform);
            Counters[i].Count = Counters[i].gameObject.AddComponent<TextMeshProUGUI>();
            // The counter is hooked before the starting value is set, and AssignDiceSlider only
            // after it. Setting the value here therefore updates the counter without calling into
            // Menu.
            slider.onValueChanged.AddListener(Counters[i].SetText);
            slider.value = SpotsPerColor;
            slider.onValueChanged.AddListener(value => Menu.AssignDiceSlider());
        }
        Menu.whiteSilder = Sliders["white"];
        Menu.redSlider = Sliders["red"];
        Menu.blueSlider = Sliders["blue"];
        Menu.blackSlider = Sliders["black"];
        // The AA slider also goes into Sliders under "aa", so "slider aa VALUE" reaches
        // Menu.AdjustAA.
        Menu.AASlider = Sliders["aa"] = Add<Slider>("AA", Menu.transform);
        Menu.AASlider.onValueChanged.AddListener(Menu.AdjustAA);
        Menu.PostProcessingToggle = Toggles["postprocessing"] = Add<Toggle>("PostProcessing", Menu.transform);
        Menu.PostProcessingToggle.onValueChanged.AddListener(on => Menu.TogglePostProcessing());
        Menu.ShadowsToggle = Toggles["shadows"] = Add<Toggle>("Shadows", Menu.transform);
        Menu.ShadowsToggle.onValueChanged.AddListener(on => Menu.ToggleShadows());
        // These two toggles have no DemoUI field. They reach their handlers only through these
        // listeners, and Command finds them through Toggles.
        Toggles["triggers"] = Add<Toggle>("Triggers", Menu.transform);
        Toggles["triggers"].onValueChanged.AddListener(Menu.SetForceUseTriggersForLanding);
        Toggles["allatonce"] = Add<Toggle>("AllAtOnce", Menu.transform);
        Toggles["allatonce"].onValueChanged.AddListener(Manager.SetBringHomeAllAtOnce);

        // The three roll events print lines, so the output shows when a roll starts, its faces per
        // colour when it finishes, and when all dice are home.
        Manager.RollStarted += () => Console.WriteLine("RollStarted");
        Manager.RollFinished += () => Console.WriteLine("RollFinished " + string.Join(" ", Colors.Select(c => c.name + " " + Faces(Manager.GetLandedOnByColor(c)))));
        Manager.AllHome += () => Console.WriteLine("AllHome");
        // Activating the root wakes every active script under it at once, with all the fields
        // above already in place.
        root.SetActive(true);
    }

    /// <summary>
    /// The active dice: every die that DieManager spawned is in DieGather's list.
    /// </summary>
    public IEnumerable<Die> Dice
    {
        // rigidbodies can be null before DieGather has a list, and then an empty array is used
        // instead. Dice that are not active and enabled are dropped.
        get { return (Manager.dieGather.rigidbodies ?? new Rigidbody[0]).Select(b => b.GetComponent<Die>()).Where(d => d.isActiveAndEnabled); }
    }

    public bool Settled
    {
        // Nothing counts as settled before DieManager has CurrentDice. After that, the dice are
        // settled once StateRunning and dieGather.pulling are both false.
        get { return Manager.CurrentDice != null && !Manager.StateRunning && !Manager.dieGather.pulling; }
    }

    /// <summary>
    /// Runs frames until the dice are at rest, at most a minute of game time.
    /// </summary>
    public void RunUntilSettled()
    {
        // At 0.02 seconds a frame, 60 / 0.02 gives a cap of 3000 frames, and a quit stops the loop
        // early.
        for (int frame = 0; frame < 60 / Host.FrameTime && !Settled && !Host.Quitting; frame++)
        {
            Host.Frame();
        }
    }

    /// <summary>
    /// Does what one typed command asks; false once the program should end.
    /// </summary>
    public bool Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Words after the first that do not parse as invariant-culture floats are dropped, so the
        // count checks below also require the right words to be numbers. For example, "drag 300
        // 450 700 150" gives [300, 450, 700, 150], and "slider red 4" gives [4].
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).Where(n => !float.IsNaN(n)).ToArray();
        string what = words.Length == 0 ? "" : words[0];
        // Tracks whether the menu line is printed after the frames; touches and waits leave it
        // off.
        bool menu = true;
        if (what == "slider" && words.Length == 3 && numbers.Length == 1 && Sliders.ContainsKey(words[1]))
        {
            Sliders[words[1]].value = numbers[0];
        }
        else if (what == "toggle" && words.Length == 2 && Toggles.ContainsKey(words[1]))
        {
            // Each toggle command flips the current state; it takes no on or off argument.
            Toggles[words[1]].isOn = !Toggles[words[1]].isOn;
        }
        else if (what == "settings" && words.Length == 1)
        {
            Menu.SetSettingsMenu();
        }
        else if (what == "quit")
        {
            Menu.Quit();
            // Returns before any frame runs, so nothing after Menu.Quit is simulated.
            return false;
        }
        else if (what == "tap" && words.Length == 3 && numbers.Length == 2)
        {
            menu = false;
            // Began and Ended go to two successive frames at the same point.
            Touch(TouchPhase.Began, numbers[0], numbers[1]);
            Touch(TouchPhase.Ended, numbers[0], numbers[1]);
        }
        else if (what == "drag" && words.Length == 5 && numbers.Length == 4)
        {
            menu = false;
            Touch(TouchPhase.Began, numbers[0], numbers[1]);
            for (int step = 1; step <= 25; step++)
            {
                // The path is split into 25 equal Moved frames. From (300, 450) to (700, 150),
                // step 1 is at (316, 438), and step 25 lands on the end point, which Ended
                // repeats.
                Touch(TouchPhase.Moved, numbers[0] + (numbers[2] - numbers[0]) * step / 25, numbers[1] + (numbers[3] - numbers[1]) * step / 25);
            }
            Touch(TouchPhase.Ended, numbers[2], numbers[3]);
        }
        else if (what == "show" && words.Length == 1)
        {
            Show();
            // Show only prints, so it returns without running frames or printing the menu a second
            // time.
            return true;
        }
        else if (what == "wait" && words.Length == 2 && numbers.Length == 1)
        {
            menu = false;
            // Accumulates FrameTime, so "wait 1" runs about 50 frames, and the RunUntilSettled
            // below may add more.
            for (float time = 0; time < numbers[0]; time += Host.FrameTime)
            {
                Host.Frame();
            }
        }
        else
        {
            Console.WriteLine(Usage);
            // An unknown or malformed line runs no frames.
            return true;
        }
        // Every handled command ends by running frames until the dice rest, up to the 3000-frame
        // cap.
        RunUntilSettled();
        if (menu)
        {
            Console.WriteLine(MenuState());
        }
        // A script running during these frames may call Application.Quit, which sets
        // Host.Quitting, so a command other than "quit" can still end the program.
        return !Host.Quitting;
    }

    public string MenuState()
    {
        var cameraData = Camera.GetUniversalAdditionalCameraData();
        // Colour names are paired with counter texts by position. The line then adds the AA text,
        // the pipeline's MSAA sample count, the camera's post-processing and shadow flags, the two
        // extra toggles and whether the settings menu is at the origin.
        return string.Join(" ", Sliders.Keys.Take(4).Zip(Counters, (name, counter) => name + " " + counter.Count.text))
            + " | AA " + Menu.AAValue.text + " | msaa " + UniversalRenderPipeline.asset.msaaSampleCount
            + " | postprocessing " + OnOff(cameraData.renderPostProcessing) + " | shadows " + OnOff(cameraData.renderShadows)
            + " | triggers " + OnOff(Toggles["triggers"].isOn) + " | allatonce " + OnOff(Toggles["allatonce"].isOn)
            + " | settings " + (Vector3.Distance(Menu.SettingsMenu.transform.position, Vector3.zero) < 1e-3f ? "shown" : "hidden");
    }

    /// <summary>
    /// The menu, then each active die's colour, face and screen position.
    /// </summary>
    public void Show()
    {
        Console.WriteLine(MenuState());
        foreach (var die in Dice)
        {
            // With the camera set up above, world (x, y, z) maps to screen ((x / 10 + 1) * 500, (z
            // / 6 + 1) * 300). The first white spot (-4, 2.5, 3) shows at 300 450, the coordinates
            // that tap and drag take.
            Vector3 screen = Camera.WorldToScreenPoint(die.transform.position);
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "die {0} face {1} at {2:0} {3:0}", die.color.name, die.LandedOn, screen.x, screen.y));
        }
    }

    void Touch(TouchPhase phase, float x, float y)
    {
        // Each touch takes a whole frame of its own, always as finger 0.
        Host.Frame(new Touch { fingerId = 0, phase = phase, position = new Vector2(x, y) });
    }

    static string OnOff(bool on) { return on ? "on" : "off"; }

    /// <summary>
    /// A null list prints "none".
    /// </summary>
    static string Faces(List<int> faces) { return faces == null ? "none" : "[" + string.Join(",", faces) + "]"; }

    static Transform Make(string name, Transform parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        return gameObject.transform;
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Make(name, parent).gameObject.AddComponent<T>();
    }

    static GameObject Block(string name, Vector3 size, Transform parent)
    {
        var collider = Add<BoxCollider>(name, parent);
        collider.size = size;
        return collider.gameObject;
    }

    /// <summary>
    /// Sets a private [SerializeField] field, as the scene file would.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        // With these flags, GetField finds only fields that the target's own type declares, or
        // inherited fields that are not private. A private field of a base class, or a misspelled
        // name, gives null, and SetValue then throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Runs DieVectorGeneration's context-menu item on marker objects laid out at the given poses.
    /// </summary>
    static DiceVectors Generate(IEnumerable<(Vector3 position, Vector3 euler)> poses, bool rotation, Transform holder)
    {
        // Each call adds its own DieVectorGeneration and markers under holder, the inactive
        // prefabs object, so none of them wakes.
        var generation = Add<DieVectorGeneration>("VectorGeneration", holder);
        generation.VectorSO = ScriptableObject.CreateInstance<DiceVectors>();
        generation.GameObjects = poses.Select(pose =>
        {
            Transform marker = Make("Marker", holder);
            marker.SetPositionAndRotation(pose.position, Quaternion.Euler(pose.euler));
            return marker.gameObject;
        }).ToList();
        // The flag picks the setup method that fills VectorSO from the markers: true for the face
        // turns, false for the position spots. The filled VectorSO is returned either way.
        if (rotation)
        {
            generation.SetupRotators();
        }
        else
        {
            generation.SetupVectors();
        }
        return generation.VectorSO;
    }

    /// <summary>
    /// A die: a box body on the dice layer, face n's mesh on the side where face n shows, and the
    /// sensor named n on the opposite side, reaching just past it, so it touches the floor when
    /// face n is on top.
    /// </summary>
    static GameObject DiePrefab(DieColor color, Transform holder)
    {
        GameObject die = Make(color.name + "Die", holder).gameObject;
        die.layer = DiceLayer;
        var script = die.AddComponent<Die>();
        die.AddComponent<BoxCollider>();
        script.color = color;
        script.PlaySound = "DieHit";
        script.dieGlow = die.AddComponent<DieGlow>();
        // Six face meshes, indexed n - 1 for face n.
        script.dieGlow.meshes = new MeshRenderer[6];
        var sensors = new List<DieTrigger>();
        for (int n = 1; n <= 6; n++)
        {
            script.dieGlow.meshes[n - 1] = Add<MeshRenderer>("Face" + n, die.transform);
            script.dieGlow.meshes[n - 1].transform.localPosition = FaceSides[n - 1] * 0.5f;
            var sensor = Add<DieTrigger>(n.ToString(), die.transform);
            // A sensor 0.42 from the centre with radius 0.1 reaches 0.52, past the face meshes at
            // 0.5. With face 1 on top, sensor "1" sits at (0, -0.42, 0) and reaches down to y
            // -0.52.
            sensor.transform.localPosition = FaceSides[n - 1] * -0.42f;
            var sphere = sensor.GetComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 0.1f;
            sphere.enabled = false;
            sensors.Add(sensor);
        }
        // Sensors is private, so it is set by reflection; its order is faces 1 to 6.
        Set(script, "Sensors", sensors);
        return die;
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        // Passing "gather" on the command line switches input from DieClicker to DieGather.
        var scene = new DemoScene(args.Contains("gather"));
        // The scene is brought to rest before the usage text and the first Show are printed.
        scene.RunUntilSettled();
        Console.WriteLine(DemoScene.Usage);
        scene.Show();
        string line;
        // Reads until end of input or until Command returns false.
        while ((line = Console.ReadLine()) != null && scene.Command(line))
        {
        }
        // Destroys every object and clears coroutines and pending destroys, so the process ends
        // with an empty scene.
        Host.Unload();
    }
}
