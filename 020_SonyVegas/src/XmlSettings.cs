using System;
using System.IO;
using System.Xml;

namespace Sony.Vegas
{
	/// <summary>
	/// Named settings kept in a small XML file: one element per setting under the root element,
	/// its text the value. Nothing is read or written until Load or Save is called.
	/// </summary>
	public class XmlSettings
	{
		private const string RootName = "Settings";
		private readonly string mySettingsFile;
		private XmlDocument myDoc;

		public XmlSettings(string settingsFile)
		{
			mySettingsFile = settingsFile;
			myDoc = new XmlDocument();
			myDoc.AppendChild(myDoc.CreateElement(RootName));
		}

		public string SettingsFile { get { return mySettingsFile; } }

		/// <summary>Reads the file; a missing or malformed file throws and leaves the settings as they were.</summary>
		public void Load()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(mySettingsFile);
			myDoc = doc;
		}

		public void Save()
		{
			string dir = Path.GetDirectoryName(mySettingsFile);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			myDoc.Save(mySettingsFile);
		}

		/// <summary>True when the setting exists; val is then its value, else val is left as it was.</summary>
		public bool GetString(string name, ref string val)
		{
			XmlElement elt = myDoc.DocumentElement[name];
			if (null == elt)
				return false;
			val = elt.InnerText;
			return true;
		}

		public void SetString(string name, string val)
		{
			XmlElement elt = myDoc.DocumentElement[name];
			if (null == elt)
				elt = (XmlElement)myDoc.DocumentElement.AppendChild(myDoc.CreateElement(name));
			elt.InnerText = val ?? "";
		}

		/// <summary>True when the setting exists and reads as a boolean; val is left as it was otherwise.</summary>
		public bool GetBool(string name, ref bool val)
		{
			string text = null;
			bool parsed;
			if (!GetString(name, ref text) || !bool.TryParse(text, out parsed))
				return false;
			val = parsed;
			return true;
		}

		public void SetBool(string name, bool val)
		{
			SetString(name, val.ToString());
		}
	}
}
