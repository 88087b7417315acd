// A plain stand-in of the Unity engine: the built-in components, blank where Unity draws, animates or
// plays sound, and the Android bridge that the full-screen ad goes through, which only logs the call.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Camera : Behaviour {
        public const int width = 1280, height = 720;
        private static Camera cached;
        public float nearClipPlane = 0.3f;
        public float fieldOfView = 60f;

        /// <summary>
        /// The first camera of an active object tagged MainCamera.
        /// </summary>
        public static Camera main {
            get {
                if (cached == null || !cached.gameObject.activeInHierarchy || cached.gameObject.tag != "MainCamera") {
                    GameObject camera = Engine.objects.Find(o => o.tag == "MainCamera" && o.activeInHierarchy && o.GetComponent<Camera>() != null);
                    cached = camera?.GetComponent<Camera>();
                }
                return cached;
            }
        }

        public int pixelHeight { get { return height; } }

        /// <summary>
        /// The point at depth z in front of the camera, through a perspective of fieldOfView degrees.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) {
            float h = position.z * (float)Math.Tan(fieldOfView * Math.PI / 360);
            float w = h * width / height;
            Vector3 local = new Vector3((position.x / width * 2 - 1) * w, (position.y / height * 2 - 1) * h, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    /// <summary>
    /// Keeps its parameters and the state name that the scene gives it; nothing is animated.
    /// </summary>
    public class Animator : Behaviour {
        public float speed = 1f;
        public string state = "";
        private Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public int GetInteger(string name) { return parameters.TryGetValue(name, out object v) ? (int)v : 0; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { name = state }; }

        internal override Component copy() {
            Animator animator = (Animator)base.copy();
            animator.parameters = new Dictionary<string, object>(parameters);
            return animator;
        }
    }

    public struct AnimatorStateInfo {
        internal string name;

        public bool IsName(string name) { return this.name == name; }
    }

    /// <summary>
    /// A clip is only its name.
    /// </summary>
    public class AudioClip : Object {
        public AudioClip(string name) { this.name = name; }
    }

    /// <summary>
    /// Plays nothing aloud: it only tells whether it is playing.
    /// </summary>
    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public class ParticleSystem : Component {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Material : Object {
    }

    public class Renderer : Component {
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows = true;
        public Material material;
    }

    public enum PrimitiveType { Sphere }

    public class AndroidJavaObject : IDisposable {
        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void Call(string methodName, params object[] args) {
            Debug.Log("AndroidJavaObject.Call " + className + " " + methodName);
        }

        // holds no native reference to release
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string fieldName) {
            return (T)(object)new AndroidJavaObject(className + "." + fieldName);
        }
    }
}

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.UI {
    public class Text : Behaviour {
        public string text = "";
    }

    public class Image : Behaviour {
    }
}
