// Stand-in for Unity UI's controls (UnityEngine.UI: Selectable, SpriteState, Button, Toggle,
// ToggleGroup, Slider, Scrollbar, InputField, Dropdown, ScrollRect): their values and events, a
// Button's click, a Toggle's flip, a Slider's press and drag, an InputField's focus and end of
// edit, a ScrollRect's drag.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		public Graphic targetGraphic { get; set; }

		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

		public SpriteState spriteState { get; set; }

		/// <summary>Interactable, and no CanvasGroup above forbids it (up to one that ignores its parents).</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (var t = transform; t != null; t = t.parent)
				foreach (var g in t.GetComponents<CanvasGroup>()) {
					if (g.enabled && !g.interactable) return false;
					if (g.enabled && g.ignoreParentGroups) return true;
				}
			return true;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// Any mouse button selects here. Unity's Selectable returns at once unless the left
			// button went down, and it also skips selection when navigation is None, a setting
			// this stub lacks.
			if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData) { }

		/// <summary>
		/// These handlers do nothing here, so no colour, sprite or animation transition follows the
		/// pointer or selection, as it would in Unity.
		/// </summary>
		public virtual void OnPointerEnter(PointerEventData eventData) { }

		public virtual void OnPointerExit(PointerEventData eventData) { }

		public virtual void OnSelect(BaseEventData eventData) { }

		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null) m_Group.m_Toggles.Remove(this);
				m_Group = value;
				if (m_Group != null && IsActive()) m_Group.Register(this);
				if (m_Group != null && m_IsOn && IsActive()) m_Group.NotifyToggleOn(this);
			}
		}

		public bool isOn { get { return m_IsOn; } set { Set(value); } }

		void OnEnable() { if (m_Group != null) m_Group.Register(this); }

		void OnDisable() { if (m_Group != null) m_Group.m_Toggles.Remove(this); }

		void Set(bool value)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))) {
				m_IsOn = true;
				m_Group.NotifyToggleOn(this);
			}
			onValueChanged.Invoke(m_IsOn);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[NonSerialized] internal List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		internal void Register(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); }

		public void NotifyToggleOn(Toggle toggle)
		{
			// Unity throws an ArgumentException when the toggle is null or not registered in the
			// group. This stub only turns every other registered toggle off.
			foreach (var t in m_Toggles.ToArray())
				if (t != toggle) t.isOn = false;
		}

		public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }

		public void SetAllTogglesOff()
		{
			bool old = allowSwitchOff;
			allowSwitchOff = true;
			foreach (var t in m_Toggles.ToArray()) t.isOn = false;
			allowSwitchOff = old;
		}
	}

	public class Slider : Selectable, IDragHandler
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_Value;
		[NonSerialized] Vector2 m_Offset;

		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue { get; set; }

		public float maxValue { get; set; } = 1f;

		public bool wholeNumbers { get; set; }

		public RectTransform handleRect { get; set; }

		public RectTransform fillRect { get; set; }

		public float value
		{
			get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == m_Value) return;
				m_Value = v;
				UpdateVisuals();
				onValueChanged.Invoke(v);
			}
		}

		public float normalizedValue { get { return maxValue == minValue ? 0f : (value - minValue) / (maxValue - minValue); } set { this.value = minValue + (maxValue - minValue) * value; } }

		/// <summary>A finger down on the handle takes hold of it; elsewhere the value jumps to the finger.</summary>
		public override void OnPointerDown(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			base.OnPointerDown(eventData);
			m_Offset = Vector2.zero;
			if (handleRect != null && RectTransformUtility.RectangleContainsScreenPoint(handleRect, eventData.position, null))
				RectTransformUtility.ScreenPointToLocalPointInRectangle(handleRect, eventData.position, null, out m_Offset);
			else OnDrag(eventData);
		}

		/// <summary>The value follows the finger, left to right over the handle's area (its parent) or the fill's.</summary>
		public virtual void OnDrag(PointerEventData eventData)
		{
			var area = (handleRect != null ? handleRect.parent : fillRect != null ? fillRect.parent : null) as RectTransform;
			Vector2 cursor;
			if (!IsActive() || !IsInteractable() || area == null || area.rect.width <= 0f
				|| !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, null, out cursor)) return;
			normalizedValue = Mathf.Clamp01((cursor.x - area.rect.x - m_Offset.x) / area.rect.width);
		}

		/// <summary>Left to right: the handle's anchors at the value, the fill from the left edge to it.</summary>
		void UpdateVisuals()
		{
			float n = normalizedValue;
			if (handleRect != null) {
				handleRect.anchorMin = new Vector2(n, handleRect.anchorMin.y);
				handleRect.anchorMax = new Vector2(n, handleRect.anchorMax.y);
			}
			if (fillRect != null) {
				fillRect.anchorMin = new Vector2(0f, fillRect.anchorMin.y);
				fillRect.anchorMax = new Vector2(n, fillRect.anchorMax.y);
			}
		}
	}

	public class Scrollbar : Selectable
	{
		/// <summary>
		/// A plain property here. Unity's Scrollbar clamps the value to 0–1 and sends
		/// onValueChanged; this stub does neither.
		/// </summary>
		public float value { get; set; }

		public float size { get; set; } = 0.2f;
	}

	public class InputField : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = "";
		[NonSerialized] bool m_AllowInput;

		public SubmitEvent onEndEdit = new SubmitEvent();

		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public Text textComponent { get; set; }

		public bool isFocused { get { return m_AllowInput; } }

		/// <summary>Sets the text, shows it in textComponent and sends onValueChanged.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (v == m_Text) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				onValueChanged.Invoke(v);
			}
		}

		public void ActivateInputField()
		{
			if (IsActive() && IsInteractable()) m_AllowInput = true;
		}

		/// <summary>Ends the edit: focus goes and onEndEdit gets the text.</summary>
		public void DeactivateInputField()
		{
			if (!m_AllowInput) return;
			m_AllowInput = false;
			onEndEdit.Invoke(m_Text);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
		}

		public override void OnSelect(BaseEventData eventData) { ActivateInputField(); }

		public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); }
	}

	public class Dropdown : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class OptionData
		{
			public string text;
			public Sprite image;

			public OptionData() { }

			public OptionData(string text) { this.text = text; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] int m_Value;
		[NonSerialized] GameObject m_List;

		public List<OptionData> options = new List<OptionData>();

		public DropdownEvent onValueChanged = new DropdownEvent();

		public Text captionText { get; set; }

		/// <summary>As in Unity, a Dropdown without options keeps its value; the caption shows the chosen option.</summary>
		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value || options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				RefreshShownValue();
				onValueChanged.Invoke(m_Value);
			}
		}

		void Start() { RefreshShownValue(); }

		public void RefreshShownValue()
		{
			if (captionText != null) captionText.text = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text : "";
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) Show();
		}

		/// <summary>The list of options under the dropdown, one below the other: a tap on an item chooses it and closes the list.</summary>
		public void Show()
		{
			if (m_List != null) return;
			// Unity builds the list by cloning the dropdown's template, logging an error when
			// there is none, and puts a blocker behind it. Here plain items with an Image, a
			// Toggle and a Text label are built directly.
			m_List = new GameObject("Dropdown List", typeof(RectTransform));
			m_List.transform.SetParent(transform, false);
			var size = ((RectTransform)transform).rect.size;
			for (int i = 0; i < options.Count; i++) {
				int index = i;
				var item = new GameObject("Item " + i + ": " + options[i].text, typeof(RectTransform), typeof(Image), typeof(Toggle));
				var rt = (RectTransform)item.transform;
				rt.SetParent(m_List.transform, false);
				rt.sizeDelta = size;
				rt.anchoredPosition = new Vector2(0f, -size.y * (i + 1));
				var label = new GameObject("Item Label", typeof(RectTransform), typeof(Text));
				label.transform.SetParent(rt, false);
				label.GetComponent<Text>().text = options[i].text;
				var toggle = item.GetComponent<Toggle>();
				toggle.isOn = i == m_Value;
				toggle.onValueChanged.AddListener(on => { value = index; Hide(); });
			}
		}

		public void Hide()
		{
			if (m_List != null) Destroy(m_List);
			m_List = null;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }

		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[NonSerialized] Vector2 m_StartContent, m_StartCursor;

		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public bool inertia { get; set; } = true;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public float elasticity { get; set; } = 0.1f;
		public float decelerationRate { get; set; } = 0.135f;
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		RectTransform View { get { return viewport != null ? viewport : (RectTransform)transform; } }

		/// <summary>The content's rect in the view's space: x min, y min, width, height.</summary>
		Rect ContentBounds()
		{
			var corners = new Vector3[4];
			content.GetWorldCorners(corners);
			var a = View.InverseTransformPoint(corners[0]);
			var b = View.InverseTransformPoint(corners[2]);
			return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
		}

		float GetNormalized(int axis)
		{
			if (content == null) return 0f;
			Rect c = ContentBounds(), v = View.rect;
			float cMin = axis == 0 ? c.x : c.y, vMin = axis == 0 ? v.x : v.y, cSize = axis == 0 ? c.width : c.height, vSize = axis == 0 ? v.width : v.height;
			if (cSize <= vSize) return vMin > cMin ? 1f : 0f;
			return (vMin - cMin) / (cSize - vSize);
		}

		void SetNormalized(float value, int axis)
		{
			if (content == null) return;
			Rect c = ContentBounds(), v = View.rect;
			float cMin = axis == 0 ? c.x : c.y, vMin = axis == 0 ? v.x : v.y, hidden = axis == 0 ? c.width - v.width : c.height - v.height;
			float shift = vMin - value * hidden - cMin;
			if (Math.Abs(shift) < 0.01f) return;
			var p = content.anchoredPosition;
			content.anchoredPosition = axis == 0 ? new Vector2(p.x + shift, p.y) : new Vector2(p.x, p.y + shift);
			onValueChanged.Invoke(normalizedPosition);
		}

		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }

		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (content == null || !IsActive()) return;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(View, eventData.position, null, out m_StartCursor);
			m_StartContent = content.anchoredPosition;
		}

		/// <summary>The content follows the finger along the enabled axes, kept inside the view unless Unrestricted.</summary>
		public virtual void OnDrag(PointerEventData eventData)
		{
			Vector2 cursor;
			if (content == null || !IsActive() || !RectTransformUtility.ScreenPointToLocalPointInRectangle(View, eventData.position, null, out cursor)) return;
			var d = cursor - m_StartCursor;
			var p = m_StartContent + new Vector2(horizontal ? d.x : 0f, vertical ? d.y : 0f);
			if (p == content.anchoredPosition) return;
			content.anchoredPosition = p;
			// Elastic is clamped here exactly like Clamped, and inertia, elasticity and
			// decelerationRate are never read. Unity's ScrollRect lets Elastic content stretch
			// past the view and keeps moving it after release.
			if (movementType != MovementType.Unrestricted) {
				if (horizontal) horizontalNormalizedPosition = Mathf.Clamp01(horizontalNormalizedPosition);
				if (vertical) verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition);
			}
			onValueChanged.Invoke(normalizedPosition);
		}

		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
