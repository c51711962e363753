/*
 * Fetches pantheon entries from the network and lists them as prefab rows, highest number first.
 * Start only issues the request. DisplayPantheon runs as its callback: it sorts the list, toggles
 * the empty-state text and scrolling, then adds one row per entry in sorted order.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Display_Pantheon : MonoBehaviour
{
    List<Pantheon_Prefab> gO_Pantheon = new List<Pantheon_Prefab> ();

    public Pantheon_Prefab Pantheon_Prefab;
    Pantheon_Prefab hierarchy_pantheon_pref;

    public ScrollRect m_scrollRect;
    public GameObject m_noPantheonText;

    void Start ()
    {
        NetworkManager.GetPantheon (DisplayPantheon);
    }

    private void DisplayPantheon (List<NetworkManager.PantheonInfo> list)
    {
        // Sorts ascending by number, then reverses, so numbers 3, 1, 2 become 3, 2, 1. Rows are
        // appended in that order and not reordered later.
        list.Sort (CompareNumberPantheonInfo);
        list.Reverse ();

        m_scrollRect.enabled = list.Count > 0;
        m_noPantheonText.SetActive (list.Count == 0);

        foreach (var pantheonInfo in list) {
            Add_Pantheon (pantheonInfo);
        }
    }

    private static int CompareNumberPantheonInfo (NetworkManager.PantheonInfo m1, NetworkManager.PantheonInfo m2)
    {
        if (m1.number == m2.number) {
            return 0;
        } else if (m1.number > m2.number) {
            return 1;
        } else {
            return -1;
        }
    }

    public void Add_Pantheon (NetworkManager.PantheonInfo pantheonInfo)
    {

        hierarchy_pantheon_pref = Instantiate (Pantheon_Prefab, transform.parent.position, Quaternion.identity);
        // The one-argument SetParent keeps the world position, unlike the medal rows, which keep
        // their local layout.
        hierarchy_pantheon_pref.transform.SetParent (gameObject.transform);
        hierarchy_pantheon_pref.transform.localScale = Vector3.one;

        // The row's first child holds four fields by position: number, solo winner, binary winner
        // and period. Reordering the prefab's children breaks these lookups.
        hierarchy_pantheon_pref.transform
        .GetChild (0)
        .transform.GetChild (0)
        .GetComponent<Text> ()
        .text = pantheonInfo.number.ToString ();

        hierarchy_pantheon_pref.transform
        .GetChild (0)
        .transform.GetChild (1)
        .GetComponent<TextMeshProUGUI> ()
        .text = pantheonInfo.soloWinner;

        hierarchy_pantheon_pref.transform
        .GetChild (0)
        .transform.GetChild (2)
        .GetComponent<TextMeshProUGUI> ()
        .text = pantheonInfo.binaryWinner;

        // The month becomes a localization key passed with the year: month 3 gives MONTH_3_SHORT.
        hierarchy_pantheon_pref.transform
        .GetChild (0)
        .transform.GetChild (3)
        .GetComponent<LocalizedText> ()
        .UpdateText (LocalizationManager.GetLocalizedText ("MONTH_" + pantheonInfo.period.Month + "_SHORT"), pantheonInfo.period.Year);

        hierarchy_pantheon_pref.transform.GetComponent<Pantheon_Prefab> ().dtDate = pantheonInfo.period;

        gO_Pantheon.Add (hierarchy_pantheon_pref);
    }
}
