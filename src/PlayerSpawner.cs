/*
 * Spawns the level's players when the scene starts. Start sets the join prefab and spawn
 * transforms, then runs Spawn from ConfigManager's player configurations, or BackUpSpawn with two
 * keyboard players when no ConfigManager exists. Each join is retried one frame at a time. Each
 * joined player then gets its id, input, position, model, weapon, animations, camera target and
 * marker. FinalizeSpawn switches level objects by player count and stage layout, gives the players
 * to the UI and game mode manager, closes joining and raises PlayerSpawnerFinished. The static
 * arrays expose players, inputs and spawn points by player id.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;

public class PlayerSpawner : MonoBehaviour
{
    //for spawning the player at the spawnpoints when the game starts
    public GameObject playerPrefab;
    public GameObject[] spawnPoints = new GameObject[4];
    /// <summary>
    /// Indexed by player id, the same value Spawn writes into PlayerCore.myId.
    /// </summary>
    public static GameObject[] players = new GameObject[4];
    public static PlayerInput[] inputReferences = new PlayerInput[4];
    public static Transform[] playerSpawnLocations = new Transform[4];

    public GameModeManager manager;
    public UIHandlerScript handlerUI;
    public UIAnimationManager animUI;
    public MultiplayerCamera cameraSystem;
    public MarkerPool markers;

    [System.Serializable]
    public class GameObjectSet
    {
        public GameObject[] set;
    }

    /// <summary>
    /// Entry i holds objects that are active only when exactly i + 1 players spawned.
    /// </summary>
    public GameObjectSet[] objectsByPlayerCount = new GameObjectSet[4];
    public GameObject[] objectsOnAlternate = new GameObject[] { };
    public GameObject[] objectsOffAlternate = new GameObject[] { };
    /// <summary>
    /// Number of players fully set up, read by SetUpLevel.
    /// </summary>
    int playernum = 0;

    public delegate void PlayerSpawnerTask();
    /// <summary>
    /// Static event, reset to null in OnDestroy.
    /// </summary>
    public static event PlayerSpawnerTask PlayerSpawnerFinished;

    void Start()
    {
        // Joining stays open through the spawn coroutine and is closed in FinalizeSpawn.
        PlayerInputManager.instance.EnableJoining();
        PlayerInputManager.instance.playerPrefab = playerPrefab;
        cameraSystem.targets.Clear();
        // All four spawnPoints must be assigned, even when fewer players join.
        for (int i = 0; i < 4; i++)
        {
            playerSpawnLocations[i] = spawnPoints[i].transform;
        }
        if (ConfigManager.instance == null)
        {
            StartCoroutine(BackUpSpawn());
            return;
        }
        StartCoroutine(Spawn());
        
    }
    IEnumerator Spawn()
    {
        List<PlayerConfiguration> playerSettings = ConfigManager.instance.playerConfigs;
        int retries = 0;
        // Config order becomes player id: config i joins as player index i and spawns at
        // spawnPoints[i].
        for (int i = 0; i < playerSettings.Count; i++)
        {
            PlayerConfiguration conf = playerSettings[i];
            InputDevice[] Devices = new InputDevice[conf.devices.Count];
            for (int j = 0; j < conf.devices.Count; j++)
            {
                Devices[j] = conf.devices[j];
            }

            PlayerInput inputInstance = PlayerInputManager.instance.JoinPlayer(i, controlScheme: conf.playerControlScheme, pairWithDevices: Devices);
            UnityEngine.Debug.Log("Checking for valid joining: " + (inputInstance != null ? "Player Joined Successfully" : "Player did not Spawn, Retrying."));
            // Each join attempt waits a frame. A failed join retries the same index by
            // decrementing i. Because retries is shared across all players, 200 failures in total
            // end the spawn with an exception.
            yield return (null);
            if (inputInstance == null && retries < 200)
            {
                i--;
                retries++;
                continue;
            }
            else if(inputInstance == null)
            {
                throw new Exception(string.Format("FATAL!, Could not join player {0}, the object never loaded.", (i+1)));
            }
            // The config's stored action asset replaces the prefab's and is limited to the
            // config's devices.
            inputInstance.actions = conf.asset;
            inputInstance.actions.devices = conf.devices;
            GameObject pInstance = inputInstance.gameObject;
            players[i] = pInstance;
            inputReferences[i] = inputInstance;
            PlayerCore coreRef = pInstance.GetComponent<PlayerCore>();
            coreRef.myId = i;

            pInstance.GetComponent<PlayerStateHandler>().SetUp();
            pInstance.GetComponent<PlayerInputReceiver>().InitializePlayer(conf);
            pInstance.transform.position = spawnPoints[i].transform.position;
            PlayerModeler playerModeler = pInstance.GetComponentInChildren<PlayerModeler>();
            GameObject weapon = playerModeler.SetUpPlayerModel(conf.model, conf.weapon);
            GameObject fx = playerModeler.EffectGet(conf.weapon);
            // PlayerAnimations is looked up, and the model retextured, only after a further frame
            // following SetUpPlayerModel.
            yield return (null);
            PlayerAnimations anim = pInstance.GetComponentInChildren<PlayerAnimations>();
            playerModeler.ReTextureModel(conf);
            anim.AttachAnimations();
            anim.TravelToArm(weapon, fx);
            anim.SupplyHitSet(conf.weapon);
            cameraSystem.targets.Add(pInstance.transform);
            markers.GetPooledObjectComponent(pInstance.transform, i);
            playernum++;
        }
        FinalizeSpawn();
    }

    IEnumerator BackUpSpawn()
    {
        int retries = 0;
        // Two players share the current keyboard, split between the Keyboard&Mouse and
        // Keyboard&MouseRight schemes.
        for (int i = 0; i < 2; i++)
        {
            
            InputDevice[] Devices = new InputDevice[1];
            for (int j = 0; j < 1; j++)
            {
                Devices[j] = Keyboard.current;
            }

            PlayerInput inputInstance = PlayerInputManager.instance.JoinPlayer(i, controlScheme: i == 0 ? "Keyboard&Mouse" : "Keyboard&MouseRight", pairWithDevices: Devices);
            Debug.Log("Checking for valid joining: " + (inputInstance != null ? "Player Joined Successfully" : "Player did not Spawn, Retrying."));
            yield return (null);
            if (inputInstance == null && retries < 200)
            {
                i--;
                retries++;
                continue;
            }
            else if (inputInstance == null)
            {
                throw new Exception(string.Format("FATAL!, Could not join player {0}, the object never loaded.", (i + 1)));
            }
            GameObject pInstance = inputInstance.gameObject;
            players[i] = pInstance;
            inputReferences[i] = inputInstance;
            PlayerCore coreRef = pInstance.GetComponent<PlayerCore>();
            coreRef.myId = i;
            pInstance.GetComponent<PlayerStateHandler>().SetUp();
            pInstance.GetComponent<PlayerInputReceiver>().InitializePlayer();
            pInstance.transform.position = spawnPoints[i].transform.position;
            PlayerModeler playerModeler = pInstance.GetComponentInChildren<PlayerModeler>();
            // Fixed choices: player 0 is a Panda and player 1 a Human, both with a Baguette. No
            // retexture or config is applied.
            GameObject weapon = playerModeler.SetUpPlayerModel(i == 0 ? PlayerModelChoice.Panda : PlayerModelChoice.Human, PlayerWeaponChoice.Baguette);
            GameObject fx = playerModeler.EffectGet(PlayerWeaponChoice.Baguette);
            yield return (null);
            PlayerAnimations anim = pInstance.GetComponentInChildren<PlayerAnimations>();
            anim.AttachAnimations();
            anim.TravelToArm(weapon, fx);
            anim.SupplyHitSet(PlayerWeaponChoice.Baguette);
            cameraSystem.targets.Add(pInstance.transform);
            markers.GetPooledObjectComponent(pInstance.transform, i);
            playernum++;
        }
        FinalizeSpawn();
    }

    void FinalizeSpawn()
    {
        // Level objects are set before the UI and game mode receive the players, and the event is
        // raised last.
        SetUpLevel();
        handlerUI?.SetUp(players);
        PlayerInputManager.instance.DisableJoining();
        manager?.SetUpGame(players);
        PlayerSpawnerFinished?.Invoke();
    }

    void Capture()
    {
        ScreenCapture.CaptureScreenshot("ScreenShots/" + SceneManager.GetActiveScene().name + DateTime.Now.TimeOfDay.ToString().Replace(":", "_").Replace(".", "-") +".png");
        Invoke("Capture", 10.0f);
    }

    void SetUpLevel()
    {
        // With 3 players, only the objects in objectsByPlayerCount[2] stay active. Every entry
        // needs a non-null set.
        for (int i = 0; i < objectsByPlayerCount.Length; i++)
        {
            for (int j = 0; j < objectsByPlayerCount[i].set.Length; j++)
            {
                objectsByPlayerCount[i].set[j].SetActive(i == playernum - 1);
            }
        }

        // Defaults to the normal layout when no ConfigManager exists.
        bool altLevel = false;
        if (ConfigManager.instance != null)
        {
            altLevel = ConfigManager.instance.gameRules.rulesForManager.Contains(GameModeConfiguration.AdditionalRules.UseAlternateStageLayout);
        }

        for (int i = 0; i < objectsOnAlternate.Length; i++)
        {
            objectsOnAlternate[i].SetActive(altLevel);
        }
        for (int i = 0; i < objectsOffAlternate.Length; i++)
        {
            objectsOffAlternate[i].SetActive(!altLevel);
        }
    }
    private void OnDestroy()
    {
        // Calls SetUp and SetUpGame again with true as the extra argument, and clears the static
        // event's subscribers.
        handlerUI?.SetUp(players, true);
        PlayerSpawnerFinished = null;
        manager?.SetUpGame(players, true);
    }
    /// <summary>
    /// Returns -1 for an object without PlayerCore. Otherwise it returns the id set at spawn, which
    /// also indexes players and inputReferences.
    /// </summary>
    public static int FindMyPlayersId(GameObject player)
    {
        PlayerCore core = player.GetComponent<PlayerCore>();
        if(core == null)
        {
            return -1;
        }
        return core.myId;
    }
}
