/*
 * Fills a row of three room buttons: only the first gets the display name, each gets its own level
 * name, and all three share the same quest view.
 */
using UnityEngine;
using UnityEngine.UI;

public class TriButton : MonoBehaviour {

	public RoomButton button1;
	public RoomButton button2;
	public RoomButton button3;

	public void SetUp(string name, string s, string str, string str2, QuestViewBuilder view) {
		button1.buttonText.text = name;
		button1.levelName = s;
		button2.levelName = str;
		button3.levelName = str2;
		button1.questView = view;
		button2.questView = view;
		button3.questView= view;
	}

	public void SetAsCorridor(bool b) {
		button1.SetAsCorridor(b);
		button2.SetAsCorridor(b);
		button3.SetAsCorridor(b);
	}

}
