// Stand-in for Unity's engine: Coroutine and the yield instructions, resumed by Engine with Unity's rules.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal int m_waitFrame;
        internal bool m_waitInEndOfFrame;
        internal float m_waitUntil;
        internal bool m_done;

        internal bool WaitsForEndOfFrame
        {
            get { return m_wait is WaitForEndOfFrame; }
        }

        internal bool Ready(bool endOfFrame)
        {
            if (m_wait is WaitForEndOfFrame)
            {
                return endOfFrame && (Engine.frameCount > m_waitFrame || !m_waitInEndOfFrame);
            }
            if (endOfFrame || Engine.frameCount <= m_waitFrame)
            {
                return false;
            }
            if (m_wait is WaitForSeconds)
            {
                return Time.time >= m_waitUntil;
            }
            if (m_wait is CustomYieldInstruction)
            {
                return !((CustomYieldInstruction)m_wait).keepWaiting;
            }
            if (m_wait is AsyncOperation)
            {
                return ((AsyncOperation)m_wait).isDone;
            }
            if (m_wait is Coroutine)
            {
                return ((Coroutine)m_wait).m_done;
            }
            return true;
        }

        internal void Advance(bool endOfFrame)
        {
            while (!m_done)
            {
                IEnumerator top = m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_done = true;
                    return;
                }
                if (m_done)
                {
                    return;
                }
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0)
                    {
                        m_done = true;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    m_stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is Coroutine && ((Coroutine)y).m_done)
                {
                    continue;
                }
                m_wait = y;
                m_waitFrame = Engine.frameCount;
                m_waitInEndOfFrame = endOfFrame;
                if (y is WaitForSeconds)
                {
                    m_waitUntil = Time.time + ((WaitForSeconds)y).m_seconds;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal float m_progress;

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress
        {
            get { return m_isDone ? 1f : m_progress; }
        }

        /// <summary>
        /// Complete itself does not check this flag; in Unity a scene load with it false holds at
        /// progress 0.9 and isDone stays false until it is set true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// A handler added after Complete has run is never called here; Unity calls a handler added
        /// to an already finished operation right away.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            m_isDone = true;
            m_progress = 1f;
            if (completed != null)
            {
                completed(this);
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;

        public Object asset
        {
            get { return m_asset; }
        }
    }
}
