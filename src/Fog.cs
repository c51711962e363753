/*
 * Controls a fog layer. Enabling it shows the particles. PrepareForPalace adds a UI particle
 * component, sets an opaque black overlay and runs a warm-up. FadeIn lightens the overlay once the
 * warm-up ends. FadeOut clears the overlay and the global fog alpha and then calls a callback. The
 * warming flag is the shared state that holds FadeIn back until the warm-up is over.
 */
using Coffee.UIExtensions;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Fog : MonoBehaviour
{
	public ParticleSystem particles;
	public Image darkenImage;
	public Material fogMaterial;
	public float timeToFadeIn;
	public float timeToFadeOut;
	public float minimumAlpha;

	private bool warming;

	private void OnEnable()
	{
		Shader.SetGlobalFloat("_MaxDialogFogAlpha", 1f);
		particles.gameObject.SetActive(true);
	}

	private void OnDisable()
	{
		particles.gameObject.SetActive(false);
	}

	public void PrepareForPalace()
	{
		warming = true;
		UIParticle fog = particles.gameObject.AddComponent<UIParticle>();
		fog.scale = 192;
		fog.material = fogMaterial;
		particles.Play();
		darkenImage.color = Color.black;

		Prewarm();
	}

	private void Prewarm()
	{
		// Hides the particles after a delay of 1, shows them again after a further delay of 2, and
		// then releases any waiting fade-in.
		Utils.WaitAndMakeAction(1, () => {
			particles.gameObject.SetActive(false);
			Utils.WaitAndMakeAction(2, () => {
				particles.gameObject.SetActive(true);
				warming = false;
				});
		});
	}

	public void FadeIn(float predelay = 0)
	{
		Utils.WaitAndMakeAction(predelay, () => { StartCoroutine(FadeInFog()); });
	}

	private IEnumerator FadeInFog()
	{
		while (warming)
		{
			yield return null;
		}
		float counter = 0;
		while (counter <= timeToFadeIn)
		{
			Color c = Color.black;
			// Alpha moves from 1 down to minimumAlpha. With minimumAlpha 0.3, the halfway point
			// gives 0.7 × 0.5 + 0.3 = 0.65.
			c.a = (1 - minimumAlpha) * (1 - (counter / timeToFadeIn)) + minimumAlpha;
			darkenImage.color = c;

			counter += Time.deltaTime;
			yield return null;
		}
	}

	public void FadeOut(System.Action callback)
	{
		StopAllCoroutines();
		warming = false;
		// An inactive object cannot start a coroutine, so an inactive fog returns here and the
		// callback is not called.
		if (!gameObject.activeInHierarchy) return;
		StartCoroutine(FadeOutFog(callback));
	}

	private IEnumerator FadeOutFog(System.Action callback)
	{
		float counter = 0;
		float origImgAlpha = darkenImage.color.a;
		while (counter <= timeToFadeOut)
		{
			float lerp = counter / timeToFadeOut;
			Shader.SetGlobalFloat("_MaxDialogFogAlpha", 1f - lerp);
			// Black scaled by a factor stays black, so only the alpha changes, going from its
			// starting value down to zero.
			darkenImage.color = Color.black * (1 - lerp) * origImgAlpha;
			counter += Time.deltaTime;
			yield return null;
		}
		if (callback != null) callback();
	}
}
