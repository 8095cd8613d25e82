/*
 * On each PlayerFootstep call, casts a ray down from this object's position plus startOffset and,
 * if it hits within maxDistance, passes the hit collider's physic material to the parent's
 * PlayerAnimations.
 */
using UnityEngine;

public class FootStepNotifier : MonoBehaviour{
    private PlayerAnimations pa;
    string[] HitOn = {"Default", "Ground"};
    public Vector3 startOffset = new Vector3(0, 0.4f, 0);
    public float maxDistance = 1.1f;   
    public LayerMask layerMask;
    private void Awake()
    {
        pa = transform.parent.GetComponent<PlayerAnimations>();
        // This replaces any mask set in the inspector, so the ray hits only the Default and Ground
        // layers.
        layerMask = LayerMask.GetMask(HitOn);
    }

    public void PlayerFootstep(){
        if (!Physics.Raycast((transform.position + startOffset), Vector3.down, out RaycastHit hit, maxDistance, layerMask)) {
            return;
        }
        
        pa.FootstepFx(hit.collider.material);

    }
}
