/*
 * Hides and freezes the player when they are killed. In instant mode it moves them back to their
 * spawn point after respawnTime; in manual mode they stay frozen until Respawn runs through the
 * static RespawnGlobal event. InitializeFunction hooks HandleFunction to the state's PlayerKilled
 * event. Falling below y -25 reports a kill, and a cooldown flag blocks repeat kills until
 * RESPAWNCOOLDOWN after the respawn.
 */
using System.Collections;
using UnityEngine;

public class PlayerFunction_Respawn : AbsPlayerFunction
{
    public Rigidbody rb;
    public GameObject visuals;
    public float respawnTime = 1.5f;

    public RespawnBehaviour respawnType = RespawnBehaviour.RespawnInstantly;

    #region Event Handling

    public delegate void RespawnCall();                                 // Create a delagates that indicate how the respawn event
    public static RespawnCall RespawnGlobal;                            // should be delivered. (E.G. always taking input, no input)

    private void Awake()
    {
        // Every instance adds itself to the shared static delegate, so RespawnEveryone respawns
        // all live players; OnDestroy removes it so destroyed players are not called.
        RespawnGlobal += Respawn;
    }

    private void OnDestroy()
    {
        RespawnGlobal -= Respawn;
    }

    #endregion

    public void HandleFunction()
    {
        HandleFunction(myState.myId, -1);
    }

    public override void HandleFunction(int myId, int initiatorId)
    {
        StartCoroutine(SpawnProcess());
    }

    const float RESPAWNCOOLDOWN = 0.2f;
    private bool cooldown;

    private void Update()
    {
        if(transform.position.y < -25 && !cooldown)
        {
            myState.Killed(-1, false);
            // Stays set until RespawnEnable is invoked after a respawn, so a player still below
            // the line is killed only once.
            cooldown = true;
        }
    }

    private void RespawnEnable()
    {
        cooldown = false;
    }

    public override void InitializeFunction(PlayerStateHandler handler)
    {
        base.InitializeFunction(handler);
        myState.PlayerKilled += HandleFunction;

        if (rb == null) rb = GetComponent<Rigidbody>();
    }

    IEnumerator SpawnProcess()
    {
        // Disable visuals/animation/etc
        if(visuals != null) visuals.SetActive(false);
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
        if(respawnType == RespawnBehaviour.RespawnInstantly)
        {
            yield return new WaitForSeconds(respawnTime);
            Respawn();
        }
        else
        {
            yield break;    // Handles it within the debug menu or other functions.
        }
    }

    void Respawn()
    {
        // Indexes the static spawn list by player id, so the id must be a valid index into
        // playerSpawnLocations.
        transform.position = PlayerSpawner.playerSpawnLocations[myState.myId].position;    // Get Player Config, and request spawn-locations
        rb.velocity = Vector3.zero;
        rb.isKinematic = false;
        // Enable visuals/whatnot again.
        if (visuals != null) visuals.SetActive(true);
        Invoke("RespawnEnable", RESPAWNCOOLDOWN);
        myState.CallRespawn();
    }

    public static void RespawnEveryone()
    {
        RespawnGlobal?.Invoke();
    }

    public override void SendFunctionOptions(GameModeManager.GameModeConfiguration config)
    {
        if (config.delayAutoRespawn)
        {
            // Only switches to manual; a false flag leaves respawnType as it was.
            respawnType = RespawnBehaviour.RespawnManually;
        }
    }

    public enum RespawnBehaviour
    {
        RespawnInstantly,
        RespawnManually
    }
}
