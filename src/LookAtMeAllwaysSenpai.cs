using TMPro;
using UnityEngine;

/// <summary>
/// A player marker: floats above its player showing the player's number and faces the given
/// transform, usually the camera. It goes back to its pool when the player is gone.
/// </summary>
public class LookAtMeAllwaysSenpai : MonoBehaviour
{
    public Vector3 offset = new Vector3(0, 2.5f, 0);
    public TextMeshProUGUI label;

    private MarkerPool pool;
    private Transform lookAt;
    private Transform target;

    public void Initialize(MarkerPool markerPool, Transform toFace)
    {
        pool = markerPool;
        lookAt = toFace;
    }

    /// <summary>
    /// Index 0 shows "P1".
    /// </summary>
    public void Set(Transform newTarget, int index)
    {
        target = newTarget;
        label.text = "P" + (index + 1);
        LateUpdate();
    }

    void LateUpdate()
    {
        if (target == null)
        {
            transform.position = pool.transform.position;
            gameObject.SetActive(false);
            return;
        }
        transform.position = target.position + offset;
        if (lookAt != null)
        {
            transform.rotation = Quaternion.LookRotation(transform.position - lookAt.position, Vector3.up);
        }
    }
}
