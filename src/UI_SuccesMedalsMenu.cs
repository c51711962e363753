/*
 * Stores an open mode and passes it to the Animator's openMode integer on each enable, so a change
 * only shows on the next enable.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;


public class UI_SuccesMedalsMenu : MonoBehaviour {
	int openMode;

	public int OpenMode {
		set { openMode = value; }
		get { return openMode; }
	}

	private void OnEnable() {
		GetComponent<Animator>().SetInteger("openMode", openMode);
	}
}
