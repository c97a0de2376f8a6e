/*
 * Fills a grid with train-unit buttons for the producer selected in the training window. It
 * rebuilds when that producer's runtime type changes.
 */
using Priralin;

public class UIHandler_TrainingCardList : UIControlHandler
{
    DEObject_UnitProducer current = null;

    public override bool Update()
    {
        // Rebuilds when a producer first appears, or when its type changes. Another instance of
        // the same type keeps the cards, and a producer going back to null changes nothing.
        if ((current == null && PopupWindow_Train.currentlySelectedProducer != null) ||
            (current != null && PopupWindow_Train.currentlySelectedProducer != null && current.GetType() != PopupWindow_Train.currentlySelectedProducer.GetType()))
        {
            CreateAndAddCards();
            current = PopupWindow_Train.currentlySelectedProducer;
        }

        return true;
    }

    void CreateAndAddCards()
    {
        UIControl_Grid grid = this.owner as UIControl_Grid;

        grid.RemoveAll();

        // The Prison list is the default. A Scrapyard producer uses the Garage list instead.
        string[] ids = DEObject_Prison.researchableObjectTypeIds;
        if (PopupWindow_Train.currentlySelectedProducer is DEObject_Scrapyard)
        {
            ids = DEObject_Garage.researchableObjectTypeIds;
        }


        for (int i = 0; i < ids.Length; i++)
        {
            grid.Add(PopupWindow_Train.CreateTrainUnitButton(ids[i]), true);
        }

        // The fade-in effect is applied to the grid's parent once the cards have been added.
        PopUpWindow_HorizontalScroll<DEObject_Structure>.AddFadeInCardsEffect(grid.parent);

        // Children are fitted unless the first selected structure is a LawOffice, and then the
        // grid is realigned.
        grid.MakeInfoUnique().fitChildren = (Input_StructureMovement.GetSelectedStructures()[0] is DEObject_LawOffice) == false;
        grid.Realign();
    }
}
