// Stand-in for Unity's engine: the run loop the host drives (frames, scenes, destroys, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Engine
    {
        private class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float rate;
            public int frame;
        }

        private class PendingDestroy
        {
            public Object target;
            public float due;
        }

        private class PendingLoad
        {
            public string scene;
            public AsyncOperation operation;
        }

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Component> s_behaviours = new List<Component>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Invocation> s_invokes = new List<Invocation>();
        private static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();
        private static readonly List<PendingLoad> s_loads = new List<PendingLoad>();
        private static readonly List<AsyncOperation> s_asyncOps = new List<AsyncOperation>();
        private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Object> s_resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<Action> s_mainThreadActions = new List<Action>();
        private static bool s_quitSent;

        public static int frameCount { get; private set; }

        public static bool quitRequested { get; set; }

        internal static string activeScene { get; private set; } = string.Empty;

        public static void AddScene(string name, Action build)
        {
            s_scenes[name] = build;
        }

        /// <summary>A GameObject (or component) registered here becomes a prefab asset: out of the scene,
        /// dormant (no messages), found only through Resources; add its components after registering.</summary>
        public static void RegisterResource(string path, Object obj)
        {
            s_resources[path] = obj;
            Transform t = Cloner.TransformOf(obj);
            if (t != null)
            {
                GameObject root = t.root.gameObject;
                root.m_asset = true;
                s_objects.Remove(root);
            }
        }

        internal static bool HasScene(string name)
        {
            return s_scenes.ContainsKey(name);
        }

        internal static Object GetResource(string path)
        {
            Object obj;
            return s_resources.TryGetValue(path, out obj) ? obj : null;
        }

        /// <summary>Queues an action from any thread for the next frame, where it runs after Update on
        /// the thread that plays the frames (Unity's main thread).</summary>
        public static void RunOnMainThread(Action action)
        {
            lock (s_mainThreadActions)
            {
                s_mainThreadActions.Add(action);
            }
        }

        public static bool Run(Func<bool> until, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (until())
                {
                    return true;
                }
                if (quitRequested)
                {
                    return false;
                }
                Step();
            }
            return until();
        }

        public static void Step()
        {
            frameCount++;
            Time.Advance();
            s_behaviours.RemoveAll(c => !Object.IsAlive(c));
            foreach (Component c in s_behaviours.ToArray())
            {
                if (Object.IsAlive(c) && c.m_awoken && !c.m_started && IsActive(c))
                {
                    c.m_started = true;
                    IEnumerator routine = Messages.Call(c, "Start") as IEnumerator;
                    if (routine != null && c is MonoBehaviour)
                    {
                        StartCoroutine((MonoBehaviour)c, routine, null);
                    }
                }
            }
            SendToStarted("Update");
            RunMainThreadActions();
            RunInvokes();
            RunCoroutines(false);
            SendToStarted("LateUpdate");
            RunCoroutines(true);
            // Destroys run only after the end-of-frame coroutines, so those coroutines still see
            // objects scheduled this frame with no delay. In Unity such objects are gone before
            // rendering, which is before WaitForEndOfFrame resumes.
            RunDestroys();
            RunLoads();
            Input.EndFrame();
            if (quitRequested && !s_quitSent)
            {
                s_quitSent = true;
                SendToAll("OnApplicationQuit", null);
            }
        }

        public static void Pause(bool paused)
        {
            SendToAll("OnApplicationPause", new object[] { paused });
        }

        public static void Reset()
        {
            // OnDisable/OnDestroy may make new objects (lazy singletons): destroy until none is left.
            for (List<GameObject> live = AllObjects(); live.Count > 0; live = AllObjects())
            {
                foreach (GameObject go in live)
                {
                    Lifecycle.DestroyGameObject(go);
                }
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_loads.Clear();
            s_asyncOps.Clear();
            s_scenes.Clear();
            s_resources.Clear();
            lock (s_mainThreadActions)
            {
                s_mainThreadActions.Clear();
            }
            s_quitSent = false;
            quitRequested = false;
            frameCount = 0;
            activeScene = string.Empty;
            Time.Reset();
            Input.Reset();
            Application.ResetSettings();
            PlayerPrefs.ClearCache();
            Advertisements.Advertisement.Reset();
        }

        private static bool IsActive(Component c)
        {
            Behaviour b = c as Behaviour;
            return c.m_gameObject != null && c.m_gameObject.activeInHierarchy && (b == null || b.m_enabled);
        }

        private static void SendToStarted(string message)
        {
            foreach (Component c in s_behaviours.ToArray())
            {
                if (Object.IsAlive(c) && c.m_started && IsActive(c) && Messages.Has(c, message))
                {
                    Messages.Call(c, message);
                }
            }
        }

        private static void SendToAll(string message, object[] args)
        {
            foreach (Component c in s_behaviours.ToArray())
            {
                if (Object.IsAlive(c) && c.m_gameObject.activeInHierarchy)
                {
                    Messages.Call(c, message, args);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            go.m_scene = activeScene;
            s_objects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            s_objects.Remove(go);
        }

        internal static void Track(Component c)
        {
            s_behaviours.Add(c);
        }

        internal static List<GameObject> AllObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in s_objects)
            {
                if (Object.IsAlive(go))
                {
                    list.Add(go);
                }
            }
            return list;
        }

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            List<Object> list = new List<Object>();
            foreach (GameObject go in AllObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    list.Add(go);
                    continue;
                }
                foreach (Component c in go.m_components)
                {
                    if (Object.IsAlive(c) && type.IsInstanceOfType(c))
                    {
                        list.Add(c);
                    }
                }
            }
            return list;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroys.Add(new PendingDestroy { target = obj, due = Time.time + delay });
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject)
            {
                Lifecycle.DestroyGameObject((GameObject)obj);
            }
            else if (obj is Component)
            {
                Lifecycle.DestroyComponent((Component)obj);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        private static void RunDestroys()
        {
            foreach (PendingDestroy d in s_destroys.ToArray())
            {
                if (Time.time >= d.due)
                {
                    s_destroys.Remove(d);
                    if (Object.IsAlive(d.target))
                    {
                        DestroyNow(d.target);
                    }
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_owner = owner;
            co.m_routine = routine;
            co.m_methodName = methodName;
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            co.Advance(false);
            if (co.m_done)
            {
                s_coroutines.Remove(co);
            }
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, object which)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_owner != owner)
                {
                    continue;
                }
                if (which == null || which == co || which == co.m_routine || (which is string && (string)which == co.m_methodName))
                {
                    co.m_done = true;
                    s_coroutines.Remove(co);
                }
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done || !Object.IsAlive(co.m_owner))
                {
                    co.m_done = true;
                    s_coroutines.Remove(co);
                    continue;
                }
                if (co.Ready(endOfFrame))
                {
                    co.Advance(endOfFrame);
                    if (co.m_done)
                    {
                        s_coroutines.Remove(co);
                    }
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            s_invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + time, rate = rate, frame = frameCount });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_invokes.Exists(i => i.owner == owner && (method == null || i.method == method));
        }

        private static void RunMainThreadActions()
        {
            Action[] actions;
            lock (s_mainThreadActions)
            {
                actions = s_mainThreadActions.ToArray();
                s_mainThreadActions.Clear();
            }
            foreach (Action action in actions)
            {
                action();
            }
        }

        private static void RunInvokes()
        {
            foreach (Invocation inv in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(inv) || frameCount <= inv.frame || Time.time < inv.due)
                {
                    continue;
                }
                if (!Object.IsAlive(inv.owner))
                {
                    s_invokes.Remove(inv);
                    continue;
                }
                if (inv.rate > 0f)
                {
                    inv.due += inv.rate;
                    inv.frame = frameCount;
                }
                else
                {
                    s_invokes.Remove(inv);
                }
                Messages.Call(inv.owner, inv.method);
            }
        }

        internal static void AddAsync(AsyncOperation op)
        {
            s_asyncOps.Add(op);
        }

        internal static AsyncOperation QueueLoad(string scene)
        {
            AsyncOperation op = new AsyncOperation();
            s_loads.Add(new PendingLoad { scene = scene, operation = op });
            return op;
        }

        private static void RunLoads()
        {
            // Every operation handed to AddAsync completes at the end of the frame in which it was
            // queued, whatever its work; in Unity an async operation can take several frames.
            foreach (AsyncOperation op in s_asyncOps.ToArray())
            {
                s_asyncOps.Remove(op);
                op.Complete();
            }
            foreach (PendingLoad load in s_loads.ToArray())
            {
                if (!load.operation.allowSceneActivation)
                {
                    load.operation.m_progress = 0.9f;
                    continue;
                }
                s_loads.Remove(load);
                SwitchScene(load.scene);
                load.operation.Complete();
            }
        }

        private static void SwitchScene(string name)
        {
            foreach (GameObject go in AllObjects())
            {
                if (go.transform.parent == null && !go.m_dontDestroyOnLoad)
                {
                    Lifecycle.DestroyGameObject(go);
                }
            }
            activeScene = name;
            Time.SceneLoaded();
            Action build;
            if (s_scenes.TryGetValue(name, out build) && build != null)
            {
                build();
            }
        }
    }
}
