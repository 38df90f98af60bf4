using System;
using System.Drawing;
using System.Windows.Forms;

using Sony.RaldaVo.MediaMgr.UI;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Shows an enlarged copy of the thumbnail under the pointer once the pointer has rested on it
	/// for the zoom delay of the preferences (UIState). The mapper tells which item lies under a
	/// screen point; keyboard activity or StopAnyZoomerActivity hides the zoomer. The zoomer
	/// window (UIThumbnailZoom) grows out of the thumbnail and shrinks back when it closes.
	/// </summary>
	public class ThumbnailZoomManager : IDisposable
	{
		/// <summary>
		/// The zoom factor applied to the thumbnail size of the results view.
		/// </summary>
		private const float ZoomFactor = 2.0f;

		private IPointToItemMapper m_mapper;
		private Timer m_delayTimer;
		private Timer m_trackTimer;
		private UIThumbnailZoom m_zoomer;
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

			if (m_zoomer != null && !m_zoomer.IsDisposed && m_zoomer.Bounds.Contains(ptScreen))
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
			return hWnd != IntPtr.Zero && m_zoomer != null && !m_zoomer.IsDisposed && m_zoomer.IsHandleCreated && m_zoomer.Handle == hWnd;
		}

		public void Dispose()
		{
			StopAnyZoomerActivity();
			m_delayTimer.Dispose();
			m_trackTimer.Dispose();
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
			if (m_zoomer == null || m_zoomer.IsDisposed)
			{
				m_trackTimer.Stop();
				return;
			}
			Point pt = Cursor.Position;
			if (m_zoomer.Bounds.Contains(pt))
				return;

			bool keepManaging;
			ThumbnailZoomManagerItem item = m_mapper.MapPointToItem(pt, out keepManaging);
			if (item == null || item.Item != m_zoomer.Item)
			{
				HideZoomer();
				if (item != null || keepManaging)
					ActivityPoke(ThumbnailZoomManagerActivity.Mouse, pt);
			}
		}

		private void ShowZoomer(ThumbnailZoomManagerItem item)
		{
			HideZoomer();
			Control owner = m_mapper as Control;
			Form ownerForm = owner != null ? owner.FindForm() : null;
			m_zoomer = new UIThumbnailZoom(ownerForm, item.Image, item.Item, item.IsSelected,
				item.DisplayDetails, !item.MediaTypeImage, item.IsOffline);
			m_zoomer.SelectedColor = item.SelectionColor;
			m_zoomer.ZoomedThumbSize = new Size((int)(m_thumbSizeOnControl.Width * ZoomFactor), (int)(m_thumbSizeOnControl.Height * ZoomFactor));
			m_zoomer.StartOpening(item.ScreenCenter, m_thumbSizeOnControl);
			m_trackTimer.Start();
		}

		/// <summary>
		/// The zoomer shrinks back and closes itself.
		/// </summary>
		private void HideZoomer()
		{
			m_trackTimer.Stop();
			if (m_zoomer != null)
			{
				if (!m_zoomer.IsDisposed)
				{
					if (MediaMgrController.GetInstance().UIState.ThumbnailZoomAnimation)
						m_zoomer.StartClosing();
					else
						m_zoomer.Close();
				}
				m_zoomer = null;
			}
		}
	}
}
