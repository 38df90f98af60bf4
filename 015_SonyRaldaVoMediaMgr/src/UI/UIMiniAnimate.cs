using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// The short animation after tags are dropped on items: the tag's image appears at each given
	/// screen point and glides up (image index 0, tag added) or down (index 1, tag removed) for
	/// about half a second, then disappears.
	/// </summary>
	public class UIMiniAnimate
	{
		private const int Steps = 10;
		private const int StepPixels = 2;

		private Form m_owner;
		private Image m_image;
		private ArrayList m_points = new ArrayList();
		private ArrayList m_windows = new ArrayList();
		private Timer m_timer;
		private int m_step;

		public UIMiniAnimate(Form owner)
		{
			m_owner = owner;
		}

		public Image AnimateBaseImage
		{
			get { return m_image; }
			set { m_image = value; }
		}

		public void AddAnimatePoint(UIMiniAnimatePoint point)
		{
			m_points.Add(point);
		}

		/// <summary>
		/// Shows one small window per point and moves them on a timer; without an image or points
		/// nothing happens.
		/// </summary>
		public void Start()
		{
			if (m_image == null || m_points.Count == 0)
			{
				return;
			}
			foreach (UIMiniAnimatePoint point in m_points)
			{
				Form window = new Form();
				window.FormBorderStyle = FormBorderStyle.None;
				window.ShowInTaskbar = false;
				window.StartPosition = FormStartPosition.Manual;
				window.Size = m_image.Size;
				window.Location = point.pt;
				window.BackgroundImage = m_image;
				window.Owner = m_owner;
				window.Tag = point;
				window.Show();
				m_windows.Add(window);
			}
			m_step = 0;
			m_timer = new Timer();
			m_timer.Interval = 50;
			m_timer.Tick += new EventHandler(timer_Tick);
			m_timer.Start();
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			m_step++;
			foreach (Form window in m_windows)
			{
				UIMiniAnimatePoint point = (UIMiniAnimatePoint)window.Tag;
				int dy = (point.imageIndex == 0) ? -StepPixels : StepPixels;
				window.Location = new Point(window.Left, window.Top + dy);
			}
			if (m_step >= Steps)
			{
				m_timer.Stop();
				m_timer.Dispose();
				foreach (Form window in m_windows)
				{
					window.Close();
					window.Dispose();
				}
				m_windows.Clear();
			}
		}
	}
}
