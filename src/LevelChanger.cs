using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GalteTra.LSAssets.Scripts.LevelManagement
{
    /// <summary>
    /// Sits on the level transition prefab. Keeps itself across the load, fades out, loads the scene
    /// (through the LoadingManager when there is one), fades in and removes itself.
    /// </summary>
    public class LevelChanger : MonoBehaviour
    {
        public delegate void LevelChangeEvent();

        /// <summary>
        /// Raised once the new scene is the active one.
        /// </summary>
        public event LevelChangeEvent TransitionChangedScene;

        /// <summary>
        /// Raised just before the current level is unloaded.
        /// </summary>
        public static event LevelChangeEvent DeloadingLevel;

        public string fadeOutTrigger = "FadeOut";
        public string fadeInTrigger = "FadeIn";

        /// <summary>
        /// The delay is the fade-out time before the load, and the fade-in time after it, in real
        /// time so a paused game still changes scene.
        /// </summary>
        public void StartTransition(string scene, float delay = 1f)
        {
            DontDestroyOnLoad(gameObject);
            StartCoroutine(Transition(scene, delay));
        }

        /// <summary>
        /// The form a button's click calls, with the scene alone.
        /// </summary>
        public void StartTransition(string scene)
        {
            StartTransition(scene, 1f);
        }

        IEnumerator Transition(string scene, float delay)
        {
            Animator fade = GetComponent<Animator>();
            if (fade != null) fade.SetTrigger(fadeOutTrigger);
            yield return new WaitForSecondsRealtime(delay);

            DeloadingLevel?.Invoke();
            if (LoadingManager.instance != null)
            {
                LoadingManager.instance.LoadScene(scene);
            }
            else
            {
                SceneManager.LoadScene(scene);
            }

            // The load happens at the end of the frame, so the check starts on the next one.
            yield return null;
            yield return new WaitUntil(() => SceneManager.GetActiveScene().name == scene);
            TransitionChangedScene?.Invoke();

            if (fade != null) fade.SetTrigger(fadeInTrigger);
            yield return new WaitForSecondsRealtime(delay);
            Destroy(gameObject);
        }
    }
}
