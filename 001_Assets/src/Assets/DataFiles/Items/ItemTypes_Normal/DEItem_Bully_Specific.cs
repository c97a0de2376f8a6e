/*
 * Defines a bully item tied to one target. It saves and restores the target id, name and expiry
 * with its object data. Its description shows the name and the remaining time. On use, it starts a
 * direct battle against that target while the expiry lies ahead of server time, and otherwise
 * reports the card as expired. It can be neither drawn nor sent.
 */
using System;
using Priralin;

public class DEItem_Bully_Specific : DEItem_Bully {
	public override string iconPath { get { return "icon_bully_specific@unitConcepts1Atlas"; } }
	public override string itemTypeId { get { return "bully_specific"; } }
	public override string bottomText { get { return Priralin.UIText.Get("item_bully_specific_title"); } }
	public override bool canBeDrawn { get { return false; } }
	public override bool canBeSent { get { return false; } }
	public override Rarity rarity { get { return Rarity.Notorious; } }
	protected override string descriptionTextR1 { get { return targetName; } }
	protected override string descriptionTextR2 {
		get {
			// Remaining time is measured against server time and clamped at zero once expiry has
			// passed, so an expired card shows zero.
			TimeSpan expiryOrZero = expiryDate.Subtract(DE.serverNow);
			if (expiryOrZero < TimeSpan.Zero) expiryOrZero = TimeSpan.Zero;
			return UIText.TimeSpanToUserFriendlyLongString(expiryOrZero);
		}
	}

	
	public override DEObjectData ToData() {
		DEObjectData data = base.ToData();
		
		// Written after the base data. These keys must match the ones Restore reads.
		data.SetInt("targetId", targetId);
		data.SetString("targetName", targetName);
		data.SetDate("expiryDate", expiryDate);
		
		return data;
	}
	
	public override void Restore(DEObjectData data) {
		// With null data, the fields keep their current values and only base.Restore receives the
		// null.
		if (data != null) {
			targetId = data.GetInt("targetId");
			targetName = data.GetString("targetName");
			expiryDate = data.GetDate("expiryDate");
		}
		
		base.Restore(data);
	}

	public override Func<DEGameState, DEObjectData, bool> useOnGameState { get {
		return  (gameState, message) => {
			// expiryDate is read when the lambda runs, not when it is created, so later restores
			// are honoured.
			if (DE.serverNow < expiryDate) {
				GameScreen_Town_Battle_Attack.StartDirectBattle(Game.lastKnownHomeTown, targetId, targetName,
					true, -1, true);
				// Returns false after starting the battle and true after reporting expiry.
				return false;
			}
			
			UserMessages.ReportId("card_expired");
			return true;
		};
	} }
	
	public override ImmutableList<DEItem> ItemsToFormThis() { return null; }
}
