/*
 * Labels the sibling cards card_0, card_1 and so on with loading text, empty text or nothing,
 * based on each layout's state in GameScreen_CityPlannerSelector. A static helper colors the
 * selected card gold. Both loops stop at the first missing card index.
 */
using UnityEngine;
using Priralin;

public class UIHandler_CityPlannerLayoutSelector : UIControlHandler
{
	/// <summary>
	/// -1 means nothing is selected, so no index matches and every card uses the plain color.
	/// </summary>
	public static int currentlySelectedIndex = -1;

	public override void OnAdd()
	{
		int index = 0;
		
		// Parses the number out of an id such as "card_3"; the parsed index is not stored, and
		// only a failure is logged.
		if( int.TryParse( owner.id.Replace( "card_", string.Empty ), out index ) == false )
		{
			DEDebug.LogError( "Unable to determine index" );
			return;
		}
	}
	
	public override bool Update()
	{
		for( int i = 0; owner.parent.FindControl<UIControl_Container>( "card_" + i, true ) != null; i++ ) 
		{
			UIControl_Label f = owner.parent.FindControl<UIControl_Container>( "card_" + i, true ).FindControl<UIControl_Label>("text_center", true );
			DEObjectData layout = GameScreen_CityPlannerSelector.GetLayout(i);
			
			// A missing layout or a missing thumbnail both count as loading. This check comes
			// first, so an empty layout without a thumbnail still shows loading.
			if( layout == null || GameScreen_CityPlannerSelector.GetThumbNail(i) == null )
			{
				f.SetTextInChildLabels( UIText.Get ("loading") );
			}
			else if( GameScreen_CityPlannerSelector.IsLayoutEmpty( i ) ) 
			{
				f.SetTextInChildLabels( UIText.Get ("empty") );
			}
			else
			{
				f.SetTextInChildLabels( string.Empty );
			}
		}
	
		return true;
	}
	
	/// <summary>
	/// Writes the same sprite id to the top and bottom sprite of each card, then realigns the
	/// parent once after the loop.
	/// </summary>
	public static void UpdateCardColors( UIControl owner )
	{
		UIControl_Container parent = owner.parent;
		for( int i = 0; parent.FindControl<UIControl_Container>( "card_" + i, true ) != null; i++ ) 
		{
			UIControl_Container card = parent.FindControl<UIControl_Container>( "card_" + i, true );
			
			string cardColor = i == currentlySelectedIndex ? "card_top_gold" : "card_top";
			
			card.FindControl<UIControl_Sprite>( "card_top", true ).MakeInfoUnique().spriteId = cardColor;
			card.FindControl<UIControl_Sprite>( "card_bottom", true ).MakeInfoUnique().spriteId = cardColor;
		}
		
		parent.Realign();
	}
			
}
