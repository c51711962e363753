// The quest editor, a start of its own (--editor): the quest's rooms (Resources/UnlocalizedLevels),
// the room's grid of tiles with its painter, the tile palette, the vizir selector, the dialog
// editor, the quest's room buttons, the quests' buttons and the editing modes' buttons. The editor
// writes the quest's room files in the folder "UnlocalizedLevels" of the data folder
// (Application.persistentDataPath), which stands for the Resources folder (Resources.Load fills it
// with the game's rooms when it first reads it empty).
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void BuildQuestEditor()
	{
		CameraAndEvents();
		var vizirs = Add<VizirManager>("VizirManager", null);
		Shop.Vizirs(vizirs);
		// The vizir selector offers four enemies (VizirSelectorPanel.Start): the beast and the guard
		// follow the mummy and the shadow.
		foreach (var name in new[] { "Beast", "Guard" }) {
			var enemy = Engine.CreatePrefab(name, typeof(Vizir)).GetComponent<Vizir>();
			enemy.trueName = name;
			enemy.enemy = true;
			enemy.beast = name == "Beast";
			enemy.index = -vizirs.enemies.Count - 1;
			enemy.skin = new Vizir.Skin { accessories = new Sprite[3], optionnal = new Sprite[3], closedEyesIfShadow = new Sprite[3] };
			vizirs.enemies.Add(enemy);
		}
		var quest = Add<CurrentEditedQuest>("CurrentEditedQuest", null);
		quest.pathToInput = Path.Combine(Application.persistentDataPath, "UnlocalizedLevels") + "/";
		Directory.CreateDirectory(quest.pathToInput);
		var anims = Add<TileAnims>("TileAnims", null);
		foreach (var info in anims.tileInfos)
			info.tileAnim = Engine.CreatePrefab("Tile " + info.character, typeof(RectTransform), typeof(Image));

		var canvas = Canvas("Canvas");
		var ui = Obj("UIEditorController", canvas, typeof(RectTransform), typeof(UIEditorController)).GetComponent<UIEditorController>();

		// The room: a 8 x 12 grid of tiles, its painter on the same object, the dialog areas over it.
		var palace = Obj("Palace", canvas, typeof(RectTransform), typeof(GridLayoutGroup), typeof(PalaceGenerator), typeof(PalacePainter));
		PlaceRect(palace.transform, new Vector2(0.5f, 1f), new Vector2(960f, 1440f), Vector2.zero);
		var grid = palace.GetComponent<GridLayoutGroup>();
		grid.cellSize = new Vector2(120f, 120f);
		grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		grid.constraintCount = 8;
		var generator = ui.generator = palace.GetComponent<PalaceGenerator>();
		var painter = ui.painter = palace.GetComponent<PalacePainter>();
		generator.tilesParent = palace.transform;
		generator.tileModel = EditorTilePrefab();
		var areas = Obj("DialogAreas", canvas, typeof(RectTransform));
		PlaceRect(areas.transform, new Vector2(0.5f, 1f), new Vector2(960f, 1440f), Vector2.zero);
		ui.dialogAreasParent = areas;

		// The tile palette, under the room.
		var tiles = painter.tileSelector = Obj("TileSelectorPanel", canvas, typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(TileButtonInstantiator)).GetComponent<TileButtonInstantiator>();
		PlaceRect(tiles.transform, new Vector2(0.5f, 0f), new Vector2(1080f, 120f), new Vector2(0f, 240f));
		ui.tileSelectorPanel = tiles.gameObject;
		var tileButton = tiles.buttonModel = Engine.CreatePrefab("TileButton", typeof(RectTransform), typeof(Image), typeof(Button), typeof(TileButton)).GetComponent<TileButton>();
		tileButton.GetComponent<Button>().onClick.AddPersistentCall(tileButton, "OnClick");

		// The vizir selector: the four slots, then the choosers in rows, under the room.
		var selector = painter.vizirSelector = EditorPanel<VizirSelectorPanel>("VizirSelectorPanel", canvas);
		ui.vizirSelectorPanel = selector.gameObject;
		selector.buttons = new VizirButton[4];
		for (int who = 0; who < 4; who++) {
			var slot = selector.buttons[who] = Obj("Slot" + who, selector.transform, typeof(RectTransform), typeof(Image), typeof(Button), typeof(VizirButton)).GetComponent<VizirButton>();
			PlaceRect(slot.transform, new Vector2(0.125f + who * 0.25f, 0f), new Vector2(200f, 140f), new Vector2(0f, 200f));
			slot.who = who;
			slot.parent = selector;
			slot.GetComponent<Button>().onClick.AddPersistentCall(slot, "OnClick");
		}
		// An empty slot holds no vizir.
		WhenBuilt(() => {
			foreach (var slot in selector.buttons) {
				Object.DestroyImmediate(slot.vizirSkin.gameObject);
				slot.vizirSkin = null;
			}
		});
		var choosers = Obj("Choosers", selector.transform, typeof(RectTransform), typeof(GridLayoutGroup)).GetComponent<GridLayoutGroup>();
		PlaceRect(choosers.transform, new Vector2(0.5f, 0f), new Vector2(1080f, 160f), Vector2.zero);
		choosers.cellSize = new Vector2(108f, 40f);
		choosers.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		choosers.constraintCount = 10;
		selector.choosersParent = choosers.transform;
		var chooser = selector.vizirChooserModel = Engine.CreatePrefab("VizirChooser", typeof(RectTransform), typeof(Image), typeof(VizirChooser)).GetComponent<VizirChooser>();
		chooser.vizirName = EditorPanel<Text>("Name", chooser.transform);
		var outfit = selector.vizirEditor = Obj("VizirEditor", selector.transform, typeof(RectTransform), typeof(VizirEditor)).GetComponent<VizirEditor>();
		outfit.accToggles = new Toggle[3];
		outfit.optToggles = new Toggle[3];
		for (int i = 0; i < 3; i++) {
			outfit.accToggles[i] = Add<Toggle>("Accessory" + (i + 1), outfit.transform);
			outfit.optToggles[i] = Add<Toggle>("Optional" + (i + 1), outfit.transform);
		}

		// The dialog editor: the page's text field, the speakers' options, the dialog areas.
		var dialogs = painter.dialogEditor = EditorPanel<DialogEditorPanel>("DialogEditorPanel", canvas);
		ui.dialogEditorPanel = dialogs.gameObject;
		dialogs.generator = generator;
		dialogs.vizirSelector = selector;
		dialogs.dialogAreaParent = areas.transform;
		dialogs.inputField = Obj("InputField", dialogs.transform, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
		PlaceRect(dialogs.inputField.transform, new Vector2(0.5f, 0f), new Vector2(1080f, 200f), new Vector2(0f, 200f));
		dialogs.inputField.onValueChanged.AddPersistentCall(dialogs, "OnTextEdited");
		dialogs.inputField.onEndEdit.AddPersistentCall(dialogs, "OnTextValidated");
		var options = dialogs.dialogOptions = Obj("DialogOptions", dialogs.transform, typeof(RectTransform), typeof(DialogOptions)).GetComponent<DialogOptions>();
		options.vizirSelector = selector;
		// The speakers' buttons open the picker, whose buttons show the selector's four slots.
		var picker = Obj("VizirPicker", dialogs.transform, typeof(RectTransform), typeof(VizirPicker)).GetComponent<VizirPicker>();
		dialogs.vizirPicker = picker.gameObject;
		picker.vizirSelector = selector;
		picker.options = options;
		picker.vizirButtons = new VizirDialogButton[4];
		for (int i = 0; i < 4; i++) picker.vizirButtons[i] = EditorSpeakerButton(picker.transform, "Choice" + i, picker, true, false);
		options.locutorButton = EditorSpeakerButton(options.transform, "Locutor", picker, false, true);
		options.locuteeButton = EditorSpeakerButton(options.transform, "Locutee", picker, false, false);
		var area = dialogs.dialogAreaModel = Engine.CreatePrefab("DialogArea", typeof(RectTransform), typeof(Image), typeof(Button), typeof(DialogArea)).GetComponent<DialogArea>();
		area.GetComponent<Button>().onClick.AddPersistentCall(area, "OnClick");
		area.parent = dialogs;
		area.tileRef = generator.tileModel;

		// The quest's rooms, one row of buttons a room.
		var rooms = EditorPanel<QuestViewBuilder>("QuestView", canvas);
		rooms.generator = generator;
		rooms.dialogEditor = dialogs;
		rooms.buttonsParent = Obj("Rooms", rooms.transform, typeof(RectTransform), typeof(VerticalLayoutGroup)).transform;
		PlaceRect(rooms.buttonsParent, new Vector2(0f, 1f), new Vector2(60f, 1440f), Vector2.zero);
		var row = rooms.triButtonModel = Engine.CreatePrefab("TriButton", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(TriButton)).GetComponent<TriButton>();
		((RectTransform)row.transform).sizeDelta = new Vector2(60f, 60f);
		row.button1 = EditorRoomButton(row.transform, "Room", rooms);
		row.button2 = EditorRoomButton(row.transform, "VariationA", rooms);
		row.button3 = EditorRoomButton(row.transform, "VariationB", rooms);

		// The quests, a button each in a column on the right of the room, named after its rooms'
		// files: the simple quests, the binary ones, then the secrets (quest 11).
		var quests = Obj("AllQuestsView", canvas, typeof(RectTransform), typeof(VerticalLayoutGroup));
		PlaceRect(quests.transform, Vector2.one, new Vector2(60f, 1260f), Vector2.zero);
		ui.allQuestsView = quests;
		foreach (var tag in new[] { "", "B" })
			for (int n = 1; n <= 10; n++) Tappable("lvl" + tag + n, quests.transform, rooms, "ShowQuest", tag, n);
		Tappable("secret", quests.transform, rooms, "ShowQuest", "", 11);
		// The editing modes, in a row under the room: tiles, vizirs, dialogs, the general options.
		var modes = Obj("Modes", canvas, typeof(RectTransform), typeof(HorizontalLayoutGroup));
		PlaceRect(modes.transform, new Vector2(0.5f, 0f), new Vector2(1080f, 80f), new Vector2(0f, 400f));
		foreach (var mode in new[] { "Tiles OnClickEditTiles", "Vizirs OnClickEditVizirs", "Dialogs OnClickEditDialogs", "Options OnClickGeneralOptions" })
			Tappable(mode.Split(' ')[0], modes.transform, ui, mode.Split(' ')[1]);
	}

	/// <summary>A part over the whole of its parent (a panel over the whole screen).</summary>
	static T EditorPanel<T>(string name, Transform canvas) where T : Component
	{
		var rt = (RectTransform)Obj(name, canvas, typeof(RectTransform), typeof(T)).transform;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
		return rt.GetComponent<T>();
	}

	/// <summary>
	/// A tile of the grid: its own button, with a click (or a double click) for the painter, and its
	/// event trigger: a finger down starts a drag that paints the tiles it enters, up ends it.
	/// </summary>
	static BasicTile EditorTilePrefab()
	{
		var tile = Engine.CreatePrefab("BasicTile", typeof(RectTransform), typeof(Image), typeof(Button), typeof(EventTrigger), typeof(BasicTile)).GetComponent<BasicTile>();
		tile.GetComponent<Button>().onClick.AddPersistentCall(tile, "OnClick");
		foreach (var id in new[] { EventTriggerType.PointerDown, EventTriggerType.PointerEnter, EventTriggerType.PointerUp }) {
			var entry = new EventTrigger.Entry { eventID = id };
			if (id == EventTriggerType.PointerEnter) entry.callback.AddPersistentCall(tile, "OnDrag");
			else entry.callback.AddPersistentCall(tile, "OnHandleDrag", id == EventTriggerType.PointerDown);
			tile.GetComponent<EventTrigger>().triggers.Add(entry);
		}
		tile.tileParent = Obj("Tile", tile.transform, typeof(RectTransform)).transform;
		return tile;
	}

	static VizirDialogButton EditorSpeakerButton(Transform parent, string name, VizirPicker picker, bool asChoice, bool locutor)
	{
		var button = Obj(name, parent, typeof(RectTransform), typeof(Image), typeof(Button), typeof(VizirDialogButton)).GetComponent<VizirDialogButton>();
		button.GetComponent<Button>().onClick.AddPersistentCall(button, "OnClick");
		button.picker = picker;
		button.asChoice = asChoice;
		button.locutor = locutor;
		return button;
	}

	static RoomButton EditorRoomButton(Transform row, string name, QuestViewBuilder view)
	{
		var room = Obj(name, row, typeof(RectTransform), typeof(Image), typeof(Button), typeof(RoomButton)).GetComponent<RoomButton>();
		room.questView = view;
		room.GetComponent<Button>().onClick.AddPersistentCall(room, "OnClick");
		room.buttonText = Add<Text>("Text", room.transform);
		return room;
	}
}
