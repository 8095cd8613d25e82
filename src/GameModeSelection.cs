/*
 * Drives a game-mode menu: it cycles through the configured choices, shows each one's name, map,
 * preview and tutorial, swaps a rules panel in and out, and starts a scene change through an
 * instantiated LevelChanger. SetOptionsBasedOnConfig fills the rule dropdowns and toggles from
 * ConfigManager's stored rules and then from the mode's defaults, and ReadGameRules writes the UI
 * back as a new config. Dropdown indices map to the shared string lists in GameModeConfiguration,
 * so those lists and the parsed values must stay aligned. Once a transition starts, cycling and
 * choosing are blocked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using GalteTra.LSAssets.Scripts.LevelManagement;

public class GameModeSelection : MonoBehaviour
{
    [System.Serializable]
    public class GameModeChoice
    {
        public Sprite icon;
        public bool hasAlternateLayout = false;
        public string GameModeName = "Battle";
        public string LevelName = "Gardens";
        public string SceneName = "JPNGardens";
        public string Tutorial = "";
        public Sprite GameModePreview;
        /// <summary>
        /// When set, OverrideOptionsBasedOnGameMode puts these values into the dropdowns after the
        /// stored config has been shown.
        /// </summary>
        public bool useDefaults;
        public DefaultValues defaults;
        [System.Serializable]
        public struct DefaultValues{
            public GameModeManager.GameModeLimit limit;            
            public int scoreLimit;
            public int timeLimit;
        }
    }
    [System.Serializable]
    public class GameRuleToggle{
        /// <summary>
        /// Selects which enum the toggle writes: ruleSpecific goes into rulesForGamemodes,
        /// otherwise ruleToUse goes into rulesForManager. A specific rule's toggle is shown only
        /// for the mode named in specificRuleRestrictedToMode.
        /// </summary>
        public bool useSpecificRulingInstead;
        public GameModeConfiguration.AdditionalRules ruleToUse;
        public GameModeConfiguration.AdditionalGameModeSpecificRules ruleSpecific;
        public string specificRuleRestrictedToMode = "";
        public Toggle currentState;
    }
    [System.Serializable]
    public class GameRuleDropDown{
        /// <summary>
        /// This is matched against the chosen mode's GameModeName to decide which per-mode dropdown
        /// is shown and read.
        /// </summary>
        public string modeToUse;
        public GameObject module;
        public TMP_Dropdown dropdown;
    }

    public GameModeChoice[] choices;
    public int chosenMode = 0;
    [SerializeField]
    TextMeshProUGUI modeNameDisplay;
    [SerializeField]
    TextMeshProUGUI mapNameDisplay;
    [SerializeField]
    TextMeshProUGUI tutorialDisplay;
    [SerializeField]
    Image mapPreview;
    [SerializeField]
    Image mapModeIcon;
    [SerializeField]
    Animator mapModeAnim;
    public GameRuleToggle[] toggles;
    public GameRuleDropDown[] selectionsPerMode;
    public GameRuleDropDown typeDropdown;
    public GameRuleDropDown timeDropdown;
    public GameRuleDropDown scoreDropdown;
    public GameObject spacerReplacedByExtraRule;
    public GameObject levelChanger;
    /// <summary>
    /// This is set when a transition starts and is not cleared in this class, so cycling and
    /// choosing stay blocked afterward.
    /// </summary>
    bool transitioning = false;
    private bool changingGameRules = false;
    public GameObject[] onWhenGameRuleSwapping;
    public GameObject[] offWhenGameRuleSwapping;
    public TextMeshProUGUI selection;

    private void Start() {
        if(ConfigManager.instance != null){
            // The menu takes its input setup from the first player's configuration.
            SetPlayerInput(ConfigManager.instance.playerConfigs[0]);
        }

        // Adding 0 just shows the current mode.
        CycleGameMode(0);
        changingGameRules = false;
    }
    private void SetPlayerInput(PlayerConfiguration conf){
        PlayerInput input = gameObject.GetComponent<PlayerInput>();
        input.actions = conf.asset;
        input.defaultControlScheme = conf.playerControlScheme;
        // This expects a PlayerInput on this object with a UI input module attached.
        input.uiInputModule.actionsAsset = conf.asset;
    }

    public void CycleGameMode(int amount){
        if(transitioning){
            return;
        }
        
        chosenMode += amount;
        // The index wraps once rather than by modulo. With 3 choices, 2 + 1 gives 0 and 0 - 1
        // gives 2, but 0 + 5 also gives 0.
        if(chosenMode>=choices.Length){
            chosenMode = 0;
        }else if(chosenMode< 0){
            chosenMode = choices.Length-1;
        }
        DisplayGameMode();
    }
    public void DisplayGameMode(){
        modeNameDisplay.text = choices[chosenMode].GameModeName;
        mapNameDisplay.text = choices[chosenMode].LevelName;
        mapPreview.sprite = choices[chosenMode].GameModePreview;
        tutorialDisplay.text = choices[chosenMode].Tutorial;
        // Without an icon, the previous icon stays and no flash plays.
        if(choices[chosenMode].icon != null){
            mapModeIcon.sprite = choices[chosenMode].icon;
            mapModeAnim.SetTrigger("FLASH");
        }
    }

    public void SwapRuleChangeMode(){

        // Each call flips between the rules panel and the normal view.
        changingGameRules = !changingGameRules;
        for(int i = 0; i<offWhenGameRuleSwapping.Length; i++){
            offWhenGameRuleSwapping[i].SetActive(!changingGameRules);
        }
        for(int i = 0; i<onWhenGameRuleSwapping.Length; i++){
            onWhenGameRuleSwapping[i].SetActive(changingGameRules);
        }
    }
    public void ChooseGameMode(string optionalForcedScene = ""){
        if(transitioning){
            return;
        }
        string useChosenScene = choices[chosenMode].SceneName;
        // An empty argument means the chosen mode's scene is loaded.
        if(optionalForcedScene != ""){
            useChosenScene = optionalForcedScene;
        }
        GameObject changer = Instantiate(levelChanger);
        transitioning = true;
        changer.GetComponent<LevelChanger>().StartTransition(useChosenScene);
    }
    public void ReadGameRules(){
        if(ConfigManager.instance == null){
            return;
        }
        // A new config is built, so only rules whose toggles are on end up in it.
        GameModeConfiguration config = new GameModeConfiguration();
        for(int i = 0; i<toggles.Length; i++){
            // isOn is read whether or not the toggle is currently shown.
            if(toggles[i].currentState.isOn){
                if(toggles[i].useSpecificRulingInstead){
                    config.rulesForGamemodes.Add(toggles[i].ruleSpecific);
                }else{
                    config.rulesForManager.Add(toggles[i].ruleToUse);
                }
            }
        }
        // The cast depends on the dropdown order matching the enum: index 0 is Timed and index 1
        // is ScoreLimited, as filled in SetOptionsBasedOnConfig.
        config.playingLimit = (GameModeManager.GameModeLimit)typeDropdown.dropdown.value;
            // The dropdown options are the same string lists, so the selected index maps back to
            // the string that is parsed.
            config.scoreLimit = int.Parse(GameModeConfiguration.selectableScoreLimits[scoreDropdown.dropdown.value]);
            config.timeLimit = int.Parse(GameModeConfiguration.selectableTimeLimits[timeDropdown.dropdown.value]);
        // The interval defaults to 10 unless the chosen mode has its own dropdown.
        config.extra = 10; 
        for(int i = 0; i<selectionsPerMode.Length; i++){
            if(selectionsPerMode[i].modeToUse == choices[chosenMode].GameModeName){
                config.extra = int.Parse(GameModeConfiguration.selectableIntervals[selectionsPerMode[i].dropdown.value]);
            }
        }
        
        ConfigManager.instance.gameRules = config;

    }
    public void SetOptionsBasedOnConfig(){
        //Clear Game Rule Selection Dropdowns 
        typeDropdown.dropdown.ClearOptions();
        typeDropdown.dropdown.AddOptions( new List<string>{"Time Limited", "Score Limited"});
        scoreDropdown.dropdown.ClearOptions();
        scoreDropdown.dropdown.AddOptions( GameModeConfiguration.selectableScoreLimits );
        timeDropdown.dropdown.ClearOptions();
        timeDropdown.dropdown.AddOptions(GameModeConfiguration.selectableTimeLimits);
        //Allow Gamemode-specific options
        spacerReplacedByExtraRule.SetActive(true);
        // The spacer shown just above stays visible only if no per-mode module matches the chosen
        // mode.
        for(int i = 0; i<selectionsPerMode.Length; i++){
            selectionsPerMode[i].dropdown.ClearOptions();
            if(selectionsPerMode[i].modeToUse == choices[chosenMode].GameModeName){
                selectionsPerMode[i].module.SetActive(true);
                spacerReplacedByExtraRule.SetActive(false);
                selectionsPerMode[i].dropdown.AddOptions(GameModeConfiguration.selectableIntervals);
                if(ConfigManager.instance != null){
                    // Selects the option whose text equals the stored extra value.
                    selectionsPerMode[i].dropdown.value = GameModeConfiguration.selectableIntervals.IndexOf(ConfigManager.instance.gameRules.extra.ToString());
                }
            }else{
                selectionsPerMode[i].module.SetActive(false);
            }
        }
        selection.text = $"> {choices[chosenMode].GameModeName} > Map: {choices[chosenMode].LevelName}";
        //Restrictions on gamerule availibility based on chosen mode
        for(int i = 0; i<toggles.Length; i++){
            if((toggles[i].useSpecificRulingInstead) && ( toggles[i].specificRuleRestrictedToMode != choices[chosenMode].GameModeName)){
                toggles[i].currentState.gameObject.SetActive(false);
            }else{
                toggles[i].currentState.gameObject.SetActive(true);
            }           
        }
        //Set the intial game rules based on the default settings defined
        if(ConfigManager.instance == null){
            // Without a ConfigManager, the toggles and dropdowns keep whatever values they already
            // had.
            return;
        }
        for(int i = 0; i<toggles.Length; i++){
            if(toggles[i].useSpecificRulingInstead == false){
                toggles[i].currentState.isOn = ConfigManager.instance.gameRules.rulesForManager.Contains(toggles[i].ruleToUse);
            }else{
                toggles[i].currentState.isOn = ConfigManager.instance.gameRules.rulesForGamemodes.Contains(toggles[i].ruleSpecific);
            }
        }
        typeDropdown.dropdown.value = (int)ConfigManager.instance.gameRules.playingLimit;
        scoreDropdown.dropdown.value = GameModeConfiguration.selectableScoreLimits.IndexOf(ConfigManager.instance.gameRules.scoreLimit.ToString());
        timeDropdown.dropdown.value = GameModeConfiguration.selectableTimeLimits.IndexOf(ConfigManager.instance.gameRules.timeLimit.ToString());
        // When a mode enables defaults, they are applied last and override the stored limits.
        OverrideOptionsBasedOnGameMode();
    }
    public void OverrideOptionsBasedOnGameMode(){
        if(choices[chosenMode].useDefaults == false){
            return;
        }
        GameModeChoice.DefaultValues modeDefs = choices[chosenMode].defaults;
        typeDropdown.dropdown.value = (int)modeDefs.limit;
        scoreDropdown.dropdown.value =  GameModeConfiguration.selectableScoreLimits.IndexOf(modeDefs.scoreLimit.ToString());
        timeDropdown.dropdown.value = GameModeConfiguration.selectableTimeLimits.IndexOf(modeDefs.timeLimit.ToString());

    }
}
