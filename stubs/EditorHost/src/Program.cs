// Stands in for the native editor's start: its main window, the managed half started as the
// editor did, and its command-line options for jobs run without a user:
//   -OPEN:project  -LIST  -COMMAND:name-or-id  -SCRIPT:path[?args]  -DOCKVIEW:class  -PART:name
//   -RENDER:output.txt  -PRINT  -SAVE:project  -EXIT  (-APPDATA:folder: where the per-user and
//   common application data folders are; default the system's)
//   and those the render service starts a render node with: -NOLOGO -NETRENDER -XMLMESSAGE:xml
//   (further XML messages come through CopyDataChannel)
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sony.Vegas;

namespace EditorHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string appData = null;
            bool exit = false;
            List<KeyValuePair<string, string>> jobs = new List<KeyValuePair<string, string>>();
            foreach (string arg in args) {
                int colon = arg.IndexOf(':');
                string name = (0 < colon ? arg.Substring(0, colon) : arg).ToUpperInvariant();
                string value = 0 < colon ? arg.Substring(colon + 1) : null;
                if ("-APPDATA" == name)
                    appData = value;
                else if ("-EXIT" == name)
                    exit = true;
                else
                    jobs.Add(new KeyValuePair<string, string>(name, value));
            }

            Editor editor = new Editor(appData);
            MainForm form = new MainForm(editor);
            int result = 0;
            CopyDataChannel channel = null;
            form.Load += delegate {
                editor.Start(form.Handle, false);
                form.RefreshProject();
                channel = new CopyDataChannel(editor, form);
            };
            form.FormClosed += delegate {
                if (null != channel)
                    channel.Close();
            };
            form.Shown += delegate {
                foreach (KeyValuePair<string, string> job in jobs)
                    if (!RunJob(editor, job.Key, job.Value))
                        result = 1;
                if (exit)
                    form.Close();
            };
            Application.Run(form);
            // The editor's process ended with its main window, whatever threads the parts still held.
            Environment.Exit(result);
            return result;
        }

        /// <summary>Runs one command-line job; false when it failed.</summary>
        public static bool RunJob(Editor editor, string name, string value)
        {
            try {
                switch (name) {
                case "-OPEN":
                    editor.ProjectCOM.Open(value);
                    return true;
                case "-LIST":
                    foreach (HostCommand c in editor.Commands)
                        Console.WriteLine("command {0} {1} {2} ({3})", c.ID, c.Category, c.FullName, c.FullDisplayName);
                    Console.WriteLine("{0} command(s)", editor.Commands.Count);
                    foreach (string registered in editor.RegisteredCommands())
                        Console.WriteLine("registered {0}", registered);
                    return true;
                case "-COMMAND":
                    return editor.InvokeCommand(value);
                case "-SCRIPT":
                    return editor.Scripts.RunFile(value, null);
                case "-DOCKVIEW":
                    editor.DomainManager.LoadDockView(value);
                    return true;
                case "-PART":
                    return null != Parts.Open(editor, value);
                case "-RENDER":
                    return RenderStatus.Complete == Render(editor, value);
                case "-PRINT":
                    Console.Write(editor.DescribeProject());
                    return true;
                case "-NOLOGO":
                case "-NETRENDER":
                    return true;
                case "-XMLMESSAGE":
                    editor.DomainManager.HandleXmlMessage(value);
                    editor.UpdateUI();
                    return true;
                case "-SAVE":
                    bool ok;
                    editor.ProjectCOM.SaveProject(value, ShowDialogOption.Never, false, true, out ok);
                    return ok;
                default:
                    editor.Write("unknown option {0}", name);
                    return false;
                }
            } catch (Exception e) {
                while (e is System.Reflection.TargetInvocationException && null != e.InnerException)
                    e = e.InnerException;
                editor.Write("{0} failed: {1}", name, e);
                return false;
            }
        }

        /// <summary>Renders the active project through the object model with the first renderer's first template.</summary>
        public static RenderStatus Render(Editor editor, string outputFile)
        {
            Vegas vegas = editor.DomainManager.GetVegas();
            Renderer renderer = vegas.Renderers[0];
            RenderTemplate template = renderer.Templates[0];
            RenderStatus status = vegas.Project.Render(outputFile, template);
            editor.Write("render {0}: {1}", outputFile, status);
            return status;
        }
    }
}
