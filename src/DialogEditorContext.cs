/*
 * Static slot for the PalaceRoom currently open in the dialog editor.
 */
using UnityEngine;

public class DialogEditorContext : MonoBehaviour
{
    public static PalaceRoom CurrentRoom { get; set; }
}
