///This draws the guard tower or house that the unit is located in.
public class RenderObject_UnitProducer : RenderObject_Structure
{
    public RenderObject_UnitProducer(DEObject_UnitProducer obj) : base(obj)
    {
        if (!obj.world.battleMode) {
            AddChild(new RenderObject_ProgressBar_UnitProducer(obj));
            AddChild(new RenderObject_TimeDisplay_TrainUnit(obj));
        }
    }
}
