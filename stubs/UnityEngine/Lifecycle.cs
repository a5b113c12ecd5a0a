// Stand-in for Unity's engine: the messages Awake, OnEnable, OnDisable and OnDestroy as Unity sends them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly Dictionary<string, MethodInfo> s_cache = new Dictionary<string, MethodInfo>();

        public static MethodInfo Find(Type type, string name, int argCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + argCount;
            MethodInfo found;
            if (s_cache.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            s_cache[key] = found;
            return found;
        }

        public static bool Has(object c, string name)
        {
            return Find(c.GetType(), name, 0) != null;
        }

        public static object Call(object c, string name, object[] args = null)
        {
            MethodInfo m = Find(c.GetType(), name, args == null ? 0 : args.Length);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }

    internal static class Lifecycle
    {
        private static bool IsEnabled(Component c)
        {
            Behaviour b = c as Behaviour;
            return b == null || b.m_enabled;
        }

        private static void AwakeAndEnable(Component c)
        {
            if (!Object.IsAlive(c) || c is Transform || !c.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Engine.Track(c);
                Messages.Call(c, "Awake");
            }
            if (Object.IsAlive(c) && IsEnabled(c) && !c.m_enableCalled && c.gameObject.activeInHierarchy)
            {
                c.m_enableCalled = true;
                Messages.Call(c, "OnEnable");
            }
        }

        private static void Disable(Component c)
        {
            if (c.m_enableCalled)
            {
                c.m_enableCalled = false;
                Messages.Call(c, "OnDisable");
            }
        }

        public static void Added(Component c)
        {
            AwakeAndEnable(c);
        }

        public static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                AwakeAndEnable(c);
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        public static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                Disable(c);
                if (c is MonoBehaviour)
                {
                    Engine.StopCoroutines((MonoBehaviour)c, null);
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        public static void EnabledChanged(Behaviour b)
        {
            if (b.m_gameObject == null || !b.m_gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.m_enabled)
            {
                AwakeAndEnable(b);
            }
            else
            {
                Disable(b);
            }
        }

        public static void DestroyComponent(Component c)
        {
            if (!Object.IsAlive(c) || c is Transform)
            {
                return;
            }
            Disable(c);
            if (c.m_awoken)
            {
                Messages.Call(c, "OnDestroy");
            }
            MarkDestroyed(c);
            if (c.m_gameObject != null)
            {
                c.m_gameObject.m_components.Remove(c);
            }
        }

        private static void MarkDestroyed(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour)
            {
                Engine.StopCoroutines((MonoBehaviour)c, null);
                Engine.CancelInvokes((MonoBehaviour)c, null);
            }
        }

        public static void DestroyGameObject(GameObject go)
        {
            if (!Object.IsAlive(go))
            {
                return;
            }
            if (go.activeInHierarchy)
            {
                Deactivate(go);
            }
            SendDestroy(go);
            Transform t = go.transform;
            if (t.m_parent != null)
            {
                t.m_parent.m_children.Remove(t);
                t.m_parent = null;
            }
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (Object.IsAlive(c) && c.m_awoken && !(c is Transform))
                {
                    Messages.Call(c, "OnDestroy");
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                SendDestroy(child.gameObject);
            }
            foreach (Component c in go.m_components.ToArray())
            {
                MarkDestroyed(c);
            }
            go.m_destroyed = true;
            Engine.Unregister(go);
        }
    }
}
