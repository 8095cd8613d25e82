/*
 * Builds a match scene. BuildMatch makes the arena, the camera with its markers, and the HUD,
 * pause and end panels. It then hands them to UIHandlerScript, Timer, GameModeManager and
 * PlayerSpawner, with the last two on one root object. The parts come back in a Match, so mode
 * levels can add their own objects. The one-argument overload supplies Battle scoring, while mode
 * levels pass their own configuration. MatchLog waits for PlayerSpawner.PlayerSpawnerFinished and
 * then logs each spawned player's state events.
 */
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The match scenes: an arena with spawn points, the game manager and spawner, the camera and
/// markers, the in-match UI with its pause and end panels. Each mode's level adds its own parts.
/// </summary>
public static partial class Game
{
    /// <summary>The parts of a match scene that mode levels and tests reach for.</summary>
    public class Match
    {
        /// <summary>
        /// The PlayerInputManager object, which also holds the manager, the spawner and MatchLog.
        /// </summary>
        public GameObject root;
        public GameModeManager manager;
        public PlayerSpawner spawner;
        public Timer timer;
        public UIHandlerScript ui;
        /// <summary>
        /// Mode levels look up children such as "Ground" and "SpawnPoint1" under this transform.
        /// </summary>
        public Transform arena;
    }

    /// <summary>
    /// Every match ends on time: the limit is Timed at timeLimit seconds, and jump, attack, move
    /// and look start enabled at movement multiplier 1. Callers may edit the result, as the whirl
    /// level does with delayAutoRespawn and its rule changes.
    /// </summary>
    public static GameModeManager.GameModeConfiguration MatchConfig(float timeLimit, params GameModeManager.GameModeScoringSet[] scoring) =>
        new GameModeManager.GameModeConfiguration
        {
            actionsToModifyScoreOn = scoring,
            changesToGameRules = new GameModeManager.GameModeRuleSet[0],
            playerConfig = new PlayerInputReceiver.PlayerAbilityToggles { canJump = true, canAttack = true, canMove = true, canLook = true, movementMult = 1 },
            gameEndingLimit = GameModeManager.GameModeLimit.Timed,
            scoreLimitValue = 1000,
            timeLimitValue = timeLimit
        };

    /// <summary>
    /// The alt amounts copy the main ones. For example, Scoring(Killed, -50, 100) gives the caller
    /// -50 and the instigator 100.
    /// </summary>
    public static GameModeManager.GameModeScoringSet Scoring(PlayerControlState on, int caller, int instigator, bool needsInstigator = false, int everyoneElse = 0) =>
        new GameModeManager.GameModeScoringSet
        {
            actionToScoreOn = on,
            scoreToGainByCaller = caller,
            scoreToGainByInstigator = instigator,
            altScoreToGainByCaller = caller,
            altScoreToGainByInstigator = instigator,
            grantToEveryOtherPlayer = everyoneElse,
            requirements = new GameModeManager.GameModeScoringRequirements { requiresInstigator = needsInstigator }
        };

    /// <summary>Battle: hits, stuns and kills score for whoever caused them.</summary>
    static Match BuildMatch(string mode)
    {
        // Battle runs 120 s. A hit gives 10 and a stun gives 50, both only with an instigator; a
        // kill costs the caller 50 and gives 100.
        var config = MatchConfig(120,
            Scoring(PlayerControlState.Hitted, 0, 10, true),
            Scoring(PlayerControlState.Stunned, 0, 50, true),
            Scoring(PlayerControlState.Killed, -50, 100));
        return BuildMatch(mode, config);
    }

    static Match BuildMatch(string mode, GameModeManager.GameModeConfiguration config)
    {
        var match = new Match();
        var arena = Obj("Arena").transform;
        match.arena = arena;
        // The ground is 30 x 30 x 1, centred at y -0.5, so its top is at y 0.
        var ground = Solid("Ground", arena, 0, -0.5f, 0, 30, 1, 30, GroundLayer, Mat("Grass", Color.green));
        ground.GetComponent<Collider>().material = Grass;
        // Walls 4 high, centred at y 1.5 and ±15, span y -0.5 to 3.5 along the ground's edges.
        Solid("WallNorth", arena, 0, 1.5f, 15, 30, 4, 1, BlockingLayer);
        Solid("WallSouth", arena, 0, 1.5f, -15, 30, 4, 1, BlockingLayer);
        Solid("WallEast", arena, 15, 1.5f, 0, 1, 4, 30, BlockingLayer);
        Solid("WallWest", arena, -15, 1.5f, 0, 1, 4, 30, BlockingLayer);
        var spawnPoints = new GameObject[4];
        // i = 0..3 gives (-4, 1, -4), (4, 1, -4), (-4, 1, 4) and (4, 1, 4).
        for (int i = 0; i < 4; i++) spawnPoints[i] = Obj("SpawnPoint" + (i + 1), arena, i % 2 == 0 ? -4 : 4, 1, i < 2 ? -4 : 4);
        var layoutSets = new PlayerSpawner.GameObjectSet[4];
        // Slot i holds the props group for i + 1 players.
        for (int i = 0; i < 4; i++) layoutSets[i] = new PlayerSpawner.GameObjectSet { set = new[] { Obj("PropsFor" + (i + 1) + "Players", arena) } };
        var mainLayout = Obj("MainLayout", arena);
        // AltLayout starts inactive and MainLayout active; the spawner gets them as
        // objectsOnAlternate and objectsOffAlternate.
        var altLayout = Obj("AltLayout", arena, active: false);

        var camera = Obj("Main Camera", null, 0, 12, -10);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // The offset equals the camera's starting position, (0, 12, -10).
        var cameraSystem = Add<MultiplayerCamera>(camera, "offset", new Vector3(0, 12, -10), "targets", new List<Transform>());
        // Four markers, one for each possible player.
        var markers = Add<MarkerPool>(Obj("Markers"), "prefab", Marker(), "amount", 4, "player", camera.transform);

        var canvas = Obj("Canvas").transform;
        Obj("EventSystem").AddComponent<EventSystem>();
        var hud = Obj("HUD", canvas).transform;
        var ui = Obj("UI", canvas).AddComponent<UIHandlerScript>();
        var modules = new List<GameObject>();
        var scores = new List<TextMeshProUGUI>();
        var sliders = new List<Slider>();
        var stunned = new List<Image>();
        var names = new List<TextMeshProUGUI>();
        var portraits = new List<Image>();
        // Every list gains one entry per module in the same order, so index k in each list belongs
        // to Module k + 1.
        for (int i = 1; i <= 4; i++)
        {
            var module = Obj("Module" + i, hud);
            modules.Add(module);
            scores.Add(Text(module.transform, "Score" + i, "0"));
            names.Add(Text(module.transform, "Name" + i, "Player " + i));
            sliders.Add(Obj("Stun" + i, module.transform).AddComponent<Slider>());
            stunned.Add(Obj("Stunned" + i, module.transform, active: false).AddComponent<Image>());
            portraits.Add(Obj("Portrait" + i, module.transform).AddComponent<Image>());
        }
        var clock = Text(hud, "Clock", "00:00");
        var countdown = Obj("Countdown", hud).AddComponent<Animator>();
        // Pause and Resume both call PlayerWishesPause with 0.
        var pauseButton = Button(hud, "PauseButton", ui, "PlayerWishesPause", 0);

        var pausePanel = Obj("PausePanel", canvas, active: false);
        var info = Text(pausePanel.transform, "PauseInfo");
        Button(pausePanel.transform, "ResumeButton", ui, "PlayerWishesPause", 0);
        // pauseCopier shows the panel and calls PauseMenuOn; pauseCopierOff hides it and calls
        // PauseMenuOff.
        Host.Wire(ui.pauseCopier, pausePanel, "SetActive", true);
        Host.Wire(ui.pauseCopier, ui, "PauseMenuOn");
        Host.Wire(ui.pauseCopierOff, pausePanel, "SetActive", false);
        Host.Wire(ui.pauseCopierOff, ui, "PauseMenuOff");

        var endScreen = Obj("EndScreen", canvas);
        endScreen.AddComponent<Animator>();
        // The panel starts inactive inside the animated EndScreen and goes to UIAnimationManager
        // as its panel.
        var endPanel = Obj("EndPanel", endScreen.transform, active: false);
        endPanel.AddComponent<CanvasGroup>();
        var animUI = Add<UIAnimationManager>(endScreen, "panel", endPanel);
        var endModules = new List<GameObject>();
        var endScores = new List<TextMeshProUGUI>();
        for (int i = 1; i <= 4; i++)
        {
            var endName = Text(endPanel.transform, "EndName" + i, "Player " + i);
            // An end module is the name text, and its score text is a child of it.
            endModules.Add(endName.gameObject);
            endScores.Add(Text(endName.transform, "EndScore" + i, "0"));
        }
        // Kept so the Timer gets it as focusEndButton.
        var toModes = Button(endPanel.transform, "ToGameModeSelection", ui, "ToGameModeSelection");
        Button(endPanel.transform, "ToCharacterSelection", ui, "ToCharacterSelection");
        Button(endPanel.transform, "ToMainMenu", ui, "ToMainMenu");

        var images = new List<UIHandlerScript.ModelImageToPair>();
        // One picture for each PlayerModelChoice value.
        foreach (PlayerModelChoice model in System.Enum.GetValues(typeof(PlayerModelChoice)))
            images.Add(new UIHandlerScript.ModelImageToPair { modelToPair = model, activeImage = Picture(model.ToString()) });
        // Add reuses the UIHandlerScript created on UI above, so the buttons and pause wiring
        // already aimed at ui reach the instance given these fields.
        Add<UIHandlerScript>(ui.gameObject, "modules", modules, "scoreCountList", scores, "endModules", endModules, "endScore", endScores,
            "stunnedSlider", sliders, "stunnedImage", stunned, "characterNames", names, "characterImage", portraits,
            "levelTransition", LevelTransition(), "informationText", info, "modelImages", images);

        var timer = Add<Timer>(Obj("Timer", hud), "timerCountdown", clock, "startAnimations", countdown, "animUi", animUI, "ui", ui,
            "pauseButton", pauseButton, "focusEndButton", toModes);

        var managerObject = Obj("PlayerInputManager");
        managerObject.AddComponent<UnityEngine.InputSystem.PlayerInputManager>();
        var manager = Add<GameModeManager>(managerObject, "config", config, "timeComponent", timer);
        // The player prefab comes from MatchPlayer; the spawn points, manager, UI, camera, markers
        // and layouts built above all go to the spawner.
        var spawner = Add<PlayerSpawner>(managerObject, "playerPrefab", MatchPlayer(), "spawnPoints", spawnPoints, "manager", manager,
            "handlerUI", ui, "animUI", animUI, "cameraSystem", cameraSystem, "markers", markers, "objectsByPlayerCount", layoutSets,
            "objectsOnAlternate", new[] { altLayout }, "objectsOffAlternate", new[] { mainLayout });
        managerObject.AddComponent<MatchLog>();

        match.root = managerObject;
        match.manager = manager;
        match.spawner = spawner;
        match.timer = timer;
        match.ui = ui;
        return match;
    }
}

/// <summary>
/// The example's match log: once the players are spawned, their state events are written to the
/// output, so a run shows hits, stuns, kills, respawns and the winner.
/// </summary>
public class MatchLog : MonoBehaviour
{
    void Start()
    {
        // Logging starts only after the spawner's static event fires, because Attach reads the
        // spawned players list.
        PlayerSpawner.PlayerSpawnerFinished += Attach;
    }

    /// <summary>
    /// Id 0 gives "Player 1"; a negative id, meaning no instigator, gives "nobody".
    /// </summary>
    static string Who(int id) => id >= 0 ? "Player " + (id + 1) : "nobody";

    void Attach()
    {
        // Null slots are skipped. Each handler captures its player's label, me, so every line
        // names the right player.
        foreach (GameObject player in PlayerSpawner.players)
        {
            if (player == null) continue;
            var state = player.GetComponent<PlayerStateHandler>();
            string me = Who(state.myId);
            state.PlayerHit += (caller, by, stun) => Debug.Log(me + " hit by " + Who(by) + " (stun " + stun + ")");
            state.PlayerStunned += (caller, by) => Debug.Log(me + " stunned by " + Who(by));
            state.PlayerBurned += (caller, by) => Debug.Log(me + " burned");
            state.PlayerKilled += (caller, by) => Debug.Log(me + " killed by " + Who(by));
            state.PlayerRespawned += () => Debug.Log(me + " respawned");
            state.PlayerJumps += () => Debug.Log(me + " jumps");
            state.PlayerLands += () => Debug.Log(me + " lands");
            state.PlayerAttacks += () => Debug.Log(me + " swings");
            state.PlayerLargeAttacks += () => Debug.Log(me + " swings charged");
            state.PlayerVictory += () => Debug.Log(me + " wins: victory");
        }
    }
}
