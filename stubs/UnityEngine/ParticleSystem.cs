// Stand-in for the Unity engine's particles (UnityEngine.ParticleSystem and its modules). Nothing
// is drawn: the system keeps its settings, and a played system runs for its duration plus its
// particles' lifetime of game time (times simulationSpeed), or until stopped if it loops.
using System;

namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

	public class ParticleSystem : Component
	{
		// The settings that the modules write, as Unity's module structs write to their system.
		float m_duration = 5f, m_startLifetime = 5f, m_simulationSpeed = 1f, m_radius = 1f, m_rateOverDistanceMultiplier;
		bool m_loop = true, m_emissionEnabled = true;
		ParticleSystemSimulationSpace m_simulationSpace;
		Transform m_customSimulationSpace;
		MinMaxGradient m_startColor = Color.white;
		MinMaxCurve m_rateOverTime = 10f;
		Vector3 m_shapeScale = Vector3.one;
		[NonSerialized] float m_playStart = float.NaN;

		public struct MinMaxCurve
		{
			public float constantMin { get; set; }

			public float constantMax { get; set; }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve { constantMin = constant, constantMax = constant }; }
		}

		public struct MinMaxGradient
		{
			public Color color { get; set; }

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient { color = color }; }
		}

		public struct MainModule
		{
			readonly ParticleSystem m_ps;

			internal MainModule(ParticleSystem ps) { m_ps = ps; }

			public float simulationSpeed { get { return m_ps.m_simulationSpeed; } set { m_ps.m_simulationSpeed = value; } }

			public ParticleSystemSimulationSpace simulationSpace { get { return m_ps.m_simulationSpace; } set { m_ps.m_simulationSpace = value; } }

			public Transform customSimulationSpace { get { return m_ps.m_customSimulationSpace; } set { m_ps.m_customSimulationSpace = value; } }

			public MinMaxGradient startColor { get { return m_ps.m_startColor; } set { m_ps.m_startColor = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_ps;

			internal EmissionModule(ParticleSystem ps) { m_ps = ps; }

			public bool enabled { get { return m_ps.m_emissionEnabled; } set { m_ps.m_emissionEnabled = value; } }

			public MinMaxCurve rateOverTime { get { return m_ps.m_rateOverTime; } set { m_ps.m_rateOverTime = value; } }

			public float rateOverDistanceMultiplier { get { return m_ps.m_rateOverDistanceMultiplier; } set { m_ps.m_rateOverDistanceMultiplier = value; } }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_ps;

			internal ShapeModule(ParticleSystem ps) { m_ps = ps; }

			public float radius { get { return m_ps.m_radius; } set { m_ps.m_radius = value; } }

			public Vector3 scale { get { return m_ps.m_shapeScale; } set { m_ps.m_shapeScale = value; } }
		}

		public MainModule main { get { return new MainModule(this); } }

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public ShapeModule shape { get { return new ShapeModule(this); } }

		public bool isPlaying
		{
			get
			{
				if (float.IsNaN(m_playStart) || !gameObject.activeInHierarchy) return false;
				return m_loop || (Time.time - m_playStart) * m_simulationSpeed < m_duration + m_startLifetime;
			}
		}

		/// <summary>
		/// Only this system starts here; Unity's Play() also plays the particle systems on the
		/// object's children.
		/// </summary>
		public void Play()
		{
			if (gameObject.activeInHierarchy && !isPlaying) m_playStart = Time.time;
		}

		public void Stop() { m_playStart = float.NaN; }

		public void Clear() { }
	}
}
