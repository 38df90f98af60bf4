using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Lets the user scrub through a video item with a slider and pick the frame its thumbnail
	/// shows. The frames are drawn by the host's video reader; the chosen index is in Frame
	/// after OK.
	/// </summary>
	public class UIThumbnailChooser : Form
	{
		private const int ThumbSize = 194;

		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.TrackBar trackBar1;
		private System.Windows.Forms.Label labelFrame;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private IVideoReader m_reader;
		private Size m_thumbSize;
		private int m_frame;

		public UIThumbnailChooser(IItem item, IFileIOHost2 fioHost2)
		{
			InitializeComponent();

			IItemMgr itemMgr = MediaMgrController.GetInstance().ItemManager;
			int width = PropertyInt(item, itemMgr, PropertyTypeEnum.FrameWidth, 4);
			int height = PropertyInt(item, itemMgr, PropertyTypeEnum.FrameHeight, 3);
			// Same scaling as the thumbnails: the longer side is 194 pixels.
			if (width >= height)
			{
				m_thumbSize = new Size(ThumbSize, Math.Max(1, ThumbSize * height / Math.Max(1, width)));
			}
			else
			{
				m_thumbSize = new Size(Math.Max(1, ThumbSize * width / Math.Max(1, height)), ThumbSize);
			}

			int frameCount = PropertyInt(item, itemMgr, PropertyTypeEnum.FrameCount, 0);
			this.trackBar1.Maximum = Math.Max(1, frameCount - 1);
			this.trackBar1.TickFrequency = Math.Max(1, this.trackBar1.Maximum / 20);

			int hr;
			fioHost2.GetIVideoReader(item.FullPath, out m_reader, out hr);
			if (hr < 0)
			{
				m_reader = null;
			}

			// Start on the frame chosen before, or else on the one the reader thinks best.
			m_frame = PropertyInt(item, itemMgr, PropertyTypeEnum.ThumbnailFrameIndex, -1);
			ShowFrame(m_frame);
			this.trackBar1.Value = Math.Max(0, Math.Min(m_frame, this.trackBar1.Maximum));
			this.trackBar1.ValueChanged += new EventHandler(this.trackBar1_ValueChanged);
		}

		private static int PropertyInt(IItem item, IItemMgr itemMgr, PropertyTypeEnum pte, int defaultValue)
		{
			PropertyType pt = itemMgr.FindPropertyType(pte);
			Property property = (pt != null) ? item.GetProperty(pt) : null;
			return (property != null) ? property.ValueAsInt : defaultValue;
		}

		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.trackBar1 = new System.Windows.Forms.TrackBar();
			this.labelFrame = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.pictureBox1.BorderStyle = BorderStyle.FixedSingle;
			this.pictureBox1.Location = new Point(12, 12);
			this.pictureBox1.Size = new Size(ThumbSize + 2, ThumbSize + 2);
			this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
			this.pictureBox1.Name = "pictureBox1";
			this.trackBar1.Location = new Point(12, ThumbSize + 20);
			this.trackBar1.Size = new Size(ThumbSize + 2, 45);
			this.trackBar1.Minimum = 0;
			this.trackBar1.Name = "trackBar1";
			this.labelFrame.Location = new Point(12, ThumbSize + 66);
			this.labelFrame.Size = new Size(ThumbSize + 2, 18);
			this.labelFrame.Name = "labelFrame";
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(ThumbSize - 146, ThumbSize + 90);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.Text = ResourceFactory.UT("OK");
			this.buttonOK.Name = "buttonOK";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(ThumbSize - 63, ThumbSize + 90);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Text = ResourceFactory.UT("Cancel");
			this.buttonCancel.Name = "buttonCancel";
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(ThumbSize + 26, ThumbSize + 125);
			this.Controls.AddRange(new Control[] { pictureBox1, trackBar1, labelFrame, buttonOK, buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "UIThumbnailChooser";
			this.Text = ResourceFactory.UT("Choose Thumbnail");
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The chosen frame index.
		/// </summary>
		public int Frame
		{
			get { return m_frame; }
		}

		private void trackBar1_ValueChanged(object sender, EventArgs e)
		{
			ShowFrame(trackBar1.Value);
		}

		/// <summary>
		/// Draws the frame through the reader; -1 asks the reader for its best frame and takes
		/// that index.
		/// </summary>
		private void ShowFrame(int frame)
		{
			if (m_reader == null)
			{
				return;
			}
			Bitmap bitmap = new Bitmap(m_thumbSize.Width, m_thumbSize.Height, PixelFormat.Format32bppRgb);
			Rectangle rect = new Rectangle(0, 0, m_thumbSize.Width, m_thumbSize.Height);
			BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
			int hr;
			if (frame < 0)
			{
				m_reader.GetBestThumb(out frame, data.Scan0, m_thumbSize.Width, m_thumbSize.Height, out hr);
			}
			else
			{
				m_reader.GetThumbForIndex(frame, data.Scan0, m_thumbSize.Width, m_thumbSize.Height, out hr);
			}
			bitmap.UnlockBits(data);
			if (hr >= 0)
			{
				Image old = pictureBox1.Image;
				pictureBox1.Image = bitmap;
				if (old != null)
				{
					old.Dispose();
				}
				m_frame = frame;
				labelFrame.Text = string.Format(ResourceFactory.UT("Frame {0}"), frame);
			}
			else
			{
				bitmap.Dispose();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && pictureBox1.Image != null)
			{
				pictureBox1.Image.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
