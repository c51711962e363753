/*
 * A notification badge that sums the counts of its child listeners. Once first load has run, it
 * polls its own enabled counts every frame. A change refreshes the badge and clears Hidden. When
 * HideOnNotified is set, Hide keeps the badge off until the next change.
 */
using System.Linq;
using Mellarel;
using UnityEngine;
using System.Collections.Generic;

public class CompoundNotificationListener : NotificationListener
{
    public bool Hidden { private get; set; }
    public override int Count { get { return compound.Sum( nl => nl.Count ); } }
    public List<NotificationListener> compound;
    public bool HideOnNotified;

    private bool ready;

    private int TotalCount
    {
        // Each source counts only when enabled: quotes, successes, and items when listenTo is set.
        get { return (listenToQuotes ? QuoteCount : 0) + (listenToSuccess ? SuccessCount : 0) + (!string.IsNullOrEmpty( listenTo ) ? ItemCount : 0); }
    }

    private void OnEnable()
    {
        Mellarel.Global.Events.OnFirstLoad.Do(
            () =>
                {
                    UpdateNotifs();
                    ready = true;
                } );
    }

    private void Update()
    {
        if ( !ready )
        {
            return;
        }
        newCount = TotalCount;

        if ( newCount != oldCount )
        {
            Hidden = false;
            UpdateNotifs();
        }

        oldCount = newCount;
    }

    protected override void UpdateNotifs()
    {
        base.UpdateNotifs();

        if ( HideOnNotified && Hidden )
        {
            notificationObject.SetActive( false );
        }
    }

    public void Hide()
    {
        Hidden = true;
        UpdateNotifs();
    }
}
