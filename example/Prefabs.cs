/*
 * Builds, through Prefab, the objects the match scenes instantiate: the player with its colliders,
 * model, weapons and abilities, plus the hit effect, marker and level transition objects. In the
 * player, each component is created before the components that take it as a reference. The shared
 * PlayerStateHandler therefore comes first, and PlayerCore, which takes the respawn and paint
 * functions, comes last. The two physic materials are static fields, so the footstep table refers
 * to single shared instances.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using GalteTra.LSAssets.Scripts.LevelManagement;

/// <summary>
/// The prefabs the match scenes hand to the scripts: the match player, its marker, the level
/// transition and the hit effects.
/// </summary>
public static partial class Game
{
    public static readonly PhysicMaterial Grass = new PhysicMaterial("Grass");
    public static readonly PhysicMaterial Stone = new PhysicMaterial("Stone");

    /// <summary>
    /// The match player: body, head and feet boxes, the input receiver and abilities, respawn and
    /// paint functions, and a model holder that PlayerModeler fills from Resources.
    /// </summary>
    public static GameObject MatchPlayer() => Prefab("Player", () =>
    {
        var root = Obj("Player");
        root.tag = "Player";
        root.layer = PlayerLayer;
        var input = Add<PlayerInput>(root, "m_Actions", Controls.asset);
        var body = root.AddComponent<Rigidbody>();
        // The body box is 2 high, so it spans one unit above and below the root. The head and feet
        // boxes sit at plus and minus 0.66 with height 0.3, so they span 0.51 to 0.81 from the
        // centre, inside the body's top and bottom.
        Box(root, 1, 2, 1);
        var state = root.AddComponent<PlayerStateHandler>();

        var head = Obj("Head", root.transform, 0, 0.66f, 0);
        head.tag = "Head";
        head.layer = PlayerLayer;
        Box(head, 0.8f, 0.3f, 0.8f);
        // Kinematic bodies are not moved by physics, so head and feet follow the root instead of
        // falling or being pushed.
        head.AddComponent<Rigidbody>().isKinematic = true;
        var feet = Obj("Feet", root.transform, 0, -0.66f, 0);
        feet.layer = PlayerLayer;
        Box(feet, 0.8f, 0.3f, 0.8f);
        feet.AddComponent<Rigidbody>().isKinematic = true;
        Add<FeetColliderScript>(feet, "mainParent", root, "head", head, "feet", feet);

        // The model's pivot is at the feet, as the character art's is.
        var model = Obj("Model", root.transform, 0, -1, 0);
        // The Placeholder child is handed to PlayerModeler as the default model.
        Add<PlayerModeler>(model, "defaultPlaceholderModel", Obj("Placeholder", model.transform));
        var audio = model.AddComponent<AudioSource>();
        model.AddComponent<WalkClip>();
        Add<PlayerAnimations>(model, "playerAudio", audio,
            "footstepsfx", new List<PlayerAnimations.FootStepSounds>
            {
                new PlayerAnimations.FootStepSounds { materialToSoundOn = Grass, footstepSounds = new[] { Clip("StepGrass", 0.3f) } },
                new PlayerAnimations.FootStepSounds { materialToSoundOn = Stone, footstepSounds = new[] { Clip("StepStone", 0.3f) } }
            },
            "weaponHitEffects", new List<PlayerAnimations.WeaponHitEffectOverrides>
            {
                new PlayerAnimations.WeaponHitEffectOverrides { weaponToOverrideEffectsOf = PlayerWeaponChoice.Baguette, standardHit = Effect("HitFx"), chargedHit = Effect("ChargedHitFx") }
            },
            "animSounds", new PlayerAnimations.PlaySoundsOnAnimations
            {
                onHit = Clips("Hit"), onHitStrong = Clips("HitStrong"), onBurn = Clips("Burn"), onSwing = Clips("Swing"),
                onChargeStart = Clips("ChargeStart"), onChargeReady = Clips("ChargeReady"), onChargeSwing = Clips("ChargeSwing"),
                onChargeFail = Clips("ChargeFail"), onStun = Clips("Stun"), onJump = Clips("Jump"), onLand = Clips("Land"),
                onVictory = Clips("Victory"), onDefeat = Clips("Defeat")
            });

        // Both weapon hit boxes start inactive and are given to PlayerAbility_Attacking. The
        // charged one sits further forward (1.2 against 1), has a wider box (1.8 against 1.2), has
        // more than twice the knock back force (14 against 6) and turns on the charged hit effect.
        var weapon = Obj("Weapon", root.transform, 0, 0, 1, active: false);
        weapon.layer = PlayerLayer;
        Box(weapon, 1.2f, 1.5f, 1.2f, true);
        Add<WeaponColliderScript>(weapon, "mainParent", root, "knockBackForce", 6f, "knockBackMultiplier", 1f);
        var charged = Obj("WeaponCharged", root.transform, 0, 0, 1.2f, active: false);
        charged.layer = PlayerLayer;
        Box(charged, 1.8f, 1.5f, 1.8f, true);
        Add<WeaponColliderScript>(charged, "mainParent", root, "knockBackForce", 14f, "knockBackMultiplier", 1f, "useChargedHitFx", true);

        // The blocking mask has only BlockingLayer's bit set, just as PlayerCore's ground mask has
        // only GroundLayer's.
        var move = Add<PlayerAbility_Movement>(root, "currentState", state, "pi", input, "blocking", (LayerMask)(1 << BlockingLayer));
        var jump = Add<PlayerAbility_Jumping>(root, "currentState", state);
        var look = Add<PlayerAbility_Looking>(root, "currentState", state);
        var attack = Add<PlayerAbility_Attacking>(root, "weapon", weapon, "weaponCharged", charged, "head", head, "currentState", state);
        // The receiver takes the PlayerInput and the four abilities created just above, so those
        // must exist first.
        Add<PlayerInputReceiver>(root, "input", input, "moveAction", move, "jumpAction", jump, "attackAction", attack, "lookAction", look);
        var respawn = Add<PlayerFunction_Respawn>(root, "rb", body, "visuals", model);
        var paint = root.AddComponent<PlayerFunction_Paint>();
        Add<PlayerCore>(root, "playerFunctions", new AbsPlayerFunction[] { respawn, paint }, "groundMask", (LayerMask)(1 << GroundLayer),
            "feet", feet, "currentState", state, "myRb", body, "rayDetectRadius", 0.4f);
        return root;
    });

    /// <summary>
    /// Each animation sound slot gets a one-clip array, with 0.6 as Clip's second argument where
    /// the footsteps use 0.3.
    /// </summary>
    static AudioClip[] Clips(string name) => new[] { Clip(name, 0.6f) };

    /// <summary>
    /// Also used for the player's weapon hit overrides, which build HitFx and ChargedHitFx through
    /// it.
    /// </summary>
    static GameObject Effect(string name) => Prefab(name, () => Obj(name).AddComponent<ParticleSystem>().gameObject);

    static GameObject Marker() => Prefab("Marker", () =>
    {
        var marker = Obj("Marker");
        // The label is a TextMeshProUGUI on the marker itself; Show reports such text with the
        // object's position because LookAtMeAllwaysSenpai is on the same object.
        Add<LookAtMeAllwaysSenpai>(marker, "label", marker.AddComponent<TMPro.TextMeshProUGUI>());
        return marker;
    });

    public static GameObject LevelTransition() => Prefab("LevelTransition", () =>
    {
        var transition = Obj("LevelTransition");
        transition.AddComponent<Animator>();
        // Used by the mode selection scene as its levelChanger.
        transition.AddComponent<LevelChanger>();
        return transition;
    });
}
