// Stands in for the engine's built-in components (renderers, cameras, colliders, animation, sound): they keep their state, nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material _material;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        public Material material
        {
            get
            {
                if (_material == null) _material = sharedMaterial != null ? (Material)Instantiate(sharedMaterial) : new Material(Shader.Find(""));
                return _material;
            }
            set { _material = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Collider2D : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float depth { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }

        public static Camera main
        {
            get
            {
                foreach (Object o in Scene.FindAll(typeof(Camera)))
                    if (((Camera)o).tag == "MainCamera") return (Camera)o;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Object> all = Scene.FindAll(typeof(Camera));
                return all.ConvertAll(o => (Camera)o).ToArray();
            }
        }

        // There is no renderer to replace shaders in.
        public void SetReplacementShader(Shader shader, string replacementTag) { }

        // Half the view's height at distance z, orthographic or perspective.
        private float HalfHeight(float z) { return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f); }

        private float Aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z), w = h * Aspect;
            Vector3 local = new Vector3((v.x - 0.5f) * 2f * w, (v.y - 0.5f) * 2f * h, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(local.z), w = h * Aspect;
            return new Vector3(local.x / (2f * w) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            return ViewportToWorldPoint(new Vector3((s.x - rect.x * Screen.width) / pixelWidth, (s.y - rect.y * Screen.height) / pixelHeight, s.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth + rect.x * Screen.width, v.y * pixelHeight + rect.y * Screen.height, v.z);
        }
    }

    public class Animation : Behaviour
    {
        // Nothing is animated: there is no clip to play.
        public bool Play() { return false; }
        public bool Play(string animation) { return false; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, int> _integers = new Dictionary<string, int>();
        [SerializeField] private RuntimeAnimatorController m_Controller;
        private RuntimeAnimatorController.State _state;
        private float _time;

        /// <summary>
        /// Any name is kept, where Unity warns of a parameter the controller lacks.
        /// </summary>
        public void SetInteger(string name, int value) { _integers[name] = value; }

        // With no controller there is no state, so no state has a name; else the first is current until the first step.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // layerIndex is ignored, where Unity keeps a current state for each layer.
            if (_state == null && m_Controller != null && m_Controller.m_States != null && m_Controller.m_States.Count > 0) Enter(m_Controller.m_States[0]);
            return new AnimatorStateInfo(_state == null ? null : _state.m_Name);
        }

        // The animation step of every playing animator, after Update and its coroutines, before LateUpdate.
        internal static void StepAll(float deltaTime)
        {
            foreach (Object o in Scene.FindAll(typeof(Animator)))
                if (o) ((Animator)o).Step(deltaTime);
        }

        // The controller's first state is the one every other state leaves to: from it, the state whose value
        // the parameter holds starts; a looping state lasts while its value is set, another plays to its end
        // (and then leaves, or stays if it does not exit). The clip's events go to the object's scripts as the
        // clip passes their time.
        private void Step(float deltaTime)
        {
            if (m_Controller == null || m_Controller.m_States == null || m_Controller.m_States.Count == 0) return;
            RuntimeAnimatorController.State first = m_Controller.m_States[0];
            int value;
            _integers.TryGetValue(m_Controller.m_Parameter ?? "", out value);
            if (_state == null) Enter(first);
            // Unity follows the controller's transitions and their conditions; here a state is
            // picked only by its value matching the parameter.
            if (_state == first && value != first.m_Value)
            {
                RuntimeAnimatorController.State next = m_Controller.m_States.Find(s => s.m_Value == value);
                if (next != null) Enter(next);
            }
            else if (_state != first && _state.m_Loop && value != _state.m_Value) Enter(first);
            RuntimeAnimatorController.State playing = _state;
            float from = _time;
            _time += deltaTime;
            if (playing.m_Events != null)
                foreach (AnimationEvent e in playing.m_Events)
                    if (e.time >= from && e.time < _time && _state == playing)
                        gameObject.SendMessage(e.functionName, e.floatParameter, SendMessageOptions.DontRequireReceiver);
            if (_state != playing) return;
            if (playing.m_Loop && playing.m_Length > 0f) _time %= playing.m_Length;
            else if (!playing.m_Loop && playing.m_Exit && _time >= playing.m_Length) Enter(first);
        }

        private void Enter(RuntimeAnimatorController.State state)
        {
            _state = state;
            _time = 0f;
        }
    }

    /// <summary>
    /// An animator controller: the name of its integer parameter and its states (Resources/&lt;path&gt;.asset).
    /// </summary>
    public class RuntimeAnimatorController : ScriptableObject
    {
        /// <summary>
        /// Unity's controller derives from Object and holds layers, typed parameters and
        /// transitions; this one holds one integer parameter and a flat list of states.
        /// </summary>
        public string m_Parameter;
        public List<State> m_States;

        [Serializable]
        public class State
        {
            public string m_Name;
            public int m_Value;
            public float m_Length;
            public bool m_Loop;
            public bool m_Exit = true;
            public List<AnimationEvent> m_Events;
        }
    }

    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public float floatParameter;
    }

    public struct AnimatorStateInfo
    {
        private readonly string _name;

        public AnimatorStateInfo(string name) { _name = name; }

        /// <summary>
        /// Only the exact short name matches, where Unity also takes the layer-qualified path.
        /// </summary>
        public bool IsName(string name) { return _name != null && _name == name; }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        // Hermite interpolation between the keys, clamped at both ends.
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                    + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float time { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        // There is no sound device: clips have no length, so nothing stays playing.
        public bool isPlaying { get { return false; } }
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() { }
        public void Pause() { }
        public bool ignoreListenerPause { get; set; }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
