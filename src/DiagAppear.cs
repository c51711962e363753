/*
 * Fades the required Image in or out over timeToAppear seconds by driving a private copy of a
 * material. Down and Up refuse to repeat the current state, stop any running animation and start
 * Animate. Animate clones the material, records the target state at once, then ramps
 * apparitionRate every frame and writes it as _Strength. At the end the material is removed and
 * the image stays enabled only when down. ForceState sets the state without animating.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class DiagAppear : MonoBehaviour
{
    [Range(0,1)]
    private float apparitionRate;
    public float timeToAppear = 0.8f;

    public Material material;

    private Image image;
    private Rect spriteUVs;

    private bool tileDown;

    // Use this for initialization
    void Awake()
    {
        image = GetComponent<Image>();
        image.enabled = false;
        // The image starts hidden and with no custom material until the first animation.
        image.material = null;
        apparitionRate = 0;
    }

    public void ForceState(bool down)
    {
        image.enabled = tileDown = down;
    }

    public void Down()
    {
        if (tileDown)
        {
            Debug.LogWarning("Tile already down!");
            return;
        }

        // Stopping first keeps an earlier reverse animation from writing the material alongside
        // the new one.
        StopAllCoroutines();
        StartCoroutine(Animate(true));
    }

    public void Up()
    {
        if (!tileDown)
        {
            Debug.LogWarning("Tile already up!");
            return;
        }

        StopAllCoroutines();
        StartCoroutine(Animate(false));
    }

    IEnumerator Animate(bool down)
    {
        float counter = 0;
        apparitionRate = down ? 0 : 1;

        CreateMaterial();
        image.enabled = true;

        // Set before the loop, so a call to Up or Down during the animation sees the target state
        // and may reverse it.
        tileDown = down;

        while (counter < timeToAppear)
        {
            counter += Time.deltaTime;
            // The last frame can overshoot, for example counter 0.85 with timeToAppear 0.8 gives
            // 1.0625.
            apparitionRate = down ? counter / timeToAppear : 1 - counter / timeToAppear;
            SetMaterialProperties();
            yield return null;
        }

        image.material = null;
        image.enabled = down;
    }


    void CreateMaterial()
    {
        spriteUVs = image.sprite.rect;
        // Each Animate call makes a fresh copy, so per-tile _Offset does not touch other tiles.
        image.material = Instantiate(material);
        image.material.SetFloat("_Offset", (spriteUVs.x / 2f + spriteUVs.y / 2f) * 0.0003177f - 0.03232f);
    }

    void SetMaterialProperties()
    {
        // A rate from 0 to 1 becomes _Strength from 0 to about 0.118.
        image.material.SetFloat("_Strength", apparitionRate / 8.5f);
    }
}
