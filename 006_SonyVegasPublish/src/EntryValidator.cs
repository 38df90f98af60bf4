/*
 * Validates a text box paired with a label and subscribes the base HandleChange to each text
 * change. Text passes only when it is non-empty, within an optional length limit and free of
 * listed characters.
 */
using System;
using System.Windows.Forms;

namespace Sony.Vegas.Publish
{
	class EntryValidator : Validator
	{
		protected TextBox myBox;
		/// <summary>
		/// Zero or negative turns the length check off; with 120, text of 121 characters fails.
		/// </summary>
		public int MaxChars;
		/// <summary>
		/// Null turns the character check off.
		/// </summary>
		public char[]InvalidChars;

		public EntryValidator(TextBox box, Label label) : base (box, label)
		{
			this.myBox = box;
			this.myBox.TextChanged += HandleChange;
		}
	
		public EntryValidator(TextBox box, Label label, int maxChars) : base (box, label)
		{
			this.myBox = box;
			this.MaxChars = maxChars;
			this.myBox.TextChanged += HandleChange;
		}
	
		public EntryValidator(TextBox box, Label label, int maxChars, char[]invalidChars) : base (box, label)
		{
			this.myBox = box;
			this.MaxChars = maxChars;
			this.InvalidChars = invalidChars;
			this.myBox.TextChanged += HandleChange;
		}
	
		public override bool Validate()
		{
			string text = myBox.Text;
			// Check that it's not empty
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
	
			// Check that it's not too long
			if (0 < MaxChars && MaxChars < text.Length)
			{
				return false;
			}
			
			// Check that it doesn't have invalid characters
			if (InvalidChars != null && 0 <= text.IndexOfAny(InvalidChars))
			{
				return false;
			}
	
			return true;
		}
	}
}
