/*
 * Implements a toggling egg. Turning on enables the post effect with its material at strength 1,
 * shows the object, plays its clips and tints the screen. Turning off disables the effect and
 * hides the object.
 */
using UnityEngine;

public class EasterEggVintage : EasterEgg {

	public Material effect;

	public PostEffect postEffect;

	private bool running;

    public bool Running { get { return this.running; } }

	public override void Launch()
	{
		ToggleState();
	}

	private void ToggleState()
	{
        bool state;
		running = state = !running;
		postEffect.enabled = state;
		if (state) StartEffect();
		else OnAnimationEnd();
	}

	private void StartEffect()
	{
		base.Launch();
		OnAnimationStart();
		postEffect.Effect = effect;
		effect.SetFloat("_Strength", 1);
		MenuManager.VisualTint(Color.white, 1, null, 0.4f, false);
	}
}
