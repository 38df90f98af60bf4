/*
 * Models an animated value as a tree of timed blocks. Each Block holds an optional Evaluator, a
 * start and length, a scale that is passed to the evaluator as Level, and a CombineMode. Children
 * are kept sorted by start and then by length. Evaluate walks the children up to time t, recursing
 * on earlier children to find the value each one starts from. It also blends across gaps using the
 * function's control points and combines results with the root curve. Evaluate stops at the first
 * child that starts after t, so the sort must be current before it runs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    public class Block : GenericNode<Block>, ICloneable
    {
        // Data members
        private Evaluator             function;
        /// <summary>
        /// Stays -1 until a parent's AddBlock assigns an id; GetUniqueBlockId treats -1 as lower
        /// than any assigned id.
        /// </summary>
        private int                 uid = -1;
        private double              start;
        private double              length;
        /// <summary>
        /// Copied into function.Level on each Evaluate, so it scales the function's output.
        /// </summary>
        private double              valueScale = 1;
        private CombineMode         combineMode;
        private int                 zorder = 0;
        /// <summary>
        /// Only root blocks apply their own function as the base curve at the top of Evaluate, and
        /// only they combine non-Join children with that curve.
        /// </summary>
        private bool                rootBlock = false;

        public Block(double start, double length, double valueScale, Evaluator function, CombineMode combineMode)
        {
            this.start = start;
            this.function = function;
            this.valueScale = valueScale;
            this.length = length;
            this.combineMode = combineMode;
        }
        
        /// <summary>
        /// Root-block form: scale 1, no function and Join, so until Function is set the block only
        /// gathers its children.
        /// </summary>
        public Block (double start, double length, bool root) :
            this (start, length, 1, null, CombineMode.Join)
        {
            rootBlock = root;
        }
        
        public Block () :
            this (0, 0, false)
        {}

        /// <summary>
        /// Deep copy: the function is cloned, and each child is cloned and added through AddBlock.
        /// Because sorting is skipped, the children keep their order and get fresh ids 1, 2, 3 and
        /// so on. The copy has default ZOrder, IsRootBlock and UniqueId.
        /// </summary>
        public Block Clone ()
        {
            Block cloned = new Block(start, length, valueScale, function.Clone(), combineMode);
            foreach (Block b in Children)
                cloned.AddBlock (b.Clone(), true);
            return cloned;
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
 	        return Clone();
        }

        #endregion

        [XmlAttribute ("rootblock")]
        public bool IsRootBlock 
        {
            get { return rootBlock; } 
            set { rootBlock = value; }
        }

        [XmlAttribute("start"), Sony.RaldaVo.TextGen.CorePrimitives.Number(0, 10, 0)]
        public double Start 
        {
            get { return start; }
            set { start = value; }
        }

        [XmlAttribute("length")]
        [Number(0, 10, 1.0)]
        public double Length
        {
            get { return length; }
            set { length = value; }
        }

        [XmlAttribute("zorder")]
        public int ZOrder
        {
            get { return zorder; }
            set { zorder = value; }
        }

        [Display("_Combine_mode", 0)]
        [XmlAttribute ("combine")]
        public CombineMode CombineOp
        {
            get { return combineMode; }
            set { combineMode = value; }
        }
        
        [XmlAttribute("scale")]
        [Display ("_Scale", 1)]
        [Number(-20, 20, 1.0)]
        public double ValueScale
        {
            get { return valueScale; }
            set { valueScale = value; }
        }

        [XmlElement("function")]
        [Display("_Function", 5)]
        public Evaluator Function
        {
            get { return function; }
            set { function = value; }
        }

        [XmlAttribute("uniqueid")]
        public int UniqueId
        {
            get { return uid; }
            set { uid = value; }
        }

        /// <summary>
        /// Orders blocks by ascending start, then ascending length. For example, starts 0.5 and 1
        /// put the 0.5 block first, and equal starts with lengths 2 and 3 put the length-2 block
        /// first.
        /// </summary>
        private int BlockCompare (Block block0, Block block1)
        {
            if (block1.start < block0.start)
                return 1;
            else if (block1.start > block0.start)
                return -1;

            if (block1.length < block0.length)
                return 1;
            else if (block1.length > block0.length)
                return -1;

            return 0;
        }
        /// <summary>
        /// Returns one more than the largest id among the current children, so the first child gets
        /// 1 (an unassigned -1 counts as 0). Ids are unique only among siblings, and removing the
        /// highest-id child lets its id be reused.
        /// </summary>
        private int GetUniqueBlockId ()
        {
            int maxUid = 0;
            foreach (Block b in Children)
                maxUid = Math.Max (b.uid, maxUid);
            return maxUid + 1;
        }
        /// <summary>
        /// Overwrites the block's id. Pass skipSort true only when adding in sorted order or when
        /// Resort follows, because Evaluate relies on Children being sorted.
        /// </summary>
        public void AddBlock (Block block, bool skipSort)
        {
            block.UniqueId = GetUniqueBlockId ();
            Children.Add (block);
            if (! skipSort)
                Resort(false);
        }
        public void RemoveBlock (Block block)
        {
            Children.Remove (block);
        }
        /// <summary>
        /// Children.Sort reorders only one level, so use the recursive form after editing the
        /// starts or lengths of nested blocks.
        /// </summary>
        public void Resort (bool recursive)
        {
            Children.Sort (new Comparison<Block>(BlockCompare));
            if (recursive)
                foreach (Block b in Children)
                    b.Resort(true);
        }
        /// <summary>
        /// Maps time into the block's own parameter. Past the end it is clamped to 1.0, an infinite
        /// length gets the elapsed time unscaled, and otherwise time is normalized. For example,
        /// start 2, length 4 and time 3 give 0.25. Times before the start are not clamped.
        /// </summary>
        private double GetBlockValue(Block block, double startValue, double time)
        {
            if (time > block.start + block.length)
                return block.Evaluate(1.0, startValue);
            if (double.IsInfinity(block.length))
                return block.Evaluate(time - block.start, startValue);
            return block.Evaluate((time - block.start) / block.length, startValue);
        }

        /// <summary>
        /// Add sums, Multiply multiplies, and Join or any other mode takes the new value alone.
        /// With current 2 and value 3 these give 5, 6 and 3.
        /// </summary>
        public double CombineValue(double current, CombineMode combineMode, double value)
        {
            switch (combineMode)
            {
                case CombineMode.Add:
                    return current + value;
                case CombineMode.Join:
                    return value;
                case CombineMode.Multiply:
                    return current * value;
                default:
                    return value;
            }
        }
        /// <summary>
        /// blockToExclude limits the walk to the children before it and skips the root function;
        /// this is how the recursion asks for the value a child starts from. blendedRegion is set
        /// true, and never cleared, when t falls in a gap that the function blends across.
        /// </summary>
        public double Evaluate (double t, double initialValue, Block blockToExclude, ref bool blendedRegion)
        {
            // The root's own function forms the base curve at t. It is skipped on recursive calls,
            // where initialValue already holds that result.
            if (function != null && IsRootBlock && blockToExclude == null)
            {
                function.InitialValue = initialValue;
                function.Level = valueScale;
                initialValue = function.Evaluate(t);
            }

            // if there are no child blocks, we work on only the root block. 
            int n = Children.Count;
            double maxT = 0;
            Block nextBlock = null;
            int blocksBeforeThis = 0;
            int blocksSpanningThis = 0;
            // Counts children up to the excluded block or the first one starting after t (kept as
            // nextBlock), and tracks maxT, the latest end among them.
            for (int b = 0; b < n; b++)
            {
                // seek past indexed blocks until we reach which ever is after t
                Block block = Children[b];
                if (blockToExclude != null && block == blockToExclude)
                    break;
                if (block.start > t)
                {
                    nextBlock = block;
                    break;
                }

                ++blocksBeforeThis;
                if (t >= block.start && t < block.length)
                    ++blocksSpanningThis;
                maxT = Math.Max(maxT, block.start + block.length);
            }

            // do we need to blend with the node being tweaked there?
            double blendEnd = 0;
            // Runs only when t is past the end of every earlier child and none spans it. The
            // function is asked for a control point between maxT and the next start (or the
            // excluded block's start, or 1 if neither exists), which sets blendEnd.
            if (blocksSpanningThis == 0 && blocksBeforeThis > 0 && t > maxT)
            {
                double blendStart = nextBlock != null ? nextBlock.start : (blockToExclude != null ? blockToExclude.start : 1);
                if (function != null && function.GetControlPointPosition(maxT, blendStart, ref blendEnd))
                    blendedRegion = true;
            }

            //  work out the contribution of the root segment. If we are in a blended region, we average
            //  the values ourselves. Otherwise we announce to the caller we are blended and let them
            //  average with the next node up. 
            double baseValue = initialValue;
            if (blocksBeforeThis > 0 && blocksBeforeThis > 0)
            {
                // if there are blocks done previously, we need to calculate their cumulative values, and then
                // pass the initial value of that child to the desired block
                Block lastBlock = null;
                // Picks the last child that starts strictly before t; a child starting exactly at
                // t does not count.
                for (int b = 0; b < blocksBeforeThis; b++)
                {
                    Block block = Children[b];
                    if (t > block.start)
                        lastBlock = block;
                }
                if (lastBlock != null)
                {
                    bool dummy = false;
                    // Evaluating at that child's start while excluding it gives the value it
                    // starts from, built from all earlier children; GetBlockValue then runs the
                    // child from that value.
                    double preValue = Evaluate(lastBlock.start, initialValue, lastBlock, ref dummy);
                    baseValue = GetBlockValue(lastBlock, preValue, t);

                    // The combine mode on the blocks does not necessarily mean you will combine the result of the
                    // block with the root node if present because the root node is a special. children combine with
                    // all the time before them.
                    if (lastBlock.combineMode != CombineMode.Join && IsRootBlock)
                    {
                        // rootValue is the value at t without this child; the child's Add or
                        // Multiply mode is then applied on top of it.
                        double rootValue = Evaluate(t, initialValue, lastBlock, ref dummy);
                        baseValue = CombineValue(rootValue, lastBlock.combineMode, baseValue);
                    }
                }
            }

            // In a blend gap, fo is the function alone at t. Before blendEnd, the weight (blendEnd
            // - t)/(blendEnd - maxT) falls from 1 at maxT to 0 at blendEnd; for example, maxT 0.4,
            // blendEnd 0.6 and t 0.5 give 0.5. Past blendEnd, the value eases toward a following
            // Join block's start value, or otherwise stays fo.
            if (blendedRegion && blendEnd > maxT)
            {
                double fo = function.Evaluate(t);
                if (t > blendEnd)
                {
                    if (nextBlock != null && nextBlock.combineMode == CombineMode.Join && nextBlock.start > blendEnd)
                    {
                        baseValue = Macro.SmoothInterpolation(fo, nextBlock.Evaluate(0, baseValue), (t - blendEnd) / (nextBlock.start - blendEnd));
                    }
                    else
                    {
                        baseValue = fo;
                    }
                }
                else
                {
                    baseValue = Macro.SmoothInterpolation(fo, baseValue, (blendEnd - t) / (blendEnd - maxT));
                }
            }

            // Non-root blocks skip the base curve at the top and apply their function here, after
            // the same InitialValue and Level setup.
            if (function != null && !IsRootBlock)
            {
                function.InitialValue = initialValue;
                function.Level = valueScale;
                if (blocksBeforeThis == 0)
                {
                    // if this is the only block, use the result of this block
                    return function.Evaluate(t);
                }
                else
                {
                    // if there is a parent block, blend the result of this block with the result 
                    // of the parent and the previous child block. 
                    return function.Evaluate(t) * baseValue;
                }
            }
            else
            {
                return baseValue;
            }
        }

        /// <summary>
        /// Full evaluation with no excluded child; the blend flag is discarded.
        /// </summary>
        public double Evaluate (double t, double initialValue)
        {
            bool dummy = false;
            return Evaluate(t, initialValue, null, ref dummy);
        }
        /// <summary>
        /// Decides how a child's value joins the value before it; see CombineValue.
        /// </summary>
        public enum CombineMode
        {
            [Display("_Join", 0)]
            Join,
            [Display("_Add", 1)]
            Add,
            [Display("_Multiply", 2)]
            Multiply
        }

    }
}
