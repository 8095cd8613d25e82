/*
 * Mirrors a player's state in visuals and audio. Each frame it feeds speed and airborne values to
 * the Animator, and it turns state-handler events into Animator triggers or bools plus a random
 * clip from the matching list. It also blinks the skinned mesh's materials while the player is
 * invulnerable. AttachAnimations must run first, since it finds the rigidbody, state handler,
 * renderer and Animator and subscribes to the events. The class also attaches weapon and effect
 * objects under the child holding WeaponEffects, keeps per-weapon hit effect overrides, and gives
 * every sound its own temporary object that a coroutine destroys once playback ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class PlayerAnimations : MonoBehaviour
{
    /// <summary>
    /// Each blink lasts 0.3 s, and FlashIn runs 0.15 s after each FlashOut.
    /// </summary>
    public const float FLASHRATE = 0.3f;

    public float animationMaxSpeed = 6f;

    Animator animationSet;

    PlayerStateHandler psh;

    SkinnedMeshRenderer smr;

    Material baseMat;

    Material[] standardMats;
    /// <summary>
    /// Same length as the renderer's material array but every slot is null; it is swapped in for
    /// the off phase of the blink.
    /// </summary>
    Material[] nullMats; 

    Rigidbody rb;

    [System.Serializable]
    public class WeaponHitEffectOverrides
    {
        public PlayerWeaponChoice weaponToOverrideEffectsOf;

        public GameObject standardHit;
        public GameObject chargedHit;
    }
    public List<WeaponHitEffectOverrides> weaponHitEffects = new List<WeaponHitEffectOverrides>();

    /// <summary>
    /// Stays null until SupplyHitSet finds a matching entry.
    /// </summary>
    WeaponHitEffectOverrides chosenOverrides = null;

    [System.Serializable]
    public class FootStepSounds
    {
        public PhysicMaterial materialToSoundOn;

        public AudioClip[] footstepSounds;
    }
    public List<FootStepSounds> footstepsfx = new List<FootStepSounds>();

    [SerializeField]
    AudioSource playerAudio;

    [System.Serializable]
    public class AnimationVarNames
    {
        public string varForSpeed = "Speed";
        public string varForHitOnPlayer = "Hit";
        public string varForPlayerAttacking = "Attacked";
        public string varForChargedAttacking = "ChargeAttacked";
        public string varForPlayerStunned = "Stunned";
        public string varForJump = "Jump";
        public string varForAirbone = "Airborne";
        public string varForBurn = "Burning";
        public string varForCharge = "Charge";
        public string varForChargeFailed = "ChargeEnd";
        public string varForGameEnding = "GameEnd";
        public string varForVictory = "Win";
    }
    public AnimationVarNames animNames = new AnimationVarNames();

    [System.Serializable]
    public class PlaySoundsOnAnimations
    {
        public AudioClip[] onHit;
        public AudioClip[] onHitStrong;
        public AudioClip[] onBurn;
        public AudioClip[] onSwing;
        public AudioClip[] onChargeStart;
        public AudioClip[] onChargeReady;
        public AudioClip[] onChargeSwing;
        public AudioClip[] onChargeFail;
        public AudioClip[] onStun;
        public AudioClip[] onJump;
        public AudioClip[] onLand;
        public AudioClip[] onVictory;
        public AudioClip[] onDefeat;
    }
    public PlaySoundsOnAnimations animSounds = new PlaySoundsOnAnimations();

    /// <summary>
    /// Temporary sound objects that are still playing, kept so OnEnable can restart their watchers.
    /// </summary>
    List<GameObject> currentSounds = new List<GameObject>();

    public void AttachAnimations()
    {
        rb = GetComponentInParent<Rigidbody>();
        psh = GetComponentInParent<PlayerStateHandler>();
        // The renderer is searched for under the first child only, the same child that receives
        // the FootStepNotifier.
        smr = transform.GetChild(0).GetComponentInChildren<SkinnedMeshRenderer>();

        if (smr != null)
        {
            baseMat = smr.material;
            standardMats = new Material[smr.materials.Length];
            nullMats = new Material[smr.materials.Length];

            // Copying each material into standardMats lets FlashIn restore the same set after a
            // blink.
            for (int i = 0; i < smr.materials.Length; i++)
            {
                standardMats[i] = smr.materials[i];
                nullMats[i] = null;
            }
        }

        transform.GetChild(0).gameObject.AddComponent<FootStepNotifier>();

        animationSet = GetComponentInChildren<Animator>();

        // Without a state handler, the object still gets its references and notifier but no event
        // subscriptions, and Update then returns early.
        if (psh == null) return;
    
        AttachEvents();
    }

    public void TravelToArm(GameObject weaponToAttach, GameObject fxToAttach)
    {
        // Both objects are parented to the WeaponEffects child with zeroed local position and
        // rotation, so they follow its transform.
        WeaponEffects wfx = transform.GetComponentInChildren<WeaponEffects>();

        // ATTACH WEAPON
        weaponToAttach.transform.parent = wfx.transform;
        weaponToAttach.transform.localPosition = Vector3.zero;
        weaponToAttach.transform.localRotation = Quaternion.identity;

        // ATTACH FX
        fxToAttach.transform.parent = wfx.transform;
        fxToAttach.transform.localPosition = Vector3.zero;
        fxToAttach.transform.localRotation = Quaternion.identity;
        fxToAttach.transform.localScale = Vector3.one;

        WeaponEffectSet wfxs = fxToAttach.GetComponent<WeaponEffectSet>();

        // An effect object without a WeaponEffectSet is treated as a single particle system that
        // fills only the charged slot; a set fills all four slots.
        if (wfxs == null)
        {
            wfx.weaponCharged = fxToAttach.GetComponent<ParticleSystem>();
        }
        else
        {
            wfx.weaponCharged = wfxs.charged;
            wfx.weaponChargedBurst = wfxs.chargedBurst;
            wfx.weaponCharging = wfxs.charging;
            wfx.weaponChargeAttack = wfxs.release;
            // The release effect is moved off the weapon onto this object, so it plays from the
            // body's position rather than the weapon's.
            wfxs.release.gameObject.transform.parent = this.transform;
            wfxs.release.gameObject.transform.localPosition = Vector3.zero;
            wfxs.release.transform.localRotation = Quaternion.identity;
            wfxs.release.gameObject.transform.localScale = Vector3.one;
        }
    }

    public void SupplyHitSet(PlayerWeaponChoice choice)
    {
        // Find returns the first entry for the weapon; if nothing matches, the overrides chosen
        // earlier stay in place.
        WeaponHitEffectOverrides x = weaponHitEffects.Find(p => p.weaponToOverrideEffectsOf == choice);

        if (x != null)
        {
            chosenOverrides = x;
        }
    }

    public bool CheckHitSet()
    {
        return chosenOverrides != null;
    }

    /// <summary>
    /// CheckHitSet should be called first: with no overrides chosen, reading them here throws a
    /// NullReferenceException.
    /// </summary>
    public GameObject GetHitSet(bool charged = false)
    {
        if (!charged)
        {
            return chosenOverrides.standardHit;
        }
        else
        {
            return chosenOverrides.chargedHit;
        }
    }

    void AttachEvents(bool attach = true)
    {
        psh.PlayerHit += PlayerHitAnimation;
        psh.PlayerStunned += PlayerStunActivate;
        psh.PlayerRecovers += PlayerStunRecover;
        psh.PlayerAttacks += PlayerAttacks;
        psh.PlayerBurned += PlayerBurns;
        psh.PlayerJumps += PlayerJumps;
        psh.PlayerLands += PlayerLands;
        psh.PlayerLargeAttacks += PlayerLargeAttacks;
        psh.PlayerChargeAttackStart += PlayerChargeAttackStart;
        psh.PlayerChargeAttackReady += PlayerChargeAttackReady;
        psh.PlayerChargeAttackEnd += PlayerChargeAttackEnd;
        GameModeManager.GameEnd += GameOver;
        psh.PlayerVictory += PlayerVictory;
        psh.PlayerBecomesInvulnerable += PlayerInv;
        psh.PlayerReturnsVulnerable += PlayerReg;
    }


    private void OnDestroy()
    {
        GameModeManager.GameEnd -= GameOver;
    }

    private void OnEnable()
    {
        // Deactivation stops the PlayMe coroutines, so the sounds still listed are watched again
        // when this object comes back.
        foreach (GameObject sound in currentSounds.ToArray())
        {
            StartCoroutine(PlayMe(sound.GetComponent<AudioSource>(), sound));
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (animationSet == null || rb == null || psh == null)
        {
            return;
        }

        // Speed is scaled into the range 0 to 1: 3 units per second with the default maximum of 6
        // gives 0.5, and anything at or above 6 gives 1. The magnitude includes vertical speed.
        animationSet.SetFloat(animNames.varForSpeed, Mathf.Clamp01(rb.velocity.magnitude / animationMaxSpeed));
        animationSet.SetBool(animNames.varForAirbone, psh.isInAir);
    }

    //// EVENTS

    public void PlayerHitAnimation(int player, int instigator, float value)
    {
        animationSet.SetTrigger(animNames.varForHitOnPlayer);

        // Hit values at or above the charged stun threshold play the strong hit clips.
        if (value >= WeaponColliderScript.CHARGEDSTUNDAMAGE)
        {
            PlayPlayerSound(animSounds.onHitStrong);
        }
        else
        {
            PlayPlayerSound(animSounds.onHit);
        }
    }

    public void PlayerStunActivate(int player, int instigator)
    {
        animationSet.SetBool(animNames.varForPlayerStunned, true);
        PlayPlayerSound(animSounds.onStun);
    }

    public void PlayerStunRecover(int player, int instigator)
    {
        animationSet.SetBool(animNames.varForPlayerStunned, false);
    }

    public void PlayerAttacks()
    {
        animationSet.SetTrigger(animNames.varForPlayerAttacking);
        // Clearing leftover charge triggers keeps a queued charge state from playing after a quick
        // swing.
        animationSet.ResetTrigger(animNames.varForChargeFailed);
        animationSet.ResetTrigger(animNames.varForChargedAttacking);
        animationSet.ResetTrigger(animNames.varForCharge);
        PlayPlayerSound(animSounds.onSwing);
    }

    public void PlayerChargeAttackStart()
    {
        animationSet.ResetTrigger(animNames.varForChargeFailed);
        animationSet.ResetTrigger(animNames.varForChargedAttacking);
        animationSet.SetTrigger(animNames.varForCharge);
        PlayPlayerSound(animSounds.onChargeStart);
    }

    public void PlayerChargeAttackReady()
    {
        PlayPlayerSound(animSounds.onChargeReady);
    }

    public void PlayerLargeAttacks()
    {
        animationSet.SetTrigger(animNames.varForChargedAttacking);
        PlayPlayerSound(animSounds.onChargeSwing);
    }

    public void PlayerChargeAttackEnd()
    {
        animationSet.ResetTrigger(animNames.varForCharge);
        animationSet.SetTrigger(animNames.varForChargeFailed);
        PlayPlayerSound(animSounds.onChargeFail);
    }


    public void PlayerJumps()
    {
        animationSet.SetBool(animNames.varForAirbone, true);
        animationSet.SetTrigger(animNames.varForJump);
        PlayPlayerSound(animSounds.onJump);
    }

    public void PlayerLands()
    {
        PlayPlayerSound(animSounds.onLand);
    }

    public void PlayerBurns(int id, int instigator)
    {
        // Cancelling the pending off call first makes repeated burns extend the effect, so the
        // flag clears 0.6 s after the latest burn.
        CancelInvoke("PlayerBurnsOff");
        animationSet.SetBool(animNames.varForBurn, true);
        PlayPlayerSound(animSounds.onBurn);
        Invoke("PlayerBurnsOff", 0.6f);
    }

    public void PlayerBurnsOff()
    {
        animationSet.SetBool(animNames.varForBurn, false);
    }

    public void PlayerVictory()
    {
        animationSet.SetBool(animNames.varForVictory, true);
        PlayPlayerSound(animSounds.onVictory);
    }

    public void GameOver()
    {
        animationSet.SetBool(animNames.varForGameEnding, true);
        PlayPlayerSound(animSounds.onDefeat);
    }

    private void PlayPlayerSound(AudioClip[] clips)
    {
        // A null or empty list plays nothing; otherwise one clip is picked at random and played at
        // full volume and pitch at the player's position.
        if (clips == null) return;

        if (clips.Length == 0) return;

        PlaySFX(clips[UnityEngine.Random.Range(0, clips.Length)], transform.position, 1f, 1f, false);
    }

    void PlayerInv()
    {
        if (smr == null) return;

        // FlashOut runs at once and FlashIn 0.15 s later, both repeating every 0.3 s, so the two
        // material sets alternate in 0.15 s halves until PlayerReg runs.
        InvokeRepeating("FlashIn", 0.15f, PlayerAnimations.FLASHRATE);
        InvokeRepeating("FlashOut", 0f, PlayerAnimations.FLASHRATE);
    }

    void PlayerReg()
    {
        if (smr == null) return;

        CancelInvoke("FlashIn"); 
        CancelInvoke("FlashOut");
        // Calling FlashIn after cancelling puts the standard materials back, whichever phase the
        // blink stopped in.
        FlashIn();
    }

    void FlashIn()
    {
        smr.materials = standardMats;
    }

    void FlashOut()
    {
        smr.materials = nullMats;
    }

    public void FootstepFx(PhysicMaterial material)
    {
        // A physics material with no entry falls back to the first entry, so the list needs at
        // least one.
        FootStepSounds x = footstepsfx.Find(p => p.materialToSoundOn == material);

        if (x == null)
        {
            x = footstepsfx[0];
        }

        if (x.footstepSounds.Length == 0) return;

        playerAudio.PlayOneShot(x.footstepSounds[Random.Range(0, x.footstepSounds.Length)]);
    }

    public AudioSource PlaySFX(AudioClip clip, Vector3 pos, float volume, float pitch, bool loop = false)
    {
        // On an inactive object this returns null, since no coroutine could be started there to
        // clean up the sound.
        if (!gameObject.activeInHierarchy)
            return null;

        // Each sound gets its own object at the given position, routed through the same mixer
        // group as playerAudio.
        GameObject soundEffect = new GameObject("SoundEffect", typeof(AudioSource));
        soundEffect.transform.position = pos;
        AudioSource src = soundEffect.GetComponent<AudioSource>();

        currentSounds.Add(soundEffect);

        src.loop = loop;
        src.pitch = pitch;
        src.volume = volume;
        src.outputAudioMixerGroup = playerAudio.outputAudioMixerGroup;

        src.clip = clip;

        src.Play();

        StartCoroutine(PlayMe(src, soundEffect));

        return src;
    }

    IEnumerator PlayMe(AudioSource src, GameObject obj)
    {
        // Polling every half second in unscaled time means the object can outlive its clip by up
        // to 0.5 s, and timeScale does not slow the check.
        while (src.isPlaying)
        {
            yield return new WaitForSecondsRealtime(0.5f);        
        }

        // The object is removed from the list before it is destroyed, so OnEnable never restarts a
        // watcher for a destroyed object.
        currentSounds.Remove(obj);
        Destroy(obj);
        yield return null;
    }
}
