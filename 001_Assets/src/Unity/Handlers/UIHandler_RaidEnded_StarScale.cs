/*
 * Pops one result star into view in time with the victory stinger music. The star's index comes
 * from its parent container id, such as "star0" giving index 0, and picks a display time in the
 * track. Before that time the star is hidden at scale 0, and over the next 0.2 s it scales up to
 * 1. The sound and particle effect play only for awarded stars, meaning those UIHandler_RaidEnded
 * did not switch to "star_flat".
 */
using Priralin;
using UnityEngine;

public class UIHandler_RaidEnded_StarScale : UIControlHandler
{
    /// <summary>
    /// The times are in seconds of the stinger's playback, one per star index 0 to 2.
    /// </summary>
    float [] displayTimes = { 6.129f, 7.682f, 9.210f, };
    const float startDelay = 0.5f;
    const float totalTime = 0.2f;

    bool playedEffect = false;

    public override bool Update()
    {
        int index = 0;

        // A parent id that does not parse logs an error and returns true, so the check repeats on
        // the next frame.
        if (int.TryParse(owner.parent.id.Replace("star", string.Empty), out index))
        {
            AudioChannel musicChannel = AudioManager.FindGroup("music").FindFirstChannelPlaying("music_raid_victory_stinger");

            // With no stinger playing, the handler stops and leaves the scale where it is.
            if (musicChannel == null)
            {
                return false;
            }

            float displayTime = displayTimes[index];
            float timer = musicChannel.time;

            if (timer < displayTime)
            {
                Animate( 0.0f );
            }
            else if (timer - displayTime < totalTime)
            {
                if ( !playedEffect && ( owner as UIControl_Container ).FindControl<UIControl_Sprite>().info.spriteId != "star_flat" )
                {
                    string sfxId = "results_" + owner.parent.info.id;
                    AudioManager.Play(sfxId);

                    owner.parent.Add(RenderObjectManager.CreateUIEffect("Effects/UI/RaidEndedAwaredStar_" + owner.parent.id.Replace("star", string.Empty), 2));

                    playedEffect = true;
                }

                Animate( ( timer - displayTime ) / totalTime );

                return true;
            }
            else
            {
                Animate( 1.0f );

                return false;
            }
        }
        else
        {
            Debug.LogError("Unable to parse star number");
        }

        return true;
    }


    /// <summary>
    /// Sets a uniform scale, so 0 hides the star and 1 shows it at full size.
    /// </summary>
    void Animate( float time )
    {
        float scale = time;
        ( owner as UIControl_DrawCall ).GetGameObject().transform.localScale = new Vector3( scale, scale, scale );
    }
}
