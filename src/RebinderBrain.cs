using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Rebinds one player's Movement parts, Attack and Jump for that player's control scheme, one binding
/// at a time: each is shown on the message and takes the next control the player presses.
/// </summary>
public class RebinderBrain : MonoBehaviour
{
    public RebinderMessage message;

    public delegate void RebindEvent(InputActionAsset asset);
    public event RebindEvent RebindFinished;

    private PlayerInput player;
    private readonly Queue<KeyValuePair<InputAction, int>> pending = new Queue<KeyValuePair<InputAction, int>>();

    public void BeginRebinding(PlayerInput playerInput)
    {
        player = playerInput;
        pending.Clear();
        InputBinding mask = InputBinding.MaskByGroup(player.currentControlScheme);

        // A composite Movement binding is rebound part by part; a single stick binding as a whole.
        InputAction movement = player.actions.FindAction("Movement");
        for (int i = 0; i < movement.bindings.Count; i++)
        {
            if (movement.bindings[i].isPartOfComposite && movement.bindings[i].Matches(mask))
            {
                pending.Enqueue(new KeyValuePair<InputAction, int>(movement, i));
            }
        }
        if (pending.Count == 0)
        {
            pending.Enqueue(new KeyValuePair<InputAction, int>(movement, movement.GetBindingIndex(mask)));
        }
        foreach (string actionName in new[] { "Attack", "Jump" })
        {
            InputAction action = player.actions.FindAction(actionName);
            pending.Enqueue(new KeyValuePair<InputAction, int>(action, action.GetBindingIndex(mask)));
        }
        RebindNext();
    }

    void RebindNext()
    {
        if (pending.Count == 0)
        {
            RebindFinished?.Invoke(player.actions);
            return;
        }
        var next = pending.Dequeue();
        InputAction action = next.Key;
        message.SetMessage(action.bindings[next.Value]);

        // An action cannot be rebound while enabled; it is switched back on once the control is taken.
        action.Disable();
        var operation = action.PerformInteractiveRebinding(next.Value).WithControlsExcluding("<Mouse>");
        foreach (InputDevice device in player.devices)
        {
            operation.WithControlsHavingToMatchPath("<" + device.layout + ">");
        }
        operation.OnComplete(done =>
        {
            done.Dispose();
            action.Enable();
            RebindNext();
        }).Start();
    }
}
