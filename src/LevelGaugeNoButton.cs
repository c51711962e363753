/*
 * Each frame, puts the attached canvas on the "Default" sorting layer while any listed object is
 * active in the hierarchy, and on "Header" otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Canvas))]
public class LevelGaugeNoButton: MonoBehaviour
{
    private Canvas canvas;
    public List<GameObject> defaultWhenActive;
    /// <summary>
    /// Starts true, so the layer is first written on the first frame in which no listed object is
    /// active.
    /// </summary>
    private bool currentlyAtDefault = true;


    void Awake()
    {
        canvas = GetComponent<Canvas>();
    }

    void Update()
    {
        bool defaultIt = false;

        foreach(GameObject go in defaultWhenActive)
        {
            if(go.activeInHierarchy)
            {
                defaultIt = true;
            }
        }

        // The layer is only reassigned when the result changes.
        if (defaultIt != currentlyAtDefault)
        {
            currentlyAtDefault = defaultIt;
            canvas.sortingLayerName = currentlyAtDefault ? "Default" : "Header";
        }
    }
}
