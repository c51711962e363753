/*
 * Serializable description of one unlockable reward: its type, sprite, material, text key, tint
 * and display scale.
 */
using System;
using UnityEngine;

[Serializable]
public class UnlockableItemData
{
    [HideInInspector] public string name;
    public UnlockableItemData.eType type;
    public Sprite sprite;
    public Material material;
    public string key;
    public Color colorSprite;
    public float scale = 1f;
    /// <summary>
    /// RewardPanel uses these values as lookup keys, so each one may appear only once in its list.
    /// </summary>
    public enum eType
    {
        itemMellarelVizirs,
        itemVizir,
        amethystPouch,
        amethysteChest,
        amethystSarcophagus,
        amethystePalace,
        amethysteOasis,
        amethysteShield,
        experience_100,
        experience_200,
        vipGrade,
        mellarelGrade
    }
}
