/*
 * Builds the player's medal list from saved data. Each stored medal becomes a row instantiated
 * from a prefab under this object, is tallied by type, and the rows are reordered newest first.
 * Start loads the medals through Add_Medal, then writes the five tallies as "x" counts and
 * refreshes each row's rank text. medals_list and gO_Medals grow together, one entry per medal, so
 * index i in one matches index i in the other. Add_Medal is public, but the tally texts are only
 * written in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Display_Medals : MonoBehaviour
{
    /// <summary>
    /// Per-type tallies that start at zero and are only incremented in Add_Medal.
    /// </summary>
    int iNumber_Plomb, iNumber_Bronze, iNumber_Silver, iNumber_Gold, iNumber_Platinum;
    public Text tNb_Medals_Plomb, tNb_Medals_Bronze, tNb_Medals_Silver, tNb_Medals_Gold, tNb_Medals_Platinum;

    List<Medal> medals_list = new List<Medal>();
    public Medals_Prefab medals_Prefab;
    List<Medals_Prefab> gO_Medals = new List<Medals_Prefab>();
    Medals_Prefab hierarchy_medals_pref;

    public bool bHide = false;

    public ScrollRect m_scrollRect;
    public RectTransform m_noMedalsText;

    void Start ()
    {
        // Must run before the tally texts below, because it fills the counters through Add_Medal.
        Update_Medals_By_SaveManager ();

        tNb_Medals_Plomb.text = "x" + iNumber_Plomb.ToString ();
        tNb_Medals_Bronze.text = "x" + iNumber_Bronze.ToString ();
        tNb_Medals_Silver.text = "x" + iNumber_Silver.ToString ();
        tNb_Medals_Gold.text = "x" + iNumber_Gold.ToString ();
        tNb_Medals_Platinum.text = "x" + iNumber_Platinum.ToString ();
        Refresh_medal ();
    }

    // Update is called once per frame
    void Update () {

    }

    void Refresh_medal ()
    {
        // Indexing gO_Medals by the length of medals_list holds because Add_Medal appends to both
        // lists.
        if (gO_Medals != null && medals_list != null) {
            if (bHide == true) {

                for (int i = 0; i < medals_list.Count; i++) {
                    gO_Medals[i].tmedal_rank.text = gO_Medals[i].medal.rankPlayer.ToString ();
                }

            } else {

                for (int i = 0; i < medals_list.Count; i++) {
                    gO_Medals[i].tmedal_rank.text = gO_Medals[i].medal.rankPlayer.ToString ();
                }
            }
        }
    }

    public void Add_Medal (Medal _medal)
    {
        medals_list.Add (_medal);

        // The row is created at the parent's position, then reparented with worldPositionStays
        // false so the prefab's local layout applies under this object.
        hierarchy_medals_pref = Instantiate (medals_Prefab, transform.parent.position, Quaternion.identity);
        hierarchy_medals_pref.transform.SetParent (gameObject.transform, false);
        hierarchy_medals_pref.transform.localScale = Vector3.one;

        if (bHide == true) {
            hierarchy_medals_pref.tmedal_rank.text = _medal.rankPlayer.ToString ();
        } else {
            hierarchy_medals_pref.tmedal_rank.text = _medal.rankPlayer.ToString ();
        }

        switch (_medal.GetMedal_Type ()) {
        case Medal.Medal_Type.Plomb:
            iNumber_Plomb++;
            break;
        case Medal.Medal_Type.Bronze:
            iNumber_Bronze++;
            break;
        case Medal.Medal_Type.Argent:
            iNumber_Silver++;
            break;
        case Medal.Medal_Type.Or:
            iNumber_Gold++;
            break;
        case Medal.Medal_Type.Platine:
            iNumber_Platinum++;
            break;
        // An unknown type is logged, but the row is still created and listed.
        default:
            Debug.LogError ("The type of medal is not good ! Please choose : Plomb/Bronze/Silver/Gold/Platinum");
            break;
        }
        // Medals_Prefab reads this medal in its own Start, which Unity runs later, so setting it
        // here is early enough.
        hierarchy_medals_pref.transform.GetComponent<Medals_Prefab> ().medal = _medal;
        gO_Medals.Add (hierarchy_medals_pref);

        // Reorders after every add from the second one on, since a single row needs no sorting.
        if (gO_Medals.Count >= 2) {
            Organise_Medals ();
        }
    }

    public void Organise_Medals ()
    {
        // CompareDates sorts oldest first, and Reverse makes it newest first: beginning dates on
        // days 1, 3 and 2 sort to 1, 2, 3, then reverse to 3, 2, 1.
        gO_Medals.Sort (CompareDates);
        gO_Medals.Reverse ();

        for (int i = 0; i < gO_Medals.Count; i++) {
            // Rows take sibling indices 1, 2, 3 and on, so index 0 comes before the first row.
            gO_Medals[i].transform.SetSiblingIndex (i + 1);
        }
    }

    void Update_Medals_By_SaveManager ()
    {
        // With no saved medal data nothing is added, and the empty-state text and scroll rect keep
        // their prior state.
        if (SaveManager.PlayerSaveInfo.Player_Medals != null) {

            List<Medal> medals_list_sm = Utils.ConvertStringToMedalList (SaveManager.PlayerSaveInfo.Player_Medals);

            // The empty-state text shows only for an empty list, and scrolling is enabled only
            // when there are rows.
            m_noMedalsText.gameObject.SetActive (medals_list_sm.Count == 0);
            m_scrollRect.enabled = medals_list_sm.Count > 0;

            for (int i = 0; i < medals_list_sm.Count; i++) {
                Add_Medal (medals_list_sm[i]);
            }
        }
    }

    /// <summary>
    /// Orders by beginningDate. On equal dates a simple-mode medal ranks after a binary one, so
    /// after the Reverse in Organise_Medals it is listed first.
    /// </summary>
    private static int CompareDates (Medals_Prefab m1, Medals_Prefab m2)
    {
        DateTime m1Date = m1.medal.beginningDate;
        DateTime m2Date = m2.medal.beginningDate;
        int compareTemp = DateTime.Compare (m1Date, m2Date);
        if (compareTemp == 0) {
            if ((m1.medal.simpleMode == true) && (m2.medal.simpleMode == false)) {
                return 1;
            } else if ((m1.medal.simpleMode == false) && (m2.medal.simpleMode == true)) {
                return -1;
            } else
                return 0;
        } else if (compareTemp > 0) {
            return 1;
        } else {
            return -1;
        }
    }
}
