/*
 * Measures frames per second in real time, with Update expected once per frame, and exposes the
 * value for on-screen display. It also logs an FPS analytics event every ten minutes while the
 * town screen is current.
 */
using UnityEngine;
public class FPSCounter {

	const float analyticsSendInterval = 600f;
	static float analyticsNextSendTime = analyticsSendInterval;

	static int frameCount;
	static float nextUpdate;
	static float currentFPS;
	const float interval = 1f;
	
	public static float fps
	{
		get
		{
			return currentFPS;
		}
	}

	public static void DrawFPS()
	{
		Matrix4x4 mat = GUI.matrix;

		Color c = GUI.contentColor;
		GUI.matrix = Matrix4x4.Scale(Vector3.one * 2);
		GUI.contentColor = Color.yellow;
		Priralin.DebugGUI.Label(new Rect(10,10,100,30),""+currentFPS);

		GUI.matrix = mat;
		GUI.contentColor = c;
	}

	
	public static void Update()
	{
		frameCount++;
		float t = Time.realtimeSinceStartup;
		
		if(t > nextUpdate)
		{
           
			// nextUpdate sits one interval past the last reset, so this is the real time since
			// that reset. For example, a reset at 10.0 and 66 frames by t=11.05 gives 66/1.05 ≈
			// 62.9.
			float timePassed = t - nextUpdate + interval;
			currentFPS = (frameCount / timePassed );
            
			nextUpdate = t + interval;
			frameCount = 0;
		}

		// The first report waits until 600 seconds after startup.
		if (   (Game.currentScreen is GameScreen_Town)&&(t > analyticsNextSendTime)){
			Analytics.LogFPSScore("performance", Game.currentScreenId.ToString());
			analyticsNextSendTime = t+analyticsSendInterval;
		}
	}

    public static void DebugMenuOption(out string buttonText, bool pressed, ref string text)
    {
        int isOn = PersistentData.GetInt("Priralin.FPSCounter",0);
        if(pressed)
        {
            isOn = (isOn == 0) ? 1 : 0;
            PersistentData.SetInt("Priralin.FPSCounter",isOn);
        }

        // The label shows the state after any toggle.
        if(isOn == 1)
            buttonText = "FPS ON";
        else
            buttonText = "FPS OFF";
    }
}
