/*
 * Wraps a nullable bool so code can tell true, false and unset apart. An object argument sets the
 * value only when it is a boxed bool given to the constructor; otherwise the value becomes unset,
 * and Throw logs any non-null argument. Unset compares equal only to unset or to null.
 */
using UnityEngine;

/// <summary>
/// Represents a three-valued boolean (true, false or null).
/// </summary>
public struct Troolean {
	private bool? value;
	
	public Troolean(object o) {
		if (o != null && o.GetType() == typeof(bool))
			value = (bool) o;
		else { 
			Throw(o);
			value = null;
		}
	}
	
	public Troolean(bool? value) {
		this.value = value;
	}

	private bool HasValue {
		get {
			return value.HasValue;
		}
	}

	private bool Value {
		get {
			return value.Value;
		}
	}

	public void SetTo(bool b) {
		value = b;
	}

	public void SetTo(Troolean t) {
		if (!t.HasValue) {
			value = null;
		}
		value = t.value;
	}

	public void SetTo(object o) {
		Throw(o);
		value = null;
	}

	public override bool Equals(object o) {
		return Throw(o) == null && !HasValue;
	}
	
	public override int GetHashCode() {
		return value.GetHashCode();
	}

	public override string ToString() {
		return HasValue ? (Value ? bool.TrueString : bool.FalseString) : "Null";
	}

	/// <summary>
	/// Unset is neither true nor false, so if (t) skips its body both when t is false and when it
	/// is unset.
	/// </summary>
	public static bool operator true(Troolean t) {
		return t.HasValue && t.Value;
	}

	public static bool operator false(Troolean t) {
		return t.HasValue && !t.Value;
	}

	public static bool operator ==(Troolean t, bool b) {
		if (!t.HasValue)
			return false;
		return t.Value == b;
	}

	public static bool operator ==(Troolean t1, Troolean t2) {
		if (!t1.HasValue && !t2.HasValue)
			return true;
		// True when exactly one side is unset; past this line both have values, so reading Value
		// cannot fail.
		if (!t1.HasValue ^ !t2.HasValue)
			return false;
		return t1.Value == t2.Value;
	}

	public static bool operator ==(Troolean t, object o) {
		return !t.HasValue && Throw(o) == null;
	}

	public static bool operator !=(Troolean t, bool b) {
		return !(t == b);
	}

	public static bool operator !=(Troolean t1, Troolean t2) {
		return !(t1 == t2);
	}

	public static bool operator !=(Troolean t, object o) {
		return !(t == Throw(o));
	}

	/// <summary>
	/// Logs rather than throws, and returns its argument so callers can compare the result with
	/// null.
	/// </summary>
	private static object Throw(object o) {
		if (o != null) {
			Debug.LogError("Object " + o + " doesn't have a troolean value");
		}
		return o;
	}
}
