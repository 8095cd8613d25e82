/*
 * Builds the game's input actions in code: a fresh InputActionAsset holding a Player map and a UI
 * map, with bindings for four shared-keyboard control schemes and one gamepad scheme. Every
 * binding carries its scheme name as its group, so masking by a player's current scheme, as
 * RebinderBrain does, leaves only that player's keys. Movement and UI Move get one 2D-vector
 * composite per keyboard scheme, which RebinderBrain rebinds part by part, but on a gamepad a
 * single left-stick binding.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as generated from the actions file: map Player (Movement, Attack, Jump,
/// Pause, Look) and map UI (Move, Point), with one control scheme per shared-keyboard player and one
/// for gamepads.
/// </summary>
public class TGCB
{
    public InputActionAsset asset { get; }

    /// <summary>
    /// Movement up, down, left, right, then Attack, Jump and Pause for each keyboard scheme.
    /// </summary>
    static readonly string[][] keyboardSchemes =
    {
        new[] { "Keyboard&Mouse", "w", "s", "a", "d", "f", "space", "escape" },
        new[] { "Keyboard&MouseRight", "upArrow", "downArrow", "leftArrow", "rightArrow", "rightCtrl", "rightShift", "backspace" },
        new[] { "Keyboard&MouseLeft2", "i", "k", "j", "l", "u", "o", "p" },
        new[] { "Keyboard&MouseRight2", "numpad8", "numpad5", "numpad4", "numpad6", "numpad7", "numpad9", "numpadPlus" }
    };

    public TGCB()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "TGCB";

        InputActionMap player = asset.AddActionMap("Player");
        InputAction movement = player.AddAction("Movement", InputActionType.Value);
        InputAction attack = player.AddAction("Attack", InputActionType.Button);
        InputAction jump = player.AddAction("Jump", InputActionType.Button);
        InputAction pause = player.AddAction("Pause", InputActionType.Button);
        InputAction look = player.AddAction("Look", InputActionType.Value);

        InputActionMap ui = asset.AddActionMap("UI");
        InputAction move = ui.AddAction("Move", InputActionType.Value);
        // Point is bound for the first keyboard scheme only, so the other schemes get no pointer
        // position.
        ui.AddAction("Point", InputActionType.Value).AddBinding("<Mouse>/position", groups: "Keyboard&Mouse");

        foreach (string[] keys in keyboardSchemes)
        {
            // Element 0 is the scheme name and also the binding group, so each row needs eight
            // entries in this order; row two, for example, binds Attack to <Keyboard>/rightCtrl in
            // group Keyboard&MouseRight.
            string scheme = keys[0];
            foreach (InputAction vector in new[] { movement, move })
            {
                vector.AddCompositeBinding("2DVector")
                    .With("Up", "<Keyboard>/" + keys[1], scheme)
                    .With("Down", "<Keyboard>/" + keys[2], scheme)
                    .With("Left", "<Keyboard>/" + keys[3], scheme)
                    .With("Right", "<Keyboard>/" + keys[4], scheme);
            }
            attack.AddBinding("<Keyboard>/" + keys[5], groups: scheme);
            jump.AddBinding("<Keyboard>/" + keys[6], groups: scheme);
            pause.AddBinding("<Keyboard>/" + keys[7], groups: scheme);
            asset.AddControlScheme(scheme).WithRequiredDevice("<Keyboard>");
        }

        movement.AddBinding("<Gamepad>/leftStick", groups: "Gamepad");
        move.AddBinding("<Gamepad>/leftStick", groups: "Gamepad");
        attack.AddBinding("<Gamepad>/buttonWest", groups: "Gamepad");
        jump.AddBinding("<Gamepad>/buttonSouth", groups: "Gamepad");
        pause.AddBinding("<Gamepad>/start", groups: "Gamepad");
        // Look has a gamepad binding only.
        look.AddBinding("<Gamepad>/rightStick", groups: "Gamepad");
        asset.AddControlScheme("Gamepad").WithRequiredDevice("<Gamepad>");
    }
}
