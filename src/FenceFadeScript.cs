using UnityEngine;

/// <summary>
/// Fades a fence's material toward see-through while doFade is set, and back to opaque when not.
/// </summary>
public class FenceFadeScript : MonoBehaviour
{
    public bool doFade;
    public float fadedAlpha = 0.3f;
    public float fadeSpeed = 2f;

    private Renderer fenceRenderer;

    void Start()
    {
        fenceRenderer = GetComponent<Renderer>();
    }

    void Update()
    {
        Color color = fenceRenderer.material.color;
        color.a = Mathf.MoveTowards(color.a, doFade ? fadedAlpha : 1f, fadeSpeed * Time.deltaTime);
        fenceRenderer.material.color = color;
    }
}
