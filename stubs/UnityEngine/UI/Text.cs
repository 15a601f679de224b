// Stand-in for the Unity engine's UI Text: the string and its font settings; its preferred width is estimated from the text length.
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_RichText = true;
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


    }
}
