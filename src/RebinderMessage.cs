/*
 * Shows a binding's action name in one text field and its effective control path, without the
 * device name, in another.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class RebinderMessage : MonoBehaviour
{
    public TextMeshProUGUI target;
    public TextMeshProUGUI errorInput;

    public void SetMessage(InputBinding bind)
    {
        target.text = bind.action;
        errorInput.text = InputControlPath.ToHumanReadableString(bind.effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);
    }
}
