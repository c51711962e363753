/*
 * Maps medal types to sprites through a list set in the inspector, read through the singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SpriteManager : MonoSingleton<SpriteManager>
{
    [Serializable]
    public struct MedalTypeSpritePair
    {
        public Medal.Medal_Type type;
        public Sprite sprite;
    }

    public List<MedalTypeSpritePair> m_allMedalsSpritePair;
    public Sprite m_simpleMode;
    public Sprite m_binaryMode;

    public static Sprite GetSprite(Medal.Medal_Type type)
    {
        // The first matching pair wins. With no match, Find returns a default pair whose sprite is
        // null.
        return MonoSingleton<SpriteManager>.instance.m_allMedalsSpritePair.Find(x => (x.type == type)).sprite;
    }
}
