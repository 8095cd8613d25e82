/*
 * Plays the game-mode levels (lava, the ball court, painting, the whirl beam) and stage parts such
 * as the fence, the pond, gongs and item spawners, using two keyboard players driven by held keys.
 * A level is entered in one of two ways. Game.Start opens it directly. StartFromSelection first
 * builds a ConfigManager holding the mode's extra value, time limit, rules and two lobby players,
 * then loads the level. Player 1 uses w, a, s, d and f; player 2 uses the arrow keys and
 * rightCtrl. Player positions, scores and difficulty are read from static state.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using Rule = GameModeConfiguration.AdditionalGameModeSpecificRules;

/// <summary>The game mode levels and the stage parts.</summary>
public class ModeTests
{
    static GameObject Player(int i) => PlayerSpawner.players[i];
    static PlayerStateHandler State(int i) => Player(i).GetComponent<PlayerStateHandler>();
    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    static void UntilPlay()
    {
        while (!Timer.gameActive) Host.Frame();
    }

    /// <summary>
    /// All keys go down together and come up together after the same simulated span.
    /// </summary>
    static void Hold(float seconds, params string[] keys)
    {
        foreach (string key in keys) Host.Press("keyboard", key);
        Host.Run(seconds);
        foreach (string key in keys) Host.Release("keyboard", key);
    }

    /// <summary>
    /// Comes to the level as from the lobby: a ConfigManager with the mode's rules and the two
    /// keyboard players, then the level is loaded.
    /// </summary>
    static void StartFromSelection(string level, int extra, int timeLimit, params Rule[] rules)
    {
        // The ConfigManager and lobby players are created after the menu loads and before the
        // level loads, so the level is entered as it would be from the lobby.
        Game.Start("MainMenu");
        var config = new GameObject("ConfigManager").AddComponent<ConfigManager>();
        config.gameRules = new GameModeConfiguration { extra = extra, timeLimit = timeLimit, rulesForGamemodes = rules.ToList() };
        foreach (string scheme in new[] { "Keyboard&Mouse", "Keyboard&MouseRight" })
        {
            var lobbyPlayer = new GameObject("LobbyPlayer");
            // The object stays inactive while PlayerInput is added and given its actions and
            // default scheme, so the component's enable-time setup already sees them when the
            // object is reactivated.
            lobbyPlayer.SetActive(false);
            var input = lobbyPlayer.AddComponent<PlayerInput>();
            input.actions = new TGCB().asset;
            input.defaultControlScheme = scheme;
            lobbyPlayer.SetActive(true);
            config.playerConfigs.Add(new PlayerConfiguration(input) { asset = input.actions });
        }
        // A scene load completes on the following frame, so one frame is run here.
        SceneManager.LoadScene(level);
        Host.Frame();
    }

    [Fact]
    public void LavaBurnsAndBouncesAndUnsafePlatformsDrop()
    {
        Game.Start("LavaPit");
        var platforms = Find<GameMode_Lava>("LavaMode").platforms;
        // By 3 s StartPlatform1 is gone: Find returns null, and Unity's bool conversion of a null
        // object is false.
        Host.Run(3);
        Assert.False(GameObject.Find("StartPlatform1"));

        Host.Press("keyboard", "a");
        // Walks player 1 left for at most 180 frames (3 s at 60 fps) until the burn is logged.
        for (int i = 0; i < 180 && !Host.LogLines.Contains("Player 1 burned"); i++) Host.Frame();
        Host.Release("keyboard", "a");
        // A burn costs 10 points, stuns the player and throws it upward at more than 4 units per
        // second.
        Assert.Equal(-10, GameModeManager.PlayerScores[0]);
        Assert.Equal(PlayerControlState.Stunned, State(0).controlState);
        Assert.True(Player(0).GetComponent<Rigidbody>().velocity.y > 4);

        // Runs until simulated time reaches 8 s, however long the walk took; 10 platforms are down
        // by then, and all are back 3 s later.
        Host.Run(8 - Time.time);
        Assert.Equal(10, platforms.Count(p => !p.activeSelf));
        Host.Run(3);
        Assert.All(platforms, p => Assert.True(p.activeSelf));
    }

    [Fact]
    public void LavaLoopsDropTheRedPlatformsFewerSafeEachLoopAndEndOnGreenStartPlatforms()
    {
        // Extra value 10 and a 25 s limit.
        StartFromSelection("LavaPit", 10, 25);
        var platforms = Find<GameMode_Lava>("LavaMode").platforms;
        // The platforms coloured red are the ones due to drop in the current loop.
        GameObject[] Red() => platforms.Where(p => p.GetComponent<Renderer>().material.color == Color.red).ToArray();
        UntilPlay();
        // One frame after play starts the first loop's reds have been marked.
        Host.Frame();
        var red = Red();
        // 5.1 s later exactly the 10 red platforms are inactive; the next loop marks 13, so fewer
        // platforms stay safe each loop.
        Host.Run(5.1f);
        Assert.Equal(10, red.Length);
        Assert.Equal(red, platforms.Where(p => !p.activeSelf));
        Host.Run(5.9f);
        red = Red();
        Host.Run(5);
        Assert.Equal(13, red.Length);
        Assert.Equal(red, platforms.Where(p => !p.activeSelf));

        // Once the 25 s limit passes, play stops, the start platforms turn green, player 1 is back
        // at (−4, −4) in x and z, and player 2 has respawned.
        Host.Run(9.2f);
        Assert.False(Timer.gameActive);
        Assert.All(Find<GameMode_Lava>("LavaMode").startPlatforms, p => Assert.Equal(Color.green, p.GetComponent<Renderer>().material.color));
        Assert.Equal((-4f, -4f), (Player(0).transform.position.x, Player(0).transform.position.z));
        Assert.Contains("Player 2 respawned", Host.LogLines);
    }

    [Fact]
    public void FourBallSpawnsTheBallCreditsItsHitterAtAGoalAndRespawnsIt()
    {
        Game.Start("FurBallCourt");
        Host.Run(3);
        // Player 2 walks up for 0.9 s; the ball is absent 6.4 s into the level and present one
        // second later.
        Hold(0.9f, "upArrow");
        Host.Run(2.5f);
        Assert.False(GameObject.Find("Ball(Clone)"));
        Host.Run(1);
        var ball = Find<BallScript>("Ball(Clone)");

        // Player 2 walks left and attacks with rightCtrl; the ball then carries ballId 1, which is
        // player 2's index, and moves toward negative x.
        Hold(0.8f, "leftArrow");
        Hold(0.1f, "rightCtrl");
        Host.Run(0.3f);
        Assert.Equal(1, ball.ballId);
        Assert.True(ball.GetComponent<Rigidbody>().velocity.x < 0);
        // At the goal the hitter gains 50 and the goal's owner, player 1, loses 30.
        Host.Run(2.5f);
        Assert.Equal(50, GameModeManager.PlayerScores[1]);
        Assert.Equal(-30, GameModeManager.PlayerScores[0]);
        // Two seconds later the ball is back at (0, 0) in x and z.
        Host.Run(2);
        Assert.Equal((0f, 0f), (ball.transform.position.x, ball.transform.position.z));
    }

    [Theory]
    [InlineData(1.2f, PlayerControlState.Stunned)]
    [InlineData(0.1f, PlayerControlState.Regular)]
    public void OnlyAChargedHitLetsTheBallStunThePlayerItMeets(float hold, PlayerControlState met)
    {
        Game.Start("FurBallCourt");
        Host.Run(3);
        // Both players walk up together so they stand in the ball's path.
        Hold(0.9f, "w", "upArrow");
        Host.Run(3.5f);
        Hold(0.8f, "d");
        Hold(hold, "f");
        Host.Run(1);
        Assert.True(Find<BallScript>("Ball(Clone)").transform.position.x < 3.6f);
        Assert.Equal(met, State(1).controlState);
    }

    /// <summary>Player 1 scores on player 2's goal, then, from the east side, on its own.</summary>
    [Theory]
    [InlineData(null, 50, -30, 20)]
    [InlineData(Rule.FourBall_NoIndividualGoals, 50, 0, 100)]
    [InlineData(Rule.FourBall_HeavyBall, 50, -30, 20)]
    public void GoalsCostTheirOwnerAndPayTheHitterUnlessOwnGoal(Rule? rule, int first, int second, int afterOwnGoal)
    {
        // A null rule becomes an empty rule list.
        StartFromSelection("FurBallCourt", 10, 120, rule.HasValue ? new[] { rule.Value } : new Rule[0]);
        Host.Run(3);
        Hold(0.9f, "w");
        Host.Run(3.5f);
        // The heavy-ball rule spawns HeavyBall instead of Ball, and its goals are given 5 s
        // instead of 3.
        Assert.True(GameObject.Find(rule == Rule.FourBall_HeavyBall ? "HeavyBall(Clone)" : "Ball(Clone)"));
        Hold(0.8f, "d");
        Hold(0.1f, "f");
        Host.Run(rule == Rule.FourBall_HeavyBall ? 5 : 3);
        // Default rules: hitter +50 and owner −30, and the later own goal leaves player 1 with 50
        // − 30 = 20. With NoIndividualGoals the owner loses nothing and the own goal pays 50,
        // giving 100.
        Assert.Equal(first, GameModeManager.PlayerScores[0]);
        Assert.Equal(second, GameModeManager.PlayerScores[1]);

        // Player 1 walks further east, turns back west and hits the ball into its own goal; player
        // 2's score must stay unchanged.
        Hold(0.6f, "d");
        Host.Run(3);
        Hold(0.5f, "a");
        Hold(0.1f, "f");
        Host.Run(rule == Rule.FourBall_HeavyBall ? 5 : 3);
        Assert.Equal(afterOwnGoal, GameModeManager.PlayerScores[0]);
        Assert.Equal(second, GameModeManager.PlayerScores[1]);
    }

    /// <summary>
    /// Only surfaces under Arena count as tiles.
    /// </summary>
    static PaintableSurface[] Tiles() => GameObject.Find("Arena").GetComponentsInChildren<PaintableSurface>();

    [Fact]
    public void PaintersColourTilesScoreEachChosenIntervalAndStunOnAnotherPlayersPaint()
    {
        // Extra value 3 sets the scoring interval: scores are still zero 2.8 s after play starts
        // and equal the owned tile counts at 3.1 s.
        StartFromSelection("PaintTown", 3, 120, Rule.PaintTheTown_StunOnHittingAnotherColor);
        var first = Find<PaintableSurface>("Tile7");
        UntilPlay();
        // Owners are player indexes starting at 0, and −1 means an unpainted tile.
        Assert.Equal(0, first.GetOwner());
        Assert.Equal(1, Find<PaintableSurface>("Tile17").GetOwner());

        // Player 2 walks onto player 1's paint and is stunned under this rule, and the tile it
        // walked onto becomes player 2's.
        Hold(1.2f, "leftArrow");
        Host.Run(1.6f);
        Assert.Equal(PlayerControlState.Stunned, State(1).controlState);
        Assert.Contains("Player 2 stunned by Player 1", Host.LogLines);
        Assert.Equal(1, first.GetOwner());
        // Tile counts are taken just before scoring, so the scores must match them exactly.
        int[] owned = { Tiles().Count(t => t.GetOwner() == 0), Tiles().Count(t => t.GetOwner() == 1) };
        Assert.Equal(new[] { 0, 0 }, GameModeManager.PlayerScores.Take(2));
        Host.Run(0.3f);
        Assert.Equal(owned, GameModeManager.PlayerScores.Take(2));
        // After scoring, every tile is cleared back to −1.
        Assert.All(Tiles(), t => Assert.Equal(-1, t.GetOwner()));
    }

    [Fact]
    public void WithNoClearPaintStaysAndScoresEveryInterval()
    {
        StartFromSelection("PaintTown", 3, 120, Rule.PaintTheTown_NoClear);
        UntilPlay();
        // With NoClear, ownership is unchanged after scoring, and the score adds the same count
        // each interval: owned at 3.1 s, 2 × owned at 6.1 s.
        int owned = Tiles().Count(t => t.GetOwner() == 0);
        Host.Run(3.1f);
        Assert.Equal(owned, GameModeManager.PlayerScores[0]);
        Assert.Equal(owned, Tiles().Count(t => t.GetOwner() == 0));
        Host.Run(3);
        Assert.Equal(2 * owned, GameModeManager.PlayerScores[0]);
    }

    [Fact]
    public void WhirlBeamStartsAfterTheSpawnSpeedsUpByStagesTakesChargedHitsAndResetsOnRespawn()
    {
        Game.Start("WhirlPool");
        var beam = Find<WaterWhirlBeam>("WhirlBeam");
        UntilPlay();
        // At play start the beam's pivot is unrotated and the beam is almost at rest.
        Assert.Equal(Quaternion.identity, beam.transform.parent.localRotation);
        Assert.True(Mathf.Abs(beam.rotSpeed) < 0.01f);

        // A 1.2 s charged attack by player 1 raises the beam's speed by more than 2 within 0.15 s
        // of release.
        Hold(1.2f, "f");
        float before = beam.rotSpeed;
        Host.Run(0.15f);
        Assert.True(beam.rotSpeed - before > 2);
        Host.Run(2);
        // By then difficulty is 1.5 and the pivot has turned.
        Assert.Equal(1.5f, GameModeManager.gameDifficulty);
        Assert.NotEqual(Quaternion.identity, beam.transform.parent.localRotation);

        // Waits at most 600 frames (10 s) for the beam to kill player 2 with no instigator.
        for (int i = 0; i < 600 && !Host.LogLines.Contains("Player 2 killed by nobody"); i++) Host.Frame();
        Host.Run(0.05f);
        // A respawn resets the beam to rest with the pivot unrotated, gives player 1 10 ×
        // difficulty points, returns player 2 to (4, 1, −4), and difficulty is back at 1 after 1.5
        // s.
        Assert.Equal(0, beam.rotSpeed);
        Assert.Equal(Quaternion.identity, beam.transform.parent.localRotation);
        Assert.Equal(10 * GameModeManager.gameDifficulty, GameModeManager.PlayerScores[0]);
        Assert.Equal(new Vector3(4, 1, -4), Player(1).transform.position);
        Host.Run(1.5f);
        Assert.Equal(1, GameModeManager.gameDifficulty);
    }

    /// <summary>A hit against the beam's turn (relative to its pivot's forward) reverses it; a charged one adds 2.</summary>
    [Theory]
    [InlineData(5, 1, false, 5)]
    [InlineData(5, -1, false, -5)]
    [InlineData(-5, 1, true, 7)]
    public void BeamHitsReverseItOnlyAgainstItsTurn(float speed, float side, bool charged, float after)
    {
        // GotHit returns the new speed, which is also stored. Speed 5 hit on the +forward side
        // stays 5; on the −forward side it reverses to −5; −5 with a charged hit on +forward
        // reverses to 5 and adds 2, giving 7.
        Game.Start("WhirlPool");
        var beam = Find<WaterWhirlBeam>("WhirlBeam");
        beam.rotSpeed = speed;
        Assert.Equal(after, beam.GotHit(beam.transform.parent.forward * side + Vector3.up * 0.45f, 6, charged));
        Assert.Equal(after, beam.rotSpeed);
    }

    /// <summary>
    /// Spawned items are matched by the "(Clone)" suffix Unity gives to instantiated objects.
    /// </summary>
    static GameObject[] Items(string name) => Host.Objects.Where(o => o.name == name + "(Clone)").ToArray();

    [Fact]
    public void FenceFadesOverPlayersThePondDrownsAndGongsDropCratesAtTheirSide()
    {
        Game.Start("FurBallCourt");
        var fence = Find<FenceFadeScript>("FenceSouth");
        Host.Run(3);
        // Player 1 walks south behind the fence, which starts fading (alpha below 1).
        Hold(1.2f, "s");
        Host.Run(0.5f);
        Assert.True(fence.doFade);
        Assert.True(fence.GetComponent<Renderer>().material.color.a < 1);
        // Walking left from there drowns player 1 in the pond; 1.5 s later it is back near its
        // spawn point and the fence has stopped fading.
        Hold(0.8f, "a");
        Host.Run(0.3f);
        Assert.Equal(PlayerControlState.Killed, State(0).controlState);
        Host.Run(1.5f);
        Assert.True(Vector3.Distance(new Vector3(-4, 1, -4), Player(0).transform.position) < 0.1f);
        Assert.False(fence.doFade);

        // Game.Start swaps to PaintTown within the same test.
        Game.Start("PaintTown");
        Host.Run(2.5f);
        // Both players walk to gongs; no barrel exists until a gong is struck.
        Hold(1.5f, "a", "rightArrow");
        Host.Run(0.8f);
        Assert.Empty(Items("Barrel"));
        Hold(0.1f, "f");
        Host.Run(0.5f);
        Hold(0.1f, "rightCtrl");
        Host.Run(2);
        // Player 1's gong hit and player 2's gong hit leave three crates at x −8, 8 and 8, plus
        // one barrel and one sack.
        Assert.Equal(new[] { -8f, 8, 8 }, Items("Crate").Select(c => c.transform.position.x));
        Assert.Single(Items("Barrel"));
        Assert.Single(Items("Sack"));
    }

    /// <summary>
    /// Both spawners serve one completion goal; nothing in the level removes items, so the test
    /// removes them as a level's own pickups would. Another spawner going meanwhile leaves the goal.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CompletionWaitsForEveryStartedSpawnerAndItsItemsToBeGone(bool gongHit)
    {
        Game.Start("PaintTown");
        // transform.Find reaches children that are inactive, which GameObject.Find would skip.
        var banner = GameObject.Find("HUD").transform.Find("Banner").gameObject;
        Host.Run(3);
        // The spawner is created and destroyed immediately, and the banner checks below show it
        // does not hold up completion.
        Object.Destroy(new GameObject("SpareSpawner").AddComponent<ItemSpawner>());
        // Striking a gong starts a further spawner, whose crates must also be gone before
        // completion.
        if (gongHit)
        {
            Hold(1.5f, "a");
            Hold(0.1f, "f");
        }
        Host.Run(12);
        // After 12 s the level's spawners have produced two barrels.
        Assert.Equal(2, Items("Barrel").Length);
        foreach (var item in Items("Barrel").Concat(Items("Sack"))) Object.Destroy(item);
        // Without a gong hit, removing barrels and sacks shows the banner; with one, the banner
        // waits until the crates are removed too.
        Host.Run(2.1f);
        Assert.Equal(!gongHit, banner.activeSelf);
        foreach (var item in Items("Crate")) Object.Destroy(item);
        Host.Run(2.1f);
        Assert.True(banner.activeSelf);
    }
}
