/*
 * Listens for any button on any device. Depending on joiningLogic, a press either joins a player
 * through PlayerInputManager or fires alternativeEvent once. Join and leave callbacks keep
 * ConfigManager's player configurations in step and raise the static PlayerIndexesChanged event.
 * The action and the transferring flag are static, so helpers toggle joining from anywhere, and
 * OnDestroy disposes the action and clears all subscribers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using System.Linq;

public class NewControlFound : MonoBehaviour
{
    public bool joiningLogic = true;
    public GameObject ignore;
    public UnityEvent alternativeEvent;

    public delegate void JoiningEvent();
    public static event JoiningEvent PlayerIndexesChanged;

    public static bool transferring; //This is so I don't have to keep remaking players
    public static InputAction listenGlobally;
    
    void Awake() {
        PlayerSetupMenuController.Keyboards = 0;
        // The binding matches every button on every device; the handlers drop mouse presses.
        listenGlobally = new InputAction(binding: "/*/<button>");
        if(joiningLogic) {
            listenGlobally.performed += CheckJoin;
        }
        else {
            listenGlobally.performed += CustomEvent;
        }
        listenGlobally.Enable();
        transferring = false;

        ConfigManager.instance?.Clear();
    }

    public void HandlePlayerJoin(PlayerInput pi) {
        if(pi.gameObject == ignore) return;

        Debug.Log("Player Joined");
        
        // Adding only a PlayerInput that isn't listed yet keeps repeated join callbacks from
        // creating duplicates.
        if(!ConfigManager.instance.playerConfigs.Any(p => p.Input == pi)) {
            pi.transform.SetParent(transform);
            ConfigManager.instance.playerConfigs.Add(new PlayerConfiguration(pi));
        }
        
        CallNewChangesToIndexes();
    }

    void OnApplicationQuit() {
        transferring = true;
    }

    public void HandlePlayerLeaving(PlayerInput pi) {
        // transferring is set on quit or after alternativeEvent, and while it is set, leave
        // callbacks keep configurations intact.
        if(pi.gameObject == ignore || transferring) {
            return;
        }

        Debug.Log("Player Left" + pi.playerIndex);
        if(ConfigManager.instance.playerConfigs.Any(p => p.Input == pi)) {
            ConfigManager.instance.RequestRemoval(pi);
        }
        CallNewChangesToIndexes();
    }

    public static void CallNewChangesToIndexes() {
        PlayerIndexesChanged?.Invoke();
    }

    public static void DisableJoinFor(float seconds = 1f) {
        listenGlobally.Disable();
        // Re-enabling depends on a scene object named MainParent that carries this component.
        GameObject.Find("MainParent").GetComponent<NewControlFound>().Invoke(nameof(ReEnableJoin), seconds);
    }

    public static void DisableJoin() {
        listenGlobally.Disable();
    }

    public static void EnableJoin() {
        listenGlobally.Enable();
    }

    public void ReEnableJoin() {
        listenGlobally.Enable();
    }

    public void CheckJoin(InputAction.CallbackContext context) {
        if(context.control.device.name.ToLower() == "mouse") return;
        
        // Presses are ignored once the player count reaches the manager's maximum.
        if(PlayerInputManager.instance.playerCount == PlayerInputManager.instance.maxPlayerCount) return;

        PlayerInputManager.instance.JoinPlayerFromActionIfNotAlreadyJoined(context);
    }

    public void CustomEvent(InputAction.CallbackContext context) {
        if(transferring) return;
        
        if(context.control.device.name.ToLower() == "mouse") return;
        
        alternativeEvent?.Invoke();
        // Setting transferring stops later presses from firing the event again.
        transferring = true;
    }

    void OnDestroy() {
        StopListening();
        PlayerIndexesChanged = null;
    }

    static void StopListening() {
        listenGlobally?.Disable();
        listenGlobally?.Dispose();
        listenGlobally = null;
    }
}
