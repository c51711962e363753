/*
 * Shared UI helpers: hold-to-activate checks for touch buttons, and timed colour, alpha and scale
 * transitions. The Check methods add Time.deltaTime on each call, so they only progress when
 * called every frame. While the touch stays on the button and the press conditions hold, the fill
 * image grows toward 1; at 1 it resets and fires the action, and leaving the button resets it.
 * Transitions run as coroutines on GameManager.instance and report completion through an optional
 * OnEnd. The ThenBack variants use OnEnd to chain a wait through Utils.WaitAndMakeAction and a
 * return to the starting value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;

public static class UI_Utils
{
    /// <summary>
    /// At 60 frames per second, each held frame adds about 0.0208, so the fill reaches 1 after
    /// about 48 frames, which is 0.8 seconds.
    /// </summary>
    public const float buttonHoldDelay = 0.8f;

    public static bool TouchOnButton(Image fillImage)
    {
        // True only while a touch is active and its screen position falls inside the fill image's
        // rect.
        return (InputManager.IsTouching && RectTransformUtility.RectangleContainsScreenPoint(fillImage.GetComponent<RectTransform>(), InputManager.GetTouchPosition(), Camera.main));
    }

    public static void CheckButtonPressed(bool buttonPressed, Image fillImage, Action action, bool overlay = false)
    {
        if (fillImage == null) return;
        // overlay skips the position test, so a touch anywhere counts as on the button.
        if (!overlay && !TouchOnButton(fillImage))
        {
            fillImage.fillAmount = 0;
            return;
        }

        // If buttonPressed is false while the touch stays on the button, the fill keeps its
        // current value rather than resetting.
        if (buttonPressed && InputManager.IsTouching)
        {
            fillImage.fillAmount += Time.deltaTime / buttonHoldDelay;
            if (fillImage.fillAmount >= 1)
            {
                fillImage.fillAmount = 0;
                action();
            }
        }
    }

    public static void CheckButtonPressedEmoji(bool buttonPressed, Image fillImage, Action action)
    {
        if (fillImage == null) return;
        if (!TouchOnButton(fillImage))
        {
            fillImage.fillAmount = 0;
            return;
        }

        // Holding only fills when the emoji mode is none of Emoji_Already_Possessed, None or
        // Emoji_To_Unlock.
        if (buttonPressed && InputManager.IsTouching && MenuManager.UIMainController.display_emojis.button_emojis != Button_Mode.Emoji_Already_Possessed 
            && MenuManager.UIMainController.display_emojis.button_emojis != Button_Mode.None && MenuManager.UIMainController.display_emojis.button_emojis != Button_Mode.Emoji_To_Unlock)
        {
            fillImage.fillAmount += Time.deltaTime / buttonHoldDelay;
            if (fillImage.fillAmount >= 1)
            {
                fillImage.fillAmount = 0;
                action();
            }
        }
    }

    public static void CheckButtonPressedOrbs(bool buttonPressed, Image fillImage, Action action)
    {
        
        if (fillImage == null) return;
        if (!TouchOnButton(fillImage))
        {
            fillImage.fillAmount = 0;  
            return;
        }

        // Holding only fills when the orb mode is none of Orb_Already_Equip, None or Orb_Equip.
        if (buttonPressed && InputManager.IsTouching && MenuManager.UIMainController.display_orbe.button_orbs != Button_Mode.Orb_Already_Equip
            && MenuManager.UIMainController.display_orbe.button_orbs != Button_Mode.None && MenuManager.UIMainController.display_orbe.button_orbs != Button_Mode.Orb_Equip)
        {
            fillImage.fillAmount += Time.deltaTime / buttonHoldDelay;
            if (fillImage.fillAmount >= 1)
            {
                fillImage.fillAmount = 0;
                action();
            }
        }
        else if(!buttonPressed && InputManager.IsTouching && MenuManager.UIMainController.display_orbe.button_orbs == Button_Mode.Orb_Equip)
        {
            // In Orb_Equip mode, a touch on the button without buttonPressed fires the action
            // straight away, with no fill. It fires again on every call for as long as this holds.
            action();
        }
    }

    public static void CheckButtonPressedDevise(bool buttonPressed, Image fillImage, Action action)
    {
        if(fillImage == null) return;

        if(!TouchOnButton(fillImage))
        {
            fillImage.fillAmount = 0;
            return;
        }
        // Any mode other than Equip_Devise fills as usual.
        if(buttonPressed && InputManager.IsTouching && MenuManager.UIMainController.displayDevises.button_devises != Button_Mode.Equip_Devise)
        {
            fillImage.fillAmount += Time.deltaTime / buttonHoldDelay;
            if(fillImage.fillAmount >= 1)
            {
                fillImage.fillAmount = 0;
                action();
            }
        }
        else if(buttonPressed && InputManager.IsTouching)
        {
            if (MenuManager.UIMainController.displayDevises.button_devises == Button_Mode.Equip_Devise || MenuManager.UIMainController.displayDevises.button_devises == Button_Mode.Unlock_Devise)
            {
                // In Equip_Devise mode, the action fires on every call while pressed and touching,
                // without filling.
                action();
            }
        }
    }

    /// <summary>
    /// The caller must run this as a coroutine. Alpha rises linearly to maxAlpha over the first
    /// half of effectTime, falls back to 0 over the second half, and then the graphic is
    /// deactivated. For example, with 0.2 seconds and maxAlpha 1, alpha is 0.5 at 0.05 seconds and
    /// again at 0.15 seconds.
    /// </summary>
    public static IEnumerator VisualTint(Graphic graphic, Color col, float maxAlpha = 1f, float effectTime = 0.2f, bool playSound = true)
    {
        float counter = 0f;
        graphic.gameObject.SetActive(true);
        graphic.color = new Color(col.r, col.g, col.b, 0f);
        if (playSound)
        {
            SoundManager.PlayClip(SoundManager.Adventure_sapphire);
        }
        while(counter < effectTime)
        {
            float target = effectTime / 2;
            if(counter <= target)
            {
                graphic.color = new Color(col.r, col.g, col.b, (counter / target) * maxAlpha); 
            }
            else
            {
                graphic.color = new Color(col.r, col.g, col.b, (1 - (counter - target) / target) * maxAlpha);
            }
            yield return null;
            // Time is added after the yield, so the first frame shows alpha 0.
            counter += Time.deltaTime;
        }
        graphic.gameObject.SetActive(false);
    }

    public static void ChangeColor(Graphic graphic, Color targetColor, float secondsToMakeTransition, Action OnEnd = null)
    {
        GameManager.instance.StartCoroutine(ChangeColorCR(graphic, targetColor, secondsToMakeTransition, OnEnd));
    }
            
    private static IEnumerator ChangeColorCR(Graphic graphic, Color targetColor, float secondsToMakeTransition, Action OnEnd)
    {
        float elapsedTime = 0;
        Color basicColor = graphic.color;

        while (elapsedTime < secondsToMakeTransition)
        {
            // The implicit bool test on a Unity object is false once the graphic is destroyed, so
            // a destroyed graphic is skipped while timing and OnEnd go on.
            if (graphic) graphic.color = Color.Lerp(basicColor, targetColor, elapsedTime / secondsToMakeTransition);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
            // Snaps to the exact target, since the last lerp stops short of 1. If the duration is
            // 0 or less, the loop is skipped and this applies at once.
            if (graphic) graphic.color = targetColor;
            if (OnEnd != null) OnEnd();
    }

    public static void ChangeColorThenChangeItBack(Graphic graphic, Color targetColor, float secondsToMakeFirstTransition, 
        float secondsToWaitBetweenTransitions, float secondsToMakeSecondTransition, Action OnEnd = null)
    {
        // Captured before the first transition, so the return trip goes back to the starting
        // colour.
        Color originalColor = graphic.color;
        Action ChangeBack = () =>
            {
                ChangeColor(graphic, originalColor, secondsToMakeSecondTransition, OnEnd);
            };

        Action BackAfterCooldown = () =>
            {
                Utils.WaitAndMakeAction(secondsToWaitBetweenTransitions, ChangeBack);
            };
        
        // Order: fade to the target, wait secondsToWaitBetweenTransitions, fade back to the
        // original, then OnEnd.
        ChangeColor(graphic, targetColor, secondsToMakeFirstTransition, BackAfterCooldown);
    }

    public static void FadeInGraphic(Graphic graphic, float secondsToFadeIn, bool startsWithMinAlpha = true, Action OnEnd = null)
    {
        if(startsWithMinAlpha) graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, 0);
        // Alpha goes to 1 and the current RGB is kept. With startsWithMinAlpha false, the fade
        // starts from whatever alpha the graphic has.
        ChangeColor(graphic, new Color(graphic.color.r, graphic.color.g, graphic.color.b, 1), secondsToFadeIn, OnEnd);
    }

    public static void FadeOutGraphic(Graphic graphic, float secondsToFadeOut, bool startsWithMaxAlpha = true, Action OnEnd = null)
    {
        if(startsWithMaxAlpha) graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, 1);
        ChangeColor(graphic, new Color(graphic.color.r, graphic.color.g, graphic.color.b, 0), secondsToFadeOut, OnEnd);
    }

    public static SuperCoroutine FlashGraphic(this Graphic graphic, Color color1, Color color2, float totalSecondsToFlash, float secondsToMakeTransition, Action OnEnd = null)
    {
        return new SuperCoroutine(FlashGraphicCR(graphic, color1, color2, totalSecondsToFlash, secondsToMakeTransition, OnEnd), 0).Start(GameManager.instance);
    }
            
    private static IEnumerator FlashGraphicCR(Graphic graphic, Color color1, Color color2, float totalSecondsToFlash, float secondsToMakeTransition, Action OnEnd)
    {
        if (totalSecondsToFlash == -1f)
        {
            // -1 makes the flashing run until the coroutine is stopped.
            totalSecondsToFlash = float.MaxValue;
        }
        float totalElapsedTime = 0;
        bool direction = true;

        while (totalElapsedTime < totalSecondsToFlash)
        {
            float currentElapsedTime = 0;
            while (currentElapsedTime < secondsToMakeTransition)
            {
                graphic.color = Color.Lerp(direction ? color1 : color2, direction ? color2 : color1, currentElapsedTime / secondsToMakeTransition);
                currentElapsedTime += Time.deltaTime;
                yield return null;
            }
            // Total time is only checked between transitions, so the last one always completes. A
            // total of 1 with transitions of 0.3 usually gives four, since three add up to just
            // over 0.9.
            totalElapsedTime += currentElapsedTime;
            // Toggling swaps start and end, so the colour goes from color1 to color2 and then
            // back.
            direction = !direction;
        }

        if (OnEnd != null) OnEnd();
    }

    public static SuperCoroutine ScaleObject(Transform transform, Vector3 initialScale, Vector3 targetScale, float secondsToMakeTransition, Action OnEnd = null)
    {
        return new SuperCoroutine(ScaleObjectCR(transform, initialScale, targetScale, secondsToMakeTransition, OnEnd), 0).Start(GameManager.instance);
    }

    private static IEnumerator ScaleObjectCR(Transform transform, Vector3 initialScale, Vector3 finalScale, float secondsToMakeTransition, Action OnEnd)
    {
        float elapsedTime = 0;

        while (elapsedTime < secondsToMakeTransition)
        {
            // Stops early if the transform is destroyed; OnEnd is still called.
            if (transform == null) break;
            transform.localScale = Vector3.Lerp(initialScale, finalScale, elapsedTime / secondsToMakeTransition);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // Snaps to finalScale, since the last lerp stops short of 1.
        if (transform != null) transform.localScale = finalScale;
        if (OnEnd != null) OnEnd();
    }

    public static void ScaleObjectThenScaleItBack(Transform transform, Vector3 targetScale, float secondsToMakeFirstTransition,
        float secondsToWaitBetweenTransitions, float secondsToMakeSecondTransition, Action OnEnd = null)
    {
        // Captured before scaling, so the second transition returns from targetScale to this
        // scale.
        Vector3 originalScale = transform.localScale;
        Action ScaleBack = () =>
            {
                ScaleObject(transform, targetScale, originalScale, secondsToMakeSecondTransition, OnEnd);
            };

        Action BackAfterCooldown = () =>
            {
                Utils.WaitAndMakeAction(secondsToWaitBetweenTransitions, ScaleBack);
            };
        
        // Order: scale to the target, wait, scale back, then OnEnd.
        ScaleObject(transform, originalScale, targetScale, secondsToMakeFirstTransition, BackAfterCooldown);
    }
}
