/*
 * Stubs: music always reports as not playing, and the idle-timer request does nothing.
 */
using UnityEngine;

public class PlatformSpecificUtils
{
	public static bool IsMusicPlaying()
	{
		return false;
	}
	
	public static void DisableIdleTimer(bool disable)
	{
	}
}
