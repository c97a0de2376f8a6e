/*
 * Axis-aligned rectangle stored as centre and size, with y growing downward, so topLeft is centre
 * minus half the size. Corner properties are derived from centre and size. Setting topLeft or
 * bottomRight keeps the opposite corner fixed and recomputes both fields, which AddPoint and
 * GrowToFit rely on. The rectangle also supplies closest points, perimeter points for flocking and
 * clockwise edge positions, and ToString and TryParse share a "centre/size" text form.
 */
using UnityEngine;
using System;

public class FShape_Rect : FShape
{
    /*
            TopLeft     TopRight

         -------------------
         |       |         |   size.y
         |  0,0  |         |
         -------------------
        BottomLeft  bottomRight
                size.x
    */
    public Vector2 size;

    public FShape_Rect(){}

    /// <summary>
    /// Centre stays at its default of (0,0).
    /// </summary>
    public FShape_Rect(Vector2 size)
    {
        this.size = size;
    }

    public FShape_Rect(Vector2 pos, Vector2 size) : base(pos)
    {
        this.size = size;
    }

    public Vector2 topLeft
    {
        get
        {
            return centre - size / 2;
        }
        set
        {
            // The opposite corner must be captured before size changes, since it is derived from
            // size. For example, centre (0,0) and size (4,4) give br (2,2); setting topLeft to
            // (-4,-2) yields size (6,4) and centre (-1,0).
            var br = bottomRight;
            size = br - value;
            centre = value + (size * 0.5f);
        }
    }
    public Vector2 bottomRight
    {
        get
        {
            return centre + size / 2;
        }
        set
        {
            var tl = topLeft;
            size = value - tl;
            centre = tl + (size * 0.5f);
        }
    }

    public Vector2 topRight
    {
        get
        {
            // Up from bottomRight by the height, because y grows downward.
            return bottomRight + new Vector2(0, -size.y);
        }
    }

    public Vector2 bottomLeft
    {
        get
        {
            return topLeft + new Vector2(0, size.y);
        }
    }

    public static FShape_Rect zero
    {
        get
        {
            return new FShape_Rect(Vector2.zero, Vector2.zero);
        }
    }

    public static FShape_Rect CreateBoundingRect(FShape shape)
    {
        // Always returns a new rect: a copy for rects, a square of side 2r for circles, a
        // zero-size rect at the point for points, and null for anything else.
        if(shape as FShape_Rect != null)
        {
            FShape_Rect r = shape as FShape_Rect;
            return new FShape_Rect(r.centre, r.size);
        }
        else if(shape as FShape_Circle != null)
        {
            FShape_Circle c = shape as FShape_Circle;
            return new FShape_Rect(c.centre, new Vector2(c.radius * 2, c.radius * 2));
        }
        else if(shape as FShape_Point != null)
        {
            FShape_Point c = shape as FShape_Point;
            return new FShape_Rect(c.centre, Vector2.zero);
        }

        DEDebug.LogError("Unhandled shape: " + shape);
        return null;
    }

    public override Vector2 ClosestPoint(Vector2 p)
    {
        Vector2 tl = this.topLeft;

        // Classifies p into nine regions by comparing x with the left and right edges and y with
        // the top and bottom edges. Corner regions map to corners, side regions clamp one
        // coordinate, and inside points return p. For example, tl (0,0), size (4,2) and p (5,-1)
        // give (4,0).
        if (p.x <= tl.x)
        {
            if (p.y <= tl.y)
            {
                return tl;
            }
            else if (p.y >= tl.y + size.y)
            {
                return new Vector2(tl.x, tl.y + size.y);
            }
            else
            {
                return new Vector2(tl.x, p.y);
            }
        }
        else if (p.x >= tl.x && p.x <= tl.x + size.x)
        {
            if (p.y <= tl.y)
            {
                return new Vector2(p.x, tl.y);
            }
            else if (p.y >= tl.y + size.y)
            {
                return new Vector2(p.x, tl.y + size.y);
            }
            else
            {
                return p;
            }
        }

        // Only points right of the rect reach here.
        if (p.y <= tl.y)
        {
            return new Vector2(tl.x + size.x, tl.y);
        }
        else if (p.y >= tl.y + size.y)
        {
            return tl + size;
        }

        return new Vector2(tl.x + size.x, p.y);
    }

    public override Vector2 FlockingPoint(Vector2 p, int subdivisions, int random)
    {
        Vector2 tl = this.topLeft;
        Vector2 br = this.bottomRight;

        // Chooses one of subdivisions+1 evenly spaced points on the edges facing p, with step
        // index random % (subdivisions+1). For diagonal regions the path runs the width along a
        // horizontal edge, then continues along a vertical edge. For example, width 4, height 2,
        // subdivisions 3 and random 5 give total 6, step 2, index 1, d=2, so the result is
        // topLeft+(2,0).
        if (p.x >= br.x)
        {
            if (p.y < tl.y)
            {
                //RIGHT

                float total_d = br.x - tl.x + br.y - tl.y;
                float d = (total_d / subdivisions) * (random % (subdivisions + 1));

                if(d <= br.x - tl.x)
                { 
                    return this.topLeft + new Vector2(d, 0);
                }
                else
                {
                    d -= br.x - tl.x;
                    return this.topRight + new Vector2(0, d);
                }
            }
            else if (tl.y <= p.y && p.y <= br.y)
            {
                // Right of the rect and level with it: steps down the right edge from topRight.
                return this.topRight + new Vector2(0, (br.y - tl.y) / subdivisions * (random % (subdivisions + 1)));
            }
            else
            {
                float total_d = br.x - tl.x + br.y - tl.y;
                float d = (total_d / subdivisions) * (random % (subdivisions + 1));

                if (d <= br.x - tl.x)
                {
                    return this.bottomLeft + new Vector2(d, 0);
                }
                else
                {
                    d -= br.x - tl.x;
                    return this.topRight + new Vector2(0, d);
                }
            }
        }
        else if (tl.x <= p.x && p.x < br.x)
        {
            // Horizontally over the rect: uses the top edge when p is above the centre, otherwise
            // the bottom edge.
            if (p.y < this.centre.y)
            {
                //TOP
                return this.topLeft + new Vector2((br.x - tl.x) / subdivisions * (random % (subdivisions + 1)), 0);
            }
            else
            {
                return this.bottomLeft + new Vector2((br.x - tl.x) / subdivisions * (random % (subdivisions + 1)), 0);
            }
        }

        // Only points left of the rect reach here.
        if (p.y < tl.y)
        {
            //LEFT
            float total_d = br.x - tl.x + br.y - tl.y;
            float d = (total_d / subdivisions) * (random % (subdivisions + 1));

            if (d <= br.x - tl.x)
            {
                return this.topLeft + new Vector2(d, 0);
            }
            else
            {
                d -= br.x - tl.x;
                return this.topLeft + new Vector2(0, d);
            }
        }
        else if (tl.y <= p.y && p.y <= br.y)
        {
            // Level with the rect on the left: steps down the left edge from topLeft.
            return this.topLeft + new Vector2(0, (br.y - tl.y) / subdivisions * (random % (subdivisions + 1)));
        }

        {
            //BOTTOM
            float total_d = br.x - tl.x + br.y - tl.y;
            float d = (total_d / subdivisions) * (random % (subdivisions + 1));

            if (d <= br.x - tl.x)
            {
                return this.bottomLeft + new Vector2(d, 0);
            }
            else
            {
                d -= br.x - tl.x;
                return this.topLeft + new Vector2(0, d);
            }
        }
    }

    public override string ToString()
    {
        return this.centre.ToString() + "/" + this.size.ToString();
    }

    /// <summary>
    /// Expects exactly two '/'-separated vectors, the form ToString writes. On failure it logs an
    /// error and sets r to a zero rect, so r is never null.
    /// </summary>
    public static bool TryParse(string s, out FShape_Rect r)
    {
        if (s != null)
        {
            string[] vals = s.Split('/');
            Vector2 pos, size;
            if (vals.Length == 2 && DEMath.TryParse(vals[0], out pos) && DEMath.TryParse(vals[1], out size))
            {
                r = new FShape_Rect(pos, size);
                return true;
            }
        }

        DEDebug.LogError("Unable to parse FRect");
        r = FShape_Rect.zero;
        return false;
    }

    public override bool Collide(FShape other)
    {
        if (other is FShape_Circle)
        {
            return Collide_Rect_Circle(this, other as FShape_Circle);
        }
        else if (other is FShape_Point)
        {
            return Collide_Rect_Point(this, other as FShape_Point);
        }
        else if (other is FShape_Rect)
        {
            return Collide_Rect_Rect(this, other as FShape_Rect);
        }

        DEDebug.LogError("Could not process collision of " + this + " " + other);
        return false;
    }

    public override bool Contains(FShape other)
    {
        if (other is FShape_Rect)
        {
            FShape_Rect r = other as FShape_Rect;
            Vector2 otl = r.topLeft;
            Vector2 obr = r.bottomRight;

            Vector2 tl = this.topLeft;
            Vector2 br = this.bottomRight;

            // Inclusive on all sides, so a rect equal to this one is contained.
            return otl.x >= tl.x && otl.y >= tl.y && obr.x <= br.x && obr.y <= br.y;
        }
        else if (other is FShape_Point)
        {
            FShape_Point p = other as FShape_Point;
            return this.ContainsPoint(p.centre);
        }

        DEDebug.LogError("FShape_Rect.Contains not implemented for shape " + other);
        return false;
    }

    public bool ContainsPoint(Vector2 point)
    {
        Vector2 tl = this.topLeft;
        Vector2 br = this.bottomRight;

        return point.x >= tl.x && point.x <= br.x && point.y >= tl.y && point.y <= br.y;
    }

    public Vector2 ClockwiseEdgePosition(float f)
    {
        if(f < 0){ f = 0; }
        if(f > 1){ f = 1; }

        // f is clamped to 0..1 and each quarter walks one edge: top (tl to tr), right, bottom,
        // then left back to tl. Quarters split by parameter, not by edge length, so f=0.375 is the
        // midpoint of the right edge.
        if(f < 0.25f)
        {
            return this.topLeft + (this.topRight - this.topLeft) * (f * 4);
        }
        if(f < 0.5f)
        {
            return this.topRight + (this.bottomRight - this.topRight) * (f - 0.25f) * 4;
        }
        if(f < 0.75f)
        {
            return this.bottomRight + (this.bottomLeft - this.bottomRight) * (f - 0.5f) * 4;
        }

        return this.bottomLeft + (this.topLeft - this.bottomLeft) * (f - 0.75f) * 4;
    }

    /// <summary>
    /// Extends this rect to include  the given rect.
    /// </summary>
    public void GrowToFit(FShape_Rect other)
    {
        // Adding the two extreme corners is enough because both rects are axis-aligned.
        AddPoint(other.topLeft);
        AddPoint(other.bottomRight);
        
    }

    /// <summary>
    /// Extends this rect to include the given point.
    /// </summary>
    public void AddPoint(Vector2 p)
    {
        // Each axis is extended separately through the corner setters, which keep the opposite
        // corner fixed. For example, tl (0,0), br (2,2) and point (3,-1) give br.x 3 and then tl.y
        // -1.
        if (p.x > this.bottomRight.x)
        {
            bottomRight += new Vector2(p.x - this.bottomRight.x, 0);
        }
        if (p.y > this.bottomRight.y)
        {
            bottomRight += new Vector2(0, p.y - this.bottomRight.y);
        }
        if (p.x < this.topLeft.x)
        {
            topLeft += new Vector2(p.x - this.topLeft.x, 0);
        }
        if (p.y < this.topLeft.y)
        {
            topLeft += new Vector2(0, p.y - this.topLeft.y);
        }
    }
}
