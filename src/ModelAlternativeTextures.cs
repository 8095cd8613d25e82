/*
 * Picks an alternative skin for a model and rebuilds its renderer materials with that skin's
 * textures. ClaimingSkin scores the entries: a name match earns priority 5 and a costume slot
 * match earns 2, but a skin already reserved for the same model drops to -1. If nothing qualifies,
 * the first unreserved pool entry is used. Reservations live in a static list shared by all
 * instances, keyed by skin index and model identifier. ApplySkin fills the main renderer, and
 * ApplySecondaryPartSkin gives entries marked with <AltTex> to the second renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModelAlternativeTextures : MonoBehaviour
{
    /// <summary>
    /// A map name equal to this marker sets the secondary renderer's main texture. A name with the
    /// marker plus a property, such as "&lt;AltTex&gt;_EmissionMap", sets that property once the
    /// marker is stripped.
    /// </summary>
    private const string ALTPARTTEXTURE = "<AltTex>";
        
    [Serializable]
    public class AltTexture
    {
        [Serializable] public struct MapAndTexture
        {
            public string textureNameExact;
            public Texture2D[] texturesToUse;
        }
        public Texture2D[] alternativeTextures;
        public MapAndTexture[] alternativeMaps;
        /// <summary>
        /// Compared with chosenSkin in ClaimingSkin and with wished in PreviewSkin.
        /// </summary>
        public int chosenFromCostumeSlot = 0;
        public Color previewColorOne = Color.red;
        public Color previewColorTwo = Color.blue;

        public string chosenAsAnEasterEggWithName = "";
        /// <summary>
        /// Entries in this pool are fallback candidates and the only entries PreviewSkin shows
        /// unless showHidden is set.
        /// </summary>
        public bool isInAltPoolForReserveColors = true;
    }

    public class ReservedCostume
    {
        public int costumeSlot = 0;
        public string forModel = "";
    }
    
    /// <summary>
    /// Kept between calls: 5 for a name match, 2 for a slot or fallback pick, and -1 when the
    /// candidate is already reserved.
    /// </summary>
    private int priority = 0;
    public static List<ReservedCostume> costumesReserved = new List<ReservedCostume>();
    public string modelIdentifierForCostumes = "Model_A";
    public AltTexture[] alternativeSkins = new AltTexture[0];
    
    private int idOfCostume = 0;
    private ReservedCostume costume = new ReservedCostume();
    private List<int> reserves = new List<int>();

    public SkinnedMeshRenderer meshRenderer;
    public SkinnedMeshRenderer altRenderer;

    public void ClaimingSkin(int chosenSkin, string chosenName)
    {
        for (int i = 0; i < alternativeSkins.Length; i++)
        {
            // A demotion to -1 still records the index, so a later slot match can replace it
            // because -1 is below 5.
            void TentativelyReserve(int a, int prio)
            {
                idOfCostume = a;
                priority = prio;
                if (costumesReserved.Exists(p => p.costumeSlot == a && p.forModel == modelIdentifierForCostumes))
                    priority = -1;
            }
                    
            // The name comparison ignores case; an empty easter-egg name matches no name.
            if (alternativeSkins[i].chosenAsAnEasterEggWithName != "" && alternativeSkins[i].chosenAsAnEasterEggWithName.ToLower() == chosenName.ToLower())
            {
                TentativelyReserve(i, 5);
            } 
            else if (priority < 5 && alternativeSkins[i].chosenFromCostumeSlot == chosenSkin)
            {
                TentativelyReserve(i, 2);
            }
            if (alternativeSkins[i].isInAltPoolForReserveColors &&
                !costumesReserved.Exists(p => p.costumeSlot == i && p.forModel == modelIdentifierForCostumes))
            {
                reserves.Add(i);
            }
        }

        // For example, if slot 3 is asked for but already reserved, priority is -1 and the first
        // free pool entry is used instead.
        if (priority <= 0 && reserves.Count > 0)
        {
            idOfCostume = reserves[0];
            priority = 2;
        }

        // With no candidate, nothing is applied and the previous skin stays.
        if (priority <= 0)
        {
            return;
        }
            
            
        // The same costume object sits in the static list, so changing its slot here also changes
        // the recorded reservation.
        costume.costumeSlot = idOfCostume;

        costume.forModel = modelIdentifierForCostumes;
        ReSkin();
    }
        
    private void ReSkin()
    {
        if (costume == null)
            return;
        if(meshRenderer == null)
            if (!TryGetComponent<SkinnedMeshRenderer>(out meshRenderer))
                return;
            else
            { }
        
        // The reservation is recorded only once a renderer has been found, and once per object.
        if (!costumesReserved.Contains(costume))
            costumesReserved.Add(costume);
        ApplySkin();
    }

    private void ApplySkin()
    {
        Material[] newMats = new Material[meshRenderer.materials.Length];
        for (int i = 0; i < meshRenderer.materials.Length; i++)
        {
            // Each new material is copied from the renderer's first material, then given the
            // skin's textures.
            newMats[i] = new Material(meshRenderer.material);
            var skin = alternativeSkins[costume.costumeSlot];
            // The clamp reuses the last texture when there are fewer textures than materials: 3
            // materials and 2 textures map to 0, 1, 1.
            newMats[i].mainTexture = skin.alternativeTextures[Mathf.Clamp(i, 0, skin.alternativeTextures.Length - 1)];
            newMats[i].EnableKeyword("_EMISSION");
            // The emission map is replaced by the main texture only where the material already has
            // an emission map.
            if(newMats[i].GetTexture("_EmissionMap") != null)
                newMats[i].SetTexture("_EmissionMap", newMats[i].mainTexture);
            for (int mats = 0; mats < skin.alternativeMaps.Length; mats++)
            {
                // Entries marked for the secondary part are left to ApplySecondaryPartSkin.
                if (skin.alternativeMaps[mats].textureNameExact.Contains(ALTPARTTEXTURE))
                    continue;
                var texture = skin.alternativeMaps[mats].texturesToUse[Mathf.Clamp(i, 0, skin.alternativeMaps[mats].texturesToUse.Length - 1)];
                // A null emission texture turns emission off for that material.
                if (texture == null && skin.alternativeMaps[mats].textureNameExact == "_EmissionMap")
                    newMats[i].DisableKeyword("_EMISSION");
                newMats[i].SetTexture(skin.alternativeMaps[mats].textureNameExact, texture);
            }
        }
        meshRenderer.materials = newMats;
        ApplySecondaryPartSkin();
    }

    private void ApplySecondaryPartSkin()
    {
        if (altRenderer == null)
            return;

        Material[] newMats = new Material[altRenderer.materials.Length];
        for (int i = 0; i < altRenderer.materials.Length; i++)
        {
            // Records whether this skin set the emission map itself, which decides whether the
            // default emission setup below is applied.
            bool onLitOverride = false;
            newMats[i] = new Material(altRenderer.material);
            var skin = alternativeSkins[costume.costumeSlot];
            for (int mats = 0; mats < skin.alternativeMaps.Length; mats++)
            {
                if (skin.alternativeMaps[mats].textureNameExact == ALTPARTTEXTURE)
                {
                    newMats[i].mainTexture = skin.alternativeMaps[mats].
                        texturesToUse[Mathf.Clamp(i, 0, skin.alternativeMaps[mats].texturesToUse.Length - 1)];
                }
                else if (skin.alternativeMaps[mats].textureNameExact.Contains(ALTPARTTEXTURE))
                {
                    var name = skin.alternativeMaps[mats].textureNameExact.Replace(ALTPARTTEXTURE, "");

                    var texture = skin.alternativeMaps[mats].
                        texturesToUse[Mathf.Clamp(i, 0, skin.alternativeMaps[mats].texturesToUse.Length - 1)];
                    if (texture == null && name == "_EmissionMap")
                    {
                        newMats[i].DisableKeyword("_EMISSION");
                        onLitOverride = true;
                    }
                    else if(name == "_EmissionMap")
                        onLitOverride = true;
                    newMats[i].SetTexture(name, texture);
                }
            }

            if (!onLitOverride)
            {
                newMats[i].EnableKeyword("_EMISSION");
                if(newMats[i].GetTexture("_EmissionMap") != null)
                    newMats[i].SetTexture("_EmissionMap", newMats[i].mainTexture);
            }
        }
        altRenderer.materials = newMats;
    }
    
    /// <summary>
    /// Shows a skin without reserving it and returns the chosen entry's costume slot. A negative
    /// wished value picks the last eligible entry; for example, with three eligible entries it
    /// picks index 2. If no entry matches, index 0 and slot 0 are used.
    /// </summary>
    public int PreviewSkin(int wished, bool showHidden)
    {
        bool wishedNone = false;
        if (wished < 0)
        {
            wishedNone = true;
        }

        // wished is checked against the array length, although it is matched against
        // chosenFromCostumeSlot values.
        if (wished >= alternativeSkins.Length)
        {
            wished = 0;
        }
        var idOfCurrent = 0;
        int overEntry = 0;
        for (int i = 0; i < alternativeSkins.Length; i++)
        {
            if (!showHidden && !alternativeSkins[i].isInAltPoolForReserveColors)
                continue;
            if (alternativeSkins[i].chosenFromCostumeSlot == wished)
            {
                idOfCurrent = i;
                overEntry = alternativeSkins[i].chosenFromCostumeSlot;
                break;
            }
            else if (wishedNone)
            {
                idOfCurrent = i;
                overEntry = alternativeSkins[i].chosenFromCostumeSlot;
            }
        }
        
        // A claimed slot is freed rather than moved, since a preview reserves nothing.
        costumesReserved.Remove(costume);
        // The slot changes but the costume is not added back, so the preview holds no reservation.
        costume.costumeSlot = idOfCurrent;
        
        if(meshRenderer == null)
            if (!TryGetComponent<SkinnedMeshRenderer>(out meshRenderer))
                return 0;
        
        ApplySkin();
        return overEntry;
    }

    public AltTexture GetPlayerSkinData()
    {
        // Falls back to the first skin when there is no costume object.
        if(costume == null)
            return alternativeSkins[0];
        return alternativeSkins[costume.costumeSlot];
    }
    
    public void OnDestroy()
    {
        // Frees the reservation so other instances of the same model can claim this skin.
        if(costume != null)
            costumesReserved.Remove(costume);
    }
}
