/*
 * A Button that also carries a MessageBoxExResult and can copy itself by reflection.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace Sony.RaldaVo.Dialogs
{
	public class MessageBoxExButton : Button, ICloneable
	{
		MessageBoxExResult m_ExResult;

		#region Methods

		public object Clone()
		{
			MessageBoxExButton button = new MessageBoxExButton();

			// Clone the OTHER properties as well!
			Type type = this.GetType();
			// Public and non-public instance properties are both copied; because ExResult is a
			// public writable property, it is copied too.
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
			foreach (PropertyInfo prop in properties)
			{
				try
				{
					if(prop.CanWrite)
					{
						object prop_value = prop.GetValue(this, null);
						prop.SetValue(button, prop_value, null);
					}
                }
                catch (Exception ex)
                {
					// A property that fails to copy is traced and skipped, so the clone can be
					// partial.
					Trace.WriteLine(ex.Message);
				}
			}

			return button;
		}

		#endregion

		#region Properties

		public MessageBoxExResult ExResult
		{
			get { return m_ExResult; }
			set { m_ExResult = value; }
		}

		#endregion
	}
}
