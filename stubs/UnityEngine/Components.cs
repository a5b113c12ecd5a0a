// Stand-in for Unity's engine: Canvas, CanvasGroup, Camera and the renderers; they hold their values and draw nothing.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public int sortingOrder { get; set; }

        public bool overrideSorting { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.FindAll(typeof(Camera), false))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public float orthographicSize { get; set; } = 5f;

        public Color backgroundColor { get; set; }
    }

    public class Renderer : Component
    {
        private Material m_material;
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Material sharedMaterial { get; set; }

        public Material material
        {
            get
            {
                if (m_material == null)
                {
                    m_material = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial);
                    sharedMaterial = m_material;
                }
                return m_material;
            }
            set
            {
                m_material = value;
                sharedMaterial = value;
            }
        }

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        /// <summary>
        /// Draws nothing here; Unity draws a filled sphere in the Scene view when called from
        /// OnDrawGizmos.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Does nothing in this stub; in Unity it lays out and draws a text label during OnGUI.
        /// </summary>
        public static void Label(string text)
        {
        }
    }
}
