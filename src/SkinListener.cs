/*
 * Registers with its avatar on Awake and copies the head sprite of each skin it receives into its
 * Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinListener : MonoBehaviour
{
	public VizirAvatarController avatar;

	private void Awake()
	{
		this.avatar.SetSkinListener(this);
	}

	public void UpdateSkin(Vizir.Skin skin)
	{
		base.GetComponent<Image>().sprite = skin.head;
	}
}
