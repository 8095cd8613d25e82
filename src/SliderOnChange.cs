using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SliderOnChange : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
    public Slider slider;
    public UnityEvent toDo;

    private bool selectOn = false;

    public void CheckManual(float val)
    {
        if (EventSystem.current.currentSelectedGameObject == slider.gameObject)
        {
            // While a pointer is held, calls are held back, so a drag produces one call at
            // OnPointerUp.
            if (selectOn)
                return;
            toDo?.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        selectOn = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        selectOn = false;
        toDo?.Invoke();
    }
}
