// Part of the stand-in for the Unity engine: UnityEngine.Rect.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }

		public Vector2 size { get { return new Vector2(width, height); } }

		/// <summary>
		/// These edges are read-only here; in Unity setting one moves that edge and keeps the
		/// opposite one.
		/// </summary>
		public float xMin { get { return x; } }
		public float yMin { get { return y; } }
		public float xMax { get { return x + width; } }
		public float yMax { get { return y + height; } }

		public bool Contains(Vector2 point) { return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax; }
	}
}
