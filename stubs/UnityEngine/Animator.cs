// Stand-in for Unity's engine: Animator, which records the state played and the parameters set (no clips run).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_hash;
        internal float m_length;
        internal float m_normalizedTime;

        public float length
        {
            get { return m_length; }
        }

        public float normalizedTime
        {
            get { return m_normalizedTime; }
        }

        public int shortNameHash
        {
            get { return m_hash; }
        }

        public int fullPathHash
        {
            get { return m_hash; }
        }

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == m_hash;
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public sealed class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        private readonly HashSet<int> m_triggers = new HashSet<int>();
        private int m_stateHash;

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>Name of the state last played (or null).</summary>
        public string currentState
        {
            get
            {
                string name;
                return s_names.TryGetValue(m_stateHash, out name) ? name : null;
            }
        }

        /// <summary>Triggers set and not reset, by name.</summary>
        public IEnumerable<string> triggers
        {
            get
            {
                foreach (int hash in m_triggers)
                {
                    yield return s_names[hash];
                }
            }
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char ch in name)
                {
                    hash = (hash ^ ch) * 16777619;
                }
                lock (s_names)
                {
                    s_names[hash] = name;
                }
                return hash;
            }
        }

        public void Play(string stateName)
        {
            Play(StringToHash(stateName), -1, 0f);
        }

        public void Play(string stateName, int layer)
        {
            Play(StringToHash(stateName), layer, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash)
        {
            Play(stateNameHash, -1, 0f);
        }

        public void Play(int stateNameHash, int layer)
        {
            Play(stateNameHash, layer, 0f);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // Layer and normalizedTime are ignored and the state is current at once; Unity
            // switches state on the next evaluation and starts it at the given normalized time.
            m_stateHash = stateNameHash;
        }

        /// <summary>Evaluates the animator at once; the state last played is already current here.</summary>
        public void Update(float deltaTime)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Length and normalizedTime are fixed, so a state always looks finished, and
            // fullPathHash equals shortNameHash; in Unity they follow the playing clip, and
            // fullPathHash hashes the layer-qualified name.
            return new AnimatorStateInfo { m_hash = m_stateHash, m_length = 0f, m_normalizedTime = 1f };
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            // The trigger stays set until ResetTrigger; in Unity a transition that uses it also
            // clears it.
            m_triggers.Add(id);
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            m_triggers.Remove(id);
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            m_bools[id] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return m_bools.TryGetValue(StringToHash(name), out value) && value;
        }

        public void SetFloat(string name, float value)
        {
            m_floats[StringToHash(name)] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return m_floats.TryGetValue(StringToHash(name), out value) ? value : 0f;
        }

        public void SetInteger(string name, int value)
        {
            m_ints[StringToHash(name)] = value;
        }

        public int GetInteger(string name)
        {
            int value;
            return m_ints.TryGetValue(StringToHash(name), out value) ? value : 0;
        }
    }
}
