/*
 * On enable, asks the profile menu to replay its remembered orb's particle effect.
 */
using UnityEngine;

public class UI_ProfilePageParticlesHandler : MonoBehaviour {
	public UI_ProfilMenu profilParent;

	private void OnEnable() {
		profilParent.WaitAndActivateParticles();
	}
}
