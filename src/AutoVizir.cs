/*
 * Applies a Vizir skin to a child avatar controller half a second after start, at double scale,
 * then each frame pushes the inspector eye offset onto that avatar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AutoVizir : MonoBehaviour
{
    public Vizir vizir;
    [Range(-20, 20)] public float eyeOffset;

    VizirAvatarController vac; 

    // Start is called before the first frame update
    IEnumerator Start()
    {
        vac = GetComponentInChildren<VizirAvatarController>();
        yield return new WaitForSeconds(0.5f);
        ApplySkinOnChild();
    }

    // Update is called once per frame
    void Update()
    {
        // Before ApplySkinOnChild runs, the child's Vizir may still be null, so the offset is
        // written only once one exists.
        if (vac.Vizir != null)
        {
            vac.Vizir.extraEyesYOffset = eyeOffset;
        }
    }

    public void ApplySkinOnChild()
    { 
        vac.ApplyNormalSkin(vizir, true);
        vac.SetScale(2f);

        this.gameObject.name = vac.Vizir.Name + " (AutoVizir)";

        // Reads the skin's own offset back, so the next Update keeps that value instead of
        // replacing it with the earlier inspector value.
        eyeOffset = vac.Vizir.extraEyesYOffset;
    }
}
