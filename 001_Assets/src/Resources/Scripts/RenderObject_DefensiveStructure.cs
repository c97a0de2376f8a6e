/*
 * Animates a defensive structure that sinks into the ground and rises out of it, with a separate
 * lid sprite on top. Update runs a state machine over Closed, Drill, Open, Closing and
 * QuickDeploy. Each state advances a timer by 1/60 per call and turns it into a 0–1 progress value
 * for SetOpenCloseState, which sets the body depth, the lightness and the lid position from that
 * one number. shouldForceClosed snaps the animation shut whenever it holds. PostCreateDrawCall
 * builds the lid as a child of the main draw call, and UpdateBottomClip gives both the same
 * _ClipBottom value. A cloak prefab effect is kept in sync with the state, and selecting the same
 * structure twice quickly quick-deploys every closed defensive structure.
 */
using UnityEngine;
using System.Linq;
using Priralin;

public class RenderObject_DefensiveStructure : RenderObject_Structure
{
    /// <summary>
    /// Colour at lightness 0; SetLightness blends from it to white.
    /// </summary>
    private static readonly Color LIGHTEST_COLOUR = new Color ( 0.2f, 0.1f, 0.2f, 1f );

    /// <summary>
    /// Drill opens over 5 seconds, QuickDeploy opens over 0.25 seconds, and Closing closes over 5
    /// seconds.
    /// </summary>
    public enum State
    {
        Closed,
        Open,
        Closing,
        Drill,
        QuickDeploy,
    };

    /// <summary>
    /// Public because GlobalQuickDeploy checks it on other instances and the floor child reads it
    /// to pick its hatch and light sprites.
    /// </summary>
    public State state = State.Closed;

    /// <summary>
    /// While this is non-null, shouldForceClosed is true. The Closed state clears it once it is no
    /// longer among the selected structures.
    /// </summary>
    public DEObject_Structure cloakedStructure = null;

    /// <summary>
    /// Seconds spent in the current state, counted as 1/60 per Update call, so it assumes 60
    /// updates per second.
    /// </summary>
    private float timer = 0;

    private UIControl_DrawCall lidDrawCall;
    private Color appliedTint = Color.white;
    /// <summary>
    /// Last progress applied by SetOpenCloseState, where 0 is closed and 1 is open. A value of -1
    /// means nothing has been applied yet, so the next call can never match it and be skipped.
    /// </summary>
    private float currentAnimationDepth = -1;

    /// <summary>
    /// Sound handle for the current deploy or retract sound, or -1 when none is tracked.
    /// </summary>
    private int audioHandle = -1;

    private UIControl_Prefab cloakEffect = null;

    /// <summary>
    /// World updateCount at the previous selection, or -1 before the first one; SetSelected uses it
    /// to detect a double selection.
    /// </summary>
    private int lastSelectedUpdateCount = -1;

    public RenderObject_DefensiveStructure ( DEObject_Structure deObject )
        : base( deObject )
    {
        //Remove BW Shader pass from parent 
        this.RemoveFirstHandlerOfType<RenderObjectHandler_BWWhenDisabled>();
        // Floor child that draws the hatch and the status light beneath this structure.
        AddChild( new RenderObject_DefensiveStructureFloor( deObject ) );
    }

    /// <summary>
    /// True when cloakedStructure is set, when the structure is being moved, when it is alive but
    /// not connected to the network, or when it is a shooting structure that is force-disabled. A
    /// destroyed, disconnected structure does not count through the network test.
    /// </summary>
    private bool shouldForceClosed
    {
        get
        {
            if ( this.cloakedStructure != null )
            {
                return true;
            }

            DEObject_ShootingDefensiveStructure shootObj = deObject as DEObject_ShootingDefensiveStructure;
            return (Input_StructureMovement.GetMovingStructures().Contains( deObject as DEObject_Structure) == true ||
                ( deObject.hitPoints > 0 && (deObject as DEObject_Structure).IsConnectedToNetwork() == false ) ||
                ( shootObj != null && shootObj.forceDisabled == true ));

        }
    }

    public override void Update ()
    {
        base.Update();

        // With no main draw call there is nothing to animate, so only the cloak effect is kept up
        // to date.
        if (drawCall == null)
        {
            UpdateCloakedEffect();
            return;

        }

        switch ( state )
        {
            case State.Closed:
                {
                    // A live sound handle in Closed is stopped once and the closed pose is
                    // reapplied with force, so arriving here from another state does not leave the
                    // retract sound running.
                    if ( audioHandle >= 0 )
                    {
                        AudioManager.Stop( audioHandle );
                        audioHandle = -1;
                        SetOpenCloseState( 0, true );
                    }
                    if ( this.cloakedStructure != null && Input_StructureMovement.GetSelectedStructures().Contains( this.cloakedStructure ) == false )
                    {
                        this.cloakedStructure = null;
                    }
                    SetOpenCloseState( 0 );

                    if ( this.shouldForceClosed == true )
                    {
                        break;
                    }

                    // Outside battle, keeping the structure selected builds up timer. Once it
                    // passes one second (about 61 updates), the slow Drill opening starts.
                    if (deObject.world.battleMode == false &&
                        Input_StructureMovement.GetSelectedStructures().Contains( deObject as DEObject_Structure ) == true &&
                        RenderObject_Structure.ShouldRenderCloakedVersion(deObject) == false )
                    {
                        timer += 1f / 60f;

                        if ( timer > 1 )
                        {
                            timer = 0;
                            state = State.Drill;
                            AudioManager.Stop( audioHandle );
                            audioHandle = AudioManager.Play( "game_defstructure_deployed", deObject );
                            break;
                        }
                    }


                    // A structure with a target quick-deploys when the battle screen reports that
                    // the battle has started, when the debug pref Debug.DeployDefStructures is 1,
                    // or in battle mode without a battle screen.
                    GameScreen_Town_Battle battleScreen = Game.currentScreen as GameScreen_Town_Battle;
                    if ( (deObject is DEObject_Structure) && ( deObject as DEObject_Structure ).hasTarget )
                    {
                        if ( ( battleScreen != null && battleScreen.HasBattleStarted() == true ) ||
                                ( UnityEngine.PlayerPrefs.GetInt( "Debug.DeployDefStructures", 0 ) == 1 ) ||
                            ( battleScreen == null && deObject.world.battleMode == true ) )
                        {
                            StartQuickDeploy();
                        }
                    }


                }
                break;


            case State.Open:
                {

                    // Every animated state checks shouldForceClosed first and snaps straight to
                    // the closed pose instead of animating down.
                    if ( shouldForceClosed )
                    {
                        SetOpenCloseState( 0, true );
                        state = State.Closed;
                        timer = 0;
                        break;
                    }

                    SetOpenCloseState( 1f );

                    // Outside battle, and without the debug pref, an open structure that is not
                    // selected starts Closing after more than 10 seconds (about 601 updates).
                    if ( deObject.world.battleMode == false && UnityEngine.PlayerPrefs.GetInt( "Debug.DeployDefStructures", 0 ) != 1 &&
                        Input_StructureMovement.GetSelectedStructures().Contains( deObject as DEObject_Structure ) == false )
                    {
                        timer += 1f / 60f;

                        if ( timer > 10 )
                        {
                            AudioManager.Stop( audioHandle );
                            audioHandle = AudioManager.Play( "game_defstructure_deployed", deObject );
                            state = State.Closing;
                            timer = 0;
                        }

                    }
                }
                break;

            case State.Closing:

                if ( shouldForceClosed == true )
                {
                    SetOpenCloseState( 0, true );
                    state = State.Closed;
                    timer = 0;
                    break;
                }
                // Progress runs from 1 to 0 over 5 seconds. For example, at timer 2.5 SInterpolate
                // receives 1 - 0.5 = 0.5.
                timer += 1f / 60f;
                SetOpenCloseState( DEMath.SInterpolate( 0, 1, 1 - ( timer / 5 ) ) );

                if ( timer > 5 )
                {
                    state = State.Closed;
                    timer = 0;
                }
                break;

            case State.Drill:

                if ( shouldForceClosed )
                {
                    SetOpenCloseState( 0, true );
                    state = State.Closed;
                    timer = 0;
                    break;
                }
                timer += 1f / 60f;
                // Mirror of Closing: progress goes from 0 to 1 over 5 seconds, then the state
                // becomes Open.
                SetOpenCloseState( DEMath.SInterpolate( 0, 1, timer / 5 ) );

                if ( timer > 5 )
                {
                    state = State.Open;
                    timer = 0;
                }
                break;

            case State.QuickDeploy:
                {
                    if ( shouldForceClosed )
                    {
                        SetOpenCloseState( 0, true );
                        state = State.Closed;
                        timer = 0;
                        break;
                    }
                    timer += 1f / 60f;
                    // Same opening as Drill, but over 0.25 seconds, about 16 updates.
                    SetOpenCloseState( DEMath.SInterpolate( 0, 1, timer / 0.25f ) );


                    if ( timer > 0.25f )
                    {
                        state = State.Open;
                        timer = 0;
                    }
                    break;
                }


        }
        UpdateCloakedEffect();
    }

    private void UpdateCloakedEffect()
    {
        bool shouldHaveCloakEffect = false;
        // The cloak effect is wanted only while the structure is Closed, alive and isCloaked. It
        // is created once and removed as soon as that stops holding.
        if ( this.deObject != null && (int)this.state == (int)State.Closed && this.deObject.hitPoints > 0f && (this.deObject as DEObject_Structure).isCloaked == true )
        {
            shouldHaveCloakEffect = true;
        }

        if ( shouldHaveCloakEffect == true && this.cloakEffect == null )
        {
            this.cloakEffect = RenderObjectManager.CreatePrefabEffect( "Effects/DefensiveStructureCloaked", this.deObject.position3D , -1, true);
        }
        else if ( shouldHaveCloakEffect == false && this.cloakEffect != null )
        {
            this.DestroyCloakEffect();
        }
    }

    private void DestroyCloakEffect()
    {
        if ( this.cloakEffect != null)
        {
            this.cloakEffect.RemoveFromTree();
            this.cloakEffect = null;
        }
    }

    /// <summary>
    /// Restarts the opening from timer 0 and replaces any playing sound. GlobalQuickDeploy calls
    /// this on other instances too.
    /// </summary>
    private void StartQuickDeploy ()
    {
        timer = 0;
        state = State.QuickDeploy;
        AudioManager.Stop( audioHandle );
        audioHandle = AudioManager.Play( "game_defstructure_quickdeploy", deObject );
    }

    /// <summary>
    /// Takes position2D, moves half of gridArea.y along map y, converts the point to UI 3D, then
    /// transforms it through the draw call's localToWorldMatrix. MultiplyVector ignores
    /// translation. The resulting y is written as _ClipBottom on both the body and the lid
    /// materials.
    /// </summary>
    public void UpdateBottomClip ()
    {
        if ( drawCall != null )
        {

            Vector3 lowestTileGlobalPos = deObject.position2D;
            lowestTileGlobalPos.y += ( (DEObject_Structure)deObject ).gridArea.y / 2;
            lowestTileGlobalPos = Map.MapToUI3D_Legacy( lowestTileGlobalPos );
            lowestTileGlobalPos = drawCall.GetGameObject().transform.localToWorldMatrix.MultiplyVector( lowestTileGlobalPos );

            drawCall.uniqueMaterial.SetFloat( "_ClipBottom", lowestTileGlobalPos.y );

            if ( lidDrawCall != null )
            {
                lidDrawCall.uniqueMaterial.SetFloat( "_ClipBottom", lowestTileGlobalPos.y );
            }

        }

    }

    /// <summary>
    /// Depth and lid positions are derived from position2D, so after a move the pose is forced back
    /// to closed and the clip height is recomputed. The state itself is kept, and the next Update
    /// reapplies its pose. The cloak effect was spawned at the old position, so it is removed here;
    /// UpdateCloakedEffect recreates it on a later Update if it is still wanted.
    /// </summary>
    public override void Reposition ()
    {
        base.Reposition();

        timer = 0;
        SetOpenCloseState( 0, force: true );
        UpdateBottomClip();

        DestroyCloakEffect();

    }

    /// <summary>
    /// The lid and the cloak effect are removed before the base shutdown.
    /// </summary>
    public override void Shutdown()
    {
        if (this.lidDrawCall != null)
        {
            this.lidDrawCall.RemoveFromTree();
            this.lidDrawCall = null;
        }
        DestroyCloakEffect();

        base.Shutdown();
        

    }

    /// <summary>
    /// Rebuilds the lid each time the main draw call is made and switches the body to the
    /// bottom-clip shader. The lid sprite name is spritePrefix + "_lid", unless the spreadsheet's
    /// lidSpriteId overrides it. For a cloaked structure outside the home and city planner screens
    /// it becomes "cloaked_lid". If the atlas lacks the sprite, the inner sprite keeps its template
    /// spriteId and gets no offset.
    /// </summary>
    protected override void PostCreateDrawCall ()
    {
        if ( lidDrawCall != null )
        {
            lidDrawCall.RemoveFromTree();
            lidDrawCall = null;
        }


        var gameObj = drawCall.GetGameObject();
        drawCall.ForceShader( "UITransparent (BottomClip)" );
        drawCall.FindControl<UIControl_Sprite>( true).alphaGradient = true;

        string lidSpriteName = deObject.spreadsheet.spritePrefix + "_lid";

        lidSpriteName = deObject.spreadsheet.GetString( "lidSpriteId", lidSpriteName );
        if ( Game.currentScreenId != GameScreenId.Town_Home &&
            Game.currentScreenId != GameScreenId.Town_CityPlanner &&
            deObject is DEObject_Structure &&
            ( deObject as DEObject_Structure ).isCloaked == true )
        {
            lidSpriteName = "cloaked_lid";
        }

        UITextureAtlas lidAtlas = drawCall.atlas;
        UISprite lidAtlasSprite = lidAtlas.FindSprite( lidSpriteName );


        lidDrawCall = UISystem.CreateControl<UIControl_DrawCall>( "spriteAnimTemplate" );
        lidDrawCall.MakeInfoUnique().size = "1,1";
        lidDrawCall.info.align = "top left";


        lidDrawCall.info.zOffset = -0.0025f;
        UIControl_Sprite innerSprite = lidDrawCall.FindControl<UIControl_Sprite>( true );
        innerSprite.MakeInfoUnique();
        innerSprite.info.id = "inner_sprite";
        innerSprite.info.preserveSpriteDimensions = true;
        innerSprite.info.align = "top left";
        innerSprite.alphaGradient = true;
        if ( lidAtlasSprite != null )
        {
            // Negating the atlas sprite's offsets lines the trimmed sprite up with the draw call's
            // top-left corner.
            innerSprite.info.offset = ( -lidAtlasSprite.GetXOffset() ) + "," + ( -lidAtlasSprite.GetYOffset() );
            innerSprite.info.spriteId = lidAtlasSprite.id;
        }

        drawCall.Add( lidDrawCall, true );

        drawCall.Update();



        gameObj = lidDrawCall.GetGameObject();
        lidDrawCall.ForceShader( "UITransparent (BottomClip)" );

        // Resetting to -1 makes the next SetOpenCloseState call apply in full to the new draw
        // calls.
        this.currentAnimationDepth = -1;

        UpdateBottomClip();
    }

    /// <summary>
    /// The lid is tinted directly, then the stored progress is passed back in. Because equal values
    /// are skipped, this only reapplies anything when currentAnimationDepth is -1 (clamped to 0).
    /// </summary>
    public override void ApplyTintColor ( Color tintColor )
    {
        base.ApplyTintColor( tintColor );
        if ( lidDrawCall != null )
        {
            lidDrawCall.uniqueMaterial.color = tintColor;
        }
        SetOpenCloseState( this.currentAnimationDepth );
    }

    private float GetOpenCloseState ()
    {
        return currentAnimationDepth;
    }

    /// <summary>
    /// Maps one progress value t onto three effects; the call is skipped if t is unchanged and
    /// force is false. Depth input is (t - 0.4) / 0.6, so the body's z stays at -2.8 up to t = 0.4
    /// and reaches 0 at t = 1. Lightness is 0 until t = 0.48 and full from t = 0.8 (at t = 0.64 it
    /// is 0.5). The lid is fully shown at t = 0, half at 0.15, and gone from 0.3 on.
    /// </summary>
    private void SetOpenCloseState ( float t, bool force = false )
    {
        t = Mathf.Clamp01( t );

        if ( this.currentAnimationDepth == t && force == false )
        {
            return;
        }

        SetDepth( ( t - ( 1 - 0.6f ) ) * ( 1 / 0.6f ) );

        float lightAmount = t > 0.8f ? 1 : t / 0.8f;
        SetLightness( lightAmount < 0.6f ? 0 : ( lightAmount - 0.6f ) / ( 1 - 0.6f ) );


        SetLidPosition( t > 0.3f ? 0 : ( 0.3f - t ) / 0.3f );


        this.currentAnimationDepth = t;
    }

    /// <summary>
    /// Inverts and clamps the input, so depth 1 gives z 0 and depth 0 or below gives z -2.8. The
    /// result is then mapped to UI space.
    /// </summary>
    private void SetDepth ( float depth )
    {
        depth = 1f - depth;
        depth = Mathf.Clamp01( depth );

        Vector3 pos = deObject.position2D;

        pos.z = -depth * 2.8f;

        Vector3 finalPos = Map.MapToUI3D_Legacy( pos );
        if ( drawCall != null )
        {
            drawCall.position = new Vector2( finalPos.x, finalPos.y );
            drawCall.UpdateGameObjectPosition();
        }


    }

    /// <summary>
    /// The lid position is made relative to the main draw call because the lid is that call's
    /// child. Its z goes from 0 to -1.2 as the lid hides, and its colour fades from white to black.
    /// </summary>
    private void SetLidPosition ( float amountVisible )
    {
        if ( lidDrawCall != null )
        {
            float amountHidden = 1f - amountVisible;
            lidDrawCall.visible = true;
            Vector3 pos = deObject.position2D;
            pos.z = -amountHidden * 1.2f;

            Vector2 finalPos = Map.MapToUI3D_Legacy( pos );

            finalPos -= drawCall.position;

            lidDrawCall.position = finalPos;
            lidDrawCall.uniqueMaterial.color = new Color( 1 - amountHidden, 1 - amountHidden, 1 - amountHidden, 1 );
            lidDrawCall.UpdateGameObjectPosition();
        }
    }

    /// <summary>
    /// For example, amount 0.5 gives (0.6, 0.55, 0.6) before alpha is forced to 1 and the colour is
    /// multiplied by appliedTint.
    /// </summary>
    public void SetLightness ( float amount )
    {
        amount = Mathf.Clamp01( amount );
        Color lightAmount = LIGHTEST_COLOUR + ( Color.white - LIGHTEST_COLOUR ) * amount;
        lightAmount.a = 1;



        if ( drawCall != null )
        {
            drawCall.uniqueMaterial.color = lightAmount * appliedTint;
        }
    }

    public override void SetSelected ( bool b )
    {
        base.SetSelected( b );

        if ( b == true )
        {
            // Two selections less than 30 world updates apart count as a double selection. For
            // example, selections at updates 100 and 120 are 20 apart and trigger a global quick
            // deploy.
            if ( lastSelectedUpdateCount != -1 && deObject.world.updateCount - lastSelectedUpdateCount < 30 )
            {
                GlobalQuickDeploy();

            }
            lastSelectedUpdateCount = deObject.world.updateCount;
        }
    }

    /// <summary>
    /// Requires the current screen to be a GameScreen_Town. Quick-deploys every alive, Closed
    /// defensive structure in the world that is not drawn cloaked, including this one.
    /// </summary>
    private void GlobalQuickDeploy()
    {
        DEGameState world = ( Game.currentScreen as GameScreen_Town ).world;
        for ( int i = 0; i < world.ObjectCount(); i++ )
        {
            var structure = world.GetObjectByIndex( i ) as DEObject_Structure;
            if ( structure != null && structure.renderObject != null && structure.hitPoints > 0 )
            {
                RenderObject_DefensiveStructure structureRender = structure.renderObject as RenderObject_DefensiveStructure;
                if ( structureRender != null && structureRender.state == State.Closed && RenderObject_Structure.ShouldRenderCloakedVersion(structure ) == false )
                {
                    structureRender.StartQuickDeploy();
                }
            }
        }
    }
}
