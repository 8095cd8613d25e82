/*
 * Spawns a player's setup menu under the scene object named MainParent and sends that player's UI
 * input to the menu's input module. It destroys itself when the menu raises DisabledControls or is
 * found destroyed.
 */
using System.Collections;
using UnityEngine;

public class SpawnPlayerSetupMenu : MonoBehaviour
{
    public GameObject playerSetupMenuPrefab;

    public UnityEngine.InputSystem.PlayerInput input;

    public PlayerSetupMenuController menuController;

    private void Awake()
    {
        var rootMenu = GameObject.Find("MainParent");
        if (rootMenu != null)
        {
            GameObject menu = Instantiate(playerSetupMenuPrefab, rootMenu.transform);

            // Sends this player's UI navigation to the input module inside the new menu.
            input.uiInputModule = menu.GetComponentInChildren<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
            menuController = menu.GetComponent<PlayerSetupMenuController>();
            menuController.SetPlayerIndex(input.playerIndex);

            menuController.DisabledControls += RemoveSelf;

            StartCoroutine(FailSafeCheck());
        }
    }

    void RemoveSelf()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (menuController == null)
        {
            return;
        }

        menuController.DisabledControls -= RemoveSelf;
    }

    /// <summary>
    /// Polls every three seconds; once the menu has been destroyed, Unity's null check on
    /// menuController is true and this object removes itself.
    /// </summary>
    private IEnumerator FailSafeCheck()
    {
        while (gameObject != null)
        {
            if (menuController == null)
            {
                RemoveSelf();
                yield break;
            }
            yield return new WaitForSeconds(3);
        }
    }
}
