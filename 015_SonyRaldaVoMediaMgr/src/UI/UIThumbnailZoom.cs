/*
 * Shows a borderless popup that zooms a thumbnail out from a start size around a fixed center
 * point, then shrinks it back and closes. StartOpening places and shows the window and starts a
 * timer. Each tick resizes Bounds around the same center, keeping height at three quarters of
 * width. StartClosing reverses direction and reuses the tick count, so shrinking starts from
 * whatever step the opening reached. Painting builds the image, an optional name, and a border or
 * selection tint in an off-screen bitmap, and any mouse press or key closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI
{
	public class UIThumbnailZoom : System.Windows.Forms.Form
	{
		private const int WM_ERASEBKGND = 0x0014;
		private const int SW_SHOWNA = 8;
		private System.ComponentModel.Container components;
		private System.Drawing.Image m_image;
		private string m_name;
		private IItem m_item;
		private bool m_selected;
		private bool m_canStretch;
		private bool m_isOffline;
		private bool m_showDetails;
		private System.Windows.Forms.Timer m_Timer;
		private Point m_CenterPoint;
		private Size m_StartSize;
		private Size m_MaxSize;
		private int m_UpdatesPerSec = 40;
		private int m_MaxIncrements = 10;
		private int m_TicksCompleted;
		private bool m_isOpening;
		private Brush m_backColorBrush;
		private Color m_selectedColor;
		private Brush m_selectedBrush;

		public UIThumbnailZoom(Form owner, System.Drawing.Image image, IItem item, bool selected, bool showDetails, bool canStretch, bool isOffline)
		{
			InitializeComponent();

			Owner = owner;
			m_image = image;
			m_name = item.DisplayName;
			m_item = item;
			m_selected = selected;
			m_showDetails = showDetails;
			m_canStretch = canStretch;
			m_isOffline = isOffline;
			MouseDown += new MouseEventHandler(UIThumbnailZoom_MouseDown);
			KeyDown += new KeyEventHandler(UIThumbnailZoom_KeyDown);
			Paint += new PaintEventHandler(UIThumbnailZoom_Paint);
			m_Timer = new System.Windows.Forms.Timer();
			m_Timer.Tick += new EventHandler(m_Timer_Tick);
			// At 40 updates per second this gives a 25 ms tick interval.
			m_Timer.Interval = 1000 / m_UpdatesPerSec;
			m_backColorBrush = new SolidBrush(BackColor);

			// The highlight color with alpha 80 lets the selection fill tint the background and
			// name text rather than hide them.
			m_selectedColor = Color.FromArgb(80,
				SystemColors.Highlight.R,
				SystemColors.Highlight.G,
				SystemColors.Highlight.B);

			m_selectedBrush = new SolidBrush(m_selectedColor);

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing )
			{
				// The timer is stopped before the brushes are disposed, so no later tick can
				// resize, repaint or close the form during teardown.
				m_Timer.Stop();
				m_Timer.Dispose();
				m_backColorBrush.Dispose();
				m_selectedBrush.Dispose();

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void WndProc(ref Message m)
		{
			switch(m.Msg)
			{
				case WM_ERASEBKGND:
					// dont send to base. double buffering, avoids flicker
					break;
				default:
					base.WndProc( ref m );
					break;
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIThumbnailZoom));
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.ControlBox = false;
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximizeBox = false;
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimizeBox = false;
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "UIThumbnailZoom";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.ShowInTaskbar = false;
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");

		}
		#endregion

		/// <summary>
		/// Only the selection border pen reads this color; the fill brush was built from the
		/// constructor's color.
		/// </summary>
		public Color SelectedColor
		{
			set { m_selectedColor = value; }
		}

		public IItem Item
		{
			get { return m_item; }
		}

		/// <summary>
		/// Only Width is read by the animation, as the target size; set it before StartOpening. If
		/// it is left at zero, the first tick sees Width &gt;= 0 and stops at the start size.
		/// </summary>
		public Size ZoomedThumbSize
		{
			get { return m_MaxSize; }
			set { m_MaxSize = value; }
		}

		private void DrawSimpleBoxWithName(Graphics graphics, System.Drawing.Image image, string name, Rectangle rect, bool isSelected)
		{
			// The buffer is the size of rect and is copied to (0,0), so rect is expected to start
			// at the origin, as ClientRectangle does.
			using (Bitmap buffer = new Bitmap(rect.Width, rect.Height, graphics))
			{
				using (Graphics bufferGraphics = Graphics.FromImage(buffer))
				{					
					bufferGraphics.FillRectangle(m_backColorBrush, rect);
					// The measured text height is taken off the bottom of the content area to
					// leave a strip for the name.
					SizeF stringSize = bufferGraphics.MeasureString(name, this.Font);
					int nameHeight = Convert.ToInt32(stringSize.Height);
					Rectangle innerRect = rect;
					innerRect.Inflate(-2, -2);
					Rectangle contentRect = innerRect;
					contentRect.Height -= nameHeight;
					Rectangle nameRect = new Rectangle(contentRect.Left, contentRect.Bottom, contentRect.Width, nameHeight);
					int width = image.Width;
					int height = image.Height;
					// Stretched or oversized images are fitted by width, then by height if still
					// too tall. For content 200x150 and an image 100x300: width 200 gives height
					// 600, so height becomes 150 and width 50, centered with xoffset 75.
					if (m_canStretch || image.Width > contentRect.Width || image.Height > contentRect.Height)
					{
						width = contentRect.Width;
						height = width * image.Height / image.Width;
						if (height > contentRect.Height)
						{
							height = contentRect.Height;
							width = height * image.Width / image.Height;
						}
					}
					int xoffset = (contentRect.Width - width) / 2;
					int yoffset = (contentRect.Height - height) / 2;
					Rectangle imageRect = new Rectangle(contentRect.X + xoffset, contentRect.Y + yoffset, width, height);

					Brush textBrush = m_isOffline ? Brushes.Gray : SystemBrushes.WindowText;
					
					bufferGraphics.DrawString(name,  Font, textBrush, nameRect);
					// The selection fill is drawn after the name, so it tints the text, but before
					// the image, so the picture stays untinted.
					if (isSelected)
					{
						bufferGraphics.FillRectangle(m_selectedBrush, rect);
						Rectangle selectedRect = rect;
						selectedRect.Inflate(-1, -1);
						using (Pen selectedPen = new Pen(m_selectedColor, 2.0F))
						{
							bufferGraphics.DrawRectangle(selectedPen, selectedRect);
						}
					}
					else
					{
						ControlPaint.DrawBorder3D(bufferGraphics, rect);
					}
					bufferGraphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
					bufferGraphics.DrawImage(image, imageRect);
				}
				// Copying the finished buffer in one call, together with the swallowed erase
				// message, keeps resizing frames from flickering.
				graphics.DrawImage(buffer, 0, 0, buffer.Width, buffer.Height);
			}
		}

		private void DrawSimpleBox(Graphics graphics, System.Drawing.Image image, Rectangle rect, bool isSelected)
		{
			using (Bitmap buffer = new Bitmap(rect.Width, rect.Height, graphics))
			{
				using (Graphics bufferGraphics = Graphics.FromImage(buffer))
				{
					Rectangle innerRect = rect;
					// This is the same fit-and-center logic as DrawSimpleBoxWithName, with a
					// 3-pixel margin and no name strip.
					innerRect.Inflate(-3, -3);
					bufferGraphics.FillRectangle(m_backColorBrush, rect);
					int width = image.Width;
					int height = image.Height;
					if (m_canStretch || image.Width > innerRect.Width || image.Height > innerRect.Height)
					{
						width = innerRect.Width;
						height = width * image.Height / image.Width;
						if (height > innerRect.Height)
						{
							height = innerRect.Height;
							width = height * image.Width / image.Height;
						}
					}
					int xoffset = (innerRect.Width - width) / 2;
					int yoffset = (innerRect.Height - height) / 2;
					Rectangle imageRect = new Rectangle(innerRect.X + xoffset, innerRect.Y + yoffset, width, height);					
					if (isSelected)
					{
						bufferGraphics.FillRectangle(m_selectedBrush, rect);
						Rectangle selectedRect = rect;
						selectedRect.Inflate(-1, -1);
						using (Pen selectedPen = new Pen(m_selectedColor, 2.0F))
						{
							bufferGraphics.DrawRectangle(selectedPen, selectedRect);
						}
					}
					else
					{
						ControlPaint.DrawBorder3D(bufferGraphics, rect);
					}
					bufferGraphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
					bufferGraphics.DrawImage(image, imageRect);
				}
				graphics.DrawImage(buffer, 0, 0, buffer.Width, buffer.Height);
			}
		}

		public void StartOpening(Point centerPoint, Size startSize)
		{
			m_isOpening = true;
			m_StartSize = startSize;
			m_CenterPoint = centerPoint;			
		    int halfWidth = startSize.Width / 2;
		    int halfHeight = startSize.Height / 2;
		    // MinimumSize keeps later Bounds changes from making the form smaller than its
		    // starting thumbnail.
		    MinimumSize = startSize;
			Bounds = new Rectangle(m_CenterPoint.X - halfWidth, m_CenterPoint.Y - halfHeight, startSize.Width, startSize.Height);

			// SW_SHOWNA is the ShowWindow command that displays a window without activating it, so
			// focus can stay with the owner.
			ShowHelper.ShowWindow(Handle, SW_SHOWNA);
			// Tick 0 reproduces the start size, and each later tick adds one chunk.
			m_TicksCompleted = 0;
			m_Timer.Start();
		}

		public void StartClosing()
		{
			m_isOpening = false;
			// If the opening is still running, clearing the flag is enough to reverse it
			// mid-animation; a timer that stopped at full size is restarted.
			if(!m_Timer.Enabled)
			{
				m_Timer.Start();
			}
		}

		private void UIThumbnailZoom_Paint(object sender, PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			if (m_showDetails)
			{
				DrawSimpleBoxWithName(graphics, m_image, m_name, this.ClientRectangle, m_selected);
			}
			else
			{
				DrawSimpleBox(graphics, m_image, this.ClientRectangle, m_selected);
			}
		}

		private void UIThumbnailZoom_MouseDown(object sender, MouseEventArgs e)
		{
			Close();
		}

		private void UIThumbnailZoom_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = true;
			Close();
		}

		/// <summary>
		/// This animates the zoom in and out of the thumbs.
		/// </summary>
		private void m_Timer_Tick(object sender, EventArgs e)
		{
			// The step is one tenth of the width growth, but at least 8 pixels. For example, start
			// 80 and max 320 give 24 pixels per tick, and a max below the start still gives 8.
			int chunk = (m_MaxSize.Width - m_StartSize.Width) / m_MaxIncrements;
			chunk = System.Math.Max(chunk, 8);
			if(!m_isOpening)
			{
				// The count is decremented before use, so the smallest frame drawn while closing
				// is start plus one chunk; at zero the form closes.
				m_TicksCompleted --;
				if(m_TicksCompleted > 0)
				{
					int width = m_TicksCompleted * chunk + m_StartSize.Width;
					// Height follows width at 4:3, whatever the height of the start size was.
					int height = Convert.ToInt32(width * 0.75);
					int halfWidth = width / 2;
					int halfHeight = height / 2;
					Point newPoint = new Point(m_CenterPoint.X - halfWidth, m_CenterPoint.Y - halfHeight);
					// Invalidate queues a repaint so the content is redrawn at the new client size
					// after Bounds changes.
					Invalidate();
					Bounds = new Rectangle(newPoint, new Size(width, height));
				}
				else
				{
					m_Timer.Stop();
					Close();
				}
			}
			else
			{
				// The check runs before growing, so the last frame can pass the maximum by less
				// than one chunk. With start 80, chunk 24 and max 325, it stops at 344.
				if (Width >= m_MaxSize.Width)
				{
					m_Timer.Stop();
				}
				else
				{
					int width = m_TicksCompleted * chunk + m_StartSize.Width;
					int height = Convert.ToInt32(width * 0.75);
					int halfWidth = width / 2;
					int halfHeight = height / 2;
					Invalidate();
					Point newPoint = new Point(m_CenterPoint.X - halfWidth, m_CenterPoint.Y - halfHeight);
					Bounds = new Rectangle(newPoint, new Size(width, height));
					m_TicksCompleted++;
				}
			}
		}
	}
}
