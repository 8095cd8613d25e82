/*
 * Builds the CharacterSelection lobby and the prefabs it spawns. A PlayerInputManager, capped at 4
 * players, spawns LobbyPlayer, and its join and leave events are wired to NewControlFound on
 * MainParent. Each LobbyPlayer has a PlayerInput on the Controls asset and a SpawnPlayerSetupMenu
 * that points at the SetupMenu prefab, whose buttons all target its PlayerSetupMenuController.
 * SetupLog writes ConfigManager's rules, the four previews and the player slots whenever their
 * text changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// The lobby scene, CharacterSelection: the ConfigManager, MainParent with NewControlFound (joining),
/// the PlayerInputManager with the lobby player and its join and leave events, and four character
/// previews. Each joined player gets a setup menu under MainParent.
/// </summary>
public static partial class Game
{
    static void BuildCharacterSelection()
    {
        Add<ConfigManager>(Obj("ConfigManager"), "levelTransition", LevelTransition());
        var joining = Obj("MainParent").AddComponent<NewControlFound>();
        // The m_-prefixed fields are set by their serialized names.
        var manager = Add<PlayerInputManager>(Obj("PlayerInputManager"), "m_PlayerPrefab", LobbyPlayer(), "m_MaxPlayerCount", 4);
        Host.Wire(manager.playerJoinedEvent, joining, "HandlePlayerJoin", dynamic: true);
        Host.Wire(manager.playerLeftEvent, joining, "HandlePlayerLeaving", dynamic: true);
        var previews = Obj("CharacterPreviews");
        var modelers = new PlayerModeler[4];
        // Four previews, each with a PlayerModeler and PlayerAnimations; modelers keeps preview
        // order.
        for (int i = 0; i < 4; i++)
        {
            var holder = Obj("Preview" + (i + 1), previews.transform);
            modelers[i] = holder.AddComponent<PlayerModeler>();
            holder.AddComponent<PlayerAnimations>();
        }
        // The textures array holds four empty slots. SetupLog gets the CharacterPreviews so it can
        // read each modeler.
        Add<SetupLog>(Obj("SetupLog"), "previews", Add<CharacterPreviews>(previews, "modelers", modelers, "textures", new ModelAlternativeTextures[4]));
    }

    /// <summary>The lobby player: its PlayerInput joins it before SpawnPlayerSetupMenu gives it a menu.</summary>
    static GameObject LobbyPlayer() => Prefab("LobbyPlayer", () =>
    {
        // Built once per start through Prefab, so it reads Controls.asset as it is at that build.
        var player = Obj("LobbyPlayer");
        var input = Add<PlayerInput>(player, "m_Actions", Controls.asset);
        // SetupMenu is cached too, so every lobby player points at the same prefab.
        Add<SpawnPlayerSetupMenu>(player, "playerSetupMenuPrefab", SetupMenu(), "input", input);
        return player;
    });

    /// <summary>
    /// One player's setup menu: model or weapon choice, controls summary and rebind panel, lock-in
    /// with name, skin palette, ready and unready.
    /// </summary>
    static GameObject SetupMenu() => Prefab("PlayerSetupMenu", () =>
    {
        var menu = Obj("PlayerSetupMenu");
        var c = menu.AddComponent<PlayerSetupMenuController>();
        Obj("UIInputModule", menu.transform).AddComponent<InputSystemUIInputModule>();
        var title = Text(menu.transform, "Title");
        var controls = Text(menu.transform, "Controls");

        var main = Obj("MenuPanel", menu.transform);
        var chosen = Text(main.transform, "ModelChosen");
        var image = Obj("ModelImage", main.transform).AddComponent<Image>();
        var subImage = Obj("SubImage", main.transform).AddComponent<Image>();
        // CycleModel gets -1 to step back and 1 to step forward; SwitchSkin below takes the same
        // arguments.
        Button(main.transform, "PreviousModel", c, "CycleModel", -1);
        Button(main.transform, "NextModel", c, "CycleModel", 1);
        Button(main.transform, "SwapMode", c, "SwapMode");
        Button(main.transform, "Rebind", c, "Rebind");
        // Duplicate starts hidden and goes to the controller as duplicateButton.
        var duplicate = Button(main.transform, "Duplicate", c, "CreateDuplicate").gameObject;
        duplicate.SetActive(false);
        Button(main.transform, "Leave", c, "ForgetBind");
        // LockIn gets true here on the main panel and false from Back on the ready panel.
        var lockIn = Button(main.transform, "LockIn", c, "LockIn", true);

        var ready = Obj("ReadyPanel", menu.transform, active: false);
        var nameInput = Obj("NameInput", ready.transform).AddComponent<TMP_InputField>();
        Host.Wire(nameInput.onEndEdit, c, "SetPlayerNameInConfig");
        var readyButton = Button(ready.transform, "Ready", c, "ReadyPlayer");
        Button(ready.transform, "Unready", c, "UnReadyPlayer");
        // Back, not Unready, is handed to the controller as unreadyButton.
        var back = Button(ready.transform, "Back", c, "LockIn", false);

        var palette = Obj("PaletteSelect", menu.transform, active: false);
        var one = Obj("PaletteOne", palette.transform).AddComponent<Image>();
        var two = Obj("PaletteTwo", palette.transform).AddComponent<Image>();
        Button(palette.transform, "PreviousSkin", c, "SwitchSkin", -1);
        Button(palette.transform, "NextSkin", c, "SwitchSkin", 1);

        var rebind = Obj("RebindPanel", menu.transform, active: false);
        var message = Add<RebinderMessage>(rebind, "target", Text(rebind.transform, "RebindAction"), "errorInput", Text(rebind.transform, "RebindControl"));
        var brain = Add<RebinderBrain>(rebind, "message", message);

        // Each model starts with a weapon of its own until one is picked.
        PlayerWeaponChoice[] weaponOf = { PlayerWeaponChoice.Baguette, PlayerWeaponChoice.PaintBrush, PlayerWeaponChoice.Fish,
            PlayerWeaponChoice.Flowers, PlayerWeaponChoice.FryingPan, PlayerWeaponChoice.WoodSword };
        // weaponOf is indexed by (int)model, so the model values must run 0 to 5 in this order; a
        // model beyond them would read past the array.
        var models = new List<PlayerSetupMenuController.ModelSet>();
        foreach (PlayerModelChoice model in Enum.GetValues(typeof(PlayerModelChoice)))
            models.Add(new PlayerSetupMenuController.ModelSet { choice = model, displayName = model.ToString(), displayImage = Picture(model.ToString()), weaponIndex = (int)weaponOf[(int)model] });
        var weapons = new List<PlayerSetupMenuController.WeaponSet>();
        // Covers every weapon from Baguette up to, but not including, DebugCube, in enum order.
        for (var weapon = PlayerWeaponChoice.Baguette; weapon < PlayerWeaponChoice.DebugCube; weapon++)
            weapons.Add(new PlayerSetupMenuController.WeaponSet { choice = weapon, displayName = weapon.ToString(), displayImage = Picture(weapon.ToString()) });

        // Add reuses the controller added at the top, so the buttons wired to c reach the instance
        // given these fields.
        Add<PlayerSetupMenuController>(menu, "models", models, "weapons", weapons, "titleText", title, "readyPanel", ready, "menuPanel", main,
            "rebindPanel", rebind, "paletteSelect", palette, "rebinder", brain, "readyButton", readyButton, "unreadyButton", back,
            "joinButton", lockIn, "mainParent", menu, "duplicateButton", duplicate, "modelChosen", chosen, "modelImage", image,
            "subImage", subImage, "displayName", controls, "nameInput", nameInput, "paletteOne", one, "paletteTwo", two);
        return menu;
    });
}

/// <summary>
/// The example's log for the lobby and mode selection: writes the game rules in ConfigManager and,
/// in the lobby, each preview's costume and each player's configuration, whenever they change.
/// </summary>
public class SetupLog : MonoBehaviour
{
    /// <summary>
    /// Left null where no previews exist; LateUpdate then logs only the rules.
    /// </summary>
    public CharacterPreviews previews;
    /// <summary>
    /// The last text logged for each label.
    /// </summary>
    readonly Dictionary<string, string> shown = new Dictionary<string, string>();

    void Note(string what, string now)
    {
        // The first value and each change are logged; a repeated value is skipped.
        if (shown.TryGetValue(what, out string before) && before == now) return;
        shown[what] = now;
        Debug.Log(what + ": " + now);
    }

    void LateUpdate()
    {
        // Nothing is logged until a ConfigManager instance exists.
        if (ConfigManager.instance == null) return;
        var rules = ConfigManager.instance.gameRules;
        Note("Rules", $"{rules.playingLimit}, time {rules.timeLimit}, score {rules.scoreLimit}, interval {rules.extra}; " +
            string.Join(", ", rules.rulesForManager.Select(r => r.ToString()).Concat(rules.rulesForGamemodes.Select(r => r.ToString()))));
        if (previews == null) return;
        var configs = ConfigManager.instance.playerConfigs;
        // Slots beyond the configs list show "free". With two configs, slots 3 and 4 are free.
        for (int i = 0; i < 4; i++)
        {
            var skin = previews.modelers[i].GetComponentInChildren<ModelAlternativeTextures>();
            // This shows the texture name, or the skin object's name if the material has no
            // texture, or "empty" when the preview has no skin.
            Note("Preview " + (i + 1), skin == null ? "empty" : skin.GetComponent<Renderer>().sharedMaterial.mainTexture?.name ?? skin.name);
            var c = i < configs.Count ? configs[i] : null;
            Note("Slot " + (i + 1), c == null ? "free" : $"{c.playerControlScheme}, {c.model}, {c.weapon}, skin {c.playerSkin}, {c.playerName}{(c.IsReady ? ", ready" : "")}");
        }
    }
}
