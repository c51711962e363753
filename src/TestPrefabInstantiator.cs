/*
 * Clears this object's children and adds one new active instance of prefab. This happens on Awake
 * when createOnAwake is set, and whenever Create is called.
 */
using UnityEngine;

public class TestPrefabInstantiator : MonoBehaviour
{
    public GameObject prefab;
    public bool createOnAwake = true;

    private void Awake()
    {
        if (createOnAwake)
        {
            Create();
        }
    }

    public void Create()
    {
        if (transform.childCount > 0)
        {
            foreach (Transform child in transform)
            {
                // Destroy is deferred to the end of the frame, so old children still sit beside
                // the new one until then.
                GameObject.Destroy(child.gameObject);
            }
        }
        
        GameObject newElem = GameObject.Instantiate(prefab, transform);
        newElem.SetActive(true);
    }
}
