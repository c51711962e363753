using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward of the level-up and reward panels: an icon and its text, revealed one per tap by
/// the Animator's "UserClick" trigger.
/// </summary>
public class UnlockableItem : MonoBehaviour
{
    public Image icon;
    public LocalizedText text;
    [HideInInspector] public GameObject userClick_Text;
    [HideInInspector] public bool lastOne;

    /// <summary>
    /// arg is the unlocked Vizir, Orbe or Emoji, a number for the text, or null.
    /// </summary>
    public void Fill(LevelUpAnim.UnlockableItemData data, object arg)
    {
        Show(data.sprite, data.material, data.scale, data.key, arg);
    }

    public void Fill(UnlockableItemData data, Vizir vizir = null)
    {
        icon.color = data.colorSprite;
        Show(data.sprite, data.material, data.scale, data.key, vizir);
    }

    void Show(Sprite sprite, Material material, float scale, string key, object arg)
    {
        icon.sprite = sprite;
        icon.material = material;
        icon.transform.localScale = Vector3.one * scale;

        if (arg is Vizir vizir)
            text.UpdateKey(key, vizir.Name);
        else if (arg is Orbe orbe)
            text.UpdateKey(key, LocalizationManager.GetLocalizedText(orbe.title));
        else if (arg is Emoji emoji)
        {
            icon.sprite = emoji.Image_Emoji;
            text.UpdateKey(key, LocalizationManager.GetLocalizedText(emoji.sTitle));
        }
        else if (arg != null)
            text.UpdateKey(key, arg.ToString());
        else
            text.UpdateKey(key);
    }

    /// <summary>
    /// Animation event at the end of the reveal: the panel takes the next tap, unless this was
    /// the last item.
    /// </summary>
    public void OnRevealEnd()
    {
        if (!lastOne) userClick_Text.transform.localScale = Vector3.one;
    }
}
