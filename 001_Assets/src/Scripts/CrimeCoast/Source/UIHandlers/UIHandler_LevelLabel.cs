/*
 * Sets a label's text from a localised level title. The level number is parsed from the metadata
 * two levels up the tree.
 */
using Priralin;

public class UIHandler_LevelLabel : UIControlHandler
{
    public override bool Update()
    {
        int levelIndex = -1;
        // Metadata "3" gives the key "level_3_title". A parse failure is logged. Either way Update
        // returns false after one attempt.
        if (int.TryParse(owner.parent.parent.info.metadata, out levelIndex) == false)
        {
            DEDebug.LogError("Unable to parse level index from metadata");
        }
        else
        {
            string text = UIText.Get("level_" + levelIndex + "_title");
            (this.owner as UIControl_Label).info.text = text;
            (this.owner as UIControl_Label).text = text;
        }
        return false;
    }
}
