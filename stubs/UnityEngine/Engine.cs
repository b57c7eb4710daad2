// Stand-in for the Unity player loop (UnityEngine), used because the real engine can't be had here.
// Engine is the stand-in's own driver: the host runs frames, feeds input and acts on the UI through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<Transform> s_Roots = new List<Transform>();
        internal static readonly List<Object> s_Assets = new List<Object>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<string> s_OpenedUrls = new List<string>();
        static readonly List<(Object obj, float due)> s_PendingDestroy = new List<(Object, float)>();
        static readonly HashSet<KeyCode> s_Taps = new HashSet<KeyCode>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Exceptions thrown by behaviours' messages (logged, as Unity does, and kept here).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        /// <summary>The root GameObjects, in sibling order.</summary>
        public static IReadOnlyList<GameObject> Roots { get { var l = new List<GameObject>(); foreach (var t in s_Roots) l.Add(t.gameObject); return l; } }
        /// <summary>URLs passed to Application.OpenURL.</summary>
        public static IReadOnlyList<string> OpenedUrls => s_OpenedUrls;
        public static string PersistentDataPath { get => Application.persistentDataPath; set => Application.persistentDataPath = value; }

        // ---- frames ----

        /// <summary>Runs one frame: Time advances, Start for new behaviours, Update, LateUpdate, UI layout, then end-of-frame destroys.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            // Unlike Unity, which caps deltaTime at Time.maximumDeltaTime, this loop does not
            // clamp it, so any dt passed in, however large, flows straight into deltaTime and
            // time.
            Time.deltaTime = dt * Time.timeScale;
            Time.unscaledTime += dt;
            Time.time += Time.deltaTime;

            // Only Start, Update and LateUpdate run each frame in this stub. Unity's player loop
            // also runs FixedUpdate and advances coroutines, and neither happens here.
            foreach (var b in s_Behaviours.ToArray())
                if (!b.m_Started && b.isActiveAndEnabled) { b.m_Started = true; Invoke(b, "Start"); }
            foreach (var b in s_Behaviours.ToArray())
                if (b.m_Started && b.isActiveAndEnabled) Invoke(b, "Update");
            foreach (var b in s_Behaviours.ToArray())
                if (b.m_Started && b.isActiveAndEnabled) Invoke(b, "LateUpdate");
            UI.LayoutRebuilder.RebuildAll();

            foreach (var p in s_PendingDestroy.ToArray())
                if (p.due <= Time.time) { s_PendingDestroy.Remove(p); if (p.obj) DestroyNow(p.obj); }

            Input.s_Down.Clear(); Input.s_Up.Clear();
            Input.mouseScrollDelta = Vector2.zero;
            foreach (var k in s_Taps) { Input.s_Held.Remove(k); Input.s_Up.Add(k); }
            s_Taps.Clear();
        }
        public static void Frames(int n, float dt = 1f / 60f) { for (int i = 0; i < n; i++) Frame(dt); }

        /// <summary>Destroys every object and puts time, input, screen and clipboard back to their start.</summary>
        public static void Reset()
        {
            foreach (var go in s_GameObjects) { go.m_Destroyed = true; foreach (var c in go.m_Components) c.m_Destroyed = true; }
            foreach (var a in s_Assets) a.m_Destroyed = true;
            s_GameObjects.Clear(); s_Roots.Clear(); s_Assets.Clear(); s_Behaviours.Clear(); s_OpenedUrls.Clear();
            s_PendingDestroy.Clear(); s_Taps.Clear(); Errors.Clear();
            Input.s_Held.Clear(); Input.s_Down.Clear(); Input.s_Up.Clear();
            Input.mousePosition = Vector3.zero; Input.mouseScrollDelta = Vector2.zero;
            Time.time = Time.unscaledTime = 0; Time.frameCount = 0; Time.timeScale = 1;
            Screen.width = 1920; Screen.height = 1080;
            GUIUtility.systemCopyBuffer = "";
            Application.isPlaying = true;
            EventSystems.EventSystem.current = null;
            s_Hovered = null;
        }

        /// <summary>Raises Application.quitting.</summary>
        public static void Quit() => Application.RaiseQuit();

        /// <summary>Makes NAME the active scene and raises SceneManager.sceneLoaded.</summary>
        public static void LoadScene(string name) => SceneManagement.SceneManager.Load(name);

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        // ---- input ----

        public static void Hold(KeyCode k) => Input.s_Held.Add(k);
        /// <summary>Down this frame and held until Release.</summary>
        public static void Press(KeyCode k) { if (Input.s_Held.Add(k)) Input.s_Down.Add(k); }
        /// <summary>Up this frame.</summary>
        public static void Release(KeyCode k) { if (Input.s_Held.Remove(k)) Input.s_Up.Add(k); }
        /// <summary>Down this frame, released (up) in the next.</summary>
        public static void Tap(KeyCode k) { Press(k); s_Taps.Add(k); }
        public static void MouseDown(int button) => Press(KeyCode.Mouse0 + button);
        public static void MouseUp(int button) => Release(KeyCode.Mouse0 + button);
        public static void SetMousePosition(float x, float y) => Input.mousePosition = new Vector3(x, y, 0);
        /// <summary>Mouse wheel delta for this frame (positive = up).</summary>
        public static void Scroll(float dy) => Input.mouseScrollDelta = new Vector2(0, dy);

        // ---- object model internals ----

        internal static void Invoke(Object target, string message)
        {
            var m = FindMethod(target.GetType(), message);
            if (m == null) return;
            // A message declared as an IEnumerator, such as a coroutine Start, is called but the
            // returned enumerator is dropped. Because calling an iterator method does not run its
            // body, that body never executes here, whereas Unity starts it as a coroutine.
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Errors.Add(e.InnerException); Debug.LogException(e.InnerException); }
        }
        static MethodInfo FindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_Methods[(type, name)] = m;
        }

        internal static void Activate(Component c)
        {
            if (c.m_Destroyed) return;
            if (!c.m_Awoken) { c.m_Awoken = true; if (c is MonoBehaviour) Invoke(c, "Awake"); }
            if (c is Behaviour b && b.enabled && !c.m_OnEnabled && !c.m_Destroyed && c.gameObject.activeInHierarchy)
            {
                c.m_OnEnabled = true;
                if (c is MonoBehaviour) Invoke(c, "OnEnable");
            }
        }
        internal static void Deactivate(Component c)
        {
            if (!c.m_OnEnabled) return;
            c.m_OnEnabled = false;
            if (c is MonoBehaviour) Invoke(c, "OnDisable");
        }
        internal static void PropagateActive(GameObject go, bool active)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (active != go.activeInHierarchy) return;
                if (active) Activate(c); else Deactivate(c);
            }
            foreach (var ch in go.transform.m_Children.ToArray())
                if (ch.gameObject.activeSelf) PropagateActive(ch.gameObject, active);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            foreach (var p in s_PendingDestroy) if (ReferenceEquals(p.obj, obj)) return;
            s_PendingDestroy.Add((obj, Time.time + Math.Max(0, t)));
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (var ch in go.transform.m_Children.ToArray()) DestroyNow(ch.gameObject);
                    for (int i = go.m_Components.Count - 1; i >= 1; i--) DestroyComponent(go.m_Components[i]);
                    go.transform.Siblings.Remove(go.transform);
                    s_GameObjects.Remove(go);
                    go.transform.m_Destroyed = true;
                    go.m_Destroyed = true;
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    s_Assets.Remove(obj);
                    break;
            }
        }
        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            Deactivate(c);
            if (c.m_Awoken && c is MonoBehaviour) Invoke(c, "OnDestroy");
            c.m_Destroyed = true;
            c.gameObject.m_Components.Remove(c);
            if (c is MonoBehaviour mb) s_Behaviours.Remove(mb);
        }

        internal static void MakeRect(GameObject go)
        {
            var old = go.m_Transform;
            var rt = new RectTransform { m_GameObject = go };
            rt.m_Parent = old.m_Parent;
            var sib = old.Siblings; sib[sib.IndexOf(old)] = rt;
            foreach (var ch in old.m_Children) { ch.m_Parent = rt; rt.m_Children.Add(ch); }
            rt.m_LocalScale = old.m_LocalScale;
            go.m_Components[0] = rt; go.m_Transform = rt;
            old.m_Destroyed = true;
            rt.m_Awoken = true;
        }

        internal static IEnumerable<T> Below<T>(Transform root, bool includeInactive)
        {
            if (root == null || (!includeInactive && !root.gameObject.activeInHierarchy)) yield break;
            var stack = new Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                foreach (var c in t.gameObject.m_Components.ToArray()) if (c is T x) yield return x;
                for (int i = t.m_Children.Count - 1; i >= 0; i--)
                    if (includeInactive || t.m_Children[i].gameObject.activeSelf) stack.Push(t.m_Children[i]);
            }
        }
        internal static IEnumerable<T> Above<T>(Transform t, bool includeInactive)
        {
            for (; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.m_Components.ToArray()) if (c is T x) yield return x;
            }
        }
        internal static IEnumerable<Object> AllLive(Type type)
        {
            foreach (var go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToArray()) if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
            foreach (var a in s_Assets.ToArray()) if (type.IsInstanceOfType(a) && !a.m_Destroyed) yield return a;
        }
        internal static IEnumerable<Object> FindLive(Type type, bool includeInactive)
        {
            foreach (var o in AllLive(type))
            {
                var go = o as GameObject ?? (o as Component)?.gameObject;
                if (go != null && !includeInactive && !go.activeInHierarchy) continue;
                yield return o;
            }
        }
        internal static T[] FindLiveArray<T>(bool includeInactive) where T : Object
        {
            var l = new List<T>();
            foreach (var o in FindLive(typeof(T), includeInactive)) l.Add((T)o);
            return l.ToArray();
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var a = original.CloneShallow();
                a.m_Destroyed = false; a.AssignNewId(); s_Assets.Add(a);
                a.name = original.name + "(Clone)";
                return a;
            }
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(srcGo, map);
            copy.name = srcGo.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Value is Component c && !(c is Transform)) Remap(c, map);
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            copy.SetActive(srcGo.activeSelf);
            return map[original];
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.SetActive(false);
            map[src] = go; map[src.transform] = go.transform;
            go.layer = src.layer; go.tag = src.tag;
            CopyTransform(src.transform, go.transform);
            foreach (var c in src.m_Components)
            {
                if (c is Transform) continue;
                // MemberwiseClone copies every field, including private fields that are not
                // serialized. Unity's Instantiate copies only serialized fields, so state a
                // behaviour keeps outside serialization carries over to clones in this stub.
                var n = (Component)c.CloneShallow();
                n.AssignNewId();
                n.m_GameObject = go; n.m_Awoken = n.m_OnEnabled = n.m_Started = false;
                go.m_Components.Add(n);
                if (n is MonoBehaviour mb) s_Behaviours.Add(mb);
                map[c] = n;
            }
            foreach (var ch in src.transform.m_Children)
            {
                var cc = CloneTree(ch.gameObject, map);
                cc.transform.SetParent(go.transform, false);
                CopyTransform(ch, cc.transform);
                cc.SetActive(ch.gameObject.activeSelf);
            }
            return go;
        }
        static void CopyTransform(Transform s, Transform d)
        {
            d.m_LocalScale = s.m_LocalScale;
            if (s is RectTransform rs && d is RectTransform rd)
            {
                rd.anchorMin = rs.anchorMin; rd.anchorMax = rs.anchorMax; rd.pivot = rs.pivot;
                rd.sizeDelta = rs.sizeDelta; rd.anchoredPosition3D = rs.anchoredPosition3D;
            }
            else d.m_LocalPosition = s.m_LocalPosition;
        }
        // Object references inside the copied hierarchy point to the copies; listeners added at run time
        // are not copied (fresh UnityEvents), and lists/arrays get their own copy.
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType) && !IsList(f.FieldType)) continue;
                    object v = f.GetValue(c);
                    if (v == null) continue;
                    // Field values that are neither Objects, UnityEvents, arrays nor Lists, such
                    // as nested serializable class instances, stay shared between the original and
                    // the copy. Unity's serialized copy gives the clone its own instances.
                    if (v is Object o) { if (map.TryGetValue(o, out var n)) f.SetValue(c, n); }
                    else if (v is Events.UnityEventBase) f.SetValue(c, Activator.CreateInstance(v.GetType(), true));
                    else if (v is Array arr) { var a2 = (Array)arr.Clone(); RemapList(a2, map); f.SetValue(c, a2); }
                    else if (IsList(v.GetType())) { var l2 = (IList)Activator.CreateInstance(v.GetType(), v); RemapList(l2, map); f.SetValue(c, l2); }
                }
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static void RemapList(IList l, Dictionary<Object, Object> map)
        {
            for (int i = 0; i < l.Count; i++) if (l[i] is Object o && map.TryGetValue(o, out var n)) l[i] = n;
        }

    }
}
