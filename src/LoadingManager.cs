using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.InputSystem;
using GalteTra.LSAssets.Scripts.LevelManagement;

/// <summary>
/// Handles the homemade Loading-Scene for asynchronous scene loading.
/// Makes loading a scene with a set minimum loading time possible.
/// </summary>
public class LoadingManager : MonoBehaviour
{

    public static LoadingManager instance;
    public float minLoadTime;
    private string targetScene;

    private void Awake()
    {
        // Save these transitional scene across scene changes, even for MAINMENU as when PLAY is hit, the game must also transition.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Initates the coroutine to load the sceneName.
    /// </summary>
    /// <param name="sceneName"></param>
    public void LoadScene(string sceneName)
    {
        // Stored in a field because the coroutine reads the name when it starts; starting a second
        // load overwrites it.
        targetScene = sceneName;

        StartCoroutine(LoadingScreenRoutine());
    }

    /// <summary>
    /// This method is the only coroutine and functions with a while bool to wait asynchronously on load.
    /// This method allows for a minimum load time to necessarily exist.
    /// </summary>
    /// <returns></returns>
    private IEnumerator LoadingScreenRoutine()
    {
        AsyncOperation op = SceneManager.LoadSceneAsync(targetScene);
        op.allowSceneActivation = false;
        float elapsedLoadTime = 0;

        // Time spent loading counts toward the minimum, so the second loop only fills whatever
        // time remains. With activation held, progress stops at 0.9 and isDone stays false.
        while (op.progress < 0.9f)
        {
            // deltaTime is scaled, so with timeScale 0 the minimum load time would never be
            // reached.
            elapsedLoadTime += Time.deltaTime;
            yield return null;
        }

        // With minLoadTime 2 and a load of 0.5 seconds, this waits about 1.5 more seconds before
        // the new scene is let in.
        while (elapsedLoadTime < minLoadTime)
        {
            elapsedLoadTime += Time.deltaTime;
            yield return null;
        }
        op.allowSceneActivation = true;
    }
}
