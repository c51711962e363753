// Stand-in for Unity UI's event system (UnityEngine.EventSystems: UIBehaviour, EventSystem, the
// event data, the handler interfaces, EventTrigger, ExecuteEvents) and for its input module.
// The host's handle (not a Unity API): EventSystem.Press, MovePointer and Release, which the host's
// touch commands call with screen points. A raycast finds the topmost Graphic with raycastTarget
// under the point (hierarchy order is draw order: later siblings and children are on top; inactive
// or disabled objects, CanvasGroups that don't block raycasts and Masks that don't hold the point
// leave it out); then pointer enter, down, the drag threshold, begin drag, drag, up, click, drop,
// end drag and exit go to the handlers as Unity's input module sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Press opens a pointer in the static s_pointer, MovePointer updates it, and Release finishes
	/// and clears it, so a move or release without an earlier press does nothing. All three send
	/// events through ExecuteEvents, which walks up the parents to the first active handler, and
	/// through Hover, which keeps the hovered chain in the pointer's list. Selection changes go
	/// through current, the first enabled EventSystem.
	/// </summary>
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class BaseEventData
	{
		protected readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

		public bool used { get; private set; }

		public void Use() { used = true; }

	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public InputButton button { get; set; }
		public int clickCount { get; set; }
		public bool eligibleForClick { get; set; }
		public bool dragging { get; set; }
		public bool useDragThreshold { get; set; } = true;
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public List<GameObject> hovered = new List<GameObject>();
	}

	/// <summary>
	/// This enum and EventTrigger lack Unity's scroll, select, deselect, move, submit, cancel,
	/// update-selected and initialize-potential-drag kinds, so triggers for those events can't be
	/// set up here.
	/// </summary>
	public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, BeginDrag = 13, EndDrag = 14 }

	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
		IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
	{
		[Serializable]
		public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField] List<Entry> m_Delegates = new List<Entry>();

		public List<Entry> triggers { get { return m_Delegates; } set { m_Delegates = value; } }

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (var e in m_Delegates.ToArray())
				if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
		public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
		public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
		public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
		public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
		public virtual void OnDrop(PointerEventData eventData) { Execute(EventTriggerType.Drop, eventData); }
	}

	public static class ExecuteEvents
	{
		/// <summary>Sends the event to every active and enabled handler on the object; true if there was one.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, Action<T, BaseEventData> functor) where T : IEventSystemHandler
		{
			if (target == null) return false;
			var handlers = Handlers<T>(target).ToArray();
			// Unlike Unity, which catches a handler's exception and logs it, this stub lets the
			// exception propagate, so later handlers on the same object are not called.
			foreach (var h in handlers) functor(h, eventData);
			return handlers.Length > 0;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, Action<T, BaseEventData> functor) where T : IEventSystemHandler
		{
			var target = GetEventHandler<T>(root);
			Execute(target, eventData, functor);
			return target;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (var t = root == null ? null : root.transform; t != null; t = t.parent)
				if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
			return null;
		}

		static IEnumerable<T> Handlers<T>(GameObject g)
		{
			return g.activeInHierarchy ? g.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled) : Enumerable.Empty<T>();
		}

		public static readonly Action<IPointerEnterHandler, BaseEventData> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
		public static readonly Action<IPointerExitHandler, BaseEventData> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
		public static readonly Action<IPointerDownHandler, BaseEventData> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static readonly Action<IPointerUpHandler, BaseEventData> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static readonly Action<IPointerClickHandler, BaseEventData> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
		public static readonly Action<IBeginDragHandler, BaseEventData> beginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
		public static readonly Action<IDragHandler, BaseEventData> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
		public static readonly Action<IEndDragHandler, BaseEventData> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);
		public static readonly Action<IDropHandler, BaseEventData> dropHandler = (h, d) => h.OnDrop((PointerEventData)d);
		public static readonly Action<ISelectHandler, BaseEventData> selectHandler = (h, d) => h.OnSelect(d);
		public static readonly Action<IDeselectHandler, BaseEventData> deselectHandler = (h, d) => h.OnDeselect(d);
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_systems = new List<EventSystem>();
		[NonSerialized] GameObject m_Selected;
		[NonSerialized] bool m_Selecting;

		/// <summary>
		/// This stub has only a getter, while Unity also lets code set current.
		/// </summary>
		public static EventSystem current { get { return s_systems.FirstOrDefault(e => e != null); } }

		public int pixelDragThreshold { get; set; } = 10;

		public GameObject currentSelectedGameObject { get { return m_Selected; } }

		void OnEnable() { s_systems.Add(this); }

		void OnDisable() { s_systems.Remove(this); }

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A nested call during a selection change returns silently here, where Unity logs an
			// error before returning.
			if (m_Selecting || selected == m_Selected) return;
			m_Selecting = true;
			ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
			m_Selected = selected;
			ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
			m_Selecting = false;
		}

		// ---- The input module (host-facing, not Unity API) ----

		static PointerEventData s_pointer;

		/// <summary>The topmost raycast target under a screen point, or null.</summary>
		public static GameObject Raycast(Vector2 screenPoint)
		{
			GameObject hit = null;
			foreach (var root in Engine.Roots()) Raycast(root.transform, screenPoint, ref hit);
			return hit;
		}

		static void Raycast(Transform t, Vector2 p, ref GameObject hit)
		{
			var g = t.gameObject;
			if (!g.activeSelf) return;
			foreach (var cg in g.GetComponents<CanvasGroup>())
				if (cg.enabled && !cg.blocksRaycasts) return;
			foreach (var m in g.GetComponents<Mask>())
				if (m.enabled && !RectTransformUtility.RectangleContainsScreenPoint(m.rectTransform, p, null)) return;
			// A blank placeholder lies where its scene object isn't: it takes a touch only when it is
			// something to touch.
			foreach (var gr in g.GetComponents<Graphic>())
				if (gr.enabled && gr.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(gr.rectTransform, p, null)
					&& (g.m_placeholderDepth == 0 || ExecuteEvents.GetEventHandler<IEventSystemHandler>(g) != null)) hit = g;
			foreach (var c in t.m_children.ToArray()) Raycast(c, p, ref hit);
		}

		/// <summary>A finger goes down at a screen point.</summary>
		public static void Press(Vector2 screenPoint)
		{
			var es = current;
			var d = s_pointer = new PointerEventData(es) { position = screenPoint, pressPosition = screenPoint, eligibleForClick = true };
			var over = Raycast(screenPoint);
			Hover(d, over);
			var selectable = ExecuteEvents.GetEventHandler<ISelectHandler>(over);
			if (es != null && selectable != es.currentSelectedGameObject) es.SetSelectedGameObject(null, d);
			var pressed = ExecuteEvents.ExecuteHierarchy(over, d, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			// The click count is always 1 here, where Unity counts quick repeated presses. No
			// initialize-potential-drag event goes to pointerDrag on press, although Unity sends
			// one.
			d.clickCount = 1;
			d.pointerPress = pressed;
			d.rawPointerPress = over;
			d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
		}

		/// <summary>The finger moves to a screen point: enter and exit, then the drag once it passes the threshold.</summary>
		public static void MovePointer(Vector2 screenPoint)
		{
			var d = s_pointer;
			if (d == null) return;
			d.delta = screenPoint - d.position;
			d.position = screenPoint;
			Hover(d, Raycast(screenPoint));
			if (d.pointerDrag == null) return;
			int threshold = current != null ? current.pixelDragThreshold : 10;
			if (!d.dragging && (!d.useDragThreshold || (d.pressPosition - d.position).magnitude >= threshold)) {
				ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.beginDragHandler);
				d.dragging = true;
			}
			if (d.dragging) {
				if (d.pointerPress != d.pointerDrag) {
					ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
					d.eligibleForClick = false;
					d.pointerPress = null;
					d.rawPointerPress = null;
				}
				ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.dragHandler);
			}
		}

		/// <summary>The finger lifts at a screen point: up, then click (on the object that got the down) or drop, end drag, exit.</summary>
		public static void Release(Vector2 screenPoint)
		{
			var d = s_pointer;
			if (d == null) return;
			if (screenPoint != d.position) MovePointer(screenPoint);
			var over = Raycast(screenPoint);
			ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
			var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			if (d.pointerPress != null && d.pointerPress == clickHandler && d.eligibleForClick)
				ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerClickHandler);
			else if (d.pointerDrag != null && d.dragging)
				ExecuteEvents.ExecuteHierarchy(over, d, ExecuteEvents.dropHandler);
			d.eligibleForClick = false;
			d.pointerPress = d.rawPointerPress = null;
			if (d.pointerDrag != null && d.dragging) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.endDragHandler);
			d.dragging = false;
			d.pointerDrag = null;
			Hover(d, null);
			s_pointer = null;
		}

		/// <summary>Exit to the objects the pointer left, enter to the ones it reached, up to their common parent.</summary>
		static void Hover(PointerEventData d, GameObject over)
		{
			if (over == d.pointerEnter && over != null) return;
			var now = new List<GameObject>();
			for (var t = over == null ? null : over.transform; t != null; t = t.parent) now.Add(t.gameObject);
			foreach (var g in d.hovered.ToArray())
				if (!now.Contains(g)) {
					ExecuteEvents.Execute(g, d, ExecuteEvents.pointerExitHandler);
					d.hovered.Remove(g);
				}
			d.pointerEnter = over;
			foreach (var g in now)
				if (!d.hovered.Contains(g)) {
					ExecuteEvents.Execute(g, d, ExecuteEvents.pointerEnterHandler);
					d.hovered.Add(g);
				}
		}
	}
}
