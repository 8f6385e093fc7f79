using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// texture drawing.
/// </summary>
public class TextureDraw
{
	/// <summary>
	/// The ImageFilterMode enum
	/// </summary>
	public enum ImageFilterMode : int
	{
		Nearest = 0,
		Biliner = 1, 
		Average = 2
	}
	/// <summary>
	/// Used the Bresenham`s line algorithm 
	/// </summary>
	/// <param name="tex">Texture</param>
	/// <param name="x0">First x pos</param>
	/// <param name="y0">First y pos</param>
	/// <param name="x1">Second x pos</param>
	/// <param name="y1">Second y pos</param>
	/// <param name="col">Line color</param>
	public static void DrawLine (Texture2D tex, int x0, int y0, int x1, int y1, Color col)
	{
		// dy is kept negative so a single err = dx + dy tracks both axes. For (0,0) to (3,1) the
		// pixels are (0,0), (1,0), (2,1) and (3,1).
		int dx = Mathf.Abs (x1 - x0);
		int sx = x0 < x1 ? 1 : -1;
		int dy = -Mathf.Abs (y1 - y0);
		int sy = y0 < y1 ? 1 : -1;
		int err = dx + dy;

		while (true) {
			// The end test follows the plot, so both endpoints are drawn and equal endpoints draw
			// one pixel.
			tex.SetPixel (x0, y0, col);
			if (x0 == x1 && y0 == y1)
				break;
			int e2 = 2 * err;
			if (e2 >= dy) {
				err += dy;
				x0 += sx;
			}
			if (e2 <= dx) {
				err += dx;
				y0 += sy;
			}
		}
	}
	/// <summary>
	/// Teves's algorithm for anti aliased 1 pixel line
	/// </summary>
	/// <param name="tex">Texture</param>
	/// <param name="x0">First x pos</param>
	/// <param name="y0">First y pos</param>
	/// <param name="x1">Second x pos</param>
	/// <param name="y1">Second y pos</param>
	/// <param name="col">Line color</param>
	public static void DrawAALine (Texture2D tex, int x0, int y0, int x1, int y1, Color col)
	{
		int dx = Mathf.Abs (x1 - x0);
		int sx = x0 < x1 ? 1 : -1;
		int dy = Mathf.Abs (y1 - y0);
		int sy = y0 < y1 ? 1 : -1;
		int err = dx - dy, e2, x2;
		// ed turns the integer error into a distance in pixels. It is 1 for a single point to
		// avoid dividing by zero. The cast truncates: dx 3, dy 4 gives 5, and dx 1, dy 1 gives 1.
		int ed = dx + dy == 0 ? 1 : (int)Mathf.Sqrt ((float)dx * dx + (float)dy * dy);
		 
		while (true) {
			// Distance 0 means the pixel lies on the ideal line and gets full colour; values near
			// 1 leave mostly the old colour.
			float distance = (float)Mathf.Abs (err - dx + dy) / (float)ed;
			Color color = mergeColors (col, tex.GetPixel (x0, y0), 1f - distance);
			tex.SetPixel (x0, y0, color);
		 
			e2 = err;
			x2 = x0;
			// The end test sits inside the step branch, so the last pixel is plotted before
			// exiting.
			if (2 * e2 >= -dx) {
				if (x0 == x1)
					break;
				if (e2 + dy < ed) {
					distance = (float)(e2 + dy) / (float)ed;
					Color col2 = mergeColors (col, tex.GetPixel (x0, y0 + sy), 1f - distance);
					tex.SetPixel (x0, y0 + sy, col2);
				}
				err -= dy;
				x0 += sx;
			}
			if (2 * e2 <= dy) {
				if (y0 == y1)
					break;
				if (dx - e2 < ed) {
					distance = (float)(dx - e2) / (float)ed;
					// x2 keeps the column from before the x step, so the side pixel of a y step
					// stays beside the pre-step column.
					Color col2 = mergeColors (col, tex.GetPixel (x2 + sx, y0), 1f - distance);
					tex.SetPixel (x2 + sx, y0, col2);
				}
				err += dx;
				y0 += sy;
			}
		}
	} 
	/// <summary>
	/// Teves's algorithm for anti aliased 1 pixel line
	/// faster way with colors arrays
	/// </summary>
	/// <param name="tex">Texture</param>
	/// <param name="x0">First x pos</param>
	/// <param name="y0">First y pos</param>
	/// <param name="x1">Second x pos</param>
	/// <param name="y1">Second y pos</param>
	/// <param name="col">Line color</param>
	public static void DrawAALineColors (Texture2D tex, int x0, int y0, int x1, int y1, Color col, Color[] texPixels, int texWidth)
	{
		// Same as DrawAALine, but texPixels must mirror tex row by row (index y * texWidth + x).
		// Colours are read from the array, and every write goes to both so they stay equal.
		int dx = Mathf.Abs (x1 - x0);
		int sx = x0 < x1 ? 1 : -1;
		int dy = Mathf.Abs (y1 - y0);
		int sy = y0 < y1 ? 1 : -1;
		int err = dx - dy, e2, x2;
		int ed = dx + dy == 0 ? 1 : (int)Mathf.Sqrt ((float)dx * dx + (float)dy * dy);
		
		while (true) {
			float distance = (float)Mathf.Abs (err - dx + dy) / (float)ed;
			texPixels [y0 * texWidth + x0] = mergeColors (col, texPixels [y0 * texWidth + x0], 1f - distance);
			tex.SetPixel (x0, y0, texPixels [y0 * texWidth + x0]);
			
			e2 = err;
			x2 = x0;
			if (2 * e2 >= -dx) {
				if (x0 == x1)
					break;
				if (e2 + dy < ed) {
					distance = (float)(e2 + dy) / (float)ed;
					texPixels [(y0 + sy) * texWidth + x0] = mergeColors (col, texPixels [(y0 + sy) * texWidth + x0], 1f - distance);
					tex.SetPixel (x0, y0 + sy, texPixels [(y0 + sy) * texWidth + x0]);
				}
				err -= dy;
				x0 += sx;
			}
			if (2 * e2 <= dy) {
				if (y0 == y1)
					break;
				if (dx - e2 < ed) {
					distance = (float)(dx - e2) / (float)ed;
					texPixels [y0 * texWidth + (x2 + sx)] = mergeColors (col, texPixels [y0 * texWidth + (x2 + sx)], 1f - distance);
					tex.SetPixel (x2 + sx, y0, texPixels [y0 * texWidth + (x2 + sx)]);
				}
				err += dx;
				y0 += sy;
			}
		}
	}
	/// <summary>
	/// Teves's algorithm for anti aliased line with width
	/// </summary>
	/// <param name="tex">Texture</param>
	/// <param name="x0">First x pos</param>
	/// <param name="y0">First y pos</param>
	/// <param name="x1">Second x pos</param>
	/// <param name="y1">Second y pos</param>
	/// <param name="wd">Line width</param>
	/// <param name="col">Line color</param>
	public static void DrawAALineWidth (Texture2D tex, int x0, int y0, int x1, int y1, int wd, Color col)
	{
		int dx = Mathf.Abs (x1 - x0);
		int sx = x0 < x1 ? 1 : -1;
		int dy = Mathf.Abs (y1 - y0);
		int sy = y0 < y1 ? 1 : -1;
		bool odd = false, slope = false;
		
		// Even widths draw the thin centre line first and then skip the centre pixel (odd = true).
		// wd becomes 2*wd-1 before halving, so wd 2 gives 3 and then (3+1)/2 = 2. Odd wd 3 also
		// halves to 2.
		if (wd % 2 == 0) {
			// even width
			odd = true;
			DrawAALine (tex, x0, y0, x1, y1, col);
			// shift wd negatively for this special case
			// because we draw 3 pixel more as initial rendering
			// we do first the basic line because when we calc width pixels
			// we have problem with intersection with main line pixels
			// and then render line junk instead of oddness overdraw
			wd = (wd - 1) * 2 + 1;
			// in this case we render width +- 1 pixels and we don`t want intersection with main line
			// wy - 1 for vertical  |  wx - 1 for horizontal
			if (dx < dy)
				slope = true;
		}
		int err = dx - dy, e2, x2, y2;
		// error value e_xy
		float ed = dx + dy == 0 ? 1f : Mathf.Sqrt ((float)dx * dx + (float)dy * dy);
		// init algorithm
		wd = (wd + 1) / 2;
		while (true) {
			// Pixels within wd-1 of the centre get full colour; Max(0, ...) stops the weight
			// exceeding 1. With wd 2 and a normalised distance of 1.5, the pixel gets weight 0.5.
			float distance = Mathf.Max (0f, Mathf.Abs (err - dx + dy) / ed - wd + 1f);
			// intensity tuning
			Color color = mergeColors (col, tex.GetPixel (x0, y0), 1f - distance);
			if (!odd)
				tex.SetPixel (x0, y0, color);
			
			e2 = err;
			x2 = x0;
			if (2 * e2 >= -dx) {
				// x step
				e2 += dy;
				// Walks outward from the centre pixel while still inside the width band. The y1 !=
				// y2 test stops the walk at the end row unless the line is mostly horizontal.
				for (y2 = y0; e2 < ed * wd && (y1 != y2 || dx > dy); e2 += dx) {
					y2 += sy;
					distance = Mathf.Max (0f, Mathf.Abs (e2) / ed - wd + 1f);
					Color col2 = mergeColors (col, tex.GetPixel (x0, y2), 1f - distance);
					// For even widths, side pixels are written only along one axis: on x steps
					// when the line is mostly horizontal, on y steps when it is mostly vertical.
					if (!odd || !slope)
						tex.SetPixel (x0, y2, col2);
				}
				if (x0 == x1)
					break;
				// Restores the pre-step error so the following y-step test sees the same value the
				// x-step test saw.
				e2 = err;
				err -= dy;
				x0 += sx;
			} 
			if (2 * e2 <= dy) {
				// y step
				e2 = dx - e2;
				// Same outward walk along x for a y step, starting from x2, the column before this
				// iteration's x step.
				for (; e2 < ed * wd && (x1 != x2 || dx < dy); e2 += dy) {
					x2 += sx;
					distance = Mathf.Max (0f, Mathf.Abs (e2) / ed - wd + 1f);
					Color col2 = mergeColors (col, tex.GetPixel (x2, y0), 1f - distance);
					if (!odd || slope)
						tex.SetPixel (x2, y0, col2);
				}
				if (y0 == y1)
					break;
				err += dx;
				y0 += sy;
			}
		}
	} 
	/// <summary>
	/// Teves's algorithm for anti aliased line with width
	/// faster way with colors arrays
	/// </summary>
	/// <param name="tex">Texture</param>
	/// <param name="x0">First x pos</param>
	/// <param name="y0">First y pos</param>
	/// <param name="x1">Second x pos</param>
	/// <param name="y1">Second y pos</param>
	/// <param name="wd">Line width</param>
	/// <param name="col">Line color</param>
	public static void DrawAALineWidthColors (Texture2D tex, int x0, int y0, int x1, int y1, int wd, Color col, Color[] texPixels, int texWidth)
	{
		// Same as DrawAALineWidth, reading from the texPixels mirror and writing each pixel to
		// both the array and tex.
		int dx = Mathf.Abs (x1 - x0);
		int sx = x0 < x1 ? 1 : -1;
		int dy = Mathf.Abs (y1 - y0);
		int sy = y0 < y1 ? 1 : -1;
		bool odd = false, slope = false;
		
		if (wd % 2 == 0) {
			// even width
			odd = true;
			DrawAALineColors (tex, x0, y0, x1, y1, col, texPixels, texWidth);
			// shift wd negatively for this special case
			// because we draw 3 pixel more as initial rendering
			// we do first the basic line because when we calc width pixels
			// we have problem with intersection with main line pixels
			// and then render line junk instead of oddness overdraw
			wd = (wd - 1) * 2 + 1;
			// in this case we render width +- 1 pixels and we don`t want intersection with main line
			// wy - 1 for vertical  |  wx - 1 for horizontal
			if (dx < dy)
				slope = true;
		}
		int err = dx - dy, e2, x2, y2;
		// error value e_xy
		float ed = dx + dy == 0 ? 1f : Mathf.Sqrt ((float)dx * dx + (float)dy * dy);
		// init algorithm
		wd = (wd + 1) / 2;
		while (true) {
			float distance = Mathf.Max (0f, Mathf.Abs (err - dx + dy) / ed - wd + 1f);
			// intensity tuning
			Color color = mergeColors (col, texPixels [y0 * texWidth + x0], 1f - distance);
			if (!odd) {
				texPixels [y0 * texWidth + x0] = color;
				tex.SetPixel (x0, y0, color);
			}
			
			e2 = err;
			x2 = x0;
			if (2 * e2 >= -dx) {
				// x step
				e2 += dy;
				for (y2 = y0; e2 < ed * wd && (y1 != y2 || dx > dy); e2 += dx) {
					y2 += sy;
					distance = Mathf.Max (0f, Mathf.Abs (e2) / ed - wd + 1f);
					Color col2 = mergeColors (col, texPixels [y2 * texWidth + x0], 1f - distance);
					if (!odd || !slope) {
						texPixels [y2 * texWidth + x0] = col2;
						tex.SetPixel (x0, y2, col2);
					}
				}
				if (x0 == x1)
					break;
				e2 = err;
				err -= dy;
				x0 += sx;
			} 
			if (2 * e2 <= dy) {
				// y step
				e2 = dx - e2;
				for (; e2 < ed * wd && (x1 != x2 || dx < dy); e2 += dy) {
					x2 += sx;
					distance = Mathf.Max (0f, Mathf.Abs (e2) / ed - wd + 1f);
					Color col2 = mergeColors (col, texPixels [y0 * texWidth + x2], 1f - distance);
					if (!odd || slope) {
						texPixels [y0 * texWidth + x2] = col2;
						tex.SetPixel (x2, y0, col2);
					}
				}
				if (y0 == y1)
					break;
				err += dx;
				y0 += sy;
			}
		}
	} 
	/// <summary>
	/// Teves's algorithm for anti aliased quadratic Bezier segment
	/// </summary>
	/// <param name="tex">Texture</param>
	/// <param name="x0">First x pos</param>
	/// <param name="y0">First y pos</param>
	/// <param name="x1">Second x pos</param>
	/// <param name="y1">Second y pos</param>
	/// <param name="x2">Third x pos</param>
	/// <param name="y2">Third y pos</param>
	/// <param name="col">Line color</param>
	public static void drawQuadBezierSegAAWidth (Texture2D tex, int x0, int y0, int x1, int y1, int x2, int y2, Color col)
	{
		// Thickens the curve by redrawing it shifted one pixel in each of four directions. Each
		// pass blends onto the previous result, so overlaps gain colour.
		drawQuadBezierSegAA (tex, x0, y0, x1, y1, x2, y2, col);
		// just redraw with X 1px width
		drawQuadBezierSegAA (tex, x0 + 1, y0, x1 + 1, y1, x2 + 1, y2, col);
		drawQuadBezierSegAA (tex, x0 - 1, y0, x1 - 1, y1, x2 - 1, y2, col);
		// just redraw with Y 1px width
		// we need this because curve is much smoother with it
		drawQuadBezierSegAA (tex, x0, y0 + 1, x1, y1 + 1, x2, y2 + 1, col);
		drawQuadBezierSegAA (tex, x0, y0 - 1, x1, y1 - 1, x2, y2 - 1, col);
	}
	/// <summary>
	/// Teves's algorithm for anti aliased quadratic Bezier segment
	/// </summary>
	/// <param name="tex">Texture</param>
	/// <param name="x0">First x pos</param>
	/// <param name="y0">First y pos</param>
	/// <param name="x1">Second x pos</param>
	/// <param name="y1">Second y pos</param>
	/// <param name="x2">Third x pos</param>
	/// <param name="y2">Third y pos</param>
	/// <param name="col">Line color</param>
	public static void drawQuadBezierSegAA (Texture2D tex, int x0, int y0, int x1, int y1, int x2, int y2, Color col)
	{
		// Draws a quadratic Bezier from (x0,y0) to (x2,y2) with control (x1,y1) by stepping long
		// and double error terms, blending edge pixels by their distance from the curve. The
		// segment must not change gradient sign along either axis.
		int sx = x2 - x1, sy = y2 - y1;
		long xx = x0 - x1, yy = y0 - y1;
		long xy;
		// e2 starts as the cross product of the two control legs. Zero means the three points are
		// collinear, and the whole segment is drawn by the straight line at the end.
		double dx, dy, err, e2 = xx * sy - yy * sx;
		
		// Returns without drawing when neither coordinate of the control point lies strictly
		// between the end coordinates. A control point equal to the start point therefore draws
		// nothing.
		if (xx * sx >= 0 && yy * sy >= 0)
			return; // sign of gradient must not change 
		// get max distance x, y
		if ((long)sx * sx + (long)sy * sy > xx * xx + yy * yy) { 
			// begin with longer part 
			x2 = x0;
			x0 = sx + x1;
			y2 = y0;
			y0 = sy + y1;
			e2 = -e2;
		}
		
		if (e2 != 0) { 
			// no straight line gradient 2 * px * py
			xx += sx;
			long sxlong = xx;
			int sgnX = x0 < x2 ? 1 : -1;
			sx = sgnX;
			xx = sxlong * sgnX;
			yy += sy;
			long sylong = yy;
			int sgnY = y0 < y2 ? 1 : -1;
			sy = sgnY;
			yy = sylong * sgnY;
			xy = 2 * xx * yy;
			xx = xx * xx;
			yy = yy * yy; // differences 2nd degree 
			// Negating all differences when the curvature sign disagrees with the step signs lets
			// one loop handle curves bending either way.
			if (e2 * sx * sy < 0) { 
				// negated curvature? 
				xx = -xx;
				yy = -yy;
				xy = -xy;
				e2 = -e2;
			}
			dx = 4.0 * sy * (x1 - x0) * e2 + xx - xy; 
			// differences 1st degree
			dy = 4.0 * sx * (y0 - y1) * e2 + yy - xy;
			xx += xx;
			yy += yy;
			err = dx + dy + xy; // error 1st step

			do {
				e2 = Mathf.Min ((float)(dx + xy), (float)(-xy - dy)); 
				// approximate sq distance
				double ed = Mathf.Max ((float)(dx + xy), (float)(-xy - dy));
				// Approximates the gradient length from the larger and smaller difference without
				// a square root. For ed = 10 and e2 = 10 it gives 14, against a true value of
				// about 14.14.
				float distance = (float)(ed + 2 * ed * e2 * e2 / (4 * ed * ed + e2 * e2));
				float distanceCoef = Mathf.Abs ((float)(err - dx - dy - xy)) / distance;
				Color color = mergeColors (col, tex.GetPixel (x0, y0), 1f - distanceCoef);
				tex.SetPixel (x0, y0, color);
				if (x0 == x2 && y0 == y2)
					return; 
				// y step
				x1 = x0;
				e2 = dx - err;
				y1 = (err < dx ? 1 : 0);
				if (2 * err + dx > 0) { 
					// x step
					if (err - dy < ed) {
						distanceCoef = Mathf.Abs ((float)(err - dy)) / distance;
						Color col2 = mergeColors (col, tex.GetPixel (x0, y0 + sy), 1f - distanceCoef);
						tex.SetPixel (x0, y0 + sy, col2);
					}
					x0 += sx;
					dx -= xy;
					err += dy += yy;
				}
				if (y1 != 0) { 
					// y step
					if (e2 < ed) {
						distanceCoef = Mathf.Abs ((float)e2) / distance;
						Color col2 = mergeColors (col, tex.GetPixel (x1 + sx, y0), 1f - distanceCoef);
						tex.SetPixel (x1 + sx, y0, col2);
					}
					y0 += sy;
					dy -= xy;
					err += dx += xx;
				}
			} while (dy < dx); // gradient falls too much? 
		} // draw remaining part for straight or already hard curvature
		DrawAALine (tex, x0, y0, x2, y2, col);
	}
	/// <summary>
	/// Teves's algorithm for quadratic Bezier segment
	/// </summary>
	/// <param name="tex">Texture</param>
	/// <param name="x0">First x pos</param>
	/// <param name="y0">First y pos</param>
	/// <param name="x1">Second x pos</param>
	/// <param name="y1">Second y pos</param>
	/// <param name="x2">Third x pos</param>
	/// <param name="y2">Third y pos</param>
	/// <param name="col">Line color</param>
	public static void drawQuadBezierSeg (Texture2D tex, int x0, int y0, int x1, int y1, int x2, int y2, Color col)
	{
		// Same stepping as drawQuadBezierSegAA without coverage; the remaining part uses DrawLine.
		int sx = x2 - x1, sy = y2 - y1;
		long xx = x0 - x1, yy = y0 - y1;
		long xy;
		double dx, dy, err = xx * sy - yy * sx;
		
		if (xx * sx >= 0 && yy * sy >= 0)
			return; // sign of gradient must not change 
		// get max distance x, y
		if ((long)sx * sx + (long)sy * sy > xx * xx + yy * yy) { 
			// begin with longer part 
			x2 = x0;
			x0 = sx + x1;
			y2 = y0;
			y0 = sy + y1;
			err = -err;
		}
		
		if (err != 0) { 
			// no straight line gradient 2 * px * py
			xx += sx;
			long sxlong = xx;
			int sgnX = x0 < x2 ? 1 : -1;
			sx = sgnX;
			xx = sxlong * sgnX;
			yy += sy;
			long sylong = yy;
			int sgnY = y0 < y2 ? 1 : -1;
			sy = sgnY;
			yy = sylong * sgnY;
			xy = 2 * xx * yy;
			xx = xx * xx;
			yy = yy * yy; // differences 2nd degree 
			if (err * sx * sy < 0) { 
				// negated curvature? 
				xx = -xx;
				yy = -yy;
				xy = -xy;
				err = -err;
			}
			dx = 4.0 * sy * (x1 - x0) * err + xx - xy; 
			// differences 1st degree
			dy = 4.0 * sx * (y0 - y1) * err + yy - xy;
			xx += xx;
			yy += yy;
			err = dx + dy + xy; // error 1st step

			do {
				tex.SetPixel (x0, y0, col);
				if (x0 == x2 && y0 == y2)
					return; 
				// y step
				y1 = (err < dx ? 1 : 0);
				if (2 * err > dy) { 
					// x step
					x0 += sx;
					dx -= xy;
					err += dy += yy;
				}
				if (y1 != 0) { 
					// y step
					y0 += sy;
					dy -= xy;
					err += dx += xx;
				}
			} while (dy < dx); // gradient falls too much? 
		} // draw remaining part for straight or already hard curvature
		DrawLine(tex, x0, y0, x2, y2, col);
	}
	/// <summary>
	/// Middle point circle drawing algorithm
	/// </summary>
	/// <param name="tex">Texture</param>
	/// <param name="xm">Center position x</param>
	/// <param name="ym">Center position y</param>
	/// <param name="r">Radius</param>
	/// <param name="col">Line color</param>
	public static void drawCircle (Texture2D tex, int xm, int ym, int r, Color col)
	{
		// Walks one arc from (-r,0) and mirrors each point into all four quadrants; r is reused to
		// hold the previous error. r 1 plots the four neighbours of the centre, and r 0 plots only
		// the centre.
		int x = -r, y = 0, err = 2 - 2 * r;             /* bottom left to top right */
		do {
			tex.SetPixel (xm - x, ym + y, col); /*   I. Quadrant */
			tex.SetPixel (xm - y, ym - x, col); /*   II. Quadrant */
			tex.SetPixel (xm + x, ym - y, col); /*   III. Quadrant */
			tex.SetPixel (xm + y, ym + x, col); /*   IV. Quadrant */
			r = err;
			if (r <= y)
				err += ++y * 2 + 1; /* e_xy+e_y < 0 */
			if (r > x || err > y)
				err += ++x * 2 + 1; /* e_xy+e_x > 0 or no 2nd y-step */
		} while (x < 0);
	}
	/// <summary>
	/// Middle point circle drawing algorithm with fill
	/// </summary>
	/// <param name="tex">Texture</param>
	/// <param name="xm">Center position x</param>
	/// <param name="ym">Center position y</param>
	/// <param name="r">Radius</param>
	/// <param name="col">Line color</param>
	public static void drawFillCircle (Texture2D tex, int xm, int ym, int r, Color col)
	{
		// Half-open bounds and the strict < leave out the +r row and column. r 2 covers offsets
		// -2..1, and r 0 draws nothing.
		for (int i = -r; i < r; ++i)
			for (int j = -r; j < r; ++j)
				if (j * j + i * i < r * r) {
					tex.SetPixel (xm + j, ym + i, col);
				}
	}
	/// <summary>
	/// Draws the texture using alpha on other texture
	/// </summary>
	/// <param name="tex">First texture</param>
	/// <param name="texture">The other texture</param>
	/// <param name="x">The x position</param>
	/// <param name="y">The y position</param>
	public static void drawTexture (Texture2D tex, int x, int y, Texture2D drawTexture, bool rotateX = false, bool rotateY = false)
	{
		int drawTextureWidth = drawTexture.width;
		int drawTextureHeight = drawTexture.height;
		// Centres the stamp on (x,y) by integer halving, so width 4 covers x-2 to x+1. rotateX and
		// rotateY mirror the source.
		int minus_x = x - drawTextureWidth / 2;
		int minus_y = y - drawTextureHeight / 2;
		for (int i = 0; i < drawTextureWidth; ++i)
		for (int j = 0; j < drawTextureHeight; ++j) {
			int drawTexturePixelWidthPos = rotateX ? drawTextureWidth - 1 - i : i;
			int drawTexturePixelHeightPos = rotateY ? drawTextureHeight - 1 - j : j;
			Color colorPixel = drawTexture.GetPixel (drawTexturePixelWidthPos, drawTexturePixelHeightPos);
			float alpha = colorPixel.a;
			if (alpha > 0f) {
				int pos_x = minus_x + i;
				int pos_y = minus_y + j;
				Color resultColor = mergeColors (colorPixel, tex.GetPixel (pos_x, pos_y), alpha);
				tex.SetPixel (pos_x, pos_y, resultColor);
			}
		}
	}
	/// <summary>
	/// Merges the little image with the bigger image with colors
	/// </summary>
	/// <returns>The colors.</returns>
	/// <param name="colorOver">Color over.</param>
	/// <param name="colorOrigin">Color origin.</param>
	/// <param name="oldAlpha">Old alpha.</param>
	public static Color mergeColors (Color colorOver, Color colorOrigin, float alpha)
	{
		// Blends RGB only, forcing both alphas to 1 so alpha is not mixed, and keeps the
		// destination alpha. Red over blue with alpha 0.25 gives (0.25, 0, 0.75).
		float originalAlpha = colorOrigin.a;
		colorOver.a = 1f;
		colorOrigin.a = 1f;
		Color series = colorOver * alpha + colorOrigin * (1f - alpha);       // combine them first - http://stackoverflow.com/questions/3722307/is-there-a-stock-algorithm-for-interpolating-the-color-values-from-two-colors
		series.a = originalAlpha;
		return series;
	}
	/// <summary>
	/// Draws the texture baset on actual and last value
	/// </summary>
	/// <param name="tex">First texture</param>
	/// <param name="lastTextureX">Last x pos</param>
	/// <param name="newTextureX">Actual pos with alpha</param>
	/// <param name="drawTexture">The most height and more little texture</param>
	public static void drawTextureFromPos (Texture2D tex, int lastTextureX, int newTextureX, Texture2D drawTexture)
	{
		int drawTexHeight = drawTexture.height;
		//draw the texture from the bottom to top with x pos defines by newTextureNewX
		for (int i = lastTextureX; i <= newTextureX; ++i) {
			for (int j = 0; j < drawTexHeight; ++j) {
				Color colorPixel = drawTexture.GetPixel (i, j);
				float alpha = colorPixel.a;
				if (alpha > 0f) {
					tex.SetPixel (i, j, colorPixel);
				}
			}
		}
	}
	/// <summary>
	/// Draws the texture in position with other texture and brush
	/// </summary>
	/// <param name="tex">The default texture</param>
	/// <param name="x">Actual x position</param>
	/// <param name="y">Actual y position</param>
	/// <param name="drawTexture">The texture for draw</param>
	/// <param name="brush">Brush the brush for drawTexture</param>
	public static void drawTextureInPosWithBrush (Texture2D tex, int x, int y, Texture2D drawTexture, Texture2D brush)
	{
		int brushTextureWidth = brush.width;
		int brushTextureHeight = brush.height;
		int minus_x = x - brushTextureWidth / 2;
		int minus_y = y - brushTextureHeight / 2;
		for (int i = 0; i < brushTextureWidth; ++i)
		for (int j = 0; j < brushTextureHeight; ++j) {
			int pos_x = minus_x + i;
			int pos_y = minus_y + j;
			//the brush texture color with alpha
			Color colorBrullshTexture = brush.GetPixel (i, j);
			float alpha = colorBrullshTexture.a;
			//the drawTexture color with alpha
			Color colorDrawTexture = drawTexture.GetPixel (pos_x, pos_y);
			if (alpha > 0f && colorDrawTexture.a > 0f) {
				Color resultColor = mergeColors (colorDrawTexture, tex.GetPixel (pos_x, pos_y), alpha);
				tex.SetPixel (pos_x, pos_y, resultColor);
			}
		}
	}
	/// <summary>
	/// Draws the texture in position colors with other texture
	/// </summary>
	/// <param name="tex">The deafult texture</param>
	/// <param name="x">Actual x position</param>
	/// <param name="y">Actual y position</param>
	/// <param name="texPixels">The deafult texture colors</param>
	/// <param name="brushPixels">Brush the brush</param>
	/// <param name="drawTexturePixels">The texture for draw</param>
	/// <param name="brushWidth">Brush width</param>
	/// <param name="texWidth">Tex width</param>
	public static void drawTextureInPosColors (Texture2D tex, int x, int y, Color[] texPixels, Color[] overTexturePixels, int texWidth, int overTexWidth, bool rotateX = false, bool rotateY = false)
	{
		// Heights come from array length divided by width, so each array must hold whole rows.
		int overTexHeight = overTexturePixels.Length / overTexWidth;
		int texHeight = texPixels.Length / texWidth;
		int minus_x = x - overTexWidth / 2;
		int minus_y = y - overTexHeight / 2;
		//set default values since we will must not go out of tex range
		int lowI = 0;
		int lowJ = 0;
		int topI = overTexWidth;
		int topJ = overTexHeight;
		// left corner is out of range of original texture
		if (minus_x < 0) {
			//lower i value
			lowI -= minus_x;
			topI += minus_x;
			minus_x = 0;
		}
		if (minus_y < 0) {
			//lower j value
			lowJ -= minus_y;
			topJ += minus_y;
			minus_y = 0;
		}
		// right side must be repositioned
		if (minus_x + topI > texWidth) {
			topI = texWidth - minus_x;
		}
		// top side
		if (minus_y + topJ > texHeight) {
			topJ = texHeight - minus_y;
		}
		for (int i = 0; i < topI; ++i)
		for (int j = 0; j < topJ; ++j) {
			//value for rotating pictures
			int tmp_i = lowI + i;
			int tmp_j = lowJ + j;
			// Mirroring uses the unclipped stamp coordinate, so clipping keeps the correct source
			// pixels.
			int reverseI = rotateX ? overTexWidth - 1 - tmp_i : tmp_i;
			int reverseJ = rotateY ? overTexHeight - 1 - tmp_j : tmp_j;
			int pos_x = minus_x + i;
			int pos_y = minus_y + j;
			//the brush texture color with alpha
			Color colorBrush = overTexturePixels [reverseJ * overTexWidth + reverseI];
			//draw only needed pixels
			float alpha = colorBrush.a;
			if (alpha > 0f) {
				texPixels [pos_y * texWidth + pos_x] = mergeColors (colorBrush, texPixels [pos_y * texWidth + pos_x], alpha);
				tex.SetPixel (pos_x, pos_y, texPixels [pos_y * texWidth + pos_x]);
			}
		}
	}
	/// <summary>
	/// Draws the texture in position colors wit brush
	/// </summary>
	/// <param name="tex">The deafult texture</param>
	/// <param name="x">Actual x position</param>
	/// <param name="y">Actual y position</param>
	/// <param name="texPixels">The deafult texture pixels</param>
	/// <param name="brushPixels">The brush pixels</param>
	/// <param name="drawTexturePixels">The textureForDraw pixels</param>
	/// <param name="brushWidth">Brush texture width</param>
	/// <param name="texWidth">The texture width</param>
	public static void drawTextureInPosWithBrushColors (Texture2D tex, int x, int y, Color[] texPixels, Color[] brushPixels, Color[] drawTexturePixels, int brushWidth, int texWidth)
	{
		int brushHeight = brushPixels.Length / brushWidth;
		int texHeight = texPixels.Length / texWidth;
		int minus_x = x - brushWidth / 2;
		int minus_y = y - brushHeight / 2;
		//set default values since we will must not go out of tex range
		int lowI = 0;
		int lowJ = 0;
		int topI = brushWidth;
		int topJ = brushHeight;
		// left corner is out of range of original texture
		if (minus_x < 0) {
			//lower i value
			lowI -= minus_x;
			topI += minus_x;
			minus_x = 0;
		}
		if (minus_y < 0) {
			//lower j value
			lowJ -= minus_y;
			topJ += minus_y;
			minus_y = 0;
		}
		// right side must be repositioned
		if (minus_x + topI > texWidth) {
			topI = texWidth - minus_x;
		}
		// top side
		if (minus_y + topJ > texHeight) {
			topJ = texHeight - minus_y;
		}
		for (int i = 0; i < topI; ++i)
		for (int j = 0; j < topJ; ++j) {
			int posIjustBrush = lowI + i;
			int posJjustBrush = lowJ + j;
				
			int pos_x = minus_x + i;
			int pos_y = minus_y + j;
				
			// use the brush colors
			Color colorBrush = brushPixels [posJjustBrush * brushWidth + posIjustBrush];
			float alpha = colorBrush.a;
				
			// use the drawTexture taking into account whole texture position not just part of the brush
			int drawTexturePos = pos_y * texWidth + pos_x;
			Color colorDrawTexture = drawTexturePixels [drawTexturePos];
				
			//draw only needed pixels
			if (alpha > 0 && colorDrawTexture.a > 0f) {
				texPixels [pos_y * texWidth + pos_x] = mergeColors (colorDrawTexture, texPixels [drawTexturePos], alpha);
				tex.SetPixel (pos_x, pos_y, texPixels [drawTexturePos]);
			}
		}
	}
	/// <summary>
	/// Draws the texture in position colors wit brush
	/// </summary>
	/// <param name="tex">The deafult texture</param>
	/// <param name="x">Actual x position</param>
	/// <param name="y">Actual y position</param>
	/// <param name="texPixels">The deafult texture pixels</param>
	/// <param name="brushPixels">The brush pixels</param>
	/// <param name="drawTexturePixels">The textureForDraw pixels</param>
	/// <param name="brushWidth">Brush texture width</param>
	/// <param name="texWidth">The texture width</param>
	public static void drawColorInPosWithBrushColors (Texture2D tex, int x, int y, Color[] texPixels, Color[] brushPixels,  Color drawColor, int brushWidth, int texWidth, float[] _maskAlphas)
	{
		int brushHeight = brushPixels.Length / brushWidth;
		int texHeight = texPixels.Length / texWidth;
		int minus_x = x - brushWidth / 2;
		int minus_y = y - brushHeight / 2;
		//set default values since we will must not go out of tex range
		int lowI = 0;
		int lowJ = 0;
		int topI = brushWidth;
		int topJ = brushHeight;
		// left corner is out of range of original texture
		if (minus_x < 0) {
			//lower i value
			lowI -= minus_x;
			topI += minus_x;
			minus_x = 0;
		}
		if (minus_y < 0) {
			//lower j value
			lowJ -= minus_y;
			topJ += minus_y;
			minus_y = 0;
		}
		// right side must be repositioned
		if (minus_x + topI > texWidth) {
			topI = texWidth - minus_x;
		}
		// top side
		if (minus_y + topJ > texHeight) {
			topJ = texHeight - minus_y;
		}
		for (int i = 0; i < topI; ++i)
			for (int j = 0; j < topJ; ++j) {
				int posIjustBrush = lowI + i;
				int posJjustBrush = lowJ + j;
				
				int pos_x = minus_x + i;
				int pos_y = minus_y + j;
				
				// use the brush colors
				Color colorBrush = brushPixels [posJjustBrush * brushWidth + posIjustBrush];
				float alpha = colorBrush.a;
				
				// use the drawTexture taking into account whole texture position not just part of the brush
				int drawTexturePos = pos_y * texWidth + pos_x;
				
				//draw only needed pixels
				if (alpha > 0 && _maskAlphas[drawTexturePos] < alpha) {
					//set the maximal alpha value from all brushes to deafult texture
					_maskAlphas[drawTexturePos] = alpha;
					//work with only max alpha for drawing
					Color result = mergeColors (drawColor, texPixels [drawTexturePos], alpha);
					tex.SetPixel (pos_x, pos_y, result);
				}
			}
	}

	/// <summary>
	/// Draws the color area in position colors
	/// </summary>
	/// <param name="tex">The default texture</param>
	/// <param name="x">The x position</param>
	/// <param name="y">The y position</param>
	/// <param name="overTextureSize">The texture size</param>
	/// <param name="texPixels">The texture pixels</param>
	/// <param name="overTextureColor">The overtexture color</param>
	/// <param name="texWidth">The width of texture</param>
	public static void drawColorAreaInPosColors (Texture2D tex, int x, int y, int overTextureSize,  Color[] texPixels, Color overTextureColor, int texWidth)
	{
		int texHeight = texPixels.Length / texWidth;
		int minus_x = x - overTextureSize / 2;
		int minus_y = y - overTextureSize / 2;
		//set default values since we will must not go out of tex range
		int lowI = 0;
		int lowJ = 0;
		int topI = overTextureSize;
		int topJ = overTextureSize;
	
		// left corner is out of range of original texture
		if (minus_x < 0) {
			//lower i value
			lowI -= minus_x;
			topI += minus_x;
			minus_x = 0;
		}
		if (minus_y < 0) {
			//lower j value
			lowJ -= minus_y;
			topJ += minus_y;
			minus_y = 0;
		}
		// right side must be repositioned
		if (minus_x + topI > texWidth) {
			topI = texWidth - minus_x;
		}
		// top side
		if (minus_y + topJ > texHeight) {
			topJ = texHeight - minus_y;
		}
		for (int i = 0; i < topI; ++i)
		for (int j = 0; j < topJ; ++j) {
			int pos_x = minus_x + i;
			int pos_y = minus_y + j;
			//don't draw pixels with same color again
			int actualPixelPos = pos_y * texWidth + pos_x;
			// Skips pixels already holding the colour. tex may be null to update only the array.
			if (overTextureColor != texPixels [actualPixelPos]) {
				texPixels [actualPixelPos] = overTextureColor;
				if(tex != null)
				{
					tex.SetPixel (pos_x, pos_y, texPixels [actualPixelPos]);
				}
			}
		}
	}
	/// <summary>
	/// Resizes the texture. 
	/// Filter mode: ImageFilterMode.Nearest, ImageFilterMode.Biliner, ImageFilterMode.Average
	/// </summary>
	/// <returns>The texture.</returns>
	/// <param name="pSource">P source.</param>
	/// <param name="pFilterMode">P filter mode.</param>
	/// <param name="pScale">P scale.</param>
	public static Color[] ResizeTexture (Color[] pSource, int originalWidth, int originalHeight, ImageFilterMode pFilterMode, float pScale)
	{
		int i;
		Color[] src = pSource; 
		Vector2 sourceSize = new Vector2 (originalWidth, originalHeight);
		//*** Fill Destination Array
		float width = Mathf.RoundToInt (originalWidth * pScale);
		float height = Mathf.RoundToInt (originalHeight * pScale);
		Texture2D result = new Texture2D ((int)width, (int)height, TextureFormat.RGBA32, false);
		int len = (int)width * (int)height;
		Color[] pDest = new Color[len];
		// Source pixels per destination pixel; Average uses it as its window. A ratio of 2
		// averages about one pixel on each side.
		Vector2 ratio = new Vector2 (sourceSize.x / width, sourceSize.y / height);
		Vector2 px = new Vector2 ();
		for (i = 0; i < len; i++) {
			float x = (i % width);
			// Float division, so Floor is needed to get the row.
			float y = Mathf.Floor (i / width);
			// Handling ImageFilterModes
			px.x = (x / width) * sourceSize.x;
			px.y = (y / height) * sourceSize.y;
			switch (pFilterMode) {
			case ImageFilterMode.Nearest:
				{
					px.x = Mathf.Min (Mathf.Round (px.x), sourceSize.x - 1);
					px.y = Mathf.Min (Mathf.Round (px.y), sourceSize.y - 1);
					int sourcePointer = (int)((px.y * sourceSize.x) + px.x);
					pDest [i] = src [sourcePointer];
					break;
				}
			case ImageFilterMode.Biliner:
				{
					// fx and fy are the fractional parts that weight the four neighbouring source
					// pixels.
					float fx = px.x - Mathf.Floor (px.x);
					float fy = px.y - Mathf.Floor (px.y);
					int floorPointer = (int)(Mathf.Floor (px.y) * sourceSize.x + Mathf.Floor (px.x));
					int floorCeilPointer = (int)(Mathf.Floor (px.y) * sourceSize.x + Mathf.Min (Mathf.Ceil (px.x), sourceSize.x - 1));
					int ceilFloorPointer = (int)(Mathf.Min (Mathf.Ceil (px.y), sourceSize.y - 1) * sourceSize.x + Mathf.Floor (px.x));
					int ceilPointer = (int)(Mathf.Min (Mathf.Ceil (px.y), sourceSize.y - 1) * sourceSize.x + Mathf.Min (Mathf.Ceil (px.x), sourceSize.x - 1));
					pDest [i] = Color.Lerp (Color.Lerp (src [floorPointer], src [floorCeilPointer], fx), Color.Lerp (src [ceilFloorPointer], src [ceilPointer], fx), fy);
					break;
				}
			case ImageFilterMode.Average:
				{
					// The window is clamped to the source range, and numpixel counts the samples
					// taken. The outer loop runs over rows and the inner over columns.
					int x_Left = (int)Mathf.Max (Mathf.Floor (px.x - (ratio.x * 0.5f)), 0);
					int x_Right = (int)Mathf.Min (Mathf.Ceil (px.x + (ratio.x * 0.5f)), sourceSize.x);
					int y_Up = (int)Mathf.Max (Mathf.Floor (px.y - (ratio.y * 0.5f)), 0); 
					int y_Down = (int)Mathf.Min (Mathf.Ceil (px.y + (ratio.y * 0.5f)), sourceSize.y); 
					Vector4 Boundaries = new Vector4 ();
					Color pixel = new Color ();
					float numpixel = 0;
					for (int xDens = y_Up; xDens < y_Down; xDens++) {
						for (int yDens = x_Left; yDens < x_Right; yDens++) {
							pixel += src [(int)(xDens * sourceSize.x + yDens)];
							numpixel++;
						}
					}
					pDest [i] = pixel / numpixel;
				}
				break;
			}
		}
		result.SetPixels (pDest);
		result.Apply ();
		Object.DestroyImmediate (result);
		return pDest;
	}
}
