using UnityEngine;
using UTNotifications;

/// <summary>
/// Schedules the phone's reminders when the game is quit. A game opened from one of them shows the
/// notification panel, with its XP, once loading is over.
/// </summary>
public class NotificationManager : MonoSingleton<NotificationManager>
{
	// Reminder n (its id and analytics tier) comes k_reminderDays[n] days after quitting.
	private static readonly int[] k_reminderDays = { 1, 3, 7 };

	public int xpToGive = 15;

	public bool ShowNotificationPanelAfterLoading { get; set; }

	protected override void Awake()
	{
		base.Awake();
		Manager.Instance.OnNotificationClicked += OnNotificationClicked;
		Manager.Instance.Initialize(true);
	}

	private void OnNotificationClicked(ReceivedNotification notification)
	{
		ShowNotificationPanelAfterLoading = true;
		U_Analytics.SendNotifRewardEvent(notification.id);
	}

	public void ShowNotificationPanel()
	{
		GameObject panel = MenuManager.UIMainController.m_NotificationPanel;
		panel.SetActive(true);
		panel.GetComponent<Animator>().SetTrigger("On");
	}

	public void SetNotifications()
	{
		Manager.Instance.CancelAllNotifications();
		for (int i = 0; i < k_reminderDays.Length; i++)
			Manager.Instance.ScheduleNotification(k_reminderDays[i] * 24 * 3600, LocalizationManager.GetLocalizedText("NOTIFICATION_TITLE"), LocalizationManager.GetLocalizedText("NOTIFICATION_TEXT_" + i), i);
	}
}
