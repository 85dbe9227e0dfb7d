// Stand-in for Unity's UnityEngine.ParticleSystem (modules, MinMaxCurve/MinMaxGradient) and ParticleSystemRenderer: settings are kept, no particles are simulated. Written from how src/ calls them.
using System;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

	public sealed class ParticleSystem : Component
	{
		// Module settings live here; the module structs are views onto them, as in Unity.
		internal MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
		internal float m_Duration = 5f;
		internal MinMaxCurve m_StartDelay = new MinMaxCurve(0f);
		internal MinMaxCurve m_StartRotationY = new MinMaxCurve(0f);
		internal MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
		internal bool m_EmissionEnabled = true;
		internal Mesh m_ShapeMesh;
		internal Vector3 m_ShapeScale = Vector3.one;

		bool playing;

		public bool isPlaying => playing;
		public int maxParticles { get; set; } = 1000;

		public bool enableEmission
		{
			get => m_EmissionEnabled;
			set => m_EmissionEnabled = value;
		}

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);

		public void Play()
		{
			playing = true;
		}

		public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

		/// <summary>
		/// Both arguments are ignored and the only effect is that isPlaying turns false. In Unity,
		/// StopEmittingAndClear removes the live particles at once, while StopEmitting lets them
		/// finish their lifetime.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			playing = false;
		}

		public bool IsAlive() => IsAlive(true);
		/// <summary>
		/// This gives the playing flag and ignores withChildren. Unity reports true while any
		/// particles are still alive, so after Stop with StopEmitting Unity can still say true
		/// where this stub says false.
		/// </summary>
		public bool IsAlive(bool withChildren) => playing;

		/// <summary>
		/// The time t is never simulated here, and the system stops only when restart is true.
		/// Unity fast-forwards the particles by t and then pauses the system in every case.
		/// </summary>
		public void Simulate(float t, bool withChildren, bool restart)
		{
			if (restart) playing = false;
		}

		public struct MainModule
		{
			readonly ParticleSystem ps;

			internal MainModule(ParticleSystem ps) { this.ps = ps; }

			public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
			public float duration { get => ps.m_Duration; set => ps.m_Duration = value; }
			public MinMaxCurve startDelay { get => ps.m_StartDelay; set => ps.m_StartDelay = value; }
			public MinMaxCurve startRotationY { get => ps.m_StartRotationY; set => ps.m_StartRotationY = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;

			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

			public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; }
			public MinMaxCurve rateOverTime { get => ps.m_RateOverTime; set => ps.m_RateOverTime = value; }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem ps;

			internal ShapeModule(ParticleSystem ps) { this.ps = ps; }

			public Mesh mesh { get => ps.m_ShapeMesh; set => ps.m_ShapeMesh = value; }
			public Vector3 scale { get => ps.m_ShapeScale; set => ps.m_ShapeScale = value; }
		}

		[Serializable]
		public struct MinMaxCurve
		{
			[SerializeField] float m_ConstantMin;
			[SerializeField] float m_ConstantMax;

			public MinMaxCurve(float constant) { m_ConstantMin = constant; m_ConstantMax = constant; }

			public float constant { get => m_ConstantMax; set { m_ConstantMin = value; m_ConstantMax = value; } }
			public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		[Serializable]
		public struct MinMaxGradient
		{
			[SerializeField] Color m_ColorMax;

			public MinMaxGradient(Color color) { m_ColorMax = color; }

			public Color color { get => m_ColorMax; set => m_ColorMax = value; }

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
		public Mesh mesh { get; set; }

		internal override Mesh LocalMesh() => mesh;
	}
}
