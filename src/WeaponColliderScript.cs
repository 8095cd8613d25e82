using UnityEngine;

/// <summary>
/// A collider script which is attached to weapons for example.
/// In most occasions the Player's right hands tip to apply an effect.
/// 
/// This script triggers off to the main weapon charging, charging effects,
/// the standard hit of a charged hit, or a normal hit. Either loosing power or gaining.
/// This script also applies knockback to objects it hits. Setting impulse to it.
/// This script checks also if the weapon holder is in charging animation, charged,
/// or in a standard punch effectuating a different output.
/// </summary>
public class WeaponColliderScript : MonoBehaviour
{
    public float knockBackForce;
    public float knockBackMultiplier;
    public GameObject position;
    public GameObject mainParent;
    public PlayerStateHandler currentState;

    private Rigidbody otherRb;
    private Vector3 direction;
    private int myId = -1;
    public GameObject optionalInstantiateOnHit;
    public bool useChargedHitFx;

    /// <summary>
    /// A normal hit deals 10 stun and a charged attacking hit deals 45, so one charged hit equals
    /// 4.5 normal hits.
    /// </summary>
    public const float STUNDAMAGE = 10.0f;
    public const float CHARGEDSTUNDAMAGE = 45.0f;
    private const float YHEIGHT = 0.45f;

    /// <summary>
    /// This method triggers the hit-response on other objects of the player does get into contact with based
    /// on the three different Tags used to determine object types.
    /// This method triggers wether knockback or loosing control should happen. Functions as an events joint.
    /// </summary>
    /// <param name="other"></param>
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Ball"))
        {
            BallScript bScript = other.gameObject.GetComponent<BallScript>();

            // The ball records the last player who hit it, using the id from the parent's
            // PlayerStateHandler.
            bScript.ballId = mainParent.GetComponent<PlayerStateHandler>().myId;

            // HitDirection also sets otherRb, so it must run before AddForce; flattening y keeps
            // the ball on the ground.
            Vector3 direction = HitDirection(other);
            direction.y = 0.0f;

            // VelocityChange ignores the ball's mass and scales by both the ball's and the
            // weapon's multipliers.
            otherRb.AddForce(direction * knockBackForce * bScript.knockBackMult * knockBackMultiplier,ForceMode.VelocityChange);
            HitEffects(other.ClosestPointOnBounds(transform.position));

            // Either a charged attack or an attack made on a goal triggers the ball's stun check.
            if (currentState.isCharged && currentState.isAttacking)
            {
                bScript.StunStatusCheck();
            }
            if (currentState.onGoal && currentState.isAttacking)
            {
                bScript.StunStatusCheck();
            }
        }
        // The Ball branch does not return, so a ball falls through to the else branch here and
        // also reaches the IAttackable check.
        if (other.gameObject.tag == "Player")
        {
            if (currentState == null)
            {
                // Without a state handler, every contact counts as a normal hit.
                other.gameObject.GetComponent<PlayerStateHandler>().Hitted(myId, STUNDAMAGE);
            }
            else if (currentState.isCharged && currentState.isAttacking)
            {
                other.gameObject.GetComponent<PlayerStateHandler>().Hitted(myId, CHARGEDSTUNDAMAGE);
            }
            else if (currentState.isAttacking)
            {
                other.gameObject.GetComponent<PlayerStateHandler>().Hitted(myId, STUNDAMAGE);
            }

            Vector3 direction = HitDirection(other);

            // Player knockback does not flatten y, so players are lifted by YHEIGHT.
            otherRb.AddForce(direction * knockBackForce, ForceMode.VelocityChange);
            HitEffects(other.ClosestPointOnBounds(transform.position));
        }
        else
        {
            // Objects that are neither players nor IAttackable are ignored, with no knockback or
            // effect.
            if (!other.gameObject.TryGetComponent<IAttackable>(out IAttackable attack))
                return;

            bool isCharged = false;
            if (currentState != null)
                isCharged = currentState.isCharged;

            Vector3 direction = HitDirection(other);

            attack.GotHit(direction, knockBackForce, isCharged);
            HitEffects(other.ClosestPointOnBounds(transform.position));
        }
    }

    /// <summary>
    /// This method is assist for gathering the direction the weapon needs to move at.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    private Vector3 HitDirection( Collider other )
    {
        otherRb = other.attachedRigidbody;
        // The direction is measured from the parent, not from the weapon tip, so it points away
        // from the holder's body.
        direction = otherRb.position - transform.parent.position;
        Vector3 dir = new Vector3( direction.x, 0, direction.z).normalized;
        // The horizontal part is normalized before the fixed lift of 0.45 is added; the result has
        // a length of about 1.1, not 1.
        dir.y = YHEIGHT;
        return dir;
    }

    /// <summary>
    /// This method instantiates a set hitfx.
    /// </summary>
    /// <param name="position"></param>
    private void HitEffects( Vector3 position )
    {
        if( optionalInstantiateOnHit == null )
        {
            return;
        }
        GameObject fx = Instantiate( optionalInstantiateOnHit );
        fx.transform.position = position;
    }

    /// <summary>
    /// This method gathers essential information when instanciate and sets a needed ignore collision,
    /// so to not touch the player.
    /// </summary>
    private void Start()
    {
        if (mainParent == null)
            return;
        // Stops the weapon trigger from hitting its own holder.
        Physics.IgnoreCollision(mainParent.GetComponent<Collider>(), gameObject.transform.GetComponent<Collider>());

        myId = PlayerSpawner.FindMyPlayersId(mainParent);
        currentState = mainParent.GetComponent<PlayerStateHandler>();

        PlayerAnimations p = mainParent.GetComponentInChildren<PlayerAnimations>();

        if (p == null || currentState == null)
            return;

        // The hit effect set in the Inspector is kept unless the animations supply a hit set.
        if (!p.CheckHitSet() )
            return;

        if (useChargedHitFx)
            optionalInstantiateOnHit = p.GetHitSet(true);
        else
            optionalInstantiateOnHit = p.GetHitSet(false);
    }

    /// <summary>
    /// This method serves for recieving a game object copy/supply to set as permanent hit fx.
    /// </summary>
    /// <param name="supply"></param>
    private void ChangeHitFx(GameObject supply)
    {
        optionalInstantiateOnHit = supply;
    }
}
