/*
 * Zero-size shape at its centre. Collide dispatches to the base helpers with this point as the
 * second argument, ClosestPoint always returns the centre, and Contains logs an error and returns
 * false.
 */
using UnityEngine;

public class FShape_Point : FShape
{
    public FShape_Point(Vector2 pos) : base(pos)
    {
    }

    #region Shape

    public override bool Collide(FShape other)
    {
        if (other is FShape_Circle)
        {
            return Collide_Circle_Point(other as FShape_Circle, this);
        }
        else if (other is FShape_Point)
        {
            return Collide_Point_Point(this, other as FShape_Point);
        }
        else if (other is FShape_Rect)
        {
            return Collide_Rect_Point(other as FShape_Rect, this);
        }

        DEDebug.LogError("Could not process collision of " + this + " " + other);
        return false;
    }

    public override Vector2 ClosestPoint(Vector2 p)
    {
        return this.centre;
    }

    public override bool Contains(FShape other)
    {
        DEDebug.LogError("FShape_Point.Contains() not implemented");
        return false;
    }

    #endregion
}
