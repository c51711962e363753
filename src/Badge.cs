/*
 * Data-only ScriptableObject, made from the editor asset menu, holding two text keys, three flags,
 * two enum values and an XP amount.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Badge", menuName = "ScriptableObjects/Badge")]
public class Badge : ScriptableObject
{
    public string titleKey;
    public string introKey;
    public bool amethysteShield;
    public bool mellarelVizirs;
    public bool shadowVizir;
    public eGradeRewardBadge grade;
    public eAmethysteArticle amethyste;
    public int xp;
}
