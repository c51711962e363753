// Stand-in for the Unity engine's cameras and input helpers (UnityEngine.Camera, LayerMask,
// TouchScreenKeyboard). A camera is Unity's default one, orthographic and 10 units high, which
// shows the game's UI canvases on the 1080 x 1920 screen (Canvas.ToScreen); nothing is rendered.
using System.Linq;

namespace UnityEngine
{
	public struct LayerMask
	{
		int m_Mask;

		/// <summary>The game's own layers are not known to the stand-in's project settings.</summary>
		public static int NameToLayer(string layerName) { return -1; }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
	}

	public class Camera : Behaviour
	{
		/// <summary>The first enabled camera, on an active object, tagged MainCamera.</summary>
		public static Camera main
		{
			get { return Engine.FindObjects(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
		}

		public int cullingMask { get; set; } = -1;

		public RenderTexture targetTexture { get; set; }

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }

		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 position) { return Canvas.ToScreen(position); }

		public Vector3 ScreenToWorldPoint(Vector3 position) { return Canvas.ToWorld(position); }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			position = Canvas.ToScreen(position);
			return new Vector3(position.x / Canvas.ScreenWidth, position.y / Canvas.ScreenHeight, position.z);
		}

		/// <summary>Renders into targetTexture: nothing is drawn.</summary>
		public void Render() { }
	}

	public class TouchScreenKeyboard
	{
		public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }

		static TouchScreenKeyboard s_open;

		public string text { get; set; }

		public Status status { get; private set; }

		public static bool visible { get { return s_open != null && s_open.status == Status.Visible; } }

		public static TouchScreenKeyboard Open(string text)
		{
			return s_open = new TouchScreenKeyboard { text = text, status = Status.Visible };
		}

		/// <summary>The host's handle (not a Unity API): the user types text on the open keyboard and taps Done.</summary>
		public static void Submit(string text)
		{
			if (!visible) return;
			s_open.text = text;
			s_open.status = Status.Done;
		}
	}
}
