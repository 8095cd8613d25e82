/*
 * Checks player control in JPNGardens: movement and facing, jumps with fall and low-jump
 * multipliers, taps and charged attacks, head stomps, the goal zone, falling off and respawn,
 * animation and sound hooks, state requests and their priorities, and instigator credit. Play runs
 * to the end of the countdown. Spawned runs only 0.2 s, so a state handler can be driven directly
 * while play is off. Player 1 spawns at (−4, 1, −4) and uses a, d, space and f; player 2 spawns at
 * (4, 1, −4) and uses the arrow keys and rightShift.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using Request = PlayerStateHandler.ControlRequest;

/// <summary>Players move, look, jump, attack, stomp, change state, respawn and animate.</summary>
public class PlayerTests
{
    static GameObject P(int i) => PlayerSpawner.players[i];
    static PlayerStateHandler S(int i) => P(i).GetComponent<PlayerStateHandler>();
    static Vector3 Pos(int i) => P(i).transform.position;
    /// <summary>
    /// Allows 0.01 units of distance and puts both vectors in the failure message.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);

    /// <summary>A level started directly, run until the countdown has ended.</summary>
    static void Play()
    {
        Game.Start("JPNGardens");
        // By 2.25 s the countdown has ended, which the assertion confirms.
        Host.Run(2.25f);
        Assert.True(Timer.gameActive);
    }

    /// <summary>Player 1's state handler, once the players are spawned.</summary>
    static PlayerStateHandler Spawned()
    {
        Game.Start("JPNGardens");
        Host.Run(0.2f);
        return S(0);
    }

    /// <summary>
    /// A zero duration presses and releases the key with no simulated time in between.
    /// </summary>
    static void Press(string key, float seconds)
    {
        Host.Press("keyboard", key);
        Host.Run(seconds);
        Host.Release("keyboard", key);
    }

    [Fact]
    public void EachPlayerMovesAndTurnsByItsOwnSchemeAfterTheCountdownUntilAWall()
    {
        Game.Start("JPNGardens");
        Host.Run(0.5f);
        // Keys pressed during the countdown turn the players but do not move them: at 1.5 s both
        // are still at spawn, facing left and right.
        Host.Press("keyboard", "a");
        Host.Press("keyboard", "rightArrow");
        Host.Run(1);
        Near(new Vector3(-4, 1, -4), Pos(0));
        Near(new Vector3(4, 1, -4), Pos(1));
        Near(Vector3.left, P(0).transform.forward);
        Near(Vector3.right, P(1).transform.forward);

        // By 5.5 s both players have stopped at walls near |x| 13.7 to 13.8 with z still −4.
        Host.Run(4);
        Assert.InRange(Pos(0).x, -13.8f, -13.7f);
        Assert.InRange(Pos(1).x, 13.7f, 13.8f);
        Assert.Equal(-4, Pos(0).z, 2);
        Assert.Equal(-4, Pos(1).z, 2);
    }

    [Fact]
    public void JumpLiftsAGroundedPlayerWithFallAndLowJumpMultipliers()
    {
        Play();
        var rb = P(0).GetComponent<Rigidbody>();
        int lands = 0;
        S(0).PlayerLands += () => lands++;

        // Holding jump for 36 frames (0.6 s) from y 1 peaks between 2.7 and 2.85.
        Host.Press("keyboard", "space");
        float top = 0;
        for (int i = 0; i < 36; i++) { Host.Frame(); top = Mathf.Max(top, Pos(0).y); }
        Assert.InRange(top, 2.7f, 2.85f);
        Host.Release("keyboard", "space");

        Host.Run(0.2f);
        float falling = rb.velocity.y;
        Host.Frame();
        // While falling, velocity changes per frame by −9.81 × 2.5 / 60 ≈ −0.409, so gravity is
        // scaled by 2.5.
        Assert.Equal(-9.81f * 2.5f / 60, rb.velocity.y - falling, 3);
        while (Pos(0).y > 1.5f) Host.Frame();
        falling = rb.velocity.y;
        // Pressing jump in mid-air leaves velocity unchanged.
        Press("space", 0);
        Assert.Equal(falling, rb.velocity.y);
        Host.Run(0.3f);
        // Exactly one landing, back at spawn and grounded.
        Assert.Equal(1, lands);
        Near(new Vector3(-4, 1, -4), Pos(0));
        Assert.True(S(0).isGrounded);

        // A one-frame tap gives a low jump that peaks between 1.5 and 2.0, below the held jump's
        // peak.
        Press("space", 1 / 60f);
        top = 0;
        for (int i = 0; i < 40; i++) { Host.Frame(); top = Mathf.Max(top, Pos(0).y); }
        Assert.InRange(top, 1.5f, 2.0f);
    }

    [Fact]
    public void TapHitsChargedHoldSwingsLargeAndAHoldInBetweenDoesNotSwing()
    {
        Game.Start("JPNGardens");
        Host.Run(0.5f);
        // Pressing d during the countdown turns player 1 to face player 2, who is then placed 1.5
        // units in front of it.
        Press("d", 0.2f);
        Host.Run(1.55f);
        P(1).transform.position = new Vector3(-2.5f, 1, -4);
        var fx = P(0).GetComponentInChildren<WeaponEffects>();

        // A 0.8 s hold is too long for a tap and too short for a charge: the attack ends without a
        // swing and player 2 is untouched.
        Host.Press("keyboard", "f");
        Host.Run(0.8f);
        Assert.True(S(0).isAttacking);
        Host.Release("keyboard", "f");
        Host.Run(0.3f);
        Assert.False(S(0).isAttacking);
        Assert.Equal(PlayerControlState.Regular, S(1).controlState);

        // A 0.1 s tap hits with stun 10; player 2 is Regular again within 0.45 s and pushed past x
        // −1.5.
        Press("f", 0.1f);
        Host.Run(0.15f);
        Assert.Equal(PlayerControlState.Hitted, S(1).controlState);
        Assert.Contains("Player 2 hit by Player 1 (stun 10)", Host.LogLines);
        Host.Run(0.3f);
        Assert.Equal(PlayerControlState.Regular, S(1).controlState);
        Assert.True(Pos(1).x > -1.5f, "knocked back: " + Pos(1));

        Host.Run(0.1f);
        P(1).transform.position = new Vector3(-2.5f, 1, -4);
        // The charge effect starts between 1 and 1.2 s into the hold, and releasing gives a
        // stun-45 hit and stops the effect.
        Host.Press("keyboard", "f");
        Host.Run(1);
        Assert.False(fx.weaponCharged.isPlaying);
        Host.Run(0.2f);
        Assert.True(fx.weaponCharged.isPlaying);
        Host.Release("keyboard", "f");
        Host.Run(0.1f);
        Assert.Contains("Player 2 hit by Player 1 (stun 45)", Host.LogLines);
        Assert.False(fx.weaponCharged.isPlaying);
    }

    [Fact]
    public void AHitOrAStunDuringAHeldAttackEndsItSoThePlayerJumpsAgain()
    {
        Play();
        Host.Press("keyboard", "f");
        Host.Run(0.2f);
        // A hit during a held attack ends the attack, so 0.35 s later a jump lifts the player
        // above 1.2.
        S(0).Hitted(1);
        Host.Release("keyboard", "f");
        Host.Run(0.35f);
        Press("space", 0.1f);
        Assert.True(Pos(0).y > 1.2f, "jumped: " + Pos(0));

        Host.Run(1.5f);
        Host.Press("keyboard", "f");
        Host.Run(0.2f);
        // A stun during a held attack clears isAttacking immediately.
        S(0).Stunned(1);
        Host.Release("keyboard", "f");
        Assert.False(S(0).isAttacking);
    }

    [Fact]
    public void HeadStompStunsForTheStomperAndAGoalZoneSetsOnGoal()
    {
        Game.Start("JPNGardens");
        // A trigger tagged GoalZone under player 2's spawn sets onGoal for player 2 only.
        var goal = new GameObject("Goal") { tag = "GoalZone" };
        goal.transform.position = new Vector3(4, 0.5f, -4);
        goal.AddComponent<BoxCollider>().isTrigger = true;
        Host.Run(2.25f);
        Assert.True(S(1).onGoal);
        Assert.False(S(0).onGoal);

        // Player 2 walks left and jumps with rightShift onto player 1's head: player 1 is stunned
        // with player 2 credited, player 2 bounces above y 2 and is no longer on the goal.
        Host.Press("keyboard", "leftArrow");
        Host.Run(1.25f);
        Press("rightShift", 0.3f);
        Host.Run(0.5f);
        Host.Release("keyboard", "leftArrow");
        Assert.False(S(1).onGoal);
        Assert.Equal(PlayerControlState.Stunned, S(0).controlState);
        Assert.Contains("Player 1 stunned by Player 2", Host.LogLines);
        Assert.True(Pos(1).y > 2, "bounced: " + Pos(1));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FallingOffKillsAndRespawnsAtTheSpawnPointInvulnerable(bool delayAutoRespawn)
    {
        Game.Start("JPNGardens");
        GameObject.Find("PlayerInputManager").GetComponent<GameModeManager>().config.delayAutoRespawn = delayAutoRespawn;
        Host.Run(0.5f);
        // Dropping player 1 to y −25.5 kills it on the next frame with no instigator.
        P(0).transform.position = new Vector3(0, -25.5f, 0);
        Host.Frame();
        Assert.Equal(PlayerControlState.Killed, S(0).controlState);
        Assert.Contains("Player 1 killed by nobody", Host.LogLines);

        // Without the delay, player 1 has respawned within 1.6 s; with it, the player stays Killed
        // and kinematic until RespawnEveryone is called.
        Host.Run(1.6f);
        if (delayAutoRespawn)
        {
            Assert.Equal(PlayerControlState.Killed, S(0).controlState);
            Assert.True(P(0).GetComponent<Rigidbody>().isKinematic);
            PlayerFunction_Respawn.RespawnEveryone();
        }
        Assert.Equal(PlayerControlState.Invulnerable, S(0).controlState);
        Near(new Vector3(-4, 1, -4), Pos(0));
        // A single kill and a single respawn are logged, with no repeats.
        Assert.Single(Host.LogLines, l => l == "Player 1 killed by nobody");
        Assert.Single(Host.LogLines, l => l == "Player 1 respawned");
        // Invulnerability lasts about 3 s: still on at 2.8 s, Regular by 3.1 s.
        Host.Run(2.8f);
        Assert.Equal(PlayerControlState.Invulnerable, S(0).controlState);
        Host.Run(0.3f);
        Assert.Equal(PlayerControlState.Regular, S(0).controlState);
        // A direct Killed call logs a second kill.
        S(0).Killed();
        Assert.Equal(2, Host.LogLines.Count(l => l == "Player 1 killed by nobody"));
    }

    [Fact]
    public void StateEventsAnimateAndPlaySoundsInvulnerabilityFlashesAndFootstepsFollowTheGround()
    {
        Play();
        var animator = P(0).GetComponentInChildren<Animator>();
        var mesh = P(0).GetComponentInChildren<SkinnedMeshRenderer>();
        var own = mesh.materials;
        GameObject[] Sounds() => Host.Objects.Where(o => o.name == "SoundEffect").ToArray();

        // The jump trigger, the Airborne flag and a one-off SoundEffect object playing "Jump" all
        // appear on the press itself; the sound object is gone 2.2 s later.
        Host.Press("keyboard", "space");
        Assert.True(Host.TriggerSet(animator, "Jump"));
        Assert.True(animator.GetBool("Airborne"));
        Assert.Equal("Jump", Sounds().Single().GetComponent<AudioSource>().clip.name);
        Host.Release("keyboard", "space");
        Host.Run(2.2f);
        Assert.Empty(Sounds());

        // During the one-second flashing, materials alternate between null and the player's own;
        // they are the player's own at each sampled time after the first frame.
        S(0).Invulnerable(-1, 1);
        Host.Frame();
        Assert.All(mesh.materials, m => Assert.Null(m));
        Host.Run(0.15f);
        Assert.Equal(own, mesh.materials);
        Host.Run(1.2f);
        Assert.Equal(own, mesh.materials);
        Host.Run(0.15f);
        Assert.Equal(own, mesh.materials);

        var step = P(0).transform.Find("Model").GetComponent<AudioSource>();
        // Each footstep message plays a clip chosen by the physics material of the ground
        // collider.
        Host.Send(animator.gameObject, "PlayerFootstep");
        Assert.Equal("StepGrass", Host.LastOneShot(step).name);
        GameObject.Find("Ground").GetComponent<Collider>().material = Game.Stone;
        Host.Send(animator.gameObject, "PlayerFootstep");
        Assert.Equal("StepStone", Host.LastOneShot(step).name);
    }

    [Fact]
    public void DueRequestsApplyUnlessAHigherOneIsQueuedNeverEndInvulnerabilityAndDieWithAKill()
    {
        var s = Spawned();
        // A second hit 0.1 s into the first does not extend it: the player is Regular 0.32 s after
        // the first hit.
        s.Hitted(1);
        Host.Run(0.1f);
        s.Hitted(1);
        Host.Run(0.22f);
        Assert.Equal(PlayerControlState.Regular, s.controlState);
        Host.Run(0.1f);

        s.Hitted(1);
        Host.Run(0.1f);
        // A stun during a hit takes over: Stunned 0.3 s later, Invulnerable after 2.5 s and
        // Regular 1.6 s after that.
        s.Stunned();
        Host.Run(0.3f);
        Assert.Equal(PlayerControlState.Stunned, s.controlState);
        Host.Run(2.2f);
        Assert.Equal(PlayerControlState.Invulnerable, s.controlState);
        Host.Run(1.6f);
        Assert.Equal(PlayerControlState.Regular, s.controlState);

        s.Invulnerable(-1, 0.5f);
        // A queued Regular request does not cut invulnerability short; the player stays
        // Invulnerable until its 0.5 s span ends.
        s.RequestNewControl(new Request(PlayerControlState.Regular, 1, 0.1f));
        Host.Run(0.2f);
        Assert.Equal(PlayerControlState.Invulnerable, s.controlState);
        Host.Run(0.4f);
        Assert.Equal(PlayerControlState.Regular, s.controlState);

        // A kill replaces a pending hit; a second kill 1.55 s in leaves the player Invulnerable
        // (respawned) 3.2 s later.
        s.Hitted(1);
        s.Killed();
        Host.Run(0.35f);
        Assert.Equal(PlayerControlState.Killed, s.controlState);
        Host.Run(1.2f);
        s.Killed();
        Host.Run(3.2f);
        Assert.Equal(PlayerControlState.Invulnerable, s.controlState);
    }

    [Fact]
    public void StunnedAndInvulnerablePlayersIgnoreHitsStunsAndBurnsButNotKills()
    {
        var s = Spawned();
        int hits = 0, stuns = 0, burns = 0;
        s.PlayerHit += (c, i, v) => hits++;
        s.PlayerStunned += (c, i) => stuns++;
        s.PlayerBurned += (c, i) => burns++;

        // A burn stuns and raises only the burn event; the hit and stun during that stun raise
        // nothing.
        s.Burning(1);
        Assert.Equal(PlayerControlState.Stunned, s.controlState);
        s.Hitted(1);
        s.Stunned(1);
        Assert.Equal((0, 0, 1), (hits, stuns, burns));
        Host.Run(0.35f);
        Assert.Equal(PlayerControlState.Regular, s.controlState);

        // A stun is counted once, and the hit, burn and second stun during it are ignored.
        s.Stunned(1);
        s.Hitted(1);
        s.Burning(1);
        s.Stunned(1);
        Assert.Equal((0, 1, 1), (hits, stuns, burns));
        // A kill still applies while stunned. Invulnerable then ignores hits, stuns and Regular
        // until ReleaseInvulnerable.
        s.Killed(1);
        Assert.Equal(PlayerControlState.Killed, s.controlState);
        s.Invulnerable();
        s.Hitted(1);
        s.Stunned(1);
        s.Regular();
        Assert.Equal(PlayerControlState.Invulnerable, s.controlState);
        Assert.Equal((0, 1, 1), (hits, stuns, burns));
        s.ReleaseInvulnerable();
        Assert.Equal(PlayerControlState.Regular, s.controlState);
    }

    [Fact]
    public void TheLastInstigatorIsCreditedUntilFourSecondsPassWithoutANewOne()
    {
        var s = Spawned();
        // −2 marks an event that has not fired, distinct from −1 for no instigator.
        int stunBy = -2, killBy = -2;
        s.PlayerStunned += (c, i) => stunBy = i;
        s.PlayerKilled += (c, i) => killBy = i;

        // Player index 1 hits at 0 s and 3 s, and the stun at 5 s is credited to 1. The kill at
        // 7.1 s comes 4.1 s after the last hit, so it is credited to −1.
        s.Hitted(1);
        Host.Run(3);
        s.Hitted(1);
        Host.Run(2);
        s.Stunned();
        Assert.Equal(1, stunBy);
        Host.Run(2.1f);
        s.Killed();
        Assert.Equal(-1, killBy);
    }
}
