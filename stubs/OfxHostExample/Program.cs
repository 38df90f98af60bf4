// Stand-in for the editor's OFX effect host: creates FilterFactory3 as the editor created the COM
// class, hands its filters frame buffers (32-bit premultiplied BGRA, top-down) and IStreams, and
// calls the interfaces in the editor's order. Usage: OfxHostExample [FilterName ...]
using System;
using System.IO;
using System.Runtime.InteropServices;
using Sony.RaldaVo.TextGen.OFXInterop;

namespace OfxHostExample
{
#pragma warning disable 618
    public static class Program
    {
        const int Width = 64, Height = 64, Stride = Width * 4;

        /// <summary>
        /// A frame: an opaque colour ramp (red across, green down) with a white square in the
        /// middle and a transparent border of 8 pixels.
        /// </summary>
        public static IntPtr NewFrame()
        {
            IntPtr p = Marshal.AllocHGlobal(Stride * Height);
            byte[] row = new byte[Stride];
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    bool border = x < 8 || y < 8 || x >= Width - 8 || y >= Height - 8;
                    bool square = x >= 24 && x < 40 && y >= 24 && y < 40;
                    row[x * 4] = (byte)(border ? 0 : square ? 255 : 96);
                    row[x * 4 + 1] = (byte)(border ? 0 : square ? 255 : y * 4);
                    row[x * 4 + 2] = (byte)(border ? 0 : square ? 255 : x * 4);
                    row[x * 4 + 3] = (byte)(border ? 0 : 255);
                }
                Marshal.Copy(row, 0, p + y * Stride, Stride);
            }
            return p;
        }

        /// <summary>
        /// Runs the filter from a fresh frame into a cleared one and counts the bytes of the
        /// result that differ from the source frame.
        /// </summary>
        public static int ExecuteAndCount(IFilterObject filter)
        {
            IntPtr src = NewFrame(), dst = Marshal.AllocHGlobal(Stride * Height);
            try
            {
                byte[] before = new byte[Stride * Height], after = new byte[Stride * Height];
                Marshal.Copy(before, 0, dst, before.Length);
                Marshal.Copy(src, before, 0, before.Length);
                filter.Execute(dst, Stride, src, Stride, Width, Height, 1.0, 0.5);
                Marshal.Copy(dst, after, 0, after.Length);
                int changed = 0;
                for (int i = 0; i < before.Length; i++)
                    if (before[i] != after[i]) changed++;
                return changed;
            }
            finally
            {
                Marshal.FreeHGlobal(src);
                Marshal.FreeHGlobal(dst);
            }
        }

        /// <summary>
        /// Runs the filter's 128-bit float path (four floats a pixel, in the byte frame's channel
        /// order, 0..1) and counts the values of the result that differ from the source.
        /// </summary>
        public static int FloatExecuteAndCount(IFilterObject filter)
        {
            IntPtr frame = NewFrame();
            float[] source = new float[Width * Height * 4];
            byte[] bytes = new byte[Stride * Height];
            Marshal.Copy(frame, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(frame);
            for (int i = 0; i < source.Length; i++)
                source[i] = bytes[i] / 255f;

            IntPtr src = Marshal.AllocHGlobal(source.Length * 4), dst = Marshal.AllocHGlobal(source.Length * 4);
            try
            {
                Marshal.Copy(source, 0, src, source.Length);
                Marshal.Copy(new float[source.Length], 0, dst, source.Length);
                ((IFilterFloatFormatExecute)filter).FloatFormatExecute(dst, Width * 16, src, Width * 16, Width, Height, 1.0, 0.5);
                float[] result = new float[source.Length];
                Marshal.Copy(dst, result, 0, result.Length);
                int changed = 0;
                for (int i = 0; i < result.Length; i++)
                    if (Math.Abs(result[i] - source[i]) > 1e-4) changed++;
                return changed;
            }
            finally
            {
                Marshal.FreeHGlobal(src);
                Marshal.FreeHGlobal(dst);
            }
        }

        /// <summary>The filter's state as the host stores it.</summary>
        public static byte[] Save(IFilterObject filter)
        {
            HostStream s = new HostStream();
            filter.Serialize(s);
            return s.Inner.ToArray();
        }

        public static void Load(IFilterObject filter, byte[] state)
        {
            filter.Deserialize(new HostStream(new MemoryStream(state)), state.Length);
        }

        public static byte[] Interpolate(IFilterObject filter, byte[] from, byte[] to, double progress)
        {
            HostStream output = new HostStream();
            filter.Interpolate(output, new HostStream(new MemoryStream(from)), from.Length,
                new HostStream(new MemoryStream(to)), to.Length, progress);
            return output.Inner.ToArray();
        }

        static void Step(string what, Func<string> action)
        {
            try
            {
                Console.WriteLine("  {0}: {1}", what, action());
            }
            catch (Exception e)
            {
                Console.WriteLine("  {0}: FAILED {1}: {2}", what, e.GetType().Name, e.Message);
            }
        }

        public static int Main(string[] args)
        {
            string[] names = args.Length > 0 ? args : new string[] {
                "GaussianBlur", "Glow", "Opacity", "Defocus", "Starburst", "Rays", "Softlight",
                "Vignette", "Glint", "FillLight", "HslAdjust", "DirectionalBlur", "DropShadow", "Desaturate" };

            FilterFactory3 factory = new FilterFactory3();
            IFilterFactory ifactory = factory;
            ((IFilterFactoryEx)factory).Load(IntPtr.Zero);

            foreach (string name in names)
            {
                Console.WriteLine(name);
                IFilterObject filter = ifactory.CreateFilter(name);
                if (filter == null)
                {
                    Console.WriteLine("  CreateFilter: no such filter");
                    continue;
                }
                int presets = ifactory.PresetCount(name);
                Step("presets", () =>
                {
                    string[] d = new string[presets];
                    for (int i = 0; i < presets; i++) d[i] = ifactory.PresetDescription(name, i);
                    return presets + " [" + string.Join(", ", d) + "]";
                });
                Step("Execute", () => ExecuteAndCount(filter) + " bytes differ from the source");
                Step("FloatFormatExecute", () => FloatExecuteAndCount(filter) + " values differ from the source");
                if (presets >= 1)
                    Step("Execute preset 0", () => ExecuteAndCount(ifactory.CreateFilterEx(name, 0)) + " bytes differ from the source");
                Step("Serialize/Deserialize", () =>
                {
                    byte[] state = Save(filter);
                    Load(filter, state);
                    return state.Length + " bytes, round trip " + (Save(filter).Length == state.Length ? "same" : "differs");
                });
                if (presets >= 2)
                {
                    Step("Interpolate presets 0..1", () =>
                    {
                        byte[] a = Save(ifactory.CreateFilterEx(name, 0));
                        byte[] b = Save(ifactory.CreateFilterEx(name, 1));
                        byte[] mid = Interpolate(filter, a, b, 0.5);
                        Load(filter, mid);
                        return mid.Length + " bytes; Execute " + ExecuteAndCount(filter) + " bytes differ";
                    });
                }
            }

            Console.WriteLine("Titler (simple text generator)");
            IFilterObject titler = ifactory.CreateFilter("Titler");
            ISimpleTextFilter text = (ISimpleTextFilter)titler;
            Step("collections", () =>
            {
                int n = text.getNumberOfCollections();
                string[] list = new string[n];
                for (int i = 0; i < n; i++)
                {
                    string cname, id;
                    text.getCollectionName(i, out cname, out id);
                    list[i] = cname + "=" + id;
                }
                return n + " [" + string.Join(", ", list) + "]";
            });
            Step("setText", () => { text.setText("Hello"); return "ok"; });
            Step("setTextRtf", () => { text.setTextRtf(@"{\rtf1\ansi{\fonttbl{\f0\fswiss Arial;}}\f0\fs48 Hello \b world\b0\par}"); return "ok"; });
            Step("setStyle", () => { text.setStyle("Arial", 0.8); return "ok"; });
            Step("setParameters", () =>
            {
                TextParameters p = new TextParameters();
                p.TextColor = new ColorD(1, 1, 1, 1);
                p.OutlineColor = new ColorD(0, 0, 0, 1);
                p.BackgroundColor = new ColorD(0, 0, 0, 0);
                p.Scale = 1; p.LineSpacing = 1;
                p.RenderWidth = Width; p.RenderHeight = Height;
                text.setParameters(p);
                return "ok";
            });
            Step("applyCollection", () => { text.applyCollection("_Fade_selection"); return "ok"; });
            Step("getTextSize", () =>
            {
                double w = 0, h = 0, w10 = 0, h10 = 0;
                text.getTextSize(Width, Height, 1.0, ref w, ref h, ref w10, ref h10);
                return string.Format("{0}x{1}, at 10x {2}x{3}", w, h, w10, h10);
            });
            Step("Execute", () => ExecuteAndCount(titler) + " bytes differ from the source");

            ((IFilterFactoryEx)factory).Unload();
            return 0;
        }
    }
#pragma warning restore 618
}
