using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{ 
	public partial class Slider3D 
	{
		private System.ComponentModel.IContainer components = null;

		private Slider2D slider2D1;
		private Slider slider1;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Slider3D));
			this.slider2D1 = new Slider2D();
			this.slider1 = new Slider();
			this.SuspendLayout();
			// 
			// slider2D1
			//
			resources.ApplyResources(slider2D1, "slider2D1");
			this.slider2D1.AttachedTextBox = null;
			this.slider2D1.Name = "slider2D1";
			this.slider2D1.ValueX = 0;
			this.slider2D1.ValueY = 0;
			this.slider2D1.ZeroCorner = Slider2D.ZeroCornerType.TopLeft;
			this.slider2D1.ValueChanged += new Slider2D.ValueChangedDelegate(this.slider2D1_ValueChanged);
			this.slider2D1.MouseDoubleClick += new MouseEventHandler(this.slider2D1_MouseDoubleClick);
			// 
			// slider1
			// 
			resources.ApplyResources(slider1, "slider1");
			this.slider1.AttachedTextBox = null;
			this.slider1.DefaultValue = 0D;
			this.slider1.Direction = Slider.DirectionType.TopToBottom;
			this.slider1.DisplayRangeHigh = 1D;
			this.slider1.DisplayRangeLow = 0D;
			this.slider1.Name = "slider1";
			this.slider1.RangeHigh = 1D;
			this.slider1.RangeLow = 0D;
			this.slider1.TrackWidth = 20;
			this.slider1.Value = 0D;
			this.slider1.ValueChanged += new Slider.ValueChangedDelegate(this.slider1_ValueChanged);
			this.slider1.MouseDoubleClick += new MouseEventHandler(this.slider1_MouseDoubleClick);
			// 
			// Slider3D
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.slider2D1);
			this.Controls.Add(this.slider1);
			this.Name = "Slider3D";
			this.MouseDoubleClick += new MouseEventHandler(this.Slider3D_MouseDoubleClick);
			this.ResumeLayout(false);
            ldr.ResourceLoader.load_resources(this);


		}
	}
}
