// Stand-in for the Unity engine's audio (UnityEngine.AudioSource, AudioClip). Nothing is heard:
// the source keeps its values, and a played clip "plays" for its length (a blank clip lasts 1 s)
// of unscaled time, at its pitch.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal float m_length = 1f;

		internal AudioClip() { }

		public float length { get { return m_length; } }

		public int frequency { get { return 44100; } }
	}

	public class AudioSource : Behaviour
	{
		// m_start: when the clip's start would have been (NaN: stopped); m_seek: where Play starts.
		[NonSerialized] double m_start = double.NaN, m_oneShotEnd;
		[NonSerialized] float m_seek;

		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public float pitch { get; set; } = 1f;

		public bool loop { get; set; }

		static double Now { get { return Time.unscaledTime; } }

		float Rate { get { return Math.Abs(pitch); } }

		public bool isPlaying
		{
			get
			{
				if (!isActiveAndEnabled) return false;
				if (m_oneShotEnd > Now) return true;
				return !double.IsNaN(m_start) && clip != null && (loop || (Now - m_start) * Rate < clip.length);
			}
		}

		/// <summary>Position in the clip, in seconds.</summary>
		public float time
		{
			get
			{
				if (clip == null) return 0f;
				if (double.IsNaN(m_start)) return m_seek;
				var t = (float)((Now - m_start) * Rate);
				return loop ? t % clip.length : Math.Min(t, clip.length);
			}
			set
			{
				if (double.IsNaN(m_start)) m_seek = value;
				else m_start = Now - value / Math.Max(Rate, 1e-6f);
			}
		}

		public int timeSamples
		{
			get { return clip == null ? 0 : (int)(time * clip.frequency); }
			set { time = clip == null ? 0f : (float)value / clip.frequency; }
		}

		public void Play()
		{
			if (isActiveAndEnabled) m_start = Now - m_seek / Math.Max(Rate, 1e-6f);
		}

		public void Stop()
		{
			m_start = double.NaN;
			m_oneShotEnd = m_seek = 0;
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip != null && isActiveAndEnabled) m_oneShotEnd = Math.Max(m_oneShotEnd, Now + clip.length / Math.Max(Rate, 1e-6f));
		}
	}
}
