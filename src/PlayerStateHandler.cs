using UnityEngine;

/// <summary>
/// Manages the state of a player, orchestrating state changes and events such as attacks and player conditions. 
/// This script does not manage actual game logic but acts as a central state machine and event manager. 
/// It receives process requests from other systems or scripts to request a state transition and ensures 
/// that the state changes are valid based on the current state (e.g., a hit will not register while stunned).
/// Transitions can also be denied and managed by this script if the state change is not appropriate. Subscribers will depend on events to respond to
/// successful state transitions.
/// </summary>
public class PlayerStateHandler : MonoBehaviour
{
    /// <summary>
    /// Read by other scripts; this class only declares it.
    /// </summary>
    [HideInInspector]
    public bool canLook = true;
    // Event types and events     

    public delegate void PlayerStateEvent(int callerId, int instigatorId);
    public event PlayerStateEvent PlayerRecovers;

    public delegate void PlayerAddValueStateEvent(int callerId, int instigatorId, float value);
    public event PlayerAddValueStateEvent PlayerHit;

    public event PlayerStateEvent PlayerStunned;

    public event PlayerStateEvent PlayerBurned;

    public event PlayerStateEvent PlayerKilled;

    public delegate void PlayerNotifierEvent();
    public event PlayerNotifierEvent PlayerAttacks;

    public event PlayerNotifierEvent PlayerRespawned;

    public event PlayerNotifierEvent PlayerLargeAttacks;

    public event PlayerNotifierEvent PlayerChargeAttackStart;

    public event PlayerNotifierEvent PlayerChargeAttackReady;

    public event PlayerNotifierEvent PlayerChargeAttackEnd;

    public event PlayerNotifierEvent PlayerJumps;

    public event PlayerNotifierEvent PlayerLands;

    public event PlayerNotifierEvent PlayerKilledByAttack;

    public event PlayerNotifierEvent PlayerVictory;

    public event PlayerNotifierEvent PlayerBecomesInvulnerable;

    public event PlayerNotifierEvent PlayerReturnsVulnerable;

    public PlayerControlState controlState;
    public PlayerActionState actionState;
    public PlayerDetailState detailState;
    [Header("Booleans")]public bool isAttacking;
    public bool isCharged;
    public bool isStanding;
    public bool ismoving;
    public bool isInAir;
    public bool isGrounded;
    public bool onGoal;
    public bool attackLock;
    public int myId;

    // Instigator memory
    private int privateMemory = -1;

    /// <summary>
    /// Seconds an instigator is remembered after the latest assignment.
    /// </summary>
    const float MEMORYDURATION = 4f;

    /// <summary>
    /// Setting any id other than -1 restarts the release timer, so the last attacker keeps credit
    /// until MEMORYDURATION passes with no new assignment.
    /// </summary>
    private int MemoryId
    {
        get { return privateMemory; }
        set { privateMemory = value; BeginMemoryRelease(value); }
    }

    /// <summary>
    /// Rule flags are only ever switched on by MakeStateChanges and never cleared here.
    /// </summary>
    public struct EnabledRules
    {
        public bool noStun;
        public bool killStun;
    }
    private EnabledRules myRules;
    private bool alreadyRunningControl = false;

    #region States

    // Place to call when the state requests to be enabled
    public void Regular()
    {
        // A queued Regular request cannot end invulnerability early; only ReleaseInvulnerable
        // leaves that state.
        if (controlState == PlayerControlState.Invulnerable)
        {
            return;
        }

        controlState = PlayerControlState.Regular;

        PlayerRecovers?.Invoke(myId, myId);
    }

    /// <summary>
    /// Drops every subscriber so no delegate outlives this handler.
    /// </summary>
    private void OnDestroy()
    {
        PlayerRecovers = null;
        PlayerHit = null;
        PlayerBurned = null;
        PlayerStunned = null;
        PlayerKilled = null;
        PlayerAttacks = null;
        PlayerRespawned = null;
        PlayerLargeAttacks = null;
        PlayerChargeAttackStart = null;
        PlayerChargeAttackReady = null;
        PlayerChargeAttackEnd = null;
        PlayerJumps = null;
        PlayerLands = null;
        PlayerKilledByAttack = null;
        PlayerVictory = null;
        PlayerBecomesInvulnerable = null;
        PlayerReturnsVulnerable = null;
    }

    private void BeginMemoryRelease(int value)
    {
        // Clearing the memory must not schedule another release.
        if (value == -1)
        {
            return;
        }
        // Cancels any earlier pending release so only the newest timer can clear the memory.
        CancelInvoke("ReleaseMemory");
        Invoke("ReleaseMemory", MEMORYDURATION);
    }

    private void ReleaseMemory()
    {
        MemoryId = -1; // always resets the value.
    }

    public void SetUp()
    {
        // Gets the number of this PlayerNode script.
        // The Manager's ID for this very Handler.
        myId = PlayerSpawner.FindMyPlayersId(gameObject);
    }

    public void ManagerSetUp()
    {
        // Allow this player to move on this new game.
        GameModeManager.SetDeathFlag(myId, false);
    }

    /// <summary>
    /// Ignored while invulnerable or stunned. Otherwise queues a Regular request at priority 3 that
    /// comes due 0.3 s later.
    /// </summary>
    public void Hitted(int instigator = -1, float optionalStun = 0f)
    {
        if (controlState == PlayerControlState.Invulnerable || controlState == PlayerControlState.Stunned)
        {
            return;
        }

        controlState = PlayerControlState.Hitted;

        if (instigator != -1)
        {
            MemoryId = instigator;
        }

        PlayerHit?.Invoke(myId, instigator, optionalStun);

        RequestNewControl(new ControlRequest(PlayerControlState.Regular, 3, 0.3f));
    }

    /// <summary>
    /// An instigator of -1 falls back to the remembered attacker, so a stun within 4 s of the last
    /// hit still credits that player.
    /// </summary>
    public void Stunned(int instigator = -1)
    {
        if (controlState == PlayerControlState.Invulnerable || controlState == PlayerControlState.Stunned)
        {
            return;
        }

        if (myRules.noStun)
        {
            return;
        }

        controlState = PlayerControlState.Stunned;

        if (instigator != -1)
        {
            MemoryId = instigator;
        }
        else
        {
            if (MemoryId != -1)
            {
                instigator = MemoryId; // load the memory
            }
        }

        PlayerStunned?.Invoke(myId, instigator); // add the score to the instigator

        // With KillOnStun the stun becomes a kill and no recovery request is queued.
        if (myRules.killStun)
        {
            Killed(instigator, false);
            return;
        }

        // Sequence: stunned for 2.5 s, then Invulnerable with BASEINV auto-release (1.5 s), then
        // Regular, about 4 s in all.
        RequestNewControl(new ControlRequest(PlayerControlState.Invulnerable, 6, STUNTIME));
    }

    const float STUNTIME = 2.5f;

    /// <summary>
    /// Uses the Stunned control state, so hits and stuns are ignored while burning. The priority-2
    /// Regular request is dropped if any higher-priority request is still queued.
    /// </summary>
    public void Burning(int instigator = -1)
    {
        if (controlState == PlayerControlState.Invulnerable || controlState == PlayerControlState.Stunned)
        {
            return;
        }

        controlState = PlayerControlState.Stunned;

        if (instigator != -1)
        {
            MemoryId = instigator;
        }

        PlayerBurned?.Invoke(myId, instigator);

        RequestNewControl(new ControlRequest(PlayerControlState.Regular, 2, 0.3f));
    }

    const float BASEINV = 1.5f;

    /// <summary>
    /// No state guard: this always wins, even over Killed. autoRelease of zero or less means it
    /// stays on until released explicitly.
    /// </summary>
    public void Invulnerable(int instigator = -1, float autoRelease = -1)
    {
        controlState = PlayerControlState.Invulnerable;

        if (instigator != -1)
        {
            MemoryId = instigator;
        }

        PlayerRecovers?.Invoke(myId, myId); // when invulnerable, may as well "recover"

        PlayerBecomesInvulnerable?.Invoke();

        if (autoRelease > 0)
        {
            Invoke("ReleaseInvulnerable", autoRelease);
        }
    }

    public void ReleaseInvulnerable(int instigator = -1)
    {
        controlState = PlayerControlState.Regular;

        PlayerRecovers?.Invoke(myId, myId);

        PlayerReturnsVulnerable?.Invoke();
    }

    /// <summary>
    /// Does nothing when there is no ConfigManager instance.
    /// </summary>
    public void MakeStateChanges()
    {
        if (ConfigManager.instance == null)
        {
            return;
        }

        var gameConfigs = ConfigManager.instance.gameRules;

        // game specific overriding rules
        if (gameConfigs.rulesForManager.Contains(GameModeConfiguration.AdditionalRules.NoStunning))
        {
            myRules.noStun = true;
        }

        if (gameConfigs.rulesForManager.Contains(GameModeConfiguration.AdditionalRules.KillOnStun))
        {
            myRules.killStun = true;
        }
    }

    public void ReleaseInvulnerable()
    {
        ReleaseInvulnerable(-1);
    }

    const float DEATHINVULNERABILITY = 3f;

    /// <summary>
    /// No state guard, so a kill always applies. Queued requests and a pending end of
    /// invulnerability are dropped, so neither revives the player before the respawn. The death
    /// flag is set after the events fire.
    /// </summary>
    public void Killed(int instigator = -1, bool wasAttacked = false)
    {
        controlState = PlayerControlState.Killed;
        requestedControlChanges.Clear();
        CancelInvoke("ReleaseInvulnerable");

        if (instigator != -1)
        {
            MemoryId = instigator;
        }

        else
        {
            if (MemoryId != -1)
            {
                instigator = MemoryId; // load the memory
            }
        }

        if (wasAttacked)
        {
            PlayerKilledByAttack?.Invoke();
        }

        PlayerKilled?.Invoke(myId, instigator); // add the score to the instigator


        GameModeManager.SetDeathFlag(myId, true); 
    }

    #endregion

    #region Non-Conditional Commands


    public void ChangeScoreDirectly(int amount)
    {
        GameModeManager.AddScore(myId, amount);
    }

    /// <summary>
    /// The death flag is cleared before invulnerability begins, and the invulnerability lasts
    /// DEATHINVULNERABILITY seconds.
    /// </summary>
    public void CallRespawn()
    {
        PlayerRespawned?.Invoke();
        GameModeManager.SetDeathFlag(myId, false);
        Invulnerable(-1, DEATHINVULNERABILITY);
    }

    public void CallAttack()
    {
        PlayerAttacks?.Invoke();
        actionState = PlayerActionState.Attacking;
    }

    public void CallLargeAttack()
    {
        PlayerLargeAttacks?.Invoke();
        actionState = PlayerActionState.Attacking;
    }

    public void CallChargeState(bool state)
    {
        if (state == true)
        {
            PlayerChargeAttackStart?.Invoke();
            actionState = PlayerActionState.Charging;
        }
        else
        {
            // Releasing a charge counts as an attack until that action reports it has ended.
            PlayerChargeAttackEnd?.Invoke();
            actionState = PlayerActionState.Attacking;
        }
    }
    public void CallActionEnded(PlayerActionState actionThatEnded)
    {
        // Only the action still in progress can reset the state, so a late end from an earlier
        // action cannot cancel a newer one.
        if (actionThatEnded == actionState)
        {
            actionState = PlayerActionState.Neutral;
        }
    }

    public void CallJump()
    {
        PlayerJumps?.Invoke();
    }

    public void CallLand()
    {
        PlayerLands?.Invoke();
    }

    public void CallChargeComplete()
    {
        PlayerChargeAttackReady?.Invoke();
    }

    public void CallVictory()
    {
        PlayerVictory?.Invoke();
    }
    #endregion

    #region Request methods

    /// <summary>
    /// activeOn is an absolute Time.time. Example: a 0.3 s request made at 10.0 comes due at 10.3.
    /// </summary>
    public class ControlRequest
    {
        public PlayerControlState stateWished;
        public float activeOn;
        public int priorityOfRequest;
        public ControlRequest(PlayerControlState state, int priority, float duration)
        {
            stateWished = state;
            activeOn = Time.time + duration;
            priorityOfRequest = priority;
        }
    }

    // An active list of state requests
    private System.Collections.Generic.List<ControlRequest> requestedControlChanges = new System.Collections.Generic.List<ControlRequest>();

    public void RequestNewControl(ControlRequest request)
    {
        requestedControlChanges.Add(request);
        // Each request schedules its own check for the moment it comes due.
        Invoke("RequestTimedOut", request.activeOn - Time.time);
    }

    /// <summary>
    /// Runs backwards because matched requests are removed during the loop. Requests not yet due
    /// stay queued.
    /// </summary>
    public void RequestTimedOut()
    {
        // Go back and forth to check for any items that may need to be updated right now
        for (int i = requestedControlChanges.Count - 1; i >= 0; i--)
        {
            ControlRequest req = requestedControlChanges[i];

            if (Time.time < req.activeOn)
            {
                continue;
            }

            if (CheckRequest(req))
            {
                FulfillRequest(req);
            }
            else
            {
                DeleteRequest(req);
            }
        }
    }

    /// <summary>
    /// A due request is applied only if no queued request, due or not, has strictly higher
    /// priority. Equal priorities do not block each other. A blocked request is discarded, not
    /// retried.
    /// </summary>
    private bool CheckRequest(ControlRequest r)
    {
        int priority = r.priorityOfRequest;

        // Check against other requests
        return !requestedControlChanges.Exists((ControlRequest p) => p.priorityOfRequest > priority);
    }

    private void FulfillRequest(ControlRequest r)
    {
        ActivateHandlerCommand(r.stateWished, this);

        DeleteRequest(r);
    }

    private void DeleteRequest(ControlRequest r)
    {
        requestedControlChanges.Remove(r);
    }

    static void ActivateHandlerCommand(PlayerControlState stateWished, PlayerStateHandler instance)
    {
        switch (stateWished)
        {
            case PlayerControlState.Regular:
                instance.Regular();
                break;
            case PlayerControlState.Hitted:
                instance.Hitted();
                break;
            case PlayerControlState.Stunned:
                instance.Stunned();
                break;
            case PlayerControlState.Invulnerable:
                // Invulnerability reached through a request always auto-releases after BASEINV
                // seconds.
                instance.Invulnerable(-1, BASEINV);
                break;
            case PlayerControlState.Killed:
                instance.Killed();
                break;
            default:
                break;
        }
    }

    #endregion
}
