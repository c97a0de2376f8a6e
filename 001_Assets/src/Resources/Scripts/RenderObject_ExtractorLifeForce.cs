/*
 * Sets up an extractor's child renderers for the BadBlue currency, all chosen once in the
 * constructor from the current screen and prefs. It always adds an extraction effect driven by
 * GetCurrentStorage and a fill driven by percentageFull. The home screen adds a collect bubble,
 * and the ShowStoredCurrency pref set to 1 adds a debug amount. On home or visit screens it adds a
 * cyan explosion-radius ring and a poison-coloured ring.
 */
using UnityEngine;

public class RenderObject_ExtractorLifeForce : RenderObject_Structure
{
    public RenderObject_ExtractorLifeForce(DEObject_Extractor obj) : base( obj )
    {
        AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.BadBlue, (deObject as DEObject_Extractor).GetCurrentStorage));

        if ( Game.currentScreen is GameScreen_Town_Home )
        {
            AddChild( new RenderObject_ExtractorCollectBubble( obj, DECurrencyType.BadBlue ) );
        }

        if ( PlayerPrefs.GetInt( "ShowStoredCurrency", 0 ) == 1 )
        {
            AddChild( new RenderObject_DebugCurrencyAmount( obj, DECurrencyType.BadBlue ) );
        }
       
        AddChild( new RenderObject_Storage_Fill( obj, delegate () { return obj.percentageFull; } ) );
        if ( Game.currentScreen is GameScreen_Town_Home || Game.currentScreen is GameScreen_Town_Visit )
        {
            // destructionExplosionRadius falls back to 1 when the spreadsheet has no value.
            AddChild( new RenderObject_StructureRange( obj , () => { return obj.spreadsheet.GetFloat( "destructionExplosionRadius", 1 ); }, Color.cyan ));

            // The poison ring uses poinsonRadius (default 1) only when deObject is a DEObject_Lab
            // with a DEItem_Contamination equipped. Otherwise it returns 0.0001, a near-zero ring.
            AddChild( new RenderObject_StructureRange( obj, () => 
            {
                var lab = deObject as DEObject_Lab;
                if(lab != null && lab.equippedItems != null && lab.equippedItems.GetFirstItemOfType<DEItem_Contamination>() != null)
                {
                    return obj.spreadsheet.GetFloat( "poinsonRadius", 1 );
                }               
                return 0.0001f;

            }, DEObject_Aura_Poison.poisonAuraColor ) );
        }

    }
}
