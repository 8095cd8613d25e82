/*
 * Scrolls the base texture of this object's first renderer material, setting its offset each frame
 * to elapsed time times speed plus a starting offset.
 */
using UnityEngine;

public class CloudCoverBGScroller : MonoBehaviour { 
    public float scrollSpeedX = 0.1f;
    public float scrollSpeedY = 0.1f;
    public float initialX;
    public float initialY;
    Renderer rend;
    Material[] mat;

    void Start() {
        rend = GetComponent<Renderer>();
        mat = rend.materials;
    }
    void Update()
    {
        // With speed 0.1 and initialX 0, the offset reaches 1.0 after 10 seconds.
        float offsetX = Time.time * scrollSpeedX + initialX;
        float offsetY = Time.time * scrollSpeedY + initialY;
        rend.materials[0].SetTextureOffset("_BaseMap", new Vector2(offsetX, offsetY));
    }
}
