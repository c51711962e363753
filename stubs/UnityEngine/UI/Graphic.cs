// Stand-in for Unity UI (UnityEngine.UI: Graphic, MaskableGraphic, Image, Text, Shadow, Outline,
// Mask; UnityEngine.FontStyle, TextAnchor, TextGenerator): the values the game sets and reads.
// Nothing is drawn; a Graphic with raycastTarget is what the EventSystem's raycast finds.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

	/// <summary>The lines of a Text: its '\n' breaks, and wraps where a line is wider than the rect (half the font size a character).</summary>
	public class TextGenerator
	{
		internal UI.Text m_text;

		public int lineCount
		{
			get
			{
				if (m_text == null || string.IsNullOrEmpty(m_text.text)) return 0;
				float width = m_text.rectTransform.rect.width, charWidth = m_text.fontSize * 0.5f;
				int lines = 0;
				foreach (var line in m_text.text.Split('\n'))
					lines += width <= 0f ? 1 : Math.Max(1, (int)Math.Ceiling(line.Length * charWidth / width));
				return lines;
			}
		}
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public virtual Material material { get; set; }

	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get; set; }

		public Sprite overrideSprite { get; set; }

		public Type type { get; set; }

		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		[NonSerialized] TextGenerator m_Generator;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }

		public int fontSize { get; set; } = 14;

		public FontStyle fontStyle { get; set; }

		public TextAnchor alignment { get; set; }

		public TextGenerator cachedTextGenerator { get { return m_Generator ?? (m_Generator = new TextGenerator { m_text = this }); } }
	}

	public class Shadow : MonoBehaviour
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
	}

	public class Outline : Shadow { }

	[RequireComponent(typeof(RectTransform))]
	public class Mask : UIBehaviour
	{
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}
}
