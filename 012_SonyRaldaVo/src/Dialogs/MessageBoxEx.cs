/*
 * Wraps a MessageBoxExForm so callers can set up and show a custom message box either through
 * properties or through one static Show call. Each static overload creates a new instance, copies
 * its arguments into the form through the properties, shows the form modally and returns the
 * form's Result. The properties hold no values of their own and pass every read and write straight
 * to the form, so anything set before Show is what the dialog displays.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.Dialogs
{
	public class MessageBoxEx
	{
		#region Fields

		/// <summary>
		/// Created once in the constructor and used by every property and by Show, so all settings
		/// on one instance land on the same form.
		/// </summary>
		private MessageBoxExForm m_messageBoxForm;


		#endregion


		#region Constructors

		public MessageBoxEx()
		{
			m_messageBoxForm = new MessageBoxExForm();
		}

		#endregion


		#region Methods

		public MessageBoxExResult Show()
		{
			// Passes a null owner, so the dialog is shown without an owner window.
			return Show(null);
		}

		public MessageBoxExResult Show(IWin32Window owner)
		{
			// A null owner takes the parameterless ShowDialog; any other owner makes the form
			// modal to that window.
			if (null == owner)
				m_messageBoxForm.ShowDialog();
			else
				m_messageBoxForm.ShowDialog(owner);

			// ShowDialog blocks until the form closes, so Result here already holds the user's
			// choice.
			return m_messageBoxForm.Result;
		}

		public static MessageBoxExResult Show(IWin32Window owner, string text)
		{
			// A fresh instance for each call means no text, buttons or icon carry over from an
			// earlier message box.
			MessageBoxEx messageBoxEx = new MessageBoxEx();

			messageBoxEx.Text = text;

			return messageBoxEx.Show(owner);
		}

		public static MessageBoxExResult Show(IWin32Window owner, string text, string caption)
		{
			MessageBoxEx messageBoxEx = new MessageBoxEx();

			messageBoxEx.Text = text;
			messageBoxEx.Caption = caption;

			return messageBoxEx.Show(owner);
		}

		public static MessageBoxExResult Show(IWin32Window owner, string text, string caption, MessageBoxExButtons exButtons)
		{
			MessageBoxEx messageBoxEx = new MessageBoxEx();

			messageBoxEx.Text = text;
			messageBoxEx.Caption = caption;
			messageBoxEx.Buttons = exButtons;

			return messageBoxEx.Show(owner);
		}

		public static MessageBoxExResult Show(IWin32Window owner, string text, string caption, MessageBoxExButtons exButtons, MessageBoxExIcon exIcon)
		{
			MessageBoxEx messageBoxEx = new MessageBoxEx();

			messageBoxEx.Text = text;
			messageBoxEx.Caption = caption;
			messageBoxEx.Buttons = exButtons;
			messageBoxEx.Icon = exIcon;

			return messageBoxEx.Show(owner);
		}

		public static MessageBoxExResult Show(IWin32Window owner, string text, string caption, MessageBoxExButtons exButtons, MessageBoxExIcon exIcon, MessageBoxExButtonIndex exButtonIndex)
		{
			MessageBoxEx messageBoxEx = new MessageBoxEx();

			messageBoxEx.Text = text;
			messageBoxEx.Caption = caption;
			messageBoxEx.Buttons = exButtons;
			messageBoxEx.Icon = exIcon;
			messageBoxEx.AcceptButton = exButtonIndex;

			return messageBoxEx.Show(owner);
		}

		public static MessageBoxExResult Show(IWin32Window owner, string text, string caption, MessageBoxExButtons exButtons, MessageBoxExIcon exIcon, MessageBoxExButtonIndex exButtonIndex, MessageBoxOptions options)
		{
			MessageBoxEx messageBoxEx = new MessageBoxEx();

			messageBoxEx.Text = text;
			messageBoxEx.Caption = caption;
			messageBoxEx.Buttons = exButtons;
			messageBoxEx.Icon = exIcon;
			messageBoxEx.AcceptButton = exButtonIndex;

			return messageBoxEx.Show(owner);
		}

		/// <summary>
		/// The ref flag works both ways: its incoming value sets the check box's starting state,
		/// and the state at close is written back to it.
		/// </summary>
		public static MessageBoxExResult Show(IWin32Window owner, string text, string caption, string detail, string checkbox, ref bool isChecked, MessageBoxExButtons buttons, MessageBoxExIcon icon, MessageBoxExMode exMode)
		{
			MessageBoxEx messageBoxEx = new MessageBoxEx();

			messageBoxEx.Text = text;
			messageBoxEx.Caption = caption;
			messageBoxEx.Details = detail;
			messageBoxEx.CheckBoxText = checkbox;
			messageBoxEx.IsChecked = isChecked;
			messageBoxEx.Buttons = buttons;
			messageBoxEx.Icon = icon;
			messageBoxEx.Mode = exMode;

			MessageBoxExResult result = messageBoxEx.Show(owner);
			// Read only after Show returns, so the caller gets the check box state as the user
			// left it.
			isChecked = messageBoxEx.IsChecked;

			return result;
		}

		#endregion


		#region Properties

		/// <summary>
		/// Caption and the properties below only forward to the form, so reading one returns
		/// whatever the form currently holds.
		/// </summary>
		public string Caption
		{
			get { return m_messageBoxForm.Caption; }
			set { m_messageBoxForm.Caption = value; }
		}

		public string Text
		{
			get { return m_messageBoxForm.Text; }
			set { m_messageBoxForm.Text = value; }
		}

		public string Details
		{
			get { return m_messageBoxForm.Details; }
			set { m_messageBoxForm.Details = value; }
		}

		public string CheckBoxText
		{
			get { return m_messageBoxForm.CheckBoxText; }
			set { m_messageBoxForm.CheckBoxText = value; }
		}

		public bool IsChecked
		{
			get { return m_messageBoxForm.IsChecked; }
			set { m_messageBoxForm.IsChecked = value; }
		}

		public MessageBoxExButtons Buttons
		{
			get { return m_messageBoxForm.ButtonEnum; }
			set { m_messageBoxForm.ButtonEnum = value; }
		}

		public MessageBoxExIcon Icon
		{
			get { return m_messageBoxForm.IconEnum; }
			set { m_messageBoxForm.IconEnum = value; }
		}

		public MessageBoxExButtonIndex AcceptButton
		{
			get { return m_messageBoxForm.AcceptButtonIndex; }
			set { m_messageBoxForm.AcceptButtonIndex = value; }
		}

		public MessageBoxExButtonIndex CancelButton
		{
			get { return m_messageBoxForm.CancelButtonIndex; }
			set { m_messageBoxForm.CancelButtonIndex = value; }
		}

		public bool PlaySound
		{
			get { return m_messageBoxForm.PlaySound; }
			set { m_messageBoxForm.PlaySound = value; }
		}

		public MessageBoxExMode Mode
		{
			get { return m_messageBoxForm.Mode; }
			set { m_messageBoxForm.Mode = value; }
		}

		#endregion


	}
}
