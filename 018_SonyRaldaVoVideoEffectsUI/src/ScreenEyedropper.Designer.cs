namespace Sony.RaldaVo.VideoEffectsUI
{
    partial class ScreenEyedropper
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenEyedropper));
            this.SuspendLayout();
            // 
            // ScreenEyedropper
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Cursor = System.Windows.Forms.Cursors.Cross;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ScreenEyedropper";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ScreenEyedropper_MouseUp);
            this.Shown += new System.EventHandler(this.ScreenEyedropper_Shown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ScreenEyedropper_MouseDown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScreenEyedropper_KeyDown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
