/*
 * Randomizes an image's colour, rotation and position at start as its flags allow, and on
 * DestructionEvent destroys or just deactivates itself depending on destruAllowed.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomColor : MonoBehaviour
{
	public bool changePositionAtStart;
	public bool changeColorAtStart = true;
	public bool changeRotationAtStart = true;
	public Vector3 offset = Vector3.zero;
	public bool destruAllowed = true;

    void Start()
    {
		if(changeColorAtStart)
			GetComponent<Image>().color = new Vector4(Random.Range(0f, .5f), Random.Range(0f, 0.5f), 1, 1);
		if (changeRotationAtStart)
			GetComponent<RectTransform>().rotation = Quaternion.Euler(0, 0, Random.Range(-360f, 360f));
		if(changePositionAtStart)
			GetComponent<RectTransform>().localPosition = GetComponent<RectTransform>().localPosition + new Vector3(Random.Range(-offset.x, offset.x), Random.Range(-offset.y, offset.y), 0);
	}

	void DestructionEvent()
	{
		if (destruAllowed)
			Destroy(gameObject);
		else
			gameObject.SetActive(false);
	}
}
