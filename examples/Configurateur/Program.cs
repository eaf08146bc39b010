// The host: does what the Unity scene and player would do for Configurateur, on the UnityEngine
// stand-in (stubs/), and plays one frame for each typed command.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? short.Parse(args[0]) : (short)0);
        StandIn.Frame();
        Run(Console.In);
    }

    /// <summary>
    /// Builds the scene (canvas, camera, floor, wall template, Configurateur); Unity starts it in
    /// the first frame.
    /// </summary>
    public static Configurateur Start(short requestSceneId)
    {
        new GameObject("Canvas").AddComponent<Canvas>();
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 1.6f, -8);

        // 0.1 thick and centred at -0.05, the floor's top face lies at y = 0; it spans x from -5.5
        // to 5.5 and z from -15 to 15.
        var floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
        floor.name = "Floor";
        floor.transform.position = new Vector3(0, -0.05f, 0);
        floor.transform.localScale = new Vector3(11, 0.1f, 30);

        var walls = new GameObject("Walls");
        // The side walls stand on the floor's edges at x = ±5.5 and the end walls at z = ±15; 3
        // high and centred at 1.5, each rises from y = 0 to 3.
        Wall(walls, new Vector3(-5.5f, 1.5f, 0), new Vector3(0.2f, 3, 30));
        Wall(walls, new Vector3(5.5f, 1.5f, 0), new Vector3(0.2f, 3, 30));
        Wall(walls, new Vector3(0, 1.5f, -15), new Vector3(11, 3, 0.2f));
        Wall(walls, new Vector3(0, 1.5f, 15), new Vector3(11, 3, 0.2f));
        walls.SetActive(false);

        var toolbox = ScriptableObject.CreateInstance<EntityToolbox>();
        // Only the plug goes on walls and has bounds, so Item disables rotation for it alone; the
        // procedural wall has no path and, not being a mesh entity, gets no category.
        toolbox.entities = new[]
        {
            Item(Entity.Type.MeshEntity, "Table/Table", "Table", EntityConstraint.Type.Floor, EntityCategory.Category.Surface),
            Item(Entity.Type.MeshEntity, "Siege/Siege", "Chair", EntityConstraint.Type.Floor, EntityCategory.Category.Chair),
            Item(Entity.Type.MeshEntity, "Lampe/Lampe", "Lamp", EntityConstraint.Type.Floor, EntityCategory.Category.Desktop),
            Item(Entity.Type.MeshEntity, "prise230v.gltf", "Plug", EntityConstraint.Type.Wall, EntityCategory.Category.NoStack, 0, 1, 0, 0.2f, 0, 1),
            Item(Entity.Type.ProceduralEntity, "", "Wall", EntityConstraint.Type.Floor)
        };

        var configurateur = new GameObject("Configurateur").AddComponent<Configurateur>();
        configurateur.toolbox = toolbox;
        configurateur.toggleToolbox = KeyCode.Tab;
        configurateur.wallParts = new List<GameObject> { walls };
        configurateur.splashscreenAndroid = new Texture2D(1, 1);
        configurateur.splashscreenStandalone = new Texture2D(1, 1);
        // These fields need no order among them: the Configurateur is started only in the first
        // frame, after Start returns.
        configurateur.requestSceneId = requestSceneId;
        return configurateur;
    }

    /// <summary>
    /// Applies each command line in one frame; lines starting with # are skipped.
    /// </summary>
    public static void Run(TextReader input)
    {
        for (string line = input.ReadLine(); line != null; line = input.ReadLine())
        {
            Apply(line);
        }
    }

    /// <summary>
    /// The first word names the command and the rest, split at single spaces, are its arguments:
    /// "touch 0 100 200" begins finger 0 at (100, 200) and plays one frame. A missing or empty
    /// argument throws.
    /// </summary>
    public static void Apply(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return;
        string[] words = line.Split(' ', 2);
        string[] values = words.Length > 1 ? words[1].Split(' ') : new string[0];
        int frames = 1;
        switch (words[0])
        {
            case "touch": StandIn.Touch(int.Parse(values[0]), float.Parse(values[1]), float.Parse(values[2]), TouchPhase.Began); break;
            case "move": StandIn.Touch(int.Parse(values[0]), float.Parse(values[1]), float.Parse(values[2]), TouchPhase.Moved); break;
            // Only the finger id counts: the input layer ends the touch where it last was, not at
            // 0, 0.
            case "release": StandIn.Touch(int.Parse(values[0]), 0, 0, TouchPhase.Ended); break;
            // Two frames, because the input layer reports a queued key as down in one frame and as
            // up in the next, so code waiting for either sees it.
            case "key": StandIn.Key(Enum.Parse<KeyCode>(values[0])); frames = 2; break;
            case "axis": StandIn.Axes(float.Parse(values[0]), float.Parse(values[1])); break;
            case "look": StandIn.Look(float.Parse(values[0]), float.Parse(values[1])); break;
            case "press": StandIn.Press(words[1]); break;
            // Calls the button's listeners directly; with no object of that name, or no Button on
            // it, nothing is invoked but the frame is still played.
            case "click": GameObject.Find(words[1])?.GetComponent<Button>()?.onClick.Invoke(); break;
            case "wait": frames = int.Parse(values[0]); break;
            // An unknown command plays no frame.
            default: Debug.LogWarning("Unknown command: " + line); return;
        }
        for (int i = 0; i < frames; ++i) StandIn.Frame();
    }

    private static void Wall(GameObject walls, Vector3 position, Vector3 scale)
    {
        var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.name = "Wall";
        wall.transform.SetParent(walls.transform);
        wall.transform.position = position;
        wall.transform.localScale = scale;
    }

    /// <summary>
    /// Entries start from the default constraints plus one surface type; any numbers after the
    /// category become the bounds and also disable rotation, as the plug's six do, while entries
    /// without them keep an empty array and free rotation.
    /// </summary>
    private static Entity.EntityInfo Item(Entity.Type type, string path, string name, EntityConstraint.Type surface, EntityCategory.Category category = EntityCategory.Category.NoStack, params float[] bounds)
    {
        var item = new Entity.EntityInfo(type, path, name);
        item.thumbnail = new Texture2D(1, 1);
        item.cRUD = new EntityCRUD(15);
        item.constraints = EntityConstraint.DefaultConstraint();
        item.constraints.types.Add(surface);
        if (type == Entity.Type.MeshEntity) item.constraints.categories.Add(category);
        item.constraints.boundsArray = bounds;
        item.constraints.disableRotation = bounds.Length > 0;
        return item;
    }
}
