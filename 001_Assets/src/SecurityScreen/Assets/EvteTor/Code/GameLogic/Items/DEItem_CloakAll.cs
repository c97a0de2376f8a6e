/*
 * Defines a single-level, super-rare item whose icon label is the localized text for all. Using it
 * passes the game state and the use's message to ProcessMessage_CloakAll.
 */
using System;

public class DEItem_CloakAll : DEItem
{
    public override string itemTypeId { get { return "cloak_all"; } }
    public override Rarity rarity { get { return Rarity.SuperRare; } }
    public override string iconPath { get { return "icon_cloak_all@unitConcepts1Atlas"; } }
    public override bool isFullIcon { get { return false; } }
    public override string bottomText { get { return Priralin.UIText.Get("all"); } }
    public override int level { get { return 1; } }

    // Cloaks every cloakable structure of the town; the item pays instead of currency.
    public override Func<DEGameState, DEObjectData, bool> useOnGameState
    {
        // The delegate returns whatever ProcessMessage_CloakAll returns for that message, called
        // with false as its second argument.
        get { return (gameState, message) => gameState.ProcessMessage_CloakAll(message, false); }
    }
}
