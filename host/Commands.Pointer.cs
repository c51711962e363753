// The host's touch commands: tap, hold, drag and type, delivered as Unity's input module would: the
// touches go to Input.touches (for the game's own touch code) and the pointer to the EventSystem.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Commands
{
	const int DragSteps = 8;

	static void AddPointerCommands()
	{
		s_commands["tap"] = a => Tap(Point(a, 0));
		s_commands["hold"] = a => {
			int next;
			var p = Point(a, 0, out next);
			Hold(p, float.Parse(a[next], CultureInfo.InvariantCulture));
		};
		s_commands["drag"] = a => {
			var points = new List<Vector2>();
			for (int next = 0; next < a.Length;) points.Add(Point(a, next, out next));
			Drag(points.ToArray());
		};
		s_commands["type"] = a => {
			if (a[0] == "keyboard") TypeOnKeyboard(a.Length > 1 ? a[1] : "");
			else Type(Find(a[0]).GetComponent<InputField>() ?? throw new InvalidOperationException(a[0] + " has no InputField"), a.Length > 1 ? a[1] : "");
		};
	}

	/// <summary>The first active object in hierarchy order with that name, or whose path ends with that path.</summary>
	public static GameObject Find(string name)
	{
		var g = Engine.AllObjects().FirstOrDefault(o => o.activeInHierarchy && (o.name == name || (name.Contains("/") && ("/" + Path(o.transform)).EndsWith("/" + name.TrimStart('/')))));
		if (g == null) throw new InvalidOperationException("no active object " + name);
		return g;
	}

	/// <summary>The screen point of an object's centre, as the camera shows it.</summary>
	public static Vector2 ScreenPoint(GameObject g)
	{
		var rt = g.transform as RectTransform;
		var r = rt == null ? new Rect(0f, 0f, 0f, 0f) : rt.rect;
		return RectTransformUtility.WorldToScreenPoint(null, g.transform.TransformPoint(new Vector3(r.x + r.width / 2f, r.y + r.height / 2f, 0f)));
	}

	static Vector2 Point(string[] a, int i) { int next; return Point(a, i, out next); }

	/// <summary>"X Y" (two numbers) or a name, from word i.</summary>
	static Vector2 Point(string[] a, int i, out int next)
	{
		float x, y;
		if (i + 1 < a.Length && float.TryParse(a[i], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(a[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
			next = i + 2;
			return new Vector2(x, y);
		}
		next = i + 1;
		return ScreenPoint(Find(a[i]));
	}

	static void SetTouch(Vector2 p, Vector2 delta, TouchPhase phase)
	{
		Input.SetTouches(new Touch { fingerId = 0, position = p, deltaPosition = delta, phase = phase, tapCount = 1 });
	}

	public static void Tap(Vector2 p)
	{
		SetTouch(p, Vector2.zero, TouchPhase.Began);
		EventSystem.Press(p);
		Engine.Frame();
		SetTouch(p, Vector2.zero, TouchPhase.Ended);
		EventSystem.Release(p);
		Engine.Frame();
		Input.SetTouches();
	}

	/// <summary>A finger down on a point, kept still there for that many seconds of frames, then lifted.</summary>
	public static void Hold(Vector2 p, float seconds)
	{
		SetTouch(p, Vector2.zero, TouchPhase.Began);
		EventSystem.Press(p);
		Engine.Frame();
		SetTouch(p, Vector2.zero, TouchPhase.Stationary);
		Engine.RunSeconds(seconds);
		SetTouch(p, Vector2.zero, TouchPhase.Ended);
		EventSystem.Release(p);
		Engine.Frame();
		Input.SetTouches();
	}

	/// <summary>A finger down on the first point, moved through the others in turn, and lifted on the last.</summary>
	public static void Drag(params Vector2[] points)
	{
		SetTouch(points[0], Vector2.zero, TouchPhase.Began);
		EventSystem.Press(points[0]);
		Engine.Frame();
		var last = points[0];
		for (int leg = 1; leg < points.Length; leg++)
			for (int i = 1; i <= DragSteps; i++) {
				var p = Vector2.Lerp(points[leg - 1], points[leg], i / (float)DragSteps);
				SetTouch(p, p - last, TouchPhase.Moved);
				EventSystem.MovePointer(p);
				Engine.Frame();
				last = p;
			}
		SetTouch(last, Vector2.zero, TouchPhase.Ended);
		EventSystem.Release(last);
		Engine.Frame();
		Input.SetTouches();
	}

	/// <summary>The phone's keyboard that the game opened (TouchScreenKeyboard.Open): the text typed on it, then Done, seen in the next frame.</summary>
	static void TypeOnKeyboard(string text)
	{
		if (!TouchScreenKeyboard.visible) throw new InvalidOperationException("no keyboard open");
		TouchScreenKeyboard.Submit(text);
		Engine.Frame();
	}

	/// <summary>Focuses the field for a frame, sets its text, then ends the edit (onEndEdit) as leaving the field does.</summary>
	public static void Type(InputField field, string text)
	{
		var es = EventSystem.current;
		if (es != null) es.SetSelectedGameObject(field.gameObject);
		else field.ActivateInputField();
		Engine.Frame();
		field.text = text;
		if (es != null && es.currentSelectedGameObject == field.gameObject) es.SetSelectedGameObject(null);
		field.DeactivateInputField();
		Engine.Frame();
	}
}
