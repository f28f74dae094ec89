/*
 * Handles touch gestures on an ImageView that shows a crop of a source bitmap. rect is the crop in
 * source pixels, and it is drawn scaled onto bmp, which is the same size as the source. Pinch,
 * double-tap and one-finger drag each adjust rect and redraw. MoveLayout turns long horizontal
 * swipes into changes of a layout code. Basics must run first, because it loads Source and
 * allocates bmp.
 */
using Android.Graphics;
using Android.Widget;

public class Gesturing
{
	private readonly float[] P1 = new float[2];
	private readonly float[] P2 = new float[2];
	private readonly int[] IvCoord = new int[2];
	private readonly int[] coord = new int[2];
	public int sensitivity = 10;

	public int xPrev = -1;
	public int yPrev = -1;

	public Rect rect = new Rect();

	public const byte DBC_delay = 10;

	/// <summary>
	/// Zoom step per pinch event, split between width and height in proportion to the image's
	/// sides.
	/// </summary>
	public int perc = 40;

	public int prevX = -1;
	public int prevY = -1;

	public const byte delay = 5;
	private int lastNum;
	private bool pinchOutside;

	public int DrevX = -1;
	public int DrevY = -1;

	public global::Android.Content.Res.Resources resourc;
	private Bitmap Source;

	private Bitmap bmp;
	private int xS;
	private int yS;

	/// <summary>
	/// Set when a drag starts outside the view; while true, ImgMoving ignores moves.
	/// </summary>
	public bool twice;

	/// <summary>
	/// Pixels trimmed from each side of the crop; 0 means no zoom, and Source.Width/4 (Height/4) is
	/// the 2× limit.
	/// </summary>
	private float diffw;
	private float diffh;

	private const float Img_partial = 4;

	/// <summary>
	/// Resets the zoom state.
	/// </summary>
	public void Init()
	{
		P1[0] = 0;
		P1[1] = 0;
		P2[0] = 0;
		P2[1] = 0;
		xS = 0;
		yS = 0;
		pinchOutside = false;
	}

	public bool once;

	/// <summary>
	/// Main function for Image Zooming. Parameters of
	/// points are Locations of pointers. If pointsNumber is equal
	/// to 2 image is zooming else it Initialize. 
	/// </summary>
	/// <param name="p1">first points location</param>
	/// <param name="p2">second points location</param>
	/// <param name="pntNum">Pointers number</param>
	public void Zooming(float[] p1, float[] p2, int pntNum, ref ImageView iv)
	{
		// Leaving a two-finger gesture clears the stored points, so the next pinch records a fresh
		// anchor.
		if (pntNum != 2)
		{
			if (lastNum == 2)
			{
				Init();
				lastNum = pntNum;
			}
			return;
		}
		iv.GetLocationOnScreen(IvCoord);

		lastNum = pntNum;

		#region meat

		float lenP1P2, lenP1P2x, lenP1P2y, lenX, lenY;

		// All four stored coordinates equal (zero after Init) marks the first event of a pinch. It
		// stores the points and the anchor xS, yS, which is the midpoint mapped into source
		// pixels. When the image is already zoomed, the midpoint is first mapped through the
		// current crop.
		if (P1[0] == P1[1] && P1[1] == P2[0] && P2[0] == P2[1])
		{
			P1[0] = p1[0]; P1[1] = p1[1]; P2[0] = p2[0]; P2[1] = p2[1];

			xS = (int)((p1[0] + p2[0]) / 2f);
			yS = (int)((p1[1] + p2[1]) / 2f);
			// A pinch whose midpoint lies outside the view sets pinchOutside, which blocks
			// ModifyImage until the next Init.
			if (xS < IvCoord[0] || xS > IvCoord[0] + iv.Width ||
				yS < IvCoord[1] || yS > IvCoord[1] + iv.Height)
			{
				pinchOutside = true;
				return;
			}
			xS -= IvCoord[0];
			yS -= IvCoord[1];

			if (rect.Width() != 0)
			{
				int leftCoord = (int)(rect.Left * iv.Width / (float)Source.Width);
				int upperCoord = (int)(rect.Top * iv.Height / (float)Source.Height);
				xS = (int)(xS * (rect.Width() / (float)Source.Width));
				yS = (int)(yS * (rect.Height() / (float)Source.Height));
				xS += leftCoord; yS += upperCoord;
			}
			xS = (int)(xS * (float)Source.Width / iv.Width);
			yS = (int)(yS * (float)Source.Height / iv.Height);
			return;
		}
		else
		{
			lenP1P2x = AbsVal(P1[0] - P2[0]);
			lenP1P2y = AbsVal(P1[1] - P2[1]);
			lenX = AbsVal(p1[0] - p2[0]);
			lenY = AbsVal(p1[1] - p2[1]);
		}

		// Changes below sensitivity pixels on both axes are ignored, and the old points are kept
		// so that small moves can add up.
		if (AbsVal(lenX - lenP1P2x) < sensitivity && AbsVal(lenY - lenP1P2y) < sensitivity)
		{
			return;
		}
		lenP1P2 = lenP1P2x + lenP1P2y; lenX += lenY;

		// The summed spans are compared: a larger new span (lenX) zooms in and a smaller one zooms
		// out.
		if (pinchOutside == false) ModifyImage(ref iv, (int)(lenX), (int)(lenP1P2));

		P1[0] = p1[0]; P1[1] = p1[1]; P2[0] = p2[0]; P2[1] = p2[1];
		#endregion
	}

	/// <summary>
	/// Return abs value from <paramref name="x"/>.
	/// </summary>
	/// <param name="x">input number</param>
	/// <returns>absolute value</returns>
	private float AbsVal(float x)
	{
		if (x < 0) return (x * (-1));
		else return (x);
	}


	/// <summary>
	/// Moving image by coordination from 
	/// Up finger of one finger.
	/// </summary>
	/// <param name="iv">target imageview</param>
	/// <param name="PntNum">points finger number</param>
	/// <param name="x">x coordination</param>
	/// <param name="y">y coordination</param>
	public void ImgMoving(ref ImageView iv, int PntNum, int x, int y)
	{
		if (PntNum != 1)
		{
			xPrev = -1; yPrev = -1;
			return;
		}
		if (xPrev == -1)
		{
			xPrev = x;
			yPrev = y;

			iv.GetLocationOnScreen(coord);
			if (x < coord[0] || x > coord[0] + iv.Width ||
					y < coord[1] || y > coord[1] + iv.Height)
			{
				twice = true;
			}
		}
		if (twice) return;
		#region meat
		// The crop moves opposite to the finger, by the same number of pixels. It is then shifted,
		// not resized, back inside the source.
		if (xPrev - x != 0)
		{
			rect.Left -= x - xPrev;
			rect.Right -= x - xPrev;
		}
		if (yPrev - y != 0)
		{
			rect.Top -= y - yPrev;
			rect.Bottom -= y - yPrev;
		}

		if (rect.Left < 0)
		{
			rect.Right += -rect.Left;
			rect.Left += -rect.Left;
		}

		if (rect.Top < 0)
		{
			rect.Bottom += -rect.Top;
			rect.Top += -rect.Top;
		}

		if (rect.Right > Source.Width)
		{
			rect.Left += Source.Width - rect.Right;
			rect.Right += Source.Width - rect.Right;
		}

		if (rect.Bottom > Source.Height)
		{
			rect.Top += Source.Height - rect.Bottom;
			rect.Bottom += Source.Height - rect.Bottom;
		}

		DrawBmpOnIv(ref iv);
		#endregion
		xPrev = x;
		yPrev = y;
	}

	/// <summary>
	/// Main parameters. 
	/// Id - resource id of the image.
	/// </summary>
	public void Basics(int Id)
	{
		// Disposing fails harmlessly on the first call, when no bitmaps exist yet.
		try
		{
			Source.Dispose(); bmp.Dispose();
		}
		catch {; }
		Source = BitmapFactory.DecodeResource(resourc, Id);
		bmp = Bitmap.CreateBitmap(Source.Width, Source.Height, Bitmap.Config.Rgb565);
		rect.Left = 0; rect.Top = 0; rect.Right = Source.Width; rect.Bottom = Source.Height;
		diffw = 0;
		diffh = 0;
	}

	public void Disposity()
	{
		Source.Dispose();
	}

	private void ModifyImage(ref ImageView iv, int wpm, int hpm)
	{
		Paint p = new Paint();
		Canvas c = new Canvas(bmp);
		#region meat

		// A degenerate crop is reset to the full image.
		if (rect.Left == 0 && rect.Right == 0 || rect.Top == 0 && rect.Bottom == 0)
		{
			rect.Left = 0; rect.Top = 0; rect.Right = Source.Width; rect.Bottom = Source.Height;
		}

		#region zoom

		int lenX = Source.Width;
		int lenY = Source.Height;

		// Example: a 1000×500 source with perc 40 spreading apart gives diffw +26.67 and diffh
		// +13.33, clamped to 250 and 125.
		if (wpm != hpm)
		{
			if (wpm > hpm) diffw += (perc * (Source.Width / (float)(Source.Height + Source.Width)));
			else diffw -= (perc * (Source.Width / (float)(Source.Height + Source.Width)));
		}

		if (wpm != hpm)
		{
			if (wpm > hpm) diffh += (perc * (Source.Height / (float)(Source.Height + Source.Width)));
			else diffh -= (perc * (Source.Height / (float)(Source.Height + Source.Width)));
		}

		if (diffw < 0) diffw = 0;
		if (diffw > Source.Width / Img_partial) diffw = (int)(Source.Width / Img_partial);
		if (diffh < 0) diffh = 0;
		if (diffh > Source.Height / Img_partial) diffh = (int)(Source.Height / Img_partial);

		// The crop is centred on the anchor and then shifted back inside. Example: W=1000, xS=100,
		// diffw=250 gives −150..350, which becomes 0..500.
		rect.Left = xS - lenX / 2 + (int)diffw;
		rect.Top = yS - lenY / 2 + (int)diffh;
		rect.Right = xS + lenX / 2 - (int)diffw;
		rect.Bottom = yS + lenY / 2 - (int)diffh;

		if (rect.Left < 0) { rect.Right += -rect.Left; rect.Left = 0; }
		if (rect.Right > Source.Width) { rect.Left += -(rect.Right - Source.Width); rect.Right = Source.Width; }
		if (rect.Top < 0) { rect.Bottom += -rect.Top; rect.Top = 0; }
		if (rect.Bottom > Source.Height) { rect.Top += -(rect.Bottom - Source.Height); rect.Bottom = Source.Height; }
		#endregion zoom

		Rect iDim = new Rect(0, 0, bmp.Width, bmp.Height);

		c.DrawBitmap(Source, rect, iDim, p);
		iv.Drawable.Dispose();
		iv.SetImageBitmap(bmp);
		p.Dispose(); c.Dispose();
		#endregion

	}

	/// <summary>
	/// A first touch only records its position. With layout 192, a drag that starts in the view and
	/// can pan the zoomed image sets once; that counts as consumed, so no layout change follows.
	/// MvTest limits this test to one time.
	/// </summary>
	public void MoveLayout(ImageView iv, int x, int y, int PntNum, ref byte layout)
	{
		if (PntNum != 1) return;
		if (prevX == -1)
		{
			prevX = x;
			prevY = y;
			return;
		}
		if (layout == 192)
		{
			if (prevX > coord[0] && prevX < coord[0] + iv.Width &&
					prevY > coord[1] && prevY < coord[1] + iv.Height && !MvTest)
			{
				MvTest = true;
				if (prevX < x && rect.Left > 0)
				{
					once = true;
				}
				if (prevX > x && rect.Right < Source.Width)
				{
					once = true;
				}
				if (prevY < y && rect.Top > 0)
				{
					once = true;
				}
				if (prevY > y && rect.Bottom < Source.Height)
				{
					once = true;
				}
			}
			else { MvTest = true; }
		}
		if (once) return;
		// A swipe of more than 200 px changes the layout code. Left: first take away a third when
		// the code is divisible by 3, then multiply by 4 if it is under 128 (3 → 2 → 8). Right:
		// divide by 4 if it is over 3 (192 → 128 → 32).
		if (prevX - x > 200)
		{
			if (layout < 128)
			{
				if (layout % 3 == 0)
					layout -= (byte)(layout / 3);
				layout *= 4;
			}
			once = true; return;
		}
		if (x - prevX > 200)
		{
			if (layout > 3)
			{
				if (layout % 3 == 0)
					layout -= (byte)(layout / 3);
				layout /= 4;
			}
			once = true;
		}
	}

	public bool MvTest;

	private void DrawBmpOnIv(ref ImageView iv)
	{
		Paint p = new Paint();
		Canvas c = new Canvas(bmp);
		Rect iDim = new Rect(0, 0, bmp.Width, bmp.Height);
		c.DrawBitmap(Source, rect, iDim, p);
		iv.SetImageBitmap(bmp);
		p.Dispose(); c.Dispose();
	}


	/// <summary>
	/// A movement history (HistCnt &gt; 0) cancels the pending tap. Both Bridge counters must have
	/// run up, and a second tap within 50 px toggles the zoom. Unzoomed, it zooms to the 2× maximum
	/// at the tap; otherwise it returns to the full image.
	/// </summary>
	public void DoubleClick(ref ImageView iv, int x, int y, int HistCnt)
	{
		if (HistCnt > 0)
		{
			DrevX = -1; DrevY = -1;
			return;
		}
		if (Bridge.Delay < Gesturing.delay) return;
		iv.GetLocationOnScreen(coord);
		if (x < coord[0] || x > coord[0] + iv.Width ||
				y < coord[1] || y > coord[1] + iv.Height) return;
		if (Bridge.DoubleClick < 3) return;
		if (DrevX == -1)
		{
			DrevX = x;
			DrevY = y;
			Bridge.DoubleClick = 0;
			return;
		}
		else
		{
			// A second event at the same exact point is ignored rather than taken as the second
			// tap.
			if (DrevX == x && DrevY == y) return;
			if (AbsVal(DrevX - x) < 50 && AbsVal(DrevY - y) < 50)
			{
				if (rect.Left == 0 && rect.Right == Source.Width)
				{
					diffw = Source.Width / Img_partial; diffh = Source.Height / Img_partial;
					xS = x; yS = y;
					xS -= coord[0];
					yS -= coord[1];
					xS = (int)(xS * (float)Source.Width / iv.Width);
					yS = (int)(yS * (float)Source.Height / iv.Height);
					// Passing equal spans leaves diffw/diffh as set here; the counters are then
					// reset so that a new double-tap must wait.
					ModifyImage(ref iv, 0, 0);
					Bridge.DoubleClick = DBC_delay;
					Bridge.Delay = 0;
				}
				else
				{
					xS = Source.Width / 2; yS = Source.Height / 2;
					diffw = 0;
					diffh = 0;
					ModifyImage(ref iv, 0, 0);
					Bridge.DoubleClick = DBC_delay;
					Bridge.Delay = 0;
				}
			}
		}
	}

}
