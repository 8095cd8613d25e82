/*
 * Applies a chosen player state to a PlayerStateHandler that enters the trigger on an allowed
 * layer, and can spawn an object at the contact point. Through the collisions list, each
 * GameObject is ignored for 0.1 seconds after a hit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColliderPlayerEvent : MonoBehaviour
{

    public bool alwaysOverrideInstigator;
    public PlayerControlState stateToTrigger = PlayerControlState.Killed;
    public GameObject optionalInstantiateOnLocation;
    public LayerMask allowedLayers;

    public List<GameObject> collisions = new List<GameObject>();
    private void OnTriggerEnter(Collider other)
    {
        // A layer passes when its bit is set in the mask; for example, layer 8 tests bit 256.
        if (((1 << other.gameObject.layer) & allowedLayers) == 0)
            return;

        other.gameObject.TryGetComponent<PlayerStateHandler>(out PlayerStateHandler psh);
        if (psh == null)
            return;
        if (collisions.Contains(other.gameObject))
            return;
        collisions.Add(other.gameObject);

        switch (stateToTrigger)
        {
            case PlayerControlState.Regular:
                psh.Regular(); break;
            case PlayerControlState.Hitted:
                psh.Hitted((alwaysOverrideInstigator) ? -2 : -1); break;
            case PlayerControlState.Stunned:
                psh.Stunned((alwaysOverrideInstigator) ? -2 : -1); break;
            case PlayerControlState.Invulnerable:
                psh.Invulnerable((alwaysOverrideInstigator) ? -2 : -1); break;
            case PlayerControlState.Killed:
                psh.Killed((alwaysOverrideInstigator) ? -2 : -1); break;
        }

        //start an coroutine that has the game object wait for half a second, and remove it from the list

        StartCoroutine(ReleaseGameObject(other.gameObject));

        if (optionalInstantiateOnLocation != null)
        {
            GameObject o = Instantiate(optionalInstantiateOnLocation);
            // The spawned object goes to the point on the other collider's bounds nearest that
            // collider's own position, which is the position itself when it lies inside the
            // bounds.
            o.transform.position = other.ClosestPointOnBounds(other.transform.position);
        }
    }

    IEnumerator ReleaseGameObject(GameObject g)
    {
        yield return new WaitForSeconds(0.1f);
        collisions.Remove(g);
    }
}
