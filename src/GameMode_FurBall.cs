/*
 * Runs a four-goal ball mode. It keeps one static instance and links each goal object's
 * GoalTrigger to the shared goal sound. It then applies the configured rules, recolors the goals
 * and, after a delay, spawns the ball and a particle effect at the spawn point. Rules run before
 * recoloring because the shared-goal rule replaces the trigger ids that the colors depend on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameMode_FurBall : MonoBehaviour
{
    public GameObject[] goalTriggers = new GameObject[4];

    public GoalTrigger[] gtScript = new GoalTrigger[4];
    public int[] playerId = new int[4];

    public GameObject ballPreFab;
    public GameObject heavyBallPrefab; 
    public ParticleSystem spawnFX;
    public GameObject spawnPos;
    public AudioSource goalSfx;

    public static GameMode_FurBall instance;

    private void Start()
    {
        if(instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }

        // The loop runs over gtScript's length, so goalTriggers needs at least that many entries.
        // playerId records each trigger's id before the rules can change it.
        for (int i = 0; i < gtScript.Length; i++)
        {
            gtScript[i] = goalTriggers[i].GetComponent<GoalTrigger>();
            playerId[i] = gtScript[i].playerId;
            gtScript[i].SetAudioSource(goalSfx);
        }

        CheckGameRules();
        foreach (var gt in gtScript)
        {
            gt.Recolor();
        }

        StartCoroutine(StartSpawnCount());

    }

    private void CheckGameRules()
    {
        if ((ConfigManager.instance == null)) return;
        GameModeConfiguration cm = ConfigManager.instance.gameRules;
        if (cm.rulesForGamemodes.Contains(GameModeConfiguration.AdditionalGameModeSpecificRules.FourBall_HeavyBall))
        {
            ballPreFab= heavyBallPrefab;
        }

        // Setting every trigger id to -1 makes each goal score against id -1 and use the first
        // material slot.
        if (cm.rulesForGamemodes.Contains(GameModeConfiguration.AdditionalGameModeSpecificRules.FourBall_NoIndividualGoals))
        {
            foreach(var gt in gtScript)
            {
                gt.playerId = -1;
            }
        }
    }

    //Copy ball on x seconds
    private IEnumerator StartSpawnCount()
    {
        // WaitForSecondsRealtime counts unscaled time, so the 6.5 s delay holds under any time
        // scale.
        yield return new WaitForSecondsRealtime(6.5f);
        Instantiate(ballPreFab, spawnPos.transform.position, spawnPos.transform.rotation);
        Instantiate(spawnFX, spawnPos.transform.position, spawnPos.transform.rotation);
    }

}
