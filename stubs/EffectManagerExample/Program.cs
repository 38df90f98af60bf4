// Stand-in for the editor's video effects manager (the host side of part 018): creates the UI
// root (Controller, IVideoEffectsUI), then the effect-chain window (PluginChainUI) and owns it
// (EffectChain) over a chain of two effects, each a parameter UI (ParameterUI,
// IParameterInterface) described here.
//   EffectManagerExample.exe                 the chain window
//   EffectManagerExample.exe -print [file]   an effect's values (from a saved preset file) to stdout
using System;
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
        public static ParameterUI DefineEffect(IParameterInterfaceOwner owner, string name = "Color Balance")
        {
            ParameterUI ui = new ParameterUI();
            IParameterInterface p = ui;
            p.setOwner(owner);
            p.setHeaderInfo("Example", name, "Color", "Example effect of the effect manager stand-in", 1, 0);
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

            if (args.Length > 0 && args[0] == "-print")
            {
                ParameterUI ui = DefineEffect(new EffectManager());
                if (args.Length > 1)
                    Load(ui, args[1]);
                Print(ui);
                vui.Terminate();
                return 0;
            }

            Application.EnableVisualStyles();
            EffectChain chain = new EffectChain(new PluginChainUI(), Path.Combine(Controller.HostLocalDataPath, "EffectManagerExample"));
            chain.Window.ShowDialog();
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
}
