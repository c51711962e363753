// The question panel (MenuManager's info panel prefab), instantiated over the scene of the moment:
// its message, wait and question panels, each with its texts; the message's OK button, the
// question's Yes and No buttons and its save choice's texts. Its choices' look is in
// Prefabs/UI_InfoPanelController.json.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static UI_InfoPanelController InfoPanelPrefab()
	{
		var info = UIPrefab<UI_InfoPanelController>("UI_InfoPanelController", typeof(Canvas));
		info.m_panelIntermediaire = (RectTransform)Obj("m_panelIntermediaire", info.transform, typeof(RectTransform)).transform;
		Stretch(info.m_panelIntermediaire);

		info.m_infoPanel = InfoSubPanel("m_infoPanel", info);
		info.m_infoTitle = Text("m_infoTitle", info.m_infoPanel, "");
		info.m_infoText = Text("m_infoText", info.m_infoPanel, "");
		InfoButton("m_okButton", info.m_infoPanel, 0f, info, "OnClickOkErrorMessage");

		info.m_waitPanel = InfoSubPanel("m_waitPanel", info);
		info.m_waitText = Text("m_waitText", info.m_waitPanel, "").GetComponent<Text>();
		info.m_cancelButton = UI<Button>("m_cancelButton", info.m_waitPanel);

		info.m_choicePanel = InfoSubPanel("m_choicePanel", info);
		info.m_choiceTitle = Text("m_choiceTitle", info.m_choicePanel, "");
		info.m_choiceText = Text("m_choiceText", info.m_choicePanel, "");
		info.m_mainChoiceButtons = (RectTransform)Obj("m_mainChoiceButtons", info.m_choicePanel, typeof(RectTransform)).transform;
		info.m_yesImage = InfoButton("m_yesImage", info.m_mainChoiceButtons, -250f, info, "OnClickChoiceYes");
		info.m_yesText = Text("m_yesText", info.m_yesImage.transform, "");
		info.m_noImage = InfoButton("m_noImage", info.m_mainChoiceButtons, 250f, info, "OnClickChoiceNo");
		info.m_noText = Text("m_noText", info.m_noImage.transform, "");
		info.m_saveChoicePanel = (RectTransform)Obj("m_saveChoicePanel", info.m_choicePanel, typeof(RectTransform)).transform;
		info.m_localSaveText = Text("m_localSaveText", info.m_saveChoicePanel, "");
		info.m_distantSaveText = Text("m_distantSaveText", info.m_saveChoicePanel, "");
		return info;
	}

	static RectTransform InfoSubPanel(string name, UI_InfoPanelController info)
	{
		var panel = (RectTransform)Obj(name, info.m_panelIntermediaire, typeof(RectTransform)).transform;
		Stretch(panel);
		return panel;
	}

	/// <summary>A button of the panel, below its texts, calling the panel's method.</summary>
	static Image InfoButton(string name, Transform parent, float x, UI_InfoPanelController info, string method)
	{
		var button = Tappable(name, parent, info, method);
		var rt = (RectTransform)button.transform;
		rt.sizeDelta = new Vector2(400f, 150f);
		rt.anchoredPosition = new Vector2(x, -300f);
		return button.GetComponent<Image>();
	}
}
