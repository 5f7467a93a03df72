// Stand-in for the Unity engine (not on these machines): the host's side. It keeps the objects, runs their
// messages and coroutines frame by frame, and lets the example and the tests add scenes, press keys, move the
// mouse, click buttons and read what is on screen. Nothing in src/ calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<MonoBehaviour> waitingForBuild = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int building;
        static double fixedAccumulator;

        /// <summary>Where Debug lines go; standard output unless the host names another.</summary>
        public static TextWriter Output { get; set; } = Console.Out;
        public static bool QuitRequested { get; internal set; }
        public static string PlayerPrefsPath { get => PlayerPrefs.FilePath; set => PlayerPrefs.FilePath = value; }

        // ---------- the host's calls ----------

        public static void AddScene(string name, Action build) => builders[name] = build;
        internal static bool HasScene(string name) => builders.ContainsKey(name);

        /// <summary>Loads a scene at once, as the first scene of a run.</summary>
        public static void LoadScene(string name)
        {
            SceneManager.Activate(name, null);
            ProcessDestroyQueue();
        }

        public static void Hold(params KeyCode[] keys) { foreach (KeyCode k in keys) Input.Hold(k); }
        public static void Release(params KeyCode[] keys) { foreach (KeyCode k in keys) Input.Release(k); }

        /// <summary>Down for one frame, up the next.</summary>
        public static void Press(params KeyCode[] keys)
        {
            Hold(keys);
            Frame();
            Release(keys);
            Frame();
        }

        public static void MoveMouse(float dx, float dy) => Input.MoveMouse(dx, dy);

        /// <summary>Runs frames at 60 per second for the given real time.</summary>
        public static void Wait(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds * 60f);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Clicks the UI button on the active object of that name: its onClick runs when it is interactable.</summary>
        public static bool Click(string objectName)
        {
            // Unity routes clicks through the EventSystem with pointer events and raycasts, so a
            // covered button would not be hit; here onClick is invoked directly on the first
            // button that is active, enabled and interactable on an object of that name, and false
            // comes back when there is none.
            Button button = LiveObjects().Where(g => g.activeInHierarchy && g.name == objectName)
                .Select(g => g.GetComponent<Button>()).FirstOrDefault(b => b != null && b.enabled && b.interactable);
            button?.onClick.Invoke();
            return button != null;
        }

        public static GameObject Find(string name) => LiveObjects().FirstOrDefault(g => g.name == name);
        public static IReadOnlyList<string> Labels => GUI.labels;
        public static IEnumerable<GameObject> Objects => LiveObjects();

        /// <summary>Draws the object's gizmos (OnDrawGizmos and OnDrawGizmosSelected) and returns what was drawn.</summary>
        public static List<string> DrawGizmos(GameObject go)
        {
            Gizmos.drawn.Clear();
            // Unity calls OnDrawGizmosSelected only for objects selected in the editor's Scene
            // view; this host calls it on every script of the object, right after OnDrawGizmos,
            // with the matrix and colour reset before each script.
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                Gizmos.matrix = Matrix4x4.identity;
                Gizmos.color = Color.white;
                Send(mb, "OnDrawGizmos");
                Send(mb, "OnDrawGizmosSelected");
            }
            return new List<string>(Gizmos.drawn);
        }

        /// <summary>Destroys everything and clears the engine's state, for a fresh run in the same process.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.destroyed).ToList())
                DestroyNow(go);
            objects.Clear();
            scripts.Clear();
            destroyQueue.Clear();
            waitingForBuild.Clear();
            builders.Clear();
            SceneManager.Clear();
            Physics.Clear();
            Input.Clear();
            AudioSource.clipsAtPoint.Clear();
            GUI.labels.Clear();
            Time.now = Time.unscaledNow = 0;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            fixedAccumulator = 0;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            QuitRequested = false;
        }

        // ---------- the frame ----------

        public static void Frame(float dt = 1f / 60f)
        {
            // 1. time
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.now += Time.deltaTime;
            Time.unscaledNow += dt;

            // 2. input edges, and audio playing on in unscaled time
            Input.BeginFrame();
            foreach (AudioSource source in Components<AudioSource>()) source.Advance(dt);

            // 3. scene loads
            SceneManager.Advance();

            // 4. Start
            foreach (MonoBehaviour mb in Live()) StartOnce(mb);

            // 5. fixed steps
            fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // Unlike Unity, which caps the catch-up with Time.maximumDeltaTime (a third of a
            // second by default), this loop runs every fixed step the frame's scaled time owes:
            // Frame(1f) at the 0.02 default step runs 50 FixedUpdate passes, and the 1e-6 slack
            // lets float rounding still count as a whole step.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Live()) Send(mb, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;

            // 6. Update
            foreach (MonoBehaviour mb in Live())
            {
                StartOnce(mb);
                if (IsLive(mb)) Send(mb, "Update");
            }

            // 7. coroutines
            foreach (MonoBehaviour mb in scripts.Where(m => m.awoken && !m.destroyed && m.gameObject.activeInHierarchy).ToList())
                foreach (Coroutine co in mb.coroutines.ToList())
                    if (!co.done && Ready(co)) Step(co);

            // 8. OnGUI
            GUI.labels.Clear();
            // Unity calls OnGUI several times a frame (a layout pass, a repaint and one per input
            // event); here each live script gets one call per frame, after the coroutines, and the
            // labels of the previous frame are cleared first.
            foreach (MonoBehaviour mb in Live()) Send(mb, "OnGUI");

            // 9. destroyed objects go
            ProcessDestroyQueue();
        }

        // ---------- objects and messages ----------

        internal static void Register(GameObject go) => objects.Add(go);
        internal static List<GameObject> LiveObjects() => objects.Where(g => !g.destroyed).ToList();
        /// <summary>The components of a type on the live objects that are active in the hierarchy.</summary>
        internal static List<T> Components<T>() => LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

        static bool IsLive(MonoBehaviour mb) => mb.awoken && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
        static List<MonoBehaviour> Live() => scripts.Where(IsLive).ToList();

        static void StartOnce(MonoBehaviour mb)
        {
            if (mb.started || !IsLive(mb) || mb.gameObject.destroyPending || mb.destroyPending) return;
            mb.started = true;
            Send(mb, "Start");
        }

        static MethodInfo Lookup(Type type, string name)
        {
            if (!messages.TryGetValue((type, name), out MethodInfo m))
                messages[(type, name)] = m = MonoBehaviour.Message(type, name);
            return m;
        }

        internal static void Send(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = Lookup(mb.GetType(), name);
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Sends a physics message to the scripts on an object.</summary>
        internal static void SendMessage(GameObject go, string name, object arg)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (mb.awoken && !mb.destroyed && go.activeInHierarchy) Send(mb, name, arg);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            scripts.Add(mb);
            if (building > 0) waitingForBuild.Add(mb);
            else if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Send(mb, "Awake");
            if (IsLive(mb)) Send(mb, "OnEnable");
        }

        static List<MonoBehaviour> ScriptsUnder(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            void Walk(Transform t)
            {
                list.AddRange(t.gameObject.components.OfType<MonoBehaviour>().Where(m => !m.destroyed));
                foreach (Transform child in t.children.ToList()) Walk(child);
            }
            Walk(go.transform);
            return list;
        }

        internal static Dictionary<MonoBehaviour, bool> LiveStates(GameObject go) =>
            ScriptsUnder(go).ToDictionary(m => m, m => m.gameObject.activeInHierarchy);

        /// <summary>Scripts that became active in the hierarchy wake or enable; those that left it disable and lose their coroutines.</summary>
        internal static void ActivationChanged(GameObject go, Dictionary<MonoBehaviour, bool> before)
        {
            foreach (MonoBehaviour mb in ScriptsUnder(go))
            {
                bool was = before.TryGetValue(mb, out bool b) && b;
                bool now = mb.gameObject.activeInHierarchy;
                if (was && !now)
                {
                    if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                    mb.StopAllCoroutines();
                }
                else if (!was && now)
                {
                    if (!mb.awoken)
                    {
                        if (building > 0) { if (!waitingForBuild.Contains(mb)) waitingForBuild.Add(mb); }
                        else Wake(mb);
                    }
                    else if (mb.enabled) Send(mb, "OnEnable");
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy)
                Send(mb, mb.enabled ? "OnEnable" : "OnDisable");
        }

        // ---------- scenes ----------

        /// <summary>Every root object not marked DontDestroyOnLoad goes.</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject go in objects.Where(g => !g.destroyed && g.transform.parent == null && !g.dontDestroyOnLoad).ToList())
                DestroyNow(go);
        }

        /// <summary>Runs the builder; Awake and OnEnable of what it made wait until it returns, in the order added.</summary>
        internal static void BuildScene(string name)
        {
            building++;
            try { builders[name](); }
            finally { building--; }
            var waiting = waitingForBuild.ToList();
            waitingForBuild.Clear();
            foreach (MonoBehaviour mb in waiting)
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
        }

        // ---------- coroutines ----------

        static bool Ready(Coroutine co)
        {
            if (co.yieldedFrame == Time.frameCount) return false;
            switch (co.waitingOn)
            {
                case WaitForSeconds _: return Time.now >= co.resumeAt - 1e-5;
                case WaitForSecondsRealtime _: return Time.unscaledNow >= co.resumeAt - 1e-5;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value resumes on the next frame after Update; in Unity a
                // WaitForFixedUpdate resumes after the next fixed step and a WaitForEndOfFrame
                // after rendering, timings this host does not model.
                default: return true;
            }
        }

        /// <summary>Runs a coroutine up to its next yield.</summary>
        internal static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    // As in Unity, an exception ends the whole coroutine.
                    Debug.LogException(e);
                    co.stack.Clear();
                    co.done = true;
                    co.owner.coroutines.Remove(co);
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    co.done = true;
                    co.owner.coroutines.Remove(co);
                    return;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = yielded;
                co.yieldedFrame = Time.frameCount;
                if (yielded is WaitForSeconds w) co.resumeAt = Time.now + w.seconds;
                else if (yielded is WaitForSecondsRealtime r) co.resumeAt = Time.unscaledNow + r.seconds;
                return;
            }
        }

        // ---------- destruction ----------

        internal static void QueueDestroy(Object obj) => destroyQueue.Add(obj);

        static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = ScriptsUnder(go);
                foreach (MonoBehaviour mb in all.Where(IsLive).ToList()) Send(mb, "OnDisable");
                foreach (MonoBehaviour mb in all.Where(m => m.awoken)) Send(mb, "OnDestroy");
                void Gone(Transform t)
                {
                    foreach (Transform child in t.children.ToList()) Gone(child);
                    foreach (Component c in t.gameObject.components) Forget(c);
                    t.gameObject.destroyed = true;
                }
                Gone(go.transform);
                go.transform.parent?.children.Remove(go.transform);
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (IsLive(mb)) Send(mb, "OnDisable");
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                Forget(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                scripts.Remove(mb);
            }
        }

        // ---------- Instantiate ----------

        /// <summary>Copies a GameObject with its children and components; references inside the copy point at the copy.</summary>
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<object, object>();
            var pairs = new List<(Component, Component)>();
            GameObject Copy(GameObject src, Transform parent)
            {
                var dst = new GameObject(src.name + (parent == null ? "(Clone)" : "")) { tag = src.tag, layer = src.layer };
                map[src] = dst;
                map[src.transform] = dst.transform;
                dst.transform.SetParent(parent, false);
                dst.transform.localPosition = src.transform.localPosition;
                dst.transform.localRotation = src.transform.localRotation;
                dst.transform.localScale = src.transform.localScale;
                foreach (Component c in src.components.Where(c => !(c is Transform)))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.gameObject = dst;
                    dst.components.Add(copy);
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
                foreach (Transform child in src.transform.children) Copy(child.gameObject, dst.transform);
                if (!src.activeSelf) dst.SetActive(false);
                return dst;
            }
            GameObject root = Copy(original, null);
            foreach (var (src, dst) in pairs)
            {
                // Unlike Unity's Instantiate, which copies only serialized fields and gives the
                // copy its own serialized lists and arrays, this copies every instance field above
                // MonoBehaviour, private and non-serialized ones too, and shares any reference it
                // cannot map into the copy, so a List field in the clone is the very list of the
                // original.
                for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object v = f.GetValue(src);
                        f.SetValue(dst, v != null && map.TryGetValue(v, out object mapped) ? mapped : v);
                    }
                if (dst is Behaviour b && !((Behaviour)src).enabled) b.enabled = false;
            }
            foreach (var (_, dst) in pairs) ComponentAdded(dst);
            return root;
        }

        internal static void Print(string line) => Output.WriteLine(line);
    }
}
