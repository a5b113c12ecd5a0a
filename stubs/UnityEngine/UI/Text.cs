// Stand-in for Unity's UnityEngine.UI.Text: holds the string and font settings; sizes are estimated from line count.
namespace UnityEngine.UI
{
    /// <summary>
    /// Font settings are only stored; unlike Unity's Text, which measures laid-out glyphs,
    /// preferredHeight here ignores wrapping and font metrics.
    /// </summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private int m_MaxSize = 40;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { m_LineSpacing = value; }
        }

        public bool supportRichText
        {
            get { return m_RichText; }
            set { m_RichText = value; }
        }

        public int resizeTextMaxSize
        {
            get { return m_MaxSize; }
            set { m_MaxSize = value; }
        }

        // No glyphs are laid out: one line of fontSize * lineSpacing per line of text.
        public virtual float preferredHeight
        {
            get
            {
                if (string.IsNullOrEmpty(m_Text))
                {
                    return 0f;
                }
                int lines = m_Text.Split('\n').Length;
                return lines * m_FontSize * m_LineSpacing;
            }
        }
    }
}
