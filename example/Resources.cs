/*
 * Registers a factory for each Resources path that character, weapon and effect objects are loaded
 * from, building each with blank materials and textures. Characters get their costume table here:
 * the last palette becomes the hidden costume and the others become the ordinary ones.
 */
using StandIn;
using UnityEngine;

/// <summary>
/// Blank placeholders for every Resources path PlayerModeler names, carrying only the components the
/// scripts look up.
/// </summary>
public static partial class Game
{
    static readonly string[] characterPaths = { "Char/HumanGuy", "Char/RedPanda", "Char/KittyCat", "Char/GirlDoll", "Char/Chameleo", "Char/UniCorny" };
    static readonly string[] weaponPaths = { "Wpn/Bread", "Wpn/Brush", "Wpn/Hmmer", "Wpn/Whisk", "Wpn/Sword", "Wpn/Fishy", "Wpn/Debug" };

    /// <summary>The name that claims each character's hidden costume.</summary>
    public const string EasterEggName = "Midas";

    static void RegisterResources()
    {
        // Substring(5) drops the Char/ prefix, so Char/RedPanda builds RedPanda. The foreach
        // variable is fresh on each iteration, so each lambda keeps its own path.
        foreach (string path in characterPaths) Host.RegisterResource(path, Host.Asset(() => Character(path.Substring(5))));
        // Substring(4) drops the Wpn/ prefix, so Wpn/Bread builds Bread.
        foreach (string path in weaponPaths) Host.RegisterResource(path, Host.Asset(() => Weapon(path.Substring(4))));
        // The electric sparks are a single particle system, while the other two effects get the
        // five-part set from EffectSet.
        Host.RegisterResource("Wpn/Fx/WeaponSparks_Elec", Host.Asset(() => Obj("WeaponSparks_Elec").AddComponent<ParticleSystem>().gameObject));
        Host.RegisterResource("Wpn/Fx/WeaponSparks_Paint", Host.Asset(() => EffectSet("WeaponSparks_Paint")));
        Host.RegisterResource("Wpn/Fx/WeaponSparks_Cartoony", Host.Asset(() => EffectSet("WeaponSparks_Cartoony")));
    }

    /// <summary>
    /// A character: Animator, SkinnedMeshRenderer, three costumes plus a hidden one claimed by name,
    /// and a hand with WeaponEffects.
    /// </summary>
    static GameObject Character(string name)
    {
        var root = Obj(name);
        root.AddComponent<Animator>();
        Draw<SkinnedMeshRenderer>(root, Mat(name + "Skin", Color.white));
        Color[][] palettes =
        {
            new[] { Color.red, Color.blue },
            new[] { Color.green, Color.yellow },
            new[] { Color.white, Color.black },
            new[] { Color.yellow, Color.yellow }
        };
        var skins = new ModelAlternativeTextures.AltTexture[palettes.Length];
        for (int i = 0; i < skins.Length; i++)
        {
            // Only the last palette is hidden: it goes to costume slot 9, is claimed by
            // EasterEggName and stays out of the reserve colour pool, while palettes 0 to 2 use
            // slots 0 to 2. Texture names follow the index, for example RedPanda_Costume3 for the
            // hidden one.
            bool hidden = i == palettes.Length - 1;
            skins[i] = new ModelAlternativeTextures.AltTexture
            {
                alternativeTextures = new[] { new Texture2D(64, 64) { name = name + "_Costume" + i } },
                alternativeMaps = new ModelAlternativeTextures.AltTexture.MapAndTexture[0],
                chosenFromCostumeSlot = hidden ? 9 : i,
                previewColorOne = palettes[i][0],
                previewColorTwo = palettes[i][1],
                chosenAsAnEasterEggWithName = hidden ? EasterEggName : "",
                isInAltPoolForReserveColors = !hidden
            };
        }
        Add<ModelAlternativeTextures>(root, "modelIdentifierForCostumes", name, "alternativeSkins", skins);
        // The hand is offset from the root and carries WeaponEffects.
        Obj("Hand", root.transform, 0.5f, 1f, 0.3f).AddComponent<WeaponEffects>();
        return root;
    }

    static GameObject Weapon(string name)
    {
        var weapon = Obj(name);
        Draw<MeshRenderer>(weapon, Mat(name, Color.gray));
        return weapon;
    }

    static GameObject EffectSet(string name)
    {
        var root = Obj(name);
        ParticleSystem Part(string part) => Obj(part, root.transform).AddComponent<ParticleSystem>();
        // Five child particle systems, each named after its role, are handed to WeaponEffectSet.
        Add<WeaponEffectSet>(root, "charging", Part("Charging"), "chargedBurst", Part("ChargedBurst"), "charged", Part("Charged"),
            "release", Part("Release"), "whiff", Part("Whiff"));
        return root;
    }
}
