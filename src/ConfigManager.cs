/*
 * Holds player configurations and game-mode rules across scene loads in one persistent singleton.
 * Menus create a PlayerConfiguration for each joining PlayerInput and set its model, weapon, name
 * and skin by list position. Each ReadyPlayer or RequestRemoval re-runs the readiness check. Once
 * at least one config exists and all are ready, that check instantiates the level transition
 * toward sceneSelected. While the transition runs, unreadying and removal are refused until the
 * LevelChanger reports the scene change. GameModeConfiguration carries the match limits, rule
 * lists and the option strings offered for them.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using System.Collections.Generic;
using System.Linq;
using GalteTra.LSAssets.Scripts.LevelManagement;

public class ConfigManager : MonoBehaviour
{
    public static ConfigManager instance { get; private set; }


    [SerializeField]
    public List<PlayerConfiguration> playerConfigs;

    [SerializeField]
    private int maxPlayers = 4;
    [SerializeField]
    public GameModeConfiguration gameRules;

    public GameObject levelTransition;
    bool transitioning;

    private void Awake()
    {
        // A second copy destroys its whole GameObject and returns before touching the list, so the
        // first instance's configurations survive.
        if (instance != null)
        {
            Debug.Log("SINGLETON - Trying to create another instance of singleton!!!!");
            Destroy(base.gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(instance);
        // Configurations start empty for the surviving instance, and Clear empties them again
        // without recreating the list.
        playerConfigs = new List<PlayerConfiguration>();
    }

    public void SetPlayerModel(int player, PlayerModelChoice modelToChoose)
    {
        // These setters index playerConfigs by list position, not by PlayerIndex, and throw when
        // the position is out of range.
        playerConfigs[player].model = modelToChoose;
    }
    public void SetWeaponModel(int player, PlayerWeaponChoice modelToChoose)
    {
        playerConfigs[player].weapon = modelToChoose;
    }
    public void SetPlayerName(int player, string name)
    {
        playerConfigs[player].playerName = name;
    }
    public void SetPlayerSkin(int player, int skin)
    {
        playerConfigs[player].playerSkin = skin;
    }

    public void ReadyPlayer(int index)
    {
        playerConfigs[index].IsReady = true;
        CheckIfAllPlayersAreReady();
    }

    public void CheckIfAllPlayersAreReady()
    {
        // An empty list never starts a transition, even though All would return true for it.
        if (playerConfigs.Count >= 1 && playerConfigs.All(p => p.IsReady == true))
        {
            GameObject changer = Instantiate(levelTransition);
            transitioning = true;
            // The static transferring flag on NewControlFound is raised together with the local
            // transitioning flag; only the local one is cleared below, when the scene change is
            // reported.
            NewControlFound.transferring = true;
            changer.GetComponent<LevelChanger>().StartTransition(sceneSelected);
            changer.GetComponent<LevelChanger>().TransitionChangedScene += () => transitioning = false;
        }
    }

    public static string sceneSelected = "GameModeSelection";

    public void UnreadyPlayer(int index)
    {
        if (transitioning)
            return;
        playerConfigs[index].IsReady = false;
    }

    public void RequestRemoval(PlayerInput pi)
    {
        if (transitioning)
            return;

        // When no config uses this PlayerInput, Find yields null and nothing is removed. Removing
        // the last unready player can start the transition in the check that follows.
        playerConfigs.Remove(playerConfigs.Find(p => p.Input == pi));
        CheckIfAllPlayersAreReady();
    }
    

    public void Clear()
    {
        playerConfigs.Clear();
    }
}


[System.Serializable]
public class PlayerConfiguration
{
    public PlayerModelChoice model;
    public PlayerWeaponChoice weapon;
    public PlayerInput Input;
    public InputActionAsset asset;
    public string playerControlScheme;
    public ReadOnlyArray<InputDevice> devices;
    public int PlayerIndex;
    
    public int playerSkin;

    public bool IsReady;
    public Material PlayerMaterial;



    public string playerName;

    public PlayerConfiguration(PlayerInput pi)
    {
        // The index is the list size at construction, so a config built before being added gets
        // the next free position; ConfigManager.instance must already exist.
        PlayerIndex = ConfigManager.instance.playerConfigs.Count;
        Input = pi;
        playerName = "Unnamed";
        playerControlScheme = pi.currentControlScheme;
        // For counts up to three, the devices are copied into a fresh array; with four or more,
        // only the first device is kept.
        if (pi.devices.Count == 0)
        {
            devices = new InputDevice[0];
            Debug.Log("Initialized a Control with 0 Devices!");
            return;
        }

        if (pi.devices.Count == 1)
        {
            devices = new InputDevice[] { pi.devices[0] };
            return;
        }
        if (pi.devices.Count == 2)
        {
            devices = new InputDevice[] { pi.devices[0], pi.devices[1] };
            return;
        }
        if (pi.devices.Count == 3)
        {
            devices = new InputDevice[] { pi.devices[0], pi.devices[1], pi.devices[2] };
            return;
        }
        devices = new InputDevice[] { pi.devices[0] };
        return;
    }
    public void Reassign(int id)
    {
        PlayerIndex = id;
    }
}

[System.Serializable]
public class GameModeConfiguration
{
    public enum AdditionalGameModeSpecificRules
    {
        Battle_ScoreHitsAsWell,
        PaintTheTown_StunOnHittingAnotherColor,
        PaintTheTown_NoClear,
        FloorIsLava_Choreographed1,
        FloorIsLava_RandomGrouping,
        FourBall_HeavyBall,
        FourBall_NoIndividualGoals,
        WaterWhirl_BeamDoesNotReset
    }

    public enum AdditionalRules
    {
        NoStunning,
        KillOnStun,
        UseAlternateStageLayout,
        LowGravity,
        FastBoys
    }

    public GameModeManager.GameModeLimit playingLimit;

    public int timeLimit = 120;
    public int scoreLimit = -1;
    public int extra = 10;
















    public List<AdditionalGameModeSpecificRules> rulesForGamemodes = new List<AdditionalGameModeSpecificRules>();
    public List<AdditionalRules> rulesForManager = new List<AdditionalRules>();







    /// <summary>
    /// These option lists hold strings and are filled once by the static constructor before the
    /// type is first used.
    /// </summary>
    public static List<string> selectableTimeLimits, selectableScoreLimits, selectableIntervals;
    static GameModeConfiguration()
    {
        selectableTimeLimits = new List<string>
        {
            "45",
            "60",
            "90",
            "120",
            "150",
            "180",
            "240",
            "300"
        };
        selectableScoreLimits = new List<string>
        {
            "-1",
            "500",
            "2000",
            "5000",
            "10000",
            "20000",
            "40000",
            "75000",
            "100000",
            "250000",
            "1000000"
        };
        selectableIntervals = new List<string>
        {
            "3",
            "5",
            "7",
            "10",
            "15",
            "20",
            "30",
            "40"
        };
    }
}
