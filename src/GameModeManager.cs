/*
 * Runs match scoring and rule checks for four player slots through static score and Health arrays
 * that every caller shares. SetUpGame applies the inspector config and any ConfigManager rules,
 * resets the arrays and subscribes to each player's hit, stun and kill events. Each event goes to
 * EnforceScoreRulings, which adds points from the matching scoring sets and raises ScoreUpdate,
 * and to GameRulingSync, which can respawn everyone a frame later; hits also feed the stun meter.
 * ScoreCheck is subscribed to ScoreUpdate and ends a score-limited game through the timer, and
 * EndGame names the top-scoring existing slots as winners.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameModeManager : MonoBehaviour
{
    public delegate void ScoreEvent();
    public static ScoreEvent ScoreUpdate;
    public static ScoreEvent StunUpdate;
    public static ScoreEvent TimeUpdate;
    public static ScoreEvent GameEnd;
    /// <summary>
    /// EndGame sets this to the last winner, in slot order, that has a spawned player, so in a tie
    /// it holds the highest-indexed winner.
    /// </summary>
    public static Transform gameWinner;

    /// <summary>
    /// ModifyGameBasedOnConfig resets these at every setup; when noStun is set, AddStun returns
    /// before touching any stun meter.
    /// </summary>
    private static bool gameRule_noStun = false;
    private static bool gameRule_stunKills = false;
    private static bool gameRule_lowGravity = false;
    private static bool gameRule_doubleSpeed = false;
    public enum GameModeAction 
    {
        RespawnEveryone
    }
    public enum GameModeLimit{
        Timed,
        ScoreLimited
    }
    [System.Serializable]
    public struct GameModeConfiguration
    {   
        public GameModeScoringSet[] actionsToModifyScoreOn;
        public GameModeRuleSet[] changesToGameRules;
        public PlayerInputReceiver.PlayerAbilityToggles playerConfig;
        public GameModeLimit gameEndingLimit;
        public int scoreLimitValue;
        public float timeLimitValue;
        /// <summary>
        /// With a positive scoreLimitValue, players start at that value and the game ends when a
        /// score falls to zero or below, instead of when it rises to the limit.
        /// </summary>
        public bool useReversedScoreLimit;
        public bool delayAutoRespawn;
    }
    [System.Serializable]
    public struct GameModeScoringSet{
        public PlayerControlState actionToScoreOn;
        public bool multiplyWithGameDifficulty;
        public int scoreToGainByCaller;
        public int scoreToGainByInstigator;
        /// <summary>
        /// On Killed sets, the alt values replace the caller and instigator values when the
        /// Battle_ScoreHitsAsWell rule is absent.
        /// </summary>
        public int altScoreToGainByCaller;
        public int altScoreToGainByInstigator;
        /// <summary>
        /// This is added to every slot except the caller, including the instigator, and only to
        /// living slots when onlyIfAlive is set.
        /// </summary>
        public int grantToEveryOtherPlayer;
        public bool onlyIfAlive;
        public GameModeScoringRequirements requirements;
    }
    [System.Serializable]
    public class GameModeScoringRequirements{
        public bool requiresInstigator;
        public bool requiresNoInstigator;
        public bool requiresCertainMode;
        public GameModeLimit useInModeOnly;
        /// <summary>
        /// The checks run in order: the required mode, then an instigator id from 0 to 3, then, if
        /// no instigator is required, an id of exactly -1. With both instigator flags set the
        /// result is always false, because an in-range id is never -1.
        /// </summary>
        public bool MatchesRules(int idOfCaller, int idOfInstigator, GameModeLimit limit){
            if(requiresCertainMode == true){
                if(useInModeOnly != limit){
                return false;
                }
            }
            if(requiresInstigator && (idOfInstigator < 0 || idOfInstigator >= PLAYERLIMIT )){
                return false;
            }
            if(requiresNoInstigator){
                return (idOfInstigator == -1);
            }
            return true;
        }
    }
    [System.Serializable]
    public struct GameModeRuleSet{
        public PlayerControlState actionToTrigger;
        public GameModeRule[] rules;
    }
    [System.Serializable]
    public class GameModeRule{
        public bool requireAllButOnePlayerAlive;
        public float[] timerReachesThreshold = new float[] {};
        public GameModeAction actionToTake;
        public bool GameRuleHasOccured(){
            // The alive count is four minus the dead slots. With three dead it is 1 and the rule
            // fires; with two dead it is 2 and the rule does not fire. Without this flag the rule
            // always fires.
            if(requireAllButOnePlayerAlive){
                int howManyAlive = PLAYERLIMIT;
                for(int i = 0; i<PLAYERLIMIT; i++){
                    howManyAlive -= StunValues[i].isDead == true ? 1 : 0;
                }
                Debug.Log("Players Remaining: " + (howManyAlive.ToString()));
                if(howManyAlive > 1){
                    return false;
                }
            }
            return true;
        }
    }
    private const int PLAYERLIMIT = 4;
    /// <summary>
    /// Both arrays are indexed by player slot and replaced wholesale in SetUpGame, so anything
    /// still holding an old array no longer sees current values.
    /// </summary>
    public static int[] PlayerScores{get; set;} = new int[PLAYERLIMIT];
    public static Health[] StunValues {get; set;} = new Health[]{new Health(), new Health(), new Health(),new Health()};
    public GameModeConfiguration config;
    public Timer timeComponent;
    bool gameEnded = false;
    bool scoreBreakOnZero = false;
    /// <summary>
    /// Holds the inspector config as first seen, so later setups rebuild the scoring sets and
    /// movement speed from it rather than from values already changed.
    /// </summary>
    GameModeConfiguration? sceneConfig;
    /// <summary>
    /// Config is read first because it resets static rules and gravity and fills the limits used
    /// below. Each setting call subscribes ScoreCheck again.
    /// </summary>
    public void SetUpGame(GameObject[] players, bool unset = false){
        ModifyGameBasedOnConfig();
        gameDifficulty = 1;
        scoreBreakOnZero = false;
        // Passing unset skips every subscription, so a repeated setup can refresh state without
        // adding duplicate handlers.
        if(unset == false){
            ScoreUpdate += ScoreCheck;
        }
        PlayerScores = new int[PLAYERLIMIT];
        StunValues = new Health[]{new Health(), new Health(), new Health(),new Health()};
        for(int i = 0; i<players.Length; i++){
            if(players[i] == null){
                continue;
            }
            PlayerStateHandler psh = players[i].GetComponent<PlayerStateHandler>();
            PlayerInputReceiver pir = players[i].GetComponent<PlayerInputReceiver>();
            // A player missing either component ends setup here, which skips the later players,
            // the timer and the reversed-limit step.
            if(psh == null || pir == null){
                return;
            }
            psh.ManagerSetUp();
            SetNewGameRule(psh, unset);
            SetHealthComponents(psh, i, unset);
            SetPlayerConfiguration(pir, config.playerConfig);

            // For example, a reversed limit of 5 starts each set-up player at 5, while empty slots
            // stay at 0.
            if(config.useReversedScoreLimit && config.scoreLimitValue > 0){
                PlayerScores[i] = config.scoreLimitValue;
            }            
        }
        timeComponent.timeValue = config.timeLimitValue;
        if(config.useReversedScoreLimit && config.scoreLimitValue > 0){
            scoreBreakOnZero = true;
            // Raising the event makes ScoreCheck run at once against the reversed starting scores.
            ScoreUpdate?.Invoke();
        }
        
    }


    void OnDestroy(){
            // The delegate is static, so this removes every subscriber, not only this manager's
            // ScoreCheck.
            ScoreUpdate = null;
    }
    void ModifyGameBasedOnConfig(){
        // Rule flags, gravity, the scoring sets and the speed are reset before applying the config
        // so a previous match's settings do not carry over; the last two come from the config as
        // the first call found it.
        gameRule_doubleSpeed = false; gameRule_lowGravity = false; gameRule_noStun = false; gameRule_stunKills = false;
        Physics.gravity = Vector3.down * 9.81f;
        // The config is captured only on the first call. The clone below copies the struct
        // elements, so zeroing scores later leaves the captured array unchanged.
        sceneConfig ??= config;
        config.actionsToModifyScoreOn = (GameModeScoringSet[])sceneConfig.Value.actionsToModifyScoreOn.Clone();
        config.playerConfig.movementMult = sceneConfig.Value.playerConfig.movementMult;
        // Without a ConfigManager, the limits stay as set in the inspector and no extra rules
        // apply.
        if(ConfigManager.instance == null){
            return;
        }
        // global:: selects the top-level GameModeConfiguration type held by ConfigManager, not the
        // nested struct with the same name.
        global::GameModeConfiguration confg = ConfigManager.instance.gameRules;
        config.gameEndingLimit = confg.playingLimit;
        config.scoreLimitValue = confg.scoreLimit;
        config.timeLimitValue = confg.timeLimit;

        // A duplicated rule just sets the same value again; LowGravity replaces the 9.81 restored
        // above with 3.
        for(int i = 0; i<confg.rulesForManager.Count; i++){
            switch(confg.rulesForManager[i]){
                case global::GameModeConfiguration.AdditionalRules.NoStunning:
                    gameRule_noStun = true;
                break;
                case global::GameModeConfiguration.AdditionalRules.KillOnStun:
                    gameRule_stunKills = true;
                break;
                case global::GameModeConfiguration.AdditionalRules.LowGravity:
                    Physics.gravity = Vector3.down * 3;
                break;
                case global::GameModeConfiguration.AdditionalRules.FastBoys:
                    config.playerConfig.movementMult = 2;
                break;
            }
        }
        //Special cases for gamemode configs
        if(ConfigManager.instance.gameRules.rulesForGamemodes.Contains(global::GameModeConfiguration.AdditionalGameModeSpecificRules.Battle_ScoreHitsAsWell) == false){
            // Without Battle_ScoreHitsAsWell, only Killed sets give caller and instigator points,
            // taken from the alt values. For example, a Hitted set worth 1 to the instigator gives
            // 0, while its grantToEveryOtherPlayer is kept.
            GameModeScoringSet[] scoresForManager = config.actionsToModifyScoreOn;
            for(int i = scoresForManager.Length-1; i>=0; i--){
                if(scoresForManager[i].actionToScoreOn != PlayerControlState.Killed){
                    scoresForManager[i].scoreToGainByCaller = 0;
                    scoresForManager[i].scoreToGainByInstigator = 0;
                }else{
                    scoresForManager[i].scoreToGainByCaller = scoresForManager[i].altScoreToGainByCaller;
                    scoresForManager[i].scoreToGainByInstigator = scoresForManager[i].altScoreToGainByInstigator;
                }
            }
        }

    }
    /// <summary>
    /// Copies the toggles to the receiver and, when it has a move action, passes the movement
    /// multiplier to it.
    /// </summary>
    void SetPlayerConfiguration(PlayerInputReceiver pir, PlayerInputReceiver.PlayerAbilityToggles playerConfig){
        pir.abilities = playerConfig;
        pir.moveAction?.ReceiveInput(playerConfig.movementMult);
    }


    void SetNewGameRule(PlayerStateHandler playerToRule, bool unset = false){
        //Stunning --> Meter --> (StunValues) -(When stun depleted)-> Death
        if(unset == false){
            playerToRule.PlayerKilled += PlayerKill;
        }
        if(unset == false){
            playerToRule.PlayerStunned += PlayerStun;
        }
        if(unset == false){
            playerToRule.PlayerHit += PlayerHit;
        } 
        // This runs even when unset is passed, so state changes are reapplied without adding new
        // handlers.
        playerToRule.MakeStateChanges();
    }

    void SetHealthComponents(PlayerStateHandler player, int index, bool unset = false){
        if(unset == false){
            StunValues[index].parent = gameObject;
        }
        if(unset == false){
            StunValues[index].StunMeterEvent += new Health.StunMeter(UpdateStunValues);
        }
        else{
            // Removing a newly built delegate works because delegates compare equal by target and
            // method.
            StunValues[index].StunMeterEvent -= new Health.StunMeter(UpdateStunValues);
        }
        if(unset == false){
            // Each setup without unset starts a new StunDecay coroutine on this manager for the
            // slot's new Health.
            StartCoroutine(StunValues[index].StunDecay());
        }
    }
    void EnforceScoreRulings(int idOfCaller, int idOfInstigator, PlayerControlState controlledRule){
        if(Timer.gameActive == false){
            return;
        }
        for(int i = 0; i<config.actionsToModifyScoreOn.Length; i++){
            GameModeScoringSet scoreChangeRule = config.actionsToModifyScoreOn[i];
            // For example, 3 points at difficulty 1.5 give CeilToInt(4.5) = 5, and -3 points give
            // CeilToInt(-4.5) = -4.
            float multiplier = scoreChangeRule.multiplyWithGameDifficulty ? gameDifficulty : 1;
            // Every matching set applies, so two sets for the same action add together.
            if(scoreChangeRule.actionToScoreOn == controlledRule && scoreChangeRule.requirements.MatchesRules(idOfCaller, idOfInstigator, config.gameEndingLimit)){
                //Caller
                if((0 <= idOfCaller) && (idOfCaller < PLAYERLIMIT)){
                    PlayerScores[idOfCaller] += Mathf.CeilToInt(scoreChangeRule.scoreToGainByCaller * multiplier);
                }
                //Instigator
                if((0 <= idOfInstigator) && (idOfInstigator < PLAYERLIMIT)){
                PlayerScores[idOfInstigator] += Mathf.CeilToInt(scoreChangeRule.scoreToGainByInstigator * multiplier);
                }
                //General Players    
                for(int j = 0; j<PLAYERLIMIT; j++){
                    // The instigator is not excluded here, so it can gain both its own share and
                    // this one.
                    if(j != idOfCaller){
                        if(StunValues[j].isDead == false || (scoreChangeRule.onlyIfAlive == false)){
                            PlayerScores[j] += Mathf.CeilToInt(scoreChangeRule.grantToEveryOtherPlayer * multiplier);
                        }
                    }
                }
            }
        }
        // This is raised after the rulings whenever the game is active, even when no set matched.
        ScoreUpdate?.Invoke();
    }

    void EnforceGameRulings(int idOfCaller, int idOfInstigator, PlayerControlState state){
        // The ids are not used; only the action state selects the rule sets.
        StartCoroutine(GameRulingSync(state));
    }

    IEnumerator GameRulingSync(PlayerControlState state){
        // Waiting one frame means the checks see state that is set later in the same frame.
        yield return null;
        if(Timer.gameActive == false){
            yield break;
        }
        for(int i = 0; i<config.changesToGameRules.Length; i++){
            GameModeRuleSet scoreChangeRule = config.changesToGameRules[i];
            if(scoreChangeRule.actionToTrigger == state){
                for(int k = 0; k<scoreChangeRule.rules.Length; k++){

                    // Each rule that holds triggers its own action, so several matching rules can
                    // respawn everyone more than once.
                    if(scoreChangeRule.rules[k].GameRuleHasOccured()){
                        GameRuleAction(scoreChangeRule.rules[k].actionToTake);
                    }
                }
            }
        }
        ScoreUpdate?.Invoke();
    }
    void ScoreCheck(){
        for(int i = 0; i<PlayerScores.Length; i++){
            // Only slots marked as existing are checked, and the timer's EndGame can be called
            // once for each slot that meets the limit in this pass.
            if(StunValues[i].exists && CheckGameScoreLimit(i)){
                timeComponent.EndGame();
            }
        }
    }
    bool CheckGameScoreLimit(int id){
        if(gameEnded == true){
            return false;
        }
        if(config.gameEndingLimit != GameModeLimit.ScoreLimited){
            return false;
        }
        // In reversed mode a score of 0 or less ends the game; otherwise a limit of 10 is met at a
        // score of 10.
        if(scoreBreakOnZero){
            if(PlayerScores[id] <= 0){
                return true;
            }
        }else if((PlayerScores[id] >= config.scoreLimitValue)){
            return true;
        }
        return false;
    }
    void PlayerHit(int idOfCaller, int idOfInstigator, float value){
        EnforceScoreRulings(idOfCaller, idOfInstigator, PlayerControlState.Hitted);
        EnforceGameRulings(idOfCaller, idOfInstigator, PlayerControlState.Hitted);        
        // The hit value is floored before it reaches the stun meter, so 2.7 adds 2.
        AddStun(idOfCaller, idOfInstigator, Mathf.FloorToInt(value));
    }
    void PlayerStun(int idOfCaller, int idOfInstigator){
        EnforceScoreRulings(idOfCaller, idOfInstigator, PlayerControlState.Stunned);
        EnforceGameRulings(idOfCaller, idOfInstigator, PlayerControlState.Stunned);         

    }
    void PlayerKill(int idOfCaller, int idOfInstigator){
        EnforceScoreRulings(idOfCaller, idOfInstigator, PlayerControlState.Killed);   
        EnforceGameRulings(idOfCaller, idOfInstigator, PlayerControlState.Killed);        
        
    }

    void UpdateStunValues(){
         StunUpdate?.Invoke();
    }     
    public static float gameDifficulty = 1;

    public static void SetDeathFlag(int idOfCaller, bool state = true){
        // Marking a slot here also makes it count in ScoreCheck and EndGame.
        StunValues[idOfCaller].exists = true;
        StunValues[idOfCaller].isDead = state;
    }

    internal static void GameRuleAction(GameModeAction action){
        switch(action){
            case GameModeAction.RespawnEveryone:
                PlayerFunction_Respawn.RespawnEveryone();
            break;
        }
    }

    public static void AddScore(int idOfPlayer, int scoreChange){
        if(Timer.gameActive == false){
            return;
        }
        // The id is bounded by the stun array length, which is four; ScoreUpdate is still raised
        // for an out-of-range id.
        if((idOfPlayer >= 0) && (idOfPlayer < StunValues.Length)){
            PlayerScores[idOfPlayer] += scoreChange;
        }
        ScoreUpdate?.Invoke();
    }
    public static void AddStun(int idOfPlayer, int idOfInstigator, int stunChange){
        // Unlike the scoring paths, this does not check whether the timer is running.
        if(gameRule_noStun){
            return;
        }
        if((idOfPlayer >= 0) && (idOfPlayer < StunValues.Length)){
            // A true result from the meter stuns the spawned player in that slot and credits the
            // instigator.
            if(StunValues[idOfPlayer].StunMeterValue(stunChange) == true){
                PlayerSpawner.players[idOfPlayer].GetComponent<PlayerStateHandler>().Stunned(idOfInstigator);
            }
        }
    }
    public static void EndGame(){
        GameEnd?.Invoke();
        List<int> winningPlayers = new List<int>();
        // Scores are compared against a start of -1000, so a slot below that cannot win. For
        // scores 3, 5 and 5 in slots 0 to 2, slots 1 and 2 both win.
        int winningScore = -1000;
        for(int i = 0; i<PlayerScores.Length; i++){
            if(StunValues[i].exists == false){
                continue;
            }
            int playerScore = PlayerScores[i];
            if(playerScore == winningScore){
                winningScore = playerScore;
                winningPlayers.Add(i);
            }else if (playerScore > winningScore){
                winningPlayers.Clear();
                winningScore = playerScore;
                winningPlayers.Add(i);
            }
        }
        foreach(int i in winningPlayers)
        {
            // Every tied winner gets CallVictory, and gameWinner ends as the last one.
            if(PlayerSpawner.players[i] != null){
                PlayerSpawner.players[i].GetComponent<PlayerStateHandler>().CallVictory();
                gameWinner = PlayerSpawner.players[i].transform;
            }
        }
    }
}
