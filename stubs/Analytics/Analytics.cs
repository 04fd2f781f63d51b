// Stands in for UnityEngine.Analytics.Analytics: custom events are logged, not sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Debug.Log("Analytics: " + customEventName + " " + string.Join(", ", eventData.Select(e => e.Key + "=" + e.Value)));
		}
	}
}
