/*
 * Applies an upward impulse when this ability receives a float input, but only while the state
 * handler reports the player as grounded, not attacking, and in the regular or invulnerable
 * control state. It then tells the handler that a jump happened.
 */
using UnityEngine;

public class PlayerAbility_Jumping : AbsPlayerAbility
{
    [Header("Ground/Gravity Check")]
    public float jumpStrength = 6f;


    [SerializeField]
    PlayerStateHandler currentState;

    Rigidbody myRb;

    public override void ReceiveInput(Vector2 analogInput)
    {
    }

    public override void ReceiveInput(int Index)
    {
    }

    public override void ReceiveInput(float strength)
    {
        Jump(strength);
    }

    // Start is called before the first frame update
    void Start()
    {
        myRb = gameObject.GetComponent<Rigidbody>();
    }

    void Jump(float strength)
    {
        if (currentState.isGrounded && !currentState.isAttacking)
        {
            if (currentState.controlState == PlayerControlState.Regular || currentState.controlState == PlayerControlState.Invulnerable)
            {
                // A strength of 1 with the default jumpStrength of 6 adds 6 units of upward
                // momentum, so a heavier rigidbody rises less.
                myRb.AddForce(Vector3.up * strength * jumpStrength, ForceMode.Impulse);
                currentState.CallJump();
            }
        }
    }
}
