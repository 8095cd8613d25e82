// Stand-in for Unity's rendering and animation parts: Renderer, MeshRenderer, SkinnedMeshRenderer,
// MeshFilter, Mesh, Material, Shader, Texture2D, Sprite, Camera, CanvasGroup, ParticleSystem and
// Animator. Nothing is drawn: they hold the values the scripts set, and the Animator keeps its
// parameters and one state clock.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader of that name in this stub; Unity returns null when no shader
        /// of that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored, so this stub's texture keeps no size, unlike Unity's.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture?.name ?? "" };
    }

    public class Mesh : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            foreach (var t in source.textures) textures[t.Key] = t.Value;
            foreach (var o in source.offsets) offsets[o.Key] = o.Value;
            keywords.UnionWith(source.keywords);
        }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var o) ? o : Vector2.zero;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);

        internal override Object CloneObject() => new Material(this);
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        bool instanced;

        /// <summary>As in Unity, reading material or materials gives this renderer its own copies first.</summary>
        public Material material
        {
            get { Instance(); return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                instanced = true;
            }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); instanced = true; }
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }

        void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] is not null) m_Materials[i] = new Material(m_Materials[i]);
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }

        /// <summary>The first enabled, active camera tagged MainCamera.</summary>
        public static Camera main => Engine.components.OfType<Camera>()
            .FirstOrDefault(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }

    public class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying => playing;
        /// <summary>
        /// Playing stays on until Stop in this stub; a non-looping Unity system stops by itself
        /// when its duration ends.
        /// </summary>
        public void Play() => playing = true;
        public void Stop() => playing = false;
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool loop { get; internal set; }
    }

    public class Animator : Behaviour
    {
        const float StateLength = 1f;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();
        float stateTime;
        bool looping = true;

        /// <summary>
        /// Here a trigger only restarts the one state clock as a non-looping state and is never
        /// used up, unlike Unity, where a transition that uses a trigger resets it and states
        /// follow the controller.
        /// </summary>
        public void SetTrigger(string name)
        {
            triggers.Add(name);
            stateTime = 0f;
            looping = false;
            lastTrigger = name;
        }
        public void ResetTrigger(string name) => triggers.Remove(name);
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;

        /// <summary>For the host: whether a trigger is set and not reset, and the last one set.</summary>
        internal bool IsTriggerSet(string name) => triggers.Contains(name);
        internal string lastTrigger;

        /// <summary>
        /// The layer index is ignored and every state lasts one second, so normalizedTime is the
        /// seconds since the last trigger or enable.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { normalizedTime = stateTime / StateLength, length = StateLength, loop = looping };

        void Update() => stateTime += Time.deltaTime;

        /// <summary>Activated again, it starts from its looping entry state (MenuButtonBehaviour's panels).</summary>
        void OnEnable() => (stateTime, looping) = (0f, true);
    }
}
