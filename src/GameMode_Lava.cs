/*
 * Runs a lava floor round. Once the timer reports the game active, the four start platforms are
 * removed and a loop begins. Each pass picks random safe platforms, marks and then flashes the
 * rest, drops them, restores every platform and tightens the settings. Indexes move between
 * availableIndexes and chosenIndexes, so after selection availableIndexes holds exactly the
 * platforms that will drop. When the game ends, the start platforms return and everyone respawns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameMode_Lava : MonoBehaviour
{
    [System.Serializable]
    public class LavaGameModeSettings {
        [Header("Platform Count and Progress")]
        public int safePlatforms = 32;
        public int decreaseByEachLoop = 2;
        public int minimumPlatforms = 8;

        [Header("Platform Timings and Progress")]
        public float warningTime = 5f;
        public float decreaseWarningByEachLoop = 0.12f;
        public float minimumWarning = 1f;
        public float criticalWarning = 2.5f;
        public float lavaDamageTime = 3f;
        public float coolDownTime = 3f;
        public float decreaseCooldownByEachLoop = 0.4f;
        public float minimumCooldown = 0.2f;
    }

    public GameObject[] startPlatforms = new GameObject[4];
    public GameObject[] platforms = new GameObject[81];
    /// <summary>
    /// Each platform index sits in exactly one of these two lists: chosenIndexes holds this pass's
    /// safe platforms and availableIndexes holds the rest.
    /// </summary>
    private List<int> chosenIndexes = new List<int>();
    private List<int> availableIndexes = new List<int>();

    public LavaGameModeSettings settings = new LavaGameModeSettings();

    void Start() {
        // The handler is on a static event, so OnDestroy removes it again.
        GameModeManager.GameEnd += AddStartPlatform;
        StartCoroutine(LavaGameModeLoop());

        for (int i = 0; i < platforms.Length; i++)
        {
            availableIndexes.Add(i);
        }
    }

    void OnDestroy() {
        GameModeManager.GameEnd -= AddStartPlatform;
    }

    IEnumerator LavaGameModeLoop() {
        yield return new WaitUntil(() => Timer.gameActive);
        startPlatforms[0].SetActive(false);
        startPlatforms[1].SetActive(false);
        startPlatforms[2].SetActive(false);
        startPlatforms[3].SetActive(false);

        while(!Timer.triggered && gameObject != null) {
            RandomlySelectActivePlatforms();
            HighlightSafe();
            // The two warning waits split warningTime. With 5 and criticalWarning 2.5, each wait
            // is 2.5 s. At a warningTime of 2, the first clamps to 0 and the second to 2, so the
            // total stays warningTime.
            yield return new WaitForSeconds(Mathf.Clamp(settings.warningTime - settings.criticalWarning, 0, settings.warningTime));
            // Each WaitUntil after a delay holds the cycle while the timer reports the game
            // inactive.
            yield return new WaitUntil(() => Timer.gameActive);
            LastChance();
            yield return new WaitForSeconds(Mathf.Clamp(settings.criticalWarning, 0, settings.warningTime));
            yield return new WaitUntil(() => Timer.gameActive);
            CollapseUnsafe();
            yield return new WaitForSeconds(settings.lavaDamageTime);
            yield return new WaitUntil(() => Timer.gameActive);
            ResetSafe();
            yield return new WaitForSeconds(settings.coolDownTime);
            yield return new WaitUntil(() => Timer.gameActive);
            LoopDifficultyIncrease();
        }
    }

    /// <summary>
    /// With the defaults, safe platforms go 32, 30 and so on, reaching the floor of 8 after twelve
    /// passes. Warning time loses 0.12 s per pass down to 1 s. Cooldown drops from 3 s by 0.4 s per
    /// pass to 0.2 s after seven passes.
    /// </summary>
    void LoopDifficultyIncrease() {
        settings.safePlatforms -= settings.decreaseByEachLoop;
        if(settings.safePlatforms < settings.minimumPlatforms)
        {
            settings.safePlatforms = settings.minimumPlatforms;
        }

        settings.warningTime -= settings.decreaseWarningByEachLoop;
        if(settings.warningTime < settings.minimumWarning)
        {
            settings.warningTime = settings.minimumWarning;
        }

        settings.coolDownTime -= settings.decreaseCooldownByEachLoop;
        if (settings.coolDownTime < settings.minimumCooldown)
        {
            settings.coolDownTime = settings.minimumCooldown;
        }
    }

    public void RandomlySelectActivePlatforms()
    {
        // safePlatforms must be at most availableIndexes.Count, since each pick removes one index
        // and Random.Range's upper bound is exclusive.
        void RandomlySelectAnIndexNotTaken()
        {
            int index = availableIndexes[Random.Range(0, (availableIndexes.Count))];
            chosenIndexes.Add(index);
            availableIndexes.Remove(index);
        }

        chosenIndexes.Clear();
        for (int i = 0; i < settings.safePlatforms; i++)
        {
            RandomlySelectAnIndexNotTaken();
        }
    }

    public void HighlightSafe() {
        // The unchosen platforms, the ones about to drop, turn red.
        for (int i = 0; i < availableIndexes.Count; i++)
        {
            platforms[availableIndexes[i]].GetComponent<Renderer>().material.color = Color.red;
        }
    }

    public void LastChance() {
        for (int i = 0; i < availableIndexes.Count; i++)
        {
            var platform = platforms[availableIndexes[i]];

            StartCoroutine(Flash(platform.GetComponent<Renderer>()));
        }
    }

    IEnumerator Flash(Renderer r) {
        bool dirTowardRed = false;
        float alpha = 0;
        float speed = 7;

        // Alpha ping-pongs between 0 and 1 at 7 per second, about 0.14 s per sweep between red and
        // white. The flash ends when CollapseUnsafe deactivates the platform.
        while(r.gameObject.activeInHierarchy) {
            r.material.color = Color.Lerp(Color.red, Color.white, alpha);
            if(dirTowardRed) {
                alpha -= Time.deltaTime*speed;
            }
            else {
                alpha += Time.deltaTime*speed;
            }

            if(alpha < 0) {
                alpha = 0;
                dirTowardRed = false;
            }
            else if(alpha > 1) {
                alpha = 1;
                dirTowardRed = true;
            }
            yield return null;
        }
    }

    public void CollapseUnsafe()
    {
        for (int i = 0; i < availableIndexes.Count; i++)
        {
            var platform = platforms[availableIndexes[i]];
            platform.GetComponent<Renderer>().material.color = Color.white;
            platform.SetActive(false);
        }
        for (int i = 0; i < chosenIndexes.Count; i++)
        {
            platforms[chosenIndexes[i]].GetComponent<Renderer>().material.color = Color.white;
        }
    }

    public void ResetSafe()
    {
        // Putting the safe indexes back lets the next selection draw from every platform.
        availableIndexes.AddRange(chosenIndexes);
        chosenIndexes.Clear();

        for (int i = 0; i < platforms.Length; i++)
        {
            var platform = platforms[i];
            platform.GetComponent<Renderer>().material.color = Color.white;
            platform.SetActive(true);
        }
    }

    /// <summary>
    /// Runs on GameEnd: it reactivates the start platforms, colors them green, then respawns every
    /// player.
    /// </summary>
    public void AddStartPlatform() {
        for (int i = 0; i < startPlatforms.Length; i++)
        {
            startPlatforms[i].SetActive(true);
            startPlatforms[i].GetComponent<Renderer>().material.color = Color.green;
        }

        PlayerFunction_Respawn.RespawnEveryone();
    }
}
