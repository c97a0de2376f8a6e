// Keeps the device's notifications in step with the running game: at start and while the home town runs, the
// notifications that came due meanwhile are cleared, as the device would have shown them by then (here, nowhere).
public static class DEClientNotificationManager
{
	public static void Init()
	{
		LocalNotifications.RemoveDelivered();
	}

	public static void Update()
	{
		LocalNotifications.RemoveDelivered();
	}
}
