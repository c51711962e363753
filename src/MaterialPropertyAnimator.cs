/*
 * Maps normalized sliders onto material properties every frame, in edit mode too, for the Image's
 * material.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image)), ExecuteInEditMode]
public class MaterialPropertyAnimator : MonoBehaviour
{
    public string name;
    public Vector2 range;
    [Range(0, 1)] public float value;

    public string otherPropertyName;
    public Vector2 otherPropertyRange;
    [Range(0,1)] public float otherPropertyValue;

    public string colorPropertyName;
    public Color color;

    private Material mat;

    private void Update()
    {
        if(mat == null)
        {
            // Fetched only once, so a material assigned to the Image later is not picked up.
            mat = GetComponent<Image>().material;
        }

        // Linear blend: value 0.25 with range (2,10) gives 0.75×2 + 0.25×10 = 4.
        mat.SetFloat(name, (1 - value) * range.x + value * range.y);

        // The color and second property are optional and skipped when their names are empty.
        if (!string.IsNullOrEmpty(colorPropertyName))
        {
            mat.SetColor(colorPropertyName, color);
        }

        if (!string.IsNullOrEmpty(otherPropertyName))
        {
            mat.SetFloat(otherPropertyName, (1 - otherPropertyValue) * otherPropertyRange.x + otherPropertyValue * otherPropertyRange.y);
        }
    }
}
