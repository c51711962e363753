/*
 * Runs an optional material as a full-screen pass over the camera's rendered image, also in edit
 * mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostEffect : MonoBehaviour
{
    public Material Effect { get { return effect; } set { effect = value; } }

    [SerializeField]
	private Material effect;

	void OnRenderImage(RenderTexture sourceImage, RenderTexture destinationImage)
	{
        // With no material, nothing is written to destinationImage.
        if (effect != null)
        {
            Graphics.Blit(sourceImage, destinationImage, effect);
        }
    }
}
