/*
 * Makes selecting a UI element act on it. Keyboard or gamepad selection invokes the Button's
 * onClick, and pointer selection flips the Toggle. Selection can then move back to a parent
 * Selectable one frame later, through the given MultiplayerEventSystem when one is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using System.Collections;


public class ButtonAuto : MonoBehaviour,ISelectHandler
{
    [SerializeField]MultiplayerEventSystem multiEventSystem;
    public bool returnToParent=true;
    public bool autoClick=true;
    public Selectable parent;
    Button meButton;
    Toggle meToggle;
    public bool autoToggle = false;

    public void OnSelect(BaseEventData eventData)
    {
        if(eventData is PointerEventData) 
        {
            if(autoToggle) meToggle.onValueChanged.Invoke(!meToggle.isOn);
        }
        else 
        {
            if(autoClick) meButton.onClick.Invoke();
        }
            if(returnToParent) ReturnMeToParent();
    }
    void Start()
        {
            meButton = gameObject.GetComponent<Button>();
            // A missing Button or Toggle switches off the matching auto action, so OnSelect does
            // not invoke it.
            if(meButton == null) { autoClick = false;}

            meToggle = gameObject.GetComponent<Toggle>();
            if(meToggle == null) {autoToggle = false;}
        }
    void ReturnMeToParent()
    {
        StartCoroutine(ParentWait());
    }
    IEnumerator ParentWait()
    {
        // Waiting one frame moves the selection outside the current OnSelect callback.
        yield return null;
        if(multiEventSystem != null)
        {
            multiEventSystem.SetSelectedGameObject(parent.gameObject);
        }
        else{
            parent.Select();
        }
    }
}
