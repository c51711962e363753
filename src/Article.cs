/*
 * Base data for store items: an item's number is read from the digits in Id, and ownership is
 * checked in the save by type and number.
 */
using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// Base article class for easy data management.
/// </summary>
[System.Serializable]
public class Article
{
    [HideInInspector]
    public ItemSaveWrapper.eTypeItem type;
    [HideInInspector]
    public string Id;

    //-------------------
    //-------------------
    //  Methods
    //-------------------
    //-------------------

    public bool Article_Owned
    {
        get { return ItemSaveWrapper.HasAcquiredItem( type, Number ); }
    }

    public int Number
    {
        get
        {
            // Only the first run of digits counts, so "SKIN_12" gives 12. An Id without digits
            // makes int.Parse throw.
            string number = Regex.Match( Id, @"\d+" ).Value;

            int result = int.Parse( number );
            return result;
        }
    }
}
