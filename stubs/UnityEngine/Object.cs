// A plain stand-in of the Unity engine: objects, components and transforms.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Object {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Copies a prefab, its tag, active state, scale and components, into the scene.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            // Unlike Unity, whose Instantiate takes any Object and copies a component's whole
            // object, this cast throws InvalidCastException unless original is a GameObject.
            GameObject source = (GameObject)(Object)original;
            // The copy keeps the source's name, where Unity appends "(Clone)".
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.SetActive(source.activeSelf);
            // Only the object's own components are copied, while Unity also copies every child
            // object.
            foreach (Component component in source.components) {
                copy.attach(component.copy());
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.localScale = source.transform.localScale;
            return (T)(Object)copy;
        }

        public static void Destroy(Object obj) {
            Engine.destroy(obj);
        }

        public static void Destroy(Object obj, float t) {
            Engine.destroyAt(obj, Time.time + t);
        }

        private static bool isNull(Object o) {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        // A destroyed object compares equal to null, as in Unity.
        public static implicit operator bool(Object o) { return !isNull(o); }
        public static bool operator ==(Object a, Object b) { return isNull(a) || isNull(b) ? isNull(a) && isNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o && this == o; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal virtual Component copy() { return (Component)MemberwiseClone(); }
    }

    public class Behaviour : Component {
    }

    public class MonoBehaviour : Behaviour {
        internal bool started;
    }

    public class GameObject : Object {
        public string tag = "Untagged";
        private bool active = true;
        private readonly bool inScene;
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }

        /// <summary>
        /// A prefab stays out of the scene: it is neither found, updated nor removed with the scene.
        /// </summary>
        public GameObject(string name = "GameObject", bool prefab = false) {
            this.name = name;
            transform = new Transform { gameObject = this };
            inScene = !prefab;
            if (inScene) {
                Engine.objects.Add(this);
            }
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>
        /// Only the flag changes here, while Unity also calls OnEnable or OnDisable on the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public T GetComponent<T>() {
            foreach (Component component in components) {
                if (component is T found) {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>() {
            return components.OfType<T>().ToArray();
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            attach(component);
            return component;
        }

        internal void attach(Component component) {
            component.gameObject = this;
            components.Add(component);
            if (inScene && component is MonoBehaviour behaviour) {
                Engine.behaviours.Add(behaviour);
            }
        }

        public static GameObject FindGameObjectWithTag(string tag) {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, and null from
        /// FindGameObjectWithTag, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) {
            return Engine.objects.FindAll(o => o.tag == tag && o.activeInHierarchy).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type) {
            GameObject primitive = new GameObject(type.ToString());
            // Only a Renderer is added, where Unity's primitives also get a mesh filter and a
            // collider.
            primitive.AddComponent<Renderer>();
            return primitive;
        }
    }

    /// <summary>
    /// Local position and rotation under a parent; the parent's scale is not applied.
    /// </summary>
    public class Transform : Component, IEnumerable {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent {
            get { return parentTransform; }
            set {
                Vector3 p = position;
                Quaternion r = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }

        /// <summary>
        /// The children, in the order they were given this parent.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void Rotate(Vector3 eulers) {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        public void Rotate(Vector3 axis, float angle) {
            localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        public void LookAt(Transform target) {
            LookAt(target.position);
        }

        public void LookAt(Vector3 point) {
            if ((point - position).magnitude > 0) {
                rotation = Quaternion.LookRotation(point - position);
            }
        }
    }
}
