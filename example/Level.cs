/*
 * Builds the play scene in code before Play: water, wall and floor colliders, the fish with its
 * procedural tail, two beers, a kill box, caviar, two camera rooms, a background, a chained tail,
 * music and the UI canvas. Each component's inspector fields are filled by name through Set, using
 * reflection. Box and Circle also append one text line per collider to layout, which Program
 * prints before play. Show later reads back the state the running scripts have changed and returns
 * it as text, one line per part.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The game's level built in code, in edit mode, as its scene would be: the fields are set as the
// inspector does, and all art and clips are blank placeholders.
public class Level
{
    /// <summary>
    /// One line per collider or placed object, in creation order; Box and Circle write their own,
    /// and the constructor writes the player and tail lines by hand.
    /// </summary>
    public readonly StringBuilder layout = new StringBuilder();
    public readonly PlayerController player;
    public readonly UIHandler ui;
    /// <summary>
    /// Kept in a field so Show can read its _saturation float; the tail material gets no field
    /// because Show never reads it.
    /// </summary>
    private readonly Material head = new Material("Head");
    /// <summary>
    /// A destroyed beer compares equal to null under Object's ==, so Show lists only the beers not
    /// yet removed.
    /// </summary>
    private readonly List<GameObject> beers = new List<GameObject>();
    private readonly Room[] rooms;
    private readonly GameObject mainCamera, background, tailTarget, music;
    private readonly LineRenderer tailLine;
    private readonly Tail tail;

    public Level(bool showMainMenu)
    {
        // Water fills x -10..30 up to y 0 as a trigger, so the surface is at y 0 and the player,
        // placed at y -2, starts under it.
        Box("Water", -10, -10, 30, 0, "WatterCollider", true);
        // Layer 3 is "Wall" in LayerMask's name table, so LayerMask.GetMask("Wall") has the bit
        // for this wall and for the floor.
        Box("Left wall", -11, -11, -10, 6, "Untagged", false).layer = 3;
        Box("Floor", -11, -11, 31, -10, "Untagged", false).layer = 3;

        var fish = Place(new GameObject("Player"), 0, -2);
        var body = fish.AddComponent<CircleCollider2D>();
        // Two circles sit on the same object: body stays solid for collisions and trigger only
        // reports overlaps; neither has its radius set here.
        var trigger = fish.AddComponent<CircleCollider2D>();
        trigger.isTrigger = true;
        // Placed at world (-0.4, -2) and then parented; SetParent keeps the world position, so it
        // stays 0.4 to the left of the fish and moves with it.
        tailTarget = Place(new GameObject("Tail target"), -0.4f, -2);
        tailTarget.transform.parent = fish.transform;
        var tailObject = new GameObject("Procedural tail");
        tailLine = tailObject.AddComponent<LineRenderer>();
        Set(tailObject.AddComponent<ProcedualTail>(), ("length", 6), ("line", tailLine), ("targetDir", tailTarget.transform),
            ("targetDistance", -0.15f), ("smoothSpeedMax", 0.05f), ("smoothSpeedMin", 0.02f), ("maxVel", 1f), ("sinIntensity", 0.02f));
        // In edit mode AddComponent sends OnValidate at once, before Set below fills the fields,
        // so OnValidate sees only the field defaults.
        player = fish.AddComponent<PlayerController>();
        // dashMaxDuration is 0.31, not 0.3, so a held dash's count of 0.02 s steps doesn't hang on rounding.
        Set(player, ("collisionCollider2D", body), ("triggerCollider2D", trigger),
            ("sprite1", Sprite("Head", fish)), ("sprite2", Sprite("Body", fish)), ("sprite3", Sprite("Fin", fish)), ("line", tailLine),
            ("HeadMaterial", head), ("TailMaterial", new Material("Tail")),
            ("splashPrefab", Prefab("Splash")), ("dashWaterPrefab", Prefab("Dash bubbles")), ("dashAirPrefab", Prefab("Dash wind")),
            ("maxVelocity", 0.1f), ("minVelocity", 0.001f), ("inputAcceleration", 50f), ("inputAirAcceleration", 1f),
            ("maxGravityVelocity", 0.25f), ("gravity", new Vector3(0, -50)), ("watterRessistance", 1f), ("watterFloat", 5f),
            ("airRessistance", new Vector3(0.5f, 0.1f)), ("dashMaxVelocity", 0.3f), ("dashStopTime", 0.05f),
            ("dashMinDuration", 0.1f), ("dashMaxDuration", 0.31f), ("dashCooldown", 0.5f), ("dashDiagonalBoost", 1.2f),
            ("dashRaycastIniDistance", 0.5f), ("dashRaycastDistance", 0.5f));
        // The fish is not made by Box or Circle, so its layout line is written here.
        layout.AppendLine("Player (0, -2), radius 0.5");

        // Beers sit at (4, -2) and (8, -2) as trigger circles of radius 0.3 tagged Pickable; the
        // list holds both for Show.
        beers.Add(Circle("Beer", 4, -2, "Pickable"));
        beers.Add(Circle("Beer", 8, -2, "Pickable"));
        // Trigger on the floor under the water, past the beers: centre (15, -8), 4 by 4.
        Box("Kill box", 13, -10, 17, -6, "KillPlayer", true);
        // Not stored, so Show never reports it.
        Circle("Caviar", 25, -2, "Caviar");

        // x -1 is Room 1's camera x, (-11 + 9) / 2, so the main camera starts where the first
        // room's virtual camera is; the brain then moves it onto any enabled virtual camera every
        // frame.
        mainCamera = Place(new GameObject("Main Camera"), -1, -2.5f, -10);
        mainCamera.AddComponent<CinemachineBrain>();
        // Room 1 spans x -11..9 and Room 2 x 11..31, with cameras centred at x -1 and 21; only
        // Room 1 is marked initial.
        rooms = new[] { MakeRoom("Room 1", -11, 9, true), MakeRoom("Room 2", 11, 31, false) };
        // z 10 puts it behind everything at z 0; Background is given the camera's GameObject, not
        // a Camera component.
        background = Place(new GameObject("Background"), 0, 0, 10);
        Set(background.AddComponent<Background>(), ("camera", mainCamera), ("parallaxFactor", 0.5f));
        Set(new GameObject("Lean tester").AddComponent<LeanTester>(), ("timeout", 5f));
        // A chain at (4, -6) whose target is the fish; Show reports its link count and the first
        // and last link's forward.
        tail = Place(new GameObject("Tail"), 4, -6).AddComponent<Tail>();
        Set(tail, ("target", fish.transform), ("count", 4));
        layout.AppendLine("Tail (4, -6), 4 links looking at the player");

        // Show looks for AudioSource components on this object's children, not on Music itself.
        music = new GameObject("Music");
        Set(music.AddComponent<MusicHandler>(),
            ("soundtracks", new List<AudioClip> { new AudioClip("BSOMenuIntro", 1.5f), new AudioClip("BSOMenuBucle", 4), new AudioClip("BSO", 8) }),
            ("soundEffects", new[] { "Beer", "Death", "DashUnderwater", "DashOutofWater", "WaterSubmersion", "WaterEmersion" }
                .Select(clip => new AudioClip(clip, 0.5f)).ToList()));

        var canvas = new GameObject("Canvas");
        var cinematicPanel = Child("Cinematic", canvas);
        var cinematic = cinematicPanel.AddComponent<CinematicScript>();
        Set(cinematic, ("dialogueText", Child("Dialogue", cinematicPanel).AddComponent<TextMeshProUGUI>()),
            ("chefImage", Child("Chef", cinematicPanel).AddComponent<Image>()), ("fishImage", Child("Fish", cinematicPanel).AddComponent<Image>()));
        // showMainMenu comes from Program and is false when --no-menu was given.
        ui = canvas.AddComponent<UIHandler>();
        Set(ui, ("mainMenu", Child("Main menu", canvas)), ("pauseMenu", Child("Pause menu", canvas)), ("endMenu", Child("End menu", canvas)),
            ("cinematicPannel", cinematic), ("beerCounterText", Child("Beer counter", canvas).AddComponent<TextMeshProUGUI>()),
            ("showMainMenu", showMainMenu));
    }

    // What the screen would show.
    public string Show()
    {
        // The angle is the heading of the fish's right axis in degrees: right (0, 1) gives 90, and
        // right (-1, 0) gives 180.
        var fish = player.transform;
        // Only one menu is named: main wins over pause and pause over end; "none" means all three
        // are inactive.
        var menu = ui.mainMenu.active ? "main" : ui.pauseMenu.active ? "pause" : ui.endMenu.active ? "end" : "none";
        var cinematic = ui.cinematicPannel;
        var dialogue = cinematic.dialogueText;
        var links = tail.links;
        // Shows only the revealed part: text "Hello" with maxVisibleCharacters 3 gives "Hel". Min
        // keeps Substring in range when the limit exceeds the length, as with the default 99999,
        // and a disabled text shows as empty.
        var text = dialogue.enabled ? dialogue.text.Substring(0, System.Math.Min(dialogue.maxVisibleCharacters, dialogue.text.Length)) : "";
        var show = new StringBuilder()
            .AppendLine($"player: {fish.position} angle {Mathf.Atan2(fish.right.y, fish.right.x) * Mathf.Rad2Deg:0} mirrored {player.sprite1.flipY}")
            .AppendLine($"air dash: _saturation {head.GetFloat("_saturation")}")
            .AppendLine($"hud: {ui.beerCounterText.text}")
            .AppendLine($"beers left: {string.Join(" ", beers.Where(b => b != null).Select(b => b.transform.position))}")
            .AppendLine($"menu: {menu} time scale {Time.timeScale}")
            .AppendLine($"cinematic: panel {On(cinematic.gameObject.active)} chef {On(cinematic.chefImage.enabled)} fish {On(cinematic.fishImage.enabled)} text \"{text}\"")
            .AppendLine($"room: {rooms.FirstOrDefault(r => r.currentRoom)?.gameObject.name}, cameras {string.Join(", ", rooms.Select(r => r.gameObject.name + " " + On(r.virtualCamera.GetComponent<CinemachineVirtualCamera>().enabled)))}")
            .AppendLine($"camera: {mainCamera.transform.position}")
            .AppendLine($"background: {background.transform.position}")
            .AppendLine($"procedural tail: first {tailLine.GetPosition(0)} last {tailLine.GetPosition(tailLine.positionCount - 1)} target {tailTarget.transform.position}")
            .AppendLine($"tail: {links.Length} links, first forward {links[0].forward} last forward {links[^1].forward}");
        // Adds one line per child that has an AudioSource; a source with no clip shows "-".
        for (int i = 0; i < music.transform.childCount; i++)
            if (music.transform.GetChild(i).gameObject.GetComponent<AudioSource>() is AudioSource source)
                show.AppendLine($"music: {source.clip?.name ?? "-"} volume {source.volume} loop {source.loop}");
        return show.ToString();
    }

    private static string On(bool on) => on ? "on" : "off";

    private Room MakeRoom(string name, float left, float right, bool initial)
    {
        // The room box runs over y -11..6, the full height of the walls, as a trigger tagged Room;
        // the Room script is handed this same BoxCollider2D below.
        var room = Box(name, left, -11, right, 6, "Room", true).AddComponent<Room>();
        // The virtual camera sits over the room's horizontal middle at y -2.5 and z -10, the same
        // height and depth as the main camera's start.
        var virtualCamera = Place(new GameObject(name + " camera"), (left + right) / 2, -2.5f, -10);
        virtualCamera.AddComponent<CinemachineVirtualCamera>();
        room.initial = initial;
        room.virtualCamera = virtualCamera;
        room.boxCollider = room.gameObject.GetComponent<BoxCollider2D>();
        return room;
    }

    private GameObject Box(string name, float left, float bottom, float right, float top, string tag, bool trigger)
    {
        // Takes edges, not a centre: Water, with x -10..30 and y -10..0, gets centre (10, -5) and
        // size 40 by 10. The tag is set in the initializer, before the object is placed.
        var box = Place(new GameObject(name) { tag = tag }, (left + right) / 2, (bottom + top) / 2);
        var collider = box.AddComponent<BoxCollider2D>();
        collider.size = new Vector2(right - left, top - bottom);
        collider.isTrigger = trigger;
        // Trigger boxes also name their tag in layout; solid ones do not.
        layout.AppendLine($"{name}: box x {left}..{right}, y {bottom}..{top}{(trigger ? ", trigger " + tag : "")}");
        return box;
    }

    private GameObject Circle(string name, float x, float y, string tag)
    {
        var circle = Place(new GameObject(name) { tag = tag }, x, y);
        var collider = circle.AddComponent<CircleCollider2D>();
        collider.radius = 0.3f;
        collider.isTrigger = true;
        layout.AppendLine($"{name}: ({x}, {y}), trigger {tag}");
        return circle;
    }

    /// <summary>
    /// Sets the world position; for an object with no parent this is also its local position.
    /// </summary>
    private static GameObject Place(GameObject gameObject, float x, float y, float z = 0)
    {
        gameObject.transform.position = new Vector3(x, y, z);
        return gameObject;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        // The child is created at the origin and then parented; SetParent keeps the world
        // position, so the child lands at world (0, 0, 0) wherever the parent is.
        child.transform.parent = parent.transform;
        return child;
    }

    private static SpriteRenderer Sprite(string name, GameObject parent) => Child(name, parent).AddComponent<SpriteRenderer>();

    // A prefab is an asset, not in the scene: kept inactive, only its copies play.
    private static GameObject Prefab(string name) => new GameObject(name) { active = false };

    /// <summary>
    /// GetField finds instance fields that are public or private on the target's own type, and
    /// public ones that are inherited; a private field of a base class is not found. An unknown
    /// name gives null, and SetValue then throws NullReferenceException; a value of the wrong type
    /// makes SetValue throw ArgumentException.
    /// </summary>
    private static void Set(object target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
