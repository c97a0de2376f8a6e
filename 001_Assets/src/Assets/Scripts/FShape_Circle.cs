/*
 * Circle shape given by centre and radius. Collide dispatches on the other shape's runtime type to
 * the base helpers, putting the rect first when the other is a rect; unknown types log an error
 * and return false. Contains is unsupported and always returns false.
 */
using UnityEngine;

public class FShape_Circle : FShape
{
    public float radius;
    
    public FShape_Circle(){}

    public FShape_Circle(float radius)
    {
        this.radius = radius;
    }

    public FShape_Circle(Vector2 pos, float radius) : base(pos)
    {
        this.radius = radius;
    }

    #region Shape
    public override bool Collide(FShape other)
    {
        if(other is FShape_Circle)
        {
            return Collide_Circle_Circle(this, other as FShape_Circle);
        }
        else if(other is FShape_Point)
        {
            return Collide_Circle_Point(this, other as FShape_Point);
        }
        else if (other is FShape_Rect)
        {
            return Collide_Rect_Circle(other as FShape_Rect, this);
        }

        DEDebug.LogError("Could not process collision of " + this + " " + other);
        return false;
    }

    public override Vector2 ClosestPoint(Vector2 p)
    {
        // Points inside or on the circle are returned unchanged; others are projected onto the
        // rim. For example, centre (0,0), radius 2 and p (3,4) give direction (0.6,0.8) and result
        // (1.2,1.6).
        if((p-this.centre).sqrMagnitude <= this.radius*this.radius)
        {
            return p;
        }
        
        Vector2 direction = (p - this.centre).normalized;
        direction *= this.radius;
        return this.centre + direction;
    }

    public override bool Contains(FShape other)
    {
        DEDebug.LogError("FShape_Circle.Contains() not implemented");
        return false;
    }

    #endregion
}
