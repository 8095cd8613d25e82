/*
 * Builds the mode selection scene in code by creating objects, attaching components and passing
 * the GameModeSelection component its references to Add as name and value pairs. The mode view and
 * the rules view share one canvas. Only the mode view starts active, and both the Rules and Done
 * buttons call SwapRuleChangeMode, which receives the two views as the objects to turn on and off.
 * Rule toggles are generated from the two rule enums, so a new enum value gets its own toggle here
 * without any other change.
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
/// The game mode selection scene: GameModeSelection with its PlayerInput and UI input module, the
/// mode view (one choice per game mode with its level scene) and the rules view (rule toggles, type,
/// score and time dropdowns, the interval dropdown of Paint the Town).
/// </summary>
public static partial class Game
{
    /// <summary>
    /// Read by position alongside Modes and tutorials: entry i names the level of the i-th mode.
    /// All three must stay in the same order, and both arrays need at least as many entries as
    /// Modes has, or indexing in the choices query throws.
    /// </summary>
    static readonly string[] levelNames = { "Gardens", "Lava Pit", "Fur Ball Court", "Paint Town", "Whirl Pool" };
    static readonly string[] tutorials =
    {
        "Hit, stun and knock out the others.",
        "Stay on the safe platforms; lava burns your score away.",
        "Knock the ball into the others' goals and guard your own.",
        "Paint the town in your colour; painted ground scores every interval.",
        "Jump the whirling beam; hit it to turn it back."
    };

    static void BuildGameModeSelection()
    {
        var root = Obj("GameModeSelection");
        var canvas = Obj("Canvas").transform;
        // The UI input module sits under the canvas and is given to the PlayerInput as its UI
        // module, so that player's actions drive the menu.
        var module = Obj("UIInputModule", canvas).AddComponent<InputSystemUIInputModule>();
        Add<PlayerInput>(root, "m_Actions", Controls.asset, "m_UIInputModule", module);
        var selection = root.AddComponent<GameModeSelection>();
        Obj("SetupLog").AddComponent<SetupLog>();

        var modeView = Obj("ModeView", canvas).transform;
        var modeName = Text(modeView, "ModeName");
        var mapName = Text(modeView, "MapName");
        var tutorial = Text(modeView, "Tutorial");
        var preview = Obj("MapPreview", modeView).AddComponent<Image>();
        var icon = Obj("ModeIcon", modeView);
        Button(modeView, "PreviousMode", selection, "CycleGameMode", -1);
        Button(modeView, "NextMode", selection, "CycleGameMode", 1);
        // Button wires SetOptionsBasedOnConfig, and Wire adds SwapRuleChangeMode as a second
        // listener on the same onClick. UnityEvent calls listeners in the order they were added,
        // so the rule controls are filled from the configuration before the rules view appears.
        Host.Wire(Button(modeView, "Rules", selection, "SetOptionsBasedOnConfig").onClick, selection, "SwapRuleChangeMode");
        Button(modeView, "Play", selection, "ChooseGameMode", "");

        // The rules view starts inactive; it is the one object passed as onWhenGameRuleSwapping
        // below, and the mode view is the one turned off.
        var rulesView = Obj("RulesView", canvas, active: false).transform;
        var chosen = Text(rulesView, "Selection");
        var toggles = new List<GameModeSelection.GameRuleToggle>();
        foreach (GameModeConfiguration.AdditionalRules rule in Enum.GetValues(typeof(GameModeConfiguration.AdditionalRules)))
            toggles.Add(new GameModeSelection.GameRuleToggle { ruleToUse = rule, currentState = Obj(rule.ToString(), rulesView).AddComponent<Toggle>() });
        foreach (GameModeConfiguration.AdditionalGameModeSpecificRules rule in Enum.GetValues(typeof(GameModeConfiguration.AdditionalGameModeSpecificRules)))
        {
            // Battle_ScoreHitsAsWell belongs to Battle, PaintTheTown_NoClear to Paint the Town, ...
            string prefix = rule.ToString().Split('_')[0];
            // The enum name's prefix is matched against the mode name with spaces and hyphens
            // removed, ignoring case: PaintTheTown_NoClear gives PaintTheTown, which matches Paint
            // the Town. A prefix with no matching mode makes First throw.
            string mode = Modes.First(m => string.Equals(m.mode.Replace(" ", "").Replace("-", ""), prefix, StringComparison.OrdinalIgnoreCase)).mode;
            toggles.Add(new GameModeSelection.GameRuleToggle { useSpecificRulingInstead = true, ruleSpecific = rule, specificRuleRestrictedToMode = mode,
                currentState = Obj(rule.ToString(), rulesView).AddComponent<Toggle>() });
        }
        // Each dropdown sits under its own holder named with a Module suffix, and both the holder
        // and the dropdown are stored; an empty mode means the dropdown is not tied to one mode.
        GameModeSelection.GameRuleDropDown Dropdown(string name, string mode = "")
        {
            var holder = Obj(name + "Module", rulesView);
            return new GameModeSelection.GameRuleDropDown { modeToUse = mode, module = holder, dropdown = Obj(name, holder.transform).AddComponent<TMP_Dropdown>() };
        }
        var type = Dropdown("LimitType");
        var score = Dropdown("ScoreLimit");
        var time = Dropdown("TimeLimit");
        var interval = Dropdown("Interval", "Paint the Town");
        var spacer = Obj("Spacer", rulesView);
        // Done reads the rules from the controls before the view swaps back, through the same
        // listener order as the Rules button.
        Host.Wire(Button(rulesView, "Done", selection, "ReadGameRules").onClick, selection, "SwapRuleChangeMode");

        // Four-Ball and Paint the Town bring limits of their own when their rules are opened.
        var defaults = new Dictionary<string, GameModeSelection.GameModeChoice.DefaultValues>
        {
            ["Four-Ball"] = new GameModeSelection.GameModeChoice.DefaultValues { limit = GameModeManager.GameModeLimit.ScoreLimited, scoreLimit = 500, timeLimit = 180 },
            ["Paint the Town"] = new GameModeSelection.GameModeChoice.DefaultValues { limit = GameModeManager.GameModeLimit.Timed, scoreLimit = -1, timeLimit = 90 }
        };
        // useDefaults is true only for the two modes in the dictionary; for every other mode
        // GetValueOrDefault gives the default of the DefaultValues type.
        var choices = Modes.Select((m, i) => new GameModeSelection.GameModeChoice
        {
            GameModeName = m.mode, LevelName = levelNames[i], SceneName = m.scene, Tutorial = tutorials[i], icon = Picture(m.mode),
            GameModePreview = Picture(m.scene), useDefaults = defaults.ContainsKey(m.mode), defaults = defaults.GetValueOrDefault(m.mode)
        }).ToArray();
        Add<GameModeSelection>(root, "choices", choices, "modeNameDisplay", modeName, "mapNameDisplay", mapName, "tutorialDisplay", tutorial,
            "mapPreview", preview, "mapModeIcon", icon.AddComponent<Image>(), "mapModeAnim", icon.AddComponent<Animator>(), "toggles", toggles.ToArray(),
            "selectionsPerMode", new[] { interval }, "typeDropdown", type, "timeDropdown", time, "scoreDropdown", score,
            "spacerReplacedByExtraRule", spacer, "levelChanger", LevelTransition(), "onWhenGameRuleSwapping", new[] { rulesView.gameObject },
            "offWhenGameRuleSwapping", new[] { modeView.gameObject }, "selection", chosen);
    }
}
