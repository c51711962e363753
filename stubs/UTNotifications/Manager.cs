// Stand-in for UTNotifications (Manager, ReceivedNotification), the phone's local notification
// service: a plain stand-in that records what is scheduled (Manager.Scheduled) and shows nothing.
// The rest of UTNotifications (ButtonHelper, JSON) is in src/UTNotifications.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
	public class ReceivedNotification
	{
		public readonly string title;
		public readonly string text;
		public readonly int id;

		public ReceivedNotification(string title, string text, int id)
		{
			this.title = title;
			this.text = text;
			this.id = id;
		}
	}

	public class Manager
	{
		public delegate void OnNotificationClickHandler(ReceivedNotification notification);

		/// <summary>A scheduled notification: shown TriggerInSeconds after it was scheduled.</summary>
		public class ScheduledNotification
		{
			public int TriggerInSeconds;
			public string Title;
			public string Text;
			public int Id;
		}

		public static Manager Instance { get; } = new Manager();

		/// <summary>The notifications scheduled and not cancelled, in order.</summary>
		public readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

		public event OnNotificationClickHandler OnNotificationClicked;

		private bool m_initialized;
		private ReceivedNotification m_clicked;

		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
		{
			m_initialized = true;
			DeliverClick();
			return true;
		}

		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id)
		{
			Scheduled.RemoveAll(n => n.Id == id);
			Scheduled.Add(new ScheduledNotification { TriggerInSeconds = triggerInSeconds, Title = title, Text = text, Id = id });
		}

		public void CancelAllNotifications()
		{
			Scheduled.Clear();
		}

		/// <summary>
		/// The user taps the scheduled notification id (a device action, for tests): as on the phone,
		/// OnNotificationClicked reaches the game once it has initialized the manager.
		/// </summary>
		public void Click(int id)
		{
			ScheduledNotification n = Scheduled.Find(s => s.Id == id);
			if (n == null)
				throw new InvalidOperationException("No notification " + id + " is scheduled.");
			Scheduled.Remove(n);
			m_clicked = new ReceivedNotification(n.Title, n.Text, n.Id);
			if (m_initialized)
				DeliverClick();
		}

		private void DeliverClick()
		{
			if (m_clicked == null || OnNotificationClicked == null)
				return;
			ReceivedNotification clicked = m_clicked;
			m_clicked = null;
			OnNotificationClicked(clicked);
		}
	}
}
