// Stand-in for Unity's engine: Instantiate's copy of a GameObject tree (serialized fields, inner references remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Skip = new object();

        internal static Transform TransformOf(Object o)
        {
            if (o is GameObject)
            {
                return ((GameObject)o).transform;
            }
            return o is Component ? ((Component)o).transform : null;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
            {
                return false;
            }
            // The engine's own components keep their settings in properties, which Unity serializes natively.
            bool engineProperty = f.DeclaringType.Namespace != null && f.DeclaringType.Namespace.StartsWith("UnityEngine") && f.IsDefined(typeof(CompilerGeneratedAttribute), false);
            return f.IsPublic || engineProperty || f.IsDefined(typeof(SerializeField), true);
        }

        public static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Transform source = TransformOf(original);
            if (source == null)
            {
                return original.ShallowCopy();
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CreateTree(source.gameObject, map);
            root.name = source.gameObject.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
                    if (pair.Key is Behaviour)
                    {
                        ((Behaviour)pair.Value).m_enabled = ((Behaviour)pair.Key).m_enabled;
                    }
                }
            }
            if (parent != null)
            {
                Vector3 worldPos = root.transform.localPosition;
                root.transform.m_parent = parent;
                parent.m_children.Add(root.transform);
                root.m_scene = parent.gameObject.m_scene;
                // Only position is reapplied here, and it comes from the source's local position,
                // whereas Unity's Instantiate with instantiateInWorldSpace true keeps the
                // original's world position and rotation.
                if (worldPositionStays)
                {
                    root.transform.position = worldPos;
                }
            }
            Lifecycle.Activate(root);
            return (Object)map[original];
        }

        private static GameObject CreateTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name, true);
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go;
            Transform st = src.transform;
            Transform t = go.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            RectTransform sr = st as RectTransform;
            RectTransform tr = t as RectTransform;
            if (sr != null && tr != null)
            {
                tr.anchorMin = sr.anchorMin;
                tr.anchorMax = sr.anchorMax;
                tr.pivot = sr.pivot;
                tr.sizeDelta = sr.sizeDelta;
            }
            map[st] = t;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || !Object.IsAlive(c))
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_children)
            {
                GameObject childCopy = CreateTree(child.gameObject, map);
                childCopy.transform.m_parent = t;
                t.m_children.Add(childCopy.transform);
            }
            return go;
        }

        private static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth = 0)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f))
                    {
                        continue;
                    }
                    object value = CloneValue(f.GetValue(src), map, depth);
                    if (value != Skip)
                    {
                        f.SetValue(dst, value);
                    }
                }
            }
        }

        private static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null array, List or Serializable class value stays null here; Unity's serializer
            // gives such a field an empty array or list or a new instance.
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Object)
            {
                object mapped;
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            if (depth > 8)
            {
                return Skip;
            }
            Type type = value.GetType();
            if (type.IsArray)
            {
                Array src = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    object item = CloneValue(src.GetValue(i), map, depth + 1);
                    copy.SetValue(item == Skip ? null : item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in src)
                {
                    object c = CloneValue(item, map, depth + 1);
                    copy.Add(c == Skip ? null : c);
                }
                return copy;
            }
            // The copy takes the value's runtime type, so a subclass instance stays a subclass;
            // Unity's serializer, without SerializeReference, stores it as the field's declared
            // type.
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(IDictionary).IsAssignableFrom(type))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, type, map, depth + 1);
                return copy;
            }
            return Skip;
        }
    }
}
