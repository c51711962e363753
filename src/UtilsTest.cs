/*
 * Test script that waits one second after start, then runs UI_Utils' scale-and-return and
 * color-and-return effects on one text, logging when each finishes.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UtilsTest : MonoBehaviour
{
    public TextMeshProUGUI text;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(1);

        //Scaling test
        UI_Utils.ScaleObjectThenScaleItBack(text.transform, Vector3.one * 1.6f, .15f, 0, .15f, () => { Debug.Log("Finito ! Scale"); });

        //Changing text color test
        UI_Utils.ChangeColorThenChangeItBack(text, Color.green, .15f, 0, .15f, () => { Debug.Log("Finito ! Color"); });
    }
}
