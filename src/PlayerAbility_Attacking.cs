/*
 * Turns presses of the Attack input action into a quick swing or a charged swing, depending on how
 * long the button was held. It shares its progress with the player state handler through the flags
 * isAttacking, isCharged, attackLock and canLook. State-handler events are linked in Awake, but
 * the input action is only looked up after the player spawner signals it has finished, and it is
 * unhooked when a level deloads or the object is destroyed. A press starts a timer and two delayed
 * calls, the release picks the swing, and each swing is a coroutine that shows a hitbox object
 * briefly and then holds a cooldown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using GalteTra.LSAssets.Scripts.LevelManagement;

public class PlayerAbility_Attacking : AbsPlayerAbility
{
    private const float TAPTIME = 0.5f;
    private const float CHARGETIME = 1.1f;

    [SerializeField]
    private GameObject weapon;
    [SerializeField]
    private GameObject weaponCharged;

    public GameObject head;

    [SerializeField]
    PlayerStateHandler currentState;

    [SerializeField]
    InputAction attackAction;

    public float attackStartTimer;
    public bool attackTimerOn;

    public bool onCooldown;

    public override void ReceiveInput(Vector2 analogInput)
    {
    }

    public override void ReceiveInput(int Index)
    {

    }

    public override void ReceiveInput(float strength)
    {
    }

    void Awake()
    {
        attackStartTimer = 0f;
        LinkEvents();

    }

    void LinkEvents()
    {
        // The Attack action is looked up only once the spawner reports it has finished, and a
        // deloading level unhooks the action again.
        PlayerSpawner.PlayerSpawnerFinished += FinalizeActionGathering;
        LevelChanger.DeloadingLevel += ReleaseEvents;

        currentState.PlayerHit += InterruptAttacking;
        currentState.PlayerStunned += GoInvulnerable;
        currentState.PlayerKilled += ReleaseInvulnerability;
        currentState.PlayerRespawned += AttackEnded;

    }

    void FinalizeActionGathering()
    {

        attackAction = GetComponent<PlayerInput>().actions.FindAction("Attack");
        attackAction.started += AttackStarted;
        attackAction.canceled += AttackEnded;

    }

    private void OnDestroy()
    {
        // The static deload subscription is removed first, so that event no longer calls into this
        // component after it is gone.
        LevelChanger.DeloadingLevel -= ReleaseEvents;
        ReleaseEvents();
    }

    void ReleaseEvents()
    {
        attackAction.started -= AttackStarted;
        attackAction.canceled -= AttackEnded;
    }

    public void AttackStarted(InputAction.CallbackContext cntx)
    {
        // A press during a cooldown or while the game timer is inactive starts no timer, so its
        // release only clears the charge state.
        if (onCooldown || !Timer.gameActive) return;

        weapon.SetActive(false);

        if (currentState.controlState == PlayerControlState.Regular || currentState.controlState == PlayerControlState.Invulnerable)
        {
            attackStartTimer = Time.time;
            currentState.isAttacking = true;
            currentState.isCharged = false;

            currentState.CallChargeState(true);

            attackTimerOn = true;

            // After 0.15 s the attack lock takes effect, which slows ground movement, and at
            // CHARGETIME the charge is marked complete. A release cancels whichever of these calls
            // has not yet run.
            Invoke("AttackChargeBeginInvoke", 0.15f);
            Invoke("AttackChargeInvoke", CHARGETIME);
        }
    }

    public void AttackEnded(InputAction.CallbackContext cntx)
    {
        AttackEnded();
    }

    private void AttackChargeBeginInvoke()
    {
        currentState.attackLock = true;
    }

    private void AttackChargeInvoke()
    {
        currentState.isCharged = true;
        currentState.CallChargeComplete();
    }

    public void AttackEnded()
    {
        attackTimerOn = false;

        currentState.attackLock = false;
        currentState.CallChargeState(false);
        
        CancelInvoke("AttackChargeBeginInvoke");
        CancelInvoke("AttackChargeInvoke");


        // Zero means no timed press is pending; Awake sets it, and every release and
        // InterruptAttacking reset it.
        if (attackStartTimer == 0) return;
        if (currentState.controlState == PlayerControlState.Stunned)
        {
            // A stun ends the timed press with no swing.
            currentState.isAttacking = false;
            attackStartTimer = 0;
            return;
        }

        // For a press at t = 10, a release at 10.3 gives a tap swing, a release at 10.8 only
        // clears isAttacking, and a release at 11.2 gives a charged swing.
        if (Time.time - attackStartTimer >= CHARGETIME)
        {
            MeleeAttackCharged();
        }
        else if (Time.time - attackStartTimer <= TAPTIME)
        {
            MeleeAttack();
        }
        else
        {
            currentState.isAttacking = false;
        }

        attackStartTimer = 0;
    }

    void MeleeAttack()
    {
        if (onCooldown) return;
        StartCoroutine(WeaponActive());
    }

    /// <summary>
    /// The attack event fires and the cooldown starts at once, the hitbox is on from 0.1 s to 0.2 s
    /// while looking is disabled, and the cooldown ends at 0.5 s.
    /// </summary>
    public IEnumerator WeaponActive()
    {
        currentState.CallAttack();
        onCooldown = true;

        yield return new WaitForSeconds(0.1f);

        weapon.SetActive(true);

        currentState.canLook = false;

        yield return new WaitForSeconds(0.1f);

        weapon.SetActive(false);

        currentState.isAttacking = false;

        currentState.canLook = true;

        if (currentState.isCharged)
        {
            currentState.isCharged = false;
        }

        yield return new WaitForSeconds(0.3f);

        onCooldown = false;
    }

    void MeleeAttackCharged()
    {
        if (onCooldown) return;
        StartCoroutine(WeaponActiveCharged());
    }

    /// <summary>
    /// The charged swing shows its hitbox from 0.05 s to 0.15 s and holds the cooldown until 1.05
    /// s.
    /// </summary>
    public IEnumerator WeaponActiveCharged()
    {
        onCooldown = true;

        currentState.CallLargeAttack();

        yield return new WaitForSeconds(0.05f);

        weaponCharged.SetActive(true);

        currentState.canLook = false;

        yield return new WaitForSeconds(0.1f);


        weaponCharged.SetActive(false);

        currentState.isAttacking = false;

        currentState.canLook = true;

        if (currentState.isCharged)
        {
            currentState.isCharged = false;
        }

        yield return new WaitForSeconds(0.9f);

        onCooldown = false;
    }

    void InterruptAttacking(int caller, int instigator, float knockback)
    {
        // Clearing the start time first makes AttackEnded skip both swings, so a hit cancels a
        // timed attack, and a press still held stops counting as an attack.
        if (attackTimerOn) currentState.isAttacking = false;
        attackStartTimer = 0f;

        AttackEnded();
    }

    void GoInvulnerable(int caller, int instigator)
    {
        // The head collider stays off for one second, unless a kill event turns it back on sooner.
        head.GetComponent<Collider>().enabled = false;
        Invoke("ReleaseInvulnerability", 1f);
    }

    void ReleaseInvulnerability(int caller, int instigator)
    {
        head.GetComponent<Collider>().enabled = true;
    } 
    
    /// <summary>
    /// This parameterless form is what the by-name delayed call in GoInvulnerable reaches; it
    /// passes this player's id with -1 as instigator.
    /// </summary>
    void ReleaseInvulnerability()
    {
        ReleaseInvulnerability(currentState.myId, -1);
    }

}
