// Stand-in for the Unity engine's UI module (UnityEngine: Canvas, CanvasGroup,
// RectTransformUtility). A root canvas is a Screen Space - Camera canvas on the 1080 x 1920 screen,
// seen by Unity's default camera (orthographic, 10 units high, centred on the world's origin): a
// pixel is 10 / 1920 world units.
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : MonoBehaviour
	{
		public const float ScreenWidth = 1080f, ScreenHeight = 1920f, Unit = 10f / ScreenHeight;

		/// <summary>The world point that the camera shows at a screen point, and back.</summary>
		internal static Vector3 ToWorld(Vector3 s) { return new Vector3((s.x - ScreenWidth / 2f) * Unit, (s.y - ScreenHeight / 2f) * Unit, s.z); }

		internal static Vector3 ToScreen(Vector3 w) { return new Vector3(w.x / Unit + ScreenWidth / 2f, w.y / Unit + ScreenHeight / 2f, w.z); }

		public Camera worldCamera { get; set; }

		public bool overrideSorting { get; set; }

		public int sortingOrder { get; set; }

		public string sortingLayerName { get; set; } = "Default";

		public int sortingLayerID { get; set; }

		public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentsInParent<Canvas>(true).Length == 0; } }

		void Awake() { FitScreen(); }

		/// <summary>A root canvas covers the screen: 1080 x 1920 pixels, centred on the camera, pivot in the middle.</summary>
		internal void FitScreen()
		{
			if (!isRootCanvas) return;
			var rt = (RectTransform)transform;
			rt.pivot = new Vector2(0.5f, 0.5f);
			rt.sizeDelta = new Vector2(ScreenWidth, ScreenHeight);
			rt.localScale = Vector3.one * Unit;
			rt.rotation = Quaternion.identity;
			rt.position = Vector3.zero;
		}

		/// <summary>Lays out every layout group and size fitter now, as Unity's canvas update does.</summary>
		public static void ForceUpdateCanvases() { LayoutRebuilder.RebuildAll(); }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;

		public bool interactable { get; set; } = true;

		public bool blocksRaycasts { get; set; } = true;

		public bool ignoreParentGroups { get; set; }
	}

	public static class RectTransformUtility
	{
		/// <summary>Where the screen point's ray (along +z, as the orthographic camera sees it) meets the rect's plane.</summary>
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			var n = rect.forward;
			var p = rect.position;
			worldPoint = Canvas.ToWorld(screenPoint);
			if (Mathf.Abs(n.z) < 1e-6f) return false;
			worldPoint.z = p.z - (n.x * (worldPoint.x - p.x) + n.y * (worldPoint.y - p.y)) / n.z;
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 world;
			localPoint = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			// A rect scaled to nothing holds no point.
			var scale = rect.lossyScale;
			if (scale.x == 0f || scale.y == 0f || !ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local)) return false;
			Rect r = rect.rect;
			return local.x >= r.x && local.x <= r.x + r.width && local.y >= r.y && local.y <= r.y + r.height;
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return Canvas.ToScreen(worldPoint); }
	}
}
