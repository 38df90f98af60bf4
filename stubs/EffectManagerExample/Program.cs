// Stand-in for the editor's video effects manager (the host side of part 018): creates the UI
// root (Controller, IVideoEffectsUI), then one effect's parameter UI (ParameterUI,
// IParameterInterface), describes its parameters, shows the controls with an automation
// timeline of its double parameters, and saves/loads the values through Serialize/Deserialize.
//   EffectManagerExample.exe                 window
//   EffectManagerExample.exe -print [file]   values (from a saved preset file) to stdout
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Sony.RaldaVo.VideoEffectsUI;

namespace EffectManagerExample
{
    public static class Program
    {
        /// <summary>
        /// Describes a small colour effect, the way the editor passes an OFX plug-in's
        /// parameters on.
        /// </summary>
        public static ParameterUI DefineEffect(IParameterInterfaceOwner owner)
        {
            ParameterUI ui = new ParameterUI();
            IParameterInterface p = ui;
            p.setOwner(owner);
            p.setHeaderInfo("Example", "Color Balance", "Color", "Example effect of the effect manager stand-in", 1, 0);
            p.beginUIUpdate();
            p.defineDoubleParam("Gain");
            p.setLabels("Gain", "Gain", "Gain", "Gain");
            p.setRangeDouble("Gain", 0, 2, 0, 4);
            p.setDefaultDouble("Gain", 1);
            p.defineDouble2DParam("Balance");
            p.setLabels("Balance", "Balance", "Bal", "Colour balance");
            p.setDoubleSubType("Balance", DoubleParamSubType.Chrominance);
            p.defineDouble3DParam("Offset");
            p.setLabels("Offset", "Offset", "Offset", "RGB offset");
            p.setRangeDouble3D("Offset", -1, -1, -1, 1, 1, 1, -1, -1, -1, 1, 1, 1);
            p.defineRGBAParam("Tint");
            p.setLabels("Tint", "Tint", "Tint", "Tint colour");
            p.setDefaultColor("Tint", new svfxColor(1, 0.5, 0, 1));
            p.defineGroupParam("Advanced");
            p.setLabels("Advanced", "Advanced", "Adv", "Advanced");
            p.defineBooleanParam("Preserve");
            p.setLabels("Preserve", "Preserve luminance", "Preserve", "Preserve luminance");
            p.setParentGroup("Preserve", "Advanced");
            p.defineChoiceParam("Mode");
            p.setLabels("Mode", "Mode", "Mode", "Blend mode");
            p.addChoiceOption("Mode", "Normal");
            p.addChoiceOption("Mode", "Multiply");
            p.addChoiceOption("Mode", "Screen");
            p.setParentGroup("Mode", "Advanced");
            p.definePushButtonParam("Reset");
            p.setLabels("Reset", "Reset", "Reset", "Reset");
            p.endUIUpdate();
            p.SetValuesFromDefaults();
            return ui;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            Controller root = new Controller();
            IVideoEffectsUI vui = root;
            vui.Initialize(Path.GetTempPath(), 1033, new GeneralHost());
            vui.SetZoomSliderToolTips("Zoom in", "Zoom", "Zoom out");

            EffectManager manager = new EffectManager();
            ParameterUI ui = DefineEffect(manager);

            if (args.Length > 0 && args[0] == "-print")
            {
                if (args.Length > 1)
                    Load(ui, args[1]);
                Print(ui);
                vui.Terminate();
                return 0;
            }

            Application.EnableVisualStyles();
            Application.Run(new MainForm(ui, manager));
            vui.Terminate();
            return 0;
        }

        public static void Save(IParameterInterface ui, string file)
        {
            HostStream s = new HostStream();
            ui.Serialize(s);
            File.WriteAllBytes(file, s.Stream.ToArray());
        }

        public static void Load(IParameterInterface ui, string file)
        {
            byte[] data = File.ReadAllBytes(file);
            ui.Deserialize(new HostStream(new MemoryStream(data)), data.Length);
        }

        public static void Print(ParameterUI ui)
        {
            IParameterInterface p = ui;
            double d, x, y, z;
            p.getDouble("Gain", out d);
            Console.WriteLine("Gain {0}", d);
            p.getDouble2D("Balance", out x, out y);
            Console.WriteLine("Balance {0} {1}", x, y);
            p.getDouble3D("Offset", out x, out y, out z);
            Console.WriteLine("Offset {0} {1} {2}", x, y, z);
            svfxColor c;
            p.getColor("Tint", out c);
            Console.WriteLine("Tint {0} {1} {2} {3}", c.r, c.g, c.b, c.a);
            int i;
            p.getBoolean("Preserve", out i);
            Console.WriteLine("Preserve {0}", i);
            p.getChoice("Mode", out i);
            Console.WriteLine("Mode {0}", i);
        }
    }

    /// <summary>
    /// The editor's effect window: the parameter controls, an automation timeline of the double
    /// parameters below (moving the cursor applies the animated values), and Save/Load.
    /// </summary>
    public class MainForm : Form
    {
        private ParameterUI m_UI;
        private AutomationTimeline m_Timeline = new AutomationTimeline();
        private AutomationParameterSet m_Lanes = new AutomationParameterSet();

        public MainForm(ParameterUI ui, EffectManager manager)
        {
            m_UI = ui;
            Text = "Effect manager example - " + ui.PluginName;
            IntPtr hwnd;
            ((IParameterInterface)ui).CreateControlUI(out hwnd);
            Control panel = Control.FromHandle(hwnd);
            panel.Dock = DockStyle.Fill;

            AutomationParameterDouble gain = new AutomationParameterDouble("Gain");
            gain.DisplayMin = 0;
            gain.DisplayMax = 2;
            m_Lanes.Add(gain);
            m_Timeline.AutomationInformation = m_Lanes;
            m_Timeline.SetLength(5 * AutomationTimeline.TicksPerSecond);
            m_Timeline.SetSnapping(30, true);
            m_Timeline.Dock = DockStyle.Bottom;
            m_Timeline.Height = 160;
            m_Timeline.UpdateStyle(Controller.Styles);
            m_Timeline.TimeCursorChanged += delegate(object s, EventArgs e) { ApplyAutomation(); };
            m_Timeline.OnKeyframeInserted += delegate(AutomationTimeline t, AutomationParameter lane, long time)
            {
                double v;
                ((IParameterInterface)m_UI).getDouble(lane.Name, out v);
                ((KeyframePointDouble)lane.GetKeyframeAt(time)).Value = v;
            };

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Top;
            buttons.Height = 30;
            System.Windows.Forms.Button save = new System.Windows.Forms.Button();
            save.Text = "Save...";
            save.Click += delegate(object s, EventArgs e)
            {
                using (SaveFileDialog fd = new SaveFileDialog())
                    if (fd.ShowDialog(this) == DialogResult.OK)
                        Program.Save(m_UI, fd.FileName);
            };
            System.Windows.Forms.Button load = new System.Windows.Forms.Button();
            load.Text = "Load...";
            load.Click += delegate(object s, EventArgs e)
            {
                using (OpenFileDialog fd = new OpenFileDialog())
                    if (fd.ShowDialog(this) == DialogResult.OK)
                        Program.Load(m_UI, fd.FileName);
            };
            System.Windows.Forms.Button about = new System.Windows.Forms.Button();
            about.Text = "About";
            about.Click += delegate(object s, EventArgs e) { ((IParameterInterface)m_UI).ShowPluginAbout(); };
            buttons.Controls.AddRange(new Control[] { save, load, about });

            Controls.Add(panel);
            Controls.Add(m_Timeline);
            Controls.Add(buttons);
            ClientSize = new Size(Math.Max(520, ui.Panel.PreferredPanelSize.Width), Math.Min(700, ui.Panel.PreferredPanelSize.Height + 200));
        }

        /// <summary>
        /// Sets each animated parameter to its curve's value at the cursor.
        /// </summary>
        private void ApplyAutomation()
        {
            foreach (AutomationParameter lane in m_Lanes.Parameters)
            {
                AutomationParameterDouble d = lane as AutomationParameterDouble;
                if (d != null && d.Keyframes.Count > 0)
                    ((IParameterInterface)m_UI).setDouble(d.Name, d.GetValueAt(m_Timeline.CursorTimeCode));
            }
        }
    }
}
