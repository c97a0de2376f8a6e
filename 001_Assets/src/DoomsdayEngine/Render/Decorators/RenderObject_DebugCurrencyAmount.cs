/*
 * Debug label showing how much of one currency an extractor or storage object holds. It creates
 * its text render lazily and refreshes the text, colour and offset on every update.
 */
using Priralin;
using UnityEngine;

public class RenderObject_DebugCurrencyAmount : RenderObject_Text
{
	DECurrencyType currencyType;

	public RenderObject_DebugCurrencyAmount( DEObject obj, DECurrencyType currencyType )
		: base( obj )
	{
		this.currencyType = currencyType;
	}

	public override void Update()
	{
		base.Update();

		if( drawCall == null )
		{
			CreateRender();
		}

		if ( drawCall != null )
		{
			int amount = 0;
			// If the object is both kinds, the storage value overwrites the extractor value; any
			// other object shows 0.
			DEObject_Extractor extractor = deObject as DEObject_Extractor;
			if ( extractor != null )
			{
				amount = extractor.GetCurrentStorage();
			}

			DEObject_Storage storage = deObject as DEObject_Storage;
			if(storage != null)
			{
				amount = storage.GetUnitsStored(currencyType);
			}

			// Only BadBlue and Gold get a colour and offset: BadBlue sits at 0,-30 and Gold at
			// 0,0, so the two labels are drawn apart.
			if(currencyType == DECurrencyType.BadBlue)
			{
				drawCall.FindControl<UIControl_Label>(true).MakeInfoUnique();
				drawCall.FindControl<UIControl_Label>(true).info.SetColor(Color.magenta);
				drawCall.FindControl<UIControl_Label>(true).info.offset = "0,-30";
			}

			if(currencyType == DECurrencyType.Gold)
			{
				drawCall.FindControl<UIControl_Label>(true).MakeInfoUnique();
				drawCall.FindControl<UIControl_Label>(true).info.SetColor(Color.yellow);
				drawCall.FindControl<UIControl_Label>(true).info.offset = "0,0";
			}

			SetText( amount.ToString() );
		}

		UpdatePositionAndZOffset();
	}
}
