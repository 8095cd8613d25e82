/*
 * Sets the player's horizontal rigidbody velocity each frame from the stored move input, easing a
 * smoothed value toward the target at separate rates for speeding up and slowing down. Before
 * writing the velocity, it probes a capsule half a unit ahead and zeroes the smoothed input if a
 * blocking collider is there. Hit, stun and kill events stop movement until the recover event
 * turns it back on. The result is written back to the state handler as standing or moving flags.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerAbility_Movement : AbsPlayerAbility
{

    private const float BLOCKRADIUS = 0.25f;
    private const float PLAYERBLOCKHEIGHT = 0.45f;
    private const float PLAYERBLOCKOFFSET = 0.25f;

    public Vector2 move = Vector2.zero;

    public Vector2 lerpingValue;

    [Header("SPEED VARIABLES")]
    public float speedIncrease = 1f;
    public float speedDecrease = 2f;

    public float minAxis = 0.1f;
    public float chargeLoadingSpeed = 2f;

    [Header("CURRENT SPEED")]
    public float moveSpeed;

    public float walkingSpeed = 7f;
    public float inAirSpeed = 4f;
    public float attackSpeed = 0.5f;

    public bool canMove;

    [SerializeField]
    Rigidbody myRb;

    public LayerMask enemyHeadMask;
    public PlayerInput pi;

    public LayerMask blocking;

    [Header("Scripts")]
    [SerializeField]
    PlayerStateHandler currentState;
  
    public override void ReceiveInput(Vector2 analogInput)
    {
        move = analogInput;
    }

    public override void ReceiveInput(int Index)
    {
    }

    public override void ReceiveInput(float strength)
    {
        // The three speeds are scaled in place, so calls compound: two calls with 0.5 take
        // walkingSpeed from 7 to 1.75.
        walkingSpeed *= strength;
        inAirSpeed *= strength;
        attackSpeed *= strength;
    }

    // Start is called before the first frame update
    void Start()
    {
        myRb = GetComponent<Rigidbody>();
        canMove = true;

        currentState.PlayerRecovers += RegularStatus;
        currentState.PlayerKilled += KilledStatus;
        currentState.PlayerStunned += StunnedStatus;
        currentState.PlayerHit += HitStatus;
    }

    // Update is called once per frame
    void Update()
    {
        Movement();
    }

    public void Movement()
    {
        // Normalizing gives diagonal stick input the same speed as straight input, and a zero
        // stick stays zero.
        var m = new Vector3(move.x, 0.0f, move.y).normalized;
        m.Normalize();

        if(!Timer.gameActive)
        {
            m = Vector3.zero;
        }

        // While the attack lock holds on the ground, assigning Vector2.zero clears the whole
        // velocity each frame, vertical part included. In the air neither branch runs, so
        // moveSpeed keeps its value from the last grounded frame.
        if (currentState.attackLock && !currentState.isInAir)
        {
            moveSpeed = attackSpeed;
            myRb.velocity = Vector2.zero;
        }
        else if (!currentState.isInAir)
        {
            moveSpeed = walkingSpeed;
        }



        if (canMove)
        {
            // Each axis closes a fraction of the remaining gap per frame. With speedIncrease 1 and
            // a 0.02 s frame, going from 0 toward 1 covers 2 percent of the gap; shrinking uses
            // speedDecrease, which is twice as fast by default.
            if (Mathf.Abs(m.x) < Mathf.Abs(lerpingValue.x))
            {
                lerpingValue.x = Mathf.Lerp(lerpingValue.x, m.x, speedDecrease * Time.deltaTime);
            }
            else
            {
                lerpingValue.x = Mathf.Lerp(lerpingValue.x, m.x, speedIncrease * Time.deltaTime);
            }

            if (Mathf.Abs(m.z) < Mathf.Abs(lerpingValue.y))
            {
                lerpingValue.y = Mathf.Lerp(lerpingValue.y, m.z, speedDecrease * Time.deltaTime);
            }
            else
            {
                lerpingValue.y = Mathf.Lerp(lerpingValue.y, m.z, speedIncrease * Time.deltaTime);
            }


            // The probe point is 0.5 units ahead along the smoothed direction, and the capsule
            // ends lie 0.2 below and 0.7 above it with radius 0.25. With no smoothed input the
            // direction normalizes to zero, so the probe sits on the player.
            Vector3 spherePos = transform.position + new Vector3(lerpingValue.x, 0, lerpingValue.y).normalized * 0.5f;
            if (Physics.OverlapCapsule(spherePos + Vector3.up * (PLAYERBLOCKOFFSET - PLAYERBLOCKHEIGHT), spherePos + Vector3.up * (PLAYERBLOCKOFFSET + PLAYERBLOCKHEIGHT), BLOCKRADIUS, blocking).Length > 0)
            {
                // Zeroing the smoothed input stops horizontal movement at once, and the easing
                // then restarts from rest.
                lerpingValue = Vector2.zero;
                Debug.DrawLine(transform.position, spherePos, Color.red, 0.5f);
            }
            else
            {
                Debug.DrawLine(transform.position, spherePos, Color.green, 0.5f);
            }


            // Vertical velocity is kept, so gravity and jump impulses are not overwritten.
            myRb.velocity = new Vector3(lerpingValue.x * moveSpeed, myRb.velocity.y, lerpingValue.y * moveSpeed);

            // The magnitude includes vertical speed, so falling or rising also counts as moving.
            if (myRb.velocity.magnitude <= minAxis)
            {
                currentState.isStanding = true;
                currentState.ismoving = false;
            }
            else
            {
                currentState.isStanding = false;
                currentState.ismoving = true;
            }


        }
    }

    void HitStatus(int caller, int instigator, float knockback)
    {
        // With canMove off, Movement writes no velocity, so the rigidbody keeps whatever motion
        // physics gives it until RegularStatus runs.
        canMove = false;
    }

    void StunnedStatus(int caller, int instigator)
    {
        moveSpeed = 0f;
        myRb.velocity = Vector2.zero;
        canMove = false;
    }

    void KilledStatus(int caller, int instigator)
    {
        canMove = false;
    }

    public void RegularStatus(int caller, int instigator)
    {
        canMove = true;
        // Recovery puts the Player tag back, which CompareTag checks such as the lava platform's
        // depend on.
        transform.gameObject.tag = "Player";
    }

    public void MovementStop()
    {
    }
}
