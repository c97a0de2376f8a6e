using System;
using System.Collections.Generic;

// The device's local notifications: the game schedules reminders (units trained, keys ready, come back) when it
// goes to the background and cancels them all when it comes back. This build has no device notification service:
// notifications are accepted and kept until cancelled or due, and shown nowhere but the log.
public static class LocalNotifications
{
	private class Notification
	{
		public DateTime fireDate;
		public string message;
		public string title;
		public string ticker;
	}

	private static List<Notification> scheduled = new List<Notification>();

	public static void Schedule(DateTime fireDate, string message, string title, string ticker)
	{
		Notification notification = new Notification();
		notification.fireDate = fireDate;
		notification.message = message;
		notification.title = title;
		notification.ticker = ticker;
		scheduled.Add(notification);
		UnityEngine.Debug.Log("Local notification scheduled for " + fireDate.ToString("u") + ": " + message);
	}

	public static void CancelAll()
	{
		if (scheduled.Count > 0)
		{
			UnityEngine.Debug.Log("Local notifications cancelled: " + scheduled.Count);
		}
		scheduled.Clear();
	}

	// the notifications waiting to be shown
	public static int count
	{
		get { return scheduled.Count; }
	}

	// drops the notifications whose time has come: a device would have shown them by now
	public static void RemoveDelivered()
	{
		scheduled.RemoveAll(n => n.fireDate <= DateTime.Now);
	}
}
