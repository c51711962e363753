/*
 * Unlock display whose label is read and set through Text, and which can lock the palace while it
 * plays. Enabling sets GameManager.PalaceIsLocked when lockPalaceWhenRunning is on. SelfDestruct
 * then destroys or only hides the object, depending on disableWhenEnded.
 */
using UnityEngine;
using UnityEngine.UI;

public class Unlockable : MonoBehaviour
{
    [SerializeField] Text text;
    public bool disableWhenEnded = false;
    public bool lockPalaceWhenRunning = false;

    public string Text { get => text.text; set => text.text = value; }

    void OnEnable()
    {
        if (lockPalaceWhenRunning)
        {
            GameManager.PalaceIsLocked = true;
        }
    }

    public void SelfDestruct()
    {
        if (!disableWhenEnded)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only this clears the lock; SelfDestruct does not, so this must run first.
    /// </summary>
    public void OnAnimationEnd()
    {
        if (lockPalaceWhenRunning)
        {
            GameManager.PalaceIsLocked = false;
        }
    }
}
