// Stands in for the native editor's own creation of its dock-window parts (those it did not open
// through DomainManager.LoadDockView): the media manager (part 015's AssemblyLoad), the disc
// explorer (part 019's Controller) and the device explorer (part 013's controller). Each part
// registers a factory here that creates the part with the host objects it needs and returns the
// control the editor docks; the View menu lists them and "-PART:name" opens one.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EditorHost
{
    public static class Parts
    {
        public delegate Control PartFactory(Editor editor);

        /// <summary>What the editor told a part it created besides showing its window.</summary>
        public interface IHostedPart
        {
            /// <summary>The editor's main window was activated or deactivated.</summary>
            void ApplicationActivate(bool activated);
            /// <summary>The editor is closing: false keeps it open.</summary>
            bool QueryClose();
            /// <summary>The editor closed: the part ends.</summary>
            void Terminate();
            /// <summary>The project is about to be saved: the part writes its data into it.</summary>
            void ProjectSaving(ProjectData project);
            /// <summary>A project was opened: the part reads its data from it.</summary>
            void ProjectOpened(ProjectData project);
        }

        /// <summary>Part name -> its menu commands (the editor's menu items that call into a part).</summary>
        public static readonly SortedDictionary<string, Action<Editor>> Commands = new SortedDictionary<string, Action<Editor>>();

        /// <summary>The parts the editor created, in order.</summary>
        public static readonly List<IHostedPart> Created = new List<IHostedPart>();

        static Parts()
        {
            Factories["DiscExplorer"] = DiscExplorerHost.Open;
            Factories["DeviceExplorer"] = DeviceExplorerHost.Open;
            Factories["MediaManager"] = MediaManagerHost.Open;
            Commands["DiscExplorer: Transfer Full-Resolution Media"] = delegate(Editor e) { DiscExplorerHost.Get(e).Controller.TransferFullResMediaForProject(); };
            Commands["DiscExplorer: Export to Disc"] = delegate(Editor e) { DiscExplorerHost.Get(e).Controller.ExportToXDCAMDisc(); };
        }

        /// <summary>Tells every created part (activation, close, project save/open).</summary>
        public static void Tell(Action<IHostedPart> what)
        {
            foreach (IHostedPart part in Created.ToArray())
                what(part);
        }

        /// <summary>The editor closes: every part may refuse; then each ends.</summary>
        public static bool CloseAll()
        {
            foreach (IHostedPart part in Created)
                if (!part.QueryClose())
                    return false;
            foreach (IHostedPart part in Created.ToArray())
                part.Terminate();
            Created.Clear();
            return true;
        }

        /// <summary>Part name -> factory (filled in as the parts join the editor stand-in).</summary>
        public static readonly SortedDictionary<string, PartFactory> Factories = new SortedDictionary<string, PartFactory>();

        /// <summary>Creates a registered part and shows its control in the editor's dock area.</summary>
        public static Control Open(Editor editor, string name)
        {
            PartFactory factory;
            if (!Factories.TryGetValue(name, out factory))
                throw new ArgumentException("no part " + name);
            Control ui = factory(editor);
            if (null == ui)
                return null;
            if (null != editor.MainForm)
                editor.MainForm.AddPartWindow(name, ui);
            editor.Write("part {0} opened", name);
            return ui;
        }
    }
}
