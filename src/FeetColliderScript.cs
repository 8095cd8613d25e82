/*
 * Keeps a head and a feet object pinned above and below a main body each frame, and reacts to what
 * this collider touches. Overlapping a GoalZone trigger sets the parent's
 * PlayerStateHandler.onGoal flag, and leaving the trigger clears it. Hitting a Head or a Ball
 * boosts the parent rigidbody, and a ball is also stopped. Leaving a Head stuns that head's owner,
 * using this player's id.
 */
using UnityEngine;

public class FeetColliderScript : MonoBehaviour
{
    private const float YHEIGHT = 0.45f;
    /// <summary>
    /// Minimum upward speed given to the parent after touching a head or ball.
    /// </summary>
    private const float BOUNCE = 8;
    /// <summary>
    /// Horizontal speed multiplier on contact, for example an x speed of 4 becomes 6.
    /// </summary>
    private const float MOMENTUMKEEP = 1.5f;
    
    private int myId;
    public GameObject mainParent;
    public float forcePower = 3;
    public GameObject head;
    public GameObject feet;
    private Vector3 offset;
    private Vector3 direction;
    
    Rigidbody myRb;
    Rigidbody otherRb;

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("GoalZone"))
        {
            // This runs on every physics step while the overlap lasts, so the flag stays true
            // until OnTriggerExit clears it.
            mainParent.GetComponent<PlayerStateHandler>().onGoal = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("GoalZone"))
        {
            mainParent.GetComponent<PlayerStateHandler>().onGoal = false;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Head"))
        {
            otherRb = collision.rigidbody;
            myRb = mainParent.GetComponent<Rigidbody>();
            // Mathf.Max keeps a faster upward speed: y = 10 stays 10, while y = -3 becomes 8. The
            // x and z speeds are scaled by 1.5.
            myRb.velocity = new Vector3(myRb.velocity.x * MOMENTUMKEEP, Mathf.Max(myRb.velocity.y, BOUNCE), myRb.velocity.z * MOMENTUMKEEP);
        }

        if (collision.gameObject.CompareTag("Ball"))
        {
            otherRb = collision.rigidbody;
            myRb = mainParent.GetComponent<Rigidbody>();
            myRb.velocity = new Vector3(myRb.velocity.x * MOMENTUMKEEP, Mathf.Max(myRb.velocity.y, BOUNCE), myRb.velocity.z * MOMENTUMKEEP);
            // Only the ball's linear velocity is zeroed, after the parent has been launched.
            otherRb.velocity = Vector3.zero;
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.CompareTag("Head"))
        {
            // The stun applies when the feet leave the head, not on contact.
            // The id is read here, as the spawner sets it only after Start.
            myId = PlayerSpawner.FindMyPlayersId(mainParent);
            collision.gameObject.GetComponentInParent<PlayerStateHandler>().Stunned(myId);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The head and feet sit 0.66 units above and below the parent's position.
        offset = new Vector3(0, 0.66f, 0);
        // This collider ignores the parent, head and feet colliders, so it never collides with its
        // own body parts.
        Physics.IgnoreCollision(mainParent.GetComponent<Collider>(), gameObject.transform.GetComponent<Collider>());
        Physics.IgnoreCollision(head.GetComponent<Collider>(), gameObject.transform.GetComponent<Collider>());
        Physics.IgnoreCollision(feet.GetComponent<Collider>(), gameObject.transform.GetComponent<Collider>());
    }

    // Update is called once per frame
    void Update()
    {
        // The parts are placed through their transforms rather than their rigidbodies, each frame,
        // following the parent.
        head.transform.position = mainParent.transform.position + offset;
        feet.transform.position = mainParent.transform.position - offset;
    }
}
