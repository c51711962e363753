/*
 * Holds a wall decoration's type, its Image (fetched on Start), a sprite array and a list of
 * SquareBuild cells.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WallDeco : MonoBehaviour
{
    public SquareBuild central_case;
    public Image image_wall;
    public SquareController.Decoration_Wall type_wall;
    public Sprite[] i_good_or_not;
    public List<SquareBuild> cases_impacted = new List<SquareBuild>();

    void Start()
    {
        image_wall = transform.GetComponent<Image>();
    }

}
