// Stand-in for the Unity engine's UI Text: the string and its font settings; its preferred size is estimated from the text length.
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] bool m_BestFit;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_RichText = true;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] protected string m_Text = string.Empty;

        static readonly Regex s_Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        public Text() { }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_Text != v) { m_Text = v; SetVerticesDirty(); SetLayoutDirty(); }
            }
        }

        public Font font { get { return m_Font; } set { if (m_Font != value) { m_Font = value; SetAllDirty(); } } }
        public int fontSize { get { return m_FontSize; } set { if (m_FontSize != value) { m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetVerticesDirty(); } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; SetVerticesDirty(); } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; SetVerticesDirty(); SetLayoutDirty(); } }

        public override Texture mainTexture { get { return null; } }

        /// <summary>The text as shown: rich-text tags dropped when rich text is on.</summary>
        string Visible() { return m_RichText ? s_Tags.Replace(m_Text ?? string.Empty, string.Empty) : (m_Text ?? string.Empty); }

        /// <summary>Estimate: the longest line at about 0.55 of the font size per character (wider when bold).</summary>
        public virtual float preferredWidth
        {
            get
            {
                float perChar = m_FontSize * ((m_FontStyle == FontStyle.Bold || m_FontStyle == FontStyle.BoldAndItalic) ? 0.6f : 0.55f);
                int longest = 0;
                foreach (string line in Visible().Split('\n')) if (line.Length > longest) longest = line.Length;
                return longest * perChar;
            }
        }

        /// <summary>Estimate: the line count (wrapping at the element's width when wrapping is on) times the line height.</summary>
        public virtual float preferredHeight
        {
            get
            {
                string[] lines = Visible().Split('\n');
                float width = GetPixelAdjustedRect().width;
                float perChar = m_FontSize * 0.55f;
                int count = 0;
                foreach (string line in lines)
                {
                    float w = line.Length * perChar;
                    count += (m_HorizontalOverflow == HorizontalWrapMode.Wrap && width > 0f && w > width) ? Mathf.CeilToInt(w / width) : 1;
                }
                return count * m_FontSize * 1.15f * m_LineSpacing;
            }
        }

    }
}
