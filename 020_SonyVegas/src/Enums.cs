using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Sony.Vegas {
	//*
	//* Undo block class
	//* 

	//// <summary>
	//// Derived from a System.IDisposable, allows a using block around a section of
	//// code that modifies a project and prevent undo as in this example:
	////   using (Sony.Vegas.UndoBlock blk = new Sony.Vegas.UndoBlock("create"))
	////   { 
	////     project.Tracks.Add(new VideoTrack());
	////     // blk.Cancel = true; // to cancel the undo block, such as if an error occurs.
	////   }
	//// </summary>
	public class UndoBlock : IDisposable {
		private bool myCancel = false;
		private Project myProject;
		private int myHr = 1;	// NOTE: only a successful start (0) makes Dispose() finish the undo block.
		//// <summary>
		//// Constructor
		//// </summary>
		//// <param name="label">label for the undo command that gets created.</param>
		public UndoBlock(Project project, string label) {
			myProject = project;
			// The start result is kept because Dispose finishes the block only when it is 0. If
			// this call throws, no UndoBlock exists, so nothing is left to dispose.
			myHr = myProject.GetCOM().StartUndoBlock(label);
		}
		//// <summary>
		//// Constructor that uses the ActiveProject property to determine which project to
		//// use as we use "using blocks".
		//// </summary>
		//// <param name="label">Label for the undo command that gets created.</param>
		public UndoBlock(string label)
			: this(Project.ActiveProject, label) {
		}
		//// <summary>
		//// Finish an undo block; typically called implicitly from the end of a "using" block.
		//// </summary>
		public void Dispose() {
			if (0 == myHr) {
				myProject.GetCOM().FinishUndoBlock(myCancel);
				// Resetting to 1 makes a second Dispose do nothing, so each successful start is
				// finished at most once.
				myHr = 1;
			}
		}

		/// <summary>
		/// The flag is read only inside Dispose, so it must be set before the using block ends;
		/// setting it after Dispose has no effect.
		/// </summary>
		public bool Cancel {
			get { return myCancel; }
			set { myCancel = value; }
		}
	} // UndoBlock class

	//*
	//* Project events
	//* 

	public class ProjectOpeningEventArgs : EventArgs {
		public readonly string ProjectFile;

		internal ProjectOpeningEventArgs(object com) {
			// The cast throws InvalidCastException if the object does not implement
			// IMessageEventArgs.
			IMessageEventArgs args = (IMessageEventArgs)com;
			ProjectFile = args.Message;
		}
	} // ProjectOpeningEventArgs

	public class MissingMediaEventArgs : EventArgs {
		private IMissingMediaEventArgs args;

		internal MissingMediaEventArgs(object com) {
			// The COM arguments are kept, so MissingMedia and IgnoreMissingMedia read and write
			// through them on each access.
			this.args = (IMissingMediaEventArgs)com;
		}

		public string MissingMedia {
			get { return this.args.MissingMedia; }
		}

		public bool IgnoreMissingMedia {
			set { this.args.IgnoreMissingMedia = value; }
		}

	} // MissingMediaEventArgs
	
	[Serializable]
	public class RenderStatusEventArgs : EventArgs {
		public readonly string ErrorMessage;
		public readonly RenderStatus Status = RenderStatus.Unknown;
		public readonly int Result = 1;
		public readonly int PercentComplete = -1;
		// This will be used to trim leading whitespace off of the error message
		private static char[] theCharsToTrimFromTheStartOfErrorMessages = new char[] {
			'\n'
		};

		internal RenderStatusEventArgs(object comArgs) {
			IRenderStatusEventArgs args = (IRenderStatusEventArgs)comArgs;
			PercentComplete = args.PercentComplete;
			Status = args.Status;
			// Result and ErrorMessage are read only for a failed render; for any other status
			// Result stays 1 and ErrorMessage stays null.
			if (RenderStatus.Failed == Status) {
				Result = args.Result;
				string error = args.ErrorMessage;
				if (error != null) {
					// Only leading '\n' characters are removed; "\n\nabc" becomes "abc", but
					// "\r\nabc" is unchanged because '\r' comes first.
					ErrorMessage = error.TrimStart(theCharsToTrimFromTheStartOfErrorMessages);
				}
			}

		}  // RenderStatusEventArgs constructor

		/// <summary>
		/// This constructor sets only Status, leaving Result at 1, PercentComplete at -1 and
		/// ErrorMessage null.
		/// </summary>
		public RenderStatusEventArgs(RenderStatus status) {
			Status = status;
		} // RenderStatusEventArgs constructor

		public string ResultDescription() {
			// Without a message, the status name is returned instead, so the result is never null.
			if (ErrorMessage != null) {
				return (ErrorMessage);
			} else {
				return (Status).ToString();
			}
		} // ResultDescription

	} // class RenderStatusEventArgs
	
	public class StatusLogEventArgs : EventArgs {
		public readonly string Message;

		internal StatusLogEventArgs(object com) {
			IMessageEventArgs args = (IMessageEventArgs)com;
			Message = args.Message;
		}
	} // StatusLogEventArgs


	//*
	//* Script Host
	//* 

	//// <summary>
	//// Arg Info encapsulates the "name" and "value" for a value passed in on the
	//// command line for scripts.  
	//// 
	//// Values are delimited by ampersand '&'. Names and values are 
	//// delimited by equal '=' or colon ':'; names are not required to be present.
	//// 
	//// For example: cmdline="name1&name2=value2"
	//// 
	//// These will be produced in the list as:
	//// 
	//// Name: "name1"
	//// Value: empty string (can be tested constant valure empty string)
	//// 
	//// Name: "name2"
	//// Value: "value2"
	//// </summary>
	public class ScriptArg {
		//// <summary>
		//// List of characters that are not spported for values
		//// </summary>
		public static char[] InvalidCharacters = new char[] { '&' };
		//// <summary>
		//// List of charcters used in forming the list - not supported in names or values
		//// </summary>
		public static char[] SeparatorCharacters = new char[] { ':', '=' };

		//// <summary>
		//// Check to see if the name string does not have invalid characters.
		//// </summary>
		//// <param name="val">the string to check</param>
		//// <returns>whether the string has no invalid characters and therefore is valid</returns>
		public static bool IsValidNameString(string val) {
			// A name must be non-empty and free of '&', ':' and '='.
			return (
				!string.IsNullOrEmpty(val) &&
				val.IndexOfAny(ScriptArg.InvalidCharacters) < 0 &&
				val.IndexOfAny(ScriptArg.SeparatorCharacters) < 0);
		}

		//// <summary>
		//// Check to see if the value string does not have invalid characters.  Empty
		//// values are valid.
		//// </summary>
		//// <param name="val">the string to check</param>
		//// <returns>whether the string has no invalid characters and therefore is valid</returns>
		public static bool IsValidValueString(string val) {
			// A value may be null or empty; otherwise it must avoid the same characters as a name.
			return (
				string.IsNullOrEmpty(val) ||
				(
					val.IndexOfAny(ScriptArg.InvalidCharacters) < 0 &&
					val.IndexOfAny(ScriptArg.SeparatorCharacters) < 0)
				);
		}

		//// <summary>
		//// Name part of the script arugment
		//// </summary>
		public string Name = null;
		//// <summary>
		//// Value part of the script argument
		//// </summary>
		public string Value = null;

		//// <summary>
		//// Constructor
		//// </summary>
		public ScriptArg() {
		}

		//// <summary>
		//// Constructor for building from a string
		//// </summary>
		//// <param name="szArg">incoming string that is in name=value form</param>
		public ScriptArg(string szArg) {
			// a null string would result in an
			// empty valued name
			if (szArg != null) {
				// scan for a separator in the argument string
				int iSep = szArg.IndexOfAny(ScriptArg.SeparatorCharacters);
				// The split happens at the first ':' or '=' only. For example, "a=b:c" gives Name
				// "a" and Value "b:c", and "=x" gives an empty Name with Value "x".
				if (iSep >= 0) {
					Name = szArg.Substring(0, iSep);
					Value = szArg.Substring(iSep+1);
				} else {
					// no separator means its all value
					Value = szArg;
				}
			}
		}

		//// <summary>
		//// Build a proper form of the individual script argument
		//// </summary>
		//// <returns>"name=value"</returns>
		public override string ToString() {
			// A null Name or Value formats as nothing, so Name null with Value "x" yields "=x".
			return (string.Format("{0}={1}", Name, Value));
		}

		//// <summary>
		//// Build argument into a string builder. This avoids needing to create
		//// lots of immuatable strings in a loop.
		//// </summary>
		//// <param name="sz">The StringBuilder object to add the string to.</param>
		internal void BuildString(System.Text.StringBuilder sz) {
			sz.Append(Name);
			sz.Append('=');
			sz.Append(Value);
		}
	} // class ScriptArg

	//// <summary>
	//// Collection class for maintaining objects of type ScriptArg to control access.
	//// </summary>
	public class ScriptArgs : System.Collections.CollectionBase {
		//// <summary>
		//// Character list that is used to split out the arguments.
		//// </summary>
		public static char[] SeparatorCharacters = new char[] { '&' };

		//// <summary>
		//// Add a ScriptArg to the collection.
		//// </summary>
		//// <param name="aArg">ScriptArg object to add to collection.</param>
		public void Add(ScriptArg aArg) {
			List.Add(aArg);
		}
		//// <summary>
		//// Remove a ScriptArg from the collection.
		//// </summary>
		//// <param name="index">Index of ScriptArg object to remove from collection.</param>
		public void Remove(int index) {
			// An out-of-range index is ignored here, while the indexer passes it straight to List.
			if (index > Count - 1 || index < 0) {
				return;
			}
			List.RemoveAt(index);
		}
		//// <summary>
		//// Indexer accessor for fetching ScriptArg object out of collection.
		//// </summary>
		public ScriptArg this[int index] {
			get {
				return ((ScriptArg)List[index]);
			}
			set {
				List[index] = value;
			}
		}
		//// <summary>
		//// Check for whether a ScriptArg exists by Name string, using ignore case search.
		//// </summary>
		//// <param name="sKey">Name of the argument to search for.</param>
		//// <returns>Whether an argument with that name exists in the collection.</returns>
		public bool Exists(string sKey) {
			return (Exists(sKey, true));
		}
		//// <summary>
		//// Check for whether a ScriptArg exists by Name string, using preferred ignore case flag
		//// </summary>
		//// <param name="sKey">Name of the argument to search for</param>
		//// <param name="fIgnoreCase">preference for whether to ignore case in the search</param>
		//// <returns>Whether an argument with that name exists in the collection.</returns>
		public bool Exists(string sKey, bool fIgnoreCase) {
			foreach (ScriptArg arg in List) {
				// string.Compare treats two nulls as equal, so a null key matches an argument
				// whose Name is null, such as one parsed from text with no separator.
				if (0 == string.Compare(sKey, arg.Name, fIgnoreCase)) {
					return true;
				}
			}
			return false;
		}
		//// <summary>
		//// Return the Value of the argument with the specified name, using the ignore case search.
		//// </summary>
		//// <param name="sKey">Name of the argument to search for</param>
		//// <returns>null if the argument with that name does not exist </returns>
		public string ValueOf(string sKey) {
			return (ValueOf(sKey, true));
		}
		//// <summary>
		//// Return the Value of the argument with the specified name, using a preferred
		//// ignore case flag.
		//// </summary>
		//// <param name="sKey">Name of the argument to search for</param>
		//// <param name="fIgnoreCase">preference for whether to ignore case in the search</param>
		//// <returns>null if the argument with that name does not exist </returns>
		public string ValueOf(string sKey, bool fIgnoreCase) {
			// Names may repeat; the first match in collection order wins, and later duplicates are
			// never returned.
			foreach (ScriptArg arg in List) {
				if (0 == string.Compare(sKey, arg.Name, fIgnoreCase)) {
					return (arg.Value);
				}
			}
			return null;
		}
		//// <summary>
		//// Return boolean representation of the value of the specified name. This also use "0"
		//// being false and "1" being true, in addition to being able to process "true" or "false"
		//// which is typically recognized by bool.Parse.
		////
		//// This is a ToString() compatible format which is what should be produced by scripts saving
		//// arguments onto the command line.
		//// </summary>
		//// <param name="sKey">name of the ScriptArg object.</param>
		//// <returns>Boolean representation of the value of the item, or false if not found.</returns>
		public bool AsBool(string sKey) {
			// A missing argument makes bool.Parse throw ArgumentNullException, which gives false.
			// Text bool.Parse rejects goes through AsInt, where "1" or "2" gives true and "0" or
			// "abc" gives false.
			bool result = false;
			try {
				result = bool.Parse(ValueOf(sKey));
			} catch (ArgumentNullException) {
			} catch (FormatException) {
				result = (0 != AsInt(sKey));
			}
			return result;
		}
		//// <summary>
		//// Return integer representation of the value of the specified named item.
		//// </summary>
		//// <param name="sKey">name of the ScriptArg object.</param>
		//// <param name="iDefault">default value to return if unable to convert from argument.</param>
		//// <returns>Integer version of mthe value, or the iDefault value.</returns>
		public int AsInt(string sKey, int iDefault) {
			int result = iDefault;
			try {
				// Only a missing or non-numeric value falls back to iDefault; a number outside int
				// range such as "3000000000" raises OverflowException, which is not caught here.
				result = int.Parse(ValueOf(sKey));
			} catch (ArgumentNullException) {
				result = iDefault;
			} catch (FormatException) {
				result = iDefault;
			}
			return result;
		}
		//// <summary>
		//// Return integer representation of the value of the specified named item.
		//// </summary>
		//// <param name="sKey">name of the ScriptArg object.</param>
		//// <returns>integer result or 0 if the named item does not exist.</returns>
		public int AsInt(string sKey) {
			return AsInt(sKey, 0);
		}
		//// <summary>
		//// Return 64 bit integer representation of the value of the specified named item.
		//// </summary>
		//// <param name="sKey">name of the ScriptArg object.</param>
		//// <param name="llDefault">default value to return if unable to convert from argument.</param>
		//// <returns>64 bit Integer version of mthe value, or the llDefault value.</returns>
		public Int64 AsInt64(string sKey, Int64 llDefault) {
			Int64 result = llDefault;
			try {
				// As in AsInt, only a missing or non-numeric value returns llDefault;
				// OverflowException from Int64.Parse is not caught.
				result = Int64.Parse(ValueOf(sKey));
			} catch (ArgumentNullException) {
				result = llDefault;
			} catch (FormatException) {
				result = llDefault;
			}
			return result;
		}
		//// <summary>
		//// Return 64 bit integer representation of the value of the specified named item.
		//// </summary>
		//// <param name="sKey">name of the ScriptArg object.</param>
		//// <returns>64 bit integer result or 0 if the named item does not exist.</returns>
		public Int64 AsInt64(string sKey) {
			return AsInt64(sKey, 0);
		}
		//// <summary>
		//// More full featured method of returning a Timecode value in a specific format.
		//// Can specify the default format of the Timecode object using the tcDefault. This is an
		//// overloaded Sony.Vegas.Timecode object that houses a Timecode value. Passing this in is
		//// for the purpose of helping the default Timecode understand what format it will be in (for example,
		//// if hours is 0 and feet is 1, then perhaps frames is 8.  The point is that it will give a hint
		//// about the overall range to the object).
		//// </summary>
		//// <param name="sKey">Argument to search for.</param>
		//// <param name="tcDefault">Default Timecode, used when converting from a string fails. It
		////   is also used to understand the bounds of the possible values so that using a simple number gives you,
		////   the scripter, the possibility of parsing the value in the "Main value" location in the enumeration
		////   for the ruler.</param>
		//// <param name="fmt">The preferred format that the Timecode object should be formatted in.</param>
		//// <returns>Timecode representation of the incoming string value.</returns>
		public Timecode AsTimecode(string sKey, Timecode tcDefault, RulerFormat fmt) {
			Timecode tc = tcDefault;
			try {
				// tcDefault also supplies the project passed to FromString, so it is dereferenced
				// even when the argument is missing. Only ArgumentNullException and
				// FormatException are turned into tcDefault.
				tc = ProjectTimecode.FromString(tcDefault.Project, ValueOf(sKey), fmt);
			} catch (ArgumentNullException) {
				tc = tcDefault;
			} catch (FormatException) {
				tc = tcDefault;
			}
			return tc;
		}
		//// <summary>
		//// More full featured method of returning a Timecode value in a specific format.
		//// It will derive the preferred format from tcDefault.
		//// </summary>
		//// <param name="sKey">Argument to search for.</param>
		//// <param name="tcDefault">Default Timecode, used when converting from a string fails. It
		////   is also used to understand the bounds of the possible values so that using a simple number gives you,
		////   the scripter, the possibility of parsing the value in the "Main value" location in the enumeration
		////   for the ruler.</param>
		//// <returns>Timecode representation of the incoming string value.</returns>
		public Timecode AsTimecode(string sKey, Timecode tcDefault) {
			return AsTimecode(sKey, tcDefault, RulerFormat.Unknown);
		}
		//// <summary>
		//// Simple form of return the value of the specified named argument as a Timecode,
		//// using a new instance of the Timecode constructed object as the lens to view
		//// the incoming argument through (converting from string formatting).
		//// </summary>
		//// <param name="sKey">Argument to search for.</param>
		//// <returns>Timecode value from the text value.</returns>
		public Timecode AsTimecode(string sKey) {
			// A fresh Timecode is built on each call to serve as both the default and the project
			// source.
			return AsTimecode(sKey, new Timecode());
		}
		//// <summary>
		//// Build a proper representation of the entire set of script variables
		//// into an '&' seperated list in "name=value" format.
		//// </summary>
		//// <returns>"name1=value1&name2=value2"</returns>
		public override string ToString() {
			System.Text.StringBuilder sz = new System.Text.StringBuilder();
			// The counter puts '&' between items but not before the first, giving "a=1&b=2" for
			// two arguments. Names and values are written as they are, so the text splits back
			// into the same arguments only when each passes the IsValid checks.
			int i = 0;
			foreach (ScriptArg arg in this) {
				if (0 != i) {
					sz.Append('&');
				}
				arg.BuildString(sz);
				i++;
			}
			return (sz.ToString());
		}
		//// <summary>
		//// Initialize from the Xml representation of the strings
		//// </summary>
		//// <param name="rootNode">Xml Node that contains the ScriptArg nodes.</param>
		//// <example>
		//// <Parameters>
		//// <ScriptArg name="some text example" value="some text example"/>
		//// <ScriptArg name="does it have a value">some value</ScriptArg>
		//// <ScriptArg name="some text example">checkbox=True</ScriptArg>
		//// </Parameters>
		//// </example>
		public void InitFromXml(System.Xml.XmlNode rootNode) {
			// a null node assumes an associated valid list that 
			// was never created, meaning it should be an
			// empty list.
			if (null == rootNode) {
				// A null node leaves the collection as it is; items already present are kept,
				// because this method only appends.
				return;
			}
			// Any exception ends the scan, but arguments added before it stay in the collection.
			try {
				// Find the ScriptArg sub-children of this node.
				// It allows specifying the name in attributes
				// decoration, and then either the value in the 
				// attributes or in the text of the node.
				//
				// name="string" value="string"
				// -or-
				// name="string">string</ScriptArg>
				//
				// The most common format is the first one because
				// it easily contains '&' characters without XML format
				// translations to '&amp;'
				// 
				foreach (System.Xml.XmlElement elem in rootNode.SelectNodes("ScriptArg")) {
					// An element without a usable name (empty, or containing '&', ':' or '=') is
					// skipped without error.
					string sName = elem.GetAttribute("name");
					if (ScriptArg.IsValidNameString(sName)) {
						string sValue;
						// The value attribute wins over the element text when both are present.
						if (elem.HasAttribute("value")) {
							sValue = elem.GetAttribute("value");
						} else {
							sValue = elem.InnerText;
						}
						// A value containing '&', ':' or '=' fails this check and the whole
						// element is dropped without error; an empty value is kept.
						if (ScriptArg.IsValidValueString(sValue)) {
							ScriptArg arg = new ScriptArg();
							arg.Name = sName;
							arg.Value = sValue;
							// Duplicate names are added as they come, and lookups return the
							// first.
							this.Add(arg);
						}
					}
				}
			} catch {
				// catch the exception from the search, just
				// return with whatever composition we ended
				// up with.
			}
		} // InitFromXml
	} // Class ScriptArgs

	//// <summary>
	//// Script class - holds the static context of the running script: the host
	//// application object, the arguments passed to the script, the path to the
	//// script file and its local settings document.
	//// </summary>
	public class Script {
		//// <summary>
		//// Static variable to hold the App object.
		//// </summary>
		static Vegas m_App = null;
		//// <summary>
		//// Static variable to hold the script argument object
		//// that was passed into the script through the command
		//// line of the -SCRIPT switch parsing.
		//// </summary>
		static ScriptArgs m_ScriptArgs = null;
		//// <summary>
		//// Static variable to hold a raw string of arguments
		//// </summary>
		static string m_szScriptArgs = null;
		//// <summary>
		//// Static variable to hold the path to the script
		//// </summary>
		static string m_szFile = null;
		//// <summary>
		//// Static variable to hold Xml document element,
		//// only available in script local settings cases.
		//// </summary>
		static System.Xml.XmlDocument m_xmlSettings = null;
		//// <summary>
		//// Sets the static app reference of the script, so that Script.Application will be valid.
		//// </summary>
		//// <param name="app">The instantiated Vegas application object.</param>
		internal static void Host(Vegas app) {
			// The reference is static and replaced on each call, so every script in the process
			// sees the latest host.
			m_App = app;
		}
		//// <summary>
		//// Static Application object to maintain a persistent reference to the Vegas application COM object.
		//// </summary>
		public static Vegas Application {
			get { return (m_App); }
		}
		//// <summary>
		//// Sets up the script arguments, the raw string of script arguments
		//// and the filename of the script.
		//// </summary>
		//// <param name="szRaw">The raw string version of all of the incoming script arguments.</param>
		//// <param name="args">A ScriptArgs object that holds a set of name and value pair ScriptArg objects.</param>
		//// <param name="szFile">The path (and filename) to the executed script itself.</param>
		//// <param name="xmlSettings">Support for "local settings" scripts.</param>
		internal static void SetArgs(string szRaw, ScriptArgs args, string szFile, System.Xml.XmlDocument xmlSettings) {
			// All four values are replaced together, and each may be null; Args, File, RawArgs and
			// Settings return null until this runs.
			m_szScriptArgs = szRaw;
			m_ScriptArgs = args;
			m_szFile = szFile;
			m_xmlSettings = xmlSettings;
		}
		//// <summary>
		//// The Script.File property contains the full path of the opened script file.
		//// </summary>
		public static string File {
			get { return (m_szFile); }
		}
		//// <summary>
		//// The Script.RawArgs property contains the string of all of the arguments passed to the Script.
		//// This is usually used primarily to parse the "-script=string string" arguments that are
		//// in name=value format. This is typically easier to parse once, and has the "Args" method for
		//// accessing them in collection (list) form, rather than parsing from the RawArgs.
		//// </summary>
		public static string RawArgs {
			get { return (m_szScriptArgs); }
		}
		//// <summary>
		//// The Script.Args property returns the script's arguments passed in via Vegas
		//// command-line invocation using the -SCRIPT switch.
		//// </summary>
		public static ScriptArgs Args {
			get {
				return (m_ScriptArgs);
			}
		}
		//// <summary>
		//// The Script.Settings property returns the script's local settings document.
		//// </summary>
		public static System.Xml.XmlDocument Settings {
			get {
				return (m_xmlSettings);
			}
		}
		//// <summary>
		//// The Script.Name property is the name of the file without the path.
		//// </summary>
		public static string Name {
			get {
				// With no file set, this returns null rather than passing null to Path.
				if (null == m_szFile) {
					return null;
				}
				return System.IO.Path.GetFileName(m_szFile);
			}
		}
		//// <summary>
		//// The Script.Directory returns the path of the file without the
		//// filename itself. To get the filename, use the static Name property.
		//// </summary>
		public static string Directory {
			get {
				if (null == m_szFile) {
					return null;
				}
				return System.IO.Path.GetDirectoryName(m_szFile);
			}
		}
	} // Script
} // Sony.Vegas
