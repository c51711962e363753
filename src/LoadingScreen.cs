/*
 * Enables the assigned image on Awake, so it shows immediately.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class LoadingScreen : MonoBehaviour {


	public Image image;

	// Use this for initialization
	void Awake () {
        image.enabled = true;
	}

}
