/*
 * Runs the five-star rating popup. On the first Update, Setup wires the "later" button, the star
 * buttons and an action button that stays disabled until a star is picked. Picking fewer than five
 * stars turns the action into sending feedback by email. Picking all five turns it into opening
 * the store rating page and records that the game was recommended.
 */
using UnityEngine;
using CrimeCoastWindowsPlugins;

using Priralin;

public class UIHandler_RateUsWindow : UIControlHandler
{
    UIControl_Container container;
    /// <summary>
    /// Holds the index (0 to 4) of the last star clicked, and selects the action branch.
    /// </summary>
    int selectedStarIndex = -1;

    void Setup()
    {
        container = owner as UIControl_Container;

        // The Cafe Bazaar build drops the thief illustration, if it is present.
        if ( Game.isCafeBazaarVersion )
        {
            UIControl_DrawCall thief = container.FindControl< UIControl_DrawCall >( "thiefillustration", true );

            if ( thief != null )
            {
                thief.RemoveFromTree();
            }
        }

        container.FindControl< UIControl_Container >( "btn_later", true ).FindControl< UIControl_Sprite >( "button_background", true ).MakeInfoUnique().SetColor( Color.blue );
        container.FindControl< UIControl_Container >( "btn_later", true ).FindControl< UIControl_Button >().AddHandler( null, delegate( UIControl c ) { ClosePopUp(); } );

        UIControl_Button actionButton = container.FindControl< UIControl_Container >( "btn_action", true ).FindControl< UIControl_Button >();
        actionButton.FindControl< UIControl_Sprite >( "button_background", true ).MakeInfoUnique().SetColor( new Color( 1.0f, 1.0f, 1.0f, 0.5f ) );
        actionButton.AddHandler( null, ActionButtonHandler );
        // Disabled until a star is picked, so ActionButtonHandler always sees a chosen index.
        actionButton.enabled = false;

        for ( int i = 0; i < 5; i++ )
        {
            UIControl_Button starButton = container.FindControl< UIControl_Container >( "star_" + i, true ).FindControl< UIControl_Button >();

            // A per-iteration copy, because the C# for loop variable is shared by every closure
            // created in the loop.
            int index = i;

            starButton.AddHandler( null,
                delegate( UIControl btn )
                {
                    // Lights every star up to and including the one clicked. Clicking star_2
                    // colours stars 0 to 2 and flattens 3 and 4.
                    for ( int j = 0; j < 5; j++ )
                    {
                        string spriteId = "star_flat";

                        if ( j <= index )
                        {
                            spriteId = "star_colour";
                        }

                        UIControl_Sprite sprite = container.FindControl< UIControl_Sprite >( "star_" + j, true );
                        sprite.MakeInfoUnique().spriteId = spriteId;
                        sprite.DrawCallChanged();
                    }

                    // One to four stars gives a red "send us feedback" button and the "improve"
                    // text. Five stars gives a green "go" button, the normal text and a
                    // celebration effect.
                    if ( index < 4 )
                    {
                        actionButton.SetTextInChildLabels( UIText.Get( "rate_us_send_us_feedback" ) );
                        actionButton.FindControl< UIControl_Sprite >( "button_background", true ).MakeInfoUnique().SetColor( Color.red );
                        container.FindControl< UIControl_Label >( "rate_us_text", true ).text = UIText.Get( "rate_us_improve" );

                        AudioManager.Play("recommend_select_few_stars");
                    }
                    else
                    {
                        actionButton.SetTextInChildLabels( UIText.Get( "rate_us_go" ) );
                        actionButton.FindControl< UIControl_Sprite >( "button_background", true ).MakeInfoUnique().SetColor( UIColor.green );
                        container.FindControl< UIControl_Label >( "rate_us_text", true ).text = UIText.Get( "rate_us_text" );
                        Game.uiSafeArea.FindControl< UIControl_Container >( "star_4", true ).Add(RenderObjectManager.CreateUIEffect("Effects/UI/Recommend_5_Stars", 2));

                        AudioManager.Play("recommend_select_5_stars");
                    }

                    actionButton.Realign();
                    actionButton.enabled = true;
                    selectedStarIndex = index;
                    owner.Realign();
                }
            );
        }
    }

    void ActionButtonHandler( UIControl c )
    {
        if ( selectedStarIndex < 4 )
        {
            // The email subject carries the stored player name and home town id.
            UIButtonClickHandler_EmailSupport.SendEmail( "feedback@studio.example", "Crime Coast Feedback (" + PlayerPrefs.GetString( "playerName" ) + ", " + PlayerPrefs.GetInt( "HomeTownID")  +")", string.Empty );
        }
        else
        {
            // Windows Store builds use the platform rating system instead of a URL.
            if ( Application.platform == RuntimePlatform.WSAPlayerARM || Application.platform == RuntimePlatform.WSAPlayerX64 || Application.platform == RuntimePlatform.WSAPlayerX86 )
            {
                RatingSystem.Go();
            }
            else
            {           
                string url = Game.configFileContents.GetString( "url_recommend" );

                // On Android the URL is overridden in order, so a build flagged as both the Amazon
                // and BlueStacks version ends up with the BlueStacks URL.
                if ( Application.platform == RuntimePlatform.Android )
                {
                    url = Game.configFileContents.GetString( "url_recommend_android" );

                    if ( Game.isAmazonStoreVersion )
                    {
                        url = Game.configFileContents.GetString( "url_recommend_amazon" );
                    }

                    if ( Game.isBlueStacksVersion )
                    {
                        url = Game.configFileContents.GetString( "url_recommend_bluestacks" );
                    }
                }

                Application.OpenURL( url );
            }

            // Only the five-star path sets this flag. UIHandler_RaidEnded.LeaveScreen reads it to
            // stop showing the recommendation prompt.
            PlayerPrefs.SetInt("RecommendedGame", 1);
        }

        ClosePopUp();
    }

    void ClosePopUp()
    {
        // Handlers are removed from the owner first, then the enclosing "popUpWindow" container's
        // closer plays its closing animation.
        this.owner.RemoveAllHandlers();
        (this.container.FindParent< UIControl_Container >( "popUpWindow" )).FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation( true );
    }

    public override bool Update()
    {
        // Setup runs once, and returning false ends this handler's updates.
        Setup();

        return false;
    }
}
