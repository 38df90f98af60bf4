using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.Controls
{
	/// <summary>
	/// Base of the suite's user controls. A control that paints itself turns on double buffering
	/// from its constructor.
	/// </summary>
	public class SonyUserControl : UserControl
	{
		protected void EnableDoubleBuffering()
		{
			SetStyle(ControlStyles.UserPaint
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.DoubleBuffer, true);
			UpdateStyles();
		}
	}

	/// <summary>
	/// A panel painted double-buffered, for panels that draw their own content.
	/// </summary>
	public class SonyPanel : Panel
	{
		public SonyPanel()
		{
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
		}
	}

	/// <summary>
	/// A link label whose link can be turned off for good (it then stays a plain label whatever
	/// its text), and which shows an ellipsis when its text does not fit.
	/// </summary>
	public class LinkLabel : System.Windows.Forms.LinkLabel
	{
		private bool m_linkOff = false;

		public LinkLabel()
		{
			this.AutoEllipsis = true;
		}

		public void TurnLinkOff()
		{
			m_linkOff = true;
			this.LinkArea = new LinkArea(0, 0);
		}

		public override string Text
		{
			get { return base.Text; }
			set
			{
				base.Text = value;
				if (m_linkOff)
				{
					this.LinkArea = new LinkArea(0, 0);
				}
			}
		}

		/// <summary>
		/// The whole text, as set (the label may show it cut short with an ellipsis).
		/// </summary>
		public string NonEllipsedText
		{
			get { return base.Text; }
		}
	}

	/// <summary>
	/// An etched line across the control: a separator.
	/// </summary>
	public class Etch : UserControl
	{
		public Etch()
		{
			this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
			this.TabStop = false;
			this.Size = new Size(100, 2);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle rc = this.ClientRectangle;
			if (rc.Width >= rc.Height)
			{
				int y = (rc.Height - 2) / 2;
				ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(rc.Left, y, rc.Width, 2), Border3DStyle.Etched, Border3DSide.Top);
			}
			else
			{
				int x = (rc.Width - 2) / 2;
				ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(x, rc.Top, 2, rc.Height), Border3DStyle.Etched, Border3DSide.Left);
			}
		}
	}

	/// <summary>
	/// A palette button with four states. A click on an Up or Down button toggles it; a click on
	/// an Empty button raises AlwaysUpClick (it has nothing to press). Every change of State
	/// raises Changed.
	/// </summary>
	public class Button : Control
	{
		public enum ButtonStateEnum
		{
			Up,
			Down,
			DownDisabled,
			Empty,
		}

		private ButtonStateEnum m_state = ButtonStateEnum.Up;

		public event EventHandler Changed;
		public event EventHandler AlwaysUpClick;

		public Button()
		{
			this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			this.Size = new Size(75, 23);
		}

		public ButtonStateEnum State
		{
			get { return m_state; }
			set
			{
				if (m_state != value)
				{
					m_state = value;
					this.Invalidate();
					if (Changed != null)
					{
						Changed(this, EventArgs.Empty);
					}
				}
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			switch (m_state)
			{
				case ButtonStateEnum.Up:
					this.State = ButtonStateEnum.Down;
					break;
				case ButtonStateEnum.Down:
					this.State = ButtonStateEnum.Up;
					break;
				case ButtonStateEnum.Empty:
					if (AlwaysUpClick != null)
					{
						AlwaysUpClick(this, EventArgs.Empty);
					}
					break;
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle rc = this.ClientRectangle;
			bool pressed = (m_state == ButtonStateEnum.Down || m_state == ButtonStateEnum.DownDisabled);
			ControlPaint.DrawButton(e.Graphics, rc, pressed ? ButtonState.Pushed : ButtonState.Normal);
			Color textColor = (m_state == ButtonStateEnum.DownDisabled || !this.Enabled) ? SystemColors.GrayText : this.ForeColor;
			TextRenderer.DrawText(e.Graphics, this.Text, this.Font, rc, textColor,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			if (m_state == ButtonStateEnum.Empty)
			{
				Rectangle inner = Rectangle.Inflate(rc, -3, -3);
				ControlPaint.DrawFocusRectangle(e.Graphics, inner);
			}
		}
	}

	/// <summary>
	/// A list view whose items its owner may paint: before drawing, QueryCustomDraw asks whether
	/// to be informed (and of subitems too); if so PaintItem is raised for each item (and
	/// subitem), and the default drawing is done only when the handler leaves DoDefault set.
	/// </summary>
	public class CustomListViewEx : ListView
	{
		public event QueryCustomDrawHandler QueryCustomDraw;
		public event ItemPaintEventHandler PaintItem;

		public CustomListViewEx()
		{
			this.OwnerDraw = true;
		}

		public ListViewItem PointToItem(Point clientPoint)
		{
			return this.GetItemAt(clientPoint.X, clientPoint.Y);
		}

		private QueryCustomDrawEventArgs Query()
		{
			QueryCustomDrawEventArgs q = new QueryCustomDrawEventArgs(this.View);
			if (QueryCustomDraw != null)
			{
				QueryCustomDraw(this, q);
			}
			return q;
		}

		protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
			base.OnDrawColumnHeader(e);
		}

		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
			QueryCustomDrawEventArgs q = Query();
			if (q.Inform && PaintItem != null && (this.View != View.Details || !q.Subitems))
			{
				ListViewItemPaintEventArgs p = new ListViewItemPaintEventArgs(e.Graphics, e.Item, e.Bounds, 0, false, this.View, 0);
				p.DoDefault = false;
				PaintItem(this, p);
				e.DrawDefault = p.DoDefault;
			}
			else
			{
				e.DrawDefault = !(q.Inform && q.Subitems && this.View == View.Details);
			}
			base.OnDrawItem(e);
		}

		protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
		{
			QueryCustomDrawEventArgs q = Query();
			if (q.Inform && q.Subitems && PaintItem != null)
			{
				ListViewItemPaintEventArgs p = new ListViewItemPaintEventArgs(e.Graphics, e.Item, e.Bounds, e.ColumnIndex, e.ColumnIndex > 0, this.View, 0);
				p.DoDefault = false;
				PaintItem(this, p);
				e.DrawDefault = p.DoDefault;
			}
			else
			{
				e.DrawDefault = true;
			}
			base.OnDrawSubItem(e);
		}
	}
}
