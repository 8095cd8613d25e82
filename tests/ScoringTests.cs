/*
 * Drives the JPNGardens level through Game and Host and checks GameModeManager's results: scores,
 * the stun meter, the HUD, pause, the camera and the end of a match. Fight starts the level, hands
 * a test the manager before 2.5 s of play, and requires the match to be running. The tests then
 * act through key holds or direct PlayerStateHandler calls. They read the static PlayerScores and
 * StunValues arrays and scene objects by name. The last theories test MatchesRules and the
 * end-of-match winner choice on their own.
 */
using System;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Manager = GameModeManager;

/// <summary>
/// Scoring and the stun meter, the in-match UI and pause, camera and markers,
/// leaving a match; then the scoring rules, the stun meter and EndGame's ties.
/// </summary>
public class ScoringTests
{
    /// <summary>Starts JPNGardens, lets setUp change the level's config before the spawner hands it on, runs to the fight.</summary>
    static void Fight(Action<Manager> setUp = null)
    {
        Game.Start("JPNGardens");
        setUp?.Invoke(GameObject.Find("PlayerInputManager").GetComponent<Manager>());
        Host.Run(2.5f);
        Assert.True(Timer.gameActive);
    }

    static PlayerStateHandler State(int i) => PlayerSpawner.players[i].GetComponent<PlayerStateHandler>();
    static string Text(string name) => Host.Objects.First(o => o.name == name).GetComponent<TextMeshProUGUI>().text;
    /// <summary>
    /// A player counts as a winner when the Win bool on the Animator of its model is set.
    /// </summary>
    static bool Wins(int i) => PlayerSpawner.players[i].GetComponentInChildren<Animator>().GetBool("Win");

    static void Hold(string key, float seconds)
    {
        Host.Press("keyboard", key);
        Host.Run(seconds);
        Host.Release("keyboard", key);
        Host.Run(0.2f);
    }

    /// <summary>Puts player 1 just behind player 2, facing it (both face +z from the start).</summary>
    static void Behind()
    {
        Vector3 p = PlayerSpawner.players[1].transform.position;
        // Puts player 1 at player 2's x and y, 1.2 units lower on z, so a forward attack lands.
        PlayerSpawner.players[0].transform.position = new Vector3(p.x, p.y, p.z - 1.2f);
    }

    [Fact]
    public void HitsAndStunsScoreForTheAttackerByTheLevelsConfig()
    {
        Fight();
        Behind();
        Hold("f", 0.1f);
        // A 0.1 s hold of f lands one hit, and the level's config gives the attacker 10 for it.
        Assert.Equal(new[] { 10, 0, 0, 0 }, Manager.PlayerScores);
        // The range rather than exact 10 allows for meter decay during the frames after the hit.
        Assert.InRange(Manager.StunValues[1].stunMeter, 9.5f, 10f);
        Host.Run(0.5f);
        Behind();
        // A longer hold keeps hitting until player 2's meter fills; the total of 70 then includes
        // what the stun awarded.
        Hold("f", 1.2f);
        Assert.Equal(PlayerControlState.Stunned, State(1).controlState);
        Assert.Equal(new[] { 70, 0, 0, 0 }, Manager.PlayerScores);
    }

    [Fact]
    public void TheHudShowsScoresStunAndPauseAndADisconnectedPlayer()
    {
        Fight();
        Manager.AddScore(1, 25);
        State(0).Hitted(1, 15);
        Host.Frame();
        // Player 2 had 25 and gets 10 more for hitting player 1, so Score2 reads 25 + 10 = 35.
        Assert.Equal("35", Text("Score2"));
        // A 15-point hit shows as half the slider, so a full meter is 30.
        Assert.Equal(0.5f, GameObject.Find("Stun1").GetComponent<Slider>().value);
        Assert.Null(GameObject.Find("Stunned1"));
        State(0).Stunned(1);
        Assert.NotNull(GameObject.Find("Stunned1"));

        Hold("escape", 0.1f);
        Assert.NotNull(GameObject.Find("PausePanel"));
        Assert.Equal(0f, Time.timeScale);
        Hold("backspace", 0.1f);
        Assert.Null(GameObject.Find("PausePanel"));
        Assert.Equal(1f, Time.timeScale);

        Host.Unplug("keyboard");
        Host.Frame();
        Assert.False(Timer.gameActive);
        // Both keyboard players share the unplugged device, so both show as disconnected, and the
        // empty third slot shows as not present.
        Assert.Contains("Player 1: Disconnected!\nPlayer 2: Disconnected!\nPlayer 3: Not Present", Text("PauseInfo"));
        Host.Plug("keyboard");
        Host.Frame();
        Assert.Contains("Player 1: Connected\nPlayer 2: Connected", Text("PauseInfo"));

        Game.Start("JPNGardens");
        Host.Frame();
        // Unity's == null is true for destroyed objects, so this checks that no handler from the
        // first match is left on StunUpdate after the level reloads.
        Assert.DoesNotContain(Manager.StunUpdate.GetInvocationList(), d => d.Target is UnityEngine.Object o && o == null);
    }

    [Fact]
    public void LobbyPlayersNameAndPictureTheirSlotsAndUnusedSlotsHide()
    {
        Game.Start("MainMenu");
        var lobby = new GameObject("ConfigManager").AddComponent<ConfigManager>();
        var player = Host.Asset(() => new GameObject("LobbyPlayer"));
        Host.Set(player.AddComponent<PlayerInput>(), "m_Actions", Game.Controls.asset);
        string[] schemes = { "Keyboard&Mouse", "Keyboard&MouseRight", "Keyboard&MouseLeft2" };
        for (int i = 0; i < 3; i++)
        {
            // Three lobby players share one keyboard through three control schemes; slot i gets
            // model i + 2 and the name "P" + i.
            var input = PlayerInput.Instantiate(player, i, schemes[i], -1, Keyboard.current);
            lobby.playerConfigs.Add(new PlayerConfiguration(input) { asset = input.actions, model = (PlayerModelChoice)(i + 2), playerName = "P" + i });
        }
        SceneManager.LoadScene("JPNGardens");
        Host.Run(0.1f);
        Assert.Equal("P2", Text("Name3"));
        Assert.Equal("P2", Text("EndName3"));
        // The third slot has model 4, which the test expects to show the Chameleon portrait.
        Assert.Equal("Chameleon", GameObject.Find("Portrait3").GetComponent<Image>().sprite.name);
        Assert.NotNull(GameObject.Find("Module3"));
        // Only three players joined, so the fourth HUD module is hidden.
        Assert.Null(GameObject.Find("Module4"));
    }

    [Fact]
    public void TheCameraFollowsThePlayersSpreadAndZoomsOnTheWinnerWithMarkersAbove()
    {
        Fight(m => m.config.timeLimitValue = 8);
        Host.Run(3);
        var camera = Camera.main;
        Assert.Equal(0f, camera.transform.position.x, 0.1f);
        float near = camera.fieldOfView;
        // Holding a walks player 1 left. Player 2 is expected to stay at x = 4, so the camera
        // should sit at the midpoint and widen its view.
        Hold("a", 1.5f);
        Host.Run(2);
        Vector3 p1 = PlayerSpawner.players[0].transform.position;
        Assert.Equal((p1.x + 4) / 2, camera.transform.position.x, 0.1f);
        Assert.True(camera.fieldOfView > near);
        var marker = GameObject.Find("Marker(Clone)");
        Assert.Equal("P1", marker.GetComponent<TextMeshProUGUI>().text);
        // The marker is placed 2.5 units above its player's position.
        Assert.Equal(p1 + new Vector3(0, 2.5f, 0), marker.transform.position);

        // The 8 s limit has run out by now. The camera then sits at player 2 plus (0, 12, -10) and
        // narrows its view below the start value.
        Host.Run(4);
        Assert.True(Vector3.Distance(PlayerSpawner.players[1].transform.position + new Vector3(0, 12, -10), camera.transform.position) < 0.1f);
        Assert.True(camera.fieldOfView < near);
    }

    [Theory]
    [InlineData("ToGameModeSelection", "GameModeSelection")]
    public void TheEndPanelsButtonsLeaveTheMatchWithTimeRunning(string button, string scene)
    {
        Fight(m => m.config.timeLimitValue = 0.5f);
        // 0.5 s of match plus the extra run time brings up the end panel before its button is
        // clicked.
        Host.Run(3.5f);
        Assert.True(Host.Click(button));
        Host.Run(0.1f);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        // Leaving must restore timeScale to 1 and leave no LevelTransition object behind.
        Assert.Null(GameObject.Find("LevelTransition(Clone)"));
    }

    [Theory]
    [InlineData(false, false, false, -1, true)]
    [InlineData(true, false, false, -1, false)]
    [InlineData(true, false, true, 3, false)]
    [InlineData(true, false, false, 3, true)]
    [InlineData(false, true, false, 0, false)]
    [InlineData(false, true, false, -1, true)]
    public void ScoringRequirementsCheckModeThenInstigator(bool instigator, bool noInstigator, bool scoreLimitedOnly, int by, bool matches)
    {
        var requirements = new Manager.GameModeScoringRequirements
        {
            requiresInstigator = instigator,
            requiresNoInstigator = noInstigator,
            requiresCertainMode = scoreLimitedOnly,
            useInModeOnly = Manager.GameModeLimit.ScoreLimited
        };
        // A by of -1 means no instigator. The rows show that the mode requirement fails a Timed
        // match even with an instigator (row 3). requiresNoInstigator rejects any by of 0 or above
        // (row 5).
        Assert.Equal(matches, requirements.MatchesRules(1, by, Manager.GameModeLimit.Timed));
    }

    [Fact]
    public void ScoresRoundUpAfterTheDifficultyAndGrantsSkipTheCallerAndMaybeTheDead()
    {
        var hit = Game.Scoring(PlayerControlState.Hitted, -3, 3, everyoneElse: 1);
        hit.multiplyWithGameDifficulty = true;
        hit.onlyIfAlive = true;
        var stun = Game.Scoring(PlayerControlState.Stunned, 0, 0, everyoneElse: 1);
        Fight(m => m.config.actionsToModifyScoreOn = new[] { hit, stun });
        Manager.gameDifficulty = 1.5f;
        State(1).Hitted(0);
        // With difficulty 1.5, values round up: the victim's -3 × 1.5 = -4.5 becomes -4. The
        // attacker's 7 fits 3 × 1.5 → 5 plus the everyone-else 1 × 1.5 → 2, and the two absent
        // slots get nothing under onlyIfAlive.
        Assert.Equal(new[] { 7, -4, 0, 0 }, Manager.PlayerScores);
        State(1).Stunned(0);
        // The stun rule is neither scaled nor limited to the living, so everyone but the stunned
        // player gets 1: 7 + 1, 0 + 1 and 0 + 1.
        Assert.Equal(new[] { 8, -4, 1, 1 }, Manager.PlayerScores);
    }

    /// <summary>A later match set up on the same manager keeps no reversed limit, speed or zeroed hit scores of the one before.</summary>
    [Fact]
    public void ALaterMatchOnTheSameManagerKeepsNoRuleOfTheOneBefore()
    {
        Fight();
        var m = GameObject.Find("PlayerInputManager").GetComponent<Manager>();
        var rules = new GameModeConfiguration { playingLimit = Manager.GameModeLimit.ScoreLimited, scoreLimit = 10 };
        new GameObject("ConfigManager").AddComponent<ConfigManager>().gameRules = rules;
        rules.rulesForManager.Add(GameModeConfiguration.AdditionalRules.FastBoys);
        m.config.useReversedScoreLimit = true;
        // The first setup uses a reversed limit and FastBoys. The second must undo both and, with
        // Battle_ScoreHitsAsWell, give hits their 10 points again.
        m.SetUpGame(PlayerSpawner.players);
        rules.rulesForManager.Clear();
        rules.rulesForGamemodes.Add(GameModeConfiguration.AdditionalGameModeSpecificRules.Battle_ScoreHitsAsWell);
        m.config.useReversedScoreLimit = false;
        m.SetUpGame(PlayerSpawner.players);
        // With the normal score limit of 10, one point must not end the match.
        Manager.AddScore(0, 1);
        Assert.True(Timer.gameActive);
        Assert.Equal(1f, PlayerSpawner.players[0].GetComponent<PlayerInputReceiver>().abilities.movementMult);
        Assert.Equal(10, m.config.actionsToModifyScoreOn[0].scoreToGainByInstigator);
    }

    [Fact]
    public void TheStunMeterTakesTheFloorOfHitsDecaysAndStunsWhenFull()
    {
        Fight();
        State(1).Hitted(0, 9.9f);
        // 9.9 is floored to 9 before it enters the meter.
        Assert.Equal(9f, Manager.StunValues[1].stunMeter);
        Host.Run(0.3f);
        // After 0.3 s the meter has decayed from 9 to 8.5.
        Assert.Equal(8.5f, Manager.StunValues[1].stunMeter);
        State(1).Hitted(0, 21f);
        // 8.5 + 21 = 29.5 is still below the full 30, so the player is only hit.
        Assert.Equal(PlayerControlState.Hitted, State(1).controlState);
        State(1).Hitted(-1, 1f);
        // One more point, even without an instigator, fills the meter, and the value is clamped to
        // 1. Player 1's 70 comes from its two hits and the stun it caused.
        Assert.Equal(PlayerControlState.Stunned, State(1).controlState);
        Assert.Equal(1f, Manager.StunValues[1].normalizedStunValue);
        Assert.Equal(70, Manager.PlayerScores[0]);
    }

    [Fact]
    public void RespawnEveryoneFiresOnlyWhenAllButOnePlayerAreDead()
    {
        var rule = new Manager.GameModeRule { requireAllButOnePlayerAlive = true, actionToTake = Manager.GameModeAction.RespawnEveryone };
        Fight(m =>
        {
            m.config.delayAutoRespawn = true;
            m.config.changesToGameRules = new[] { new Manager.GameModeRuleSet { actionToTrigger = PlayerControlState.Killed, rules = new[] { rule } } };
        });
        // With slot 3 flagged alive, the first kill leaves more than one player alive. The respawn
        // rule does not fire, and delayAutoRespawn keeps player 2 dead.
        Manager.SetDeathFlag(2, false);
        State(1).Killed(0);
        Host.Run(2);
        Assert.Equal(PlayerControlState.Killed, State(1).controlState);
        Manager.SetDeathFlag(2, true);
        State(0).Killed(-1);
        // Once slot 3 is flagged dead and player 1 dies too, everyone respawns within two frames
        // at 60 fps as Invulnerable.
        Host.Run(2f / 60);
        Assert.Equal(PlayerControlState.Invulnerable, State(1).controlState);
        Assert.Equal(PlayerControlState.Invulnerable, State(0).controlState);
        Assert.False(Manager.StunValues[1].isDead);
    }

    [Theory]
    [InlineData(10, 10, 0, true, true)]
    [InlineData(0, 10, 50, false, true)]
    [InlineData(-1000, -1001, 0, true, false)]
    public void AllTiedBestScoresOfPresentPlayersWin(int first, int second, int absentSlot, bool firstWins, bool secondWins)
    {
        Fight(m => m.config.timeLimitValue = 0.5f);
        Manager.AddScore(0, first);
        Manager.AddScore(1, second);
        // Slot 3 has no player, so its score must not count toward the winner.
        Manager.AddScore(2, absentSlot);
        Host.Run(0.6f);
        Assert.False(Timer.gameActive);
        Assert.Equal(firstWins, Wins(0));
        // Tied best scores both win. In row 2, the absent slot's 50 is ignored and player 2 wins
        // with 10. In row 3, -1000 beats -1001 although the absent slot holds 0.
        Assert.Equal(secondWins, Wins(1));
    }
}
