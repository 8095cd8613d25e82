using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This script triggers an unity event based on a player state event.
/// This script subscribies to each character and allows to trigger an event when the player was killed, hit or stunned.
/// </summary>
public class TriggerOnAction : MonoBehaviour
{
    public PlayerStateHandler psh;
    public PlayerControlState eventToSubscribe;
    public UnityEvent actionToTake;

    private void Start()
    {
        // The subscription happens once here and is never removed, so psh must be assigned before
        // Start and should outlive this component.
        SubscribeBasedOnEvent(eventToSubscribe);
    }

    /// <summary>
    /// This method takes into account all possible states the player could enter and then
    /// takes the correct way based on the event parameter to subscribe it to the 
    /// player events delegates.
    /// </summary>
    /// <param name="state"></param>
    private void SubscribeBasedOnEvent(PlayerControlState state)
    {
        // States other than Hitted, Stunned and Killed subscribe nothing, so actionToTake never
        // fires for them.
        switch(state)
        {
            case PlayerControlState.Hitted:
                psh.PlayerHit += ActivateEvent;
                break;
            case PlayerControlState.Stunned:
                psh.PlayerStunned += ActivateEvent;
                break;
            case PlayerControlState.Killed: 
                psh.PlayerKilled += ActivateEvent;
                break;
        }
    }

    /// <summary>
    /// This method is responsible to trigger the event stored in the actionToTake for most cases.
    /// </summary>
    /// <param name="me"></param>
    /// <param name="instigator"></param>
    private void ActivateEvent(int me, int instigator)
    {
        actionToTake?.Invoke();
    }

    /// <summary>
    /// This method is responsible to trigger the event stored in the actionToTake for stun cases.
    /// </summary>
    /// <param name="me"></param>
    /// <param name="instigator"></param>
    private void ActivateEvent(int me, int instigator, float stun)
    {
        actionToTake?.Invoke();
    }
}
