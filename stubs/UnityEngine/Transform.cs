// Stand-in for the Unity engine (Transform, RectTransform): the hierarchy, local and world
// positions, rotation and scale, and the RectTransform geometry (anchors, pivot, sizeDelta, rect)
// that places UI objects on the 1080 x 1920 screen, under a canvas that the camera sees.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);

		public Transform parent { get { return m_parent; } set { SetParent(value); } }

		public Transform root { get { return m_parent == null ? this : m_parent.root; } }

		public int childCount { get { return m_children.Count; } }

		/// <summary>
		/// An index out of range throws the List's ArgumentOutOfRangeException here, where Unity
		/// throws a UnityException.
		/// </summary>
		public Transform GetChild(int index) { return m_children[index]; }

		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			// Unity refuses a parent that is the object itself or one of its children.
			if (p != null && p.IsChildOf(this)) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			Engine.Reparent(this, p);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				var ps = m_parent == null ? new Vector3(1f, 1f, 1f) : m_parent.lossyScale;
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		/// <summary>
		/// An object with no parent keeps its place here; Unity reorders it among the scene's root
		/// objects.
		/// </summary>
		public void SetSiblingIndex(int index)
		{
			if (m_parent == null) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(Math.Max(0, Math.Min(index, m_parent.m_children.Count)), this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public bool IsChildOf(Transform p)
		{
			for (var t = this; t != null; t = t.m_parent) if (t == p) return true;
			return false;
		}

		/// <summary>A child by name, or a path of names separated by '/'.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/')) {
				if (part.Length == 0) continue;
				t = t.m_children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public virtual Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }

		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }

		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		/// <summary>Setting it turns the object in the screen's plane, where the UI lives.</summary>
		public Vector3 right
		{
			get { return rotation * new Vector3(1f, 0f, 0f); }
			// Only the angle of x and y is kept: z is ignored and any earlier tilt out of the
			// plane is replaced. Unity sets the rotation from Vector3.right to the value, so a
			// value with a z part tilts the object.
			set { rotation = Quaternion.Euler(0f, 0f, (float)(Math.Atan2(value.y, value.x) * 180.0 / Math.PI)); }
		}

		public Vector3 up { get { return rotation * new Vector3(0f, 1f, 0f); } }

		public Vector3 forward { get { return rotation * new Vector3(0f, 0f, 1f); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			var v = localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent == null ? v : m_parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var v = (m_parent == null ? p : m_parent.InverseTransformPoint(p)) - localPosition;
			v = Quaternion.Inverse(m_localRotation) * v;
			return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) m_localRotation = m_localRotation * q;
			else rotation = q * rotation;
		}

		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_pivot = new Vector2(0.5f, 0.5f);
		internal Vector2 m_anchoredPosition;
		internal float m_z;
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 anchorMin { get { return m_anchorMin; } set { m_anchorMin = value; } }

		public Vector2 anchorMax { get { return m_anchorMax; } set { m_anchorMax = value; } }

		public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }

		public Vector2 anchoredPosition { get { return m_anchoredPosition; } set { m_anchoredPosition = value; } }

		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, m_z); }
			set { m_anchoredPosition = new Vector2(value.x, value.y); m_z = value.z; }
		}

		Vector2 ParentSize()
		{
			var p = m_parent as RectTransform;
			return p == null ? new Vector2(0f, 0f) : p.rect.size;
		}

		/// <summary>Where the anchors put the pivot, in the parent's space (from the parent's pivot).</summary>
		Vector2 AnchorReference()
		{
			var p = m_parent as RectTransform;
			if (p == null) return new Vector2(0f, 0f);
			Rect r = p.rect;
			return new Vector2(r.x + r.width * Lerp(m_anchorMin.x, m_anchorMax.x, m_pivot.x),
				r.y + r.height * Lerp(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
		}

		static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

		public override Vector3 localPosition
		{
			get { var a = AnchorReference(); return new Vector3(a.x + m_anchoredPosition.x, a.y + m_anchoredPosition.y, m_z); }
			set { var a = AnchorReference(); m_anchoredPosition = new Vector2(value.x - a.x, value.y - a.y); m_z = value.z; }
		}

		public Rect rect
		{
			get
			{
				var ps = ParentSize();
				float w = ps.x * (m_anchorMax.x - m_anchorMin.x) + sizeDelta.x;
				float h = ps.y * (m_anchorMax.y - m_anchorMin.y) + sizeDelta.y;
				return new Rect(-m_pivot.x * w, -m_pivot.y * h, w, h);
			}
		}

		public Vector2 offsetMin
		{
			get { return new Vector2(m_anchoredPosition.x - sizeDelta.x * m_pivot.x, m_anchoredPosition.y - sizeDelta.y * m_pivot.y); }
			set
			{
				var d = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
				sizeDelta = new Vector2(sizeDelta.x - d.x, sizeDelta.y - d.y);
				m_anchoredPosition = new Vector2(m_anchoredPosition.x + d.x * (1f - m_pivot.x), m_anchoredPosition.y + d.y * (1f - m_pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get { return new Vector2(m_anchoredPosition.x + sizeDelta.x * (1f - m_pivot.x), m_anchoredPosition.y + sizeDelta.y * (1f - m_pivot.y)); }
			set
			{
				var d = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
				sizeDelta = new Vector2(sizeDelta.x + d.x, sizeDelta.y + d.y);
				m_anchoredPosition = new Vector2(m_anchoredPosition.x + d.x * m_pivot.x, m_anchoredPosition.y + d.y * m_pivot.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			var ps = ParentSize();
			var s = sizeDelta;
			if (axis == Axis.Horizontal) s.x = size - ps.x * (m_anchorMax.x - m_anchorMin.x);
			else s.y = size - ps.y * (m_anchorMax.y - m_anchorMin.y);
			sizeDelta = s;
		}

		/// <summary>
		/// A null array or one with fewer than four slots throws here; Unity logs an error and
		/// returns without writing.
		/// </summary>
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
			fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
			fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
			fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
	}
}
