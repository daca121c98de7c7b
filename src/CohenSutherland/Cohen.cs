// This is a C# implementation of the Cohen-Sutherland
// line-clipping algorithm

using System;

namespace CohenSutherland {
    public class Cohen { 

        // Cohen-Sutherland clipping algorithm clips a line from
// P0 = (x0, y0) to P1 = (x1, y1) against a rectangle with 
// diagonal from (xmin, ymin) to (xmax, ymax).
// ASSUME THAT xmax, xmin, ymax and ymin are global constants.


// First outcode
private const Int32 INSIDE = 0;
private const Int32 LEFT = 1;
private const Int32 RIGHT = 2;
private const Int32  BOTTOM = 4;
private const Int32  TOP = 8;

// Defining boundries for the "clip region"
private const Int32 xmax = 325;
private const Int32 xmin = -325;
private const Int32 ymax = 342;
private const Int32 ymin = -342;

static int ComputeOutCode(double x, double y)
{
	int code = INSIDE;  // initialised as being inside of clip window

	if (x < xmin)           // to the left of clip window
		code |= LEFT;
	else if (x > xmax)      // to the right of clip window
		code |= RIGHT;
	if (y < ymin)           // below the clip window
		code |= BOTTOM;
	else if (y > ymax)      // above the clip window
		code |= TOP;
	
	return code;
}

// Cohen-Sutherland clipping algorithm clips a line from
// P0 = (x0, y0) to P1 = (x1, y1) against a rectangle with 
// diagonal from (xmin, ymin) to (xmax, ymax).
static public bool CohenSutherlandLineClipAndDraw(double x0,double y0,double x1,double y1, out Microsoft.Xna.Framework.Vector2 out_p1, out Microsoft.Xna.Framework.Vector2 out_p2)
    {
            // compute outcodes for P0, P1, and whatever point lies outside the clip rectangle
        int outcode0 = ComputeOutCode(x0, y0);
        int outcode1 = ComputeOutCode(x1, y1);
    bool accept = false;

    while (true)
    {
        if ((outcode0 | outcode1) == 0)
        {
            // 'logical or' of two outcodes is 0. Hence both inside the surface of interest.
            accept = true;
            break;
        }
        else if ((outcode0 & outcode1) != 0)
        {
            // 'logical and' of two outcodes is true. Hence both are outside the surface of interest. 
            // In this case no point betweek p0 and p1 are inside the desired region.
            break;
        }
        else
        {
            // failed both tests, so calculate the line segment to clip
            // from an outside point to an intersection with clip edge
            double x = 0.0, y = 0.0;

            // At least one of the points is outside the window, pick that point.
            int outcodeOut = (outcode0 != 0) ? outcode0 : outcode1;

            // Now find the intersection point.
            // Use parametric equation.
            // relationship between slope (m), p1 and p2 is given as
            // m = (y1 - y0) / (x1 - x0) .....(1)
            // there are four cases
            if ((outcodeOut & TOP)!=0)
            {           // point is above the clip window
                x = x0 + (x1 - x0) * (ymax - y0) / (y1 - y0); // Derived from (1)
                y = ymax;
            }
            else if ((outcodeOut & BOTTOM)!=0)
            {// point is below the clip window
                x = x0 + (x1 - x0) * (ymin - y0) / (y1 - y0); // Derived from (1)
                y = ymin;
            }
            else if ((outcodeOut & RIGHT)!=0)
            {    // point is to the right of clip window
                y = y0 + (y1 - y0) * (xmax - x0) / (x1 - x0); // Derived from (1)
                x = xmax;
            }
            else
            {
                // point is to the left of clip window
                y = y0 + (y1 - y0) * (xmin - x0) / (x1 - x0); // Derived from (1)
                x = xmin;
            }


            // Now we move outside point to intersection point to clip
            // and get ready for next pass.
            if (outcodeOut == outcode0)
            {
                x0 = x;
                y0 = y;
                outcode0 = ComputeOutCode(x0, y0);
            }
            else
            {
                x1 = x;
                y1 = y;
                outcode1 = ComputeOutCode(x1, y1);
            }
        }
    }

    if (accept)
    {
        out_p1 = new Microsoft.Xna.Framework.Vector2((float)x0, (float)y0);
        out_p2 = new Microsoft.Xna.Framework.Vector2((float)x1, (float)y1);
    }
    else
    {
        out_p1 = out_p2 = Microsoft.Xna.Framework.Vector2.Zero;
    }
    return accept;
	}
    }
}
