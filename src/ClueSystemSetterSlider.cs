/*
 * Joins two sliders into one low/high range over event indices and reports each handle change to
 * the setter. Every frame it also stretches a fill rectangle between the two handles.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClueSystemSetterSlider : MonoBehaviour
{
    public Slider sliderLeft;
    public Slider sliderRight;
    public RectTransform fillRect;

    /// <summary>
    /// Starts false, so value changes fired during the first Set, before the setter is stored, are
    /// ignored.
    /// </summary>
    bool acceptChange;

    ClueSystemSetter setter;

    public void Set(ClueSystemSetter setter, int low, int high, int max)
    {
        sliderLeft.wholeNumbers = sliderRight.wholeNumbers = true;
        sliderLeft.minValue = sliderRight.minValue = 0;
        sliderLeft.maxValue = sliderRight.maxValue = max;
        // Nothing keeps low at or below high; either handle can pass the other.
        sliderLeft.value = low;
        sliderRight.value = high;
        this.setter = setter;
        acceptChange = true;
    }

    public void OnLeftSliderChanged()
    {
        if (!acceptChange)
        {
            return;
        }
        setter.ChangeBound(this, 0, (int)sliderLeft.value);
    }

    public void OnRightSliderChanged()
    {
        if(!acceptChange)
        {
            return;
        }
        setter.ChangeBound(this, 1, (int)sliderRight.value);
    }

    private void LateUpdate()
    {
        // The anchors pin the fill to the left edge at full height before it is placed at the left
        // handle.
        fillRect.anchorMin = Vector2.zero;
        fillRect.anchorMax = Vector2.up;
        fillRect.position = sliderLeft.handleRect.position;
        // The width comes from the world-space gap between the handles, divided by a fixed scale
        // constant.
        fillRect.sizeDelta = (sliderRight.handleRect.position - sliderLeft.handleRect.position)/0.00520833f;
        Vector2 v = fillRect.anchoredPosition;
        // Shifts the fill right by half its width, so a centre-pivoted rect starts at the left
        // handle instead of being centred on it.
        v.x += fillRect.sizeDelta.x/2;
        fillRect.anchoredPosition = v;
    }
}
