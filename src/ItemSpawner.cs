/*
 * Runs spawner setups as coroutines that create prefabs at random spawn points, then wait until
 * every spawned object is destroyed. A spawner with a non-negative completionGoalIndex registers a
 * shared completion event in a static dictionary. Spawners whose contributeToCompletionGoal names
 * that index raise its running count when they start and lower it when their objects are gone. The
 * event fires when the count returns to zero. Awake starts setups with a non-negative spawnDelay,
 * and ActivateSpawnerManually starts the others. Spawn points can be switched on and off by code
 * strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ItemSpawner: MonoBehaviour
{
    /// <summary>
    /// EventSet is a struct, so reading it from the dictionary gives a copy, and each change has to
    /// be written back under the same key.
    /// </summary>
    public struct EventSet
    {
        public UnityEvent completion;
        public int runningSpawners;
    }

    /// <summary>
    /// This dictionary is shared by all ItemSpawner instances. Dictionary.Add throws if two
    /// spawners register the same goal index.
    /// </summary>
    public static Dictionary<int, EventSet> completionGoals = new Dictionary<int, EventSet>();
    /// <summary>
    /// -1 means this spawner owns no completion goal, and the same holds for
    /// contributeToCompletionGoal.
    /// </summary>
    public int completionGoalIndex = -1;
    public int contributeToCompletionGoal = -1;
    public UnityEvent onCompletion;
    
    public SpawnerLogic[] spawners;

    private void Awake()
    {
        if(completionGoalIndex >= 0)
            completionGoals.Add(completionGoalIndex, new EventSet(){completion = onCompletion, runningSpawners = 0});
        
        for (int i = 0; i < spawners.Length; i++)
        {
            ActivateSpawner(spawners[i]);
        }
    }

    private void OnDestroy()
    {
        // Removing a key that is not present, such as -1, returns false and changes nothing.
        completionGoals.Remove(completionGoalIndex);
    }

    private void ActivateSpawner(SpawnerLogic spawn, bool activationForce = false)
    {
        // A negative spawnDelay keeps a setup idle unless it is forced through
        // ActivateSpawnerManually.
        if (spawn.spawnDelay < 0f && !activationForce)
            return;

        StartCoroutine(SpawnerRun(spawn));
    }

    private IEnumerator SpawnerRun(SpawnerLogic runner)
    {
        // The running flag is set once per setup, so any later activation of the same setup exits
        // here.
        if (runner.running)
            yield break;
        runner.running = true;

        bool lateEvents = false;
        while (!lateEvents)
        {
            // The goal owner's Awake may run after this one, so the loop polls every 0.1 s until
            // the goal key exists and then counts itself in exactly once.
            if (contributeToCompletionGoal > -1)
            {
                if (!completionGoals.ContainsKey(contributeToCompletionGoal))
                    yield return new WaitForSeconds(0.1f);
                else
                {
                    EventSet new_set = completionGoals[contributeToCompletionGoal];
                    new_set.runningSpawners++;
                    completionGoals[contributeToCompletionGoal] = new_set;
                    lateEvents = true;
                }
                continue;
            }
            lateEvents = true;
        }
        // The two delays add up, so spawnDelay 1 and delayAfterStart 2 give 3 s before the first
        // spawn.
        if (runner.spawnDelay > 0f)
        {
            yield return new WaitForSeconds(runner.spawnDelay);
        }
        if (runner.delayAfterStart > 0f)
            yield return new WaitForSeconds(runner.delayAfterStart);
        
        // A negative amount never reaches 0 as it is decremented, so with a positive interval it
        // spawns forever. With a non-positive interval and a negative amount, the final else
        // branch stops at once.
        while (runner.amountToSpawn != 0 && this.gameObject != null)
        {
            if (runner.spawnInterval <= 0f && runner.amountToSpawn > 0)
            {
                SpawnObject(runner.amountToSpawn, ref runner);
                break;
            }
            else if (runner.spawnInterval > 0f)
            {
                SpawnObject(1, ref runner);
                // When spawnIntervalMax is larger, each wait is a random float between the two
                // values, for example between 1 and 3 s.
                if (runner.spawnIntervalMax > runner.spawnInterval)
                {
                    yield return new WaitForSeconds(UnityEngine.Random.Range(runner.spawnInterval, runner.spawnIntervalMax));
                }
                else
                    yield return new WaitForSeconds(runner.spawnInterval);
            }
            else
                break;
        }
        // The list is polled every 2 s. Destroyed objects compare equal to null in Unity and are
        // removed until none remain.
        while (runner.tracking.Count > 0)
        {
            yield return new WaitForSeconds(2f);
            CheckTrackingList(ref runner);
        }

        if (contributeToCompletionGoal > -1)
        {
            EventSet new_set = completionGoals[contributeToCompletionGoal];
            new_set.runningSpawners--;
            
            // With two contributors the count goes 2, 1, 0, and the completion event fires only on
            // the last one.
            if (new_set.runningSpawners == 0)
                new_set.completion?.Invoke();
            
            completionGoals[contributeToCompletionGoal] = new_set;
        }
    }

    public void ActivateSpawnerManually(int index)
    {
        ActivateSpawner(spawners[index], true);
    }
    
    /// <summary>
    /// Chooses uniformly among points that are enabled and have a transform. If there are none, it
    /// uses the spawner's own position and rotation.
    /// </summary>
    private Vector3 PickPosition(out Quaternion rotation, ref SpawnerLogic runner)
    {
        rotation = transform.rotation;
        List<int> nonDisabledPoints = new List<int>();
        for(int i = 0; i < runner.spawnPoints.Length; i++)
        {
            if (!runner.spawnPoints[i].disabled && runner.spawnPoints[i].spawnHere != null)
            {
                nonDisabledPoints.Add(i);
            }
        }
        if (nonDisabledPoints.Count <= 0)
        {
            return transform.position;
        }
        // The integer overload of Random.Range excludes its maximum, so every valid list slot can
        // be chosen.
        int index = nonDisabledPoints[UnityEngine.Random.Range(0, nonDisabledPoints.Count)];
        rotation = runner.spawnPoints[index].spawnHere.rotation;
        return runner.spawnPoints[index].spawnHere.position;
    }
    
    private void SpawnObject(int amount, ref SpawnerLogic runner)
    {
        // With spawnEach, each pass creates one of every prefab. An amount of 3 with 2 prefabs
        // makes 6 objects, yet amountToSpawn still drops by 3.
        for (int i = 0; i < amount; i++)
        {
            if (!runner.spawnEach)
            {
                GameObject pick = runner.spawnableObjects[UnityEngine.Random.Range(0, runner.spawnableObjects.Length)];
                SpawnObjectFinalize(pick, ref runner);
            }
            else
            {
                for (int c = 0; c < runner.spawnableObjects.Length; c++)
                {
                    GameObject pick = runner.spawnableObjects[c];
                    SpawnObjectFinalize(pick, ref runner);
                }
            }
        }
        runner.amountToSpawn -= amount;
    }

    private void SpawnObjectFinalize(GameObject toSpawn, ref SpawnerLogic runner)
    {
        Vector3 position = transform.position;
        Quaternion rot = transform.rotation;
        if (runner.spawnPoints.Length > 0)
            position = PickPosition(out rot, ref runner);

        // The final position is the point, plus spawnOffset, plus a random offset on each axis
        // within plus or minus spawnRange. A range of (2, 0, 0) moves x anywhere in [-2, 2].
        GameObject newObj = GameObject.Instantiate(toSpawn, position +
                                                            runner.spawnOffset +
                                                            new Vector3(UnityEngine.Random.Range(-runner.spawnRange.x, runner.spawnRange.x),
                                                                UnityEngine.Random.Range(-runner.spawnRange.y, runner.spawnRange.y),
                                                                UnityEngine.Random.Range(-runner.spawnRange.z, runner.spawnRange.z)), rot);
        // Each new object is tracked so the coroutine can wait for its destruction.
        runner.tracking.Add(newObj);
    }

    private void CheckTrackingList(ref SpawnerLogic runner)
    {
        // The loop runs backwards so that RemoveAt does not shift entries that have not been
        // checked yet.
        for (int i = runner.tracking.Count - 1; i >= 0; i--)
        {
            if(runner.tracking[i] == null)
                runner.tracking.RemoveAt(i);
        }
    }
    
    /// <summary>
    /// Array elements are changed in place, so the struct fields update without a copy. The enable
    /// code is checked first, so a point whose two codes are equal ends up enabled.
    /// </summary>
    public void ModifySpawnerSpawnPoints(string spawnPointCode)
    {
        for (int i = 0; i < spawners.Length; i++)
        {
            for (int c = 0; c < spawners[i].spawnPoints.Length; c++)
            {
                if (spawners[i].spawnPoints[c].enableCode == spawnPointCode)
                    spawners[i].spawnPoints[c].disabled = false;
                else if (spawners[i].spawnPoints[c].disableCode == spawnPointCode)
                    spawners[i].spawnPoints[c].disabled = true;
            }
        }
    }

    [Serializable]
    public struct SpawnPoint
    {
        public string optionalName;
        public Transform spawnHere;
        public bool disabled;
        [Header("Invoke \"Modify Spawner Points\" to Enable or Disable")]
        public string enableCode;
        public string disableCode;
    }

    [Serializable]
    public class SpawnerLogic
    {
        [HideInInspector] public bool running;
        public float delayAfterStart = 0f;
        
        [Header("Location Variables:")]
        [Tooltip("If not used, spawns from the spawner object. Points used at random.")]
        public SpawnPoint[] spawnPoints;
        public Vector3 spawnOffset;
        public Vector3 spawnRange;
        
        [Header("Object Variables:")] 
        
        public GameObject[] spawnableObjects;
        [Tooltip("If true, spawns one of each at a time, else spawns one at random.")]
        public bool spawnEach;
        
        [Header("Spawner Variables:")]
        [Tooltip("Stops when runs out, if negative, spawns infinitely.")]
        [Range(-1, 10000)] public int amountToSpawn = 5;
        [Tooltip("Negative to not activate immediately, otherwise delay before spawn starts.")]
        public float spawnDelay = -1f;
        [Tooltip("Negative to spawn at once, otherwise spawns one at a time.")]
        public float spawnInterval = 1f;
        [Tooltip("If higher than regular, will randomly choose a value from between the two.")]
        public float spawnIntervalMax = 0f;
        
        /// <summary>
        /// Filled by SpawnObjectFinalize and emptied by CheckTrackingList as objects are destroyed.
        /// </summary>
        [HideInInspector] public List<GameObject> tracking = new List<GameObject>();
    }
}
