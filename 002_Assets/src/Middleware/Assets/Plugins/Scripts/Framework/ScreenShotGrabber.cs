/*
 * Captures the main camera's view into a PNG file under the persistent data path and reports the
 * path through a callback. Go stores both callbacks in static fields and starts the capture
 * coroutine on Middleware.lastCallingMonoBehaviour; if that is null, the failure callback, when
 * given, receives a message instead.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Priralin
{
	public class ScreenShotGrabber
	{
		/// <summary>
		/// Static, so a second Go call before capture ends replaces the callbacks the first capture
		/// reports to.
		/// </summary>
		private static ScreenshotDelegate screenshotReady;
		private static ScreenshotDelegate screenshotFailed;

		public delegate void ScreenshotDelegate(string path);

		public static void Go(
			ScreenshotDelegate screenshotReady = null,
			ScreenshotDelegate screenshotFailed = null)
		{
			ScreenShotGrabber.screenshotReady = screenshotReady;
			ScreenShotGrabber.screenshotFailed = screenshotFailed;
			
			if (Middleware.lastCallingMonoBehaviour != null)
			{
				Middleware.lastCallingMonoBehaviour.StartCoroutine(Start());
			}
			else
			{
				if (screenshotFailed != null)
				{
					ScreenShotGrabber.screenshotFailed("Middleware.lastCallingMonoBehaviour is null");
				}
			}
		}
		
		// Use: StartCoroutine(Start());
		private static IEnumerator Start()
		{
			// Waits for the current frame to finish rendering before capturing.
			yield return new WaitForEndOfFrame();

			Camera camera = Camera.main;

			RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
    		camera.targetTexture = rt;
    		camera.Render ();
    		RenderTexture.active = rt;
			
			Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			RenderTexture.active = null;
			
			camera.targetTexture = null;
			UnityEngine.Object.Destroy(rt);
			
			byte[] bytes = screenShot.EncodeToPNG();
			UnityEngine.Object.Destroy(screenShot);
			string filePath = Application.persistentDataPath + "/screen" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss") + ".png";
			File.WriteAllBytes(filePath, bytes);
			
			if (screenshotReady != null) screenshotReady(filePath);
		}
	}
}
