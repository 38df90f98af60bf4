namespace Sony.RaldaVo.XDCAMExp
{
	using System;
	using Sony.RaldaVo.Kernel;

	/// <summary>
	/// A representation of an XDCAM device. Represents the access method for an XDCAM device (eg. FTP, FileAccessMode) and
	/// the necessary params for IO to that device (IP address and login for FTP, path for FileAccessMode).
	/// </summary>
	[Serializable()]
	public class XDCAMDevice
	{
		#region Nested Types

		/// <summary>
		/// Method of IO to XDCAM
		/// </summary>
		public enum AccessMode 
		{
			/// <summary>
			/// Mode of Access to disc is unknown
			/// </summary>
			Unknown,

			/// <summary>
			/// Mode of Access is FileAccessMode
			/// </summary>
			FileAccessMode, 

			/// <summary>
			/// Mode of Access is FTP
			/// </summary>
			FTP
		}

		#endregion

		#region Private data
		private AccessMode m_accessMode = AccessMode.Unknown ;
		private string m_ipAddress = string.Empty ;
		/// <summary>
		/// Pre-filled so a new FTP device passes the username check in IsValid; only the address
		/// has to be set.
		/// </summary>
		private string m_ftpUsername = ResourceFactory.UT("admin") ;
		private string m_ftpPassword = string.Empty ;
		private string m_path = string.Empty ;
		#endregion

		#region Construction
		/// <summary>
		/// Initializes a new instance of the <see cref="XDCAMDevice"/> class.
		/// </summary>
		/// <remarks>
		/// Initializes a new, invalid, XDCAMDevice object.
		/// </remarks>
		public XDCAMDevice() { }
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a value indicating if the device is valid. 
		/// </summary>
		/// <remarks>
		/// An XDCAMDevice is valid if it has been properly initialized with valid access paramters.
		/// </remarks>
		public bool IsValid
		{
			get 
			{
				// Only the field for the chosen mode is checked, so FTP settings left on a file
				// access device never make it valid.
				if (m_accessMode == AccessMode.FileAccessMode)
					return m_path.Length > 0 ;

				// The password is not checked, so an empty password still counts as a valid FTP
				// device.
				if (m_accessMode == AccessMode.FTP)
					return (m_ipAddress.Length > 0) && (m_ftpUsername.Length > 0) ;
				
				// Unknown, or any other mode value, is never valid whatever the other fields hold.
				return false ;
			}
		}

		/// <summary>
		/// The access method <see cref="Sony.RaldaVo.XDCAMExp.XDCAMDevice.AccessMode"/>
		/// </summary>
		public AccessMode Mode
		{
			get { return m_accessMode ; }
			set { m_accessMode = value ; }
		}

		/// <summary>
		/// The XDCAM IP address, if FTP is used
		/// </summary>
		public string IpAddress
		{
			get { return m_ipAddress ; }
			set	{ m_ipAddress = value ;	}
		}

		/// <summary>
		/// The FTP username, if FTP is used
		/// </summary>
		public string FtpUsername
		{
			get { return m_ftpUsername ; }
			set	{ m_ftpUsername = value ; }
		}

		/// <summary>
		/// The FTP password, if FTP is used
		/// </summary>
		public string FtpPassword
		{
			get { return m_ftpPassword ; }
			set	{ m_ftpPassword = value ; }
		}
		
		/// <summary>
		/// The current XDCAM disc path, must be in the form D:\
		/// </summary>
		public string Path
		{
			get { return m_path ; }
			set {	m_path = value ; }
		}

		/// <summary>
		/// Display XDCAMDevice as a string.
		/// </summary>
		public string DisplayString
		{
			get
			{
				ResourceFactory rm = ResourceFactory.GetInstance();

				// The text shows the one field that identifies the device for its mode: the path
				// for file access, the IP address for FTP.
				switch (m_accessMode)
				{
					case AccessMode.FileAccessMode:
						return rm.GetString("xdcamDeviceFAMModeWithPathArg", m_path);
					case AccessMode.FTP:
						return rm.GetString("xdcamDeviceFTPModeWithArg", m_ipAddress);
					default:
						return rm.GetString("xdcamDeviceUnknown");
				}
			}
		}

		#endregion
	}
}
