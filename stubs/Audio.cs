// Stand-in for Unity's audio: AudioClip (a length, no samples), AudioSource (a play clock in real
// time) and UnityEngine.Audio's AudioMixer and AudioMixerGroup (stored values). Nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] Audio.AudioMixerGroup m_Output;
        bool playing;
        float playTime;
        readonly List<(AudioClip clip, float left)> oneShots = new List<(AudioClip, float)>();

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float volume { get => m_Volume; set => m_Volume = value; }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get => m_Output; set => m_Output = value; }
        public bool isPlaying => playing || oneShots.Count > 0;

        public float time
        {
            get => playTime;
            set => playTime = m_Clip is null ? 0f : Mathf.Clamp(value, 0f, m_Clip.length);
        }

        public void Play()
        {
            playTime = 0f;
            playing = m_Clip is not null;
        }

        /// <summary>
        /// The volumeScale argument is ignored here, whereas Unity scales the one-shot's volume by
        /// it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip is not null) oneShots.Add((clip, clip.length));
            lastOneShot = clip;
        }

        /// <summary>For the host: the clip last given to PlayOneShot.</summary>
        internal AudioClip lastOneShot;

        void Update()
        {
            float dt = Time.unscaledDeltaTime * m_Pitch;
            for (int i = oneShots.Count - 1; i >= 0; i--)
            {
                var s = oneShots[i];
                if (s.left - dt <= 0f) oneShots.RemoveAt(i);
                else oneShots[i] = (s.clip, s.left - dt);
            }
            if (!playing || m_Clip is null) return;
            playTime += dt;
            if (playTime < m_Clip.length) return;
            if (m_Loop) playTime -= m_Clip.length;
            else
            {
                playTime = 0f;
                playing = false;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Any name is stored and true is returned, while Unity's mixer returns false for a name
        /// that is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
