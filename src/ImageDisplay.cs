using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a full-screen picture of a dialog page ("[img=name]").
/// </summary>
public class ImageDisplay : MonoBehaviour
{
    public Image image;
    public Sprite[] images;

    public void DisplayImage(string name)
    {
        image.sprite = System.Array.Find(images, x => x != null && x.name == name);
    }
}
