// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>A month calendar with Today and None buttons below it; Value is the selected date.</summary>
    public class MonthCalendarAdv : UserControl, ISupportInitialize
    {
        private readonly MonthCalendar calendar = new MonthCalendar();
        private readonly ButtonAdv todayButton = new ButtonAdv();
        private readonly ButtonAdv noneButton = new ButtonAdv();
        private readonly Panel buttonPanel = new Panel();
        private CultureInfo culture = CultureInfo.CurrentCulture;

        public MonthCalendarAdv()
        {
            calendar.MaxSelectionCount = 1;
            // An explicit font: Mono's calendar leaves the day numbers out with the inherited default font.
            calendar.Font = new Font(Control.DefaultFont.FontFamily, Control.DefaultFont.Size);
            calendar.ShowToday = false;
            calendar.Dock = DockStyle.Top;
            todayButton.Text = "Today";
            noneButton.Text = "None";
            todayButton.Click += delegate { Value = DateTime.Today; };
            noneButton.Click += delegate { Value = calendar.MinDate; };
            buttonPanel.Dock = DockStyle.Fill;
            buttonPanel.Controls.Add(todayButton);
            buttonPanel.Controls.Add(noneButton);
            buttonPanel.Layout += delegate { LayoutButtons(); };
            calendar.DateSelected += delegate { OnDateSelected(EventArgs.Empty); };
            Controls.Add(buttonPanel);
            Controls.Add(calendar);
            Size s = calendar.SingleMonthSize;
            if (s.Width <= 0 || s.Height <= 0)
                s = new Size(180, 160);
            calendar.Height = s.Height;
            Size = new Size(s.Width, s.Height + 30);
        }

        private void LayoutButtons()
        {
            int h = Math.Min(24, Math.Max(0, buttonPanel.Height - 4));
            int w = Math.Max(0, (buttonPanel.Width - 12) / 2);
            if (noneButton.Visible)
            {
                todayButton.Bounds = new Rectangle(4, 2, w, h);
                noneButton.Bounds = new Rectangle(8 + w, 2, w, h);
            }
            else
                todayButton.Bounds = new Rectangle((buttonPanel.Width - w) / 2, 2, w, h);
        }

        public event EventHandler DateSelected;

        protected virtual void OnDateSelected(EventArgs e)
        {
            if (DateSelected != null)
                DateSelected(this, e);
        }

        public ButtonAdv TodayButton { get { return todayButton; } }
        public ButtonAdv NoneButton { get { return noneButton; } }

        public DateTime Value
        {
            get { return calendar.SelectionStart.Date; }
            set
            {
                DateTime v = value < calendar.MinDate ? calendar.MinDate : value > calendar.MaxDate ? calendar.MaxDate : value;
                calendar.SetDate(v);
            }
        }

        public DateTime MinValue
        {
            get { return calendar.MinDate; }
            set { calendar.MinDate = value < DateTimePicker.MinimumDateTime ? DateTimePicker.MinimumDateTime : value; }
        }

        public DateTime MaxValue
        {
            get { return calendar.MaxDate; }
            set { calendar.MaxDate = value > DateTimePicker.MaximumDateTime ? DateTimePicker.MaximumDateTime : value; }
        }

        public bool AllowMultipleSelection
        {
            get { return calendar.MaxSelectionCount > 1; }
            set { calendar.MaxSelectionCount = value ? 7 : 1; }
        }

        public CultureInfo Culture
        {
            get { return culture; }
            set { culture = value ?? CultureInfo.CurrentCulture; }
        }

        public Font DayNamesFont { get; set; }

        public Font DaysFont
        {
            get { return calendar.Font; }
            set { calendar.Font = value; }
        }

        public Font WeekFont { get; set; }
        public Syncfusion.Drawing.BrushInfo WeekInterior { get; set; }
        public VisualStyle Style { get; set; }
        public bool ThemedEnabledGrid { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            LayoutButtons();
        }
    }
}
