/*
 * Keeps one audio manager alive across scenes and applies the saved music and effects volumes to
 * the mixer on startup.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;
    [SerializeField] AudioMixer mixer;

    public const string MUSIC_KEY = "MusicVolume";
    public const string SFX_KEY = "SFXVolume";

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        LoadVolume();
    }

    void LoadVolume()
    {
        float music = PlayerPrefs.GetFloat(MUSIC_KEY, 1f);
        float sfx = PlayerPrefs.GetFloat(SFX_KEY, 1f);

        // Saved volumes are linear gains that default to 1; 20·log10 turns them into decibels, so
        // 1 gives 0 dB and 0.5 about -6 dB. The mixer parameters share the preference key names.
        mixer.SetFloat(MUSIC_KEY, Mathf.Log10(music) * 20);
        mixer.SetFloat(SFX_KEY, Mathf.Log10(sfx) * 20);
    }
}
