/*
 * Turns the player toward the latest analog look direction, spreading the turn over several frames
 * at rotationSpeed degrees per second. Input is ignored while the state handler has canLook off,
 * as it is during a swing's active window.
 */
using System.Collections;
using UnityEngine;

public class PlayerAbility_Looking : AbsPlayerAbility
{
    [SerializeField]
    PlayerStateHandler currentState;

    public Vector2 look;

    private bool rotating;
    private Quaternion rotation;

    public float rotationSpeed = 800f;

    public override void ReceiveInput(Vector2 analogInput)
    {
        look = analogInput;
        Look();
    }

    public override void ReceiveInput(int Index)
    {
    }

    public override void ReceiveInput(float strength)
    {
    }

    void Look()
    {
        if (!currentState.canLook) return;

        if (look != Vector2.zero)
        {
            // The stick's x maps to world x and its y to world z, so the player turns on the
            // ground plane only.
            rotation = Quaternion.LookRotation(new Vector3(look.x, 0.0f, look.y), Vector3.up);
            // Only one turning coroutine runs at a time; later inputs replace the target rotation,
            // which the running loop reads every frame.
            if (!rotating) StartCoroutine(RotateTowards());
        }
    }

    IEnumerator RotateTowards()
    {
        rotating = true;

        // The loop stops within 1 degree of the target; at 800 degrees per second, a 180 degree
        // turn takes about 0.23 s.
        while (Quaternion.Angle(rotation, transform.rotation) > 1f)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, rotationSpeed * Time.deltaTime);
            yield return null;
        }

        rotating = false;
    }
}
