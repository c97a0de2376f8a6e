/*
 * A rare level-1 item whose use walks every object in the game state and reports whether at least
 * one party began.
 */
using System;

public class DEItem_ThrowPartyEverywhere : DEItem
{
    public override string itemTypeId { get { return "throw_party_everywhere"; } }
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override string iconPath { get { return "icon_party_ticket@unitConcepts1Atlas"; } }
    public override bool isFullIcon { get { return false; } }
    public override string bottomText { get { return Priralin.UIText.Get("all"); } }
    public override int level { get { return 1; } }

    public override string customBackgroundSprite { get { return "item_background_legendary"; } }

    // Starts a party in every club and house that can throw one (not upgrading, no party going on).
    public override Func<DEGameState, DEObjectData, bool> useOnGameState
    {
        get
        {
            return (gameState, message) =>
            {
                bool started = false;
                for (int i = 0; i < gameState.ObjectCount(); i++)
                {
                    // The as cast gives null for objects that are not unit storages, and the null
                    // check skips them.
                    DEObject_UnitStorage storage = gameState.GetObjectByIndex(i) as DEObject_UnitStorage;
                    // The && chain short-circuits, so StartParty runs only for storages that pass
                    // every check before it; a false result from it leaves started unchanged.
                    if (storage != null && storage.canThrowParty && !storage.upgrading && !storage.isThereAPartyGoingOn && storage.StartParty())
                    {
                        started = true;
                    }
                }
                // False when no storage qualified or every StartParty failed, e.g. on a map with
                // no unit storages.
                return started;
            };
        }
    }
}
