/*
 * Drives a ball that adds itself to the main camera's MultiplayerCamera targets. It scores when it
 * enters a goal owned by another player. It respawns after a real-time delay when it hits any goal
 * or any collider carrying ColliderPlayerEvent. After StunStatusCheck, it can stun one player
 * other than its own for canStunTime seconds.
 */
using System.Collections;
using UnityEngine;

// put on ball (goal with rigidbody) if wanting multiplayer camera to have it as a target

public class BallScript : MonoBehaviour
{
    public int ballId = 0;
    public int playerId = 0;
    public ParticleSystem goalFX;
    public ParticleSystem respawnFX;
    public float respawnTime = 2f;
    public float canStunTime = 1f;
    public float knockBackMult = 1f;
    public bool canStun = false;
    /// <summary>
    /// Set while a respawn coroutine is waiting, so later triggers do not start a second one.
    /// </summary>
    bool respawning = false;
    Vector3 respawnPos = new Vector3(0, 4, 0);
    Rigidbody myrb;

    void Awake()
    {
        myrb = GetComponent<Rigidbody>();
        // Needs a main camera with a MultiplayerCamera component when the ball wakes.
        Camera.main.GetComponent<MultiplayerCamera>().targets.Add(this.transform);
    }

    void OnTriggerEnter(Collider other)
    {
        Transform tempCol;
        if (other.gameObject.CompareTag("Goal"))
        {
            GoalTrigger tempTrig = other.gameObject.GetComponent<GoalTrigger>();
            tempCol = other.gameObject.GetComponent<Transform>();
            Instantiate(goalFX, tempCol.transform.position, tempCol.transform.rotation);
            // A goal whose playerId equals ballId is an own goal and scores nothing; any other
            // goal gives 50 points to ballId.
            if(tempTrig.playerId != ballId) {GameModeManager.AddScore(ballId,50);}
            StartCoroutine(StartToReSpawn());
        }
        else if(other.TryGetComponent(out ColliderPlayerEvent col)) StartCoroutine(StartToReSpawn());
        
    }
    void OnCollisionEnter(Collision collision)
    {
        if(collision.gameObject.CompareTag("Player"))
        {
            PlayerStateHandler playerHandler = collision.gameObject.GetComponent<PlayerStateHandler>();
            if (canStun==true && playerHandler.myId!=ballId)
            {
                // Clearing canStun makes each stun window hit at most one player.
                collision.gameObject.GetComponentInParent<PlayerStateHandler>().Stunned(-1);
                canStun=false;
            }

        }
    }

    IEnumerator StartToReSpawn()
    {
        // A second trigger during the wait exits at once, so the ball respawns only once per wait.
        if(respawning) yield break;
        respawning=true;
        
        // Real-time wait, so it ignores Time.timeScale.
        yield return new WaitForSecondsRealtime(respawnTime);
             
        this.gameObject.transform.position=respawnPos;
        // Zeroing velocity stops the ball from carrying its old momentum to the respawn point.
        myrb.velocity=Vector3.zero;
        Instantiate(respawnFX,gameObject.transform.position,gameObject.transform.rotation);
        respawning=false;
    }
    public void StunStatusCheck() 
    {
        StartCoroutine(StunStatus());
    }
    IEnumerator StunStatus()
    {
        this.canStun=true;
        // If StunStatusCheck runs again mid-window, the earlier coroutine still clears canStun
        // when its own time ends.
        yield return new WaitForSecondsRealtime(canStunTime);
        this.canStun=false;
    }
}
