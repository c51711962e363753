/*
 * Holds one tile choice in the editor palette: Init fills its icon from a TileInfo and tints fake
 * stairs red, and a click asks the owning TileButtonInstantiator to make it the only selected
 * tile.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileButton : MonoBehaviour {

    [HideInInspector]
    public TileAnims.TileInfo info;

    private TileButtonInstantiator parent;

    public Image icon;

    public GameObject selector;

    [HideInInspector]
    public int ID;

    public bool selected;

	public void Init(TileAnims.TileInfo info, TileButtonInstantiator parent, int ID) {
        this.info = info;
        this.parent = parent;
        this.ID = ID;
        icon.sprite = info.icon;
        if (info.flag == TileAnims.tileFlag.fakeStairs) {
            icon.color = Color.red;
        }

    }

    public void OnClick() {
        parent.SelectOneTile(this);
    }

    public void SetSelected(bool b) {
        selector.SetActive(b);
    }

}
