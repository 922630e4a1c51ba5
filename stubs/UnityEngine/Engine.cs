// Stand-in for the game engine's player loop, written for this project from its callers: scenes built by
// the host, script messages in the engine's order, coroutines, scaled time, host-set input, saved prefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    // The host's side of the engine: the console start and the tests drive the game through it.
    public static class EngineHost {
        public static Action<string> log = Console.WriteLine;
        public static bool quit;

        public static void RegisterScene(int buildIndex, Action build) {
            Engine.builders[buildIndex] = build;
        }

        public static GameObject Prefab(string name) {
            GameObject go = new GameObject(name);
            Engine.sceneRoots.Remove(go);
            Engine.assetRoots.Add(go);
            return go;
        }

        public static void Start(string dataPath) {
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            PlayerPrefs.Load();
            Engine.running = true;
            Engine.Load(0);
        }

        public static void Frame() {
            // Every frame advances a fixed 1/60 s of host time, scaled by timeScale, whatever
            // wall-clock time has passed; Unity measures the real time between frames.
            Engine.Frame(1f / 60f);
        }

        public static void Quit() {
            if (quit) {
                return;
            }
            Engine.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            quit = true;
        }

        public static void Reset() {
            foreach (GameObject go in Engine.sceneRoots.Concat(Engine.keptRoots).Concat(Engine.assetRoots).ToList()) {
                Engine.MarkDestroyed(go);
            }
            Engine.sceneRoots.Clear();
            Engine.keptRoots.Clear();
            Engine.assetRoots.Clear();
            Engine.behaviours.Clear();
            Engine.coroutines.Clear();
            Engine.pendingDestroy.Clear();
            Engine.pendingLoad = null;
            Engine.builders.Clear();
            Engine.running = false;
            Engine.fixedTime = 0f;
            Physics.pairs.Clear();
            quit = false;
            Time.time = 0f;
            Time.timeScale = 1f;
            Time.deltaTime = 0f;
            AudioListener.volume = 1f;
            Input.Reset();
            PlayerPrefs.values.Clear();
        }

        public static void SetMouse(bool pressed, Vector3 position) {
            Input.pressed = pressed;
            Input.mousePosition = position;
        }

        public static void PressKey(KeyCode key) {
            Input.keysNext.Add(key);
        }

        public static void PointerDown(GameObject target) {
            // Events reach only the handlers on the target itself, with no raycast; the real event
            // system also searches the target's parents for a handler.
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(new PointerEventData { position = Input.mousePosition }));
        }

        public static void PointerUp(GameObject target, bool click) {
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(new PointerEventData { position = Input.mousePosition }));
            if (click) {
                Send<IPointerClickHandler>(target, h => h.OnPointerClick(new PointerEventData { position = Input.mousePosition }));
            }
        }

        static void Send<T>(GameObject target, Action<T> call) {
            foreach (T handler in target.components.OfType<T>().ToList()) {
                Engine.Guard(() => call(handler));
            }
        }

        public static void ApplicationPause(bool paused) {
            Engine.Broadcast("OnApplicationPause", paused);
        }

        public static IEnumerable<GameObject> Hierarchy() {
            return Engine.LiveObjects();
        }
    }

    internal static class Engine {
        internal static List<GameObject> sceneRoots = new List<GameObject>();
        internal static List<GameObject> keptRoots = new List<GameObject>();
        internal static HashSet<GameObject> assetRoots = new HashSet<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> pendingDestroy = new List<Object>();
        internal static Dictionary<int, Action> builders = new Dictionary<int, Action>();
        internal static (int index, AsyncOperation op)? pendingLoad;
        internal static bool running;
        internal static bool building;
        internal static float fixedTime;
        static int stamp;
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Objects

        internal static bool IsRoot(GameObject go) {
            return sceneRoots.Contains(go) || keptRoots.Contains(go) || assetRoots.Contains(go);
        }

        internal static bool IsLive(GameObject go) {
            return !go.destroyed && !assetRoots.Contains(go.transform.root.gameObject);
        }

        internal static void Detach(GameObject go) {
            Transform t = go.transform;
            if (t.parentRef != null) {
                t.parentRef.children.Remove(t);
                t.parentRef = null;
            } else {
                sceneRoots.Remove(go);
                keptRoots.Remove(go);
                assetRoots.Remove(go);
            }
        }

        internal static IEnumerable<GameObject> LiveObjects() {
            foreach (GameObject root in sceneRoots.Concat(keptRoots).ToList()) {
                foreach (GameObject go in Tree(root)) {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<GameObject> Tree(GameObject go) {
            yield return go;
            foreach (Transform child in go.transform.children.ToList()) {
                foreach (GameObject d in Tree(child.gameObject)) {
                    yield return d;
                }
            }
        }

        static bool Messages(GameObject go) {
            return running && !building && IsLive(go);
        }

        internal static void Added(Component c) {
            if (c is MonoBehaviour mb) {
                behaviours.Add(mb);
                if (Messages(c.gameObject) && c.gameObject.activeInHierarchy) {
                    Wake(mb);
                }
            }
        }

        static void Wake(MonoBehaviour mb) {
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) {
                return;
            }
            if (!mb.awoken) {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.enabledCalled && !mb.destroyed && mb.gameObject.activeInHierarchy) {
                mb.enabledCalled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour mb) {
            if (mb.enabledCalled) {
                mb.enabledCalled = false;
                Call(mb, "OnDisable");
            }
            foreach (Coroutine c in coroutines) {
                if (c.owner == (object)mb) {
                    c.done = true;
                }
            }
        }

        internal static void Activate(GameObject go) {
            if (!go.activeInHierarchy) {
                return;
            }
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList()) {
                Wake(mb);
            }
            foreach (Transform child in go.transform.children.ToList()) {
                Activate(child.gameObject);
            }
        }

        static void Deactivate(GameObject go) {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList()) {
                Sleep(mb);
            }
            foreach (Transform child in go.transform.children.ToList()) {
                if (child.gameObject.active) {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void ActiveChanged(GameObject go, bool was) {
            if (!Messages(go) || was == go.activeInHierarchy) {
                return;
            }
            if (was) {
                Deactivate(go);
            } else {
                Activate(go);
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb) {
            if (!Messages(mb.gameObject) || !mb.gameObject.activeInHierarchy) {
                return;
            }
            if (mb.enabled) {
                Wake(mb);
            } else {
                Sleep(mb);
            }
        }

        internal static void DestroyNow(Object o) {
            if (o == null) {
                return;
            }
            if (o is GameObject go) {
                if (Messages(go) && go.activeInHierarchy) {
                    Deactivate(go);
                }
                foreach (GameObject d in Tree(go).ToList()) {
                    foreach (MonoBehaviour mb in d.components.OfType<MonoBehaviour>()) {
                        if (mb.awoken && Messages(d)) {
                            Call(mb, "OnDestroy");
                        }
                    }
                }
                Detach(go);
                MarkDestroyed(go);
            } else if (o is Component c) {
                if (c is MonoBehaviour mb && Messages(c.gameObject)) {
                    Sleep(mb);
                    if (mb.awoken) {
                        Call(mb, "OnDestroy");
                    }
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            } else {
                o.destroyed = true;
            }
        }

        internal static void MarkDestroyed(GameObject go) {
            foreach (GameObject d in Tree(go).ToList()) {
                d.destroyed = true;
                foreach (Component c in d.components) {
                    c.destroyed = true;
                }
            }
        }

        // Copies

        internal static Object Copy(Object original) {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) {
                Object o = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, o, new Dictionary<Object, Object>());
                return o;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList()) {
                if (pair.Key is Component c && !(c is Transform)) {
                    CopyFields(c, pair.Value, map);
                }
            }
            if (Messages(copy)) {
                Activate(copy);
            }
            return map[original];
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map) {
            bool wasBuilding = building;
            building = true;
            GameObject go = new GameObject(source.name);
            building = wasBuilding;
            go.tag = source.tag;
            go.layer = source.layer;
            go.active = source.active;
            if (source.transform is RectTransform) {
                go.AddComponent<RectTransform>();
            }
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            if (parent != null) {
                sceneRoots.Remove(go);
                go.transform.parentRef = parent;
                parent.children.Add(go.transform);
            }
            foreach (Component c in source.components.Skip(1)) {
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = go;
                go.components.Add(n);
                if (n is MonoBehaviour mb) {
                    behaviours.Add(mb);
                }
                map[c] = n;
            }
            foreach (Transform child in source.transform.children) {
                Clone(child.gameObject, go.transform, map);
            }
            return go;
        }

        static readonly HashSet<Type> engineBases = new HashSet<Type> {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform)
        };

        static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType) {
                if (engineBases.Contains(t) && t != typeof(Behaviour)) {
                    continue;
                }
                // Every instance field is copied, private ones included, while Unity's Instantiate
                // carries over only serialized fields; delegate fields are skipped, and references
                // to objects inside the cloned tree are pointed at their copies, others kept as
                // they are.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    object value = f.GetValue(from);
                    if (Copyable(f.FieldType, value)) {
                        f.SetValue(to, CopyValue(value, map));
                    }
                }
            }
        }

        static bool Copyable(Type type, object value) {
            if (value is Delegate || typeof(Delegate).IsAssignableFrom(type)) {
                return false;
            }
            if (value == null || type.IsValueType || value is string || value is Object || value is Array) {
                return true;
            }
            return (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) || type.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map) {
            Type type = value == null ? null : value.GetType();
            if (value == null || value is string || type.IsPrimitive || type.IsEnum) {
                return value;
            }
            if (value is Object o) {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value is Array array) {
                Array result = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) {
                    result.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return result;
            }
            if (value is IList list && type.IsGenericType) {
                IList result = (IList)Activator.CreateInstance(type);
                foreach (object item in list) {
                    result.Add(CopyValue(item, map));
                }
                return result;
            }
            if (type.IsValueType ? type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType.IsValueType) : !Copyable(type, value)) {
                return value;
            }
            object copy = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null ? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }

        // Messages

        static MethodInfo Method(Type type, string name) {
            if (methods.TryGetValue((type, name), out MethodInfo found)) {
                return found;
            }
            MethodInfo m = null;
            for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType) {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
            }
            methods[(type, name)] = m;
            return m;
        }

        internal static void Call(MonoBehaviour mb, string name, params object[] args) {
            MethodInfo m = Method(mb.GetType(), name);
            if (m == null || mb.destroyed) {
                return;
            }
            object[] passed = m.GetParameters().Length == 0 ? null : args;
            Guard(() => m.Invoke(mb, passed));
        }

        internal static void Guard(Action action) {
            try {
                action();
            } catch (Exception e) {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Debug.LogError(inner.GetType().Name + ": " + inner.Message + "\n" + inner.StackTrace);
            }
        }

        static bool Runs(MonoBehaviour mb) {
            return !mb.destroyed && mb.enabledCalled && mb.gameObject.activeInHierarchy && IsLive(mb.gameObject);
        }

        static void Each(string name) {
            foreach (MonoBehaviour mb in behaviours.ToList()) {
                if (mb.started && Runs(mb) && Method(mb.GetType(), name) != null) {
                    Call(mb, name);
                }
            }
        }

        internal static void Broadcast(string name, params object[] args) {
            foreach (MonoBehaviour mb in behaviours.ToList()) {
                if (mb.awoken && Runs(mb)) {
                    Call(mb, name, args);
                }
            }
        }

        /// <summary>
        /// No error is logged when no component has the method, unlike Unity's SendMessage with its
        /// default RequireReceiver option.
        /// </summary>
        internal static void SendMessage(GameObject go, string name, object arg) {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList()) {
                if (mb.awoken && !mb.destroyed && go.activeInHierarchy) {
                    Call(mb, name, arg);
                }
            }
        }

        static void Starts() {
            foreach (MonoBehaviour mb in behaviours.ToList()) {
                if (!mb.started && Runs(mb)) {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
        }

        // Coroutines

        internal static void Step(Coroutine c) {
            c.stamp = stamp;
            try {
                if (!c.routine.MoveNext()) {
                    c.done = true;
                    return;
                }
                c.wait = c.routine.Current;
                if (c.wait is WaitForSeconds w) {
                    c.resumeAt = Time.time + w.seconds;
                }
            } catch (Exception e) {
                c.done = true;
                Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            }
        }

        static void Resume(Func<Coroutine, bool> ready) {
            int phase = ++stamp;
            foreach (Coroutine c in coroutines.ToList()) {
                if (c.done || c.stamp >= phase) {
                    continue;
                }
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) {
                    c.done = true;
                    continue;
                }
                if (ready(c)) {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Scenes and frames

        internal static void Load(int index) {
            foreach (GameObject root in sceneRoots.ToList()) {
                DestroyNow(root);
            }
            building = true;
            try {
                builders[index]();
            } finally {
                building = false;
            }
            foreach (GameObject root in sceneRoots.ToList()) {
                Activate(root);
            }
        }

        internal static void Frame(float hostDelta) {
            if (pendingLoad.HasValue) {
                (int index, AsyncOperation op) = pendingLoad.Value;
                pendingLoad = null;
                Load(index);
                op.progress = 1f;
                op.isDone = true;
            }
            Input.BeginFrame();
            Starts();
            float elapsed = hostDelta * Time.timeScale;
            fixedTime += elapsed;
            // There is no cap on fixed steps per frame, unlike Unity's maximumDeltaTime limit; the
            // loop also stops once EngineHost.quit is set.
            while (fixedTime >= Time.fixedDeltaTime - 0.0001f && !quitOrStopped) {
                fixedTime -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Each("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Resume(c => c.wait is WaitForFixedUpdate);
            }
            Time.deltaTime = elapsed;
            Time.time += elapsed;
            Starts();
            int updateStamp = ++stamp;
            Each("Update");
            Resume(c => c.stamp < updateStamp && (c.wait is WaitForSeconds w ? Time.time >= c.resumeAt : !(c.wait is WaitForFixedUpdate || c.wait is WaitForEndOfFrame || (c.wait is AsyncOperation op && !op.isDone))));
            Each("LateUpdate");
            Resume(c => c.wait is WaitForEndOfFrame);
            foreach (Object o in pendingDestroy.ToList()) {
                DestroyNow(o);
            }
            pendingDestroy.Clear();
            behaviours.RemoveAll(mb => mb.destroyed);
        }

        static bool quitOrStopped {
            get { return EngineHost.quit; }
        }
    }

    public static class Time {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode {
        Escape = 27
    }

    public static class Input {
        internal static bool pressed;
        static bool wasPressed;
        static bool down;
        static bool up;
        static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> keysNext = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool multiTouchEnabled { get; set; }

        /// <summary>
        /// Only button 0 is tracked; any other button always reads false, unlike Unity, which
        /// reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) {
            return button == 0 && down;
        }

        public static bool GetMouseButtonUp(int button) {
            return button == 0 && up;
        }

        public static bool GetKeyDown(KeyCode key) {
            return keysDown.Contains(key);
        }

        internal static void BeginFrame() {
            down = pressed && !wasPressed;
            up = !pressed && wasPressed;
            wasPressed = pressed;
            keysDown = keysNext;
            keysNext = new HashSet<KeyCode>();
        }

        internal static void Reset() {
            pressed = wasPressed = down = up = false;
            keysDown.Clear();
            keysNext.Clear();
        }
    }

    public static class Screen {
        /// <summary>
        /// Screen size and dpi are fixed defaults that code may set, whereas Unity reports the
        /// device's real values and offers no setters for them.
        /// </summary>
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static float dpi { get; set; } = 320f;
    }

    public static class Application {
        /// <summary>
        /// Always true here; Unity gives false when code runs in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// A fixed value here, where Unity reports the version set in the build settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        /// <summary>
        /// A fixed identifier here, not the one from the build settings.
        /// </summary>
        public static string bundleIdentifier { get { return "com.example.busgame"; } }
        public static string persistentDataPath { get; internal set; } = ".";
        public static int targetFrameRate { get; set; }

        /// <summary>
        /// Only logs the address; Unity opens it in the browser or the app that handles it.
        /// </summary>
        public static void OpenURL(string url) {
            Debug.Log("OpenURL: " + url);
        }

        /// <summary>
        /// The process keeps running: this only broadcasts OnApplicationQuit, saves prefs and sets
        /// EngineHost.quit, and later calls do nothing.
        /// </summary>
        public static void Quit() {
            EngineHost.Quit();
        }
    }

    public static class Debug {
        public static void Log(object message) {
            EngineHost.log(message == null ? "Null" : message.ToString());
        }

        public static void LogError(object message) {
            Log("Error: " + message);
        }
    }

    // Kept in memory; loaded from and saved to a file in persistentDataPath, so progress survives a restart.
    public static class PlayerPrefs {
        internal static Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath {
            get { return Path.Combine(Application.persistentDataPath, "prefs.txt"); }
        }

        public static bool HasKey(string key) {
            return values.ContainsKey(key);
        }

        public static string GetString(string key, string defaultValue = "") {
            return values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value) {
            values[key] = value;
        }

        /// <summary>
        /// Unity saves prefs by itself on quit; here only explicit calls, including the one in
        /// EngineHost.Quit, write the file.
        /// </summary>
        public static void Save() {
            File.WriteAllLines(FilePath, values.Select(p => Encode(p.Key) + "\t" + Encode(p.Value)));
        }

        internal static void Load() {
            values.Clear();
            if (!File.Exists(FilePath)) {
                return;
            }
            foreach (string line in File.ReadAllLines(FilePath)) {
                string[] parts = line.Split('\t');
                if (parts.Length == 2) {
                    values[Decode(parts[0])] = Decode(parts[1]);
                }
            }
        }

        static string Encode(string s) {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        static string Decode(string s) {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }
    }

    public static class Resources {
        /// <summary>
        /// Only components are returned, from the live scene and from prefabs; unlike Unity, asking
        /// for GameObject or a non-component asset type such as AudioClip gives an empty array.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object {
            return Engine.LiveObjects().Concat(Engine.assetRoots.ToList().SelectMany(Engine.Tree)).SelectMany(go => go.components).OfType<T>().ToArray();
        }

        /// <summary>
        /// Nothing is unloaded; the operation is already done when returned, while Unity completes
        /// it over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() {
            return new AsyncOperation { isDone = true, progress = 1f };
        }
    }
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode {
        Single
    }

    public static class SceneManager {
        /// <summary>
        /// The scene is built at the start of the next Frame, before input and Start, and the
        /// operation becomes done all at once then; Unity loads over several frames and reports
        /// progress in between, and mode is ignored here.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) {
            AsyncOperation op = new AsyncOperation();
            Engine.pendingLoad = (sceneBuildIndex, op);
            return op;
        }
    }
}
