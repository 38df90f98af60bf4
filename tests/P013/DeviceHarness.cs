using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Sony.RaldaVo.DeviceExp;
using Tests.P019;

namespace Tests.P013
{
    /// <summary>Makes folders laid out as the cards and discs the explorer reads (upper-case names, as on the media).</summary>
    public static class DeviceMaker
    {
        public static string File(string root, string relative, string content)
        {
            string path = Path.Combine(root, relative.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        /// <summary>XDCAM EX card: BPAV/MEDIAPRO.XML indexing BPAV/CLPR/&lt;clip&gt;/&lt;clip&gt;.MP4 and its metadata XML.</summary>
        public static string XdcamEx(string root, params string[] clips)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?><MediaProfile><Contents>");
            foreach (string c in clips)
            {
                File(root, "BPAV/CLPR/" + c + "/" + c + ".MP4", "mp4 video " + c);
                File(root, "BPAV/CLPR/" + c + "/" + c + "M01.XML", "<meta/>");
                xml.AppendFormat("<Material uri=\"./CLPR/{0}/{0}.SMI\" type=\"PD-EDL\" dur=\"600\" fps=\"59.94i\" aspectRatio=\"16:9\" ch=\"2\">"
                    + "<Component uri=\"./CLPR/{0}/{0}.MP4\" type=\"MP4\"/><RelevantInfo uri=\"./CLPR/{0}/{0}M01.XML\" type=\"XML\"/></Material>", c);
            }
            xml.Append("</Contents></MediaProfile>");
            File(root, "BPAV/MEDIAPRO.XML", xml.ToString());
            return root;
        }

        /// <summary>Hard disk camera: HDVF/&lt;date folder&gt;/ with one clip spanned over M2T files, and its IDX.</summary>
        public static string HddM2T(string root, params string[] parts)
        {
            for (int i = 0; i < parts.Length; i++)
                File(root, string.Format("HDVF/100MSDCF/ABC100{0:D2}.M2T", i + 1), parts[i]);
            File(root, "HDVF/100MSDCF/100CLIP.IDX", "index");
            return root;
        }

        /// <summary>DVD: VIDEO_TS with one title spanned over two VOBs, and its IFO.</summary>
        public static string Dvd(string root)
        {
            File(root, "VIDEO_TS/VTS_01_1.VOB", "vob part one");
            File(root, "VIDEO_TS/VTS_01_2.VOB", "vob part two");
            File(root, "VIDEO_TS/VTS_01_0.IFO", "ifo");
            return root;
        }

        /// <summary>Memory stick video: mp_root/101PNV01/M2U00001.MPG.</summary>
        public static string SonyVideo(string root)
        {
            File(root, "mp_root/101PNV01/M2U00001.MPG", "mpg video");
            return root;
        }

        /// <summary>XAVC card: XDROOT/MEDIAPRO.XML indexing XDROOT/Clip/C0001.MXF and its metadata XML.</summary>
        public static string Xavc(string root)
        {
            File(root, "XDROOT/Clip/C0001.MXF", "mxf video");
            File(root, "XDROOT/Clip/C0001M01.XML", "<meta/>");
            File(root, "XDROOT/MEDIAPRO.XML", "<?xml version=\"1.0\"?><MediaProfile><Contents>"
                + "<Material uri=\"./Clip/C0001.MXF\" type=\"MXF\" dur=\"600\" fps=\"59.94i\" aspectRatio=\"16:9\" ch=\"2\">"
                + "<RelevantInfo uri=\"./Clip/C0001M01.XML\" type=\"XML\"/></Material></Contents></MediaProfile>");
            return root;
        }

        /// <summary>RED card: reel folder .RDM, clip folder .RDC, the clip spanned over two .R3D files.</summary>
        public static string Red(string root)
        {
            File(root, "A001_0101AB.RDM/A001_C001_0101AB.RDC/A001_C001_0101AB_001.R3D", "r3d part one");
            File(root, "A001_0101AB.RDM/A001_C001_0101AB.RDC/A001_C001_0101AB_002.R3D", "r3d part two");
            return root;
        }

        /// <summary>SRMU recorder: VIDEO/HVR/ with one clip spanned over two M2T files, and its IDX.</summary>
        public static string Srmu(string root)
        {
            File(root, "VIDEO/HVR/AB_0012_2008-01-01_120000.M2T", "m2t part one");
            File(root, "VIDEO/HVR/AB_0012_2008-01-01_120500.M2T", "m2t part two");
            File(root, "VIDEO/HVR/AB_0012_2008-01-01_120000.IDX", "index");
            return root;
        }

        /// <summary>P2 card: CONTENTS/VIDEO, CLIP (metadata XML), AUDIO.</summary>
        public static string P2(string root)
        {
            File(root, "CONTENTS/VIDEO/0001AB.MXF", "mxf video");
            File(root, "CONTENTS/CLIP/0001AB.XML", "<P2Main><ClipContent><ClipName>0001AB</ClipName></ClipContent></P2Main>");
            File(root, "CONTENTS/AUDIO/0001AB00.MXF", "mxf audio");
            return root;
        }
    }

    /// <summary>The device explorer as the editor stand-in creates it (EditorHost.DeviceExplorerHost), its window in a form.</summary>
    public sealed class DeviceHarness : IDisposable
    {
        public readonly string Root;
        public readonly string CaptureFolder;
        public EditorHost.DeviceExplorerHost Host;
        public Controller Controller;
        public UIMainForm UI;
        public Form Form;

        public DeviceHarness()
        {
            Root = Path.Combine(Path.GetTempPath(), "p013-" + Guid.NewGuid().ToString("N"));
            CaptureFolder = Path.Combine(Root, "capture");
            Directory.CreateDirectory(CaptureFolder);
            XDCAMHarness.DomainManager();
            Host = EditorHost.DeviceExplorerHost.Open(EditorHost.Editor.Current, Path.Combine(Root, "user"), Path.Combine(Root, "common"), true);
            Controller = Host.Controller;
            Controller.UIState.CaptureFolder = CaptureFolder;
            UI = Controller.UI;
            Form = new Form();
            Form.ClientSize = new System.Drawing.Size(800, 500);
            UI.Dock = DockStyle.Fill;
            Form.Controls.Add(UI);
            Form.Show();
            Controller.SetAppFrame(Form.Handle);
        }

        public string Folder(string name)
        {
            return Path.Combine(Root, name);
        }

        public T Field<T>(string name)
        {
            return DialogDriver.Field<T>(UI, name);
        }

        public void Call(string method, params object[] args)
        {
            UI.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(UI, args);
        }

        /// <summary>A click on a toolbar button of the explorer.</summary>
        public void Click(string button)
        {
            Call("toolBar1_ButtonClick", UI, new ToolBarButtonClickEventArgs(Field<ToolBarButton>(button)));
        }

        /// <summary>Adds the device folder and makes it the active one, as picking it in the list does.</summary>
        public DeviceStorage AddAndSelect(string folder)
        {
            List<DeviceStorage> added = Controller.AddDevice(folder, null);
            ListView list = Field<ListView>("listViewDiscs");
            foreach (ListViewItem item in list.Items)
                item.Selected = item.Tag == added[0];
            Pump(() => Controller.ActiveDevice == added[0]);
            return added[0];
        }

        public static void Pump(Func<bool> done, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            // The explorer ends here, as the editor's close would end it.
            EditorHost.Parts.Created.Remove(Host);
            Controller.QueryDestroyUI();
            Form.Dispose();
            Controller.Terminate();
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
