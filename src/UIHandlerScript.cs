using GalteTra.LSAssets.Scripts.LevelManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// This class-work is to sync all event-changes and player informations.
/// This class is being subscribed to each Player via the player management.
/// This class is to be seen static as long as GameMasterObject exists.
/// The class is a subscriber and receiver of global events.
/// </summary>
public class UIHandlerScript : MonoBehaviour
{
    public List<GameObject> modules = new List<GameObject>();
    public List<TextMeshProUGUI> scoreCountList = new List<TextMeshProUGUI>();
    public List<GameObject> endModules = new List<GameObject>();
    public List<TextMeshProUGUI> endScore = new List<TextMeshProUGUI>();
    public List<Slider> stunnedSlider = new List<Slider>();
    public List<Image> stunnedImage = new List<Image>();
    public List<TextMeshProUGUI> characterNames = new List<TextMeshProUGUI>();
    public List<Image> characterImage = new List<Image>();
    public TextMeshProUGUI[] playerName;
    public GameObject levelTransition;
    public TextMeshProUGUI informationText;

    public UnityEvent pauseCopier = new UnityEvent();
    public UnityEvent pauseCopierOff = new UnityEvent();
    [SerializeField] private List<ModelImageToPair> modelImages = new List<ModelImageToPair>();

    /// <summary>
    /// One flag per player slot 0 to 3, all starting as connected; an index of 4 or more would
    /// throw.
    /// </summary>
    private bool[] deviceStatus = {true, true, true, true};

    /// <summary>
    /// This class saves a player model and their corresponding images.
    /// </summary>
    [Serializable]
    public class ModelImageToPair
    {
        public PlayerModelChoice modelToPair;
        public Sprite activeImage;
    }

    /// <summary>
    /// Initial setup of UI.
    /// Subscribes to the player pause event.
    /// </summary>
    void Awake()
    {
        // Runs before Start subscribes to ScoreUpdate, so the initial scores appear without
        // waiting for the first event.
        UpdateScores();
        SetUpCharacterImages();
        SetUpCharacterNames();
        HideUnnecessaryPlayers();
        PlayerInputReceiver.PlayerPauses += PlayerWishesPause;
    }

    /// <summary>
    /// This methods deactivates all UI character modules that are not required for the
    /// current match.
    /// </summary>
    void HideUnnecessaryPlayers()
    {
        if (ConfigManager.instance == null)
            return;

        List<PlayerConfiguration> currentPlayers = ConfigManager.instance.playerConfigs;
        // Exactly four slots are assumed here, so modules and endModules need at least four
        // entries.
        for (int i = 0; i < 4; i++)
        {
            // Slots past the configured player count are hidden; with two players, slots 2 and 3
            // are switched off.
            if (i > currentPlayers.Count - 1)
            {
                modules[i].SetActive(false);
                endModules[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// This functions writes all chosen names onto the UI-elements displayed in game and at the end.
    /// </summary>
    void SetUpCharacterNames()
    {
        if (ConfigManager.instance == null)
            return;

        List<PlayerConfiguration> currentPlayers = ConfigManager.instance.playerConfigs;
        // characterNames and endModules must hold at least as many entries as there are configured
        // players.
        for(int i = 0; i < currentPlayers.Count; i++)
        {
            characterNames[i].text = currentPlayers[i].playerName;
            endModules[i].GetComponent<TextMeshProUGUI>().text = currentPlayers[i].playerName;
        }
    }

    /// <summary>
    /// Static setup outside of the Awake method.
    /// Subscribes to the score, stun, player lost and regain control events.
    /// </summary>
    void Start()
    {
        GameModeManager.ScoreUpdate += UpdateScores;
        GameModeManager.StunUpdate += UpdateStunned;
        PlayerInputReceiver.PlayerLostControl += PauseGameDueToLossOfControl;
        PlayerInputReceiver.PlayerRegainedControl += UpdatePause;
    }

    void PauseGameDueToLossOfControl(int player)
    {
        // Negative ids are ignored so that deviceStatus is never indexed below zero.
        if (player < 0) return;

        Debug.Log("LOST DEVICE: " + player.ToString());
        deviceStatus[player] = false;
        // Check if game currently runs.
        if (Timer.gameActive)
        {
            // The pause event fires only while a match runs, but the status text is refreshed
            // either way so a disconnect during an existing pause still shows.
            pauseCopier?.Invoke();
        }

        SetPauseText();
    }

    void UpdatePause(int player)
    {
        if (player < 0) return;

        Debug.Log("REGAINED DEVICE: " + player.ToString());
        deviceStatus[player] = true;
        SetPauseText();
    }

    void SetPauseText()
    {
        // Slots are marked "Not Present" from GameModeManager.StunValues[i].exists, not from
        // deviceStatus, so an unused slot never reads as disconnected.
        informationText.text = "Game was Paused due to a Device Issue.\n" 
            +   "Player 1: " + ( (GameModeManager.StunValues[0].exists) ? (deviceStatus[0] ? "Connected" : "Disconnected!") : "Not Present")        // 1
            + "\nPlayer 2: " + ( (GameModeManager.StunValues[1].exists) ? (deviceStatus[1] ? "Connected" : "Disconnected!") : "Not Present")        // 2
            + "\nPlayer 3: " + ( (GameModeManager.StunValues[2].exists) ? (deviceStatus[2] ? "Connected" : "Disconnected!") : "Not Present")        // 3
            + "\nPlayer 4: " + ( (GameModeManager.StunValues[3].exists) ? (deviceStatus[3] ? "Connected" : "Disconnected!") : "Not Present") + "\n"; // 4
    }

    /// <summary>
    /// Pressing pause toggles it: a running game pauses, a paused game resumes.
    /// </summary>
    public void PlayerWishesPause(int id)
    {
        // Check if game currently runs.
        if (Timer.gameActive)
        {
            pauseCopier?.Invoke();
            return;
        }

        // Game is Paused and gets unpaused by pressibg pause again.
        if (!Timer.gameActive)
        {
            pauseCopierOff?.Invoke();
        }
    }

    /// <summary>
    /// This method is basically reading out all player configurations and then uses the together chosen model
    /// to define which image to take and set.
    /// This method is used when multiple players are enabled and also their order.
    /// </summary>
    public void SetUpCharacterImages()
    {
        if (ConfigManager.instance == null)
            return;

        List<PlayerConfiguration> currentPlayers = ConfigManager.instance.playerConfigs;
        for (int i = 0; i < currentPlayers.Count; i++)
        {
            PlayerModelChoice m = currentPlayers[i].model;
            characterImage[i].sprite = AttachImage(m);
        }
    }

    /// <summary>
    /// This method selects from a list of model-image combos the correct one based on the player model
    /// and then returns this image.
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    private Sprite AttachImage( PlayerModelChoice model )
    {
        // If no pair matches the model, Find returns null and reading activeImage throws, so every
        // selectable model needs an entry.
        ModelImageToPair result = modelImages.Find(p => p.modelToPair == model);
        return result.activeImage;
    }

    /// <summary>
    /// This method updates the list of TMPro element to the current array of scores.
    /// </summary>
    public void UpdateScores()
    {
        // scoreCountList drives the loop, so endScore and GameModeManager.PlayerScores need at
        // least as many entries.
        for(int i = 0; i < scoreCountList.Count; i++)
        {
            scoreCountList[i].text = GameModeManager.PlayerScores[i].ToString();
            endScore[i].text = GameModeManager.PlayerScores[i].ToString();
        }
    }

    /// <summary>
    /// This method subscribes the stun image handling of this script to each given player.
    /// </summary>
    /// <param name="players"></param>
    /// <param name="unset"></param>
    public void SetUp(GameObject[] players, bool unset = false)
    {
        for(int i = 0; i < players.Length; i++)
        {
            // Empty player slots are skipped, but a player without a PlayerStateHandler stops the
            // loop, leaving later players unsubscribed.
            if (players[i] != null)
            {
                PlayerStateHandler pStateHandle = players[i].GetComponent<PlayerStateHandler>();
                if (pStateHandle == null)
                    return;

                pStateHandle.PlayerStunned += StunOn;
                pStateHandle.PlayerRecovers += StunOff;
            }
        }
    }

    /// <summary>
    /// This method where possible indexes is the index of a stunned player can be found is to be subscribed
    /// to players who have a stun state hit.
    /// </summary>
    /// <param name="idCaller"></param>
    private void StunOn(int idCaller, int instigator)
    {
        UpdateStunnedImages(idCaller, true);
    }

    /// <summary>
    /// This method where possible indexes is the index of a recovered stun player can be found is to be subscribed
    /// to players who have recovered their stun state hit, so ending it themselves.
    /// </summary>
    /// <param name="idCaller"></param>
    private void StunOff(int idCaller, int instigator)
    {
        UpdateStunnedImages(idCaller, false);
    }

    /// <summary>
    /// This method collects all stun counter and sets the combined all sliders, so no matter on which slider
    /// the player is, will fill the UI caused by changes in the game mode handler of the stun values.
    /// </summary>
    private void UpdateStunned()
    {
        // Collects all stun values from the game mode manager.
        for( int i = 0; i < stunnedSlider.Count; i++)
        {
            // stunnedSlider[i] is paired with StunValues[i] by index, so the slider order must
            // match the player order.
            stunnedSlider[i].value = GameModeManager.StunValues[i].normalizedStunValue;
        }
    }

    /// <summary>
    /// This method enables or disables the UI-image displaying the stunned state of a player.
    /// So they only appear when a player is stunned.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="enable"></param>
    public void UpdateStunnedImages( int index, bool enable )
    {
        // index is the player id supplied by the stun events, so stunnedImage must follow player
        // order.
        stunnedImage[index].gameObject.SetActive(enable);
    }

    /// <summary>
    /// This method functions as a way to call for a manual pause.
    /// This method clears the information text when all devices are connected and freezes the time.
    /// </summary>
    public void PauseMenuOn()
    {
        // Pauses time.
        if(deviceStatus[0] && deviceStatus[1] && deviceStatus[2] && deviceStatus[3])
        {
            informationText.text = "";
        }
        Timer.triggered = true;
        Timer.gameActive = false;
        // A timeScale of 0 freezes physics and scaled time, which is why the loading routine
        // further on would not advance while paused.
        Time.timeScale = 0f;
    }
    /// <summary>
    /// This method gets called when the player wants to continue the game.
    /// This method marks the game as active and lets the time run again.
    /// </summary>
    public void PauseMenuOff()
    {
        // Continues game.
        Timer.triggered = false;
        Timer.gameActive = true;
        Time.timeScale = 1f;
    }

    // ----------------- UI Button Methods --------------- //

    /// <summary>
    /// This method is to allow the UI-button to load the game mode selection.
    /// </summary>
    public void ToGameModeSelection()
    {
        GameObject go = Instantiate( levelTransition );
        LevelChanger lc = go.GetComponent<LevelChanger>();
        lc.StartTransition("GameModeSelection", 0f);
        // Time is resumed after the transition starts, so the next scene does not load with
        // timeScale still at 0.
        PauseMenuOff();
    }

    /// <summary>
    /// This method is to allow the UI-button to load the character selection screen.
    /// </summary>
    public void ToCharacterSelection()
    {
        GameObject go = Instantiate( levelTransition );
        LevelChanger lc = go.GetComponent<LevelChanger>();
        lc.StartTransition("CharacterSelection", 0f);
        PauseMenuOff();
    }

    /// <summary>
    /// This method is to allow the UI-button to load the main menu.
    /// </summary>
    public void ToMainMenu()
    {
        GameObject go = Instantiate( levelTransition );
        LevelChanger lc = go.GetComponent<LevelChanger>();
        lc.StartTransition("MainMenu", 0f);
        PauseMenuOff();
    }

    // -------------------------------------------------- //


    private void OnDestroy()
    {
        // The static events hold references to this instance, so they must be removed here;
        // GameModeManager's OnDestroy clears ScoreUpdate.
        GameModeManager.StunUpdate -= UpdateStunned;
        PlayerInputReceiver.PlayerLostControl -= PauseGameDueToLossOfControl;
        PlayerInputReceiver.PlayerRegainedControl -= UpdatePause;
        PlayerInputReceiver.PlayerPauses -= PlayerWishesPause;
    }
}
