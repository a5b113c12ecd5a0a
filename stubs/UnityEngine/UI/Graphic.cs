// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic: colour, material and raycast flag; nothing is drawn.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Graphic, no setter marks the mesh dirty and cross-fades tint no renderer:
    /// they only move crossFadeColor, which nothing here applies to color.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultGraphicMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        private Color m_CrossFadeColor = Color.white;
        private Coroutine m_CrossFadeRoutine;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultGraphicMaterial == null)
                {
                    s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                }
                return s_DefaultGraphicMaterial;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
            set { m_Material = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }

        // The tint a cross-fade applies on top of color (Unity keeps it on the CanvasRenderer).
        public Color crossFadeColor
        {
            get { return m_CrossFadeColor; }
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (!useAlpha)
            {
                targetColor.a = m_CrossFadeColor.a;
            }
            if (m_CrossFadeRoutine != null)
            {
                StopCoroutine(m_CrossFadeRoutine);
                m_CrossFadeRoutine = null;
            }
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                m_CrossFadeColor = targetColor;
                return;
            }
            m_CrossFadeRoutine = StartCoroutine(CrossFadeRoutine(m_CrossFadeColor, targetColor, duration, ignoreTimeScale));
        }

        private IEnumerator CrossFadeRoutine(Color from, Color to, float duration, bool ignoreTimeScale)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                m_CrossFadeColor = Color.Lerp(from, to, Mathf.Clamp01(elapsed / duration));
                yield return null;
            }
            m_CrossFadeColor = to;
            m_CrossFadeRoutine = null;
        }
    }

    /// <summary>
    /// Empty here; Unity's MaskableGraphic adds stencil masking and rect clipping, which the
    /// subclasses here do not get.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }
}
