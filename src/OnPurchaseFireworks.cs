/*
 * Plays a purchase sound, when sounds are on, and spawns fireworks under this object one at a
 * time, interDelay seconds apart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OnPurchaseFireworks : MonoBehaviour
{
	public RandomColor FireworksPrefab;
	public float interDelay;
	public int numberOfFireworks;
	public AudioClip sound;
	public AudioSource source;

	public void LaunchFireworks()
	{
		if(SoundManager.useSounds)
			source.PlayOneShot(sound);
		StartCoroutine(LaunchFireworksCR());
	}

	private IEnumerator LaunchFireworksCR()
	{
		for(int i = 0; i < numberOfFireworks; i++)
		{
			RandomColor rc = Instantiate(FireworksPrefab, transform);
			rc.destruAllowed = true;
			// The offset only scatters the firework if the prefab has changePositionAtStart; it
			// starts from the centre set below.
			rc.offset = new Vector3(540, 960, 0);
			rc.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
			yield return new WaitForSeconds(interDelay);
		}
	}
}
