/*
 * Picks a sprite for an Image, and optionally a horizontal flip, when the component starts. In
 * Adventure or Secret mode the random draw is seeded from the room name's hash plus a per-instance
 * number, so the same room name and number give the same choice. Other modes draw from the shared
 * Utils.Randy. With listenTo set, the component copies that randomizer's stored index and flip
 * instead of drawing. A value set through OverrideRandomization replaces the draw. When a Button
 * is present, its pressed sprite is set to match the chosen index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SpriteRandomizer : MonoBehaviour
{
    public Sprite[] sprites;

    public Sprite[] pushedSpriteIfButton; //Works like sprites: index n-1 of this corresponds to the n-th element of sprites
    
    public bool recordMe = false;
    public bool authorizeFlip;

    private Image image;
    public SpriteRandomizer listenTo;

    private int randomValue;
    public int RandomValue
    {
        get { return randomValue; }
    }
    
    private bool randomFlipValue = false;
    public bool RandomFlipValue
    {
        get { return randomFlipValue; }
    }

    private static int totalCount = 0;
    
    bool overrideRandom = false;
    int overrideValue = 0;
    bool overrideFlipValue = false;
    
    public static List<SpriteRandomizer> sprrs = new List<SpriteRandomizer>();

    private int myNumber;

    private void Awake()
    {
        // Each instance takes the static counter's current value as part of its seed. OnDestroy
        // lowers the counter again.
        myNumber = totalCount++;
        
        image = GetComponent<Image>();
        if (image == null)
        {
            Debug.LogError(gameObject.name + " has no Image component attached to it!");
        }
    }

    private void Start()
    {
        UpdateSprite();
    }

    private void OnDestroy()
    {
        totalCount--;
    }

    public void UpdateSprite()
    {
        
        int r;
        bool f;
        
        if (listenTo == null)
        {
            System.Random rd;
            if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
            {
                rd = new System.Random((LevelManager.LevelInfos.roomName.GetHashCode()) + myNumber);
            }
            else
            {
                rd = Utils.Randy;
            }

            // rd.Next(sprites.Length) returns 0 to Length-1, for example 0 to 3 for four sprites.
            // An override value is used as given.
            r = overrideRandom ?  overrideValue : rd.Next(sprites.Length);
            randomValue = r;
            f = authorizeFlip && (overrideRandom ? overrideFlipValue : rd.Next(2) == 0);
            randomFlipValue = f;
        }
        else
        {
            // Reads whatever the other randomizer last stored, which is 0 and false until its own
            // UpdateSprite has run.
            r = listenTo.randomValue;
            f = authorizeFlip && listenTo.randomFlipValue;
        }

        image.sprite = sprites[r];

        if (authorizeFlip)
        {
            if (f)
            {
                // A 180 degree turn about Y mirrors the image. With no flip, the rotation is left
                // as it was.
                transform.rotation = Quaternion.AngleAxis(180, Vector3.up);
            }
        }

        Button butt = GetComponent<Button>();
        
        // The pressed sprite is read at the same index r, and only when the array has an entry
        // there.
        if (butt != null && pushedSpriteIfButton != null && pushedSpriteIfButton.Length > r)
        {
            SpriteState ss = butt.spriteState;
            ss.pressedSprite = pushedSpriteIfButton[r];
            butt.spriteState = ss;
        }
    }


    /// <summary>
    /// Only takes effect if called before the next UpdateSprite, which normally runs in Start.
    /// </summary>
    public void OverrideRandomization(int randomValue, bool randomFlip)
    {
        overrideRandom = true;
        overrideValue = randomValue;
        overrideFlipValue = randomFlip;
    }

    public static void AddSpriteRandomizer(SpriteRandomizer spr)
    {
        if (!sprrs.Contains(spr))
        {
            sprrs.Add(spr);
        }
    }
}
