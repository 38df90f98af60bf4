using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Sony.Capture;

namespace Capture
{
    /// <summary>
    /// Saves the capture panel's clip log: as an XML clip log (which ClipLogImporter reads back),
    /// or as a comma or tab-delimited text file for other programs.
    /// </summary>
    public class ClipLogExporter
    {
        public const string ClipLogRootElementName = "ClipLog";

        private Sony.Capture.Capture m_app;

        public ClipLogExporter(Sony.Capture.Capture app)
        {
            m_app = app;
        }

        /// <summary>
        /// Asks for the file and writes the log. Cancel when no file was chosen, OK when written.
        /// </summary>
        public DialogResult ExportClipLog()
        {
            int filterIndex = 1;
            string filters = RC.LRZ("ClipLogSaveFilters");
            string path = m_app.GetNewClipLogFile(ref filterIndex, filters);

            if (string.IsNullOrEmpty(path))
                return DialogResult.Cancel;

            try
            {
                // Filter 2 is the comma-delimited file, 3 the tab-delimited one; the XML clip log
                // is the default.
                switch (filterIndex)
                {
                    case 2:
                        WriteDelimited(path, DelimitedTextFileWriter.ExportType.CommaDelimited);
                        break;
                    case 3:
                        WriteDelimited(path, DelimitedTextFileWriter.ExportType.TabDelimited);
                        break;
                    default:
                        WriteXml(path, m_app.Clips);
                        break;
                }
                m_app.CapSettings.LastClipLogFile = path;
            }
            catch (Exception ex)
            {
                m_app.ErrMsg(ex);
                return DialogResult.Cancel;
            }

            return DialogResult.OK;
        }

        public void WriteXml(string path, ArrayList clips)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(ClipLogRootElementName);
            doc.AppendChild(root);
            new XmlClipListSerializer(m_app.Controller).ToXml(doc, root, clips);
            doc.Save(path);
        }

        protected void WriteDelimited(string path, DelimitedTextFileWriter.ExportType type)
        {
            DelimitedTextFileWriter writer = new DelimitedTextFileWriter(type);

            string[] headers = { "Name", "Tape", "TimecodeFormat", "In", "Out", "Length", "Rating", "Comment", "Path" };
            foreach (string header in headers)
                writer.AppendItemToLine(RC.LRZ(header));
            writer.NewLine();

            foreach (Clip clip in m_app.Clips)
            {
                writer.AppendItemToLine(clip.ShortName);
                writer.AppendItemToLine(clip.TapeName);
                writer.AppendItemToLine(XmlClipSerializer.SMPTETypeToString(clip.TimecodeType));
                writer.AppendItemToLine(clip.InString);
                writer.AppendItemToLine(clip.OutString);
                writer.AppendItemToLine(clip.LengthString);
                writer.AppendItemToLine(clip.Rating);
                writer.AppendItemToLine(clip.Comment);
                writer.AppendItemToLine(clip.FilePath);
                writer.NewLine();
            }

            writer.WriteFile(path);
        }
    }

    /// <summary>
    /// Opens an XML clip log into the capture panel's clip log.
    /// </summary>
    public class ClipLogImporter
    {
        private Sony.Capture.Capture m_app;

        public ClipLogImporter(Sony.Capture.Capture app)
        {
            m_app = app;
        }

        public void ImportClipLog()
        {
            int filterIndex = 1;
            string filters = RC.LRZ("ClipLogOpenFilters");
            string path = m_app.GetClipLogFileToOpen(ref filterIndex, filters);

            if (string.IsNullOrEmpty(path))
                return;

            try
            {
                ArrayList clips = ReadXml(path);
                m_app.CapSettings.LastClipLogFile = path;
                m_app.OpenClipLog(clips);
            }
            catch (Exception ex)
            {
                CaptureException cex = new CaptureException(RC.LRZ("errOpenClipLog"), ex);
                cex.AdditionalInfo = path;
                m_app.ErrMsg(cex);
            }
        }

        /// <summary>
        /// Reads the Clip elements of a clip log; a file that is no clip log throws.
        /// </summary>
        public ArrayList ReadXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            XmlElement root = doc.DocumentElement;
            if (null == root || ClipLogExporter.ClipLogRootElementName != root.Name)
                throw new FormatException(RC.LRZ("errNotAClipLog"));

            ArrayList clips = new ArrayList();
            foreach (object o in (ArrayList)new XmlClipListSerializer(m_app.Controller).FromXml(root))
            {
                // A Clip element without a name reads back as null, not as a clip.
                if (o is Clip)
                    clips.Add(o);
            }
            return clips;
        }
    }
}
