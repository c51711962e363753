using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the room's recorded clue on the board with ghosts of the players: in the creator from any
/// event on, and in a room the part of the recording that the unlocked clues cover.
/// </summary>
public class ClueSystemGraphicalDisplay : MonoBehaviour
{
    /// <summary>
    /// Playing speed; the ghosts advance by ScaledDeltaTime each frame.
    /// </summary>
    public static float TimeScale { get; set; } = 1f;
    public static float ScaledDeltaTime { get { return Time.deltaTime * TimeScale; } }

    public ClueRecordings recordings;
    public ClueSystemGhost ghostPrefab;

    public IClueSystemPlayerCallbackReceiver listener;

    private ClueSystemRecording recording;
    private ClueSystemGhost[] ghosts = new ClueSystemGhost[2];
    private int currentEvent;

    /// <summary>
    /// Plays the events from the first clue's start to the end of the last clue unlocked.
    /// </summary>
    public void PlayClue()
    {
        recording = recordings.FindEntry(LevelManager.CurrentLevelFile);
        if (recording == null || ClueSystemPlayerInterface.CluesAvailable < 1)
        {
            return;
        }
        int[] bounds = new ClueSystemBoundsCalculator().BoundsFor(recording, Mathf.Min(3, ClueSystemPlayerInterface.CluesAvailable));
        if (bounds != null)
        {
            Play(bounds[0], bounds[1]);
        }
    }

    /// <summary>
    /// Plays on from the current event to the end of the recording, or from the start once it ended.
    /// </summary>
    public void Play()
    {
        if (recording != null)
        {
            Play(currentEvent < recording.EventsCount ? currentEvent : 0, recording.EventsCount - 1);
        }
    }

    /// <summary>
    /// Shows the ghosts where they stand before event i; with pause they wait there, otherwise they
    /// play on from it.
    /// </summary>
    public void SetCurrentEvent(int i, bool pause)
    {
        StopAllCoroutines();
        recording = recordings.FindEntry(LevelManager.CurrentLevelFile);
        if (recording == null)
        {
            return;
        }
        currentEvent = i;
        PlaceGhosts(i);
        if (!pause)
        {
            Play();
        }
    }

    public void Stop()
    {
        StopAllCoroutines();
        for (int k = 0; k < ghosts.Length; k++)
        {
            if (ghosts[k])
            {
                ghosts[k] = ghosts[k].Destroy();
            }
        }
        if (listener != null)
        {
            listener.OnStop();
        }
    }

    private void Play(int from, int to)
    {
        StopAllCoroutines();
        PlaceGhosts(from);
        StartCoroutine(PlayCR(from, to));
    }

    private IEnumerator PlayCR(int from, int to)
    {
        if (listener != null)
        {
            listener.OnPlay();
        }
        for (currentEvent = from; currentEvent <= to && currentEvent < recording.EventsCount; currentEvent++)
        {
            if (listener != null)
            {
                listener.OnNextEvent(currentEvent);
            }
            ClueSystemRecording.ClueSystemEvent e = recording.GetEvent(currentEvent);
            ClueSystemGhost ghost = Ghost(e.mainCharacter);
            // Each action returns its length with the pause after it, in scaled time.
            float length = e.eventType == ClueSystemRecording.eClueEventType.move ? ghost.Move(e.coords)
                : e.eventType == ClueSystemRecording.eClueEventType.attack ? ghost.Attack(e.coords) : ghost.Switch();
            for (float t = 0f; t < length; t += ScaledDeltaTime)
            {
                yield return null;
            }
        }
        Stop();
    }

    /// <summary>
    /// Each ghost stands on its last move before event i, or on its first move when it has none yet
    /// (the recording starts with the spawns).
    /// </summary>
    private void PlaceGhosts(int i)
    {
        bool[] placed = new bool[2];
        for (int k = 0; k < recording.EventsCount; k++)
        {
            ClueSystemRecording.ClueSystemEvent e = recording.GetEvent(k);
            int g = e.mainCharacter ? 0 : 1;
            if (e.eventType == ClueSystemRecording.eClueEventType.move && (k < i || !placed[g]))
            {
                Ghost(e.mainCharacter).SetPosition(e.coords);
                placed[g] = true;
            }
        }
    }

    private ClueSystemGhost Ghost(bool mainCharacter)
    {
        int k = mainCharacter ? 0 : 1;
        if (!ghosts[k])
        {
            ghosts[k] = Instantiate(ghostPrefab, transform).Mimic(MonoSingleton<GameManager>.instance.PalaceController.GetPlayer(true, mainCharacter));
        }
        return ghosts[k];
    }
}
