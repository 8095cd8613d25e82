/*
 * Builds a player's look from Resources. Each model choice maps to one prefab path, and each
 * weapon choice maps to a weapon prefab path plus an optional effect path. SetUpPlayerModel swaps
 * the placeholder child for the chosen model, instantiates the weapon under this transform and
 * returns the weapon. EffectGet instantiates the effect with no parent, and ReTextureModel applies
 * a skin to the model found under the first child.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerModeler : MonoBehaviour
{
    const string DEFAULTEFFECT = "Wpn/Fx/WeaponSparks_Elec";

    [SerializeField] GameObject defaultPlaceholderModel;

    public static Dictionary<PlayerModelChoice, string> playerModelChoices = new()
    {
        { PlayerModelChoice.Human, "Char/HumanGuy" },
        { PlayerModelChoice.Panda, "Char/RedPanda" },
        { PlayerModelChoice.Cat, "Char/KittyCat" },
        { PlayerModelChoice.Doll, "Char/GirlDoll" },
        { PlayerModelChoice.Chameleon, "Char/Chameleo" },
        { PlayerModelChoice.Unicorn, "Char/UniCorny" }
    };
    /// <summary>
    /// Element 0 is the weapon prefab path and element 1, when present, is its effect path.
    /// Baguette has only one entry, so EffectGet falls back to DEFAULTEFFECT for it.
    /// </summary>
    public static Dictionary<PlayerWeaponChoice, string[]> playerWeaponChoices = new()
    {
        { PlayerWeaponChoice.Baguette, new string[] {"Wpn/Bread" } },
        { PlayerWeaponChoice.PaintBrush, new string[] { "Wpn/Brush", "Wpn/Fx/WeaponSparks_Paint" } },
        { PlayerWeaponChoice.Hammer, new string[] { "Wpn/Hmmer", "Wpn/Fx/WeaponSparks_Cartoony" } },
        { PlayerWeaponChoice.Flowers, new string[] { "Wpn/Whisk" } },
        { PlayerWeaponChoice.FryingPan, new string[] { "Wpn/Bread" } },
        { PlayerWeaponChoice.Stick, new string[] { "Wpn/Bread" } },
        { PlayerWeaponChoice.WoodSword, new string[] { "Wpn/Sword" } },
        { PlayerWeaponChoice.Fish, new string[] { "Wpn/Fishy", "Wpn/Fx/WeaponSparks_Cartoony" } },
        { PlayerWeaponChoice.DebugCube, new string[] {"Wpn/Debug" } }
    };

    ModelAlternativeTextures mat;

    /// <summary>
    /// Takes the two configuration enums and sets up the models.
    /// </summary>
    public GameObject SetUpPlayerModel(PlayerModelChoice model, PlayerWeaponChoice weapon)
    {
        // The dictionary indexers throw KeyNotFoundException for an enum value with no entry.
        string weaponChoice = playerWeaponChoices[weapon][0];
        string modelChoice = playerModelChoices[model];

        return SetModelAndAnimation(weaponChoice, modelChoice);
    }

    public GameObject EffectGet(PlayerWeaponChoice weapon)
    {
        string effectChoice = DEFAULTEFFECT;
        if (playerWeaponChoices[weapon].Length > 1) effectChoice = playerWeaponChoices[weapon][1];
        return Instantiate(Resources.Load<GameObject>(effectChoice));
    }

    public void ReTextureModel(PlayerConfiguration pc)
    {
        // Looks only under the first child; if no ModelAlternativeTextures is found there, the
        // skin is left unchanged.
        mat = transform.GetChild(0).GetComponentInChildren<ModelAlternativeTextures>();
        if (mat == null) return;
        mat.ClaimingSkin(pc.playerSkin, pc.playerName);
    }

    GameObject SetModelAndAnimation(string weaponModel, string playerModel)
    {
        // Destroy takes effect at the end of the frame. The new model is stored as the
        // placeholder, so a later call replaces it in turn.
        Destroy(defaultPlaceholderModel);   // Get rid of the test/empty model to replace it with actual one.
        defaultPlaceholderModel = Instantiate(Resources.Load<GameObject>(playerModel), transform);
        return Instantiate(Resources.Load<GameObject>(weaponModel), transform);
    }
}
