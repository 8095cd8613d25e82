/*
 * Runs a match clock. After players spawn, it plays a countdown animation and then opens play
 * through the static gameActive flag. It counts timeValue down each frame and, at zero, ends the
 * game once and plays the end celebration. The static triggered and gameActive flags can be read
 * by other scripts and are reset in Awake.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Timer : MonoBehaviour
{
    public static bool triggered = false;
    public static bool gameActive = true;

    public float timeValue = 10f;
    public TextMeshProUGUI timerCountdown;
    public Animator startAnimations;
    public string triggerStart = "Countdown";
    public string triggerFight = "Rumble";
    public UIAnimationManager animUi;

    public UIHandlerScript ui;
    public Button pauseButton;
    public Button focusEndButton;

    private void Awake()
    {
        // Statics outlive the previous scene, so they are reset here; gameActive stays false until
        // the countdown coroutine sets it.
        triggered = false;
        gameActive = false;

        PlayerSpawner.PlayerSpawnerFinished += BeginCountDown;
    }

    private void BeginCountDown()
    {
        StartCoroutine(CountDown());
    }

    private IEnumerator CountDown()
    {
        DisplayTime(timeValue);
        startAnimations.SetTrigger(triggerStart);
        yield return new WaitForSeconds(1.5f);
        // A normalizedTime above 0.99 means the current state on layer 0 has nearly finished one
        // full play-through.
        yield return new WaitUntil(() => startAnimations.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.99f);
        yield return new WaitForSeconds(0.1f);
        startAnimations.SetTrigger(triggerFight);
        yield return new WaitForSeconds(0.5f);
        gameActive = true;
        yield return new WaitUntil(() => startAnimations.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.99f);
    }

    void Update()
    {
        // triggered keeps EndGame from running again: once it is set, Update stops counting and
        // redrawing.
        if (triggered || (!gameActive))
        {
            return;
        }

        if (timeValue > 0)
        {
            timeValue -= Time.deltaTime;
        }
        else
        {
            timeValue = 0;
        }

        if (timeValue <= 0)
        {
            EndGame();
        }

        DisplayTime(timeValue);
    }

    void DisplayTime(float timeToDisplay)
    {
        if (timeToDisplay < 0)
        {
            timeToDisplay = 0;
        }

        // For 125.7 seconds, minutes is floor(2.095) = 2 and seconds is floor(5.7) = 5, shown as
        // 02:05.
        float minutes = Mathf.FloorToInt(timeToDisplay / 60);
        float seconds = Mathf.FloorToInt(timeToDisplay % 60);

        timerCountdown.text = string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    public void EndGame()
    {
        gameActive = false;
        triggered = true;
        ui.UpdateScores();
        GameModeManager.EndGame();
        StartCoroutine(EndGameCeleb());
    }

    private IEnumerator EndGameCeleb()
    {
        pauseButton.interactable = false;

        // Waits for GameModeManager to report a winner, then points the camera's zoom at it.
        yield return new WaitUntil(() => GameModeManager.gameWinner != null);
        MultiplayerCamera.zoomInOn = GameModeManager.gameWinner;

        /*Timer final UI*/
        yield return new WaitForSeconds(2.25f);
        animUi.PanelFadeIn();
        yield return new WaitForSeconds(0.5f);
        animUi.gameObject.GetComponent<Animator>().SetTrigger("Start");
        focusEndButton.Select();
    }
}
