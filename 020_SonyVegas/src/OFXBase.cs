/*
 * Wraps a COM plug-in handle: the unique ID is read eagerly in the constructor, while effect type,
 * label, grouping, path and version are fetched on first property read and cached in fields.
 * Equality compares unique IDs only.
 */
using System;
namespace Sony.Vegas {
	public abstract class OFXBase {
		protected readonly IOFXPlugCOM myCOM;
		protected readonly string myUniqueID;
		OFXEffectType myEffectType;
		string myLabel;
		string myGrouping;
		string myPlugInPath;
		Version myVersion;

		internal OFXBase(IOFXPlugCOM com) {
			myCOM = com;
			myCOM.GetUniqueID(out myUniqueID);
		}

		/// <summary>
		/// Two wrappers around different COM objects count as equal when their unique ID strings
		/// match; null yields false.
		/// </summary>
		public bool Equals(OFXBase that) {
			if(that == null) { return false; }
			return this.myUniqueID == that.myUniqueID;
		}

		public OFXEffectType EffectType {
			get {
				// Zero marks "not yet fetched", so an effect type reported as 0 is re-requested on
				// every read.
				if(myEffectType == 0) { myCOM.GetEffectType(out myEffectType); } //lazy, do not remove null check
				return myEffectType;
			}
		}

		public string Label {
			get {
				if(myLabel == null) { myCOM.GetLabel(out myLabel); } //lazy, do not remove null check
				return myLabel;
			}
		}

		public string Grouping {
			get {
				if(myGrouping == null) { myCOM.GetGrouping(out myGrouping); } //lazy, do not remove null check
				return myGrouping;
			}
		}

		public string PlugInPath {
			get {
				if(myPlugInPath == null) { myCOM.GetPluginPath(out myPlugInPath); } //lazy, do not remove null check
				return myPlugInPath;
			}
		}

		public System.Version Version {
			get {
				if(null == myVersion) {
					int a, b;
					myCOM.GetVersion(out a, out b);
					// The two integers become major and minor, so 3 and 1 give version 3.1.
					myVersion = new System.Version(a, b);
				}
				return myVersion;
			}
		}
	}
}
