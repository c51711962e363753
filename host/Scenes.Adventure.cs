// The adventure's part of the Main scene: the quest buttons' icons.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
	static partial void WireAdventure(UI_MainController main)
	{
		main.m_adventureLevelIcons = Enumerable.Range(1, 10).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f))).ToArray();
	}
}
