using StandIn;
using UnityEngine;

/// <summary>
/// The walk clip's animation event, sent by the host as Unity's clip would: PlayerFootstep to the
/// character model every half second of walking on the ground (the animator's Speed and Airborne).
/// </summary>
public class WalkClip : MonoBehaviour
{
    float walked;

    void Update()
    {
        var animator = GetComponentInChildren<Animator>();
        if (animator == null || animator.GetFloat("Speed") < 0.1f || animator.GetBool("Airborne")) return;
        walked += Time.deltaTime;
        if (walked < 0.5f) return;
        walked = 0;
        Host.Send(animator.gameObject, "PlayerFootstep");
    }
}
