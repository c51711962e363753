using UnityEngine;

/// <summary>
/// Marks a dialog area that every room has (intro, door or turn text): it is cleared, not deleted,
/// and its button shows whether it holds pages.
/// </summary>
public class SpecialDialog : MonoBehaviour
{
    public GameObject emptyButton;
    public GameObject filledButton;

    public void ChangeButton(bool filled)
    {
        emptyButton.SetActive(!filled);
        filledButton.SetActive(filled);
    }
}
