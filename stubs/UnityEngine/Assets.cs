// Stand-in for Unity's engine: asset types (blank placeholders that hold their values; nothing is drawn or played).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            m_bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public byte[] bytes
        {
            get { return (byte[])m_bytes.Clone(); }
        }

        public string text
        {
            get
            {
                int start = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
            }
        }
    }

    public class Texture : Object
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }

        public Rect rect { get; set; }

        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));

        public Vector2[] vertices { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) };

        public Vector2[] uv { get; set; } = { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };

        public ushort[] triangles { get; set; } = { 0, 1, 2, 2, 3, 0 };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot is ignored and bounds, vertices, uv and triangles keep their unit-quad
            // defaults; Unity derives them from the rect, pivot and pixels per unit.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Font : Object
    {
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            // A shader is made for any name; Unity's Find returns null when no shader has it.
            return new Shader { name = name };
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Vector2> m_offsets = new Dictionary<int, Vector2>();
        private Vector2 m_scale = Vector2.one;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_colors = new Dictionary<int, Color>(source.m_colors);
            m_offsets = new Dictionary<int, Vector2>(source.m_offsets);
            m_scale = source.m_scale;
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID)
        {
            Color c;
            return m_colors.TryGetValue(nameID, out c) ? c : Color.white;
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            m_colors[nameID] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 v;
            return m_offsets.TryGetValue(Shader.PropertyToID(name), out v) ? v : Vector2.zero;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            m_offsets[Shader.PropertyToID(name)] = value;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }

        public bool isReadyToPlay
        {
            // This is always true and loadState is always Loaded; in Unity both follow the clip's
            // loading state.
            get { return true; }
        }

        public AudioDataLoadState loadState
        {
            get { return AudioDataLoadState.Loaded; }
        }
    }

    public enum AudioDataLoadState
    {
        Unloaded,
        Loading,
        Loaded,
        Failed
    }

    public class AnimationCurve
    {
        private readonly float m_timeStart;
        private readonly float m_valueStart;
        private readonly float m_timeEnd;
        private readonly float m_valueEnd;

        public AnimationCurve(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            m_timeStart = timeStart;
            m_valueStart = valueStart;
            m_timeEnd = timeEnd;
            m_valueEnd = valueEnd;
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(timeStart, valueStart, timeEnd, valueEnd);
        }

        public float Evaluate(float time)
        {
            if (m_timeEnd <= m_timeStart)
            {
                return time < m_timeStart ? m_valueStart : m_valueEnd;
            }
            float t = Mathf.Clamp01((time - m_timeStart) / (m_timeEnd - m_timeStart));
            float s = t * t * (3f - 2f * t);
            return m_valueStart + (m_valueEnd - m_valueStart) * s;
        }
    }
}
