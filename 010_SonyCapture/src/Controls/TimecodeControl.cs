/*
 * An up-down control that edits a timecode as text made of four two-character fields starting
 * three characters apart: hours, minutes, seconds and frames. The value lives in an editable
 * timecode (myValue), and a read-only copy is made lazily for the Value getter. Typing only marks
 * the text dirty; the text is parsed on Enter, arrow, Home and End keys, on validation, and before
 * an up or down step. A real change replaces myValue, redraws the text and raises ValueChanged,
 * which also drops the cached read-only copy. Two HandlerLocks block nested validation and stop
 * programmatic text writes from counting as user edits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;

using Sony.RaldaVo.Skins;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;



namespace Sony.Capture.Controls
{
	public class TimecodeControl : Sony.RaldaVo.Skins.UpDownBase
	{

		#region Construction and Dispose

		public TimecodeControl( IVideoDeviceCallback callback ) : this( SkinMode.Opaque, callback ) {}

		public TimecodeControl( SkinMode skinMode, IVideoDeviceCallback callback ) : base( skinMode ) 
		{
			// The same callback object is cast to both interfaces, so a callback lacking either
			// one throws InvalidCastException here.
			myHostApp = (IHostApplication) callback;
			myCreateTimecode = (ICreateSMPTETimecode) callback;
			Font = Font.FromHfont( myHostApp.GetUIFont( FontID.System ) );
		}
		#endregion




		#region Properties

		public ISMPTETimecode Value
		{
			get
			{
				// The read-only copy is built on the first read after a change and then reused;
				// OnValueChanged clears it. The getter returns null while myValue is null.
				if (  (null == myValueRO) && (null != myValue) )
				{ myCreateTimecode.CreateReadOnlyFromTimecode( (ISMPTETimecode) myValue, out myValueRO ); }
				return myValueRO;
			}
			set
			{
				SetValueCore( value );
			}
		}

		protected void SetValueCore( ISMPTETimecode value )
		{
			// The caller's timecode is copied into myValue, never kept. ValueChanged fires only
			// when the value goes to null, is first set, changes SMPTE type, or changes BCD
			// encoding; the same type with the same BCD leaves everything untouched.
			bool changed = false;
			SMPTEType newSMPTEType = 0;

			if ( null != value )
			{
				newSMPTEType = value.Type();
			}

			if ( null == value )
			{
				if ( null != myValue )
				{
					myValue = null; 
					changed = true;
				}
			}
			else if ( null == myValue )
			{
				myCreateTimecode.CreateEditFromTimecode( value, out myValue );
				mySMPTEType = myValue.Type();
				changed = true;
			}
			else if ( mySMPTEType != newSMPTEType )
			{
				myValue.InitFromTimecode( value ); 
				mySMPTEType = newSMPTEType;
				changed = true;
			}
			else if ( myValue.ConvertToBCD() != value.ConvertToBCD() )
			{
				myValue.InitFromTimecode( value ); 
				mySMPTEType = newSMPTEType;
				changed = true;
			}

			if ( changed )
			{ 
				RefreshText();
				OnValueChanged( EventArgs.Empty );
			}
		}

		public SMPTEType SMPTEType
		{
			get { return mySMPTEType; }
			set 
			{
				if ( value != mySMPTEType )
				{
					mySMPTEType = value;
					// Changing the type discards the current value (raising ValueChanged if there
					// was one), so no value in the old counting mode remains.
					SetValueCore( null );
				}
			}
		}

		protected bool ValueIsDrop { get { return SMPTEType.DropFrame == mySMPTEType; } }

		public event EventHandler ValueChanged;

		protected virtual void OnValueChanged( EventArgs args ) 
		{ 
			myValueRO = null; 
			if ( null != ValueChanged ) { ValueChanged( this, args ); } 
		}

		public System.Windows.Forms.TextBox EditBox 
		{
			get { return myEditBox; } 
			set  
			{
				// The handlers are removed from the old box before being attached to a new one, so
				// no box is subscribed twice.
				if ( null != myEditBox )
				{
					myEditBox.MouseEnter -= new EventHandler( HandleEditBoxMouseEnter );
					myEditBox.MouseLeave -= new EventHandler( HandleEditBoxMouseLeave );
					myEditBox = null; 
				}
				if ( null != value )
				{
					myEditBox = value; 
					myEditBox.MouseEnter += new EventHandler( HandleEditBoxMouseEnter );
					myEditBox.MouseLeave += new EventHandler( HandleEditBoxMouseLeave );
				}
			} 
		}

		public bool IsAllSelected { get { return ( 0 == EditBox.SelectionStart ) && ( EditBox.SelectionLength == Text.Length ); } }

		public void SelectAll()
		{
			Select( 0, int.MaxValue );
		}

		protected TimecodeField SelectedField
		{
			get
			{
				// A whole-text selection counts as the frames field.
				if ( IsAllSelected ) { return TimecodeField.Frm; }

				int start = EditBox.SelectionStart;
				if ( 0 > start ) { start = 0; }
				if ( maxSelectionStart < start ) { start = maxSelectionStart; }
				// The clamped start maps to a field by integer division by 3: start 7 gives 2
				// (Sec), start 11 gives 3 (Frm).
				return (TimecodeField) (start / 3);
			}
		}

		protected TimecodeField NextField
		{
			get
			{
				if ( IsAllSelected ) { return TimecodeField.Frm; }
				TimecodeField currentField = SelectedField;
				// Stepping stops at Frm here and at Hrs in PrevField; there is no wrap-around.
				if ( TimecodeField.Frm == currentField ) { return TimecodeField.Frm; }
				return (TimecodeField) ( (int)currentField + 1 );
			}
		}

		protected TimecodeField PrevField
		{
			get
			{
				if ( IsAllSelected ) { return TimecodeField.Hrs; }
				TimecodeField currentField = SelectedField;
				if ( TimecodeField.Hrs == currentField ) { return TimecodeField.Hrs; }
				return (TimecodeField) ( (int)currentField - 1 );
			}
		}

		protected void SelectField()
		{
			SelectField( SelectedField );
		}

		protected void SelectField( TimecodeField field )
		{
			// Field n covers characters 3n and 3n+1; for example, Min selects characters 3–4.
			Select( 3 * (int) field, 2 );
		}

		#endregion

		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated(e);
			// This is a fallback for when OnControlAdded did not already capture the text box.
			if ( null == EditBox )
			{
				foreach ( Control child in Controls )
				{
					if ( child is System.Windows.Forms.TextBox ) { EditBox = child as System.Windows.Forms.TextBox; break; }
				}
			}
		}

		protected override void OnHandleDestroyed( EventArgs e )
		{
			EditBox = null;
			base.OnHandleDestroyed( e );
		}

		public override void UpButton() 
		{
			TimecodeField currentField = SelectedField;
			IEditSMPTETimecode newTimecode = myValue;
			// Unapplied typed text is parsed first, so the step acts on what is shown. If parsing
			// yields null, nothing changes.
			if ( myTextIsDirty ) { newTimecode = ParseEditText(); }
			if ( null == newTimecode ) { return; }

			switch ( currentField )
			{
				case TimecodeField.Hrs:
					newTimecode.AddHours( 1 );
					break;
				case TimecodeField.Min:
					if ( ValueIsDrop ) { DropAddMinutes( newTimecode, 1 ); }
					else { newTimecode.AddMinutes( 1 ); }
					break;
				case TimecodeField.Sec:
					newTimecode.AddSeconds( 1 );
					break;
				case TimecodeField.Frm:
					newTimecode.AddFrames( 1 );
					break;
			}
			// newTimecode may be a new object from ParseEditText, which replaces myValue. The
			// field under the caret is reselected after the text is redrawn.
			myValue = newTimecode;
			RefreshText();
			SelectField( currentField );
			OnValueChanged( EventArgs.Empty );
		}
		
		public override void DownButton() 
		{
			TimecodeField currentField = SelectedField;
			IEditSMPTETimecode newTimecode = myValue;
			if ( myTextIsDirty ) { newTimecode = ParseEditText(); }
			if ( null == newTimecode ) { return; }

			switch ( currentField )
			{
				case TimecodeField.Hrs:
					newTimecode.SubtractHours( 1 );
					break;
				case TimecodeField.Min:
					// In drop-frame mode, minutes go through DropAddMinutes; -1 steps down.
					if ( ValueIsDrop ) { DropAddMinutes( newTimecode, -1 ); }
					else { newTimecode.SubtractMinutes( 1 ); }
					break;
				case TimecodeField.Sec:
					newTimecode.SubtractSeconds( 1 );
					break;
				case TimecodeField.Frm:
					newTimecode.SubtractFrames( 1 );
					break;
			}
			myValue = newTimecode;
			RefreshText();
			SelectField( currentField );
			OnValueChanged( EventArgs.Empty );
		}

		private void DropAddMinutes( IEditSMPTETimecode value, int minIncrement )
		{
			uint frm = value.Frames();
			uint sec = value.Seconds();
			uint min = value.Minutes();
			uint hrs = value.Hours();

			// Cook up virtual timecode to replicate rounding by drop frame timecode.
			if ( (2 == frm) && (0 == sec) && ((min % 10) != 0)) { frm = 0; }
			// Paranoia - handle 24+ hour timecode values.
			min = min + hrs * 60 + 60 * 24; 
			// (uint)-1 wraps, so this adds -1. The 24*60 offset keeps the sum non-negative:
			// 00:00:00;00 stepped down gives 0+1440-1=1439, which becomes 23:59. Likewise,
			// 00:09:00;02 stepped up has frm zeroed, min becomes 10, and since 10%10==0 the frame
			// stays 0, giving 00:10:00;00.
			min += (uint) minIncrement;
			min %= 24 * 60;  // force wrap around in the range of a full day in hour minutes.
			hrs = min / 60; 
			min %= 60;
			// At this point, since we are facing drop frame counting,  
			// we are at start of minutes field.
			// We re-create the lost frame numbers that we cooked up.
			if ( (2 > frm) && (0 == sec) && ((min % 10) != 0) ) { frm = 2; }
			value.InitFromSettings( SMPTEType.DropFrame, hrs, min, sec, frm );
		}


		protected override void UpdateEditText()  
		{
			string timecodeText = String.Empty;

			if ( null != myValue ) 
			{
				myValue.CreateTimecodeString( out timecodeText );
			}
			if ( Text != timecodeText )
			{
				// The lock keeps OnTextBoxTextChanged from marking this programmatic write as
				// dirty.
				using ( myIgnoreTextDirty.Lock() )
				{
					Text = timecodeText;
				}
			}

			// Dirty is cleared even when the text did not change, so any pending typed edit is
			// discarded; Escape relies on this.
			myTextIsDirty = false ;
		}

		protected IEditSMPTETimecode ParseEditText()
		{
			IEditSMPTETimecode retTimecode = null;

			try
			{
				bool add = false;
				bool subtract = false;
				string input = this.Text.Trim();
				// Blank text parses as "0".
				if ( String.IsNullOrEmpty( input ) ) { input = "0"; }

				// A leading sign makes the input relative. "+" adds its frame count to the current
				// value. "-" subtracts, clamping at 0 rather than wrapping, and gives 0 when there
				// is no current value. TrimStart removes repeated signs, so "++5" acts like "+5".
				if ( input.StartsWith( "+" ) )
				{
					add = true;
					input = input.TrimStart( '+' );
				}
				else if ( input.StartsWith( "-" ) )
				{
					subtract = true;
					input = input.TrimStart( '-' );
				}
				myCreateTimecode.CreateEditFromTimecodeString( mySMPTEType, input, out retTimecode );
				if ( add )
				{
					uint newValue = retTimecode.ConvertToFrameCount();
					if ( null != myValue ) { newValue += myValue.ConvertToFrameCount(); }
					retTimecode.UpdateWithFrameCount( newValue );
				}
				else if (subtract )
				{
					uint sumValue = retTimecode.ConvertToFrameCount();
					if ( null == myValue ) 
					{ 
						sumValue = 0; 
					}
					else
					{
						uint newValue = myValue.ConvertToFrameCount();
						if ( newValue > sumValue ) {  sumValue = newValue - sumValue; }
						else { sumValue = 0; }
					}
					retTimecode.UpdateWithFrameCount( sumValue );
				}
			}
			catch ( Exception ex )
			{
				DPF( ex.ToString() );
			}

			return retTimecode;
		}

		protected override void ValidateEditText() 
		{
			// Nested calls made while a validation is running, and calls with no pending edit,
			// return at once.
			if ( myIgnoreValidation.Locked ) { return; }
			if ( ! myTextIsDirty ) { return; }

			using ( myIgnoreValidation.Lock() )
			{
				IEditSMPTETimecode newValue = ParseEditText();
				if ( null == newValue ) { return; }

				bool changed = false;
				if ( null == myValue )
				{
					changed = true;
				}
				else if ( newValue.ConvertToBCD() != myValue.ConvertToBCD() )
				{
					changed = true;
				}
				
				if ( changed )
				{
					myValue = newValue;
					RefreshText();
					OnValueChanged( EventArgs.Empty );
				}
				else
				{
					RefreshText();
				}
			}
		}

		protected override void OnValidating( System.ComponentModel.CancelEventArgs args )
		{
			base.OnValidating( args );
			ValidateEditText();
		}
		
		protected void RefreshText() 
		{ 
			// ChangingText is held true only while UpdateEditText runs.
			ChangingText = true ; 
			UpdateEditText(); 
			ChangingText = false ; 
		}

		protected override void OnEnter( EventArgs args )
		{
			base.OnEnter( args );
			// Selecting everything on entry lets typing replace the whole timecode.
			if ( null != myValue ) { SelectAll(); }
		}

		protected void HandleEditBoxMouseEnter( object sender, EventArgs args )
		{ 
			myIsMouseInEditBox = true; 
		}

		protected void HandleEditBoxMouseLeave( object sender, EventArgs args )
		{ 
			myIsMouseInEditBox = false;
		}

		protected override void OnMouseDown( MouseEventArgs args )
		{
			if ( myIsMouseInEditBox ) 
			{
				OnEditBoxMouseDown( args ); 
			}
			base.OnMouseDown( args );
		}

		protected override void OnMouseUp( MouseEventArgs args )
		{
			if ( myIsMouseInEditBox )
			{ 
				OnEditBoxMouseUp( args );
				base.OnMouseUp(args);
			}
			else
			{
				// When the mouse is outside the edit box, the first child control is repainted
				// before and after the base handling.
				Controls[0].Refresh();
				base.OnMouseUp(args);
				Controls[0].Refresh();
			}
		}

		protected virtual void OnEditBoxMouseDown( MouseEventArgs args )
		{ 
		}

		protected virtual void OnEditBoxMouseUp( MouseEventArgs args )
		{ 
			// A left click with an odd click count that leaves no selection selects the field
			// under the caret; a double click keeps the text box's own behavior.
			if ( ( 0 == EditBox.SelectionLength ) 
				&& ( MouseButtons.Left == args.Button )
				&& ( ( 1 == (args.Clicks % 2) ) )
			) 
			{ 
				SelectField(); 
			}
		}

		protected override void OnTextBoxTextChanged( object source, EventArgs args )
		{ 
			// Only the first user change after a redraw sets the flag; writes under
			// myIgnoreTextDirty never do.
			if ( myTextIsDirty ) { return; }
			if ( myIgnoreTextDirty.Locked ) { return; }
			myTextIsDirty = true;  
		}

		protected override void OnTextBoxKeyDown( object source, KeyEventArgs args ) 
		{ 
			// The Ctrl state is remembered for the following KeyPress, which lets every character
			// through while Ctrl is down.
			myControlKeyIsDown = args.Control;
			switch ( args.KeyCode )
			{
				case Keys.Enter:
					ValidateEditText() ;
					SelectAll();
					args.Handled = true;
					break;
				case Keys.Right:
				{
						// The target field is read before validation, because validation may
						// rewrite the text.
						TimecodeField nextField = NextField;
						ValidateEditText();
						SelectField( nextField );
						args.Handled = true;
					}
					break;
				case Keys.Left:
				{
						TimecodeField nextField = PrevField;
						ValidateEditText();
						SelectField( nextField ); 
						args.Handled = true;
					}
					break;
				case Keys.Escape:
					// Redraws the text from myValue, dropping typed edits.
					RefreshText() ;
					SelectAll();
					args.Handled = true;
					break;
				case Keys.Home:
					ValidateEditText();
					SelectField( TimecodeField.Hrs );
					args.Handled = true;
					break;
				case Keys.End:
					ValidateEditText();
					SelectField( TimecodeField.Frm );
					args.Handled = true;
					break;
				default:
					base.OnTextBoxKeyDown( source, args );
					break;
			}
		}

		protected override void OnTextBoxKeyPress( object source, KeyPressEventArgs args )
		{
			if ( myControlKeyIsDown ) { base.OnTextBoxKeyPress( source, args ); return; }

			// Only digits, signs, '.', ':', ';', backspace, delete and tab reach the base handler;
			// all other characters are swallowed.
			switch ( args.KeyChar )
			{
					case '\b': 
					case '+': 
					case '-':
					case '.':
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
					case ':':
					case ';':
					case '\x7f': // delete key 
					{
						base.OnTextBoxKeyPress( source, args );
					} 
					break;
				case '\t':
					{
						base.OnTextBoxKeyPress( source, args );
					} 
					break;
				default :
				{
						args.Handled = true ;
					}
					break;
			}
		}

		protected override void OnControlAdded( ControlEventArgs args )
		{
			// The base class adds its text box as a child; capturing it here is how EditBox first
			// gets set.
			if ( args.Control is System.Windows.Forms.TextBox ) { EditBox = args.Control as System.Windows.Forms.TextBox; }
			base.OnControlAdded(args);
		}

		protected override void OnControlRemoved( ControlEventArgs args )
		{
			base.OnControlRemoved(args);
			// Clearing EditBox also unhooks its mouse handlers.
			if ( args.Control is System.Windows.Forms.TextBox ) { EditBox = null; }
		}

		protected void DPF( string fmt, params object [] objects )
		{
		}


		/// <summary>
		/// This is the largest selection start still mapped to a field: 11/3 = 3, which is Frm.
		/// </summary>
		const int maxSelectionStart = 11;

		private IHostApplication myHostApp;
		private ICreateSMPTETimecode myCreateTimecode;

		private SMPTEType mySMPTEType;
		private IEditSMPTETimecode myValue = null;
		private ISMPTETimecode myValueRO = null;

		System.Windows.Forms.TextBox myEditBox = null;

		/// <summary>
		/// Handlers check Locked and skip their work while a Lock() scope is open.
		/// </summary>
		protected HandlerLock myIgnoreValidation = new HandlerLock();
		protected HandlerLock myIgnoreTextDirty = new HandlerLock();


		protected bool myIsMouseInEditBox = false;
		/// <summary>
		/// Set by the first user edit and cleared by UpdateEditText; while set, stepping and
		/// validation parse the text instead of using myValue.
		/// </summary>
		protected bool myTextIsDirty = false;
		protected bool myControlKeyIsDown = false;

		protected enum TimecodeField
		{
			Hrs,
			Min,
			Sec,
			Frm
		}

	}
}
