/*
 * Shows a floating collect effect over a map object whenever the amount of one currency it holds
 * drops. Each Update polls the supplied delegate: on the home town screen, for a storage object
 * outside battle mode, it compares against the previous poll; otherwise it compares against the
 * last stored amount, and a two-second timer removes the effect. TriggerCollectEffect builds the
 * prefab and, on the home screen, also a give-currency effect.
 */
using System;
using UnityEngine;
using Priralin;

public class RenderObject_ExtractCurrencyEffect : RenderObject {

    public delegate Int32 RetrieveCurrentStorageDelegate( DECurrencyType ct );

    DECurrencyType currencyType;
    /// <summary>
    /// -1 marks that nothing has been polled yet, so the first home-screen poll only records the
    /// amount instead of firing an effect.
    /// </summary>
    int previousAmount = -1;
    UIControl_Prefab prefab;

    int maxStored;
    float timer;
    RetrieveCurrentStorageDelegate retrieveCurrentStorage;

    public RenderObject_ExtractCurrencyEffect( DEObject obj, DECurrencyType currencyType, RetrieveCurrentStorageDelegate del ) : base( obj ) {
        this.currencyType = currencyType;
        retrieveCurrentStorage = del;
        // Seeded at construction so the first non-home Update sees no drop and fires nothing.
        maxStored = retrieveCurrentStorage( currencyType );
    }

    public override void Update() {
        base.Update();
        if( Game.currentScreenId == GameScreenId.Town_Home && deObject is DEObject_Storage && Game.lastKnownHomeTown != null && !Game.lastKnownHomeTown.battleMode ) {
            var amount = retrieveCurrentStorage( currencyType );
            if( previousAmount < 0 )
                previousAmount = amount;
            if( amount < previousAmount )
                TriggerCollectEffect( amount - previousAmount );
            previousAmount = amount;
        } else {
            var amount = retrieveCurrentStorage( currencyType );
            // A drop fires with the old total, but only while no effect is showing; e.g. maxStored
            // 50 and amount 0 passes 50, then maxStored becomes 0.
            if( amount < maxStored && prefab == null )
                TriggerCollectEffect( maxStored );
            maxStored = amount;

            // Counts down the 2 seconds set by TriggerCollectEffect, then detaches and forgets the
            // prefab so a later drop can fire again.
            if( prefab != null && timer > 0f ) {
                timer -= Time.deltaTime;
                if( timer <= 0f ) {
                    prefab.RemoveFromTree();
                    prefab = null;
                }
            }
        }
    }

    /// <summary>
    /// BadBlue uses the food effect; every other currency falls back to the silver one.
    /// </summary>
    string resourceBasePath {
        get {
            switch( currencyType ) {
                case DECurrencyType.BadBlue: return "Effects/CollectFood";
                default: return "Effects/CollectSilver";
            }
        }
    }

    public void TriggerCollectEffect( Int32 amount ) {

        // No effect is made while a pop-up window is open on the home screen or while render
        // objects are disabled.
        if ( Game.currentScreenId == GameScreenId.Town_Home && Game.uiSafeArea.FindControl<UIControl_Container>( "popUpWindow" ) != null )
            return;
        if( !RenderObjectManager.enabled )
            return;

        // Special case - extractor objects have their origin at the corner
        var offset = Vector2.zero;
        if ( deObject is DEObject_Extractor )
            offset = new Vector2( 2.5f, -2.5f ); 

        var position = Map.MapToUI( deObject.position2D + offset );
        prefab = UISystem.CreateControl<UIControl_Prefab>( "prefab_template" );
        prefab.MakeInfoUnique();
        prefab.info.resourcePath = resourceBasePath;
        prefab.info.zOffset = -990f;
        prefab.info.offset = position.x + "," + position.y;
        prefab.AddHandler( new UIHandler_AutoRemove() );

        // The give-currency effect takes the map position with the same offset, not the converted
        // UI position.
        if ( Game.currentScreen is GameScreen_Town_Home )
            RenderObjectManager.CreateGiveCurrencyEffect( deObject.position2D + offset, currencyType, (Int32) amount );

        Map.mapRoot.Add<UIControl_Prefab>( prefab );
        timer = 2f;
    }
}
