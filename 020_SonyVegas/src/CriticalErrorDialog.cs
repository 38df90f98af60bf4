/*
 * Builds a fixed-size error form that shows a message, three quit choices and a collapsible
 * details box, and reports the choice as a DialogResult. The caller sets Message, Details and
 * optionally DisplayScreen before showing it, because OnLoad reads them to build the layout and
 * place the form. OK means save and quit, Abort means quit without saving, and Cancel means do not
 * quit.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Sony.Vegas;

namespace Sony.Vegas {
  internal class CriticalErrorDialog : Form {
    public string          Message;
    public string          Details;
    public Screen          DisplayScreen;

    TableLayoutPanel       layout     = new TableLayoutPanel();
    PictureBox             candy      = new PictureBox();
    Label                  head       = new Label();
    Label                  info       = new Label();
    Label                  tail       = new Label();
    RadioButton            saveQuit   = new RadioButton();
    RadioButton            justQuit   = new RadioButton();
    RadioButton            dontQuit   = new RadioButton();
    FlowLayoutPanel        buttonLayout = new FlowLayoutPanel();
    Button                 showDetails = new Button();
    Button                 ok         = new Button();
    TextBox                xtra       = new TextBox ();

    public CriticalErrorDialog () {
      this.ShowIcon = false;
      this.MinimizeBox = false;
      this.MaximizeBox = false;
      this.ShowInTaskbar = false;
      // Manual so that the position OnLoad computes is used.
      this.StartPosition = FormStartPosition.Manual;
    }

    protected override void OnLoad (System.EventArgs args) {
      if (DisplayScreen == null)
        DisplayScreen = Screen.PrimaryScreen;

      Rectangle          bounds = DisplayScreen.WorkingArea;

      // The width is 40% of the working area, kept between 320 and 1000: 1920 gives 768, 640 gives
      // 320, 3840 gives 1000.
      int                width  = bounds.Width * 40 / 100;
      if (320 > width) width =  320;
      if (1000 < width) width = 1000;

      Bitmap             bitmap = SystemIcons.Warning.ToBitmap();
      // The icon column is the icon's width plus 16 pixels; the text column takes the rest.
      int                leftSize = bitmap.Width + 16;

      layout.ClientSize = new Size (width,320);
      layout.ColumnCount = 2;
      layout.ColumnStyles.Add (new ColumnStyle (SizeType.Absolute, leftSize));
      layout.ColumnStyles.Add (new ColumnStyle (SizeType.Absolute, width - leftSize));
      layout.Dock = DockStyle.Fill;
      candy.Image = (Image) bitmap;
      candy.AutoSize = true;
      candy.Anchor = AnchorStyles.Top|AnchorStyles.Left;
      candy.Margin = new Padding (8);
      // The icon spans the six rows of text and choices; the button row and the details box below
      // take both columns (a seventh spanned row left them no room under Mono).
      layout.Controls.Add (candy); layout.SetRowSpan (candy,6);

      head.Margin = new Padding (10);
      DoLabel (head,Vegas.LRZ("lblUnexpectedErrPt1"));

      info.Margin = new Padding (20,10,20,10);
      info.ForeColor = Color.DarkRed;
      DoLabel (info,Message);

      tail.Margin = new Padding (10);
      DoLabel (tail,Vegas.LRZ("lblUnexpectedErrPt2"));

      DoRadio (saveQuit,Vegas.LRZ("btnSaveQuit"));
      DoRadio (justQuit,Vegas.LRZ("btnJustQuit"));
      DoRadio (dontQuit,Vegas.LRZ("btnDontQuit"));
      // Save and quit is the default, so accepting the dialog unchanged returns OK.
      saveQuit.Checked = true;

      buttonLayout.FlowDirection = FlowDirection.LeftToRight;
      buttonLayout.WrapContents = false;
      buttonLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      buttonLayout.Anchor = AnchorStyles.Top;
      buttonLayout.Margin = new Padding (0,20,0,10);

      ok.Text = Vegas.LRZ("btnOK");
      ok.AutoSize = true;
      ok.FlatStyle = FlatStyle.System;
      ok.Margin = new Padding (4,0,4,0);
      buttonLayout.Controls.Add (ok);

      showDetails.Text = Vegas.LRZ("btnShowDetails");
      showDetails.AutoSize = true;
      showDetails.FlatStyle = FlatStyle.System;
      showDetails.Margin = new Padding (4,0,4,0);
      buttonLayout.Controls.Add (showDetails);

      // Keeps the flow panel as tall as the buttons.
      buttonLayout.Height = ok.Height;
      layout.Controls.Add (buttonLayout);
      layout.SetColumnSpan (buttonLayout,2);


      xtra.Multiline = true;
      xtra.Text = Details;
      xtra.AutoSize = false;
      // 20 narrower than the layout, to match its left and right margins of 10.
      xtra.Size = new Size (layout.ClientSize.Width-20,180);
      xtra.ScrollBars = ScrollBars.Both;
      xtra.ReadOnly = true;
      xtra.Margin = new Padding (10,20,10,10);
      xtra.TabStop = false;

      layout.Controls.Add (xtra);
      layout.SetColumnSpan (xtra,2);
      // Starts hidden; ToggleDetails shows it and grows the form.
      xtra.Visible = false;

      // Sizes the form to end 14 pixels below the button row, which leaves no room for the details
      // box.
      SetHeight (buttonLayout,14);

      Controls.Add (layout);
      // Enter presses OK, which closes with the selected choice.
      this.AcceptButton = ok;

      showDetails.Click += ToggleDetails;
      ok.Click += DismissDlog;
      ok.Focus();

      // Centered horizontally and 100 pixels above the vertical center, using the size set above;
      // it is then pushed back inside the working area's top-left edge if needed.
      int          top = bounds.Top + (bounds.Height/2)-(Size.Height/2)-100;
      int          left = bounds.Left + (bounds.Width/2)-(Size.Width/2);

      if (bounds.Top > top) top = bounds.Top;
      if (bounds.Left > left) left = bounds.Left;
      Location = new Point (left, top);
    }

    private void DoLabel (Label label, string text) {
      label.Text = text;
      label.AutoSize = true;
      layout.Controls.Add (label);
    }

    private void DoRadio (RadioButton button, string text) {
      button.Text = text;
      button.UseMnemonic = true;
      button.AutoSize = true;
      button.Margin = new Padding (20,1,0,1);
      button.FlatStyle = FlatStyle.System;
      layout.Controls.Add (button);
    }

    private void ToggleDetails (object sender, EventArgs args) {
      if (xtra.Visible) {
        SetHeight (buttonLayout,14);
        xtra.Visible = false;
        showDetails.Text = Vegas.LRZ("btnShowDetails");
      } else {
        // The form grows to the bottom of the details box before the box is shown.
        SetHeight (xtra,10);
        xtra.Visible = true;
        showDetails.Text = Vegas.LRZ("btnHideDetails");
      }
    }

    private void DismissDlog (object sender, EventArgs args) {
      if (saveQuit.Checked == true) {
        // Assigning DialogResult closes a modal form with that value.
        DialogResult = DialogResult.OK;
      } else if (justQuit.Checked == true) {
        DialogResult = DialogResult.Abort;
      } else {
        DialogResult = DialogResult.Cancel;
      }
    }

    private void SetHeight (Control control, int pad) {
      // Keeps the layout's width and sets the client height to the control's bottom edge plus the
      // padding.
      ClientSize = new Size (layout.Size.Width,control.Bottom+pad);
    }

  }

}
