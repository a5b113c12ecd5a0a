// Stand-in for More Effective Coroutines (MEC, namespace MovementEffects): a scheduler of IEnumerator<float> coroutines ticked by a hidden runner object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MovementEffects
{
    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        private readonly int m_id;

        internal CoroutineHandle(int id)
        {
            m_id = id;
        }

        public bool IsValid
        {
            get { return m_id != 0; }
        }

        internal int Id
        {
            get { return m_id; }
        }

        public bool Equals(CoroutineHandle other)
        {
            return m_id == other.m_id;
        }

        public override bool Equals(object other)
        {
            return other is CoroutineHandle && Equals((CoroutineHandle)other);
        }

        public override int GetHashCode()
        {
            return m_id;
        }

        public static bool operator ==(CoroutineHandle a, CoroutineHandle b)
        {
            return a.m_id == b.m_id;
        }

        public static bool operator !=(CoroutineHandle a, CoroutineHandle b)
        {
            return a.m_id != b.m_id;
        }
    }

    public class Timing : MonoBehaviour
    {
        private class Routine
        {
            public int id;
            public IEnumerator<float> enumerator;
            public float resumeTime;
            public int waitFor;
            public bool done;
        }

        public const float WaitForOneFrame = float.NegativeInfinity;

        private static Timing m_instance;
        private static int m_nextId;
        private static int m_pendingWait;
        private static bool m_running;

        private readonly List<Routine> m_routines = new List<Routine>();
        private readonly Dictionary<int, Routine> m_byId = new Dictionary<int, Routine>();
        private float m_localTime;

        public static float LocalTime
        {
            get { return Instance.m_localTime; }
        }

        public static Timing Instance
        {
            get
            {
                if (m_instance == null)
                {
                    GameObject go = new GameObject("[Timing]");
                    DontDestroyOnLoad(go);
                    m_instance = go.AddComponent<Timing>();
                    m_running = false;
                }
                return m_instance;
            }
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            if (coroutine == null)
            {
                return new CoroutineHandle();
            }
            Timing timing = Instance;
            Routine routine = new Routine { id = ++m_nextId, enumerator = coroutine, resumeTime = float.NegativeInfinity };
            timing.m_routines.Add(routine);
            timing.m_byId.Add(routine.id, routine);
            // As in MEC, the first step runs at once, also when started from another coroutine.
            bool wasRunning = m_running;
            m_running = true;
            try
            {
                timing.Step(routine);
            }
            finally
            {
                m_running = wasRunning;
            }
            if (!m_running && routine.done)
            {
                timing.m_routines.Remove(routine);
            }
            return new CoroutineHandle(routine.id);
        }

        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime))
            {
                waitTime = 0f;
            }
            return LocalTime + waitTime;
        }

        /// <summary>
        /// Used as `yield return Timing.WaitUntilDone(handle)`: the calling coroutine sleeps until
        /// the other one ends or is killed. A handle that is not running gives no wait.
        /// </summary>
        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            if (m_instance != null && m_instance.m_byId.ContainsKey(otherCoroutine.Id))
            {
                m_pendingWait = otherCoroutine.Id;
                return float.NaN;
            }
            return 0f;
        }

        public static int KillCoroutines(CoroutineHandle handle)
        {
            if (m_instance == null)
            {
                return 0;
            }
            Routine routine;
            if (!m_instance.m_byId.TryGetValue(handle.Id, out routine))
            {
                return 0;
            }
            m_instance.Finish(routine);
            return 1;
        }

        private void Update()
        {
            if (m_instance != this)
            {
                return;
            }
            // Only this one clock exists here, advanced in Update by Time.deltaTime; MEC also runs
            // coroutines in other segments, such as FixedUpdate and LateUpdate, each with its own
            // time.
            m_localTime += Time.deltaTime;
            m_running = true;
            try
            {
                // Coroutines started during this pass have run their first step already.
                for (int i = 0, count = m_routines.Count; i < count; ++i)
                {
                    Routine routine = m_routines[i];
                    if (routine.done)
                    {
                        continue;
                    }
                    if (routine.waitFor != 0)
                    {
                        if (m_byId.ContainsKey(routine.waitFor))
                        {
                            continue;
                        }
                        routine.waitFor = 0;
                    }
                    else if (routine.resumeTime > m_localTime + 0.0005f)
                    {
                        continue;
                    }
                    Step(routine);
                }
            }
            finally
            {
                m_running = false;
            }
            m_routines.RemoveAll(r => r.done);
        }

        private void Step(Routine routine)
        {
            bool alive;
            m_pendingWait = 0;
            try
            {
                alive = routine.enumerator.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                alive = false;
            }
            int waitFor = m_pendingWait;
            m_pendingWait = 0;
            if (routine.done)
            {
                return;
            }
            if (!alive)
            {
                Finish(routine);
                return;
            }
            float current = routine.enumerator.Current;
            if (float.IsNaN(current))
            {
                routine.waitFor = waitFor != routine.id && m_byId.ContainsKey(waitFor) ? waitFor : 0;
                routine.resumeTime = float.NegativeInfinity;
            }
            else
            {
                routine.waitFor = 0;
                routine.resumeTime = current;
            }
        }

        private void Finish(Routine routine)
        {
            routine.done = true;
            m_byId.Remove(routine.id);
            if (!m_running)
            {
                m_routines.Remove(routine);
            }
        }
    }

    public static class MECExtensionMethods
    {
        /// <summary>
        /// Runs the coroutine only while the GameObject exists and is active in the hierarchy.
        /// </summary>
        public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
        {
            while (gameObject != null && gameObject.activeInHierarchy && coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }
    }
}
