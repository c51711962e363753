// Stand-in for UIParticle (Coffee.UIExtensions.UIParticle): shows a ParticleSystem inside the UI,
// at a scale; nothing is drawn.
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
	public class UIParticle : MaskableGraphic
	{
		public float scale { get; set; } = 1f;
	}
}
