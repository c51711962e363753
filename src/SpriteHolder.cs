/*
 * Marks itself to survive scene loads, so the referenced textures stay loaded.
 */
using UnityEngine;

public class SpriteHolder : MonoBehaviour
{
    public Texture[] allSpriteSheets;

    private void Awake()
    {
        DontDestroyOnLoad(this);
    }
}
