namespace Sony.RaldaVo.VideoEffectsUI
{
    partial class ColorSwatchDropDown
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorSwatchDropDown));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ColorSwatchDropDown";
            this.MouseLeave += new System.EventHandler(this.ColorSwatchDropDown_MouseLeave);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ColorSwatchDropDown_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ColorSwatchDropDown_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ColorSwatchDropDown_MouseDown);
            this.Resize += new System.EventHandler(this.ColorSwatchDropDown_Resize);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ColorSwatchDropDown_MouseUp);
            this.ResumeLayout(false);
            ldr.ResourceLoader.load_resources(this);

        }

        #endregion
    }
}
