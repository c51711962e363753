/*
 * Each time the object is enabled, it waits preDelay and then, for spawnTime seconds, clones
 * bubbleModel under its own parent at random intervals and tints each clone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EasterBubbleSpawner : MonoBehaviour
{
	public float preDelay;
	public float spawnTime;
	public Vector2 spawnInterval;
	public EasterBubble bubbleModel;
	public Color bubbleTint = Color.white;

	void OnEnable()
	{
		StartCoroutine(SpawnForSeconds(spawnTime));
	}

	private IEnumerator SpawnForSeconds(float spawnTime)
	{
		yield return new WaitForSeconds(preDelay);
		float counter = 0;
		float intervalCounter = 0;
		float targetTime = 0;
		while (counter < spawnTime)
		{
			// targetTime starts at 0, so the first bubble appears right after preDelay. For
			// example, spawnTime 3 with an interval of 0.5–1 yields about three to six bubbles.
			if (intervalCounter >= targetTime)
			{
				intervalCounter = 0;
				targetTime = UnityEngine.Random.Range(spawnInterval.x, spawnInterval.y);
				EasterBubble i = Instantiate(bubbleModel, transform.parent);
				i.Colorize(bubbleTint);
			}
			intervalCounter += Time.deltaTime;
			counter += Time.deltaTime;
			yield return null;
		}
	}
}
