// Part of the stand-in for the Unity engine: UnityEngine.AnimationCurve and UnityEngine.Keyframe
// (Hermite curve between keys, clamped before the first key and after the last).
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
	[Serializable, JsonObject(MemberSerialization.Fields)]
	public struct Keyframe
	{
		[SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } }
		public float value { get { return m_Value; } }
		public float inTangent { get { return m_InTangent; } }
		public float outTangent { get { return m_OutTangent; } }
	}

	[Serializable, JsonObject(MemberSerialization.Fields)]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] m_Curve = new Keyframe[0];

		public AnimationCurve() { }

		public AnimationCurve(params Keyframe[] keys) { m_Curve = keys; }

		/// <summary>
		/// Always clamps to the first or last value outside the keys, like Unity's default, but
		/// this stub has no preWrapMode or postWrapMode to change that.
		/// </summary>
		public float Evaluate(float time)
		{
			var k = m_Curve;
			if (k == null || k.Length == 0) return 0f;
			if (time <= k[0].time) return k[0].value;
			if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
			int i = 1;
			while (k[i].time < time) i++;
			Keyframe a = k[i - 1], b = k[i];
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}
}
