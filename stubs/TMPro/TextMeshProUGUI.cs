// Stand-in for TextMeshPro (TMPro.TMP_Text, TextMeshProUGUI): a UI graphic that keeps its text and
// its settings; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft = 257, Center = 514 }

	public enum FontStyles { Normal = 0, Italic = 2 }

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
		[SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;

		public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }

		public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }

		public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; } }

		public void SetText(string sourceText) { text = sourceText; }
	}

	public class TextMeshProUGUI : TMP_Text { }
}
