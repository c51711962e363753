using System;
using UnityEngine;
using UnityEngine.UI;

public class Pantheon_Prefab : MonoBehaviour
{
    /// <summary>
    /// Period of the pantheon entry, set by Display_Pantheon.Add_Pantheon.
    /// </summary>
    public DateTime dtDate; //used for remember some values of the request from player if he want's to see them.
}
