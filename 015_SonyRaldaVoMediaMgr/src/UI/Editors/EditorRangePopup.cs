/*
 * Provides a tool-window popup for editing one end of a range in one of three modes: a date
 * calendar, an integer trackbar paired with a text box, or a list of enumerated values. Assigning
 * EditorRangePopupInfo calls SetupForType, which hides every control and then shows and sizes the
 * one matching the range type. While the popup is open, trackbar moves write straight into the
 * range info and raise Changed, but typed text is only validated until Return or deactivation
 * copies it to the trackbar. Losing activation closes the form, and the Closed handler writes the
 * final value back and raises Done.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Resources;

using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// A form that sits on top, when the EditorRange is in edit mode, and allows the user to change the range of a
    /// numeric, enum, or date trakinfo.
	/// </summary>
	public class EditorRangePopup : Form
	{
		/// <summary>
		/// Raised from the Closed handler after the final value is written back; with no
		/// subscriber, the Closed handler writes nothing back at all.
		/// </summary>
		public event EditorRangePopupEventHandler Done;
		/// <summary>
		/// Raised on every trackbar value change after the new value is stored; with no subscriber,
		/// trackbar moves update neither the range info nor the text box.
		/// </summary>
		public event EditorRangePopupEventHandler Changed;

		private System.Windows.Forms.Panel panelTrackBar;
		private System.Windows.Forms.TrackBar trackBar1;
		private System.Windows.Forms.TextBox textBox1;
		private BalloonToolTip m_balloonToolTip;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.ListView listView1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private Syncfusion.Windows.Forms.Tools.MonthCalendarAdv monthCalendarAdv1;
		private System.Windows.Forms.ToolTip toolTip1;

		/// <summary>
		/// Set through the EditorRangePopupInfo property. The event handlers read it without null
		/// checks, so it must be assigned before the form is shown.
		/// </summary>
		private EditorRangePopupInfo m_erpi = null;
		/// <summary>
		/// A counter rather than a flag, so nested programmatic text updates stay suppressed until
		/// the outermost one ends; while it is above zero, TextChanged skips validation.
		/// </summary>
		private int m_ignoreTextChanges = 0;
        
        public EditorRangePopup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            ResourceFactory rf = ResourceFactory.GetInstance();
            // Replaces the invariant culture set in InitializeComponent with the application's
            // current culture.
            monthCalendarAdv1.Culture = rf.CurrentCulture;

            ResourceManager rm = new ResourceManager(typeof(EditorRangePopup));
            monthCalendarAdv1.TodayButton.Text = rm.GetString("monthCalendarAdv1.TodayButton.Text");
            
            // Assigns an empty context menu, so right-clicking the calendar offers no commands.
            monthCalendarAdv1.ContextMenu = new ContextMenu();

            // trackBar1_ValueChanged is attached here, so it is already wired when SetupForType
            // sets the trackbar's initial value, and that assignment can raise Changed.
            this.trackBar1.ValueChanged += new System.EventHandler(this.trackBar1_ValueChanged);
            this.Deactivate += new System.EventHandler(this.EditorRangePopup_Deactivate);
            this.Closed += new System.EventHandler(this.EditorRangePopup_Closed);
            this.Load += new System.EventHandler(this.EditorRangePopup_Load);
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            this.trackBar1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.trackBar1_KeyDown);

            // Leaves the single column 5 pixels narrower than the list view; Enum setup later
            // recomputes both widths.
            columnHeader1.Width = listView1.Width - 5;
			monthCalendarAdv1.NoneButton.Visible = false;
		}

        public EditorRangePopupInfo EditorRangePopupInfo
        {
            get { return m_erpi; }
            // Each assignment reruns the whole setup; in Enum mode the list items are appended to
            // any items already present.
            set
            {
                m_erpi = value;
                SetupForType (m_erpi);
            }
        }

        public void SetupForType (EditorRangePopupInfo erpi)
        {
            // Hides and disables all four content controls first, then enables only the one for
            // the range type; listBox1 is never turned back on. An unknown type returns with every
            // control hidden.
            EditorRangeInfo eri = erpi.EditorRangeInfo;
        
            MakeControlAvailable (panelTrackBar,    false);
            MakeControlAvailable (monthCalendarAdv1,false);
            MakeControlAvailable (listBox1,         false);
            MakeControlAvailable (listView1,       false);
            
            
            switch (eri.Type)
            {
                case EditorRangeType.MonthCalendar:
                    MakeControlAvailable (monthCalendarAdv1, true);
                    monthCalendarAdv1.Location = new Point (1, 1);
                    monthCalendarAdv1.Focus();

                    // The form is sized exactly to the calendar, which sits at (1,1).
                    int width  = monthCalendarAdv1.Width;
                    int height = monthCalendarAdv1.Height;
                    this.MinimumSize = new Size (width, height);
                    this.ClientSize  = new Size (width, height);                   
                    
                    monthCalendarAdv1.MinValue  = (DateTime) eri.Min;
                    monthCalendarAdv1.MaxValue  = (DateTime) eri.Max;
                    // From edits the lower end (ValueMin), and any other location edits ValueMax;
                    // the same choice recurs in the Closed and ValueChanged handlers.
                    object val = (erpi.Location == EditorRangePopupLocation.From) ? eri.ValueMin : eri.ValueMax;
                    monthCalendarAdv1.Value     = (DateTime) val;

                    break;
                    
                case EditorRangeType.Int64:
                    MakeControlAvailable (panelTrackBar, true);
                    panelTrackBar.Location = new Point (1, 1);
                    // The form takes its width from the text box and its height from the panel
                    // that holds both controls.
                    int trackBarWidth = textBox1.Width;
                    int trackBarHeight = panelTrackBar.Height;
                    this.MinimumSize = new Size (trackBarWidth, trackBarHeight);
                    this.ClientSize  = new Size (trackBarWidth, trackBarHeight);
                                       
                    // Convert.ToInt32 throws OverflowException for bounds outside the int range,
                    // and a Value outside Minimum..Maximum throws too, so the range info must keep
                    // its values within int and within its bounds.
                    trackBar1.Minimum   = Convert.ToInt32 (eri.Min);
                    trackBar1.Maximum   = Convert.ToInt32 (eri.Max);
                    object trackValue = (erpi.Location == EditorRangePopupLocation.From) ? eri.ValueMin : eri.ValueMax;
                    trackBar1.Value     = Convert.ToInt32 (trackValue);

                    // Suppresses validation while the helper's label is written. That label may be
                    // formatted differently from a plain number and must not be flagged.
                    m_ignoreTextChanges++;
                    textBox1.Text = eri.IRangeHelper.GetEditorRangeHelperLabel (trackValue);
                    toolTip1.SetToolTip (textBox1, textBox1.Text);
                    toolTip1.SetToolTip (trackBar1, textBox1.Text);
                    m_ignoreTextChanges--;
                    
                    
                    break;

                case EditorRangeType.Enum:
                {
                    MakeControlAvailable (listView1, true);
                    listView1.Location = new Point (1, 1);
                    listView1.MultiSelect = eri.MultiSelect;
                    listView1.Focus();
                    
                    // ListSelected must be an ArrayList and List an IList, or the casts throw;
                    // Contains uses Equals, so selection is matched by value equality.
                    ArrayList selected = (ArrayList) eri.ListSelected;
                    
                    foreach (object o in (IList) eri.List)
                    {
                        bool isSelected = selected.Contains (o);
                        ListViewItem lvi    = new ListViewItem();
                        lvi.Text        = o.ToString();
                        // The original object is kept in Tag, so the Closed handler returns the
                        // selected objects themselves rather than their text.
                        lvi.Tag         = o;
                        lvi.Selected    = isSelected;
                        listView1.Items.Add (lvi);
                    }

                    // Size to the items we added.
                    float maxwidth = 0;
                    // Measures each item's text in the form's font to find the widest label.
                    Graphics g = Graphics.FromHwnd (Handle);
                    foreach (ListViewItem lvi in listView1.Items)
                    {
                        SizeF sizeF = g.MeasureString (lvi.Text, Font);
                        maxwidth = Math.Max (maxwidth, sizeF.Width);
                    }
                 
                    int scrollBarWidth = NativeWin32.GetSystemMetrics(NativeWin32.SystemMetric.SM_CXVSCROLL);
                    
                    // The width is the widest label truncated to int, plus two 5-pixel margins and
                    // the vertical scrollbar width. For example, an 80.6-pixel label with a
                    // 17-pixel scrollbar gives 80 + 10 + 17 = 107, and the column gets 85.
                    listView1.Width     = (int) maxwidth + 5 + 5 + scrollBarWidth;
                    listView1.Columns[0].Width = (int)maxwidth + 5;
                    int listWidth          = listView1.Width;
                    int listHeight         = listView1.Height;
                    this.MinimumSize    = new Size (listWidth, listHeight);
                    this.ClientSize     = new Size (listWidth, listHeight);
                    break;
                }
                
                default:
                    return;
            }
        }

		#region Win Form Designer Generated
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// m_balloonToolTip is only created in the Load handler, so a form disposed
				// without having been loaded has none.
				if (m_balloonToolTip != null)
					m_balloonToolTip.Dispose();
			}
			
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditorRangePopup));
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.panelTrackBar = new System.Windows.Forms.Panel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.monthCalendarAdv1 = new Syncfusion.Windows.Forms.Tools.MonthCalendarAdv();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            this.panelTrackBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.monthCalendarAdv1)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBar1
            // 
            resources.ApplyResources(this.trackBar1, "trackBar1");
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
            // 
            // listBox1
            // 
            resources.ApplyResources(this.listBox1, "listBox1");
            this.listBox1.Name = "listBox1";
            this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBox1.TabStop = false;
            // 
            // listView1
            // 
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.AutoArrange = false;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listView1.FullRowSelect = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView1.Name = "listView1";
            this.listView1.TabStop = false;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // panelTrackBar
            // 
            this.panelTrackBar.Controls.Add(this.textBox1);
            this.panelTrackBar.Controls.Add(this.trackBar1);
            resources.ApplyResources(this.panelTrackBar, "panelTrackBar");
            this.panelTrackBar.Name = "panelTrackBar";
            this.panelTrackBar.TabStop = true;
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            // 
            // monthCalendarAdv1
            // 
            this.monthCalendarAdv1.AllowMultipleSelection = false;
            this.monthCalendarAdv1.Culture = new System.Globalization.CultureInfo("");
            this.monthCalendarAdv1.DayNamesFont = new System.Drawing.Font("Verdana", 8F);
            this.monthCalendarAdv1.DaysFont = new System.Drawing.Font("Verdana", 8F);
            resources.ApplyResources(this.monthCalendarAdv1, "monthCalendarAdv1");
            this.monthCalendarAdv1.Name = "monthCalendarAdv1";
            this.monthCalendarAdv1.NoneButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("monthCalendarAdv1.NoneButton.ImeMode")));
            this.monthCalendarAdv1.Style = Syncfusion.Windows.Forms.VisualStyle.Office2000;
            this.monthCalendarAdv1.TabStop = false;
            this.monthCalendarAdv1.ThemedEnabledGrid = true;
            this.monthCalendarAdv1.TodayButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("monthCalendarAdv1.TodayButton.ImeMode")));
            this.monthCalendarAdv1.TodayButton.Location = ((System.Drawing.Point)(resources.GetObject("monthCalendarAdv1.TodayButton.Location")));
            this.monthCalendarAdv1.WeekFont = new System.Drawing.Font("Verdana", 8F);
            this.monthCalendarAdv1.WeekInterior = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.Vertical, System.Drawing.Color.PeachPuff, System.Drawing.Color.AntiqueWhite);
            // 
            // EditorRangePopup
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panelTrackBar);
            this.Controls.Add(this.monthCalendarAdv1);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.listBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditorRangePopup";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            this.panelTrackBar.ResumeLayout(false);
            this.panelTrackBar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.monthCalendarAdv1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        #region Events handlers

        /// <summary>
        /// The balloon tooltip exists only after Load, so CloseThisPopupNow and DoTextBoxBalloon
        /// require the form to have been loaded.
        /// </summary>
        private void EditorRangePopup_Load(object sender, EventArgs e)
        {
            this.m_balloonToolTip = new BalloonToolTip (Handle);                            
        }

        /// <summary>
        /// Clicking elsewhere deactivates the popup. In Int64 mode any parsable typed text is
        /// pushed into the trackbar first, so it is what the Closed handler reads, and then the
        /// form closes.
        /// </summary>
        private void EditorRangePopup_Deactivate(object sender, EventArgs e)
        {
            // Ok now gracefully shut down.
            EditorRangeType type = m_erpi.EditorRangeInfo.Type;
        
            switch (type)
            {
                case EditorRangeType.Int64:
                    ApplyTextBoxToTrackBar();
                    break;
            }

            CloseThisPopupNow();

        }

        /// <summary>
        /// Copies the active control's final state into the shared range info only when Done has a
        /// subscriber, then passes the same popup info to the handlers. The Int64 branch reads the
        /// trackbar, so typed text counts only if it was applied earlier.
        /// </summary>
        private void EditorRangePopup_Closed(object sender, EventArgs e)
        {
            if (Done != null)
            {
                EditorRangeType type = m_erpi.EditorRangeInfo.Type;
        
                switch (type)
                {
                    case EditorRangeType.Int64:
                        int trackValue = trackBar1.Value;
                        if (m_erpi.Location == EditorRangePopupLocation.From)
                        {          
                            m_erpi.EditorRangeInfo.ValueMin = trackValue;
                        }
                        else
                        {
                            m_erpi.EditorRangeInfo.ValueMax = trackValue;
                        }                        
                        break;
                        
                    case EditorRangeType.Enum:
                        // Builds a fresh list from the selected items' Tag objects; with nothing
                        // selected, ListSelected becomes an empty list.
                        ArrayList selected = new ArrayList();
                        foreach (ListViewItem lvi in listView1.SelectedItems)
                        {
                            selected.Add (lvi.Tag);
                        }

                        m_erpi.EditorRangeInfo.ListSelected = selected;
                        break;

                    case EditorRangeType.MonthCalendar:
                    {
                        if (m_erpi.Location == EditorRangePopupLocation.From)
                        {          
                            m_erpi.EditorRangeInfo.ValueMin = monthCalendarAdv1.Value;
                        }
                        else
                        {
                            m_erpi.EditorRangeInfo.ValueMax = monthCalendarAdv1.Value;
                        }
                    }
                    break;
                }

                EditorRangePopupEventArgs erpea = new EditorRangePopupEventArgs();
                erpea.EditorRangePopupInfo = m_erpi;
                Done (this, erpea);
            }
        }
        
        /// <summary>
        /// Stores the moved value in the chosen end of the range, then relabels the text box and
        /// both tooltips with the helper's label under suppression, so the new label is not
        /// flagged.
        /// </summary>
        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                EditorRangeType type = m_erpi.EditorRangeInfo.Type;
                if (type == EditorRangeType.Int64)
                {
                    if (m_erpi.Location == EditorRangePopupLocation.From)
                    {          
                        m_erpi.EditorRangeInfo.ValueMin = trackBar1.Value;
                    }
                    else
                    {
                        m_erpi.EditorRangeInfo.ValueMax = trackBar1.Value;
                    }                        

                    // text box still retains previous value - update it since the trackbar moved.
                    this.m_ignoreTextChanges++;
                    textBox1.Text = m_erpi.EditorRangeInfo.IRangeHelper.GetEditorRangeHelperLabel (trackBar1.Value);
                    toolTip1.SetToolTip (textBox1, textBox1.Text);
                    toolTip1.SetToolTip (trackBar1, textBox1.Text);
                    this.m_ignoreTextChanges--;
                }
                
                EditorRangePopupEventArgs erpea = new EditorRangePopupEventArgs();
                erpea.EditorRangePopupInfo = m_erpi;
                Changed (this, erpea);                          
            }
        }

        /// <summary>
        /// Only user edits reach validation, because programmatic updates raise the counter first;
        /// only Int64 mode has a text box to validate.
        /// </summary>
        private void textBox1_TextChanged(object sender, System.EventArgs e)
        {
            if (m_ignoreTextChanges == 0)
            {
                EditorRangeType type = m_erpi.EditorRangeInfo.Type;
                switch (type)
                {
                    case EditorRangeType.Int64:
                        DoTextBoxBalloon();
                        break;
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Calculates where to place the popup based on the Control. It will try to adjust its positioning based on the
        /// location of the control; if there isn't enough room below, the popup will appear above. If there isn't enough
        /// room on the left (or right) side, it will adjust to keep being on the screen.
        /// </summary>
        public Point CalculatePopPosition (UserControl uc, Point mousePosition)
        {
            //Find on which screen the mouse is.
            Screen screenOfMouse = null;

            // Uses the first screen whose working area contains the mouse; if none does, the mouse
            // position is returned unchanged.
            foreach(Screen screen in Screen.AllScreens)
            {
                Rectangle r = screen.WorkingArea;
                if(r.Contains(mousePosition))
                {
                    screenOfMouse = screen;
                    break;
                }
            }  
                  
            Point retPoint = mousePosition;

            if (screenOfMouse != null)
            {
                Point hostLocation = uc.PointToScreen (Point.Empty);
                int y;
                int x;
                
                // Opens below the host control unless that would reach the working area's bottom,
                // otherwise above it. For example, with host top 500, host height 20, popup height
                // 150 and bottom 600, 500 + 20 + 150 = 670 is not below 600, so y = 500 - 150 =
                // 350.
                if ((hostLocation.Y + uc.Height + this.Height) < screenOfMouse.WorkingArea.Bottom) 
                {
                    y = hostLocation.Y + uc.Height;
                }
                else
                {
                    y = hostLocation.Y - this.Height;
                }
                
                // Puts the left edge at the mouse unless the popup would pass the right edge,
                // otherwise puts the right edge there; for example, mouse x 1800, width 200 and
                // right 1920 give x = 1600.
                if ((mousePosition.X + this.Width) < screenOfMouse.WorkingArea.Right)
                {
                    x = mousePosition.X;
                }
                else
                {
                    x = mousePosition.X - this.Width;
                }
                        
                retPoint = new Point (x, y);
            }
            
            return retPoint;        
        }

        /// <summary>
        /// Turns off the balloon tooltip, then closes, which raises Closed and with it Done.
        /// </summary>
        private void CloseThisPopupNow()
        {
            m_balloonToolTip.Active = false;
            Close();
        }
        
        /// <summary>
        /// Text that does not parse leaves the trackbar as it is. A parsed value outside the
        /// trackbar's Minimum and Maximum is clamped into them.
        /// </summary>
        private void ApplyTextBoxToTrackBar()
        {
            int val = 0;
            if (m_erpi.EditorRangeInfo.IRangeHelper.GetEditorRangeHelperNative (textBox1.Text, ref val))
            {
                // Setting Value raises ValueChanged when the value differs, so an applied value
                // also updates the range info and relabels the text box.
                trackBar1.Value = Math.Max (trackBar1.Minimum, Math.Min (trackBar1.Maximum, val));
            }
        }

        private void DoTextBoxBalloon()
        {
            // Empty text is not flagged as an error; it hides the balloon and clears both
            // tooltips.
            if (textBox1.Text.Length > 0)
            {
                // Test the format.
                int val = 0;
                // The helper only decides whether the text parses; the parsed value is discarded
                // here.
                if (m_erpi.EditorRangeInfo.IRangeHelper.GetEditorRangeHelperNative (textBox1.Text, ref val))
                {           
                    // we're good.
                    m_balloonToolTip.Active = false;
                    toolTip1.SetToolTip (textBox1, textBox1.Text);
                    toolTip1.SetToolTip (trackBar1, textBox1.Text);                    
                }
                else
                {
                    toolTip1.SetToolTip (textBox1, String.Empty);
                    toolTip1.SetToolTip (trackBar1, String.Empty);
                    
                    // Anchors the balloon at the horizontal middle of the text box's bottom edge.
                    Point p = this.PointToScreen (textBox1.Location);
                    p.Offset (textBox1.Width / 2, textBox1.Height);
                    
                    ResourceFactory rf = ResourceFactory.GetInstance();
                    m_balloonToolTip.SetToolTip (textBox1, p, null, rf.GetString ("editorInvalid"), BalloonToolTipIcon.Error);
                    m_balloonToolTip.Active = true;
                }
            }
            else
            {
                m_balloonToolTip.Active = false;
                toolTip1.SetToolTip (textBox1, textBox1.Text);
                toolTip1.SetToolTip (trackBar1, textBox1.Text);                    
            }
        }
        
        private void MakeControlAvailable (Control control, bool available)
        {
            control.Visible = available;
            control.Enabled = available;
        }
        
        /// <summary>
        /// Return applies the typed value and then closes; Tab moves focus to the trackbar.
        /// </summary>
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    ApplyTextBoxToTrackBar();
                    CloseThisPopupNow();
                    break;

                case Keys.Tab:                    
                    trackBar1.Focus();
                    break;
            }
        }

        private void trackBar1_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // The trackbar needs nothing applied, because its Value is read when the form
                // closes, so Return only closes.
                case Keys.Return:
                    CloseThisPopupNow();
                    break;

                case Keys.Tab:
                    textBox1.Focus();
                    break;
            }
        }
	}
    #region Helper Classes

    /// <summary>
    /// Carries the popup info, whose range has just been updated, to Done and Changed handlers.
    /// </summary>
    public class EditorRangePopupEventArgs : EventArgs 
    {
        public EditorRangePopupInfo EditorRangePopupInfo;
    }

    /// <summary>
    /// Pairs which end of the range is being edited with the range info the popup reads and writes.
    /// </summary>
    public class EditorRangePopupInfo
    {
        public EditorRangePopupLocation Location;
        public EditorRangeInfo EditorRangeInfo;
        public EditorRangePopupInfo (EditorRangePopupLocation loc, EditorRangeInfo eri)
        {
            Location = loc;
            EditorRangeInfo = eri;
        }
    }
    
    public class ChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// A shared instance with both flags false.
        /// </summary>
        static public readonly ChangedEventArgs Default =
            new ChangedEventArgs(false, false);
        public bool OverrideCheckedState;
        public bool NewCheckedState;
        
        public ChangedEventArgs(bool overrideCheckedState, bool newCheckedState)
        {
            OverrideCheckedState = overrideCheckedState;
            NewCheckedState = newCheckedState;
        }
    }
    #endregion
}
