// Stand-in for Unity UI's layout (UnityEngine.UI: LayoutElement, LayoutGroup,
// HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup, GridLayoutGroup,
// ContentSizeFitter, LayoutRebuilder, CanvasScaler; UnityEngine.RectOffset). The groups place their
// children as Unity's do (padding, spacing, alignment, control and expand flags, the grid's cells,
// corner, axis and constraint) and the fitters size their object, once a frame before rendering
// (Engine.BeforeRender, parents before children) and when asked.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;

		public RectOffset() { }

		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

		public int horizontal { get { return left + right; } }

		public int vertical { get { return top + bottom; } }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float minWidth { get; set; } = -1f;
		public float minHeight { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
		public float flexibleWidth { get; set; } = -1f;
		public float flexibleHeight { get; set; } = -1f;
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }

		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

		protected RectTransform rectTransform { get { return (RectTransform)transform; } }

		void OnEnable() { LayoutRebuilder.Track(this, true); }

		void OnDisable() { LayoutRebuilder.Track(this, false); }

		/// <summary>The children it places: active RectTransforms without a LayoutElement that ignores layout.</summary>
		protected List<RectTransform> rectChildren
		{
			get
			{
				var list = new List<RectTransform>();
				foreach (Transform c in transform)
					if (c is RectTransform rt && c.gameObject.activeInHierarchy && !c.GetComponents<LayoutElement>().Any(e => e.ignoreLayout)) list.Add(rt);
				return list;
			}
		}

		internal abstract void SetLayout();

		/// <summary>min, preferred and flexible size along an axis, padding included.</summary>
		internal abstract Vector3 Totals(int axis);

		protected static float Get(Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }

		protected float GetAlignmentOnAxis(int axis)
		{
			return axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
		}

		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			float required = requiredSpaceWithoutPadding + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
			float surplus = Get(rectTransform.rect.size, axis) - required;
			return (axis == 0 ? m_Padding.left : m_Padding.top) + surplus * GetAlignmentOnAxis(axis);
		}

		/// <summary>Unity's SetInsetAndSizeFromParentEdge from the left (x) or top (y) edge.</summary>
		protected static void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			var p = rect.anchoredPosition;
			var s = rect.sizeDelta;
			if (axis == 0) {
				rect.anchorMin = new Vector2(0f, rect.anchorMin.y);
				rect.anchorMax = new Vector2(0f, rect.anchorMax.y);
				rect.sizeDelta = new Vector2(size, s.y);
				rect.anchoredPosition = new Vector2(pos + size * rect.pivot.x, p.y);
			} else {
				rect.anchorMin = new Vector2(rect.anchorMin.x, 1f);
				rect.anchorMax = new Vector2(rect.anchorMax.x, 1f);
				rect.sizeDelta = new Vector2(s.x, size);
				rect.anchoredPosition = new Vector2(p.x, -pos - size * (1f - rect.pivot.y));
			}
		}

		protected static void SetChildAlongAxis(RectTransform rect, int axis, float pos) { SetChildAlongAxis(rect, axis, pos, Get(rect.sizeDelta, axis)); }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
		public bool childControlWidth { get; set; } = true;
		public bool childControlHeight { get; set; } = true;

		internal abstract bool isVertical { get; }

		internal override void SetLayout()
		{
			SetChildrenAlongAxis(0);
			SetChildrenAlongAxis(1);
		}

		Vector3 ChildSizes(RectTransform child, int axis)
		{
			bool control = axis == 0 ? childControlWidth : childControlHeight, expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
			var v = control ? LayoutRebuilder.Sizes(child, axis) : new Vector3(Get(child.sizeDelta, axis), Get(child.sizeDelta, axis), 0f);
			if (expand) v.z = Math.Max(v.z, 1f);
			return v;
		}

		internal override Vector3 Totals(int axis)
		{
			float padding = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
			bool along = isVertical == (axis == 1);
			var children = rectChildren;
			float min = padding, pref = padding, flex = 0f;
			foreach (var c in children) {
				var s = ChildSizes(c, axis);
				if (along) {
					min += s.x + spacing;
					pref += s.y + spacing;
					flex += s.z;
				} else {
					min = Math.Max(s.x + padding, min);
					pref = Math.Max(s.y + padding, pref);
					flex = Math.Max(s.z, flex);
				}
			}
			if (along && children.Count > 0) {
				min -= spacing;
				pref -= spacing;
			}
			return new Vector3(min, Math.Max(min, pref), flex);
		}

		void SetChildrenAlongAxis(int axis)
		{
			float size = Get(rectTransform.rect.size, axis), alignment = GetAlignmentOnAxis(axis);
			bool control = axis == 0 ? childControlWidth : childControlHeight;
			var children = rectChildren;
			if (isVertical != (axis == 1)) {
				float inner = size - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
				foreach (var c in children) {
					var s = ChildSizes(c, axis);
					float required = Mathf.Clamp(inner, s.x, s.z > 0f ? size : s.y);
					float start = GetStartOffset(axis, required);
					if (control) SetChildAlongAxis(c, axis, start, required);
					else SetChildAlongAxis(c, axis, start + (required - Get(c.sizeDelta, axis)) * alignment);
				}
				return;
			}
			var totals = Totals(axis);
			float pos = axis == 0 ? m_Padding.left : m_Padding.top, flexMultiplier = 0f, surplus = size - totals.y;
			if (surplus > 0f) {
				if (totals.z == 0f) pos = GetStartOffset(axis, totals.y - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical));
				else flexMultiplier = surplus / totals.z;
			}
			float lerp = totals.x == totals.y ? 0f : Mathf.Clamp01((size - totals.x) / (totals.y - totals.x));
			foreach (var c in children) {
				var s = ChildSizes(c, axis);
				float childSize = s.x + (s.y - s.x) * lerp + s.z * flexMultiplier;
				if (control) SetChildAlongAxis(c, axis, pos, childSize);
				else SetChildAlongAxis(c, axis, pos + (childSize - Get(c.sizeDelta, axis)) * alignment);
				pos += childSize + spacing;
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		internal override bool isVertical { get { return false; } }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		internal override bool isVertical { get { return true; } }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }

		public enum Axis { Horizontal = 0, Vertical = 1 }

		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

		// Serialized fields under Unity's names, so that Resources/Prefabs/GridLayoutGroup.json can hold the Inspector's values.
		[SerializeField] Corner m_StartCorner;
		[SerializeField] Axis m_StartAxis;
		[SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Spacing;
		[SerializeField] Constraint m_Constraint;
		[SerializeField] int m_ConstraintCount = 2;

		public Corner startCorner { get { return m_StartCorner; } set { m_StartCorner = value; } }
		public Axis startAxis { get { return m_StartAxis; } set { m_StartAxis = value; } }
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }

		/// <summary>Columns (x) and rows (y) for n cells in the current rect.</summary>
		void CellCounts(int n, out int x, out int y)
		{
			if (constraint == Constraint.FixedColumnCount) {
				x = constraintCount;
				y = Mathf.CeilToInt(n / (float)x - 0.001f);
			} else if (constraint == Constraint.FixedRowCount) {
				y = constraintCount;
				x = Mathf.CeilToInt(n / (float)y - 0.001f);
			} else {
				var size = rectTransform.rect.size;
				x = cellSize.x + spacing.x <= 0f ? int.MaxValue : Math.Max(1, (int)Math.Floor((size.x - m_Padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
				y = cellSize.y + spacing.y <= 0f ? int.MaxValue : Math.Max(1, (int)Math.Floor((size.y - m_Padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
			}
		}

		internal override Vector3 Totals(int axis)
		{
			int n = rectChildren.Count, x, y;
			CellCounts(n, out x, out y);
			// For a Flexible grid the min width equals the preferred one, the width of
			// ceil(sqrt(n)) columns. Unity's min width for a Flexible grid is the width of a
			// single column.
			int count = axis == 0 ? (constraint == Constraint.Flexible ? Mathf.CeilToInt(Mathf.Sqrt(n)) : x) : (constraint == Constraint.Flexible ? Mathf.CeilToInt(n / (float)Math.Max(1, x) - 0.001f) : y);
			float padding = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
			float size = padding + (Get(cellSize, axis) + Get(spacing, axis)) * count - Get(spacing, axis);
			return new Vector3(size, size, 0f);
		}

		internal override void SetLayout()
		{
			var children = rectChildren;
			int n = children.Count, countX, countY;
			CellCounts(n, out countX, out countY);
			int cornerX = (int)startCorner % 2, cornerY = (int)startCorner / 2, perMainAxis, actualX, actualY;
			if (startAxis == Axis.Horizontal) {
				perMainAxis = countX;
				actualX = Mathf.Clamp(countX, 1, Math.Max(1, n));
				actualY = Mathf.Clamp(countY, 1, Mathf.CeilToInt(n / (float)perMainAxis));
			} else {
				perMainAxis = countY;
				actualY = Mathf.Clamp(countY, 1, Math.Max(1, n));
				actualX = Mathf.Clamp(countX, 1, Mathf.CeilToInt(n / (float)perMainAxis));
			}
			float startX = GetStartOffset(0, actualX * cellSize.x + (actualX - 1) * spacing.x);
			float startY = GetStartOffset(1, actualY * cellSize.y + (actualY - 1) * spacing.y);
			for (int i = 0; i < n; i++) {
				int x = startAxis == Axis.Horizontal ? i % perMainAxis : i / perMainAxis;
				int y = startAxis == Axis.Horizontal ? i / perMainAxis : i % perMainAxis;
				if (cornerX == 1) x = actualX - 1 - x;
				if (cornerY == 1) y = actualY - 1 - y;
				SetChildAlongAxis(children[i], 0, startX + (cellSize.x + spacing.x) * x, cellSize.x);
				SetChildAlongAxis(children[i], 1, startY + (cellSize.y + spacing.y) * y, cellSize.y);
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }

		void OnEnable() { LayoutRebuilder.Track(this, true); }

		void OnDisable() { LayoutRebuilder.Track(this, false); }

		internal void SetLayout()
		{
			SetLayoutHorizontal();
			SetLayoutVertical();
		}

		public virtual void SetLayoutHorizontal() { Fit(0, horizontalFit); }

		public virtual void SetLayoutVertical() { Fit(1, verticalFit); }

		void Fit(int axis, FitMode fit)
		{
			if (fit == FitMode.Unconstrained) return;
			var s = LayoutRebuilder.Sizes((RectTransform)transform, axis);
			((RectTransform)transform).SetSizeWithCurrentAnchors((RectTransform.Axis)axis, fit == FitMode.MinSize ? s.x : s.y);
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		/// <summary>
		/// Nothing reads this value and no canvas is ever scaled; Unity's CanvasScaler sets the
		/// canvas scale factor from it.
		/// </summary>
		public float matchWidthOrHeight { get; set; }
	}

	public static class LayoutRebuilder
	{
		static readonly List<UIBehaviour> s_tracked = new List<UIBehaviour>();
		static int s_frame = -1;

		internal static void Track(UIBehaviour b, bool on)
		{
			s_tracked.Remove(b);
			if (on) s_tracked.Add(b);
			Engine.BeforeRender -= OnBeforeRender;
			if (s_tracked.Count > 0) Engine.BeforeRender += OnBeforeRender;
		}

		static void OnBeforeRender()
		{
			if (s_frame == Engine.s_frame) return;
			s_frame = Engine.s_frame;
			RebuildAll();
		}

		/// <summary>Every enabled fitter and group, parents first; on one object the fitter sizes it before the group fills it.</summary>
		internal static void RebuildAll()
		{
			s_tracked.RemoveAll(b => b == null);
			var order = s_tracked.Where(b => b.isActiveAndEnabled && !Engine.IsPrefab(b.gameObject))
				.OrderBy(b => Depth(b.transform)).ThenBy(b => b is LayoutGroup ? 1 : 0).ToArray();
			foreach (var b in order) {
				if (b is ContentSizeFitter f) f.SetLayout();
				else ((LayoutGroup)b).SetLayout();
			}
		}

		static int Depth(Transform t)
		{
			int d = 0;
			for (; t.parent != null; t = t.parent) d++;
			return d;
		}

		/// <summary>
		/// The argument is ignored and every tracked group and fitter is rebuilt; Unity rebuilds
		/// only the layout under the given root.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { RebuildAll(); }

		/// <summary>Unity's LayoutUtility: min (x), preferred (y) and flexible (z) size of an element along an axis.</summary>
		internal static Vector3 Sizes(RectTransform rt, int axis)
		{
			var v = new Vector3(0f, 0f, 0f);
			var group = rt.GetComponents<LayoutGroup>().FirstOrDefault(g => g.isActiveAndEnabled);
			if (group != null) v = group.Totals(axis);
			var text = rt.GetComponent<Text>();
			if (text != null && text.isActiveAndEnabled) {
				// The text is estimated rather than measured: the preferred width is half the font
				// size per character of the longest line, and the height is the line count times
				// the font size. Unity measures the font's glyphs and line spacing.
				float pref = axis == 0 ? text.text.Split('\n').Max(l => l.Length) * text.fontSize * 0.5f : text.cachedTextGenerator.lineCount * text.fontSize;
				v = new Vector3(Math.Max(v.x, 0f), Math.Max(v.y, pref), v.z);
			}
			// Each enabled LayoutElement's non-negative value replaces the one before, so with
			// several elements the last wins. Unity takes the largest value among elements of the
			// same layout priority.
			foreach (var e in rt.GetComponents<LayoutElement>())
				if (e.isActiveAndEnabled) {
					float min = axis == 0 ? e.minWidth : e.minHeight, pref = axis == 0 ? e.preferredWidth : e.preferredHeight, flex = axis == 0 ? e.flexibleWidth : e.flexibleHeight;
					v = new Vector3(min >= 0f ? min : v.x, pref >= 0f ? pref : v.y, flex >= 0f ? flex : v.z);
				}
			return new Vector3(v.x, Math.Max(v.x, v.y), v.z);
		}
	}
}
