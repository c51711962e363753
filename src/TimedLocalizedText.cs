/*
 * Fills a LocalizedText with two values: a localized weekday name and a time. Both describe the
 * next occurrence of a fixed weekday at a fixed UTC hour and minute, converted with
 * Utils.ConvertUTCToSystem.
 */
using UnityEngine;

[RequireComponent(typeof(LocalizedText))]
public class TimedLocalizedText : MonoBehaviour
{
    private LocalizedText localizedText;
    public System.DayOfWeek referenceDayOfWeek;
    public int referenceHour;
    public int referenceMinute;
    public bool plural = false;

    private void Awake()
    {
        localizedText = GetComponent<LocalizedText>();
    }

    void OnEnable()
    {
        System.DateTime toDisplay = System.DateTime.UtcNow;
        // Steps forward from today's UTC date by zero to six days. Today counts if it already is
        // the reference weekday, whatever the hour.
        while (toDisplay.DayOfWeek != referenceDayOfWeek)
        {
            toDisplay = toDisplay.AddDays(1);
        }
        toDisplay = Utils.ConvertUTCToSystem(new System.DateTime(toDisplay.Year, toDisplay.Month, toDisplay.Day, referenceHour, referenceMinute, 0));
        // The weekday key comes from the converted date, for example DAYOFWEEK_MONDAY or
        // DAYOFWEEK_MONDAY_PLURAL. If the conversion crosses midnight, the day shown moves with
        // it.
        localizedText.UpdateText(new string[] {LocalizationManager.GetLocalizedText("DAYOFWEEK_" + toDisplay.DayOfWeek.ToString().ToUpper() + (plural ? "_PLURAL" : string.Empty)), GetHour(toDisplay)});
    }

    private string GetHour(System.DateTime toDisplay)
    {
        // Exactly midnight and exactly noon use their own localized words instead of digits.
        if (toDisplay.Hour == 0 && toDisplay.Minute == 0)
        {
            return LocalizationManager.GetLocalizedText("SPECIALHOUR_MIDNIGHT");
        }
        else if (toDisplay.Hour == 12 && toDisplay.Minute == 0)
        {
            return LocalizationManager.GetLocalizedText("SPECIALHOUR_MIDDAY");
        }
        
        // "HH" is a 24-hour clock, so 13:30 shows as 13:30.
        return toDisplay.ToString("HH:mm");
    }
}
