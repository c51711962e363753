using UnityEngine;

/// <summary>
/// The avatar of the vizir unlocked on game over, with a light drawn over it.
/// </summary>
public class UnlockableCharles : MonoBehaviour
{
    public Transform lightTransform;

    /// <summary>
    /// Applying a skin reorders the avatar's parts; the light goes back on top.
    /// </summary>
    public void FixLightOrder()
    {
        lightTransform.SetAsLastSibling();
    }
}
