/*
 * Shows a short tinted flash over a button when it is pressed. On pointer down it spawns a copy of
 * the buttonFX prefab under the button and colours every child Image. The copy either fills the
 * button or becomes a centred box at 0.8 scale, and it is destroyed about a third of a second
 * later. The timing coroutine runs on the GameManager singleton, so it keeps running if this
 * object is deactivated during the wait.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// plays a short coloured effect over a button when it is pressed
public class ButtonSFX : MonoBehaviour, IPointerDownHandler
{
    public GameObject buttonFX;
    public Color fxColor = new Color(90.0f / 255, 45.0f / 255, 129.0f / 255);
    public bool shrinkABit, squarifyIfShrunk = true, deactivate;
    public float extraXScale = 1;


    private Selectable button;

    private void Awake()
    {
        button = GetComponent<Selectable>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        PlayFX();
    }

    public void PlayFX()
    {
        // Nothing plays if deactivate is set or the Selectable is disabled or not interactable;
        // button comes from Awake, so this throws if the object has no Selectable.
        if(deactivate || !button.enabled || !button.interactable)
            return ;

        MonoSingleton<GameManager>.instance.StartCoroutine(PlayAndDestroyCR());
    }

    IEnumerator PlayAndDestroyCR()
    {
		RectTransform buttonFXimg = Instantiate(buttonFX).GetComponent<RectTransform>();
        buttonFXimg.SetParent(button.transform);
        foreach (Image img in buttonFXimg.gameObject.GetComponentsInChildren<Image>())
        {
            img.color = fxColor;
        }
        buttonFXimg.anchoredPosition3D = Vector3.zero;
        if (!shrinkABit)
        {
            buttonFXimg.anchorMax = Vector2.one;
            buttonFXimg.anchorMin = Vector2.zero;
            buttonFXimg.sizeDelta = Vector2.zero;
            buttonFXimg.localScale = Vector3.one;
        }
        else
        {
            buttonFXimg.anchorMax = new Vector2(0.5f, 0.5f);
            buttonFXimg.anchorMin = new Vector2(0.5f, 0.5f);

            var rect = button.GetComponent<RectTransform>().rect;
            // With squarify on, a 200x80 button gives an 80x80 box, which the 0.8 scale below
            // shrinks to 64x64 on screen.
            buttonFXimg.sizeDelta = squarifyIfShrunk ? new Vector2(Mathf.Min(rect.width, rect.height), Mathf.Min(rect.width, rect.height)) : new Vector2(rect.width, rect.height);
            buttonFXimg.localScale = Vector3.one * 0.8f;
        }
        
        Vector2 scale = buttonFXimg.localScale;

        // Only the x axis is stretched; an extraXScale of 1.5 on the shrunk path gives a scale of
        // 1.2 by 0.8.
        scale.x *= extraXScale;

        buttonFXimg.localScale = scale;

        yield return new WaitForSeconds(.33f);
        // The flash may already be gone with its parent button by the end of the wait, so it is
        // checked before destroying.
        if(buttonFXimg != null)
            Destroy(buttonFXimg.gameObject);
    }
}
