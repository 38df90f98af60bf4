using System;
using System.Text;
using System.IO;

namespace Capture
{
    /// <summary>
    /// Writes a comma or tab-delimited text file
    /// </summary>
    public class DelimitedTextFileWriter
    {
        private char m_delimiterChar;

        private StringBuilder m_lineBuilder = new StringBuilder();
        private StringBuilder m_fileBuilder = new StringBuilder();

        public enum ExportType
        {
            CommaDelimited = 0,
            TabDelimited = 1
        }

        /// <summary>
        /// Initialize a DelimitedTextFileWriter specifying the type of export type
        /// </summary>
        /// <param name="exportType"></param>
        public DelimitedTextFileWriter(ExportType exportType)
        {
            // Any type other than CommaDelimited writes tabs.
            m_delimiterChar = (exportType == ExportType.CommaDelimited) ? ',' : '\t';
        }

        /// <summary>
        /// Write the file to the disk 
        /// </summary>
        /// <param name="strFilePath"></param>
        public virtual void WriteFile(string strFilePath)
        {
            if (strFilePath == null || strFilePath.Length == 0)
            {
                throw new ArgumentException("strFilePath is not valid.  The file path must be non-null and be longer than zero characters.");
            }

            // Flushes the pending line, so callers need not end the last line themselves.
            NewLine();

            // File.Create overwrites any existing file; the content is written as UTF-16
            // (Encoding.Unicode).
            Stream stream = File.Create(strFilePath);
            Encoding encode = Encoding.Unicode;

            using (StreamWriter stWriter = new StreamWriter(stream, encode))
            {
                stWriter.Write(m_fileBuilder.ToString());
            }
        }
        
        /// <summary>
        /// Adds a new line to the file
        /// </summary>
        public void NewLine()
        {
            // Empty lines are dropped, so calling NewLine repeatedly never writes blank rows.
            if (m_lineBuilder.Length > 0)
            {
                m_lineBuilder.Append(Environment.NewLine);
                m_fileBuilder.Append(m_lineBuilder.ToString());
            }

            m_lineBuilder = new System.Text.StringBuilder();
        }

        /// <summary>
        /// Add an item to the current line
        /// </summary>
        /// <param name="itemName"></param>
        public void AppendItemToLine(string itemName)
        {
            // Every item, including the last, is followed by a delimiter, so each line ends with
            // one, e.g. "a,b,". Items are not quoted, so a delimiter inside an item splits it into
            // extra fields.
            m_lineBuilder.Append(itemName);
            m_lineBuilder.Append(m_delimiterChar);
        }
    }
}
