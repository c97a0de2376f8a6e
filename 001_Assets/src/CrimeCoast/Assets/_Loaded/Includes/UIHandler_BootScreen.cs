/*
 * Drives the boot screen's progress bar, status text and random hint each frame, and hands the
 * control to a fade-out handler once the game leaves the boot and load screens. Progress is read
 * from GameScreen_Boot and eased toward its value. Five taps in the lower-left corner switch the
 * text to a percentage with diagnostics and set the static enabledDiagnostics flag.
 */
using UnityEngine;
using Priralin;

public class UIHandler_BootScreen : UIControlHandler
{
	UIControl_Container progressFill;

	/// <summary>
	/// Evaluated once when the handler is constructed; it decides whether the default text shows
	/// the please-wait message or stays blank.
	/// </summary>
	bool generatesRSA = ClientSession.WillGenerateRSAKeyPair();

	public static bool enabledDiagnostics = false;
	bool hintSet = false;

	float currentProgress = 0;
    int totalFrames = 0;
    int tapCount = 0;

	public override bool Update()
	{
		// The tap zone is a square of 10% of the shorter screen side at the lower-left corner,
		// where Unity screen coordinates start; on 1920x1080 it is 108 pixels.
		float tapArea = Mathf.Min( Screen.width, Screen.height ) * 0.1f;

		if( Input.GetMouseButtonUp( 0 ) )
		{
			if( Input.mousePosition.x < tapArea )
			{
				if( Input.mousePosition.y < tapArea )
				{
					tapCount++;
				}
			}
		}

		if( progressFill == null )
		{
			progressFill = Game.uiSafeArea.FindControl< UIControl_Container >("progressBar_inner",true);	
		}

		if( progressFill != null ) 
		{
			string diagMessage = string.Empty;
			float percentageComplete = ((GameScreen_Boot)Game.GetScreen<GameScreen_Boot>()).PercentageComplete( out diagMessage );

			if( totalFrames++ < 10 ) // Absolute miminum time displayed is 10 frames
			{
				percentageComplete = 0;
			}
			
			// Exponential easing: each frame closes 20% of the remaining gap, so from 0 toward 0.5
			// it goes 0.1, 0.18, 0.244.
			currentProgress = currentProgress + (percentageComplete - currentProgress) * 0.2f;

			RenderObject_ProgressBar.SetProgressBarProgress( currentProgress, progressFill );

			UIControl_Label progressText = Game.uiSafeArea.FindControl< UIControl_Label > ("progressText", true);
			if (progressText != null) 
			{
                if (tapCount < 5)
                {
                    progressText.text = generatesRSA ? UIText.Get("please_wait") : string.Empty;
                }
                else
                {
                    enabledDiagnostics = true;
                    // Shows the eased value plus one percent, so 0.5 shows 51%. Since tapCount is
                    // at least 5 in this branch, the diagnostic message is always appended.
                    progressText.text = UIText.Get("loading") + ((int)(currentProgress * 100) + 1) + "%" + (tapCount >= 3 ? " " + diagMessage : string.Empty);
                }
            }
		}

		if (!hintSet) 
		{
			SetHint ();
			hintSet = true;
		}

		if (!(Game.currentScreen is GameScreen_Boot) && !(Game.currentScreen is GameScreen_Load))
		{
			// Sets totalTime 1 and waitFrames 10 on a fade handler added to the owner, then
			// returns false once the boot and load screens are gone.
			UIHandler_FadeOutSubtreeAndDie destroy = new UIHandler_FadeOutSubtreeAndDie();
			destroy.totalTime = 1;
			destroy.waitFrames = 10;

			owner.AddHandler(destroy);

			return false;
		}
		
		return true;
	}

	private void SetHint()
	{
		UIControl_Label hint = Game.uiSafeArea.FindControl< UIControl_Label >("hint", true);
	
		if( hint != null ) 
		{
			int hintCount = 0;
			int currentHintID = 0;

			// Counts consecutive keys hint_0, hint_1 and onward until the first missing one, so a
			// gap ends the count. The integer Random.Range excludes its upper bound, giving 0 to
			// hintCount-1.
			while (UIText.HasText ("hint_" + currentHintID)) 
			{
				hintCount++;
				currentHintID++;
			}

			if( hintCount > 0 ) 
			{
				int hintNum = UnityEngine.Random.Range( 0, hintCount );

				hint.text = UIText.Get ("hint_" + hintNum);
			}
		}
	}
}
