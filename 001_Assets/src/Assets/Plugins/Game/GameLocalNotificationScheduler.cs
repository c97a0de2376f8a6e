/*
 * Rebuilds the device's local notifications from a game state, but only when the state contains a
 * cannon object. It first cancels every pending notification, then schedules one per upgrading
 * non-removable structure and per researching prison, one for each key whose next time is still
 * ahead, one for when unit training ends, and four return reminders. Server-time targets become
 * local times by adding the remaining span (target minus server now) to the local clock. The
 * training time is found by simulating copies of the state.
 */
using Priralin;
using System;
using UnityEngine;

public static class DELocalNotificationScheduler
{
	public static void CancelAll()
	{
		LocalNotifications.CancelAll();
	}

	public static void RescheduleNotifications(DEGameState gameState)
	{
		// A null state or one without a cannon leaves existing notifications untouched; otherwise
		// clearing first stops repeated calls from stacking copies of the same reminders.
		if (gameState != null && gameState.RetrieveFirst<DEObject_Cannon>() != null)
		{
			DEDebug.Log ("Scheduling notifications");
			LocalNotifications.CancelAll();
			int count = gameState.ObjectCount();
			for (int i = 0; i < count; i ++)
			{
				DEObjectBase o = gameState.GetObjectByIndex(i);
				// The two type tests are independent, so an object matching both would get both
				// calls.
				if (o is DEObject_Structure && !(o is DEObject_Removable))
				{
					Do_Structure(o as DEObject_Structure);
				}
				if (o is DEObject_Prison)
				{
					Do_Prison(o as DEObject_Prison);
				}
			}

			DoCrewCards(gameState);

			ScheduleTrainingCompleteNotifications(gameState);
			
			ScheduleReturnNotifications(gameState);
		}
	}

	private static void DoCrewCards(DEGameState gameState)
	{
		if (gameState == null)
		{
			return;
		}

		// Key times past or equal to server now are skipped. Example: nextSilverKey 10:30 server
		// time with serverNow 10:00 schedules the notification 30 minutes after the local now.
		if (gameState.nextSilverKey > DE.serverNow)
		{
			string message = Priralin.UIText.Get("silver_key_available");
			DateTime d = DateTime.Now.Add(gameState.nextSilverKey.Subtract(DE.serverNow));
			LocalNotifications.Schedule(d, message, Game.gameName, Game.gameName + " update");
		}

		if (gameState.nextIronKey > DE.serverNow)
		{
			string message = Priralin.UIText.Get("iron_key_available");
			DateTime d = DateTime.Now.Add(gameState.nextIronKey.Subtract(DE.serverNow));
			LocalNotifications.Schedule(d, message, Game.gameName, Game.gameName + " update");
		}

		if (gameState.nextGoldenKey > DE.serverNow)
		{
			string message = Priralin.UIText.Get("golden_key_available");
			DateTime d = DateTime.Now.Add(gameState.nextGoldenKey.Subtract(DE.serverNow));
			LocalNotifications.Schedule(d, message, Game.gameName, Game.gameName + " update");
		}
	}

	private static void Do_Structure(DEObject_Structure structure)
	{
		if (structure.upgrading)
		{
			string message = structure.GetUpgradeCompleteMessage();
			// The remaining upgrade time is already a span, so it is added to the local clock
			// directly.
			DateTime d = DateTime.Now.Add(structure.timeLeftToUpgrade);
			LocalNotifications.Schedule(d, message, Game.gameName, Game.gameName + " update");
		}
	}

	private static void Do_Prison(DEObject_Prison prison)
	{
		if (prison.researching)
		{
			string message = Priralin.UIText.Get("research_complete");
			DateTime d = DateTime.Now.Add(prison.researchTimeLeft);
			LocalNotifications.Schedule(d, message, Game.gameName, Game.gameName + " update");
		}
	}
	
	private static void ScheduleTrainingCompleteNotifications(DEGameState gameState)
	{
		// compute for how long the units production will go on, and schedule a notification for that
		if (IsTrainingComplete(gameState))
		{
			return;
		}

		// The current switch values are saved so they can be restored after the simulated updates
		// below.
		bool previousRenderObjectManagerEnabled = RenderObjectManager.enabled;
		bool previousAudioManagerEnabled = AudioManager.enabled;
		bool previousUserMessagesEnabled = UserMessages.enabled;

		RenderObjectManager.enabled = false;
		AudioManager.enabled = false;
		UserMessages.enabled = false;
		
		DateTime started = DateTime.Now;
		
		// we'll binary search for the time when training has stopped 
		// upper bound is 4hr
		TimeSpan upperTimeSpan = new TimeSpan(4, 0, 0);
		// Binary search between 0 and 4 hours: each pass halves the window, so 14400 s shrinks to
		// 56.25 s after eight passes and the loop stops once the window is at most 80 s. If
		// training never completes within 4 hours, the upper bound stays at 4 hours.
		TimeSpan lowerTimeSpan = new TimeSpan(0, 0, 0);
		TimeSpan middleTimeSpan;
		DEGameState dupGameState;
		TimeSpan simulationDiff;
		do
		{
			middleTimeSpan = new TimeSpan(lowerTimeSpan.Ticks + ((upperTimeSpan.Ticks - lowerTimeSpan.Ticks) / 2));
			// Each probe builds a fresh copy through ToData/FromData and forces its clock to
			// serverNow plus the probe span, so Update advances only the copy and never the real
			// state.
			dupGameState = DEGameState.FromData(gameState.ToData());
			dupGameState.forceTime = true;
			dupGameState.forcedTime = DE.serverNow.Add(middleTimeSpan);
			dupGameState.Update();
			if (IsTrainingComplete(dupGameState))
			{
				upperTimeSpan = middleTimeSpan;
			}
			else
			{
				lowerTimeSpan = middleTimeSpan;
			}
			simulationDiff = upperTimeSpan.Subtract(lowerTimeSpan);
		}while (simulationDiff.TotalSeconds > 80); // get accurate within 80 seconds

		// schedule the notification !
		LocalNotifications.Schedule(DateTime.Now.Add(upperTimeSpan), Priralin.UIText.Get("units_ready"), Game.gameName, Game.gameName + " update");	
		
		DEDebug.Log("Simulation time " + DateTime.Now.Subtract(started).ToString());
		
		UserMessages.enabled = previousUserMessagesEnabled;
		RenderObjectManager.enabled = previousRenderObjectManagerEnabled;
		AudioManager.enabled = previousAudioManagerEnabled;
	}

	/// <summary>
	/// True when there are no producers, null entries are ignored, and false as soon as any
	/// producer has unfinished training.
	/// </summary>
	private static bool IsTrainingComplete(DEGameState gameState)
	{
		DEObject_UnitProducer[] unitProducers = gameState.GetObjects<DEObject_UnitProducer>();
		if (unitProducers == null || unitProducers.Length == 0)
		{
			return (true);
		}
		for (int i = 0; i < unitProducers.Length; i ++)
		{
			if (unitProducers[i] != null)
			{
				if (unitProducers[i].IsTrainingComplete() == false)
				{
					return (false);
				}
			}
		}
		return (true);
	}

	private static void ScheduleReturnNotifications(DEGameState gameState)
	{
		// Reminders at 24, 48, 72 and 168 hours are counted from each reschedule, because the
		// cancel above clears the previous set.
		LocalNotifications.Schedule(DateTime.Now.Add(new TimeSpan(24, 0, 0)), Priralin.UIText.Get("notification_return_day1", gameState.playerName), Game.gameName, Game.gameName + " update");
		LocalNotifications.Schedule(DateTime.Now.Add(new TimeSpan(48, 0, 0)), Priralin.UIText.Get("notification_return_day2", gameState.playerName), Game.gameName, Game.gameName + " update");
		LocalNotifications.Schedule(DateTime.Now.Add(new TimeSpan(72, 0, 0)), Priralin.UIText.Get("notification_return_day3", gameState.playerName), Game.gameName, Game.gameName + " update");
		LocalNotifications.Schedule(DateTime.Now.Add(new TimeSpan(168, 0, 0)), Priralin.UIText.Get("notification_return_day7", gameState.playerName), Game.gameName, Game.gameName + " update");
	}
}
