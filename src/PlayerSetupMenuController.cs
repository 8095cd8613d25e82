/*
 * Runs one player's character-select panel. SetPlayerIndex links the panel to a PlayerInput, finds
 * that player's slot in ConfigManager's config list, reserves a keyboard scheme if the device is a
 * keyboard, and shows the first model, weapon and binding text. Cycling, skin and lock-in calls
 * write the choices to ConfigManager and raise preview events, and this panel is also passed to
 * CharacterPreviews. Static fields share keyboard scheme reservations across every panel. A static
 * index-change event keeps PlayerIndex in step when the config list shifts. Ready and unready
 * calls are ignored until a startup delay has passed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using TMPro;
using UnityEngine.UI;

public class PlayerSetupMenuController : MonoBehaviour
{
    /// <summary>
    /// Set once the name has been written to config. After that, LockIn no longer overwrites the
    /// name field with the model's display name.
    /// </summary>
    private bool nameChanged = false;
    /// <summary>
    /// Set once the weapon has been cycled directly. From then on, changing the model keeps the
    /// chosen weapon instead of applying the model's weaponIndex.
    /// </summary>
    private bool weaponChanged = false;
    /// <summary>
    /// Position of this player's entry in ConfigManager.instance.playerConfigs, found by matching
    /// the PlayerInput. It is the index for every config write and preview event.
    /// </summary>
    int PlayerIndex;
    int skinIndex;
    /// <summary>
    /// The keyboard scheme this panel took from keyboardInputs, removed from reserved again in
    /// OnDestroy.
    /// </summary>
    private string myReserve = "";
    /// <summary>
    /// Count of panels holding a keyboard scheme. ReserveKeyboard increments it and OnDestroy
    /// decrements it.
    /// </summary>
    public static int Keyboards = 0;
    /// <summary>
    /// Keyboard schemes are handed out in list order: the first name not in reserved is the next
    /// one taken.
    /// </summary>
    private static List<string> keyboardInputs = new List<string> { "Keyboard&Mouse", "Keyboard&MouseRight", "Keyboard&MouseLeft2", "Keyboard&MouseRight2" };
    /// <summary>
    /// Schemes currently held by any panel, shared by all instances.
    /// </summary>
    private static List<string> reserved = new List<string>();
    
    int chosenSet = 0;
    int chosenWeaponSet = 0;

    [System.Serializable]
    public class ModelSet
    {
        public PlayerModelChoice choice;
        public string displayName;
        public Sprite displayImage;
        /// <summary>
        /// Index into weapons that serves as this model's default weapon until the player picks a
        /// weapon directly.
        /// </summary>
        public int weaponIndex;
    }

    [System.Serializable]
    public class WeaponSet
    {
        public PlayerWeaponChoice choice;
        public string displayName;
        public Sprite displayImage;
    }

    public List<ModelSet> models = new List<ModelSet>();


    public List<WeaponSet> weapons = new List<WeaponSet>();

    //object references
    [SerializeField] private TGCB inputset;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private GameObject readyPanel;
    [SerializeField] private GameObject menuPanel;
    [SerializeField] private GameObject rebindPanel;
    [SerializeField] private GameObject paletteSelect;
    [SerializeField] private RebinderBrain rebinder;
    [SerializeField] private Button readyButton;
    [SerializeField] private Button unreadyButton;
    [SerializeField] private Button joinButton;
    [SerializeField] private GameObject mainParent;
    [SerializeField] private GameObject duplicateButton;
    [SerializeField] private TextMeshProUGUI modelChosen;
    [SerializeField] private Image modelImage;
    [SerializeField] private Image subImage;
    [SerializeField] private TextMeshProUGUI displayName;
    [SerializeField] private TMP_InputField nameInput;
    [SerializeField] private Image paletteOne;
    [SerializeField] private Image paletteTwo;

    /// <summary>
    /// Seconds of startup grace. SetPlayerIndex adds Time.time to turn it into an absolute time,
    /// after which Update enables input; set up at Time.time 10, input opens after 11.5.
    /// </summary>
    float ignoreInputTime = 1.5f;

    //controls
    private PlayerInput memory;
    private bool inputEnabled;

    /// <summary>
    /// When true, CycleModel steps through weapons instead of models, and SetModel shows the weapon
    /// as the main name and image.
    /// </summary>
    private bool weaponSwapMod;
    private bool isAKeyBoard;

    public void SetPlayerIndex(int ind)
    {
        // Paired with the removal in OnDestroy, so RecheckIndexes can re-find this player's slot
        // whenever the event fires.
        NewControlFound.PlayerIndexesChanged += RecheckIndexes;
        memory = PlayerInput.GetPlayerByIndex(ind);
        // FindIndex matches on the PlayerInput reference and returns -1 when no config holds it.
        AssignNewIndex(ConfigManager.instance.playerConfigs.FindIndex(p => p.Input == memory));
        ignoreInputTime += Time.time;
        // Uses Contains, so every keyboard variant such as Keyboard&MouseRight counts as a
        // keyboard and takes a reserved scheme.
        if (memory.currentControlScheme.Contains("Keyboard&Mouse"))
        {
            duplicateButton.SetActive(true);
            ReserveKeyboard();
        }
        // Stepping by PlayerIndex offsets the starting model by slot: slot 2 starts at models[2],
        // but with only three models slot 3 wraps to 0.
        CycleModel(PlayerIndex);
        // Fills the binding summary and stores the PlayerInput's current action asset in the
        // config before any rebind.
        CloseRebind(memory.actions);
        CharacterPreviews.InformMeOfPreviewChanges(this, PlayerIndex);
        // Raised after CharacterPreviews is informed, so the preview gets the current model,
        // weapon, skin and text.
        ChangeCharacterPreview?.Invoke(PlayerIndex, models[chosenSet].choice, weapons[chosenWeaponSet].choice, skinIndex, displayName.text);
    }

    private void AssignNewIndex(int pi)
    {
        PlayerIndex = pi;
        // When no config uses this input, Find returns null and the null-conditional skips
        // Reassign.
        ConfigManager.instance.playerConfigs.Find(p => p.Input == memory)?.Reassign(pi);
        // The title is 1-based, so index 0 shows Player1.
        titleText.SetText("Player" + (pi + 1).ToString());
        ChangeCharacterPreview?.Invoke(PlayerIndex, models[chosenSet].choice, weapons[chosenWeaponSet].choice, skinIndex, displayName.text);
    }

    private void Update()
    {
        if (Time.time > ignoreInputTime)
        {
            inputEnabled = true;
        }
    }

    private void RecheckIndexes()
    {
        AssignNewIndex(ConfigManager.instance.playerConfigs.FindIndex(p => p.Input == memory));
    }
    public void Rebind()
    {
        // Once rebinding ends, CloseRebind hides this panel and stores the asset passed with
        // RebindFinished.
        rebindPanel.SetActive(true);
        rebinder.BeginRebinding(memory);
        rebinder.RebindFinished += CloseRebind;
    }

    public void ForgetBind()
    {
        // Removes this player's preview, blocks new joins for half a second and destroys the whole
        // panel root.
        RemoveCharacterPreview?.Invoke(PlayerIndex);
        NewControlFound.DisableJoinFor(0.5f);
        Destroy(mainParent);
    }

    void CloseRebind(InputActionAsset asset)
    {
        Debug.Log("Adding Asset to Player " + PlayerIndex + " with Controls: " + asset.name);
        // A binding with only groups set acts as a mask, so the lookups below pick the bindings in
        // this player's control scheme.
        var binding = new InputBinding
        {
            groups = ConfigManager.instance.playerConfigs[PlayerIndex].playerControlScheme
        };
        int index = asset.FindAction("Movement").GetBindingIndex(binding);
        string moveDisplay = asset.FindAction("Movement").bindings[index].ToDisplayString();
        // For a composite, the matched index is one of its parts. The three bindings that follow
        // it are joined with it, in stored order, into one comma-separated string.
        if (asset.FindAction("Movement").bindings[index].isPartOfComposite)
        {
            moveDisplay = string.Format("{0}, {1}, {2}, {3}", asset.FindAction("Movement").bindings[index].ToDisplayString(),
                asset.FindAction("Movement").bindings[index + 1].ToDisplayString(),
                asset.FindAction("Movement").bindings[index + 2].ToDisplayString(),
                asset.FindAction("Movement").bindings[index + 3].ToDisplayString());
        }
        // The summary goes into displayName, and that text is also passed as the name in every
        // preview event.
        displayName.text = string.Format("Move: {0} \n Attack: {1} \n Jump: {2}", moveDisplay, 
            asset.FindAction("Attack").GetBindingDisplayString(binding), 
            asset.FindAction("Jump").GetBindingDisplayString(binding));
        
        // Once stored, ReadyPlayer and UnReadyPlayer keep this asset instead of falling back to
        // memory.actions.
        ConfigManager.instance.playerConfigs[PlayerIndex].asset = asset;
        rebindPanel.SetActive(false);
    }


    /// <summary>
    /// Steps by change with one wrap at each end. From 0, a change of -1 gives Count - 1 and
    /// reaching Count gives 0. A step larger than the list size lands on 0 or Count - 1, not the
    /// modular position.
    /// </summary>
    public void CycleModel(int change)
    {
        if (!weaponSwapMod)
        {
            chosenSet += change;
            if (chosenSet < 0)
            {
                chosenSet = models.Count - 1;
            }
            if (chosenSet >= models.Count)
            {
                chosenSet = 0;
            }
            if (!weaponChanged)
            {
                // Until a weapon has been picked directly, each model brings its own default
                // weapon.
                chosenWeaponSet = models[chosenSet].weaponIndex;
            }
        }
        else
        {
            chosenWeaponSet += change;
            if(chosenWeaponSet < 0)
            {
                chosenWeaponSet = weapons.Count - 1;
            }
            if (chosenWeaponSet >= weapons.Count)
            {
                chosenWeaponSet = 0;
            }
            weaponChanged = true;
        }
        
        // Any model or weapon change resets the skin to index 0.
        skinIndex = 0;
        SetModel();
        ChangeCharacterPreview?.Invoke(PlayerIndex, models[chosenSet].choice, weapons[chosenWeaponSet].choice, skinIndex, displayName.text);
    }

    public void SwapMode()
    {
        weaponSwapMod = !weaponSwapMod;
        SetModel();
    }

    public void SetModel()
    {
        // Both the model and the weapon are written to config on every call. The cycled item is
        // then shown large and the other in subImage, and either image may be unassigned.
        ConfigManager.instance.SetPlayerModel(PlayerIndex, models[chosenSet].choice);
        ConfigManager.instance.SetWeaponModel(PlayerIndex, weapons[chosenWeaponSet].choice);
        if (!weaponSwapMod)
        {
            modelChosen.text = models[chosenSet].displayName;
            if (modelImage != null)
            {
                modelImage.sprite = models[chosenSet].displayImage;
            }
            if(subImage != null)
            {
                subImage.sprite = weapons[chosenWeaponSet].displayImage;
            }
        }
        else
        {
            modelChosen.text = weapons[chosenWeaponSet].displayName;
            if (modelImage != null)
            {
                modelImage.sprite = weapons[chosenWeaponSet].displayImage;
            }
            if (subImage != null)
            {
                subImage.sprite = models[chosenSet].displayImage;
            }
        }
    }

    /// <summary>
    /// A true state shows the ready and palette panels, hides the menu and focuses readyButton;
    /// false reverses this and focuses joinButton.
    /// </summary>
    public void LockIn(bool state)
    {
        readyPanel.SetActive(state);
        paletteSelect.SetActive(state);
        if (state)
        {
            readyButton.Select();
        }
        else
        {
            joinButton.Select();
        }
        menuPanel.SetActive(!state);
        if (!nameChanged)
        {
            nameInput.text = models[chosenSet].displayName;
        }
        SetPaletteColors();
    }

    public void SwitchSkin(int change)
    {
        skinIndex += change;
        // The listener's return value replaces the requested index. With no listener, the raw sum
        // stays; with several, the last one's value is used.
        int? newSkin = ChangeSkinPreview?.Invoke(PlayerIndex, skinIndex, displayName.text);
        if (newSkin != null)
        {
            skinIndex = (int)newSkin;
        }
        SetPaletteColors();
    }

    void SetPaletteColors()
    {
        // Uses the first two colors CharacterPreviews reports for this slot, so the array needs at
        // least two entries.
        Color[] colors = CharacterPreviews.GetSkinColorsForPlayer(PlayerIndex);
        paletteOne.color = colors[0];
        paletteTwo.color = colors[1];
    }

    public void ReadyPlayer()
    {
        // Ignored during the startup delay set in SetPlayerIndex.
        if (!inputEnabled)
        {
            return;
        }
        // Model, weapon, name and skin are committed before ConfigManager marks the player ready.
        SetModel();
        SetPlayerNameInConfig();
        SetSkin();
        // Falls back to the PlayerInput's own actions when no rebind stored an asset.
        if (ConfigManager.instance.playerConfigs[PlayerIndex].asset == null)
        {
            ConfigManager.instance.playerConfigs[PlayerIndex].asset = memory.actions;
        }

        ConfigManager.instance.ReadyPlayer(PlayerIndex);
        unreadyButton.gameObject.SetActive(false);
        readyButton.gameObject.SetActive(false);
        paletteSelect.SetActive(false);
        nameInput.interactable = false;
    }

    public void UnReadyPlayer()
    {
        if (!inputEnabled)
        {
            return;
        }
        if (ConfigManager.instance.playerConfigs[PlayerIndex].asset == null)
        {
            ConfigManager.instance.playerConfigs[PlayerIndex].asset = memory.actions;
        }
        ConfigManager.instance.UnreadyPlayer(PlayerIndex);
        readyButton.gameObject.SetActive(true);
    }

    public void CreateDuplicate()
    {
        if (PlayerInputManager.instance.playerCount >= 4)
        {
            return;
        }
        // The scheme is only looked up here; ReserveKeyboard is what adds a scheme to reserved.
        string scheme = keyboardInputs.Find(pred => !reserved.Contains(pred));
        PlayerInput.Instantiate(PlayerInputManager.instance.playerPrefab, controlScheme: scheme, pairWithDevice: Keyboard.current);
    }
    /// <summary>
    /// Takes the first free scheme in list order: with Keyboard&amp;Mouse reserved, the next call
    /// gets Keyboard&amp;MouseRight. The isAKeyBoard flag lets OnDestroy return the scheme and the
    /// count.
    /// </summary>
    string ReserveKeyboard()
    {
        Keyboards++;
        isAKeyBoard = true;
        string returner = keyboardInputs.Find(pred => !reserved.Contains(pred));
        Debug.Log("Reserved: " + returner);
        reserved.Add(returner);
        myReserve = returner;
        return returner;
    }
    /// <summary>
    /// Clears this panel's subscribers, leaves the static index event and returns its keyboard
    /// scheme and count to the shared pool.
    /// </summary>
    private void OnDestroy()
    {
        NewControlFound.PlayerIndexesChanged -= RecheckIndexes;
        ChangeCharacterPreview = null;
        ChangeSkinPreview = null;
        AddNewCharacterPreview = null;
        RemoveCharacterPreview = null;
        if (isAKeyBoard)
        {
            Keyboards--;
            reserved.Remove(myReserve);
        }
        // DisabledControls is raised only while a PlayerInput still exists at this index.
        if (PlayerInput.GetPlayerByIndex(PlayerIndex) == null)
        {
            return;
        }
        DisabledControls?.Invoke();
    }

    public void DisallowNewKeyboardJoins()
    {
        NewControlFound.DisableJoin();
    }

    public void ReallowNewKeyboardJoins()
    {
        NewControlFound.EnableJoin();
    }

    public void SetPlayerNameInConfig()
    {
        nameChanged = true;
        ConfigManager.instance.SetPlayerName(PlayerIndex, nameInput.text);
    }
    public void SetSkin()
    {
        ConfigManager.instance.SetPlayerSkin(PlayerIndex, skinIndex);
    }

    public delegate void ControllerEvent();
    public event ControllerEvent DisabledControls;
    public delegate void CharacterPreviewChange(int player, PlayerModelChoice model, PlayerWeaponChoice weapon, int skin, string name);
    public event CharacterPreviewChange ChangeCharacterPreview;
    /// <summary>
    /// The returned index is the skin SwitchSkin stores.
    /// </summary>
    public delegate int CharacterSkinChange(int player, int skin, string name);
    public event CharacterSkinChange ChangeSkinPreview;
    public delegate void CharacterChange(int player);
    public event CharacterChange AddNewCharacterPreview;
    public event CharacterChange RemoveCharacterPreview;
}
