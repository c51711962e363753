// Stand-in for the Unity engine's rendering (UnityEngine.Shader, Material, Texture, Texture2D,
// RenderTexture, Sprite, Graphics, GUILayout). Nothing is drawn: materials keep their properties,
// textures keep their pixels (rows from the bottom, as Unity's). A blank texture (an unassigned
// slot) is 256 x 256 transparent pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

	public static class Graphics
	{
		/// <summary>Copies source into dest through a material's shader: nothing is drawn.</summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	/// <summary>
	/// The immediate-mode GUI: nothing is drawn. A behaviour's OnGUI lays its buttons out one under
	/// the other from the top left corner, as Unity's automatic layout does with the default skin (a
	/// margin of 4, a line 21 high, the text's width at 7 a letter and a padding of 6 each side); a
	/// button answers true in the frame that a touch lands on it.
	/// </summary>
	public static class GUILayout
	{
		const float Margin = 4f, Height = 21f;
		static float s_top;

		/// <summary>Called by the engine before each OnGUI: its layout starts at the top left corner.</summary>
		internal static void Begin() { s_top = Margin; }

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			var rect = new Rect(Margin, Screen.height - s_top - Height, 7f * text.Length + 12f, Height);
			s_top += Height + Margin;
			foreach (var touch in Input.touches)
				if (touch.phase == TouchPhase.Began && rect.Contains(touch.position)) return true;
			return false;
		}
	}

	public sealed class GUILayoutOption { }

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, float> s_globalFloats = new Dictionary<string, float>();

		public static void SetGlobalFloat(string name, float value) { s_globalFloats[name] = value; }
	}

	public class Material : Object
	{
		[Serializable]
		class Property
		{
			public string name;
			public float value;
			public Color color;
		}

		// A list of serializable entries, so that Instantiate copies the properties.
		List<Property> m_properties = new List<Property>();

		internal Material() { }

		Property Find(string name)
		{
			var p = m_properties.Find(x => x.name == name);
			if (p == null) m_properties.Add(p = new Property { name = name });
			return p;
		}

		public void SetFloat(string name, float value) { Find(name).value = value; }

		public void SetColor(string name, Color value) { Find(name).color = value; }
	}

	public abstract class Texture : Object
	{
		internal int m_width, m_height;

		public int width { get { return m_width; } }

		public int height { get { return m_height; } }
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;

		internal Texture2D() : this(256, 256) { }

		public Texture2D(int width, int height)
		{
			m_width = width;
			m_height = height;
		}

		Color[] Pixels { get { return m_pixels ?? (m_pixels = new Color[m_width * m_height]); } }

		void Check(int x, int y, int w, int h)
		{
			if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_width || y + h > m_height)
				throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + w + " > " + m_width + " or " + y + " + " + h + " > " + m_height + ")");
		}

		public Color[] GetPixels() { return GetPixels(0, 0, m_width, m_height); }

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Check(x, y, blockWidth, blockHeight);
			var block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) Array.Copy(Pixels, (y + j) * m_width + x, block, j * blockWidth, blockWidth);
			return block;
		}

		public void SetPixels(Color[] colors) { SetPixels(0, 0, m_width, m_height, colors); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			Check(x, y, blockWidth, blockHeight);
			if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++) Array.Copy(colors, j * blockWidth, Pixels, (y + j) * m_width + x, blockWidth);
		}

		/// <summary>Reads what was rendered into RenderTexture.active: nothing is drawn here, so clear pixels.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			int w = Math.Min((int)source.width, m_width - destX), h = Math.Min((int)source.height, m_height - destY);
			for (int j = 0; j < h; j++) Array.Clear(Pixels, (destY + j) * m_width + destX, Math.Max(w, 0));
		}

		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			m_width = width;
			m_height = height;
		}
	}

	public sealed class Sprite : Object
	{
		Texture2D m_texture;
		Rect m_rect;

		internal Sprite() { }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { m_texture = texture, m_rect = rect };
		}

		/// <summary>A blank sprite (an unassigned slot) covers a whole blank texture.</summary>
		public Texture2D texture { get { return Blank().m_texture; } }

		public Rect rect { get { return Blank().m_rect; } }

		Sprite Blank()
		{
			if (m_texture == null) {
				m_texture = new Texture2D();
				m_rect = new Rect(0, 0, m_texture.width, m_texture.height);
			}
			return this;
		}
	}
}
