/*
 * Provides one shared library of preset curve blocks and draws a preview of any of them. The
 * instance is created on first access through a nested class's static constructor. That
 * constructor fills Items with built-in presets and then loads user-saved items from disk into
 * CustomItems. DrawItem samples a block's Evaluate across the canvas width and plots the curve,
 * plus a marker at the current progress.
 */
using System;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using System.Drawing;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// Lets XmlSerializer handle these evaluator subclasses when block items are saved or loaded.
    /// </summary>
    [XmlInclude (typeof (LinearRamp))]
    [XmlInclude (typeof (Spline))]
    [XmlInclude(typeof(SegmentEvaluator))]
    [XmlInclude (typeof(SineEvaluator))]
    public class BlockCollection : Collection<BlockCollectionItem>
    {
        // Singleton stuff
        public static BlockCollection Instance
        {
            get { return StaticConstructor.Instance; }
        }

        /// <summary>
        /// The static constructor here runs before the first use of Instance, so the collection,
        /// including its disk read, is built once and only when first needed.
        /// </summary>
        private class StaticConstructor
        {
            internal static readonly BlockCollection Instance;
            
            static StaticConstructor ()
            {
                Instance = new BlockCollection ();
            }
        }

        /// <summary>
        /// Description also names the folder under the persistence path, so it must be set before
        /// LoadCustomItems reads saved items. Since it comes from a resource string, the folder
        /// name follows that string.
        /// </summary>
        private BlockCollection ()
        {
            Type t = typeof (BlockCollection);
            Description = ResManager.GetDisplayString(t, "_Curves");

            // Every preset spans 0 to 1 with scale 1. Ramps, curves and pulses use Join, so they
            // replace what came before; sine, parabola, sawtooth, noise and oscillator use Add, so
            // they ride on it.
            CompositeCurve cc = new CompositeCurve();
            cc.AddValue(0, 0);
            cc.AddValue(1, 1);
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, cc, Block.CombineMode.Join), ResManager.GetDisplayString(t, "_Composite_Curve")));
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, new Ramp(1, Ramp.Shape.Linear), Block.CombineMode.Join), ResManager.GetDisplayString(t, "_Ramp_Linear")));
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, new Ramp(1, Ramp.Shape.Fast), Block.CombineMode.Join), ResManager.GetDisplayString(t, "_Ramp_Fast")));
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, new Ramp(1, Ramp.Shape.Slow), Block.CombineMode.Join), ResManager.GetDisplayString(t, "_Ramp_Slow")));
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, new Ramp(1, Ramp.Shape.Smooth), Block.CombineMode.Join), ResManager.GetDisplayString(t, "_Ramp_Smooth")));
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, new SineEvaluator(), Block.CombineMode.Add), ResManager.GetDisplayString(t, "_Sine")));
            SineEvaluator cosine = new SineEvaluator(Math.PI / 2);
            cosine.Phase = 0.25;
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, cosine, Block.CombineMode.Add), ResManager.GetDisplayString(t, "_Sine_Cosine")));
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, new ParabolicEvaluator(), Block.CombineMode.Add), ResManager.GetDisplayString(t, "_Parabola")));
            // Function is typed as Evaluator, so Loops and LoopDecay are set through it after
            // construction.
            Block parabolaBounce = new Block (0, 1, 1, new ParabolicEvaluator(), Block.CombineMode.Add);
            parabolaBounce.Function.Loops = 10;
            parabolaBounce.Function.LoopDecay = 0.85;
            Items.Add(new BlockCollectionItem(parabolaBounce, ResManager.GetDisplayString(t, "_Parabola_Bounce")));
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, new SawToothEvaluator(5), Block.CombineMode.Add), ResManager.GetDisplayString(t, "_Sawtooth")));
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, new NoiseEvaluator(), Block.CombineMode.Add), ResManager.GetDisplayString(t, "_Noise")));
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, new Oscillator(), Block.CombineMode.Add), ResManager.GetDisplayString(t, "_Oscillator")));
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, new PulseEvaluator(), Block.CombineMode.Join), ResManager.GetDisplayString(t, "_Pulse")));
            PulseEvaluator peloop = new PulseEvaluator();
            peloop.Loops = 8;
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, peloop, Block.CombineMode.Join), ResManager.GetDisplayString(t, "_Pulse_Looped")));
            // Modulated sine: the child curve block sits under a non-root block, so Evaluate
            // returns the sine's result multiplied by the child's value for times after 0.
            SineEvaluator s3 = new SineEvaluator();
            s3.Loops = 6.0;
            Block s3blk = new Block(0, 1, 1, s3, Block.CombineMode.Add);
            Curve crv = new Curve();
            crv.AddValue(0, new BezierValue(0, 0, 0));
            crv.AddValue(0.5, new BezierValue(1, 0, 0));
            crv.AddValue(1, new BezierValue(0, 0, 0));
            s3blk.AddBlock(new Block (0, 1, 1, crv, Block.CombineMode.Multiply), true);
            Items.Add(new BlockCollectionItem(s3blk, ResManager.GetDisplayString(t, "_Modulated_Sine")));
            Spline s = new Spline(Spline.SplineType.TCB);
            s.AddValue(0, 0, 0.5, 0.5, 0);
            s.AddValue(0.5, 1, 0.5, 0.5, 0);
            s.AddValue(1, 0, 0.5, 0.5, 0);
            Items.Add(new BlockCollectionItem(new Block(0, 1, 1, s, Block.CombineMode.Join), ResManager.GetDisplayString(t, "_TCB_Spline")));
            // Saved items are read last, after the built-ins; a file that fails to load only skips
            // itself.
            LoadCustomItems(typeof(BlockCollectionItem));
        }

        /// <summary>
        /// Needs at least two pixel columns, because t = i/(n - 1) divides by n - 1; with width 101
        /// the samples fall at t = 0, 0.01, ..., 1. Curves are evaluated from an initial value of
        /// 0, and larger values are drawn higher because they are subtracted from the center.
        /// </summary>
        public override void DrawItem(GraphicsState gs, CanvasNode canvas, ICollectionItem item, double progress)
        {
            int n = (int) canvas.Dimensions.Width;
            if (n > 1)
            {
                PointF[] pts = new PointF[n];
                BlockCollectionItem blkCollItem = (BlockCollectionItem)item;
                Block blk = blkCollItem.Block;
                float w = canvas.Dimensions.Width;
                float h = canvas.Dimensions.Height;
                // Level holds the ValueScale copied in by Evaluate.
                float level = (float)(blk.Function != null ? blk.Function.Level : 1);
                // The vertical scale fits ±level to half the height. A level of 0 is scaled
                // as a level of 1.
                float yscale = h / 2 / (level != 0 ? Math.Abs(level) : 1);
                float ycenter = h / 2;
                for (int i = 0; i < n; i++)
                {
                    double t = (double)i / (n - 1);
                    double value = blk.Evaluate(t, 0);
                    pts[i].X = (float)(t * w);
                    pts[i].Y = (float)(ycenter - value * yscale);
                }
                using (Pen p = new Pen(Color.FromArgb(100, 255, 255, 255), 1.5f))
                    gs.Graphics.DrawLines(p, pts);
                using (Brush b = new SolidBrush(Color.FromArgb(150, 200, 200, 170)))
                {
                    // The marker is a dot of radius 5 at the curve's value for the current
                    // progress.
                    double t = blk.Evaluate(progress, 0);
                    float x = (float)(progress * w);
                    float y = (float) ((double)ycenter - t * yscale);
                    float r = 5f;
                    gs.Graphics.FillEllipse(b, x - r, y - r, r * 2, r * 2);
                }
            }
        }
    }
}
