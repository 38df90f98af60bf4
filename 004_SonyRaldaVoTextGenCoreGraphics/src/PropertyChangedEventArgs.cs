/*
 * Event data carrying the name of one changed property, read back through PropertyName.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics {	using System;

	public class PropertyChangedEventArgs: EventArgs {
		private string propertyName;

		public string PropertyName {
			get { return propertyName; }
		}

		public PropertyChangedEventArgs(string propertyName) :
			base() {
			this.propertyName = propertyName;
		}
	}
}
