// Stand-in for the Unity engine (not Unity itself): the player loop, and the host's part that plays
// the engine for the example and the tests (EngineHost is not Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, double due)> s_invokes = new List<(MonoBehaviour, string, double)>();
        static readonly List<Object> s_toDestroy = new List<Object>();
        internal static double s_time, s_unscaledTime;
        internal static int s_frame;

        internal static void Register(GameObject go) { s_objects.Add(go); }
        internal static void RegisterBehaviour(MonoBehaviour mb) { s_behaviours.Add(mb); }

        /// <summary>Calls a message method (Awake, Start, Update …) if the behaviour has one.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo method = mb.GetType().GetMethod(message, InstanceFlags, null, Type.EmptyTypes, null);
            if (method == null) return;
            object result = method.Invoke(mb, null);
            if (result is IEnumerator routine) mb.StartCoroutine(routine);
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.m_destroyed) return;
            if (!mb.m_awoken) { mb.m_awoken = true; Send(mb, "Awake"); }
            if (mb.m_enabled && !mb.m_onEnableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.m_onEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        /// <summary>
        /// This is also called when a behaviour is disabled, so in this stub disabling stops its
        /// coroutines. Unity keeps coroutines running on a disabled behaviour and stops them only
        /// when its object is deactivated or it is destroyed.
        /// </summary>
        internal static void Deactivate(MonoBehaviour mb)
        {
            StopCoroutines(mb);
            if (!mb.m_onEnableCalled) return;
            mb.m_onEnableCalled = false;
            Send(mb, "OnDisable");
        }

        /// <summary>Walks the subtree whose activity changed, skipping children that are off themselves.</summary>
        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            foreach (MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToList())
            {
                if (nowActive) Activate(mb); else Deactivate(mb);
            }
            foreach (Transform child in go.transform.m_children.ToList())
            {
                if (child.gameObject.m_activeSelf) HierarchyActiveChanged(child.gameObject, nowActive);
            }
        }

        internal static List<Object> Find(Type type, bool activeOnly)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in s_objects.ToList())
            {
                if (go.m_destroyed || (activeOnly && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                found.AddRange(go.m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)));
            }
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_owner = owner, m_routine = routine };
            s_coroutines.Add(c);
            Step(c);
            return c;
        }

        /// <summary>Runs the routine up to its next yield and works out when it may go on.</summary>
        static void Step(Coroutine c)
        {
            if (!c.m_routine.MoveNext())
            {
                c.m_done = true;
                s_coroutines.Remove(c);
                return;
            }
            int frame = s_frame;
            switch (c.m_routine.Current)
            {
                case WaitForSeconds w:
                    double due = s_time + w.m_Seconds;
                    c.m_ready = () => s_time + 1e-6 >= due;
                    break;
                case WaitForSecondsRealtime w:
                    double dueReal = s_unscaledTime + w.m_Seconds;
                    c.m_ready = () => s_unscaledTime + 1e-6 >= dueReal;
                    break;
                case Coroutine nested:
                    c.m_ready = () => nested.m_done;
                    break;
                // In this stub any other yielded value, an IEnumerator included, only waits one
                // frame. Unity runs a yielded IEnumerator as a nested coroutine and waits for it
                // to finish.
                default:
                    c.m_ready = () => s_frame > frame;
                    break;
            }
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c == null) return;
            c.m_done = true;
            s_coroutines.Remove(c);
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in s_coroutines.Where(c => c.m_owner == (object)mb).ToList()) StopCoroutine(c);
        }

        internal static void Invoke(MonoBehaviour mb, string method, float delay) { s_invokes.Add((mb, method, s_time + delay)); }

        internal static void MarkDestroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed || obj.m_pendingDestroy) return;
            obj.m_pendingDestroy = true;
            s_toDestroy.Add(obj);
        }

        /// <summary>OnDisable and OnDestroy, then the object leaves the scene.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.m_components.ToList()) DestroyNow(c);
                go.transform.SetParent(null, false);
                s_objects.Remove(go);
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    Deactivate(mb);
                    if (mb.m_awoken) Send(mb, "OnDestroy");
                    s_behaviours.Remove(mb);
                    s_invokes.RemoveAll(i => i.owner == (object)mb);
                }
                if (!(comp is Transform)) comp.gameObject.m_components.Remove(comp);
            }
            obj.m_destroyed = true;
        }

        /// <summary>Copies the object's whole tree; references inside the tree point to the copies.</summary>
        internal static T Clone<T>(T original) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<(Component from, Component to)> pairs = new List<(Component, Component)>();
            GameObject copy = CloneTree(source, null, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach ((Component from, Component to) in pairs) CopyFields(from, to, map);
            if (copy.m_activeSelf) HierarchyActiveChanged(copy, true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(source.name) { tag = source.tag };
            go.m_activeSelf = source.m_activeSelf;
            go.transform.SetParent(parent, false);
            map[source] = go;
            foreach (Component c in source.m_components)
            {
                Component copy = c is Transform ? go.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform))
                {
                    copy.m_gameObject = go;
                    go.m_components.Add(copy);
                    if (copy is MonoBehaviour mb) RegisterBehaviour(mb);
                }
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.m_children) CloneTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        /// <summary>Serialized fields as the engine's serializer copies them; the stand-in's own state too.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // In this stub, lists, arrays of non-Object elements and instances of serializable
            // classes are assigned by reference, so the clone and the original share them. Unity's
            // Instantiate gives the clone its own copies.
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour)) continue;
                foreach (FieldInfo f in t.GetFields(InstanceFlags | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute));
                    if (f.IsInitOnly || f.IsLiteral || !(serialized || t.Assembly == typeof(Object).Assembly)) continue;
                    if (f.FieldType.IsSubclassOf(typeof(Delegate))) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        /// <summary>As the serializer leaves them: no null strings, arrays or lists in serialized fields.</summary>
        internal static void InitSerializedFields(Component c)
        {
            // Fields of serializable class types stay null in this stub, whereas Unity's
            // serializer creates those instances too.
            for (Type t = c.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceFlags | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.GetValue(c) != null) continue;
                    if (f.FieldType == typeof(string)) f.SetValue(c, "");
                    else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        /// <summary>One frame: Start, Update, invokes, coroutines, OnGUI, then the destroys.</summary>
        internal static void RunFrame(float seconds)
        {
            s_frame++;
            Time.deltaTime = seconds * Time.timeScale;
            s_unscaledTime += seconds;
            s_time += Time.deltaTime;

            List<MonoBehaviour> live = s_behaviours.Where(Runs).ToList();
            foreach (MonoBehaviour mb in live)
            {
                if (!mb.m_started && Runs(mb)) { mb.m_started = true; Send(mb, "Start"); }
            }
            // Only Start, Update and OnGUI are sent in this stub. Unity also calls FixedUpdate and
            // LateUpdate, which never run here.
            foreach (MonoBehaviour mb in live) if (mb.m_started && Runs(mb)) Send(mb, "Update");

            foreach (var inv in s_invokes.Where(i => i.due <= s_time + 1e-6).ToList())
            {
                s_invokes.Remove(inv);
                if (!inv.owner) continue;
                MethodInfo method = inv.owner.GetType().GetMethod(inv.method, InstanceFlags, null, Type.EmptyTypes, null);
                if (method == null) Debug.LogError("Trying to Invoke method: " + inv.method + " couldn't be called.");
                else method.Invoke(inv.owner, null);
            }

            foreach (Coroutine c in s_coroutines.ToList())
            {
                if (!c.m_done && c.m_ready()) Step(c);
            }

            // In this stub OnGUI runs once per frame. Unity calls it several times a frame, once
            // for each GUI event such as layout and repaint.
            foreach (MonoBehaviour mb in s_behaviours.Where(Runs).ToList()) if (mb.m_started) Send(mb, "OnGUI");

            foreach (Object obj in s_toDestroy.ToList()) DestroyNow(obj);
            s_toDestroy.Clear();
            Input.EndFrame();
        }

        static bool Runs(MonoBehaviour mb) { return !mb.m_destroyed && !mb.m_pendingDestroy && mb.isActiveAndEnabled; }

        internal static void Reset()
        {
            foreach (GameObject go in s_objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_toDestroy.Clear();
            s_time = s_unscaledTime = 0;
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// The host's part of the stand-in (not Unity API): runs frames and sets what Unity would read
    /// from the machine (input, screen, product name), and sets serialized fields as the engine's
    /// serializer does when it loads a scene.
    /// </summary>
    public static class EngineHost
    {
        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void RunFrame(float seconds) { Engine.RunFrame(seconds); }

        /// <summary>Runs frames of <paramref name="frameSeconds"/> until <paramref name="seconds"/> have passed.</summary>
        public static void Run(float seconds, float frameSeconds = 0.02f)
        {
            int frames = Mathf.RoundToInt(seconds / frameSeconds);
            for (int i = 0; i < frames; i++) Engine.RunFrame(frameSeconds);
        }

        /// <summary>Destroys every object and resets time, input, screen and the scene events.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Input.Reset();
            Screen.Reset();
            Application.productName = "VentSim";
            SceneManagement.SceneManager.Reset();
        }

        /// <summary>Sets a field, private [SerializeField] ones too, as a loaded scene sets it.</summary>
        public static T SetField<T>(T target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Engine.InstanceFlags | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return target; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static void SetKey(KeyCode key, bool held) { Input.SetKey(key, held); }
        public static void SetMouse(Vector3 position, bool leftButtonHeld) { Input.mousePosition = position; Input.s_mouse0 = leftButtonHeld; }
        public static void SetScrollWheel(float value) { Input.s_scroll = value; }

        public static void SetScreen(int width, int height, bool fullScreen, params Resolution[] resolutions)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.fullScreen = fullScreen;
            if (resolutions.Length > 0) Screen.s_resolutions = resolutions;
        }

        public static void SetProductName(string productName) { Application.productName = productName; }
    }
}
