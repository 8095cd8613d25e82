/*
 * Drives the lobby and GameModeSelection scenes through Host clicks, key taps and dropdown values,
 * then checks what reaches the level. FromLobby joins two keyboard players, runs optional actions
 * at the menu and after lock-in, and readies both. It requires GameModeSelection to load. Most
 * tests then read ConfigManager.instance.gameRules or start the level, and check spawned players,
 * physics, the timer and GameModeManager scores.
 */
using System;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Rule = GameModeConfiguration.AdditionalRules;
using ModeRule = GameModeConfiguration.AdditionalGameModeSpecificRules;

/// <summary>GameModeSelection, spawning from the lobby, the lobby's rules in a level, rule reading and score limits.</summary>
public class SelectionTests
{
    static void Tap(string device, string control)
    {
        Host.Press(device, control);
        // Press and release happen with no frame run between them.
        Host.Release(device, control);
    }

    /// <summary>
    /// Clicking fails the test, with the object's name as the message, when Host.Click reports it
    /// could not click.
    /// </summary>
    static void Click(string name) => Assert.True(Host.Click(name), name);

    static string Text(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

    static TMP_Dropdown Dropdown(string name) => GameObject.Find(name).GetComponent<TMP_Dropdown>();

    /// <summary>
    /// Two keyboard players join the lobby, choose in the menu, lock in, choose again, ready, and the
    /// lobby moves on to GameModeSelection.
    /// </summary>
    static void FromLobby(Action inMenu = null, Action lockedIn = null)
    {
        Game.Start("CharacterSelection");
        // The tap on f joins the first keyboard player, and Duplicate adds the second.
        Tap("keyboard", "f");
        Click("Duplicate");
        inMenu?.Invoke();
        Host.Run(1.6f);
        Click("LockIn#1");
        Click("LockIn#2");
        lockedIn?.Invoke();
        Click("Ready#1");
        Click("Ready#2");
        Host.Run(1.1f);
        Assert.Equal("GameModeSelection", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ModesCycleWrappingAndTheChosenOneLoadsItsLevel()
    {
        FromLobby();
        var selection = GameObject.Find("GameModeSelection").GetComponent<GameModeSelection>();
        // The selection's choices follow Game.Modes in order, and the first is Battle on Gardens.
        Assert.Equal(Game.Modes.Select(m => m.scene), selection.choices.Select(c => c.SceneName));
        Assert.Equal(("Battle", "Gardens"), (Text("ModeName"), Text("MapName")));
        Click("PreviousMode");
        // Going back from the first mode wraps to the last, Water Whirl.
        Assert.Equal(("Water Whirl", "Whirl Pool", "Jump the whirling beam; hit it to turn it back."), (Text("ModeName"), Text("MapName"), Text("Tutorial")));
        Assert.Equal("Water Whirl", GameObject.Find("ModeIcon").GetComponent<Image>().sprite.name);
        Click("NextMode");
        Click("NextMode");
        // Two steps forward from Water Whirl pass Battle and land on Floor is Lava; going back
        // returns to Battle.
        Assert.Equal("Floor is Lava", Text("ModeName"));
        Click("PreviousMode");

        Click("Rules");
        // Opening the rules hides the mode view and shows the chosen mode and map as a breadcrumb.
        Assert.Null(GameObject.Find("ModeView"));
        Assert.Equal("> Battle > Map: Gardens", Text("Selection"));
        Click("Battle_ScoreHitsAsWell");
        Click("Done");
        Assert.Equal(new[] { ModeRule.Battle_ScoreHitsAsWell }, ConfigManager.instance.gameRules.rulesForGamemodes);
        Click("Play");
        Host.Run(1.1f);
        Assert.Equal("JPNGardens", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RulesAreReadFromTogglesDropdownsAndTheModesIntervalAndOpenWithTheModesDefaults()
    {
        FromLobby();
        Click("PreviousMode");
        Click("PreviousMode");
        Click("Rules");
        Assert.Equal("> Paint the Town > Map: Paint Town", Text("Selection"));
        // Paint the Town, two steps back from Battle, opens with time limit option 2 and interval
        // option 3. The Battle-only toggle is absent.
        Assert.Equal((2, 3), (Dropdown("TimeLimit").value, Dropdown("Interval").value));
        Assert.Null(GameObject.Find("Spacer"));
        Assert.Null(GameObject.Find("Battle_ScoreHitsAsWell"));
        Click("PaintTheTown_NoClear");
        Click("LowGravity");
        Assert.True(Host.SetValue("LimitType", "1"));
        Assert.True(Host.SetValue("ScoreLimit", "2"));
        Assert.True(Host.SetValue("Interval", "0"));
        Click("Done");
        var rules = ConfigManager.instance.gameRules;
        // Option 1 of the limit type is ScoreLimited, score option 2 gives 2000, and interval
        // option 0 gives extra 3. timeLimit keeps 90 from the untouched time option.
        Assert.Equal((GameModeManager.GameModeLimit.ScoreLimited, 2000, 90, 3), (rules.playingLimit, rules.scoreLimit, rules.timeLimit, rules.extra));
        Assert.Equal(new[] { Rule.LowGravity }, rules.rulesForManager);
        Assert.Equal(new[] { ModeRule.PaintTheTown_NoClear }, rules.rulesForGamemodes);

        Click("NextMode");
        Click("Rules");
        Assert.True(GameObject.Find("LowGravity").GetComponent<Toggle>().isOn);
        // Moving to Water Whirl keeps the shared toggles and limit choices. This mode has no
        // interval dropdown, and Done sets extra to 10.
        Assert.Equal((1, 2, 2), (Dropdown("LimitType").value, Dropdown("ScoreLimit").value, Dropdown("TimeLimit").value));
        Assert.Null(GameObject.Find("Interval"));
        Click("Done");
        Assert.Equal(10, ConfigManager.instance.gameRules.extra);
    }

    [Fact]
    public void ConfiguredPlayersSpawnWithTheirSchemesRebindsModelsCostumesAndNames()
    {
        FromLobby(() =>
        {
            Click("Rebind#1");
            // After Rebind#1, the six taps go to player 1's actions in turn.
            foreach (char key in "tgvbre") Tap("keyboard", key.ToString());
        }, () =>
        {
            Assert.True(Host.SetValue("NameInput#1", Game.EasterEggName));
            Click("NextSkin#2");
            Assert.True(Host.SetValue("NameInput#2", "Bob"));
        });
        Click("Play");
        Host.Run(5);
        Assert.Equal(new[] { "Keyboard&Mouse", "Keyboard&MouseRight" }, PlayerSpawner.inputReferences.Take(2).Select(p => p.currentControlScheme));
        var players = PlayerSpawner.players;
        Assert.Equal(new[] { "HumanGuy_Costume3", "RedPanda_Costume1" },
            players.Take(2).Select(p => p.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.mainTexture.name));
        Assert.Equal("Brush(Clone)", players[1].GetComponentInChildren<WeaponEffects>().transform.GetChild(0).name);
        Assert.Equal((Game.EasterEggName, "Bob"), (Text("Name1"), Text("Name2")));
        Assert.NotNull(GameObject.Find("PropsFor2Players"));
        Assert.Null(GameObject.Find("PropsFor1Players"));

        Assert.True(Timer.gameActive);
        Host.Press("keyboard", "d");
        Host.Run(0.5f);
        // With the rebind in place, d leaves player 1 at x = -4.
        Assert.Equal(-4, players[0].transform.position.x);
        Host.Release("keyboard", "d");
        Host.Press("keyboard", "b");
        Host.Press("keyboard", "leftArrow");
        Host.Run(0.5f);
        Assert.True(players[0].transform.position.x > -3.5f);
        // The rebound b and player 2's left arrow bring both players inward past ±3.5.
        Assert.True(players[1].transform.position.x < 3.5f);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RulesChosenInTheLobbyTakeEffectInTheLevel(bool manyRules)
    {
        FromLobby();
        Click("Rules");
        foreach (string rule in manyRules ? new[] { "NoStunning", "LowGravity", "FastBoys", "UseAlternateStageLayout", "Battle_ScoreHitsAsWell" } : new[] { "KillOnStun" })
            Click(rule);
        // Time option 0 leaves 40–45 s after 5 s of running, and option 3 leaves 115–120 s.
        Assert.True(Host.SetValue("TimeLimit", manyRules ? "0" : "3"));
        Click("Done");
        Click("Play");
        Host.Run(5);
        Assert.InRange(GameObject.Find("Timer").GetComponent<Timer>().timeValue, manyRules ? 40 : 115, manyRules ? 45 : 120);
        Assert.Equal(manyRules ? -3f : -9.81f, Physics.gravity.y, 3);
        // FastBoys doubles the walking speed from 7 to 14, and LowGravity sets gravity to -3.
        Assert.Equal(manyRules ? 14f : 7f, PlayerSpawner.players[0].GetComponent<PlayerAbility_Movement>().walkingSpeed);
        Assert.Equal((manyRules, !manyRules), (GameObject.Find("AltLayout") != null, GameObject.Find("MainLayout") != null));

        var victim = PlayerSpawner.players[1].GetComponent<PlayerStateHandler>();
        for (int i = 0; i < 3; i++) victim.Hitted(0, 10);
        Assert.Equal(manyRules ? PlayerControlState.Hitted : PlayerControlState.Killed, victim.controlState);
        // Three 10-point hits fill the 30-point meter. Under NoStunning the player stays hit and
        // the attacker gets 3 × 10. Under KillOnStun the player dies, and the scores are 100 and
        // -50.
        Assert.Equal(manyRules ? new[] { 30, 0 } : new[] { 100, -50 }, GameModeManager.PlayerScores.Take(2));
    }

    [Theory]
    [InlineData(GameModeManager.GameModeLimit.Timed, false, 1)]
    [InlineData(GameModeManager.GameModeLimit.ScoreLimited, false, 1)]
    [InlineData(GameModeManager.GameModeLimit.ScoreLimited, true, -1)]
    public void AScoreLimitEndsTheMatchAtTheLimitOrReversedAtZero(GameModeManager.GameModeLimit limit, bool reversed, int sign)
    {
        FromLobby();
        ConfigManager.instance.gameRules = new GameModeConfiguration { playingLimit = limit, scoreLimit = 500 };
        Click("Play");
        // Frames run one by one until the level loads, so the reversed flag is set before the
        // match starts.
        do Host.Frame(); while (SceneManager.GetActiveScene().name != "JPNGardens");
        GameObject.Find("PlayerInputManager").GetComponent<GameModeManager>().config.useReversedScoreLimit = reversed;
        Host.Run(4);
        Assert.True(Timer.gameActive);
        GameModeManager.AddScore(0, 499 * sign);
        Assert.True(Timer.gameActive);
        GameModeManager.AddScore(0, sign);
        // 499 stays short of the 500 limit, and the last point reaches it: reversed, with -1, the
        // total reaches -500. Only the score-limited rows end the match.
        Assert.Equal(limit == GameModeManager.GameModeLimit.Timed, Timer.gameActive);
    }
}
