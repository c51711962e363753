/*
 * Spawns nbBeetles copies of the beetle prefab under this object in Start and forwards clicks to
 * all of them. Each copy is placed at the local origin with its buttons and several image raycasts
 * turned off, so the copies catch no input themselves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class MoveBeetle : MonoBehaviour {

	[SerializeField] ScarabeeController scarabeeControllerPrefab;

	List<ScarabeeController> beetles;

	public int nbBeetles;

	private void Awake()
	{
		// Caps the frame rate for the whole application, not only for this object.
		Application.targetFrameRate = 30;
	}

	/// <summary>
	/// OnClickNearby is called on every spawned beetle; calling this before Start throws, because
	/// the list is still null.
	/// </summary>
	public void OnClickEffects(bool resetEasterEggsCounter)
	{
        foreach (ScarabeeController b in beetles)
        {
			b.OnClickNearby();
        }
	}

	void Start () {
		beetles = new List<ScarabeeController>();

		for (int i = 0; i < nbBeetles; i++)
		{
			ScarabeeController beetle = Instantiate(scarabeeControllerPrefab, gameObject.transform);
			// Every beetle gets the BeetleSpawner found on this object.
			beetle.spawner = GetComponent<BeetleSpawner>();

			OptiBeetle(beetle.gameObject);

			beetles.Add(beetle);
		}
	}

	// Update is called once per frame
	void Update () {

	}

	void OptiBeetle(GameObject beetle)
	{
		beetle.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
		beetle.transform.GetChild(0).GetComponent<Button>().enabled = false;
		// The prefab must have Image components on children 3 to 9 and Buttons on children 0 and
		// 9, by index; with fewer children this throws.
		for (int i = 3; i < 10; i++)
		{
			beetle.transform.GetChild(i).GetComponent<Image>().raycastTarget = false;
		}
		beetle.transform.GetChild(9).GetComponent<Button>().enabled = false;
	}

	public static Vector2 RadianToVector2(float radian)
	{
		return new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
	}
	/// <summary>
	/// For example, 90 degrees gives (0, 1), up to float rounding.
	/// </summary>
	public static Vector2 DegreeToVector2(float degree)
	{
		return RadianToVector2(degree * Mathf.Deg2Rad);
	}
}
