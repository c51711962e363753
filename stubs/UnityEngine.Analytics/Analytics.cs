// Stand-in for Unity Analytics (UnityEngine.Analytics): nothing is sent; each custom event is
// recorded in Analytics.RecordedEvents, in order, and answered Ok.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		/// <summary>The events sent so far: name and data (null when sent without data).</summary>
		public static readonly List<KeyValuePair<string, IDictionary<string, object>>> RecordedEvents = new List<KeyValuePair<string, IDictionary<string, object>>>();

		public static AnalyticsResult CustomEvent(string customEventName)
		{
			return CustomEvent(customEventName, null);
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			lock (RecordedEvents)
				RecordedEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
			return AnalyticsResult.Ok;
		}
	}
}
