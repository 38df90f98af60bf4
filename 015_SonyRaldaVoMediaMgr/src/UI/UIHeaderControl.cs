/*
 * Header strip with two text labels and a toolbar holding a single help button. The toolbar uses
 * the shared small glyph image list, plus a desaturated list for disabled images on systems other
 * than Windows XP. Its command messages are routed to this control once the control loads.
 * Pressing help opens the localized CHM help file through HelpManager, or shows a warning when the
 * file is missing.
 */
namespace Sony.RaldaVo.MediaMgr.UI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;

	using Sony.RaldaVo.Kernel;
	using Sony.RaldaVo.Tools;
	using Sony.RaldaVo.Controls;


	public class UIHeaderControl : SonyUserControl
	{
		private Sony.RaldaVo.Controls.LinkLabel labelLeft;
		private Sony.RaldaVo.Controls.LinkLabel labelRight;
		private Sony.RaldaVo.Controls.ToolBar toolBar1;
		private ToolBarButton toolBarButtonHlp;
		private Sony.RaldaVo.Controls.Etch etch1;
		private System.ComponentModel.Container components;

		public UIHeaderControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Set shared images and instructions on how to color them
			this.toolBar1.ImageList = UISharedResources.GetInstance().SmallGlyphImageList;

			// WinXp comes with really nice toolbar icons, but for Win2K we need some help
			if( false == NativeWin32.IsWinXP() )
			{
				NativeWin32.SetDisabledImageListForToolbar(this.toolBar1, UISharedResources.GetInstance().SmallGlyphImageListDesaturated);
			}

			// Use the shared help glyph
			this.toolBarButtonHlp.ImageIndex = 10;
			

			labelLeft.TurnLinkOff();
			labelRight.TurnLinkOff();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The image list comes from the shared UISharedResources instance, so it is only
				// detached here and not disposed with this control.
				this.toolBar1.ImageList = null;

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIHeaderControl));
			this.labelLeft = new Sony.RaldaVo.Controls.LinkLabel();
			this.labelRight = new Sony.RaldaVo.Controls.LinkLabel();
			this.toolBar1 = new Sony.RaldaVo.Controls.ToolBar();
			this.toolBarButtonHlp = new System.Windows.Forms.ToolBarButton();
			this.etch1 = new Sony.RaldaVo.Controls.Etch();
			this.SuspendLayout();
			// 
			// labelLeft
			// 
			this.labelLeft.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.labelLeft, "labelLeft");
			this.labelLeft.ForeColor = System.Drawing.SystemColors.ControlText;
			this.labelLeft.Name = "labelLeft";
			this.labelLeft.TabStop = true;
			// 
			// labelRight
			// 
			resources.ApplyResources(this.labelRight, "labelRight");
			this.labelRight.BackColor = System.Drawing.SystemColors.Control;
			this.labelRight.ForeColor = System.Drawing.SystemColors.ControlText;
			this.labelRight.Name = "labelRight";
			// 
			// toolBar1
			// 
			resources.ApplyResources(this.toolBar1, "toolBar1");
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						 this.toolBarButtonHlp});
			this.toolBar1.Divider = false;
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarButtonHlp
			// 
			resources.ApplyResources(this.toolBarButtonHlp, "toolBarButtonHlp");
			// 
			// etch1
			// 
			resources.ApplyResources(this.etch1, "etch1");
			this.etch1.Name = "etch1";
			// 
			// UIHeaderControl
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.etch1);
			this.Controls.Add(this.labelLeft);
			this.Controls.Add(this.labelRight);
			this.Controls.Add(this.toolBar1);
			resources.ApplyResources(this, "$this");
			this.Name = "UIHeaderControl";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Runs after the control and toolbar windows exist, because the routing call passes both
		/// window handles.
		/// </summary>
		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad (e);

			// Set the owner window command button clicks go to us
			NativeWin32.SetToolbarCommandParentHwnd( this.toolBar1.Handle, this.Handle );
		}


		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Help
			if( e.Button == toolBarButtonHlp )
			{
				HelpManager.HelpPathType helpFilePathType = HelpManager.HelpPathType.Localized;
				HelpManager.HelpFileType helpFileType;
				helpFileType = HelpManager.HelpFileType.CHM;

				try
				{
					string helpFile = HelpManager.GetHelpFilePath( ResourceFactory.UT("MediaMgr2"), helpFilePathType, helpFileType );
					// A missing file raises FileNotFoundException, which the handler below turns
					// into a warning box owned by the application frame window; the same handler
					// also catches a FileNotFoundException from the HelpManager calls, while other
					// exceptions propagate.
					if( false == File.Exists( helpFile ) )
					{
						throw new FileNotFoundException( "Shared help file was not found: " + helpFile );
					}
					HelpManager hMgr = HelpManager.GetInstance();
					hMgr.ContextHelp( helpFileType, System.IntPtr.Zero, 0, 0, helpFile  );
				}
				catch( FileNotFoundException )
				{
					ResourceFactory resMgr = ResourceFactory.GetInstance();
					MessageBoxCustom.Show( MediaMgrController.GetInstance().AppFrameWindow,
						resMgr.GetString("helpFileNotFound"), resMgr.GetString("msgBoxTitle"),MessageBoxCustomButtons.OK,MessageBoxCustomIcon.Warning);
				}
			}
		}


		/// <summary>
		/// Reads and writes the text of the left link label; the right label has a matching
		/// property.
		/// </summary>
		public string LabelLeft
		{
			get
			{
				return labelLeft.Text;
			}
			set
			{
				labelLeft.Text = value;
			}
		}

		public string LabelRight
		{
			get
			{
				return labelRight.Text;
			}
			set
			{
				labelRight.Text = value;
			}
		}
	}
}
