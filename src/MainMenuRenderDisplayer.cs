/*
 * Fades a set of canvas groups out after fadeOutTime seconds with no move or point input, and back
 * in when such input arrives. Update resets the timer on input and sets the target opacity to zero
 * once the timer reaches the limit. adjustCanvasGroupOpacity then moves the shared opacity toward
 * the target by deltaTime each frame, so a full fade takes about one second.
 */
using UnityEngine;

public class MainMenuRenderDisplayer : MonoBehaviour
{
    [SerializeField] private UnityEngine.InputSystem.UI.InputSystemUIInputModule inputSystem;
    [SerializeField] private CanvasGroup[] groupsToFade;

    public float fadeOutTime = 6f;
    private float groupOpacity = 0f;
    private float fadeOutCounter = 0f;
    private float targetOpacity = 1f;
    
    void Start()
    {
        // The starting opacity comes from the first group, so the array needs at least one entry.
        groupOpacity = groupsToFade[0].alpha;
    }

    void Update()
    {
        if (inputSystem.move.action != null && inputSystem.move.action.WasPerformedThisFrame())
        {
            targetOpacity = 1f;
            fadeOutCounter = 0f;
        }
        if (inputSystem.point.action != null && inputSystem.point.action.WasPerformedThisFrame())
        {
            targetOpacity = 1f;
            fadeOutCounter = 0f;
        }

        // The counter stops growing once it reaches the limit, so the target stays at zero until
        // input resets it.
        if (fadeOutCounter >= fadeOutTime)
        {
            targetOpacity = 0f;
        }
        else
        {
            fadeOutCounter += Time.deltaTime;
        }
        adjustCanvasGroupOpacity();
    }

    private void adjustCanvasGroupOpacity()
    {
        if (groupOpacity != targetOpacity)
        {
            // At 60 fps each step is about 0.017. The clamp lands the value exactly on 0 or 1,
            // which matches the target and ends further updates.
            groupOpacity = Mathf.Clamp((targetOpacity > groupOpacity ? groupOpacity + Time.deltaTime : groupOpacity - Time.deltaTime),
                0f, 1f);

            for (int i = 0; i < groupsToFade.Length; i++)
            {
                groupsToFade[i].alpha = groupOpacity;
            }
        }
    }
}
