/// <summary>
/// Draws a removable structure; when it shuts down after being awarded, it plays removal sounds and
/// any reward effect.
/// </summary>
public class RenderObject_Removable : RenderObject_Structure {
	public RenderObject_Removable(DEObject_Removable obj) : base(obj) {
	}

	public override void Shutdown() {
		DEObject_Removable removable = deObject as DEObject_Removable;
		if (removable != null && removable.awarded) {
			if (removable.reward != null && removable.reward.amount > 0 && Map.mapRoot != null) {
				// Before any world update, the visual effect is skipped but the reward sound still
				// plays.
				if (deObject.world.updateCount > 0) {
					RenderObjectManager.CreateGiveCurrencyEffect(deObject.position2D, removable.reward.currencyType,
						removable.reward.amount);
				}
				AudioManager.Play("ui_removable_givespecialcurrency");
			}
			AudioManager.Play("ui_removable_removed");
		}
		base.Shutdown();
	}

}
