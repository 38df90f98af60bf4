/*
 * Builds a GDI+ GraphicsPath from an SVG path-data string and draws it as a shape node. Assigning
 * SVGFormattedPath runs GraphicsPathFromSVGPath, which calls NextCommand repeatedly to take one
 * PathCommand at a time off the front of the string. NextCommand uses GetSvgNumber and GetSvgDigit
 * to consume the numbers. The parser then appends lines and Bezier curves while tracking the
 * current point and the start of the subpath. The result is stored in Path, whose setter disposes
 * any previous path, and is read by BoundingBox and by PathNode_Draw, which fills and then strokes
 * it using the node's Style.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	public class PathNode : ShapeNode
	{
		#region data members
		/// <summary>
		/// One parsed path segment: the command letter plus every coordinate any command type might
		/// need, with fields a command does not use left at zero. A lowercase letter marks the
		/// coordinates as relative to the current point until ConvertToAbsolute rewrites them.
		/// </summary>
		private class PathCommand
		{
			internal char command = 'M';
			internal float x;
			internal float y;
			/// <summary>
			/// First and second Bezier control points. Q and T store their single control point in
			/// both pairs, so a following T can reflect x2,y2.
			/// </summary>
			internal float x1;
			internal float y1;
			internal float x2;
			internal float y2;
			/// <summary>
			/// Arc radii and rotation are filled only by the A command. ConvertToAbsolute leaves
			/// them untouched.
			/// </summary>
			internal float rx;
			internal float ry;
			internal float xaxisRotation;
			internal bool sweep;
			internal bool largeArc;

			/// <summary>
			/// Offsets every position field by the current point and upper-cases the letter, so a
			/// second call does nothing. Example: 'l' with x=5, y=-2 at current point (10,10)
			/// becomes 'L' with x=15, y=8.
			/// </summary>
			internal void ConvertToAbsolute(float xcurrent, float ycurrent)
			{
				if (Char.IsLower(command))
				{
					x += xcurrent;
					y += ycurrent;
					x1 += xcurrent;
					y1 += ycurrent;
					x2 += xcurrent;
					y2 += ycurrent;
					command = Char.ToUpper(command);
				}
			}

			internal bool IsRelative
			{
				get
				{
					return Char.IsLower(command);
				}
			}
		}
		/// <summary>
		/// Owned by this node and replaced only through the Path setter. It is null until a path
		/// string is assigned; in that case drawing does nothing and BoundingBox is empty.
		/// </summary>
		GraphicsPath path = null;
		/// <summary>
		/// The text as last assigned without a parse error, so the node serializes the same string
		/// it was built from.
		/// </summary>
		string pathString = String.Empty;
		/// <summary>
		/// Chooses FillMode.Winding over FillMode.Alternate; it is read only when a path string is
		/// parsed.
		/// </summary>
		bool windingFillOrder = false;
		#endregion

		#region constructors
		public PathNode()
			: base()
		{
			// PathNode_Draw is private and referenced only here and in the other constructor, so
			// without this subscription it is never called.
			Draw += new DrawHandler(PathNode_Draw);
		}

		public PathNode(bool windingFillOrder)
			: base()
		{
			this.windingFillOrder = windingFillOrder;
			Draw += new DrawHandler(PathNode_Draw);
		}
		#endregion

		#region xml properties
		[XmlIgnore]
		public GraphicsPath Path
		{
			get
			{
				return path;
			}
			set
			{
				// Disposes the previously held path, so the assigned GraphicsPath becomes the
				// node's to dispose, and callers must not keep using a replaced one.
				if (path != null)
				{
					path.Dispose();
					path = null;
				}
				path = value;
			}
		}

		[XmlElement("path")]
		public string SVGFormattedPath
		{
			get
			{
				return pathString;
			}
			set
			{
				// Parses before storing the text, so a malformed string throws and leaves both
				// Path and the stored string unchanged. The fill mode is taken from
				// windingFillOrder at this moment; changing WindingFillOrder later does not
				// rebuild Path.
				Path = GraphicsPathFromSVGPath(value, windingFillOrder);
				pathString = value;
			}
		}

		[XmlAttribute("winding-order")]
		public bool WindingFillOrder
		{
			get
			{
				return windingFillOrder;
			}
			set
			{
				windingFillOrder = value;
			}
		}
		#endregion	

		/// <summary>
		/// Splits rectf into xdivs by ydivs equal cells and adds a rectangle wherever column plus
		/// row is even, so the top-left cell is filled. Example: a 100x50 rectangle with 2 by 2
		/// divisions gives 50x25 cells and adds cells (0,0) and (1,1). Zero or negative counts skip
		/// the loops and return an empty path.
		/// </summary>
		public static GraphicsPath CreateCheckerPattern(RectangleF rectf, int xdivs, int ydivs)
		{
			GraphicsPath gp = new GraphicsPath(FillMode.Winding);
			float rectw = rectf.Width / xdivs;
			float recth = rectf.Height / ydivs;
			for (int y = 0; y < ydivs; ++y)
			{
				for (int x = 0; x < xdivs; ++x)
				{
					if ((y + x) % 2 == 0)
					{
						gp.AddRectangle(new RectangleF(rectf.Left + x * rectw, rectf.Top + y * recth, rectw, recth));
					}
				}
			}
			return gp;
		}

		#region Node implementation
		public override RectangleF BoundingBox
		{
			get
			{
				if (path != null)
				{
					// GetBounds without a pen measures the geometry only, so the stroke width is
					// not included.
					return path.GetBounds();
				}
				return RectangleF.Empty;
			}
		}

		private void PathNode_Draw(GraphicsState gs)
		{
			if (path != null)
			{
				// The fill is painted before the stroke so the outline stays on top. Either step
				// is skipped when the style returns null, and each brush or pen is disposed right
				// after use.
				using (Brush fill = Style.CreateFillBrush(this))
				{
					if (fill != null)
					{
						gs.Graphics.FillPath(fill, path);
					}
				}
				using (Pen stroke = Style.CreateStroke(this))
				{
					if (stroke != null)
					{
						gs.Graphics.DrawPath(stroke, path);
					}
				}
			}
		}
		#endregion

		#region GraphicsPath creation from SVG code
        /// <summary>
        /// Consumes the numeric token at the front of svgpath, returns it and leaves the remainder
        /// in svgpath. It returns an empty string when the text does not start with a number, and
        /// every caller treats that as a parse error. Whitespace and then leading commas are
        /// removed first, so "10,5" and "10 5" both yield "10" followed by "5".
        /// </summary>
        private static string GetSvgNumber(ref string svgpath)
        {
            string snumber = String.Empty;
            int ind = 0;

            svgpath = svgpath.Trim().TrimStart(',');

            // A '-' is accepted only as the first character or right after an exponent letter, so
            // "10-5" splits into "10" and "-5". Only one '.' is taken per number, so "1.5.5"
            // splits into "1.5" and ".5".
            while (svgpath.Length > ind &&
                   (Char.IsDigit(svgpath[ind]) || 
                    (('.' == svgpath[ind]) && (svgpath.IndexOf('.', 0, ind) < 0)) ||
                    (('-' == svgpath[ind]) && (0 == ind)) || // '-' is a sign
                    (('e' == svgpath[ind]) || ('E' == svgpath[ind]) || (('-' == svgpath[ind]) && (ind > 0) && (('e' == svgpath[ind-1]) || ('E' == svgpath[ind-1]))))
                    ))
            {
                ind++;
            }
            // Example: "1e-3,4" returns "1e-3" and leaves ",4", whose comma the next call strips.
            snumber = svgpath.Substring(0, ind);
            svgpath = svgpath.Substring(ind);
            return snumber;
        }

        /// <summary>
        /// Reads exactly one digit for an arc flag, so flags written together, such as "11", still
        /// split into two values. It returns an empty string when the next character is not a
        /// digit.
        /// </summary>
        private static string GetSvgDigit(ref string svgpath)
        {
            string sdigit = String.Empty;

            svgpath = svgpath.Trim().TrimStart(',');
            if (Char.IsDigit(svgpath[0]))
            {
                sdigit = svgpath.Substring(0, 1);
                svgpath = svgpath.Substring(1);
            }
            return sdigit;
        }

        /// <summary>
        /// Parses one command and its arguments from the front of svgpath, and returns null once
        /// only whitespace remains, which ends the caller's loop. A letter starts a new command;
        /// otherwise the previous command is repeated. Numbers with no command before them, or
        /// right after Z, throw ArgumentException. prevCmd and the current point are passed in so
        /// that S and T can reflect the previous control point.
        /// </summary>
        private static PathCommand NextCommand(ref string svgpath, PathCommand prevCmd, float xcurrent, float ycurrent)
        {
            svgpath = svgpath.TrimStart();
            // Makes sure the previous command's control points are absolute before S or T reflect
            // them. A command the caller has already converted is upper-case and is skipped.
            if (prevCmd != null && prevCmd.IsRelative)
            {
                prevCmd.ConvertToAbsolute(xcurrent, ycurrent);
            }
            if (svgpath.Length > 0)
            {
                PathCommand cmd = new PathCommand();
                if (char.IsLetter(svgpath, 0))
                {
                    cmd.command = svgpath[0];
                    svgpath = svgpath.Substring(1).TrimStart();
                }
                else if (prevCmd != null && Char.ToUpper(prevCmd.command) != 'Z')
                {
                    // The command can be omitted, in which case the previous command si repeated
                    // unless we are using a m or M in which case it's repeated as an l or L
                    if (Char.ToLower(prevCmd.command) == 'm')
                        cmd.command = Char.IsLower(prevCmd.command) ? 'l' : 'L';
                    else
                        cmd.command = prevCmd.command;
                    svgpath = svgpath.TrimStart();
                }
                else
                {
                    throw new ArgumentException("bad SVG path string");
                }

                string sX, sY, sX1, sY1, sX2, sY2, sRx, sRy, sX_Axis_Rotation, sLargeArcFlag, sSweepFlag;
                // Each case reads its arguments in SVG order and throws ArgumentException if any
                // is absent. Numbers are parsed with the invariant culture, so '.' is the decimal
                // separator whatever the system locale.
                switch (Char.ToUpper(cmd.command))
                {
                    case 'M':
                    case 'L':
                        // x,y
                        sX = GetSvgNumber(ref svgpath);
                        sY = GetSvgNumber(ref svgpath);
                        if ((String.Empty != sX) && (String.Empty != sY))
                        {
                            cmd.x = System.Single.Parse(sX, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.y = System.Single.Parse(sY, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                        }
                        else throw new ArgumentException("bad svg path string (parser error on '" + Char.ToUpper(cmd.command).ToString() + "')");
                        break;

                    case 'H':
                        // x
                        sX = GetSvgNumber(ref svgpath);
                        if ((String.Empty != sX))
                        {
                            cmd.x = System.Single.Parse(sX, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                        }
                        else throw new ArgumentException("bad svg path string (parser error on '" + Char.ToUpper(cmd.command).ToString() + "')");
                        break;

                    case 'V':
                        // y
                        sY = GetSvgNumber(ref svgpath);
                        if ((String.Empty != sY))
                        {
                            cmd.y = System.Single.Parse(sY, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                        }
                        else throw new ArgumentException("bad svg path string (parser error on '" + Char.ToUpper(cmd.command).ToString() + "')");
                        break;

                    case 'S':
                        // x2,y2, x,y
                        sX2 = GetSvgNumber(ref svgpath);
                        sY2 = GetSvgNumber(ref svgpath);
                        sX = GetSvgNumber(ref svgpath);
                        sY = GetSvgNumber(ref svgpath);
                        if ((String.Empty != sX) && (String.Empty != sY) && (String.Empty != sX2) && (String.Empty != sY2))
                        {
                            cmd.x = System.Single.Parse(sX, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.y = System.Single.Parse(sY, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.x2 = System.Single.Parse(sX2, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.y2 = System.Single.Parse(sY2, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            // Converts before computing x1,y1 so that the implicit point, which is
                            // already absolute, is not shifted again. The conversion upper-cases
                            // the letter, which makes the caller's own ConvertToAbsolute a no-op.
                            cmd.ConvertToAbsolute(xcurrent, ycurrent);
                            // compute the implicit first control point
                            if ((prevCmd != null) &&
                                ((prevCmd.command == 'S') || (prevCmd.command == 'C')))
                            {
                                // first control point is reflection of that of previous command
                                cmd.x1 = xcurrent + (xcurrent - prevCmd.x2);
                                // Example: current point (10,10) after a C whose second control
                                // point was (8,6) gives x1 = 10+2 = 12 and y1 = 10+4 = 14.
                                cmd.y1 = ycurrent + (ycurrent - prevCmd.y2);
                            }
                            else
                            {
                                // first control point is current point
                                cmd.x1 = xcurrent;
                                cmd.y1 = ycurrent;
                            }
                        }
                        else throw new ArgumentException("bad svg path string (parser error on '" + Char.ToUpper(cmd.command).ToString() + "')");
                        break;

                    case 'Q':
                        // x1,y1 x,y
                        sX1 = GetSvgNumber(ref svgpath);
                        sY1 = GetSvgNumber(ref svgpath);
                        sX = GetSvgNumber(ref svgpath);
                        sY = GetSvgNumber(ref svgpath);
                        if ((String.Empty != sX) && (String.Empty != sY) && (String.Empty != sX1) && (String.Empty != sY1))
                        {
                            cmd.x = System.Single.Parse(sX, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.y = System.Single.Parse(sY, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.x1 = System.Single.Parse(sX1, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.y1 = System.Single.Parse(sY1, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.ConvertToAbsolute(xcurrent, ycurrent);
                            cmd.x2 = cmd.x1;
                            cmd.y2 = cmd.y1;
                        }
                        else throw new ArgumentException("bad svg path string (parser error on '" + Char.ToUpper(cmd.command).ToString() + "')");
                        break;

                    case 'T':
                        // x,y
                        sX = GetSvgNumber(ref svgpath);
                        sY = GetSvgNumber(ref svgpath);
                        if ((String.Empty != sX) && (String.Empty != sY))
                        {
                            cmd.x = System.Single.Parse(sX, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.y = System.Single.Parse(sY, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.ConvertToAbsolute(xcurrent, ycurrent);

                            // compute the implicit control point
                            if ((prevCmd != null) &&
                                ((prevCmd.command == 'Q') || (prevCmd.command == 'T')))
                            {
                                // Reflects the previous quadratic control point through the
                                // current point. After any other command the control point falls
                                // on the current point, which makes the segment a straight line.
                                cmd.x1 = xcurrent + (xcurrent - prevCmd.x2);
                                cmd.y1 = ycurrent + (ycurrent - prevCmd.y2);
                            }
                            else
                            {
                                cmd.x1 = xcurrent;
                                cmd.y1 = ycurrent;
                            }
                            cmd.x2 = cmd.x1;
                            cmd.y2 = cmd.y1;
                        }
                        else throw new ArgumentException("bad svg path string (parser error on '" + Char.ToUpper(cmd.command).ToString() + "')");
                        break;

                    case 'C':
                        // x1,y1 x2,y2 x,y
                        sX1 = GetSvgNumber(ref svgpath);
                        sY1 = GetSvgNumber(ref svgpath);
                        sX2 = GetSvgNumber(ref svgpath);
                        sY2 = GetSvgNumber(ref svgpath);
                        sX = GetSvgNumber(ref svgpath);
                        sY = GetSvgNumber(ref svgpath);
                        if ((String.Empty != sX) && (String.Empty != sY) && (String.Empty != sX1) && (String.Empty != sY1) && (String.Empty != sX2) && (String.Empty != sY2))
                        {
                            cmd.x = System.Single.Parse(sX, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.y = System.Single.Parse(sY, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.x1 = System.Single.Parse(sX1, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.y1 = System.Single.Parse(sY1, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.x2 = System.Single.Parse(sX2, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.y2 = System.Single.Parse(sY2, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                        }
                        else throw new ArgumentException("bad svg path string (parser error on '" + Char.ToUpper(cmd.command).ToString() + "')");
                        break;

                    case 'A':
                        // rx ry x-axis-rotation large-arc-flag sweep-flag x y
                        sRx = GetSvgNumber(ref svgpath);
                        sRy = GetSvgNumber(ref svgpath);
                        sX_Axis_Rotation = GetSvgNumber(ref svgpath);
                        sLargeArcFlag = GetSvgDigit(ref svgpath);
                        sSweepFlag = GetSvgDigit(ref svgpath);
                        sX = GetSvgNumber(ref svgpath);
                        sY = GetSvgNumber(ref svgpath);
                        if (
                            (String.Empty != sRx) &&
                            (String.Empty != sRy) &&
                            (String.Empty != sX) &&
                            (String.Empty != sY) &&
                            (String.Empty != sX_Axis_Rotation) &&
                            (String.Empty != sLargeArcFlag) &&
                            (String.Empty != sSweepFlag))
                        {
                            cmd.rx = System.Single.Parse(sRx, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.ry = System.Single.Parse(sRy, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.x = System.Single.Parse(sX, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.y = System.Single.Parse(sY, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            cmd.xaxisRotation = System.Single.Parse(sX_Axis_Rotation, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            // Any flag digit above zero counts as set.
                            cmd.largeArc = (0 < System.Int32.Parse(sLargeArcFlag, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                            cmd.sweep = (0 < System.Int32.Parse(sSweepFlag, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                        }
                        else throw new ArgumentException("bad svg path string (parser error on '" + Char.ToUpper(cmd.command).ToString() + "')");
                        break;

                    case 'Z':
                        break;

                    default:
                        throw new NotSupportedException("unsupported SVG path command???");
                }
                return cmd;
            }
            return null;
        }

		/// <summary>
		/// Walks the commands in order, keeping the current point and the start of the current
		/// subpath so that relative commands, H, V and Z can be resolved. An empty or
		/// whitespace-only string yields an empty path. Example: "M0,0 L10,0 10,10 Z" starts a
		/// figure at (0,0) and adds lines to (10,0) and, by implicit repetition, to (10,10), then
		/// closes back to (0,0).
		/// </summary>
		private static GraphicsPath GraphicsPathFromSVGPath(string svgPath, bool winding)
        {

            GraphicsPath gp = new GraphicsPath((winding) ? FillMode.Winding : FillMode.Alternate);
            PathCommand prevCmd = null;
            float xcurrent = 0;
            float ycurrent = 0;
            // Start of the current subpath; M sets it and Z restores it as the current point.
            float xstart = 0;
            float ystart = 0;
            string path = svgPath;
            PathCommand cmd;
            while (null != (cmd = NextCommand(ref path, prevCmd, xcurrent, ycurrent)))
            {
                // deal with converting relative coordinates to absolute ones
                cmd.ConvertToAbsolute(xcurrent, ycurrent);
                switch (cmd.command)
                {
                    // Moves update the current point and start a new figure, so the next drawn
                    // segment is not joined to the previous subpath.
                    case 'M':
                        gp.StartFigure();
                        xcurrent = cmd.x;
                        ycurrent = cmd.y;
                        xstart = cmd.x;
                        ystart = cmd.y;
                        break;

                    // Closes the figure and returns the current point to the start of the subpath.
                    case 'Z':
                        gp.CloseFigure();
                        xcurrent = xstart;
                        ycurrent = ystart;
                        break;

                    case 'L':
                        gp.AddLine(xcurrent, ycurrent, cmd.x, cmd.y);
                        xcurrent = cmd.x;
                        ycurrent = cmd.y;
                        break;

                    case 'H':
                        gp.AddLine(xcurrent, ycurrent, cmd.x, ycurrent);
                        xcurrent = cmd.x;
                        break;

                    case 'V':
                        gp.AddLine(xcurrent, ycurrent, xcurrent, cmd.y);
                        ycurrent = cmd.y;
                        break;

                    case 'C':
                    case 'S':
                        gp.AddBezier(xcurrent, ycurrent, cmd.x1, cmd.y1, cmd.x2, cmd.y2, cmd.x, cmd.y);
                        xcurrent = cmd.x;
                        ycurrent = cmd.y;
                        break;

                    // Example: from (0,0) with control point (3,3) to (6,0), the cubic gets
                    // control points (2,2) and (4,2).
                    case 'Q':
                    case 'T':
                        // The quadratic is drawn as a cubic with control points two thirds of the
                        // way from each end point toward (x1,y1).
                        gp.AddBezier(xcurrent, ycurrent,
                            xcurrent + 2f / 3f * (cmd.x1 - xcurrent), ycurrent + 2f / 3f * (cmd.y1 - ycurrent),
                            cmd.x + 2f / 3f * (cmd.x1 - cmd.x), cmd.y + 2f / 3f * (cmd.y1 - cmd.y),
                            cmd.x, cmd.y);
                        xcurrent = cmd.x;
                        ycurrent = cmd.y;
                        break;

                    case 'A':
                        float xnext = cmd.x;
                        float ynext = cmd.y;
                        gp.AddLine(xcurrent, ycurrent, xnext, ynext);
                        xcurrent = xnext;
                        ycurrent = ynext;
                        break;

                    default:
                        throw new NotSupportedException("unsupported SVG path command???");
                }
                // Saved so the next NextCommand call can reflect its control point, or repeat its
                // letter when the next command letter is omitted.
                prevCmd = cmd;
            }
            return gp;
		}
		#endregion
	}
}
