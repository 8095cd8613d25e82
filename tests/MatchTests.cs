/*
 * Starts a level scene directly with a shortened time limit and follows one whole match. It checks
 * the spawn positions, the second player's control scheme, the countdown, the clock, a score, and
 * the end of the match with the winner's animation, the camera zoom, the end panel and the log
 * line. Parallel test runs are disabled for the assembly, and the tests read static state such as
 * PlayerSpawner.players and Timer.gameActive.
 */
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A level started directly spawns two keyboard players and plays to its end.</summary>
public class MatchTests
{
    [Fact]
    public void LevelStartedDirectlyPlaysToItsEndAndPicksTheWinner()
    {
        Game.Start("JPNGardens");
        // With a 20 s limit the clock reads 00:17 at 5 s, meaning 3 s of play have passed, so play
        // began about 2 s in.
        GameObject.Find("PlayerInputManager").GetComponent<GameModeManager>().config.timeLimitValue = 20;
        Host.Run(1);
        Assert.Equal(new Vector3(-4, 1, -4), PlayerSpawner.players[0].transform.position);
        Assert.Equal(new Vector3(4, 1, -4), PlayerSpawner.players[1].transform.position);
        Assert.Equal("Keyboard&MouseRight", PlayerSpawner.inputReferences[1].currentControlScheme);
        Assert.False(Timer.gameActive);

        Host.Run(4);
        Assert.True(Timer.gameActive);
        Assert.Equal("00:17", GameObject.Find("Clock").GetComponent<TMPro.TextMeshProUGUI>().text);
        // Ten points go to player index 1, which makes the second player the winner.
        GameModeManager.AddScore(1, 10);

        Host.Run(20);
        Assert.False(Timer.gameActive);
        Assert.Equal("00:00", GameObject.Find("Clock").GetComponent<TMPro.TextMeshProUGUI>().text);
        Animator Animator(int i) => PlayerSpawner.players[i].GetComponentInChildren<Animator>();
        Assert.True(Animator(1).GetBool("Win"));
        Assert.False(Animator(0).GetBool("Win"));
        Assert.Same(PlayerSpawner.players[1].transform, MultiplayerCamera.zoomInOn);
        Assert.Equal(1f, GameObject.Find("EndPanel").GetComponent<CanvasGroup>().alpha);
        Assert.Contains(Host.LogLines, l => l == "Player 2 wins: victory");
    }
}
