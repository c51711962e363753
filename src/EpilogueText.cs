/*
 * Shows one epilogue line on one of two text slots, either localized from a key or as raw text,
 * and starts its animation. Its other methods forward to the manager.
 */
using UnityEngine;

public class EpilogueText : MonoBehaviour
{

	public EpilogueManager manager;
	public Animator animator;
	public LocalizedText text1, text2;
	public bool preserveMyInnocence;

	public void ShowText(string key, int var)
	{
		// A var of 3 selects the second slot.
		LocalizedText locText = var == 3 ? text2 : text1;
		if (preserveMyInnocence)
		{
			locText.GetComponent<UnityEngine.UI.Text>().text = key;
		}
		else
		{
			locText.UpdateKey(key);
		}
		animator.SetInteger("var", var);
		animator.SetTrigger("go");
	}

	public void StopText()
	{
		manager.StopText();
	}

	public void PlayEndSound()
	{
		manager.PlayEndSound();
	}

}
