// The Main scene's part for palaces made by players: the created and favourite palaces list, the
// selected palace's panel, the certification panel and the palace chooser.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void WirePalaces(UI_MainController main)
	{
		var list = Obj("CreatedPalacesPage", main.transform, typeof(RectTransform), typeof(UI_CreationController)).GetComponent<UI_CreationController>();
		list.m_createdPalacePrefab = list.prefabPalaceCree = CreatedPalacePrefab();
		main.m_pageCreation = list;

		var selected = Obj("CreatedPalaceSelectedPage", main.transform, typeof(RectTransform), typeof(UI_PF_CreatedPalace)).GetComponent<UI_PF_CreatedPalace>();
		selected.prefabPalaceCree = CreatedPalacePrefab();
		main.m_PFcreatedPalace = selected;

		var progression = Obj("ProgressionText", main.transform, typeof(RectTransform), typeof(Text), typeof(LocalizedText));
		progression.GetComponent<LocalizedText>().m_key = "CERTIFICATION_PROGRESSION";
		main.m_progessionText = progression.GetComponent<Text>();

		var choose = Obj("ChoosePalace", main.transform, typeof(RectTransform), typeof(UI_ChoosePalace)).GetComponent<UI_ChoosePalace>();
		choose.nbElementsPerPage = 4;
		choose.palacesToChooseParent = (RectTransform)Obj("Palaces", choose.transform, typeof(RectTransform), typeof(GridLayoutGroup)).transform;
		for (int i = 0; i < choose.nbElementsPerPage; i++)
			((RectTransform)Obj("Slot" + i, choose.palacesToChooseParent, typeof(RectTransform)).transform).sizeDelta = new Vector2(300f, 400f);
		choose.prefabPalaceCree = CreatedPalacePrefab();
		main.choosePalace = choose;
		main.duelMenuPanel.m_miniPalacePrefab = MiniPalacePrefab();
	}

	/// <summary>A list entry: its mini palace (a prefab of its own) and its delete button.</summary>
	static UI_CreatedPalace CreatedPalacePrefab()
	{
		var palace = Engine.CreatePrefab("CreatedPalace", typeof(RectTransform), typeof(UI_CreatedPalace)).GetComponent<UI_CreatedPalace>();
		palace.m_miniPalacePrefab = MiniPalacePrefab();
		palace.m_deleteButton = Add<Button>("DeleteButton", palace.transform);
		palace.m_deleteButton.onClick.AddPersistentCall(palace, "OnClickDelete");
		return palace;
	}

	static UI_MiniPalace MiniPalacePrefab()
	{
		var mini = Engine.CreatePrefab("MiniPalace", typeof(RectTransform), typeof(UI_MiniPalace)).GetComponent<UI_MiniPalace>();
		mini.m_button = Add<Button>("Button", mini.transform);
		mini.m_button.onClick.AddPersistentCall(mini, "OnClick");
		return mini;
	}
}
