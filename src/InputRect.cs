/*
 * Registers this object's RectTransform with InputManager under the chosen mode while the
 * component is enabled, and unregisters it when disabled.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class InputRect : MonoBehaviour
{
    /// <summary>
    /// Read at each register and unregister call, so each call passes whatever value it holds at
    /// that moment.
    /// </summary>
    public InputManager.eMode mode;
    RectTransform rectTransform;

    /// <summary>
    /// Awake runs before the first OnEnable, so the cached RectTransform is set before Register
    /// uses it.
    /// </summary>
    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        Register();
    }

    void OnDisable()
    {
        Unregister();
    }

    void Register()
    {
        InputManager.RegisterRect(rectTransform, mode);
    }

    void Unregister()
    {
        InputManager.UnregisterRect(rectTransform, mode);
    }
}
