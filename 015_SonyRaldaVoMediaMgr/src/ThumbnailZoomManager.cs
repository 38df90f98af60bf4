using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Shows an enlarged copy of the thumbnail under the pointer once the pointer has rested on it
	/// for the zoom delay of the preferences (UIState). The mapper tells which item lies under a
	/// screen point; keyboard activity or StopAnyZoomerActivity hides the zoomer.
	/// </summary>
	public class ThumbnailZoomManager : IDisposable
	{
		/// <summary>
		/// The zoom factor applied to the thumbnail size of the results view.
		/// </summary>
		private const float ZoomFactor = 2.0f;

		/// <summary>
		/// The borderless top-most window that draws the zoomed thumbnail.
		/// </summary>
		private class Zoomer : Form
		{
			private ThumbnailZoomManagerItem m_item;

			public Zoomer()
			{
				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
				TopMost = true;
				StartPosition = FormStartPosition.Manual;
				SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
			}

			protected override bool ShowWithoutActivation
			{
				get { return true; }
			}

			public ThumbnailZoomManagerItem Item
			{
				get { return m_item; }
				set { m_item = value; Invalidate(); }
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				Graphics g = e.Graphics;
				g.Clear(SystemColors.Window);
				if (m_item == null)
					return;
				Rectangle r = ClientRectangle;
				if (m_item.Image != null)
				{
					Rectangle dest = r;
					if (m_item.MediaTypeImage)
					{
						// a media type image keeps its own size, centred
						Size sz = m_item.Image.Size;
						dest = new Rectangle(r.X + (r.Width - sz.Width) / 2, r.Y + (r.Height - sz.Height) / 2, sz.Width, sz.Height);
					}
					g.DrawImage(m_item.Image, dest);
				}
				if (m_item.IsSelected)
				{
					using (Brush b = new SolidBrush(m_item.SelectionColor))
						g.FillRectangle(b, r);
				}
				if (m_item.DisplayDetails && m_item.Item != null)
				{
					string text = m_item.Item.DisplayName;
					using (Brush bg = new SolidBrush(Color.FromArgb(160, Color.Black)))
					{
						SizeF ts = g.MeasureString(text, Font, r.Width);
						g.FillRectangle(bg, r.X, r.Bottom - ts.Height, r.Width, ts.Height);
						g.DrawString(text, Font, Brushes.White, new RectangleF(r.X, r.Bottom - ts.Height, r.Width, ts.Height));
					}
				}
				using (Pen p = new Pen(m_item.IsOffline ? Color.Red : SystemColors.WindowFrame))
					g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
		}

		private IPointToItemMapper m_mapper;
		private Timer m_delayTimer;
		private Timer m_trackTimer;
		private Zoomer m_zoomer;
		private Size m_thumbSizeOnControl = new Size(160, 120);
		private Point m_lastPoint;

		public ThumbnailZoomManager(IPointToItemMapper mapper)
		{
			m_mapper = mapper;
			m_delayTimer = new Timer();
			m_delayTimer.Tick += new EventHandler(DelayTimer_Tick);
			m_trackTimer = new Timer();
			m_trackTimer.Interval = 100;
			m_trackTimer.Tick += new EventHandler(TrackTimer_Tick);
		}

		/// <summary>
		/// The size of a thumbnail in the results view; the zoomer shows it enlarged.
		/// </summary>
		public Size ThumbSizeOnControl
		{
			get { return m_thumbSizeOnControl; }
			set { m_thumbSizeOnControl = value; }
		}

		/// <summary>
		/// Mouse activity (re)starts the zoom delay at the screen point; keyboard activity or a stop
		/// hides the zoomer.
		/// </summary>
		public void ActivityPoke(ThumbnailZoomManagerActivity activity, Point ptScreen)
		{
			if (activity != ThumbnailZoomManagerActivity.Mouse)
			{
				StopAnyZoomerActivity();
				return;
			}

			UIState state = MediaMgrController.GetInstance().UIState;
			if (!state.ThumbnailZoomEnabled)
				return;

			if (m_zoomer != null && m_zoomer.Visible && m_zoomer.Bounds.Contains(ptScreen))
				return;

			HideZoomer();
			m_lastPoint = ptScreen;
			m_delayTimer.Stop();
			m_delayTimer.Interval = Math.Max(1, state.ThumbnailZoomDelayMillis);
			m_delayTimer.Start();
		}

		public void StopAnyZoomerActivity()
		{
			m_delayTimer.Stop();
			HideZoomer();
		}

		/// <summary>
		/// True for the window handle of a zoomer, which floats above the results view.
		/// </summary>
		public bool IsThisAZoomer(IntPtr hWnd)
		{
			return hWnd != IntPtr.Zero && m_zoomer != null && m_zoomer.IsHandleCreated && m_zoomer.Handle == hWnd;
		}

		public void Dispose()
		{
			StopAnyZoomerActivity();
			m_delayTimer.Dispose();
			m_trackTimer.Dispose();
			if (m_zoomer != null)
			{
				m_zoomer.Dispose();
				m_zoomer = null;
			}
		}

		private void DelayTimer_Tick(object sender, EventArgs e)
		{
			m_delayTimer.Stop();
			bool keepManaging;
			ThumbnailZoomManagerItem item = m_mapper.MapPointToItem(Cursor.Position, out keepManaging);
			if (item != null)
				ShowZoomer(item);
		}

		private void TrackTimer_Tick(object sender, EventArgs e)
		{
			if (m_zoomer == null || !m_zoomer.Visible)
			{
				m_trackTimer.Stop();
				return;
			}
			Point pt = Cursor.Position;
			if (m_zoomer.Bounds.Contains(pt))
				return;

			bool keepManaging;
			ThumbnailZoomManagerItem item = m_mapper.MapPointToItem(pt, out keepManaging);
			if (item == null || item.Item != m_zoomer.Item.Item)
			{
				HideZoomer();
				if (item != null || keepManaging)
					ActivityPoke(ThumbnailZoomManagerActivity.Mouse, pt);
			}
		}

		private void ShowZoomer(ThumbnailZoomManagerItem item)
		{
			if (m_zoomer == null)
				m_zoomer = new Zoomer();
			Size size = new Size((int)(m_thumbSizeOnControl.Width * ZoomFactor), (int)(m_thumbSizeOnControl.Height * ZoomFactor));
			m_zoomer.Item = item;
			m_zoomer.Bounds = new Rectangle(item.ScreenCenter.X - size.Width / 2, item.ScreenCenter.Y - size.Height / 2, size.Width, size.Height);
			if (!m_zoomer.Visible)
				m_zoomer.Show();
			m_trackTimer.Start();
		}

		private void HideZoomer()
		{
			m_trackTimer.Stop();
			if (m_zoomer != null && m_zoomer.Visible)
				m_zoomer.Hide();
		}
	}
}
