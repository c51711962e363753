/*
 * Fills one chat line with either a player's message or a localized join, leave, ready or unready
 * notice. Either kind is flashed in the new-message colour for 0.25 seconds before settling to its
 * normal colour. Player text is escaped so typed tags appear literally.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UI_ChatMessageItem : MonoBehaviour
{
	#region Enums
	/// <summary>
	/// None has no entry in m_keyDictionary, so it is not a valid type for SetInfoMessage.
	/// </summary>
	public enum eInfoMessage
	{
		None,
		Join,
		Leave,
		Ready,
		Unready
	};
	#endregion

	#region Member Variables
	private static Color m_infoColor = new Color(0.21176471f, 0.21176471f, 0.21176471f);
	private static Color m_newMessageColor = CustomColors.purple;
	private static Color m_messageColor = Color.black;
	public TextMeshProUGUI m_message;
	private static Dictionary<eInfoMessage, string> m_keyDictionary = new Dictionary<eInfoMessage, string>()
	{
		{ eInfoMessage.Join, "CHAT_MESS_ITEM_JOIN" }
		,{ eInfoMessage.Leave, "CHAT_MESS_ITEM_QUIT" }
		,{ eInfoMessage.Ready, "CHAT_MESS_ITEM_READY" }
		,{ eInfoMessage.Unready, "CHAT_MESS_ITEM_UNREADY" }
	};
	#endregion
	#region Methods

	public void SetChatMessage(string pseudo, string message)
	{
		StartCoroutine(SetChatMessageCR(pseudo, message));
	}

    private IEnumerator SetChatMessageCR(string pseudo, string message)
    {
		// On supprime le LocalizedText pour que le texte s'écrive correctement au démarrage de l'item sinon le texte du LocalizedText remplace notre message personnalisé
		LocalizedText lt = this.m_message.GetComponent<LocalizedText>();
		if (lt != null)
		{
			Destroy(lt);
		}
		// The pseudo and the message are escaped so any tags they contain are shown as plain text.
		this.m_message.text = "<b>" + EscapeRichText(pseudo) + "</b> : " + EscapeRichText(message);
		this.m_message.color = m_newMessageColor;
		yield return new WaitForSeconds(0.25f);
		this.m_message.color = m_messageColor;
	}

	private static string EscapeRichText(string text)
	{
		// Each "<" is wrapped in noparse tags, so "<b>hi" is displayed exactly as typed. Null is
		// passed through unchanged.
		return text == null ? text : text.Replace("<", "<noparse><</noparse>");
	}

	public void SetInfoMessage(string pseudo, eInfoMessage type)
	{
		StartCoroutine(SetJoinLeaveMessageCR(pseudo, type));
	}

	private IEnumerator SetJoinLeaveMessageCR(string pseudo, eInfoMessage type)
	{
		this.m_message.alignment = TextAlignmentOptions.Center;
		this.m_message.fontStyle = FontStyles.Italic;
		// Unlike chat messages, the LocalizedText is kept here, and the escaped pseudo is passed
		// as its argument.
		this.m_message.GetComponent<LocalizedText>().UpdateKey(m_keyDictionary[type], EscapeRichText(pseudo));
		this.m_message.color = m_newMessageColor;
		yield return new WaitForSeconds(0.25f);
		// Notices settle to grey, while chat messages settle to black.
		this.m_message.color = m_infoColor;
	}
	#endregion
}
