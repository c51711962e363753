using UnityEngine;

/// <summary>
/// Applies the editor's current brush to the clicked or dragged tile of the PalaceGenerator on the
/// same object: the tile chosen in the palette, the vizir chosen in the selector (its spawn square),
/// or a new dialog area; the room's text in CurrentEditedQuest follows each change.
/// </summary>
public class PalacePainter : MonoBehaviour
{
    private enum eBrush { None, Tile, Vizir, Dialog }
    private eBrush brush;

    public TileButtonInstantiator tileSelector;
    public VizirSelectorPanel vizirSelector;
    public DialogEditorPanel dialogEditor;

    public void SetBrushToTile() { brush = eBrush.Tile; }
    public void SetBrushToVizirs() { brush = eBrush.Vizir; }
    public void SetBrushToDialogs() { brush = eBrush.Dialog; }
    public void SetBrushToNull() { brush = eBrush.None; }

    /// <summary>
    /// A single click paints; a double click clears the tile or its vizir.
    /// </summary>
    public void OnTileClick(BasicTile tile, bool single)
    {
        switch (brush)
        {
            case eBrush.Tile:
                if (!single)
                {
                    tile.ChangeTypeTo(null);
                }
                else
                {
                    OnTileDrag(tile);
                }
                break;

            case eBrush.Vizir:
                Vizir v = single ? vizirSelector.CurrentVizir : null;
                if (v != null)
                {
                    // A vizir has one spawn square, so it leaves the tile it stood on.
                    PalaceGenerator palace = GetComponent<PalaceGenerator>();
                    for (int x = 0; x < palace.Width; x++)
                    {
                        for (int y = 0; y < palace.Height; y++)
                        {
                            BasicTile other = palace.GetTileAt(x, y);
                            if (other.HasVizir() && other.Vizir.index == v.index && other.Vizir.enemy == v.enemy)
                            {
                                other.SetVizir(null);
                            }
                        }
                    }
                }
                tile.SetVizir(v);
                break;

            case eBrush.Dialog:
                if (single)
                {
                    dialogEditor.Open(dialogEditor.AddDialogAt(tile));
                }
                break;
        }

        GetComponent<PalaceGenerator>().UpdateRoom();
    }

    /// <summary>
    /// Dragging paints the selected palette tile over every tile it crosses.
    /// </summary>
    public void OnTileDrag(BasicTile tile)
    {
        if (brush == eBrush.Tile && tileSelector.SelectedTile != null && tile.CurrentTile != tileSelector.SelectedTile)
        {
            tile.ChangeTypeTo(tileSelector.SelectedTile);
            GetComponent<PalaceGenerator>().UpdateRoom();
        }
    }
}
