/*
 * Records the player's moves, attacks and character switches for the current level into a clue
 * recording, stores it in a collection keyed by level file, and drives the playback buttons. Start
 * loads any existing recording and shows either the player or the not-found object. Events are
 * captured only after StartRecording; OnRoomEnd or SaveClues then write the recording to
 * allRecordings.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClueSystemCreator : MonoBehaviour, IClueSystemPlayerCallbackReceiver
{
    public GameObject recordNotFound;
    public ClueSystemPlayer cluePlayer;

    public Button recButton;
    public Button playButton;
    public Button pauseButton;
    public Image recordImage;
    
    public Sprite isRecordingSprite;

    private ClueSystemRecording currentRecording;
    public ClueRecordings allRecordings;

    public bool IsRecording { get; private set; }

    public bool verbose = true;

    private void Start()
    {
        // Null when the level has no stored recording, and that null decides which of the next two
        // objects is shown.
        currentRecording = FindRecordingFor(LevelManager.CurrentLevelFile);
        recordNotFound.SetActive((currentRecording == null));
        cluePlayer.gameObject.SetActive(!(currentRecording == null));
        cluePlayer.SetRecording(currentRecording);
        // Registers this object so the display's callbacks reach OnNextEvent, OnPlay and OnStop.
        cluePlayer.clueDisplay.listener = this;
    }

    public void StartRecording()
    {
        IsRecording = true;
        recButton.interactable = false;
        playButton.interactable = false;
        pauseButton.interactable = false;

        // Replaces any loaded recording, so a later save holds only newly captured events.
        currentRecording = new ClueSystemRecording();
        currentRecording.PopulateEvent();
    }

    public void OnMove(int x, int y, bool mainChar)
    {
		Print ("CSC: Move " + x + ", " + y);
        RecordEvent(ClueSystemRecording.eClueEventType.move, x, y, mainChar);
    }
    public void OnAttack(int x, int y, bool mainChar)
    {
		Print ("CSC: Attack " + x + ", " + y);
        RecordEvent(ClueSystemRecording.eClueEventType.attack, x, y, mainChar);
    }
    public void OnCharSwitch(bool mainChar)
    {
		Print ("CSC: Switch");
        RecordEvent(ClueSystemRecording.eClueEventType.charSwitch, 0, 0, mainChar);
    }
    /// <summary>
    /// Saves with skeleton clues only while recording, and always returns false.
    /// </summary>
    public bool OnRoomEnd()
    {
		Print ("CSC: RoomEnd");
		if (IsRecording)
        {
			Print ("CSC: Recording saved!");
            allRecordings.AddEntry(LevelManager.CurrentLevelFile, currentRecording.ToString(), currentRecording.GetSkeletonClues());
        }
        return false;
    }

    /// <summary>
    /// Outside recording mode, any player action stops playback and disables the record button
    /// instead of storing anything.
    /// </summary>
    private void RecordEvent(ClueSystemRecording.eClueEventType eventType, int x, int y, bool mainChar)
    {
        if (IsRecording)
        {
            currentRecording.AddEvent(eventType, x, y, mainChar);
        }
        else
        {
            recButton.interactable = false;
            cluePlayer.clueDisplay.Stop();
        }
    }

    /// <summary>
    /// Saves only outside recording mode, when a recording exists, and uses its clueBounds rather
    /// than the skeleton clues that OnRoomEnd stores.
    /// </summary>
    public void SaveClues()
    {
        if (!IsRecording && currentRecording != null)
        {
            allRecordings.AddEntry(LevelManager.CurrentLevelFile, currentRecording.ToString(), currentRecording.clueBounds);
        }
    }

	private void Print(string s)
	{
		if (verbose)
		{
			Debug.Log (s);
		}
	}

	private ClueSystemRecording FindRecordingFor(string levelFile)
	{
		return allRecordings.FindEntry (levelFile);
	}

    public void OnNextEvent(int i)
    {
        cluePlayer.UpdateEvent(i);
    }

    public void OnPlay()
    {
        playButton.interactable = false;
        pauseButton.interactable = true;
    }

    public void OnStop()
    {
        playButton.interactable = true;
        pauseButton.interactable = false;
    }
}
