/*
 * Provides static drawing helpers and a shared color palette for painting skinned controls. One
 * flag, UsingCustomColors, chooses between a palette built from system colors and a fixed grey
 * palette. The Colors getter builds the palette lazily on first use and caches it, and changing
 * the flag drops the cache so the next access rebuilds it. DrawEdge maps a combination of
 * DrawEdgeFlags onto palette colors for an outer and an optional inner one-pixel ring plus an
 * optional fill, and the edit-frame and older button helpers call it with fixed flag sets. The
 * newer DrawButtonEdge instead fills a rounded path from MakeRoundedRect with a two-band gradient
 * brush from CreateGlassBrush.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins
{
	public class Skins
	{
		/// <summary>
		/// The global switch read by Colors and by controls' UsingCustomColors; change it through
		/// the property so the cached palette is cleared.
		/// </summary>
		static bool m_CustomColors=false;
		/// <summary>
		/// Cached palette; null means the next Colors read rebuilds it from m_CustomColors.
		/// </summary>
		static SkinColors m_Colors = null;

		public static SkinColors Colors
		{
			get
			{
				// The palette choice is made from the flag at the moment of the first read after a
				// reset, not when the flag is set.
				if (m_Colors==null)
				{
					m_Colors = new SkinColors();
					if (m_CustomColors)
						SetupDefaultColorsSony(m_Colors);
					else
						SetupDefaultColorsClassic(m_Colors);
				}
				return m_Colors;
			}
			// An assigned palette replaces the cache until UsingCustomColors is next set, which
			// discards it; assigning null makes the next read build a default.
			set	{m_Colors = value;}
		}

		public static void SetupDefaultColors(SkinColors colors)
		{
			// The three-argument FromArgb makes every entry fully opaque; the Colors getter builds
			// its cache with the two setups below, so these values apply only where a caller
			// passes a palette to this method.
			colors.ButtonFace = Color.FromArgb(0xff, 0x00, 0x80);
			colors.ButtonShadow = Color.FromArgb(0xca, 0x00, 0x65);
			colors.ButtonHighlight = Color.FromArgb(0xff, 0x7d, 0xbe);
			colors.ButtonText = Color.FromArgb(0x91, 0x00, 0x48);
			colors.ControlLight = Color.FromArgb(0xee, 0x00, 0x77);
			colors.ControlDarkDark = Color.FromArgb(0x91, 0x00, 0x48);
			colors.ControlDark = Color.FromArgb(0xca, 0x00, 0x65);
			colors.ControlLightLight = Color.FromArgb(0xff, 0x00, 0x80);
			colors.GrayText = Color.FromArgb(0x5c, 0x5c, 0x5c);
			colors.Highlight = Color.FromArgb(0xff, 0x80, 0xca);
			colors.HighlightText = Color.FromArgb(0xff, 0xff, 0xff);
			colors.MenuBackground = Color.FromArgb(0xff, 0x00, 0x80);
			colors.MenuText = Color.FromArgb(0x91, 0x00, 0x48);
			colors.WindowBackground = Color.FromArgb(0xff, 0x7d, 0xbe);
			colors.WindowText = Color.FromArgb(0x91, 0x00, 0x48);
		}
		public static void SetupDefaultColorsClassic(SkinColors colors)
		{
			// Known system colors, so this palette follows the Windows color scheme; ButtonText is
			// taken from ControlText.
			colors.ButtonFace = Color.FromKnownColor(KnownColor.ButtonFace);
			colors.ButtonShadow = Color.FromKnownColor(KnownColor.ButtonShadow);
			colors.ButtonHighlight = Color.FromKnownColor(KnownColor.ButtonHighlight);
			colors.ButtonText = Color.FromKnownColor(KnownColor.ControlText);
			colors.ControlLight = Color.FromKnownColor(KnownColor.ControlLight);
			colors.ControlLightLight = Color.FromKnownColor(KnownColor.ControlLightLight);
			colors.ControlDarkDark = Color.FromKnownColor(KnownColor.ControlDarkDark);
			colors.ControlDark = Color.FromKnownColor(KnownColor.ControlDark);
			colors.GrayText = Color.FromKnownColor(KnownColor.GrayText);
			colors.Highlight = Color.FromKnownColor(KnownColor.Highlight);
			colors.HighlightText = Color.FromKnownColor(KnownColor.HighlightText);
			colors.MenuBackground = Color.FromKnownColor(KnownColor.Menu);
			colors.MenuText = Color.FromKnownColor(KnownColor.MenuText);
			colors.WindowBackground = Color.FromKnownColor(KnownColor.Window);
			colors.WindowText = Color.FromKnownColor(KnownColor.WindowText);
		}

		public static void SetupDefaultColorsSony(SkinColors colors)
		{
			// Packed ARGB literals above int.MaxValue need the unchecked cast; the leading 0xff
			// byte makes each color opaque.
			colors.ButtonFace = Color.FromArgb(unchecked((int)0xff888888));
			colors.ButtonShadow = Color.FromArgb(unchecked((int)0xff696969));
			colors.ButtonHighlight = Color.FromArgb(unchecked((int)0xffababab));
			colors.ButtonText = Color.FromArgb(unchecked((int)0xff000000));
			colors.ControlLight = Color.FromArgb(unchecked((int)0xff1c1c1c));
			colors.ControlLightLight = Color.FromArgb(unchecked((int)0xffababab));
			colors.ControlDarkDark = Color.FromArgb(unchecked((int)0xff696969));
			colors.ControlDark = Color.FromArgb(unchecked((int)0xff696969));
			colors.GrayText = Color.FromArgb(unchecked((int)0xff585858));
			colors.Highlight = Color.FromArgb(unchecked((int)0xff7bb5fe));
			colors.HighlightText = Color.FromArgb(unchecked((int)0xffffffff));
			colors.MenuBackground = Color.FromArgb(unchecked((int)0xff888888));
			colors.MenuText = Color.FromArgb(unchecked((int)0xff191919));
			colors.WindowBackground = Color.FromArgb(unchecked((int)0xff999999));
			colors.WindowText = Color.FromArgb(unchecked((int)0xff191919));
		}

		/// <summary>
		/// Gets or sets a value indicating whether we are using custom coloring.  False indicates the use of system defaults.
		/// </summary>
		public static bool UsingCustomColors
		{
			get	{return m_CustomColors;}
			set
			{
				// Clearing m_Colors makes the Colors getter rebuild from the new setting,
				// discarding any palette assigned through Colors.
				m_CustomColors=value;
				m_Colors=null;
			}
		}

		/// <summary>
		/// Returns true if a flag is set within another flag.
		/// </summary>
		/// <param name="flags">Flags to test</param>
		/// <param name="flagsset">Flag set to test against</param>
		/// <returns>True if one or more of the flags in flag set are found in the flags</returns>
		public static bool IsDrawEdgeFlagSet(DrawEdgeFlags flags,DrawEdgeFlags flagsset)
		{
			// Tests for any overlap, not all bits: with flagsset = Rect, flags holding only Top
			// still returns true.
			return ((flags&flagsset)!=0);
		}
		/// <summary>
		/// Draw an edge.
		/// </summary>
		/// <param name="g">Graphics object</param>
		/// <param name="r">Rectangle to draw around</param>
		/// <param name="flags">Edge flags</param>
		public static void DrawEdge(Graphics g, Rectangle r, Skins.DrawEdgeFlags flags)
		{
			// Passes ButtonFace as the fill color, which is used only when flags include Fill.
			DrawEdge(g,r,flags,Colors.ButtonFace);
		}
		/// <summary>
		/// Draw an edge.
		/// </summary>
		/// <param name="g">Graphics object</param>
		/// <param name="r">Rectangle to draw around</param>
		/// <param name="flags">Edge flags</param>
		/// <param name="fillColor">Color being filled.  Used for Mono/Flat drawing</param>
		public static void DrawEdge(Graphics g, Rectangle r, Skins.DrawEdgeFlags flags, Color fillColor)
		{
			// Top paints the outer ring's left and top lines and Left its right and bottom lines;
			// Right and Bottom do the same for the inner ring one pixel inside. Black remains for
			// any role a branch leaves unset.
			Color Outer_Light=Colors.ButtonHighlight;
			Color Outer_Dark=Colors.ButtonShadow;
			Color Inner_Light=Colors.ControlLight;
			Color Inner_Dark=Colors.ControlDarkDark;
			Color Fill_Color=fillColor;

			Color Top=Color.Black;
			Color Left=Color.Black;
			Color Bottom=Color.Black;
			Color Right=Color.Black;
			bool inner=false;
			bool outer=true;
			bool soft=IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Soft);

			// Outer styles are tested first and RaisedOuter wins over SunkenOuter; an inner style
			// colors the inner ring only when an outer style is also present, and Soft swaps which
			// palette entry some sides use.
			if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.RaisedOuter))
			{
				Top=soft?Outer_Light:Inner_Light;
				Left=Inner_Dark;
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.RasiedInner))
				{
					Right=soft?Inner_Light:Outer_Light;
					Bottom=Outer_Dark;
					inner=true;
				}
				else
					if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.SunkenInner))
				{
					Right=soft?Outer_Dark:Inner_Dark;
					Bottom=Inner_Light;
					inner=true;
				}
			}
			else
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.SunkenOuter))
			{
				Top=soft?Inner_Dark:Outer_Dark;
				Left=Outer_Light;
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.RasiedInner))
				{
					Right=soft?Inner_Light:Outer_Light;
					Bottom=Outer_Dark;
					inner=true;
				}
				else
					if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.SunkenInner))
				{
					Right=soft?Outer_Dark:Inner_Dark;
					Bottom=Inner_Light;
					inner=true;
				}
			}
			else
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.RasiedInner))
			{
				// An inner style with no outer style colors the single outer ring at the
				// rectangle's edge; inner stays false.
				Top=soft?Inner_Light:Outer_Light;
				Left=Outer_Dark;
			}
			else
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.SunkenInner))
			{
				Top=soft?Outer_Dark:Inner_Dark;
				Left=Inner_Light;
			}
			else
				outer=false;

			// Mono, then Flat, override the chosen colors but not which rings are drawn; Mono wins
			// when both are set. With no style flag neither ring is drawn and only the fill can
			// paint.
			if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Mono))
			{
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.RaisedOuter)||IsDrawEdgeFlagSet(flags,DrawEdgeFlags.SunkenOuter))
				{
					Top=Inner_Dark;
					Left=Inner_Dark;
					Right=Outer_Light;
					Bottom=Outer_Light;
				}
				else
					if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.RasiedInner)||IsDrawEdgeFlagSet(flags,DrawEdgeFlags.SunkenInner))
				{
					Top=Outer_Light;
					Left=Outer_Light;
				}
			}
			else
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Flat))
			{
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.RaisedOuter)||IsDrawEdgeFlagSet(flags,DrawEdgeFlags.SunkenOuter))
				{
					Top=Outer_Dark;
					Left=Outer_Dark;
					Right=Inner_Light;
					Bottom=Inner_Light;
				}
				else
					if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.RasiedInner)||IsDrawEdgeFlagSet(flags,DrawEdgeFlags.SunkenInner))
				{
					Top=Inner_Light;
					Left=Inner_Light;
				}
			}
			// The fill starts as r and loses one pixel on each side where a line is drawn, so it
			// ends inside every ring.
			Rectangle fill=r;
			Pen pen=new Pen(Color.Black);

			// Example: RaisedOuter|RasiedInner|Rect|Fill on r = (0,0,10,10) draws inner lines at
			// x=1, y=1, x=8, y=8 and outer lines at x=0, y=0, x=9, y=9, and the fill shrinks to
			// (2,2,6,6), covering pixels 2 to 7 on each axis.
			if (inner)
			{
				pen=new Pen(Right);
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Left))
				{
					g.DrawLine(pen,r.Left+1,r.Top,r.Left+1,r.Bottom-2);
					fill.X+=1;
					fill.Width-=1;
				}
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Top))
				{
					g.DrawLine(pen,r.Left,r.Top+1,r.Right-2,r.Top+1);
					fill.Y+=1;
					fill.Height-=1;
				}
				pen=new Pen(Bottom);
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Right))
				{
					g.DrawLine(pen,r.Right-2,r.Top,r.Right-2,r.Bottom-2);
					fill.Width-=1;
				}
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Bottom))
				{
					g.DrawLine(pen,r.Left,r.Bottom-2,r.Right-2,r.Bottom-2);
					fill.Height-=1;
				}
			}
			// Outer lines run along r's own border, since Right-1 and Bottom-1 are the last pixels
			// inside r, and are drawn after the inner ones.
			if (outer)
			{
				pen=new Pen(Top);
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Left))
				{
					g.DrawLine(pen,r.Left,r.Top,r.Left,r.Bottom-1);
					fill.X+=1;
					fill.Width-=1;
				}
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Top))
				{
					g.DrawLine(pen,r.Left,r.Top,r.Right-1,r.Top);
					fill.Y+=1;
					fill.Height-=1;
				}
				pen=new Pen(Left);
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Right))
				{
					g.DrawLine(pen,r.Right-1,r.Top,r.Right-1,r.Bottom-1);
					fill.Width-=1;
				}
				if (IsDrawEdgeFlagSet(flags,DrawEdgeFlags.Bottom))
				{
					g.DrawLine(pen,r.Left,r.Bottom-1,r.Right-1,r.Bottom-1);
					fill.Height-=1;
				}
			}
			// Fills only the area left inside the rings, so border pixels are not overpainted;
			// with no side flags it covers all of r.
			if (IsDrawEdgeFlagSet(flags, DrawEdgeFlags.Fill))
			{
				g.FillRectangle(new SolidBrush(Fill_Color), fill);
			}
		}
		/// <summary>
		/// Draw a triangle in the specified direction
		/// </summary>
		/// <param name="g">Graphics object</param>
		/// <param name="r">Rectangle to draw within</param>
		/// <param name="d">Direction of the triangle</param>
		/// <param name="pressed">Is the triangle to be drawn pressed/sunken</param>
		/// <param name="enabled">Is it enabled?</param>
		public static void DrawTriangle(Graphics g, Rectangle r, Direction d, bool pressed, bool enabled)
		{
			Rectangle arrowRect=r;
			// Shrinks by 4 pixels per side horizontally and 3 vertically; unpressed arrows shift
			// up-left by one, so pressing appears to move them down-right.
			arrowRect.Inflate(-4,-3);
			if (!pressed)
				arrowRect.Offset(-1,-1);

			Point[] points=new Point[3];
			Color penColor;

			switch(d)
			{
				case Direction.Up:
					points[0]=new Point(arrowRect.Left,arrowRect.Bottom);
					points[1]=new Point((arrowRect.Left+arrowRect.Right)/2,arrowRect.Top);
					// The third point mirrors the first about the apex so the triangle stays
					// symmetric after integer division: Left=4, Right=11 gives apex X=7 and third
					// point X=10, not 11; the Left and Right cases do the same vertically.
					points[2]=new Point(arrowRect.Left+(points[1].X-arrowRect.Left)*2,arrowRect.Bottom);
					break;
				case Direction.Down:
					points[0]=new Point(arrowRect.Left,arrowRect.Top);
					points[1]=new Point((arrowRect.Left+arrowRect.Right)/2,arrowRect.Bottom);
					points[2]=new Point(arrowRect.Left+(points[1].X-arrowRect.Left)*2,arrowRect.Top);
					break;
				case Direction.Right:
					points[0]=new Point(arrowRect.Left,arrowRect.Top);
					points[1]=new Point(arrowRect.Right,(arrowRect.Top + arrowRect.Bottom)/2);
					points[2]=new Point(arrowRect.Left,arrowRect.Top+(points[1].Y-arrowRect.Top)*2);
					break;
				case Direction.Left:
					points[0]=new Point(arrowRect.Right,arrowRect.Top);
					points[1]=new Point(arrowRect.Left,(arrowRect.Top + arrowRect.Bottom)/2);
					points[2]=new Point(arrowRect.Right,arrowRect.Top + (points[1].Y - arrowRect.Top) * 2);
					break;
			}

			penColor = Colors.ButtonText;

			// Disabled arrows use ControlDarkDark instead of ButtonText.
			if (!enabled)
				penColor = Colors.ControlDarkDark;

			// Filling and then outlining in the same color makes the outline pixels part of the
			// arrow.
			g.FillPolygon(new SolidBrush(penColor), points);
			g.DrawPolygon(new Pen(penColor), points);
		}
		/// <summary>
		/// Draw a button edge onto the graphics object.
		/// </summary>
		/// <param name="g">Graphics to draw onto</param>
		/// <param name="r">Rectangle to use for the button</param>
		/// <param name="pressed">Is the button currently pressed</param>
		/// <param name="over">Is the cursor over the button</param>
		/// <param name="enabled">Is the button enabled or disabled</param>
		/// <param name="focused">Does the button currently have focus</param>
		public static void DrawButtonEdge_old(Graphics g, Rectangle r, bool pressed, bool over, bool enabled, bool focused)
		{
			// Only a press with the cursor over the button draws sunken; a press after the cursor
			// has left and a hover both draw raised with a ButtonHighlight fill, and the idle
			// state uses a soft raised edge filled with ButtonFace.
			if (enabled)
			{
				if (pressed && over)
				{
					DrawEdge(g,r,Skins.DrawEdgeFlags.SunkenOuter|Skins.DrawEdgeFlags.Left|Skins.DrawEdgeFlags.Right|Skins.DrawEdgeFlags.Top|Skins.DrawEdgeFlags.Bottom|Skins.DrawEdgeFlags.Fill,Colors.ButtonHighlight);
				}
				else if (pressed && !over)
				{
					DrawEdge(g,r,Skins.DrawEdgeFlags.RaisedOuter|Skins.DrawEdgeFlags.Left|Skins.DrawEdgeFlags.Right|Skins.DrawEdgeFlags.Top|Skins.DrawEdgeFlags.Bottom|Skins.DrawEdgeFlags.Fill,Colors.ButtonHighlight);
				}
				else if (!pressed && over)
				{
					DrawEdge(g,r,Skins.DrawEdgeFlags.RaisedOuter|Skins.DrawEdgeFlags.Left|Skins.DrawEdgeFlags.Right|Skins.DrawEdgeFlags.Top|Skins.DrawEdgeFlags.Bottom|Skins.DrawEdgeFlags.Fill,Colors.ButtonHighlight);
				}
				else
				{
					DrawEdge(g,r,Skins.DrawEdgeFlags.RaisedOuter|Skins.DrawEdgeFlags.Left|Skins.DrawEdgeFlags.Right|Skins.DrawEdgeFlags.Top|Skins.DrawEdgeFlags.Bottom|Skins.DrawEdgeFlags.Soft|Skins.DrawEdgeFlags.Fill);
				}
				if (focused)
				{
					Rectangle fr=r;
					// Inset by 2 pixels so the focus rectangle clears the one-pixel edge.
					fr.Inflate(-2,-2);
					ControlPaint.DrawFocusRectangle(g,fr);
				}
			}
			else
			{
				g.FillRectangle(new SolidBrush(Colors.ButtonFace),r);
				Rectangle newR=r;
				// DrawRectangle puts the right and bottom lines at X+Width and Y+Height, so
				// shrinking by one keeps the outline inside r.
				newR.Width-=1;
				newR.Height-=1;
				g.DrawRectangle(new Pen(Colors.ButtonHighlight),newR);
			}
		}

		public static System.Drawing.Drawing2D.GraphicsPath MakeRoundedRect(Rectangle r, int corner)
		{
			System.Drawing.Drawing2D.GraphicsPath gp=new System.Drawing.Drawing2D.GraphicsPath();

			// corner is the arc's bounding-box size, so the radius is about half of it. Arcs run
			// clockwise from top-left (180°) through top-right (270°) and bottom-right (0°) to
			// bottom-left (90°); the path joins them with straight lines and CloseFigure closes
			// the last side. Example: r = (0,0,60,24) with corner 5 puts the right arcs at x=53, 6
			// wide, ending at 59, and the bottom arcs from y=17 to 23, the last column and row
			// inside r.
			gp.AddArc(r.X,r.Y,corner,corner,180.0f,90.0f);
			gp.AddArc(r.Right-corner-2,r.Y,corner+1,corner,270.0f,90.0f);
			gp.AddArc(r.Right-corner-2,r.Bottom-corner-2,corner+1,corner+1,0.0f,90.0f);
			gp.AddArc(r.X,r.Bottom-corner-2,corner,corner+1,90.0f,90.0f);
			gp.CloseFigure();

			return gp;
		}

		private static int ScaleInt(int a, int b, double percent)
		{
			// Linear interpolation from a at percent 0 to b at percent 1, truncated: a=0, b=255,
			// 0.25 gives 63.75, returned as 63.
			return (int)((b-a)*percent+a);
		}

		private static Color ScaleColor(Color a, Color b, double percent)
		{
			// Each channel, alpha included, is interpolated on its own.
			return Color.FromArgb(ScaleInt(a.A,b.A,percent),ScaleInt(a.R,b.R,percent),ScaleInt(a.G,b.G,percent),ScaleInt(a.B,b.B,percent));
		}

		/// <summary>
		/// Renders a two-band vertical gradient into a bitmap the size of r and returns a tiling
		/// TextureBrush; the caller owns the brush, and DrawButtonEdge disposes it through using.
		/// </summary>
		public static Brush CreateGlassBrush(Rectangle r, Color top, Color bottom)
		{
			Brush brush=null;
			using (System.Drawing.Bitmap bmp=new Bitmap(r.Width,r.Height))
			{
				using (Graphics bg=Graphics.FromImage(bmp))
				{
					Color midA=ScaleColor(top,bottom,0.25);
					Color midB=ScaleColor(top,bottom,0.50);
					Rectangle topHalf=r;
					topHalf.Y=0;
					// Example height 24: the top band covers rows 0 to 12 and fades from top to
					// the 25% mix. The bottom band's gradient rectangle starts at row 11 with
					// height 17 and is filled from row 12 onward, running from the 50% mix toward
					// bottom, so the step between the two mixes at row 12 gives the glass look;
					// rows past the bitmap are clipped.
					topHalf.Height=(r.Height+1)/2+1;

					Rectangle bottomHalf=r;
					bottomHalf.Y=topHalf.Height-2;
					bottomHalf.Height=topHalf.Height+4;

					bg.FillRectangle(new System.Drawing.Drawing2D.LinearGradientBrush(topHalf,top,midA,90.0f),topHalf);
					bg.FillRectangle(new System.Drawing.Drawing2D.LinearGradientBrush(bottomHalf,midB,bottom,90.0f),bottomHalf.X,bottomHalf.Y+1,bottomHalf.Width,bottomHalf.Height);

					brush=new System.Drawing.TextureBrush(bmp,System.Drawing.Drawing2D.WrapMode.Tile);
				}
			}

			return brush;
		}

		/// <summary>
		/// Which way DrawTriangle's apex points.
		/// </summary>
		public enum Direction
		{
			Up,
			Down,
			Left,
			Right
		}

		/// <summary>
		/// Draw a button edge onto the graphics object.
		/// </summary>
		/// <param name="g">Graphics to draw onto</param>
		/// <param name="r">Rectangle to use for the button</param>
		/// <param name="pressed">Is the button currently pressed</param>
		/// <param name="over">Is the cursor over the button</param>
		/// <param name="enabled">Is the button enabled or disabled</param>
		/// <param name="focused">Does the button currently have focus</param>
		public static void DrawButtonEdge(Graphics g, Rectangle r, bool pressed, bool over, bool enabled, bool focused)
		{
			// Draws with the background fill turned on.
			DrawButtonEdge(g,r,pressed,over,enabled,focused,true);
		}

		public static void DrawButtonEdge(Graphics g, Rectangle r, bool pressed, bool over, bool enabled, bool focused, bool background)
		{
			// Filling r with WindowBackground first makes the corners outside the rounded path
			// show it; pass false to keep whatever is already drawn there.
			if (background)
				g.FillRectangle(new SolidBrush(Colors.WindowBackground),r);

			// Corner box of 3 pixels for buttons under 20 pixels tall, 5 otherwise.
			System.Drawing.Drawing2D.GraphicsPath gp=MakeRoundedRect(r,r.Height<20?3:5);

			if (enabled)
			{
				// Gradient pairs: pressed over goes from ControlDarkDark to ButtonFace, pressed
				// away and hover from ButtonHighlight to ButtonFace, idle from ButtonFace to
				// ControlDarkDark; every enabled state is outlined in ButtonShadow.
				if (pressed && over)
				{
					using (Brush pressedbrush=CreateGlassBrush(r, Colors.ControlDarkDark, Colors.ButtonFace))
					{
					g.FillPath(pressedbrush,gp);
					g.DrawPath(new Pen(Colors.ButtonShadow),gp);
					}
				}
				else if (pressed && !over)
				{
					using (Brush pressedbrush=CreateGlassBrush(r, Colors.ButtonHighlight, Colors.ButtonFace))
					{
						g.FillPath(pressedbrush,gp);
						g.DrawPath(new Pen(Colors.ButtonShadow),gp);
					}
				}
				else if (!pressed && over)
				{
					using (Brush overbrush=CreateGlassBrush(r, Colors.ButtonHighlight, Colors.ButtonFace))
					{
						g.FillPath(overbrush,gp);
						g.DrawPath(new Pen(Colors.ButtonShadow),gp);
					}
				}
				else
				{
					using (Brush outbrush=CreateGlassBrush(r, Colors.ButtonFace, Colors.ControlDarkDark))
					{
						g.FillPath(outbrush,gp);
						g.DrawPath(new Pen(Colors.ButtonShadow),gp);
					}
				}
				if (focused)
				{
					Rectangle fr=r;
					fr.Inflate(-2,-2);
					ControlPaint.DrawFocusRectangle(g,fr);
				}
			}
			else
			{
				// Disabled buttons get a flat ButtonFace fill with a ButtonHighlight outline and
				// no focus cue.
				g.FillPath(new SolidBrush(Colors.ButtonFace),gp);
				g.DrawPath(new Pen(Colors.ButtonHighlight),gp);
			}

		}

		/// <summary>
		/// Sunken one-pixel edge around r, filled with ButtonHighlight; the skinned NumericUpDown
		/// paints its whole window frame with it. When disabled it draws a flat ButtonFace fill
		/// with a ButtonHighlight outline.
		/// </summary>
		public static void DrawEditEdgeAndFill(Graphics g, Rectangle r, bool enabled)
		{
			if (enabled)
			{
				DrawEdge(g,r,Skins.DrawEdgeFlags.SunkenOuter|Skins.DrawEdgeFlags.Left|Skins.DrawEdgeFlags.Right|Skins.DrawEdgeFlags.Top|Skins.DrawEdgeFlags.Bottom|Skins.DrawEdgeFlags.Fill,Colors.ButtonHighlight);
			}
			else
			{
				g.FillRectangle(new SolidBrush(Colors.ButtonFace),r);
				Rectangle newR=r;
				newR.Width-=1;
				newR.Height-=1;
				g.DrawRectangle(new Pen(Colors.ButtonHighlight),newR);
			}
		}

		/// <summary>
		/// Frame only: no Fill flag is passed, so the interior keeps what is there. When disabled
		/// it draws two nested one-pixel rectangles, ButtonHighlight outside and ButtonFace one
		/// pixel in.
		/// </summary>
		public static void DrawEditEdge(Graphics g, Rectangle r, bool enabled)
		{
			if (enabled)
			{
				DrawEdge(g,r,Skins.DrawEdgeFlags.SunkenOuter|Skins.DrawEdgeFlags.Left|Skins.DrawEdgeFlags.Right|Skins.DrawEdgeFlags.Top|Skins.DrawEdgeFlags.Bottom);
			}
			else
			{
				Rectangle newR=r;

				newR.Width-=1;
				newR.Height-=1;
				g.DrawRectangle(new Pen(Colors.ButtonHighlight),newR);
				Rectangle innerRect=newR;
				innerRect.Inflate(-1,-1);
				g.DrawRectangle(new Pen(Colors.ButtonFace),innerRect);
			}
		}

		/// <summary>
		/// Like DrawEditEdge, but when enabled it adds a ButtonHighlight ring one pixel inside the
		/// sunken edge: for r = (0,0,20,10) that ring lies along x=1 and x=18, y=1 and y=8.
		/// </summary>
		public static void DrawEditEdgeAnd1(Graphics g, Rectangle r, bool enabled)
		{
			if (enabled)
			{
				DrawEdge(g,r,Skins.DrawEdgeFlags.SunkenOuter|Skins.DrawEdgeFlags.Left|Skins.DrawEdgeFlags.Right|Skins.DrawEdgeFlags.Top|Skins.DrawEdgeFlags.Bottom);

				Rectangle newR=r;
				newR.Width-=1;
				newR.Height-=1;
				newR.Inflate(-1,-1);
				g.DrawRectangle(new Pen(Colors.ButtonHighlight),newR);
			}
			else
			{
				Rectangle newR=r;

				newR.Width-=1;
				newR.Height-=1;
				g.DrawRectangle(new Pen(Colors.ButtonHighlight),newR);
				Rectangle innerRect=newR;
				innerRect.Inflate(-1,-1);
				g.DrawRectangle(new Pen(Colors.ButtonFace),innerRect);
			}
		}

		/// <summary>
		/// Plain nested rectangles with no shading: ButtonShadow outside and ButtonHighlight inside
		/// when enabled, the same pair as DrawEditEdge when disabled.
		/// </summary>
		public static void DrawEditEdgeAnd1Flat(Graphics g, Rectangle r, bool enabled)
		{
			if (enabled)
			{
				Rectangle newR=r;
				newR.Width-=1;
				newR.Height-=1;
				g.DrawRectangle(new Pen(Colors.ButtonShadow),newR);
				newR.Inflate(-1,-1);
				g.DrawRectangle(new Pen(Colors.ButtonHighlight),newR);
			}
			else
			{
				Rectangle newR=r;

				newR.Width-=1;
				newR.Height-=1;
				g.DrawRectangle(new Pen(Colors.ButtonHighlight),newR);
				Rectangle innerRect=newR;
				innerRect.Inflate(-1,-1);
				g.DrawRectangle(new Pen(Colors.ButtonFace),innerRect);
			}
		}

		/// <summary>
		/// Flags used to specify what to draw when DrawEdge is called
		/// </summary>
		[Flags]
		public enum DrawEdgeFlags:ulong
		{
			/// <summary>
			/// Bits 1 to 32 choose the color scheme, 64 to 512 the sides drawn, 1024 softens the
			/// shading and 2048 requests the fill; Rect is shorthand for all four sides.
			/// </summary>
			Mono=1,
			Flat=2,
			RaisedOuter=4,
			SunkenOuter=8,
			RasiedInner=16,
			SunkenInner=32,
			Left=64,
			Right=128,
			Top=256,
			Bottom=512,
			Rect=Left|Right|Top|Bottom,
			Soft=1024,
			Fill=2048,
		}
	}
}
