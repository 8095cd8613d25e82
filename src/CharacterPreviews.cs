/*
 * Rebuilds per-player preview models in response to setup-menu events, through one static
 * instance. InformMeOfPreviewChanges subscribes static handlers to a PlayerSetupMenuController.
 * ChangeModel then starts ReModel on the instance, which clears the player's modeler, builds the
 * model and weapon, waits a frame, attaches animations and records the model's
 * ModelAlternativeTextures. GetSkinColorsForPlayer and ChangeSkin later read the per-player
 * textures and hasMaterials entries written there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterPreviews : MonoBehaviour
{
    public PlayerModeler[] modelers;
    public bool[] hasMaterials = new bool[4];
    public ModelAlternativeTextures[] textures;
    static CharacterPreviews instance;
    private void Awake()
    {
        // A newer instance replaces the older one, and Destroy here removes only the old
        // component, not its GameObject.
        if (instance != null)
        {
            Destroy(instance);
        }
        instance = this;
    }
    public static void InformMeOfPreviewChanges(PlayerSetupMenuController psmc, int index)
    {
        // The index only gates the subscription; the handlers take the player number from each
        // event's own arguments.
        if (index < 0 || index >= 5)
            return;

        psmc.ChangeCharacterPreview += ChangeModel;
        psmc.ChangeSkinPreview += ChangeSkin;
        psmc.RemoveCharacterPreview += RemoveModel;
    }

    public static Color[] GetSkinColorsForPlayer(int index)
    {
        Color[] colors = new Color[2];
        // Gray is returned while no textures are recorded for the player or when no skin data
        // exists.
        if (!instance.hasMaterials[index])
            return new Color[] { Color.gray, Color.gray };

        var s = instance.textures[index].GetPlayerSkinData();

        if (s == null)
            return new Color[] { Color.gray, Color.gray };

        colors[0] = s.previewColorOne;
        colors[1] = s.previewColorTwo;


            return colors;
    }



    static void RemoveModel(int player)
    {
        // track ends at the number of modelers holding children minus one. With children under
        // modelers 0 and 1 it ends at 1, so modeler 1 is cleared; with none it stays -1 and
        // nothing happens.
        int track = -1;
        for (int i = 0; i < instance.modelers.Length; i++)
        {
            if (instance.modelers[i].transform.childCount > 0)
            {
                track++;
            }
        }
        if (track < 0)
            return;
        CleanModel(track);
    }
    static void CleanModel(int index)
    {
        for (int i = instance.modelers[index].transform.childCount - 1; i >= 0; i--)
        {
            Destroy(instance.modelers[index].transform.GetChild(i).gameObject);
        }
    }
    static int ChangeSkin(int player, int skin, string name)
    {
        if(instance.textures[player] == null)
            return 0;
        return instance.textures[player].PreviewSkin(skin, false);
    }


    static void ChangeModel(int player, PlayerModelChoice model, PlayerWeaponChoice weapon, int skin, string name)
    {
        if (instance == null)
            return;

        instance.StartCoroutine(ReModel(player, model, weapon, skin, name));
    }

    public static IEnumerator ReModel(int player, PlayerModelChoice model, PlayerWeaponChoice weapon, int skin, string name)
    {
        CleanModel(player);
        GameObject wpn = instance.modelers[player].SetUpPlayerModel(model, weapon);
        GameObject fx = instance.modelers[player].EffectGet(weapon);

        // Destroyed children leave only at the end of the frame, so waiting a frame keeps
        // GetComponentInChildren below from finding the previous model.
        yield return null;
        PlayerAnimations pa = instance.modelers[player].GetComponent<PlayerAnimations>();
        pa.AttachAnimations();
        pa.TravelToArm(wpn, fx);
        var mat = instance.modelers[player].GetComponentInChildren<ModelAlternativeTextures>();
        if(mat == null)
        {
            instance.hasMaterials[player] = false;
            yield break;
        }

        instance.textures[player] = mat;

        instance.textures[player].PreviewSkin(skin, false);
        instance.hasMaterials[player] = true;
    }
}
