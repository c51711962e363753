using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button whose image takes one of several sprites.
/// </summary>
public class UI_SkinableButton : MonoBehaviour
{
    public Image image;
    public Sprite[] skins = new Sprite[2];

    public void SetSkin(int skin)
    {
        image.sprite = skins[skin];
    }
}
