/*
 * Lets the user scrub through a recorded sequence of events with a slider and shows one line of
 * text for the selected event. SetRecording must run first: it sizes the slider to the event
 * count, hands the recording and this player to the clue setter, and selects event 0. Bound
 * changes in the setter then call UpdateEvent and OnSliderChanged here.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClueSystemPlayer : MonoBehaviour
{
    ClueSystemRecording recording;
    public ClueSystemSetter clueSetter;
    public ClueSystemGraphicalDisplay clueDisplay;
    public Slider slider;
    public Text text;

    /// <summary>
    /// While false, selecting an event still rewrites the text but does not move clueDisplay to
    /// that event.
    /// </summary>
    public bool acceptChange = true;

    public void SetRecording(ClueSystemRecording recording)
    {
        // A null recording leaves the slider and the previous recording unchanged.
        if (recording == null)
        {
            return;
        }
        this.recording = recording;
        slider.minValue = slider.value = 0;
        // The slider holds event indices, so 5 events give a range of 0 to 4.
        slider.maxValue = recording.EventsCount - 1;
        slider.wholeNumbers = true;
        clueSetter.Set(recording, this);
        SetSelectedEvent(0);
    }

    void SetSelectedEvent(int i)
    {
        ClueSystemRecording.ClueSystemEvent selectedEvent = recording.GetEvent(i);
        string description = string.Empty;
        // Move and attack get a label plus the character name and target cell; a character switch
        // has no coordinates to show.
        if (selectedEvent.eventType == ClueSystemRecording.eClueEventType.move)
        {
            description = "déplacement " + AddDescription(selectedEvent);
        }
        if (selectedEvent.eventType == ClueSystemRecording.eClueEventType.attack)
        {
            description = "attaque " + AddDescription(selectedEvent);
        }
        if (selectedEvent.eventType == ClueSystemRecording.eClueEventType.charSwitch)
        {
            description = "changement de personnage";
        }
        text.text = "Action n°" + i + " : " + description;
        if (acceptChange)
        {
            clueDisplay.SetCurrentEvent(i, true);
        }
    }

    string AddDescription(ClueSystemRecording.ClueSystemEvent selectedEvent)
    {
        string description = string.Empty;
        // In binary mode the event's mainCharacter flag chooses which player is named; otherwise
        // the name always comes from GetPlayer(true, true).
        if (GameManager.BinaryMode)
        {
            description += GameManager.instance.PalaceController.GetPlayer(true, selectedEvent.mainCharacter).Vizir.Name;
        }
        else
        {
            description += GameManager.instance.PalaceController.GetPlayer(true, true).Vizir.Name;
        }
        description += " vers " + selectedEvent.coords.x + ", " + selectedEvent.coords.y;
        return description;
    }

    public void OnSliderChanged()
    {
        SetSelectedEvent((int)slider.value);
    }

    public void UpdateEvent(int i)
    {
        // acceptChange is cleared only while the slider value is set, so any refresh that
        // assignment triggers skips clueDisplay.
        acceptChange = false;
        slider.value = i;
        acceptChange = true;
    }
}
