/*
 * Validates a combo box paired with a label, subscribing the base HandleChange to every selection
 * change.
 */
using System.Windows.Forms;

namespace Sony.Vegas.Publish
{
	class ComboValidator : Validator
	{
		protected ComboBox myBox;
		
		public ComboValidator(ComboBox box, Label label) : base (box, label)
		{
			this.myBox = box;
			this.myBox.SelectedIndexChanged += HandleChange;
		}
		
		public override bool Validate()
		{
			// SelectedIndex is -1 when nothing is selected, so any chosen item passes.
			return 0 <= myBox.SelectedIndex;
		}
	}
}
