using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Sony.Vegas.Publish
{
	/// <summary>
	/// The upload dialog: the site account (user name, password), the video's details (title,
	/// description, keywords, category), privacy, quality and what to render. It starts from the
	/// command's current values; OK is enabled only while every field passes its validator. The
	/// command reads the controls back after OK.
	/// </summary>
	class YouTubeUploadDialog : Form
	{
		public const string LogoREZ = "Sony.Vegas.Publish.SiteLogo.png";

		public TextBox UsernameEntry;
		public TextBox PasswordEntry;
		public TextBox TitleEntry;
		public TextBox DescriptionEntry;
		public TextBox KeywordsEntry;
		public ComboBox CategoryCombo;
		public RadioButton PublicButton;
		public RadioButton PrivateButton;
		public RadioButton StandardQualityButton;
		public RadioButton BetterQualityButton;
		public RadioButton EntireProjectButton;
		public RadioButton LoopRegionOnlyButton;
		public Label UploadSizeLabel;
		public PictureBox LogoBox;
		public LinkLabel TermsLink;
		public Button OKButton;
		public Button CancelUploadButton;

		private readonly PublishToYouTube myCommand;
		private readonly List<Validator> myValidators = new List<Validator>();
		private int myNextTop = 12;

		public YouTubeUploadDialog(PublishToYouTube command)
		{
			myCommand = command;

			Text = command.DisplayName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			LogoBox = new PictureBox();
			LogoBox.Location = new Point(12, myNextTop);
			LogoBox.Size = new Size(100, 40);
			LogoBox.SizeMode = PictureBoxSizeMode.Zoom;
			LogoBox.Cursor = Cursors.Hand;
			using (Stream logo = Assembly.GetExecutingAssembly().GetManifestResourceStream(LogoREZ))
			{
				if (null != logo)
				{
					LogoBox.Image = new Bitmap(logo);
				}
			}
			LogoBox.Click += new EventHandler(command.HandleLogoClick);
			Controls.Add(LogoBox);
			myNextTop += 48;

			// Account.
			UsernameEntry = AddEntry("&User name:", false, 0);
			UsernameEntry.Text = command.Username;
			AddValidator(new EntryValidator(UsernameEntry, LabelOf(UsernameEntry)));

			PasswordEntry = AddEntry("&Password:", false, 0);
			PasswordEntry.UseSystemPasswordChar = true;
			AddValidator(new EntryValidator(PasswordEntry, LabelOf(PasswordEntry)));

			AddRule();

			// Video details.
			TitleEntry = AddEntry("&Title:", false, PublishToYouTube.MediaTitleMaxLength);
			TitleEntry.Text = command.VideoTitle;
			AddValidator(new EntryValidator(TitleEntry, LabelOf(TitleEntry), PublishToYouTube.MediaTitleMaxLength, PublishToYouTube.InvalidMediaRSSChars));

			DescriptionEntry = AddEntry("&Description:", true, PublishToYouTube.MediaDescriptionMaxLength);
			DescriptionEntry.Text = command.VideoDescription;
			AddValidator(new EntryValidator(DescriptionEntry, LabelOf(DescriptionEntry), PublishToYouTube.MediaDescriptionMaxLength, PublishToYouTube.InvalidMediaRSSChars));

			KeywordsEntry = AddEntry("&Tags (comma separated):", false, PublishToYouTube.MediaKeywordsMaxLength);
			KeywordsEntry.Text = command.VideoKeywords;
			AddValidator(new KeywordValidator(KeywordsEntry, LabelOf(KeywordsEntry)));

			Label categoryLabel = AddLabel("&Category:");
			CategoryCombo = new ComboBox();
			CategoryCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			CategoryCombo.Location = new Point(150, myNextTop);
			CategoryCombo.Size = new Size(300, 21);
			if (null != command.MediaCategories)
			{
				CategoryCombo.Items.AddRange(command.MediaCategories);
			}
			if (null != command.VideoCategory)
			{
				CategoryCombo.SelectedItem = command.VideoCategory;
			}
			Controls.Add(CategoryCombo);
			myNextTop += 28;
			AddValidator(new ComboValidator(CategoryCombo, categoryLabel));

			AddRule();

			// Privacy, quality and range.
			PublicButton = AddRadio("Pu&blic", 12, true);
			PrivateButton = AddRadio("Pri&vate", 150, false);
			(command.VideoPrivate ? PrivateButton : PublicButton).Checked = true;
			myNextTop += 24;

			StandardQualityButton = AddRadio("&Standard quality", 12, true);
			BetterQualityButton = AddRadio("&Better quality", 150, false);
			(0 == command.VideoQuality ? StandardQualityButton : BetterQualityButton).Checked = true;
			myNextTop += 24;

			EntireProjectButton = AddRadio("&Entire project", 12, true);
			LoopRegionOnlyButton = AddRadio("&Loop region only", 150, false);
			bool hasLoopRegion = command.HasLoopRegion();
			LoopRegionOnlyButton.Enabled = hasLoopRegion;
			(hasLoopRegion && command.LoopRegionOnly ? LoopRegionOnlyButton : EntireProjectButton).Checked = true;
			myNextTop += 28;

			// The estimate follows the quality and range choices.
			StandardQualityButton.CheckedChanged += new EventHandler(command.HandleUploadSizeDirty);
			BetterQualityButton.CheckedChanged += new EventHandler(command.HandleUploadSizeDirty);
			EntireProjectButton.CheckedChanged += new EventHandler(command.HandleUploadSizeDirty);
			LoopRegionOnlyButton.CheckedChanged += new EventHandler(command.HandleUploadSizeDirty);

			UploadSizeLabel = new Label();
			UploadSizeLabel.Location = new Point(12, myNextTop);
			UploadSizeLabel.Size = new Size(438, 20);
			Controls.Add(UploadSizeLabel);
			myNextTop += 24;

			TermsLink = new LinkLabel();
			TermsLink.Text = "By uploading you agree to the site's terms of use.";
			TermsLink.Location = new Point(12, myNextTop);
			TermsLink.Size = new Size(438, 20);
			TermsLink.LinkClicked += new LinkLabelLinkClickedEventHandler(command.HandleTermsLinkClick);
			Controls.Add(TermsLink);
			myNextTop += 28;

			OKButton = new Button();
			OKButton.Text = "&Upload";
			OKButton.DialogResult = DialogResult.OK;
			OKButton.Location = new Point(294, myNextTop);
			OKButton.Size = new Size(75, 23);
			Controls.Add(OKButton);

			CancelUploadButton = new Button();
			CancelUploadButton.Text = "Cancel";
			CancelUploadButton.DialogResult = DialogResult.Cancel;
			CancelUploadButton.Location = new Point(375, myNextTop);
			CancelUploadButton.Size = new Size(75, 23);
			Controls.Add(CancelUploadButton);

			AcceptButton = OKButton;
			CancelButton = CancelUploadButton;
			ClientSize = new Size(462, myNextTop + 35);

			UpdateOK();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			myCommand.HandleUploadSizeDirty(this, EventArgs.Empty);
		}

		/// <summary>OK is enabled while every validator passes.</summary>
		private void UpdateOK()
		{
			bool allValid = true;
			foreach (Validator validator in myValidators)
			{
				if (!validator.UpdateState())
				{
					allValid = false;
				}
			}
			OKButton.Enabled = allValid;
		}

		private void HandleValidChanged(object sender, EventArgs args)
		{
			UpdateOK();
		}

		private void AddValidator(Validator validator)
		{
			validator.ValidChanged += new EventHandler(HandleValidChanged);
			myValidators.Add(validator);
		}

		private Label LabelOf(Control control)
		{
			return (Label)control.Tag;
		}

		private Label AddLabel(string text)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(12, myNextTop + 3);
			label.Size = new Size(134, 20);
			Controls.Add(label);
			return label;
		}

		private TextBox AddEntry(string labelText, bool multiline, int maxLength)
		{
			Label label = AddLabel(labelText);
			TextBox box = new TextBox();
			box.Location = new Point(150, myNextTop);
			box.Multiline = multiline;
			box.Size = new Size(300, multiline ? 60 : 20);
			if (multiline)
			{
				box.ScrollBars = ScrollBars.Vertical;
			}
			if (0 < maxLength)
			{
				box.MaxLength = maxLength;
			}
			box.Tag = label;
			Controls.Add(box);
			myNextTop += box.Height + 8;
			return box;
		}

		private RadioButton AddRadio(string text, int left, bool firstOfGroup)
		{
			// Each pair of choices sits in its own panel so that the pairs select independently.
			if (firstOfGroup)
			{
				myGroupPanel = new Panel();
				myGroupPanel.Location = new Point(0, myNextTop);
				myGroupPanel.Size = new Size(462, 22);
				Controls.Add(myGroupPanel);
			}
			RadioButton radio = new RadioButton();
			radio.Text = text;
			radio.Location = new Point(left, 0);
			radio.Size = new Size(134, 20);
			myGroupPanel.Controls.Add(radio);
			return radio;
		}
		private Panel myGroupPanel;

		private void AddRule()
		{
			HorizontalRule rule = new HorizontalRule();
			rule.Location = new Point(12, myNextTop);
			rule.Size = new Size(438, 2);
			Controls.Add(rule);
			myNextTop += 10;
		}
	}
}
