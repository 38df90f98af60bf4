using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.Capture
{
	/// <summary>
	/// One page of a Wizard. A page with SkipPage set is passed over by Next and Back.
	/// </summary>
	public class WizPage : System.Windows.Forms.Panel
	{
		public bool SkipPage = false;

		internal EventHandler EnterHandler;
		internal EventHandler ExitHandler;

		public WizPage()
		{
			this.Visible = false;
		}
	}

	/// <summary>
	/// A dialog that walks through its pages with Back, Next (Finish on the last page) and Cancel.
	/// A page's enter handler runs as it is shown, its exit handler as it is left forward or on
	/// Finish.
	/// </summary>
	public abstract class Wizard : System.Windows.Forms.Form
	{
		protected const int ButtonBarHeight = 44;

		protected ArrayList myPages = new ArrayList();
		protected WizPage myActivePage = null;

		protected System.Windows.Forms.Panel myPageArea = new System.Windows.Forms.Panel();
		protected System.Windows.Forms.Button myBackButton = new System.Windows.Forms.Button();
		protected System.Windows.Forms.Button myNextButton = new System.Windows.Forms.Button();
		protected System.Windows.Forms.Button myCancelButton = new System.Windows.Forms.Button();

		protected string myNextText;
		protected string myFinishText;

		protected abstract string LRZ(string rezName);

		/// <summary>
		/// Adds the pages with AddPage; called once from Initialize.
		/// </summary>
		protected abstract void InitPages();

		public WizPage ActivePage
		{
			get { return myActivePage; }
		}

		/// <summary>
		/// Lays out the dialog at the given client size, adds the pages and shows the first.
		/// </summary>
		protected virtual void Initialize(int width, int height)
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(width, height);
			this.Text = LRZ("WizardTitle");

			myNextText = LRZ("btnNext");
			myFinishText = LRZ("btnFinish");

			myPageArea.Bounds = new Rectangle(0, 0, width, height - ButtonBarHeight);
			myPageArea.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(myPageArea);

			myBackButton.Text = LRZ("btnBack");
			myNextButton.Text = myNextText;
			myCancelButton.Text = LRZ("Cancel");
			myCancelButton.DialogResult = DialogResult.Cancel;

			System.Windows.Forms.Button[] buttons = { myBackButton, myNextButton, myCancelButton };
			int x = width - 8 - buttons.Length * 83;
			foreach (System.Windows.Forms.Button button in buttons)
			{
				button.FlatStyle = FlatStyle.System;
				button.Bounds = new Rectangle(x, height - ButtonBarHeight + 10, 75, 23);
				button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				this.Controls.Add(button);
				x += 83;
			}

			this.CancelButton = myCancelButton;
			myBackButton.Click += new EventHandler(HandleBackClick);
			myNextButton.Click += new EventHandler(HandleNextClick);

			InitPages();

			WizPage first = FindPage(-1, 1);
			if (null != first)
				ShowPage(first);
		}

		protected void AddPage(WizPage page, EventHandler enter, EventHandler exit)
		{
			page.EnterHandler = enter;
			page.ExitHandler = exit;
			page.Bounds = new Rectangle(0, 0, myPageArea.Width, myPageArea.Height);
			page.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			myPages.Add(page);
			myPageArea.Controls.Add(page);
		}

		/// <summary>
		/// Puts the page's information text at its top, sized for the given number of lines,
		/// and returns the y below it where the page's controls start.
		/// </summary>
		protected int AddPageLabel(WizPage page, string text, int lines)
		{
			System.Windows.Forms.Label label = new System.Windows.Forms.Label();
			label.Text = text;
			label.AutoSize = false;
			int lineHeight = label.Font.Height;
			label.Bounds = new Rectangle(10, 10, page.ClientSize.Width - 20, lineHeight * Math.Max(1, lines) + 4);
			label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			page.Controls.Add(label);
			return label.Bottom + 8;
		}

		/// <summary>
		/// Back is enabled when a page lies before this one; the last page's Next reads Finish.
		/// </summary>
		protected virtual void UpdateNavButtons(WizPage page)
		{
			myBackButton.Enabled = (null != FindPage(myPages.IndexOf(page), -1));
			myNextButton.Enabled = true;
			myNextButton.Text = (null == FindPage(myPages.IndexOf(page), 1)) ? myFinishText : myNextText;
		}

		/// <summary>
		/// The nearest page in the given direction that is not skipped, or null.
		/// </summary>
		protected WizPage FindPage(int from, int step)
		{
			for (int i = from + step; i >= 0 && i < myPages.Count; i += step)
			{
				WizPage page = (WizPage)myPages[i];
				if (!page.SkipPage)
					return page;
			}
			return null;
		}

		protected void ShowPage(WizPage page)
		{
			if (null != myActivePage)
				myActivePage.Visible = false;

			myActivePage = page;
			page.Visible = true;

			if (null != page.EnterHandler)
				page.EnterHandler(this, EventArgs.Empty);

			UpdateNavButtons(page);
		}

		protected void HandleNextClick(object sender, EventArgs args)
		{
			WizPage page = myActivePage;
			if (null == page)
				return;

			if (null != page.ExitHandler)
				page.ExitHandler(this, EventArgs.Empty);

			// The exit handler may change which pages are skipped, so the next page is looked
			// up after it ran.
			WizPage next = FindPage(myPages.IndexOf(page), 1);
			if (null == next)
			{
				this.DialogResult = DialogResult.OK;
				return;
			}

			ShowPage(next);
		}

		protected void HandleBackClick(object sender, EventArgs args)
		{
			WizPage previous = FindPage(myPages.IndexOf(myActivePage), -1);
			if (null != previous)
				ShowPage(previous);
		}
	}
}
