/*
 * Holds the RectTransform container used for secrets items.
 */
using UnityEngine;
using UnityEngine.Events;

public class UI_SecretsPage : MonoBehaviour
{
	public RectTransform Container_Prefab_Secrets;		
}
