using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One level scene for each game mode other than Battle: the match setup of JPNGardens, the mode's
/// own objects and its own scoring. The stage parts (kill zone, fences, gongs and item spawners) sit
/// in the levels where they play along with the mode.
/// </summary>
public static partial class Game
{
    static void RegisterModeLevels()
    {
        Host.RegisterScene("LavaPit", BuildLavaPit);
        Host.RegisterScene("FurBallCourt", BuildFurBallCourt);
        Host.RegisterScene("PaintTown", BuildPaintTown);
        Host.RegisterScene("WhirlPool", BuildWhirlPool);
    }

    /// <summary>
    /// Floor is Lava: the arena floor burns; a 5 x 5 field of stone platforms drops in loops, and
    /// the start platforms under the spawn points come back at the end.
    /// </summary>
    static void BuildLavaPit()
    {
        var match = BuildMatch("Floor is Lava", MatchConfig(120,
            Scoring(PlayerControlState.Hitted, 0, 5, true),
            Scoring(PlayerControlState.Stunned, 0, 20, true)));
        var lava = match.arena.Find("Ground").gameObject;
        lava.GetComponent<Renderer>().sharedMaterial = Mat("Lava", Color.red);
        lava.AddComponent<LavaTrigger>();

        var platforms = new List<GameObject>();
        for (int x = -8; x <= 8; x += 4)
            for (int z = -8; z <= 8; z += 4)
                platforms.Add(LavaStone("Platform" + (platforms.Count + 1), match.arena, x, z));
        var starts = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            Vector3 spawn = match.arena.Find("SpawnPoint" + (i + 1)).position;
            starts[i] = LavaStone("StartPlatform" + (i + 1), match.arena, spawn.x, spawn.z);
        }
        Add<GameMode_Lava>(Obj("LavaMode"), "platforms", platforms.ToArray(), "startPlatforms", starts,
            "settings", new GameMode_Lava.LavaGameModeSettings { safePlatforms = 15, decreaseByEachLoop = 3, minimumPlatforms = 6 });
        var log = match.root.AddComponent<ModeLog>();
        log.Watch("Lava", () => platforms.Count(p => !p.activeSelf) + " of " + platforms.Count + " platforms dropped");
        log.Watch("Start platforms", () => !starts[0].activeSelf ? "gone" : starts[0].GetComponent<Renderer>().sharedMaterial.color == Color.green ? "back, green" : "up");
    }

    /// <summary>A stone platform, its top half a unit above the lava, with its own stone material.</summary>
    static GameObject LavaStone(string name, Transform parent, float x, float z)
    {
        var stone = Solid(name, parent, x, 0, z, 3.6f, 1, 3.6f, GroundLayer);
        stone.GetComponent<Collider>().material = Stone;
        stone.AddComponent<MeshFilter>();
        var material = Mat(name, Color.white);
        Draw<MeshRenderer>(stone, material);
        Add<PlatformTriggerLava>(stone, "differentStones", new List<PlatformTriggerLava.Model> { new PlatformTriggerLava.Model { mesh = new Mesh(), mat = material } });
        return stone;
    }

    /// <summary>
    /// Four-Ball: a goal in the middle of each wall (player 1's west, then east, north and south)
    /// with a goal zone before it, the ball and the heavy ball, a fence along the south side that
    /// fades while someone is behind it, and a pond that drowns players and sends the ball back.
    /// </summary>
    static void BuildFurBallCourt()
    {
        var match = BuildMatch("Four-Ball", MatchConfig(120, Scoring(PlayerControlState.Stunned, 0, 10, true)));
        var court = match.arena;
        var colours = new[] { Mat("GoalShared", Color.gray), Mat("Goal1", Color.red), Mat("Goal2", Color.blue), Mat("Goal3", Color.green), Mat("Goal4", Color.yellow) };
        Vector3[] sides = { new Vector3(-13, 0, 0), new Vector3(13, 0, 0), new Vector3(0, 0, 13), new Vector3(0, 0, -13) };
        var goals = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            Vector3 side = sides[i];
            bool alongX = side.x == 0;
            var frame = Obj("Goal" + (i + 1), court, side.x, 1, side.z);
            Draw<MeshRenderer>(frame, colours[0]);
            goals[i] = Obj("GoalTrigger" + (i + 1), frame.transform);
            goals[i].tag = "Goal";
            Box(goals[i], alongX ? 4 : 2, 2, alongX ? 2 : 4, true);
            Add<GoalTrigger>(goals[i], "playerId", i, "materialsByPlayer", colours);
            var zone = Obj("GoalZone" + (i + 1), court, side.x * 0.75f, 0.5f, side.z * 0.75f);
            zone.tag = "GoalZone";
            Box(zone, alongX ? 6 : 4, 1, alongX ? 4 : 6, true);
        }
        var horn = Obj("GoalHorn").AddComponent<AudioSource>();
        horn.clip = Clip("Horn", 1);
        Add<GameMode_FurBall>(Obj("FourBall"), "goalTriggers", goals, "ballPreFab", BallPrefab("Ball", 1), "heavyBallPrefab", BallPrefab("HeavyBall", 0.5f),
            "spawnFX", Effect("BallSpawnFx").GetComponent<ParticleSystem>(), "spawnPos", Obj("BallSpawn", court, 0, 4, 0), "goalSfx", horn);

        var fence = Obj("FenceSouth", court, 0, 1, -14);
        Draw<MeshRenderer>(fence, Mat("Fence", Color.white));
        fence.AddComponent<FenceFadeScript>();
        Box(Obj("FenceZone", fence.transform, 0, 0, 2.5f), 28, 3, 5, true).gameObject.AddComponent<FenceCollider>();

        var pond = Obj("Pond", court, -9, 0.5f, -9);
        Box(pond, 4, 1, 4, true);
        Draw<MeshRenderer>(pond, Mat("Water", Color.blue));
        Add<ColliderPlayerEvent>(pond, "allowedLayers", (LayerMask)(1 << PlayerLayer));

        var log = match.root.AddComponent<ModeLog>();
        log.Watch("Ball", () =>
        {
            var ball = (GameObject.Find("Ball(Clone)") ?? GameObject.Find("HeavyBall(Clone)"))?.GetComponent<BallScript>();
            if (ball == null) return "not in play";
            Vector3 p = ball.transform.position;
            return ball.name.Replace("(Clone)", "") + " at (" + Mathf.RoundToInt(p.x) + ", " + Mathf.RoundToInt(p.z) + "), credited to Player " + (ball.ballId + 1) + (ball.canStun ? ", can stun" : "");
        });
        foreach (var goal in goals) log.Watch(goal.name, () => goal.GetComponent<Collider>().enabled ? "open" : "scored, closed for 2 s");
        log.Watch(fence.name, () => fence.GetComponent<FenceFadeScript>().doFade ? "fading" : "solid");
    }

    /// <summary>A ball prefab; the heavy one takes half the push.</summary>
    static GameObject BallPrefab(string name, float push) => Prefab(name, () =>
    {
        var ball = Obj(name);
        ball.tag = "Ball";
        ball.AddComponent<Rigidbody>();
        Box(ball, 1, 1, 1);
        Draw<MeshRenderer>(ball, Mat(name, Color.white));
        Add<BallScript>(ball, "goalFX", Effect("GoalFx").GetComponent<ParticleSystem>(), "respawnFX", Effect("BallRespawnFx").GetComponent<ParticleSystem>(),
            "knockBackMult", push);
        return ball;
    });

    /// <summary>
    /// Paint the Town: a 5 x 5 field of paintable tiles (trigger boxes lying on the floor). Two gongs
    /// by the west and east walls drop crates at their side when hit; barrels and sacks come on their
    /// own; a banner shows once every one of them is gone.
    /// </summary>
    static void BuildPaintTown()
    {
        var match = BuildMatch("Paint the Town", MatchConfig(120));
        var town = match.arena;
        var paints = new[] { Mat("Paint1", Color.red), Mat("Paint2", Color.blue), Mat("Paint3", Color.green), Mat("Paint4", Color.yellow) };
        for (int x = -8, n = 1; x <= 8; x += 4)
            for (int z = -8; z <= 8; z += 4, n++)
            {
                var tile = Obj("Tile" + n, town, x, 0.25f, z);
                Box(tile, 4, 0.5f, 4, true);
                Draw<MeshRenderer>(tile, Mat("Pavement", Color.gray));
                Add<PaintableSurface>(tile, "paints", paints);
            }

        var banner = Text(match.timer.transform.parent, "Banner", "Every crate, barrel and sack is gone", false);
        var drops = new ItemSpawner.SpawnPoint[2];
        for (int i = 0; i < 2; i++)
        {
            string side = i == 0 ? "west" : "east", other = i == 0 ? "east" : "west";
            drops[i] = new ItemSpawner.SpawnPoint { optionalName = side, spawnHere = Obj(side + "Drop", town, i == 0 ? -8 : 8, 4, 10).transform, disabled = i == 1, enableCode = side, disableCode = other };
        }
        var crates = Add<ItemSpawner>(Obj("CrateSpawner", town, 0, 4, 10), "completionGoalIndex", 0, "contributeToCompletionGoal", 0, "onCompletion", new UnityEvent(), "spawners", new[]
        {
            new ItemSpawner.SpawnerLogic { spawnPoints = drops, spawnableObjects = new[] { PropPrefab("Crate") }, amountToSpawn = 3, spawnDelay = -1, spawnInterval = 1 }
        });
        Host.Wire(crates.onCompletion, banner.gameObject, "SetActive", true);
        Add<ItemSpawner>(Obj("BarrelSpawner", town, 0, 4, 12), "contributeToCompletionGoal", 0, "spawners", new[]
        {
            new ItemSpawner.SpawnerLogic { spawnableObjects = new[] { PropPrefab("Barrel"), PropPrefab("Sack") }, spawnEach = true, amountToSpawn = 2, spawnDelay = 4,
                delayAfterStart = 1, spawnInterval = 3, spawnIntervalMax = 5, spawnRange = new Vector3(4, 0, 1) }
        });

        foreach (string side in new[] { "west", "east" })
        {
            var gong = Obj(side + "Gong", town, side == "west" ? -9 : 9, 1, -4);
            gong.tag = "Player";
            gong.layer = BlockingLayer;
            gong.AddComponent<Rigidbody>().isKinematic = true;
            Box(gong, 1, 2, 1);
            Draw<MeshRenderer>(gong, Mat("Gong", Color.yellow));
            var onHit = Add<TriggerOnAction>(gong, "psh", gong.AddComponent<PlayerStateHandler>(), "eventToSubscribe", PlayerControlState.Hitted,
                "actionToTake", new UnityEvent());
            Host.Wire(onHit.actionToTake, crates, "ModifySpawnerSpawnPoints", side);
            Host.Wire(onHit.actionToTake, crates, "ActivateSpawnerManually", 0);
        }

        var log = match.root.AddComponent<ModeLog>();
        foreach (var tile in town.GetComponentsInChildren<PaintableSurface>())
            log.Watch(tile.name, () => tile.GetOwner() < 0 ? "blank" : "Player " + (tile.GetOwner() + 1) + "'s");
        log.Watch("Items", () => string.Join(", ", Host.Objects.Where(o => o.name == "Crate(Clone)" || o.name == "Barrel(Clone)" || o.name == "Sack(Clone)")
            .Select(o => o.name.Replace("(Clone)", "") + " at x " + Mathf.RoundToInt(o.transform.position.x))));
    }

    static GameObject PropPrefab(string name) => Prefab(name, () =>
    {
        var prop = Obj(name);
        prop.AddComponent<Rigidbody>();
        Box(prop, 1, 1, 1);
        Draw<MeshRenderer>(prop, Mat(name, Color.gray));
        return prop;
    });

    /// <summary>
    /// Water Whirl: an arm of water turns around the middle of the arena, drowning whoever it
    /// touches; its beam part (4.3 from the hub) takes weapon hits. The arm lies along the pivot's
    /// -x, so a positive speed moves it toward the pivot's forward. Each drowning scores the others
    /// by the difficulty, and once one player is left everyone respawns and the beam resets.
    /// </summary>
    static void BuildWhirlPool()
    {
        var drowned = Scoring(PlayerControlState.Killed, 0, 0, everyoneElse: 10);
        drowned.multiplyWithGameDifficulty = true;
        drowned.onlyIfAlive = true;
        var config = MatchConfig(120, drowned);
        config.delayAutoRespawn = true;
        config.changesToGameRules = new[]
        {
            new GameModeManager.GameModeRuleSet
            {
                actionToTrigger = PlayerControlState.Killed,
                rules = new[] { new GameModeManager.GameModeRule { requireAllButOnePlayerAlive = true, actionToTake = GameModeManager.GameModeAction.RespawnEveryone } }
            }
        };
        var match = BuildMatch("Water Whirl", config);

        Quaternion start = Quaternion.Euler(0, -20, 0);
        var whirl = Obj("Whirl", match.arena);
        whirl.transform.rotation = start;
        var pivot = Obj("WhirlPivot", whirl.transform).transform;
        var water = Mat("Water", Color.blue);
        float[] reach = { 2.6f, 4.3f, 6.6f, 8.9f, 11.2f };
        for (int i = 0; i < reach.Length; i++)
        {
            var part = Obj(i == 1 ? "WhirlBeam" : "WhirlArm" + (i + 1), pivot, -reach[i], 0.5f, 0);
            Box(part, 2.4f, 1, 2.4f, true);
            Draw<MeshRenderer>(part, water);
            Add<ColliderPlayerEvent>(part, "allowedLayers", (LayerMask)(1 << PlayerLayer));
        }
        var beam = pivot.Find("WhirlBeam").gameObject;
        beam.AddComponent<Rigidbody>().isKinematic = true;
        Add<WaterWhirlBeam>(beam, "defaultAngles", new[] { start, Quaternion.Euler(0, 160, 0) }, "rotationLogic", new[]
        {
            new WaterWhirlBeam.RotationAccelerationThresholds { activeOnSpeed = 30, accelerationDuring = 10 },
            new WaterWhirlBeam.RotationAccelerationThresholds { activeOnSpeed = 60, accelerationDuring = 5 },
            new WaterWhirlBeam.RotationAccelerationThresholds { activeOnSpeed = 90, accelerationDuring = 2 }
        });
        var turning = beam.GetComponent<WaterWhirlBeam>();
        match.root.AddComponent<ModeLog>().Watch("Whirl", () => "difficulty " + GameModeManager.gameDifficulty + ", " +
            (turning.rotSpeed == 0 ? "still" : (turning.rotSpeed > 0 ? "forward" : "backward") + " at about " + Mathf.RoundToInt(Mathf.Abs(turning.rotSpeed) / 10) * 10 + " degrees/s"));
    }
}

/// <summary>
/// The example's mode log: writes each watched part of a mode level to the output whenever what it
/// shows changes (platforms, ball, goals, fence, paint, items, the whirl), as MatchLog does for the
/// players.
/// </summary>
public class ModeLog : MonoBehaviour
{
    readonly List<(string label, Func<string> read)> watches = new List<(string, Func<string>)>();
    readonly Dictionary<string, string> shown = new Dictionary<string, string>();

    public void Watch(string label, Func<string> read) => watches.Add((label, read));

    void LateUpdate()
    {
        foreach (var (label, read) in watches)
        {
            string now = read();
            if (shown.TryGetValue(label, out string before) && before != now) Debug.Log(label + ": " + now);
            shown[label] = now;
        }
    }
}
