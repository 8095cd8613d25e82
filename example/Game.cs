/*
 * Builds the whole game in code: Start resets the Host, registers the layers, the input actions,
 * the resources and the scenes, adds a keyboard and a mouse, then loads the named scene. Register
 * must run before any scene builder, because builders read Controls and fill the prefab cache that
 * it empties. The helpers below create GameObjects and components for every scene. Prefab keeps
 * one Host.Asset result per name until the next Register.
 */
using System;
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What Unity's editor gives the game, built in code: the project's layers, the input actions, the
/// Resources placeholders, the prefabs and the scenes. Start resets the stand-in and loads a scene.
/// </summary>
public static partial class Game
{
    /// <summary>
    /// Layer indices declared in Register and given to solids; PlayerLayer also makes the
    /// allowedLayers masks of mode levels (1 &lt;&lt; 7 = 128).
    /// </summary>
    public const int GroundLayer = 6;
    public const int PlayerLayer = 7;
    public const int BlockingLayer = 8;

    /// <summary>The project's input actions asset, shared by every prefab that names it.</summary>
    public static TGCB Controls { get; private set; }

    /// <summary>
    /// Register runs before LoadScene, so the scene name must be one it adds, such as "MainMenu" or
    /// "LavaPit".
    /// </summary>
    public static void Start(string scene)
    {
        Host.Reset();
        Register();
        Host.Device("keyboard");
        Host.Device("mouse");
        Host.LoadScene(scene);
    }

    /// <summary>
    /// A fresh TGCB replaces Controls and the prefab cache is cleared before RegisterResources, so
    /// prefabs built from here on read this start's Controls.
    /// </summary>
    public static void Register()
    {
        Host.DeclareLayer(GroundLayer, "Ground");
        Host.DeclareLayer(PlayerLayer, "Player");
        Host.DeclareLayer(BlockingLayer, "Blocking");
        Controls = new TGCB();
        prefabs.Clear();
        RegisterResources();
        Host.RegisterScene("MainMenu", BuildMainMenu);
        Host.RegisterScene("CharacterSelection", BuildCharacterSelection);
        Host.RegisterScene("GameModeSelection", BuildGameModeSelection);
        // JPNGardens uses the one-argument BuildMatch, which adds Battle scoring; the returned
        // Match is discarded.
        Host.RegisterScene("JPNGardens", () => BuildMatch("Battle"));
        RegisterModeLevels();
    }

    /// <summary>Each game mode GameModeSelection offers, with the level scene that plays it.</summary>
    public static readonly (string mode, string scene)[] Modes =
    {
        ("Battle", "JPNGardens"),
        ("Floor is Lava", "LavaPit"),
        ("Four-Ball", "FurBallCourt"),
        ("Paint the Town", "PaintTown"),
        ("Water Whirl", "WhirlPool")
    };


    // ---------------- building helpers ----------------

    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    /// <summary>A prefab built once per start, as an asset outside every scene.</summary>
    static GameObject Prefab(string name, Func<GameObject> build)
    {
        // Only the first request for a name calls build; later requests get the cached asset, even
        // if they pass a different builder.
        if (!prefabs.TryGetValue(name, out var prefab)) prefabs[name] = prefab = Host.Asset(build);
        return prefab;
    }

    static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0, bool active = true)
    {
        var go = new GameObject(name);
        // worldPositionStays is false, so x, y, z are local to the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        go.SetActive(active);
        return go;
    }

    /// <summary>Adds a component and sets its serialized fields by name, as scene data does.</summary>
    static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        // Reuses a T already on the object, so a second Add on one object sets fields on the same
        // instance.
        T c = go.GetComponent<T>() ?? go.AddComponent<T>();
        // Fields come in name/value pairs: ("amount", 4) sets amount to 4.
        for (int i = 0; i < fields.Length; i += 2) Host.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    static BoxCollider Box(GameObject go, float sx, float sy, float sz, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(sx, sy, sz);
        box.isTrigger = trigger;
        return box;
    }

    static TextMeshProUGUI Text(Transform parent, string name, string text = "", bool active = true)
    {
        var t = Obj(name, parent, active: active).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static Button Button(Transform parent, string name, UnityEngine.Object target, string method, object argument = null)
    {
        var b = Obj(name, parent).AddComponent<Button>();
        if (target != null) Host.Wire(b.onClick, target, method, argument);
        return b;
    }

    static Material Mat(string name, Color color)
    {
        var m = new Material(Shader.Find("Standard")) { name = name };
        m.color = color;
        return m;
    }

    static Renderer Draw<T>(GameObject go, Material material) where T : Renderer
    {
        var r = go.AddComponent<T>();
        r.sharedMaterial = material;
        return r;
    }

    /// <summary>
    /// A mono clip at 44100 Hz: 0.5 s gives 22050 samples and 60 s gives 2646000.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    static Sprite Picture(string name)
    {
        var texture = new Texture2D(64, 64) { name = name };
        // The sprite covers the whole 64 x 64 texture, with its pivot in the centre.
        return Sprite.Create(texture, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
    }

    static GameObject Solid(string name, Transform parent, float x, float y, float z, float sx, float sy, float sz, int layer, Material material = null)
    {
        var go = Obj(name, parent, x, y, z);
        go.layer = layer;
        Box(go, sx, sy, sz);
        // Without a material the solid is only a collider, as the arena walls are.
        if (material != null) Draw<MeshRenderer>(go, material);
        return go;
    }
}
