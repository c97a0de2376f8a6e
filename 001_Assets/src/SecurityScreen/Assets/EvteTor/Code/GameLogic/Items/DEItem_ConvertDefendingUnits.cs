/// <summary>
/// Shared base for items that convert units held in unit-storage structures into the type named by
/// objectTypeIdToCreate. Title and description take that type's nice name from a freshly
/// factory-created object's spreadsheet. The background is time-related below level 5 and
/// super-rare from level 5 up. The useOnGameState delegate walks every object and skips anything
/// that is not unit storage, plus houses, missile silos and mansions. Clubs start from a default of
/// 10 slots but use the count of "slot"-prefixed geometry points when their atlas and sprite
/// resolve; other structures pass −1. Each structure then gets ConvertUnitsTo with the type, item
/// level and slot count. A null game state skips the loop, and the delegate still returns true.
/// </summary>
public abstract class DEItem_ConvertDefendingUnits : DEItem
{
    protected abstract string objectTypeIdToCreate { get; }
    public override Rarity rarity { get { return Rarity.Common; } }
    public override bool isFullIcon { get { return true; } }
    public override bool bottomAlignIcon { get { return true; } }
    public override string customBackgroundSprite { get { return this.level < 5 ? "item_background_timerelated" : "item_background_superrare"; } }
    public override string bottomText { get { return Priralin.UIText.Get("level_n_abbreviated", this.level.ToString()); } }
    public override string titleText{get {
            return Priralin.UIText.Get("convert", this.niceName, this.level.ToString());
        }}
    public override string descriptionText {get {
            return Priralin.UIText.Get("convert_description", this.level.ToString(), this.niceName);
        }}

    private string niceName {
        get {
            return DEObjectFactory.Create(objectTypeIdToCreate).spreadsheet.niceName;
        }
    }

    public override System.Func<DEGameState, DEObjectData, bool> useOnGameState { get {
            return (gameState, message) => {
                for(int i = 0; (gameState != null) && (i < gameState.ObjectCount()); i++) {
                    var obj = gameState.GetObjectByIndex(i) as DEObject_UnitStorage;
                    if(obj == null || obj is DEObject_House || obj is DEObject_MissileSilo || obj is DEObject_Mansion) {
                        continue;
                    }
                    int slotCount = -1;
                    if(obj is DEObject_Club) {
                        slotCount = 10; // default # of slots
                        if((obj as DEObject_Club).GetTextureAtlas() != null) {
                            var slotSprite = (obj as DEObject_Club).GetTextureAtlas().FindSprite(obj.GetSpriteIdForCurrentLevel());
                            if(slotSprite != null) {
                                slotCount = slotSprite.geometryData.CountPointsWithNamesStartingWith("slot");
                            }
                        }
                    }

                    obj.ConvertUnitsTo(objectTypeIdToCreate, this.level, slotCount);
                }
                return true;
            };
        }}
}
