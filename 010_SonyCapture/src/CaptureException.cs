/*
 * Builds exceptions for capture failures that carry an optional AdditionalInfo string, an
 * accumulated error-details text, and settings for showing the error in a message box (owner
 * window, style flags, warning flag). The constructor that takes CaptureErrorEventArgs fills both
 * texts from the event's message. ExtractAdditionalInfo and ExtractErrorDetails each look for a
 * named key first, passing its value through RC.LRZ, and fall back to a plain-text key. Details
 * build up in a StringBuilder that is created on first use, one line per AddErrorDetails call.
 * ErrorDetails falls back to ToString when no details were added.
 */
using System ;
using System.Text;
namespace Sony.Capture
{
	/// <summary>
	/// Exception raised for capture errors, carrying optional additional info and error details.
	/// </summary>
	public class CaptureException : System.ApplicationException
	{
		protected static string LRZ( string rezName ) { return RC.LRZ( rezName ); }

		public static uint MB_ICONEXCLAMATION = 0x00000030;
		public static uint MB_OK = 0x00000000;

		public IntPtr HwndOwner = IntPtr.Zero ;
		/// <summary>
		/// MB_OK is 0, so the default style equals MB_ICONEXCLAMATION (0x30): an exclamation icon
		/// with a single OK button.
		/// </summary>
		public uint Style = MB_ICONEXCLAMATION | MB_OK ;
        public bool IncludeErrorDetails = true;
		public bool IsWarning;
		public string AdditionalInfo;
		protected System.Text.StringBuilder myErrorDetails;

		public CaptureException() : base( RC.LRZ( "ExCaptureContext" ) )
 		{ }

		public CaptureException( string message ) : base( message )
		{ }

		public CaptureException( Exception innerException ) : base( RC.LRZ( "ExCaptureContext" ), innerException )
		{ }

		public CaptureException( string message, Exception innerException ) : base( message, innerException ) 
		{ }

		public CaptureException( string message, string additionalInfo ) : base( message )
		{ 
			AdditionalInfo = additionalInfo;
		}

		public CaptureException( Sony.RaldaVo.ExternalVideoDevice.CaptureErrorEventArgs args ) : base( RC.LRZ( "ExCaptureContext" ) )
		{
			Sony.RaldaVo.ExternalVideoDevice.IMessage msg = args.Message;
			// With no message, AdditionalInfo and the details stay unset, and ErrorDetails then
			// returns ToString.
			if ( null != msg )
			{
				ExtractAdditionalInfo( msg );
				ExtractErrorDetails( msg );
			}
		}


		protected bool ExtractAdditionalInfo( Sony.RaldaVo.ExternalVideoDevice.IMessage msg )
		{
			string structureName = null;
			// A FindString result of 0 counts as found; "InfoName" wins over "Info" when both are
			// present.
			if ( msg.FindString( "InfoName", 0, out structureName ) == 0 ) 
			{ 
				AdditionalInfo = RC.LRZ( structureName );
				return true ; 
			}

			string message = null;
			if ( msg.FindString( "Info", 0, out message ) == 0 ) 
			{ 
				AdditionalInfo = message; 
				return true; 
			}

			return false;
		}

		protected bool ExtractErrorDetails( Sony.RaldaVo.ExternalVideoDevice.IMessage msg )
		{
			string structureName = null;
			// "DetailsName" wins over "Details" in the same way; at most one of the two is added.
			if ( msg.FindString( "DetailsName", 0, out structureName ) == 0 )
			{
				AddErrorDetails( RC.LRZ( structureName ) );
				return true;
			}

			string message = null;
			if ( msg.FindString( "Details", 0, out message ) == 0 )
			{
				AddErrorDetails( message );
				return true;
			}

			return false;	
		}


		public void AddErrorDetails( string details )
		{
			if ( null == myErrorDetails ) { myErrorDetails = new System.Text.StringBuilder(); }
			// Each entry ends with CRLF, so adding "a" and then "b" yields "a\r\nb\r\n".
			myErrorDetails.Append( details ); myErrorDetails.Append( "\r\n" );
		}

		public void AddErrorDetails( string fmtDetails, params object [] objz )
		{
			if ( null == myErrorDetails ) { myErrorDetails = new System.Text.StringBuilder(); }
			myErrorDetails.Append( string.Format( fmtDetails, objz ) ); myErrorDetails.Append( "\r\n" );
		}

		public string ErrorDetails
		{
			get
			{
				// With no details added, the exception's full ToString text (type, message and
				// stack trace) is returned instead.
				if ( null == myErrorDetails ) { return this.ToString(); }
				return myErrorDetails.ToString();
			}
        }
    }
}
