/*
 * Burns a player who touches this collider, changes their score and bounces them. It can also
 * spawn an object at the contact point.
 */
using UnityEngine;

public class LavaTrigger : MonoBehaviour
{
    private const float BOUNCE = 4.6f;
    public int scoreChange = -10;
    public GameObject optionalInstantiateOnLocation;

    void OnCollisionEnter(Collision collision) {
        if(collision.gameObject.CompareTag("Player")) {
            var psh = collision.gameObject.GetComponent<PlayerStateHandler>();

            psh.Burning(-1); //burn person
            psh.ChangeScoreDirectly(scoreChange); //add negative score

            Rigidbody p = collision.gameObject.GetComponent<Rigidbody>();
            
            // Horizontal speed gains 10% and upward speed becomes at least 4.6, so (2, -8, 0)
            // becomes (2.2, 4.6, 0).
            p.velocity = new Vector3(
                p.velocity.x * 1.1f, 
                Mathf.Max(p.velocity.y,BOUNCE),
                p.velocity.z * 1.1f
            );

            if(optionalInstantiateOnLocation == null) {
                return;
            }

            var obj = Instantiate(optionalInstantiateOnLocation);
            obj.transform.position = collision.contacts[0].point;
        }
    }
}
