// A plain stand-in of the Unity engine: the frame loop a host drives, time, input, saved preferences,
// the log and scene loading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
    /// <summary>
    /// The host's side of the engine: the scene's objects and one frame at a time.
    /// </summary>
    public static class Engine {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> delayed = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static bool inFrame;

        public static IReadOnlyList<GameObject> sceneObjects { get { return objects; } }

        /// <summary>
        /// One frame: due delayed destroys, then every Start not yet run, then every Update, each in
        /// the order the components were added, on active objects only.
        /// </summary>
        public static void frame() {
            Time.time += Time.deltaTime;
            foreach (KeyValuePair<Object, float> due in delayed.FindAll(d => d.Value <= Time.time)) {
                delayed.Remove(due);
                destroy(due.Key);
            }
            MonoBehaviour[] current = behaviours.ToArray();
            inFrame = true;
            try {
                foreach (MonoBehaviour behaviour in current) {
                    if (!behaviour.started && isLive(behaviour)) {
                        behaviour.started = true;
                        call(behaviour, "Start");
                    }
                }
                foreach (MonoBehaviour behaviour in current) {
                    if (behaviour.started && isLive(behaviour)) {
                        call(behaviour, "Update");
                    }
                }
            } finally {
                inFrame = false;
                Input.endFrame();
                behaviours.RemoveAll(b => b.destroyed);
            }
            SceneManagement.SceneManager.loadPending();
        }

        private static bool isLive(MonoBehaviour behaviour) {
            return !behaviour.destroyed && behaviour.gameObject.activeInHierarchy;
        }

        private static void call(MonoBehaviour behaviour, string name) {
            string key = behaviour.GetType().FullName + "." + name;
            if (!methods.TryGetValue(key, out MethodInfo method)) {
                method = behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                methods[key] = method;
            }
            try {
                method?.Invoke(behaviour, null);
            } catch (TargetInvocationException e) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void destroy(Object obj) {
            if (obj is GameObject gameObject) {
                foreach (Transform child in gameObject.transform.children.ToArray()) {
                    destroy(child.gameObject);
                }
                gameObject.components.ForEach(c => c.destroyed = true);
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                objects.Remove(gameObject);
            }
            if (!ReferenceEquals(obj, null)) {
                obj.destroyed = true;
            }
        }

        internal static void destroyAt(Object obj, float time) {
            delayed.Add(new KeyValuePair<Object, float>(obj, time));
        }

        internal static void clear() {
            foreach (GameObject gameObject in objects.ToArray()) {
                destroy(gameObject);
            }
            behaviours.Clear();
            delayed.Clear();
        }
    }

    public static class Time {
        public static float time { get; internal set; }
        public static float deltaTime { get { return 1f / 60f; } }
    }

    public enum KeyCode { UpArrow, DownArrow, LeftArrow, RightArrow, Z, X }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>
    /// Keys, one finger and the accelerometer, as the host sets them.
    /// </summary>
    public static class Input {
        private static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly Queue<Touch> touches = new Queue<Touch>();

        public static Vector3 acceleration { get; set; }
        public static int touchCount { get { return touches.Count > 0 ? 1 : 0; } }

        public static bool GetKey(KeyCode key) { return held.TryGetValue(key, out int frames) && frames > 0; }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        public static Touch GetTouch(int index) { return touches.Peek(); }

        /// <summary>
        /// Holds a key for the next frames; it counts as pressed down on the first of them.
        /// </summary>
        public static void hold(KeyCode key, int frames) {
            if (!GetKey(key)) {
                pressed.Add(key);
            }
            held[key] = frames;
        }

        /// <summary>
        /// One finger touches at the centre of the screen, moves by delta and lifts, a frame each.
        /// </summary>
        public static void swipe(Vector2 delta) {
            Vector2 start = new Vector2(Camera.width / 2, Camera.height / 2);
            Vector2 end = new Vector2(start.x + delta.x, start.y + delta.y);
            touches.Enqueue(new Touch { phase = TouchPhase.Began, position = start });
            touches.Enqueue(new Touch { phase = TouchPhase.Moved, position = end });
            touches.Enqueue(new Touch { phase = TouchPhase.Ended, position = end });
        }

        internal static void endFrame() {
            pressed.Clear();
            foreach (KeyCode key in held.Keys.ToArray()) {
                held[key]--;
            }
            if (touches.Count > 0) {
                touches.Dequeue();
            }
        }
    }

    /// <summary>
    /// Kept in a plain text file, one key=value a line: the file that PLAYERPREFS names, else
    /// playerprefs.txt in the working folder. A new file name is read afresh.
    /// </summary>
    public static class PlayerPrefs {
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        private static string path { get { return Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "playerprefs.txt"; } }

        private static Dictionary<string, string> prefs {
            get {
                if (values == null || loadedFrom != path) {
                    loadedFrom = path;
                    values = new Dictionary<string, string>();
                    if (File.Exists(path)) {
                        foreach (string line in File.ReadAllLines(path).Where(l => l.Contains('='))) {
                            values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                        }
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue) {
            return prefs.TryGetValue(key, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { prefs[key] = value.ToString(CultureInfo.InvariantCulture); }

        public static string GetString(string key, string defaultValue) {
            return prefs.TryGetValue(key, out string s) ? s : defaultValue;
        }

        public static void SetString(string key, string value) { prefs[key] = value; }

        public static void Save() {
            File.WriteAllLines(path, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
    }
}

namespace UnityEngine.SceneManagement {
    /// <summary>
    /// Scenes are built by the host's code, registered under their names.
    /// </summary>
    public static class SceneManager {
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static string pending;

        public static string current { get; private set; }

        public static void register(string name, Action build) { scenes[name] = build; }

        /// <summary>
        /// Removes the current scene's objects and builds the named one; during a frame, at its end.
        /// </summary>
        public static void LoadScene(string name) {
            pending = name;
            if (!Engine.inFrame) {
                loadPending();
            }
        }

        internal static void loadPending() {
            if (pending == null) {
                return;
            }
            string name = pending;
            pending = null;
            Engine.clear();
            current = name;
            scenes[name]();
        }
    }
}
