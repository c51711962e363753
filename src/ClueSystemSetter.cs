/*
 * Connects three range sliders to the six clue bounds of a recording: slider 1 uses indices 0–1,
 * slider 2 uses 2–3, and slider 3 uses 4–5. Set must run before any bound change, because
 * ChangeBound writes into the recording passed to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClueSystemSetter : MonoBehaviour
{
    public ClueSystemSetterSlider clueSetter1;
    public ClueSystemSetterSlider clueSetter2;
    public ClueSystemSetterSlider clueSetter3;

    ClueSystemRecording currentRecording;

    ClueSystemPlayer player;

    public void Set(ClueSystemRecording recording, ClueSystemPlayer player)
    {
        // Each slider ranges up to the last event index, so clueBounds needs six entries before
        // this is called.
        clueSetter1.Set(this, recording.clueBounds[0], recording.clueBounds[1], recording.EventsCount - 1);
        clueSetter2.Set(this, recording.clueBounds[2], recording.clueBounds[3], recording.EventsCount - 1);
        clueSetter3.Set(this, recording.clueBounds[4], recording.clueBounds[5], recording.EventsCount - 1);

        currentRecording = recording;
        this.player = player;
    }

    public void ChangeBound(ClueSystemSetterSlider slider, int id, int value)
    {
        if (player)
        {
            // Moves the player to the event at the changed bound and refreshes its description,
            // without moving clueDisplay.
            player.UpdateEvent(value);
            player.OnSliderChanged();
        }
        // id is 0 for the low bound and 1 for the high bound, offset by 2 per slider; the right
        // handle of clueSetter2 writes index 3.
        if (slider == clueSetter1)
        {
            currentRecording.clueBounds[id] = value;
        }
        else if (slider == clueSetter2)
        {
            currentRecording.clueBounds[2 + id] = value;
        }
        else
        {
            currentRecording.clueBounds[4 + id] = value;
        }
    }

}
