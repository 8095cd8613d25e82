using System.Collections;
using UnityEngine;

/// <summary>
/// Sits beside the end-of-match panel's Animator and shows the panel with a fade.
/// </summary>
public class UIAnimationManager : MonoBehaviour
{
    public GameObject panel;
    public float fadeDuration = 0.5f;

    /// <summary>
    /// Shows the panel and raises its CanvasGroup from transparent to opaque over fadeDuration.
    /// </summary>
    public void PanelFadeIn()
    {
        panel.SetActive(true);
        StartCoroutine(FadeIn(panel.GetComponent<CanvasGroup>()));
    }

    IEnumerator FadeIn(CanvasGroup group)
    {
        if (group == null) yield break;
        group.alpha = 0f;
        while (group.alpha < 1f)
        {
            // Real time, so the fade also runs while the game is paused.
            group.alpha += Time.unscaledDeltaTime / fadeDuration;
            yield return null;
        }
    }
}
