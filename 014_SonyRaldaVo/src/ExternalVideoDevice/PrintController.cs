#region $Header$

//+-------------------------------------------------------------------------
//
// FILE     PrintController.cs
//
// NOTES
//			This class supports the print media controller.
//
#endregion $Header$

using Sony.RaldaVo;

namespace Sony.RaldaVo.ExternalVideoDevice
{
	/// <summary>
	/// The <b>PrintController</b> controls the print context.
	/// </summary>
	/// 
	public class PrintController : VideoDeviceCategory
	{
		#region Constructors

		/// <summary>
		/// Constructs an instance of this class.
		/// </summary>
		/// <param name="controller">Reference to an <see cref="IVideoDeviceController" /> object.</param>
		/// 
		public PrintController(IVideoDeviceController controller) : base(controller)
		{
			#region Initialize Instance Variables

			// Fills myPrintController before InitDeviceCategory is called, which needs the
			// interface.
			controller.GetPrintController(out this.myPrintController);

			#endregion Initialize Instance Variables


			#region Register Interface

			InitDeviceCategory(this.myPrintController);

			#endregion Register Interface
		}

		#endregion Constructors

		#region Device Control

		/// <summary>
		/// Loads the controller.
		/// </summary>
		/// 
		public void Load(out IVideoInfo videoFormat, out IAudioInfo audioFormat)
		{
			this.myPrintController.Load(out videoFormat, out audioFormat);
		}

		/// <summary>
		/// Loads the controller.
		/// </summary>
		/// 
		public void Load()
		{
			IVideoInfo videoFormat = null;
			IAudioInfo audioFormat = null;

			this.Load(out videoFormat, out audioFormat);
		}

		#endregion Device Control

		#region Print Capabilities

		public Sony.RaldaVo.ExternalVideoDevice.PrintModeFlags PrintCapabilities
		{
			get
			{
				Sony.RaldaVo.ExternalVideoDevice.PrintModeFlags printModeFlags = 
					Sony.RaldaVo.ExternalVideoDevice.PrintModeFlags.None;

				// All is passed as the mask of modes to ask about, so the result reports every
				// supported print mode. The local is started at None before the call.
				this.myPrintController.GetPrintCapabilities(Sony.RaldaVo.ExternalVideoDevice.PrintModeFlags.All, out printModeFlags);

				return printModeFlags;
			}
		}
		#endregion Print Capabilities

		#region Instance Variables
		#region Interfaces

		protected IPrintController myPrintController;

		#endregion Interfaces
		#endregion Instance Variables
	}
}
