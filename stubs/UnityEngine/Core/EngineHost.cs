// Stand-in for Unity's player loop (UnityEngine): the host drives frames, scene loads, pause and quit.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        internal static List<Coroutine> s_Coroutines = new List<Coroutine>();
        static Action s_Build;
        static bool s_FirstLoad = true, s_ReloadPending;
        internal static bool s_Loading;
        public static bool HasQuit { get; private set; }

        internal static void LogException(Exception ex) { Debug.LogError(ex.GetType().FullName + ": " + ex.Message + "\n" + ex.StackTrace); }

        static List<MonoBehaviour> Behaviours()
        {
            var r = new List<MonoBehaviour>();
            foreach (var go in GameObject.s_All.ToArray())
                foreach (var c in go.m_Components) if (c is MonoBehaviour mb) r.Add(mb);
            return r;
        }
        static void CallAll(string msg, params object[] args)
        {
            foreach (var mb in Behaviours())
                if (!mb.m_Destroyed && mb.m_OnEnabled && mb.m_GameObject.activeInHierarchy) mb.Internal_Send(msg, args);
        }

        public static void Step(float dt)
        {
            if (dt < 0f) dt = 0f;
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.realtimeSinceStartup += dt;
            // deltaTime is the zero-floored dt times timeScale with no upper cap, whereas Unity
            // also limits it to Time.maximumDeltaTime.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            foreach (var mb in Behaviours())
                if (!mb.m_Started && !mb.m_Destroyed && mb.m_OnEnabled && mb.m_GameObject.activeInHierarchy) { mb.m_Started = true; mb.Internal_Send("Start"); }
            RaycastHit hit; // OnMouseDown goes to the scripts of the collider under a press, before Update
            if (Input.GetMouseButtonDown(0) && Camera.main != null && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
                foreach (var mb in hit.collider.GetComponents<MonoBehaviour>()) if (mb.enabled) mb.Internal_Send("OnMouseDown");
            // Only Update and LateUpdate are broadcast; FixedUpdate, which Unity runs on its fixed
            // timestep before Update, is never sent here.
            CallAll("Update");
            foreach (var co in s_Coroutines.ToArray()) if (co.Ready()) co.Resume();
            CallAll("LateUpdate");
            Canvas.ForceUpdateCanvases();
            foreach (var co in s_Coroutines.ToArray())
                if (co.m_EndOfFrame && !co.m_Done && co.m_WaitFrame <= Time.frameCount + 1) co.Resume();
            ProcessDestroys();
            Input.HostEndFrame();
            if (s_ReloadPending) { s_ReloadPending = false; Reload(); }
        }

        static void ProcessDestroys()
        {
            var due = new List<Object>();
            for (int i = 0; i < s_PendingDestroy.Count; i++)
                if (s_PendingDestroy[i].Value <= Time.time) { due.Add(s_PendingDestroy[i].Key); s_PendingDestroy.RemoveAt(i--); }
            foreach (var o in due) Object.DestroyImmediate(o);
        }

        public static void LoadScene(Action build)
        {
            s_Build = build;
            if (s_FirstLoad) RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad, build);
            foreach (var go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad) go.Internal_Destroy(true);
            s_PendingDestroy.RemoveAll(p => p.Key.m_Destroyed);
            s_Loading = true;
            try { build?.Invoke(); }
            finally { s_Loading = false; }
            foreach (var go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null && go.activeInHierarchy) GameObject.Activate(go);
            if (s_FirstLoad) { s_FirstLoad = false; RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad, build); }
        }
        public static void Reload() { LoadScene(s_Build); }
        internal static void RequestReload() { s_ReloadPending = true; }

        public static void Pause(bool paused)
        {
            foreach (var mb in Behaviours())
                if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) mb.Internal_Send("OnApplicationPause", paused);
        }
        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            foreach (var mb in Behaviours())
                if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) mb.Internal_Send("OnApplicationQuit");
            foreach (var go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) go.Internal_Destroy(true);
        }

        static void RunInitializers(RuntimeInitializeLoadType when, Action build)
        {
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            if (build != null) queue.Enqueue(build.Method.Module.Assembly);
            var entry = Assembly.GetEntryAssembly();
            if (entry != null) queue.Enqueue(entry);
            var list = new List<Assembly>();
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                if (a.IsDynamic || !seen.Add(a.FullName)) continue;
                string n = a.GetName().Name;
                if (n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard") continue;
                list.Add(a);
                foreach (var r in a.GetReferencedAssemblies())
                {
                    if (seen.Contains(r.FullName)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
                }
            }
            foreach (var a in list)
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                foreach (var t in types)
                {
                    if (t == null) continue;
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var at = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (at == null || at.loadType != when || m.GetParameters().Length != 0) continue;
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException ex) { LogException(ex.InnerException ?? ex); }
                    }
                }
            }
        }
    }
}
