using UnityEngine;
using UnityEngine.UI;

public class NotificationListener : MonoBehaviour
{
    public GameObject notificationObject;
    public Text notificationText;

    public bool listenToQuotes;

    public bool listenToSuccess;

    /// <summary>
    /// Prefix to listen to in the newly unlocked item list (item+"XXXXXX"=type+index)
    /// </summary>
    public string listenTo;

    /// <summary>
    /// The two sentinels differ, so the first Update always sees a change and refreshes the badge
    /// even when the real count matches a previous value.
    /// </summary>
    protected int oldCount = int.MinValue; //initialised too low to ensure first notification is shown
    protected int newCount = int.MaxValue; //initialised too high to ensure first notification is shown

    protected int ItemCount => SaveManager.PlayerSaveInfo.allItemsUnlocked.Count;
    protected int QuoteCount => SaveManager.PlayerSaveInfo.nb_devises_to_unlock;
    protected int SuccessCount => Success_Manager.instance.nb_success_waiting;


    public virtual int Count
    {
        get
        {
            if (listenToQuotes) return QuoteCount;
            else if (listenToSuccess) return SuccessCount;
            else if (string.IsNullOrEmpty(listenTo)) return 0;
            else return SaveManager.PlayerSaveInfo.allItemsUnlocked.FindAll(x => x.StartsWith(listenTo)).Count;
        }
    }

    void OnEnable()
    {
        UpdateNotifs();
    }

    void Update()
    {
        // This compares the whole item list count, not the prefix-filtered Count, so any unlock
        // triggers a refresh and UpdateNotifs re-reads the filtered value.
        newCount = listenToQuotes ? QuoteCount : (listenToSuccess ? SuccessCount : ItemCount);
        if (oldCount != newCount)
        {
            UpdateNotifs();
        }
        oldCount = newCount;
    }

    protected virtual void UpdateNotifs()
    {
        int count = Count;
        notificationObject.SetActive(count>0);
        notificationText.text = count.ToString();
    }
}
