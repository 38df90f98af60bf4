using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.Vegas.Publish
{
	/// <summary>
	/// Checks one input control of a dialog. Each change of the control re-validates it, shows the
	/// result on the control's label (error colour while invalid) and raises ValidChanged so that
	/// the dialog can enable its OK button only while every field is valid.
	/// </summary>
	abstract class Validator
	{
		protected Control myControl;
		protected Label myLabel;
		private Color myLabelColor;
		private bool myIsValid;

		public event EventHandler ValidChanged;

		public Validator(Control control, Label label)
		{
			this.myControl = control;
			this.myLabel = label;
			this.myLabelColor = label.ForeColor;
		}

		public abstract bool Validate();

		public bool IsValid
		{
			get { return myIsValid; }
		}

		public Label Label
		{
			get { return myLabel; }
		}

		/// <summary>Re-validates the control and shows the result on its label.</summary>
		public bool UpdateState()
		{
			myIsValid = Validate();
			myLabel.ForeColor = myIsValid ? myLabelColor : Color.Red;
			return myIsValid;
		}

		protected void HandleChange(object sender, EventArgs args)
		{
			UpdateState();
			if (ValidChanged != null)
			{
				ValidChanged(this, EventArgs.Empty);
			}
		}
	}
}
