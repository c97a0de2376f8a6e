/*
 * Abstract 2D shape with a centre, implemented by circle, point and rectangle. Each subclass's
 * Collide checks the runtime type of the other shape and hands the pair to one of the static
 * helpers here. The rectangle-rectangle test uses strict inequalities, so rectangles that only
 * share an edge do not collide. The other tests are inclusive, so touching counts as a hit.
 */
using UnityEngine;

public abstract class FShape
{
    public Vector2 centre;

    public abstract bool Collide(FShape other);
    public abstract Vector2 ClosestPoint(Vector2 p);
    public abstract bool Contains(FShape other);

    public FShape(){}

    public FShape(Vector2 centre)
    {
        this.centre = centre;
    }

    /// <summary>
    /// Gives a point suitable for flocking to.
    /// The point is on the line between P and the closest point,
    /// between the two subdivision nodes based on the random seed.
    /// </summary>
    public virtual Vector2 FlockingPoint(Vector2 p, int subdivisions, int random)
    {
        // The default ignores subdivisions and random and returns the closest point; only the
        // rectangle overrides this.
        return ClosestPoint(p);
    }

    #region Static Collision Helpers

    protected static bool Collide_Rect_Rect(FShape_Rect a, FShape_Rect b)
    {
        Vector2 tlA = a.topLeft;
        Vector2 brA = a.bottomRight;

        Vector2 tlB = b.topLeft;
        Vector2 brB = b.bottomRight;

        // Separating-axis test. For example, A spanning x 0..2 and B spanning 2..4 gives brA.x <=
        // tlB.x, so they do not collide.
        if(brB.x <= tlA.x || brB.y <= tlA.y || brA.x <= tlB.x || brA.y <= tlB.y)
        {
            return false;
        }

        return true;
    }
    protected static bool Collide_Rect_Point(FShape_Rect r, FShape_Point p)
    {
        Vector2 tl = r.topLeft;
        Vector2 br = r.bottomRight;

        if (p.centre.x >= tl.x && p.centre.y >= tl.y && p.centre.x <= br.x && p.centre.y <= br.y)
        {
            return true;
        }

        return false;
    }
    protected static bool Collide_Rect_Circle(FShape_Rect rect, FShape_Circle circle)
    {
        //From http://stackoverflow.com/a/402010
        Vector2 circleDistance = new Vector2(DEMath.Abs(circle.centre.x - rect.centre.x), DEMath.Abs(circle.centre.y - rect.centre.y));

        // The absolute offset folds the circle into one quadrant of the rect. The first two checks
        // reject circles beyond the rect grown by the radius. The next two accept circles whose
        // centre lies within the half-width or half-height band. Only corner cases reach the
        // distance test.
        if (circleDistance.x > (rect.size.x / 2 + circle.radius)) { return false; }
        if (circleDistance.y > (rect.size.y / 2 + circle.radius)) { return false; }

        if (circleDistance.x <= (rect.size.x / 2)) { return true; }
        if (circleDistance.y <= (rect.size.y / 2)) { return true; }

        float xx = circleDistance.x - rect.size.x / 2;
        float yy = circleDistance.y - rect.size.y / 2;
        // For example, rect size (4,2) and circle radius 1 at offset (2.6,1.6) give xx=0.6,
        // yy=0.6, squared distance 0.72 <= 1, so they collide.
        float cornerDistance_sq = xx*xx + yy*yy;
        
         return cornerDistance_sq <= (circle.radius * circle.radius);
    }
    protected static bool Collide_Circle_Circle(FShape_Circle a, FShape_Circle b)
    {
        float dist_sq = (a.centre - b.centre).sqrMagnitude;
        float r = a.radius + b.radius;
        if (dist_sq <= r * r)
        {
            return true;
        }

        return false;
    }
    protected static bool Collide_Circle_Point(FShape_Circle a, FShape_Point b)
    {
        float dist_sq = (a.centre - b.centre).sqrMagnitude;
        float r = a.radius;
        if (dist_sq <= r * r)
        {
            return true;
        }

        return false;
    }
    protected static bool Collide_Point_Point(FShape_Point a, FShape_Point b)
    {
        float dist_sq = (a.centre - b.centre).sqrMagnitude;
        // Two points collide when they lie less than 0.01 apart (squared distance 0.0001).
        if (dist_sq < 0.0001f)
        {
            return true;
        }

        return false;
    }

    #endregion
}
