/*
 * Captures a still of selected layers from the main camera as a sprite for a background image,
 * then calls PalaceController.DestroyUselessGameObject. GetCameraTexture starts a coroutine that
 * waits for PalaceController to exist, plus one more frame, before rendering.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;

public class RenderCamera : MonoBehaviour 
{
    [SerializeField]
	private LayerMask layerMask;
	public Image wallInBackgroundImage;
	public RectTransform mainCanvas;
	Texture2D wallInBackgroundTexture;
	
	public void GetCameraTexture()
	{
		StartCoroutine(GetCameraTextureCR());	
	}
	
	private IEnumerator GetCameraTextureCR()
	{
        while (MonoSingleton<GameManager>.instance.PalaceController == null)
        {
            yield return null;
        }

        yield return null;

        Camera cam = Camera.main;
        int oldCullingMask = cam.cullingMask;
        // Reuses GameManager.BufferTexture when it is set, otherwise makes a new texture at the
        // camera's pixel size with no depth buffer.
        RenderTexture rendererTexture = GameManager.BufferTexture != null ? GameManager.BufferTexture : new RenderTexture(cam.pixelWidth, cam.pixelHeight, 0);

		PostEffect postEffect = cam.gameObject.GetComponent<PostEffect>();
		bool postEffectWasEnabled = postEffect.enabled; 
		// The post effect is off for the capture and restored to its earlier state at the end.
		postEffect.enabled = false;

		cam.cullingMask = layerMask;
		cam.targetTexture = rendererTexture; 
		cam.Render();
		// ReadPixels reads from the active render texture, so this must be set first; the culling
		// mask is restored right after Render.
		RenderTexture.active = rendererTexture;
        cam.cullingMask = oldCullingMask;

        wallInBackgroundTexture = new Texture2D(cam.targetTexture.width, cam.targetTexture.height);
		wallInBackgroundTexture.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);
		RenderTexture.active = null;
		cam.targetTexture = null;
		
		// Apply uploads the read pixels before the sprite uses them.
		wallInBackgroundTexture.Apply();
		
		wallInBackgroundImage.sprite = Sprite.Create(wallInBackgroundTexture, new Rect (0, 0, wallInBackgroundTexture.width, wallInBackgroundTexture.height), Vector2.zero);
		wallInBackgroundImage.rectTransform.sizeDelta = mainCanvas.sizeDelta;
		wallInBackgroundImage.gameObject.SetActive(true);
		
		MonoSingleton<GameManager>.instance.PalaceController.DestroyUselessGameObject();
		postEffect.enabled = postEffectWasEnabled;
}
}
