using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.Tools
{
	/// <summary>
	/// Shows an image that follows the mouse during a drag: Start shows it at the cursor, Move
	/// puts it at a new screen point (plus the offset), Stop takes it away.
	/// </summary>
	public class ImageDragNDraw : IDisposable
	{
		private Image m_image;
		private Size m_offset;
		private Form m_window;

		public ImageDragNDraw(Image image)
			: this(image, new Size(0, 0))
		{
		}

		public ImageDragNDraw(Image image, Size offset)
		{
			m_image = image;
			m_offset = offset;
		}

		public void Start()
		{
			if (m_window == null)
			{
				m_window = new Form();
				m_window.FormBorderStyle = FormBorderStyle.None;
				m_window.ShowInTaskbar = false;
				m_window.TopMost = true;
				m_window.StartPosition = FormStartPosition.Manual;
				m_window.Size = m_image.Size;
				m_window.Opacity = 0.7;
				m_window.Enabled = false;
				m_window.BackgroundImage = m_image;
				m_window.BackgroundImageLayout = ImageLayout.None;
			}
			Move(Cursor.Position);
			m_window.Show();
		}

		public void Move(Point screenPoint)
		{
			if (m_window != null)
			{
				m_window.Location = new Point(screenPoint.X + m_offset.Width, screenPoint.Y + m_offset.Height);
			}
		}

		public void Stop()
		{
			if (m_window != null)
			{
				m_window.Close();
				m_window.Dispose();
				m_window = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
