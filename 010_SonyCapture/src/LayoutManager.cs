/*
 * Places child controls inside a parent by computing their bounds at the moment each one is added.
 * The base class adds the child to the parent and to an ordered list, and it can insert a disabled
 * group box as a separator between the last two children; each subclass decides where that
 * separator goes. The vertical packer stacks children downward, and the horizontal packer lines
 * them up to the right, growing the parent to fit. The grid packer fills fixed columns row by row,
 * the centered packer keeps a single child centered as sizes change, and the dialog button packer
 * right-aligns a row of buttons at the bottom. Every subclass sets the position first and then
 * calls base Pack, so while a new child is being placed, LastKid is still the previous child.
 */
using System;              // Def
using System.Drawing;      // Point Rectangle ContentAlignment
using System.Collections;  // ArrayList
using System.Windows.Forms; // HorizontalAlignment, AnchorStyles, Control, GroupBox, EventHandler


namespace Sony.Capture {
	public class LayoutManager {
		/// <summary>
		/// Children in the order they were packed; LastKid, HasKids and the separator placement all
		/// depend on this order.
		/// </summary>
		protected ArrayList myKids = new ArrayList();
		/// <summary>
		/// Every Pack adds to this parent's Controls, so a parent is required before packing; the
		/// parameterless constructor leaves it null.
		/// </summary>
		protected Control myParent;
		public
		LayoutManager() {
		}
		
		public
		LayoutManager(Control parent) {
			myParent = parent;
		}
		
		//
		// Properties
		//
		public int LeftMargin;
		public int RightMargin;
		public int TopMargin;
		public int BottomMargin;
		public int PadX;
		public int PadY;
		/// <summary>
		/// None, which is zero and the default, turns separators off; any other value turns them on
		/// and becomes each separator's Anchor.
		/// </summary>
		public AnchorStyles SeparatorAnchorStyles;
		
		/// <summary>
		/// These write-only setters assign one value to several margin or padding fields at once.
		/// </summary>
		public int MarginX {
			set {
				LeftMargin = value;
				RightMargin = value;
			}
		}
		
		public int MarginY {
			set {
				TopMargin = value;
				BottomMargin = value;
			}
		}
		
		public int Margin {
			set {
				LeftMargin = value;
				RightMargin = value;
				TopMargin = value;
				BottomMargin = value;
			}
		}
		
		public int Pad {
			set {
				PadX = value;
				PadY = value;
			}
		}

		virtual public void Pack(Control control) {
			myParent.Controls.Add(control);
			myKids.Add(control);
            
			// The first child gets no separator; from the second child on, a separator is placed
			// between the previous child and the new one.
			if (0 != (int)SeparatorAnchorStyles) {
				int nKids = myKids.Count;
				if (2 <= nKids) {
					Control separator = new GroupBox();
					separator.Enabled = false;
					separator.Anchor = SeparatorAnchorStyles;
					AddSeparator((Control)myKids[nKids-2],
						control,
						separator);
				}
            }
        }

        /// <summary>
        /// Each control goes through the virtual single-control Pack in turn, so a subclass's
        /// placement rules apply in array order.
        /// </summary>
        virtual public void Pack(params Control[] controls) {
            foreach(Control control in controls) {
                this.Pack(control);
            }
        }
        
		// derived classes with separators should override
		virtual protected void
		AddSeparator(Control child1, Control child2, Control separator) {
		}
        
		protected bool HasKids {
			get {
				return (0 < myKids.Count);
			}
		}
		
		protected Control LastKid {
			get {
				return (Control)myKids[myKids.Count-1];
			}
		}

		/// <summary>
		/// Returns 0 for an empty array.
		/// </summary>
		protected int MaxWidth(Control[] controls) {
			int width = 0;
			foreach(Control cntl in controls) {
				if (width < cntl.Width) {
					width = cntl.Width;
				}
			}
			return width;
		}
		
		protected int MaxHeight(Control[] controls) {
			int height = 0;
			foreach(Control cntl in controls) {
				if (height < cntl.Height) {
					height = cntl.Height;
				}
			}
			return height;
		}
		
		protected int TotalWidth(Control[] controls) {
			if (null == controls) return 0;
			int nControls = controls.Length;
			if (0 == nControls) return 0;
			// Padding is counted only between controls. Example: three controls 75 wide with PadX
			// 4 give 2*4 + 225 = 233.
			int width = (nControls - 1) * PadX;
			foreach(Control cntl in controls) {
				width += cntl.Width;
			}
			return width;
		}

		protected int TotalHeight(Control[] controls) {
			if (null == controls) return 0;
			int nControls = controls.Length;
			if (0 == nControls) return 0;
			int height = (nControls - 1) * PadY;
			foreach(Control cntl in controls) {
				height += cntl.Height;
			}
			return height;
		}
            
	}

	public class VerticalPacker : LayoutManager {
		public bool FillWidth;
		public bool FillHeight;
		public HorizontalAlignment Alignment = HorizontalAlignment.Center;

		public
		VerticalPacker(Control parent) : base(parent) {
		}
		
		public override void
		Pack(Control control) {
			Rectangle rect = myParent.ClientRectangle;

			// width
			int width;
			// FillWidth stretches the child to the parent's client width minus the left and right
			// margins.
			if (FillWidth) {
				width = rect.Width - (LeftMargin + RightMargin);
			} else {
				width = control.Width;
			}
		
			// top
			int top;
			// The child is placed PadY below the previous child's bottom edge; the first child
			// starts at TopMargin.
			if (HasKids) {
				Control last = LastKid;
				top = last.Bottom + PadY;
			} else {
				top = TopMargin;
			}

			// height
			int height;
			// FillHeight stretches the child down to the bottom margin, so any child packed after
			// it starts below the parent's usable area.
			if (FillHeight) {
				height = rect.Bottom - BottomMargin - top;
			} else {
				height = control.Height;
			}

			// left
			int left;
			switch(Alignment) {
                case HorizontalAlignment.Left:
                    left = rect.Left + LeftMargin;
                    break;
                case HorizontalAlignment.Right:
                    left = rect.Right - RightMargin - width;
                    break;
                case HorizontalAlignment.Center:
                default:
                    // Centers within the span between the margins. Example: client width 200,
                    // margins 10 and a control 80 wide give w = 180 and left = 10 + 90 - 40 = 60.
                    int w = rect.Right - RightMargin - (rect.Left + LeftMargin);
                    left = rect.Left + LeftMargin + (w / 2) - (width / 2);
                    break;
			}

			control.Location = new Point(left, top);
			control.Size = new Size(width, height);
			base.Pack(control);
		}

		override protected void
		AddSeparator(Control child1,
			Control child2,
			Control separator) {
			
			// The separator is 2 pixels tall, spans the client width minus 4, and is centered in
			// the PadY gap. Example: child1.Bottom 30 and PadY 8 give a top of 30 + 4 - 1 = 33.
			Size size = myParent.ClientSize;
			size.Width -= 4;
			size.Height = 2;
			separator.Size = size;
			
			int separatorLeft = 2;
			int separatorTop = child1.Bottom + (PadY / 2 ) - (2/2);
			
			separator.Location = new Point(separatorLeft, separatorTop);
			myParent.Controls.Add(separator);
		}
	}

	public class HorizontalPacker : LayoutManager {
		public
		HorizontalPacker(Control parent) : base(parent) {
		}
		
		public override void
		Pack(Control control) {
			Rectangle rect = myParent.ClientRectangle;
			
			int width = control.Width;
			int height = control.Height;
			
			// layout horizontally
			int left = PadX;
			if (HasKids) {
				Control last = LastKid;
				left = last.Right + PadX;
			}
			
			// do we have room?  if not extend the right edge
			if (left + width > rect.Width) {
				Size clientSize = myParent.ClientSize;
				clientSize.Width = left + width + PadX;
				myParent.ClientSize = clientSize;
				rect = myParent.ClientRectangle;
			}

			// vertical - center and if not enough room, extend the bottom edge
			int top = rect.Top + (rect.Height / 2) - (height / 2);
			if (top < rect.Top + PadY) {
				Size clientSize = myParent.ClientSize;
				clientSize.Height = height + (2 * PadY);
				myParent.ClientSize = clientSize;
				top = rect.Top + PadY;
			}

			control.Location = new Point(left, top);
			base.Pack(control);
		}

		override protected void
		AddSeparator(Control child1,
			Control child2,
			Control separator) {
			
			// The separator is a vertical bar 2 pixels wide, spanning the client height minus 4,
			// centered in the PadX gap after child1.
			Size size = myParent.ClientSize;
			size.Width = 2;
			size.Height -= 4;
			separator.Size = size;
			
			int separatorLeft = child1.Right + (PadX/ 2) - (2/2);
			int separatorTop = 2;
			
			separator.Location = new Point(separatorLeft, separatorTop);
			myParent.Controls.Add(separator);
		}
	}

	public class GridPacker : LayoutManager {
		public bool FillWidth = true;
		public bool FillHeight = true;
		/// <summary>
		/// A negative RowHeight makes each cell as tall as its own control; zero or more fixes the
		/// height of every cell.
		/// </summary>
		public int RowHeight = -1;

		/// <summary>
		/// Set by SetColWidths, which must be called before any Pack, since Pack reads the array's
		/// Length.
		/// </summary>
		int[] myColWidths;
		int myCurrentRow;
		int myCurrentCol;
		/// <summary>
		/// The tallest cell so far in the current row; it is appended to myRowHeights when the row
		/// completes, and CurrentTop sums that list.
		/// </summary>
		int myCurrentRowHeight;
		
		// derived in Pack
		ArrayList myRowHeights = new ArrayList();

		public GridPacker(Control parent) : base(parent) {
		}
		
		public void SetColWidths(params int[] value) {
			// Column widths can be set only at the start of a row, which includes after each
			// completed row.
			if (0 != myCurrentCol) throw new ArgumentException();
			myColWidths = value;
			
			int parentWidth = myParent.ClientSize.Width;
			int the0Col = -1;
			int totalWidth = LeftMargin + RightMargin;
			for(int i = 0; i < myColWidths.Length; i++) {
				int w = myColWidths[i];
				totalWidth += w;
				// At most one column may have width 0; a second one throws. That column takes
				// whatever width is left over.
				if (0 == w) {
					if (0 <= the0Col) throw new ArgumentException();
					the0Col = i;
				}
			}
			// Example: a parent 300 wide, margins 10 each, PadX 4 and widths 80, 0, 60 give a
			// total of 20 + 140 + 8 = 168, so the zero column gets 132. The width is written back
			// into the array that was passed in.
			totalWidth += PadX * (myColWidths.Length - 1);
			
			// When the fixed columns already exceed the parent's width, the zero column stays at
			// 0.
			if (totalWidth > parentWidth) {
				return;
			}
			
			if (0 <= the0Col) {
				int width = parentWidth - totalWidth;
				myColWidths[the0Col] = width;
			}
		}

		int CurrentLeft() {
			int left = LeftMargin;
			for(int i = 0; i < myCurrentCol; i++) {
				left += myColWidths[i];
				left += PadX;
			}
			return left;
		}
		
		/// <summary>
		/// Sums only completed rows, so every cell in the current row shares the same top.
		/// </summary>
		int CurrentTop() {
			int top = TopMargin;
			foreach(int rowHeight in myRowHeights) {
				top += rowHeight;
				top += PadY;
			}
			return top;
		}
		
		/// <summary>
		/// A spanning cell also covers the padding between the columns it spans. Example: columns
		/// of 80 and 132 with PadX 4 give 216.
		/// </summary>
		int CurrentWidth(Control control, int colspan) {
			int endCol = myCurrentCol + colspan;
			int currentWidth = (colspan-1) * PadX;
			for (int i = myCurrentCol; i < endCol; i++) {
				currentWidth += myColWidths[i];
			}
			return currentWidth;
		}
		
		int CurrentHeight(Control control) {
			if (0 > RowHeight) {
				return control.Height;
			} else {
				return RowHeight;
			}
		}

		override public void Pack(Control control) {
			this.Pack(control, 1, FillWidth, FillHeight, ContentAlignment.TopLeft);
		}
		
		public void
		Pack(Control control, int colspan) {
			this.Pack(control, colspan, FillWidth, FillHeight, ContentAlignment.TopLeft);
		}

		public void
		Pack(Control control, int colspan, bool fillWidth, bool fillHeight) {
			this.Pack(control, colspan, fillWidth, fillHeight, ContentAlignment.TopLeft);
		}
		
		public void
		Pack(Control control, int colspan, bool fillWidth, bool fillHeight, ContentAlignment alignment) {
			int endCol = myCurrentCol + colspan;
			// A span that would run past the last column throws before anything is placed.
			if (endCol > myColWidths.Length) throw new ArgumentException();
			Rectangle rect = new Rectangle(
				CurrentLeft(),
				CurrentTop(),
				CurrentWidth(control, colspan),
				CurrentHeight(control));
			
			// When both fills are on, the control takes the whole cell. Otherwise it keeps its own
			// size on each axis that is not filled, and the alignment positions it inside the
			// cell.
			if (!fillWidth || !fillHeight) {
				int left;
				int width;
				if (fillWidth) {
					width = rect.Width;
				} else {
					width = control.Width;
				}
				int top;
				int height;
				if (fillHeight) {
					height = rect.Height;
				} else {
					height = control.Height;
				}
				switch (alignment) {
					case ContentAlignment.TopLeft:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.BottomLeft:
						left = rect.Left;
						break;
					case ContentAlignment.TopRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.BottomRight:
						left = rect.Left + (rect.Width - width);
						break;
					default:
					case ContentAlignment.TopCenter:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.BottomCenter:
						// Example: a cell 216 wide holding a control 75 wide, centered, sits 70
						// pixels in from the cell's left edge.
						left = rect.Left + ((rect.Width - width) / 2);
						break;
				}
				switch (alignment) {
					case ContentAlignment.TopLeft:
					case ContentAlignment.TopCenter:
					case ContentAlignment.TopRight:
						top = rect.Top;
						break;
					case ContentAlignment.BottomLeft:
					case ContentAlignment.BottomCenter:
					case ContentAlignment.BottomRight:
						top = rect.Top + (rect.Height - height);
						break;
					default:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.MiddleRight:
						top = rect.Top + ((rect.Height - height) / 2);
						break;
				}
				rect = new Rectangle(left, top, width, height);
			}
			
			// The row height follows the largest final bounds in the row, so the next row starts
			// below the tallest cell.
			if (rect.Height > myCurrentRowHeight) {
				myCurrentRowHeight = rect.Height;
			}

			control.Bounds = rect;
			// Filling the last column moves to the next row and records this row's height. A row
			// that is never filled to the last column is not recorded.
			if (endCol == myColWidths.Length) {
				myCurrentCol = 0;
				myCurrentRow += 1;
				myRowHeights.Add(myCurrentRowHeight);
				myCurrentRowHeight = 0;
			} else {
				myCurrentCol = endCol;
			}
			base.Pack(control);
		}
	}

	//----------------------------------------------------------------
	// CenteredPacker
	//----------------------------------------------------------------
	public class CenteredPacker : LayoutManager {
		public CenteredPacker(Control parent) : base(parent) {
		}

		override public void
		Pack(Control control) {
			// Only one child is allowed; a second Pack throws before anything is changed.
			if (0 != myKids.Count) throw new ArgumentException();
			UpdateLayout(control);
			// Because Pack succeeds only once, these handlers are attached once. They re-center
			// the child whenever the parent or the child changes size.
			myParent.SizeChanged += new EventHandler(HandleParentSizeChanged);
			control.SizeChanged += new EventHandler(HandleChildSizeChanged);
			base.Pack(control);
		}

		public void HandleParentSizeChanged(object sender, EventArgs args) {
			this.UpdateLayout();
		}

		public void HandleChildSizeChanged(object sender, EventArgs args) {
			this.UpdateLayout();
		}
		
		protected void UpdateLayout() {
			if (HasKids) {
				UpdateLayout(LastKid);
			}
		}
		
		protected void
		UpdateLayout(Control control) {
			// Example: a client area of 300x200 with margins of 10 gives a rectangle of (10, 10,
			// 290, 190). A 100x50 child then lands at (10 + 145 - 50, 10 + 95 - 25) = (105, 80).
			Rectangle rect = myParent.ClientRectangle;
			
			rect.X += LeftMargin;
			rect.Y += TopMargin;
			rect.Width -= RightMargin;
			rect.Height -= BottomMargin;

			control.Location =
				new Point(
					rect.Left + (rect.Width / 2) - (control.Width / 2),
					rect.Top + (rect.Height / 2) - (control.Height / 2));
		}
	} // class CenteredPacker
	
	//----------------------------------------------------------------
	// DialogButtonPacker
	//----------------------------------------------------------------
	public class DialogButtonPacker : LayoutManager {
		public
		DialogButtonPacker(Control parent) : base(parent) {
			// Default spacing: a margin of 6 on every side and 4 pixels between buttons.
			Margin = 6;
			PadX = 4;
		}
		
		/// <summary>
		/// Each call lays out only the buttons it is given, as one group measured from the right
		/// edge. Buttons that belong in one row therefore have to be passed together.
		/// </summary>
		public override void
		Pack(params Control[] buttons) {
			Rectangle rect = myParent.ClientRectangle;
			
			int left = rect.Right;
			left -= RightMargin;
			left -= TotalWidth(buttons);

			int top = rect.Bottom;
			top -= BottomMargin;
			// Example: a client area of 400x300 and two 75x23 buttons give a left of 400 - 6 - 154
			// = 240 and a top of 300 - 6 - 23 = 271; the second button goes at 319.
			top -= MaxHeight(buttons);

			foreach(Control button in buttons) {
				button.Location = new Point(left, top);
				left += button.Width + PadX;
				// The base Pack is called directly, so the parent and list are updated without
				// re-entering this override.
				base.Pack(button);
			}
		}
		
		public override void
		Pack(Control button) {
			this.Pack(new Control[] { button } );
		}
	} // class DialogButtonPacker
} // namespace Sony.Capture
