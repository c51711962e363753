/*
 * Forwards the end of the vizir display to the lobby, passing this panel's serialized me flag.
 */
using UnityEngine;

public class UI_NecroLobbyPlayerPanel : MonoBehaviour {
	#region Serialized Scene References
	[SerializeField] private UI_NecroLobby m_necroLobby;
	[SerializeField] private bool me;
	#endregion

	public void OnShowVizirEnd() {
		m_necroLobby.OnShowVizirEnd( me );
	}
}
