/*
 * On start, picks a random sprite from skins for the Image and gives the child particles a random
 * bluish start color.
 */
using UnityEngine;
using UnityEngine.UI;

public class CatSkin : MonoBehaviour
{
    public Sprite[] skins;

    private void Start()
    {
        GetComponent<Image>().sprite = skins[Random.Range(0, skins.Length)];
        var main = GetComponentInChildren<ParticleSystem>().main;
        main.startColor =  new Color(Random.Range(0f, .5f), Random.Range(0f, .5f), 1f, 1f);
    }
}
