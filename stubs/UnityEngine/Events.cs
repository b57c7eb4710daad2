// Stand-in for Unity's events and scenes (UnityEngine.Events, UnityEngine.SceneManagement), used because the
// real engine can't be had here.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>
    /// Keeps runtime listener lists that Invoke calls in order over a copy, and a scene record
    /// whose handle SceneManager.Load advances on each load.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();
        public void RemoveAllListeners() => m_Calls.Clear();
        /// <summary>Stand-in only: the number of listeners added at run time.</summary>
        public int ListenerCount => m_Calls.Count;
        protected void Add(Delegate d) { if (d != null) m_Calls.Add(d); }
        /// <summary>
        /// Only the last matching listener is removed, whereas Unity removes every match.
        /// </summary>
        protected void Remove(Delegate d) { int i = m_Calls.LastIndexOf(d); if (i >= 0) m_Calls.RemoveAt(i); }
        protected Delegate[] Calls => m_Calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Calls) a(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Calls) a(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal string m_Name;
        public string name => m_Name;
        public bool IsValid() => m_Handle > 0;
        public GameObject[] GetRootGameObjects() => new List<GameObject>(Engine.Roots).ToArray();
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { m_Handle = 1, m_Name = "Main" };
        static int s_NextHandle = 2;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => s_Active;
        internal static void Load(string name)
        {
            s_Active = new Scene { m_Handle = s_NextHandle++, m_Name = name };
            sceneLoaded?.Invoke(s_Active, LoadSceneMode.Single);
        }
    }
}
