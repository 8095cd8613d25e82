using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(PlayerInput))]
public class PlayerInputReceiver : MonoBehaviour
{
    #region Variables

    [Header("Player Inputs Var")]
    [SerializeField] PlayerConfiguration playerConfig; // Access to device information and id.
    [SerializeField] MeshRenderer playerMesh;
    [SerializeField] TGCB controls;

    [Header("Player Abilities Var")]
    public AbsPlayerAbility moveAction;       // Take input from 1 or 2d responding axes (WASD,DPad, Left Stick)     V2(X,Y)
    public AbsPlayerAbility jumpAction;       // Take input from binary input axes (Space, A-Button, ...)             Strength(float)
    public AbsPlayerAbility attackAction;       // Take input from binary input axes (Space, A-Button, ...)             ButtonPressCounter(int)
    public AbsPlayerAbility lookAction;       // Take the movement axes to turn the player                            V2(X,Y)

    private int myId = -1;                      // Player id passed along with the control events.

    public PlayerInput input;
    #endregion

    #region Device Control Lost/Regained/Paused Behviour

    public delegate void PlayerControlEvent(int player);                            // Delegate for regaining and losing control events

    public static PlayerControlEvent PlayerLostControl;                             // Player lost control, so provide all players with device info
    public static PlayerControlEvent PlayerRegainedControl;                         // Player regained control, so provide all players with device info
    public static PlayerControlEvent PlayerPauses;                                  // Player has paused, pass them to the pause menu so we can know who hit pause.
    public void InitializePlayer(PlayerConfiguration pc)
    {
        playerConfig = pc;
        // Only the first paired device is remembered; later device checks compare against it.
        knownDevice = pc.devices[0];
        InitializePlayer();
    }

    public void InitializePlayer()
    {
        myId = PlayerSpawner.FindMyPlayersId(this.gameObject);
        Debug.Log("Controller Initialized: " + myId);
    }

    #endregion

    #region Player Abilities and Controls

    private void OnJump()
    {
        // Jump input is dropped outside an active round or while jumping is disabled for this
        // player.
        if (!Timer.gameActive || ! abilities.canJump) return;                   // if no game is active ignore changing input
        jumpAction?.ReceiveInput(1f);                                           // Simulate player pressing the jump action once.
    }

    private void OnAttack()
    {
        if (!Timer.gameActive || !abilities.canAttack) return;                   // if no game is active ignore changing input
        attackAction?.ReceiveInput(0);
    }

    private void OnMovement(InputValue value)
    {
        // Looking still follows the stick when movement is disabled, so a player can turn while
        // held in place.
        if(abilities.canLook) lookAction?.ReceiveInput(value.Get<Vector2>());

        if (!abilities.canMove)
        {
            // Sending zero rather than returning stops a player who was moving when canMove turned
            // off.
            moveAction?.ReceiveInput(Vector2.zero);
            return;
        }
        moveAction?.ReceiveInput(value.Get<Vector2>());
    }

    private void OnPause()
    {
        PlayerPauses?.Invoke(myId);
    }

    private void OnLook(InputValue value)
    {
        
    }

    #endregion

    #region Input Change Behaviour

    bool lockControlChecks = false;
    InputDevice knownDevice = null;

    void UnlockControlChecks()
    {
        lockControlChecks = false;
    }

    void LockDeviceMods()
    {
        lockControlChecks = true;
        Invoke("UnlockControlChecks", 1);
    }

    private void OnDeviceLost(PlayerInput pi)
    {
        PlayerLostControl?.Invoke(myId);
    }

    private void OnDeviceRegained(PlayerInput pi)
    {
        PlayerRegainedControl?.Invoke(myId);
    }

    private void OnControlsChanged(PlayerInput pi)
    {
        // Further control changes within one second are ignored, so a burst of events from one
        // unplug or replug is handled once.
        if (lockControlChecks) return;
        else LockDeviceMods();
        if (pi.devices.Count == 0)                                              // No device is paired with this player.
        {
            if(pi.hasMissingRequiredDevices && knownDevice != null)             // A required device is missing and we know which one we had.
            {
                try
                {
                    Debug.Log("Attempting to catch device: " + knownDevice.displayName);
                    // This can throw if the device cannot be paired; the catch leaves the device
                    // list empty so the check below reports lost control.
                    pi.SwitchCurrentControlScheme(playerConfig.playerControlScheme, knownDevice);    // Try switching back to known device, this is in place to
                }                                                               // deal with unfortunate circumstances where unity fires the event
                catch                                                           // before the player has had a chance to check the controller.
                {
                    Debug.Log("Failed to retrieve device due to an error: " + knownDevice.displayName);
                }
            }
            if (pi.devices.Count == 0)                                          // Unchanged after 'correction attempt'
            {
                Debug.Log("Lost control because reconnect failed");
                PlayerLostControl?.Invoke(myId);
                return;
            }
        }
        // Only the first paired device is compared, so a player with several devices counts as
        // regained only when the first one is the known device.
        if (pi.devices[0] == knownDevice)                                       // A device is paired, and it's our device.
        {
            Debug.Log("Matched Control with a known device.");
            PlayerRegainedControl?.Invoke(myId);
        }
        else                                                                    // A device is paired, but it's not our known device.
        {
            Debug.Log("Control Change lost known device");
            PlayerLostControl?.Invoke(myId);
        }
    }

    #endregion

    public PlayerAbilityToggles abilities = new PlayerAbilityToggles
    {
        canJump = true, canAttack = true, canMove = true, movementMult = 1, canLook = true
    };

    [System.Serializable]
    public struct PlayerAbilityToggles
    {
        public bool canJump;
        public bool canAttack;
        public bool canMove;
        public float movementMult;
        public bool canLook;
    }
}
