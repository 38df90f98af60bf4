/*
 * Collects messages in memory until WriteLog is called. If any message exists, WriteLog writes
 * them line by line to the path given at construction and then shows them in a modal dialog.
 * Entries are never cleared, so a second WriteLog rewrites the file with every entry added so far.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace LorveNo
{
    public class Logger
    {
        private string logFilePath;
        private List<string> log = new List<string>();

        public Logger(string logFilePath)
        {
            this.logFilePath = logFilePath;
        }


        /// <summary>
        /// Builds a fixed-size dialog with a one-column table: a label naming the log file above a
        /// read-only, scrolling text box of the entries.
        /// </summary>
        private void ShowLog()
        {
            Form form = new Form();
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterParent;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.HelpButton = false;
            form.ShowInTaskbar = false;
            form.Text = "Export log";
            form.AutoSizeMode = AutoSizeMode.GrowOnly;
            form.AutoSize = true;
            TableLayoutPanel tableLayoutPanel = new TableLayoutPanel();
            tableLayoutPanel.AutoSize = true;
            tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
            tableLayoutPanel.ColumnCount = 1;
            form.Controls.Add(tableLayoutPanel);

            Label label = new Label();
            label.Text = "Log file: " + logFilePath;
            label.AutoSize = true;
            label.Margin = new Padding(8, 8, 8, 8);
            label.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel.Controls.Add(label);

            TextBox textBox = new TextBox();
            // The entries are copied into the box as they stand when the dialog opens.
            textBox.Lines = log.ToArray();
            textBox.ReadOnly = true;
            textBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textBox.Margin = new Padding(8, 0, 8, 8);
            textBox.Multiline = true;
            textBox.ScrollBars = ScrollBars.Both;
            textBox.Size = new System.Drawing.Size(300, 300);
            tableLayoutPanel.Controls.Add(textBox);

            // Blocks the caller until the user closes the dialog.
            form.ShowDialog();
        }

        /// <summary>
        /// Write a log in a file
        /// </summary>
        public void WriteLog()
        {
            // With no entries, no file is created and no dialog appears.
            if (log.Count > 0)
            {

                // This constructor replaces any existing file at that path rather than appending.
                TextWriter tw = new StreamWriter(logFilePath);

                foreach (var entry in log)
                    tw.WriteLine(entry);

                // The writer is closed before the dialog opens, so the file named in the label is
                // complete.
                tw.Close();


                ShowLog();
            }
        }

        /// <summary>
        /// Add message to log
        /// </summary>
        /// <param name="entry">message for log</param>
        public void AddLogEntry(string entry)
        {
            // Entries keep the order they were added in, duplicates included.
            log.Add(entry);
        }
    }
}
