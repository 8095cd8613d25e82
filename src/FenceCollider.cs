/*
 * Sets the parent FenceFadeScript's doFade while a collider tagged Player or Ball is inside this
 * trigger, and clears it when such a collider leaves.
 */
using UnityEngine;

public class FenceCollider : MonoBehaviour
{
    public FenceFadeScript fade;

    // Start is called before the first frame update
    void Start()
    {
        fade = GetComponentInParent<FenceFadeScript>();
    }

    void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Ball"))
        {
            fade.doFade = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if(other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Ball"))
        {
            // Any tagged collider leaving clears the flag, even if another tagged collider is
            // still inside.
            fade.doFade = false;
    }
    }
}
