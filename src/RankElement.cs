/*
 * Fills one leaderboard row with an avatar, name, rank, Elo and badge, and colors the player's own
 * row. SetInfos sets the fields before calling UpdatePlayer, and SetEnabled swaps the row for an
 * empty placeholder.
 */
using UnityEngine.UI;
using UnityEngine;

public class RankElement : MonoBehaviour {

	public VizirAvatarController vizirAvatar;
    public Text playerName;
	public GameObject rankFrame;
	public Text rankText;
	public Text playerElo;
    public bool isPlayer;
    public bool isTopPlayer;
    public Image eloSymbol;
    public GameObject mainContainer;
    public GameObject voidMarker;

    public bool IsPlayer
    {
        // Assigning the property also recolors the row at once; the public field alone does not.
        set {
            isPlayer = value;
            UpdatePlayer();
        }
    }
    public GameObject badgeMarker;
    [HideInInspector]
    public string ID;
    public Sprite MellarelMarker { get; set; }
    public Sprite VipMarker { get; set; }

    public void SetInfos (int[] skinInfos, string name, string rank, string elo, bool isPlayer, string ID, bool isMellarelPlayer, bool isVIP, bool isBetaPlayer) {
        this.ID = ID;
        
        // The rank must parse as an integer, and the frame width grows with its digit count: for
        // example, "7" gives 75, "42" gives 82, "512" gives 102 and "1500" gives 115.
        int width = 0;
        if (int.Parse(rank) < 10)
            width = 75;
        else if (int.Parse(rank) < 100)
            width = 82;
        else if (int.Parse(rank) < 1000)
            width = 102;
        else
            width = 115;
        // Top-player rows get bold rich-text tags and keep their existing frame size.
        if (isTopPlayer)
        {
            name = "<b>" + name + "</b>";
            rank = "<b>" + rank + "</b>";
            elo = "<b>" + elo + "</b>";
        }
        if (!isTopPlayer)
            rankFrame.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 75);
        vizirAvatar.ShowBust = false;
        vizirAvatar.ApplySkin(VizirManager.GetVizir(skinInfos));
        playerName.text = name;
        playerElo.text = elo;
        rankText.text = rank;

        this.isPlayer = isPlayer;
        // The badge is shown when either flag is set.
        badgeMarker.SetActive(isMellarelPlayer || isVIP);
        // If both flags are set, the Mellarel sprite is used.
        badgeMarker.GetComponent<Image>().sprite = isMellarelPlayer ? MellarelMarker : VipMarker;
        UpdatePlayer();
    }

    private void UpdatePlayer()
    {
        // The player's own row uses the local blue color, and every other row is black.
        Color c = isPlayer ? CustomColors.localBlue : Color.black;
        playerName.color = c;
        playerElo.color = c;
        eloSymbol.color = c;
    }

    public void SetEnabled(bool b)
    {
        mainContainer.SetActive(b);
        voidMarker.SetActive(!b);
    }
}
