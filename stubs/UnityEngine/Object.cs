// Stand-in for the game engine's object model, written for this project from its callers: objects that
// count as null once destroyed, game objects with components and a transform hierarchy, copies with
// their references remapped, and coroutines. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        string _name;
        internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        public static bool operator ==(Object a, Object b) {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull) {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public static implicit operator bool(Object o) {
            return o != null;
        }

        /// <summary>
        /// This stub uses pure reference equality, so a destroyed object does not Equals null. In
        /// Unity, Equals goes through the same null-and-destroyed check as ==, so a destroyed
        /// object equals null.
        /// </summary>
        public override bool Equals(object other) {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public static void Destroy(Object o) {
            if (o != null) {
                Engine.pendingDestroy.Add(o);
            }
        }

        public static void DestroyImmediate(Object o) {
            Engine.DestroyNow(o);
        }

        public static void DontDestroyOnLoad(Object o) {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go == null) {
                return;
            }
            // This stub keeps any object by moving the root of its whole hierarchy. Unity honours
            // DontDestroyOnLoad only for root game objects or components on them, and warns
            // otherwise.
            GameObject root = go.transform.root.gameObject;
            if (Engine.sceneRoots.Remove(root)) {
                Engine.keptRoots.Add(root);
            }
        }

        public static T Instantiate<T>(T original) where T : Object {
            return (T)Instantiate((Object)original);
        }

        public static Object Instantiate(Object original) {
            return Engine.Copy(original);
        }

        public static T FindObjectOfType<T>() where T : Object {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            return Engine.LiveObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) {
            this.name = name;
            Transform t = new Transform();
            t.gameObject = this;
            components.Add(t);
            Engine.sceneRoots.Add(this);
        }

        public Transform transform {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf {
            get { return active; }
        }

        public bool activeInHierarchy {
            get { return !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) {
            if (active == value) {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, was);
        }

        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined just gives false here,
        /// unlike Unity, which throws.
        /// </summary>
        public bool CompareTag(string value) {
            return tag == value;
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            if (type == typeof(RectTransform)) {
                if (!(transform is RectTransform)) {
                    RectTransform rect = new RectTransform();
                    rect.TakeOver(transform);
                    components[0] = rect;
                }
                return transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            List<T> list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list) {
            if (!includeInactive && !go.activeInHierarchy) {
                return;
            }
            list.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children) {
                Collect(child.gameObject, includeInactive, list);
            }
        }
    }

    public class Component : Object {
        internal GameObject gameObjectRef;

        public GameObject gameObject {
            get { return gameObjectRef; }
            internal set { gameObjectRef = value; }
        }

        public Transform transform {
            get { return gameObject.transform; }
        }

        public override string name {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public string tag {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public bool CompareTag(string value) {
            return gameObject.CompareTag(value);
        }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component {
        bool _enabled = true;

        public bool enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour mb) {
                    Engine.EnabledChanged(mb);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken;
        internal bool enabledCalled;
        internal bool started;

        /// <summary>
        /// This stub starts the coroutine even when the game object is inactive. Unity refuses to
        /// start a coroutine on an inactive game object and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) {
            Coroutine c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            Engine.Step(c);
            return c;
        }

        public void StopCoroutine(Coroutine c) {
            if (c != null) {
                c.done = true;
            }
        }
    }

    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject {
            // This stub only constructs the object. Unity's CreateInstance also runs the
            // instance's Awake and OnEnable.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public class Transform : Component {
        internal Transform parentRef;
        internal List<Transform> children = new List<Transform>();
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        internal void TakeOver(Transform other) {
            gameObject = other.gameObject;
            parentRef = other.parentRef;
            children = other.children;
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
            foreach (Transform child in children) {
                child.parentRef = this;
            }
            if (parentRef != null) {
                parentRef.children[parentRef.children.IndexOf(other)] = this;
            }
        }

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Transform parent {
            get { return parentRef; }
            set { SetParent(value); }
        }

        public Transform root {
            get { return parentRef == null ? this : parentRef.root; }
        }

        public int childCount {
            get { return children.Count; }
        }

        public Transform GetChild(int index) {
            return children[index];
        }

        public Vector3 position {
            get { return parentRef == null ? _localPosition : parentRef.TransformPoint(_localPosition); }
            set { _localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parentRef == null ? _localRotation : parentRef.rotation * _localRotation; }
            set { _localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        public Vector3 lossyScale {
            get { return parentRef == null ? _localScale : Vector3.Scale(parentRef.lossyScale, _localScale); }
        }

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public void Rotate(Vector3 eulers) {
            _localRotation = _localRotation * Quaternion.Euler(eulers);
        }

        public Vector3 TransformPoint(Vector3 point) {
            Vector3 p = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return parentRef == null ? p : parentRef.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point) {
            Vector3 p = parentRef == null ? point : parentRef.InverseTransformPoint(point);
            p = Quaternion.Inverse(_localRotation) * (p - _localPosition);
            return new Vector3(p.x / _localScale.x, p.y / _localScale.y, p.z / _localScale.z);
        }

        public void SetParent(Transform p) {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays) {
            if (p == parentRef && (p != null || Engine.IsRoot(gameObject))) {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            bool wasLive = Engine.IsLive(gameObject);
            Engine.Detach(gameObject);
            if (p == null) {
                Engine.sceneRoots.Add(gameObject);
            } else {
                parentRef = p;
                p.children.Add(this);
            }
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 s = parentRef == null ? Vector3.one : parentRef.lossyScale;
                _localScale = new Vector3(worldScale.x / s.x, worldScale.y / s.y, worldScale.z / s.z);
            }
            if (wasLive && Engine.IsLive(gameObject)) {
                Engine.ActiveChanged(gameObject, was);
            }
        }
    }

    public class RectTransform : Transform {
    }

    public class YieldInstruction {
    }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float resumeAt;
        internal int stamp;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction {
    }

    public class AsyncOperation : YieldInstruction {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        /// <summary>
        /// The type is discarded here, and AddComponent never adds required components. Unity adds
        /// the components named by RequireComponent when the component is added.
        /// </summary>
        public RequireComponent(Type type) {
        }
    }
}

namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler {
    }

    public interface IPointerDownHandler : IEventSystemHandler {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData {
        public Vector2 position;
    }
}
