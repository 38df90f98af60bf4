/*
 * Drives animated property values over normalized time. A timeline owns a tree of rows, and the
 * root row container receives a time that is divided by the range when the range is finite, then
 * passed down the tree. Hierarchical rows only recurse into their children. Value and keyframe
 * rows resolve their binding path against a data context and write an evaluated value into each
 * target property, counting how many values changed. Rows are built and located by walking a
 * property chain one level at a time, keyed by data context plus flattened path. Cascade settings
 * delay each target by its rank in a list, and walk helpers rewrite bindings when list items
 * shift, are replaced or are disabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;
using PropertyChain = Sony.RaldaVo.TextGen.CorePrimitives.DataBinding.PropertyChain;
using GenericList = Sony.RaldaVo.TextGen.CorePrimitives.DataBinding.GenericList;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// Holds the root row container and the clock: tick is absolute, Time is tick minus
    /// referenceTick, and Range scales time into the rows' normalized span.
    /// </summary>
    public class Timeline
    {
        /// <summary>
        /// Root row with no data context; every AddRow, FindRow and RemoveRow call on the timeline
        /// delegates to it.
        /// </summary>
        private Timeline.Row rowContainer = new Timeline.Row(null, string.Empty, "rowcontainer");
        /// <summary>
        /// Infinite range means time is passed to the rows unscaled; a finite range divides time by
        /// it in UpdateTime.
        /// </summary>
        private double range = double.PositiveInfinity;
        /// <summary>
        /// Offset between absolute ticks and timeline time; changing it shifts Time without
        /// changing tick.
        /// </summary>
        private double referenceTick = 0.0;
        private double tick = 0.0;
        /// <summary>
        /// Re-entrancy guard, set while UpdateTime runs, so an updater delegate that calls back
        /// into the timeline gets false instead of recursing.
        /// </summary>
        private bool insideUpdateTime = false;

        public Timeline()
        {
        }

        [XmlIgnore]
        public double ReferenceTick
        {
            get { return this.referenceTick; }
            set { this.referenceTick = value; }
        }

        [XmlAttribute("range")]
        public double Range
        {
            get { return this.range; }
            set
            {
                this.range = value;
                // A finite range maps times to 0..1, so rows get length 1.0, while an infinite
                // range pushes infinite length down the whole row tree through SetLength. E.g.
                // Range = 10 gives length 1.0, and a later time of 5 becomes row time 0.5.
                double length = double.IsInfinity(this.range) ? double.PositiveInfinity : 1.0;
                this.rowContainer.SetLength(length);
            }
        }

        public double LastChangeTime
        {
            // Delegates to the root row, so the result depends on which override that row's type
            // provides.
            get { return this.rowContainer.LastChangeTime; }
        }

        public double Tick
        {
            // Changed only by UpdateTime and the Time setter.
            get { return this.tick; }
        }

        [XmlElement("container")]
        public Timeline.Row RowContainer
        {
            get { return this.rowContainer; }
            // Assigning a new container does not call SetLength, so the length set earlier by
            // Range is not reapplied to the new tree.
            set { this.rowContainer = value; }
        }

        public bool UpdateTick(double tick, bool suppressUpdater)
        {
            // Converts an absolute tick to timeline time by subtracting referenceTick. E.g.
            // referenceTick 100 and tick 130 update at time 30, and UpdateTime then stores tick
            // 130 back.
            return this.UpdateTime(tick - this.referenceTick, suppressUpdater);
        }

        [XmlIgnore]
        public double Time
        {
            // Time and tick are two views of one stored value: Time = tick - referenceTick, and
            // setting Time adds referenceTick back.
            get { return this.tick - this.referenceTick; }
            set { this.tick = value + this.referenceTick; }
        }

        public Timeline.Row AddRow(object datacontext, string binding, bool clearExisting, bool buildHierarchy)
        {
            // With clearExisting, any matching row is removed first without resetting its value,
            // so AddRows then builds a fresh row instead of returning the existing one.
            if (clearExisting)
            {
                this.RemoveRow(datacontext, binding, buildHierarchy, false);
            }
            // Returns the deepest row found or created; with buildHierarchy, intermediate rows for
            // each chain level are made as needed.
            return this.rowContainer.AddRows(datacontext, binding, buildHierarchy);
        }

        public Timeline.Row FindRow(object datacontext, string binding, bool hierarchical)
        {
            return this.rowContainer.FindRow(datacontext, binding, hierarchical);
        }

        public void RemoveRow(object datacontext, string binding, bool hierarchical, bool resetToInitialValue)
        {
            this.rowContainer.RemoveRow(datacontext, binding, hierarchical, resetToInitialValue);
        }

        public bool UpdateTime(double time, bool suppressUpdater)
        {
            // A nested call returns false immediately and leaves tick untouched.
            if (this.insideUpdateTime)
            {
                return false;
            }
            this.insideUpdateTime = true;

            bool remove;
            // Normalizes time to the rows' 0..1 span when a range is set; e.g. range 4 and time 1
            // give row time 0.25.
            double rowTime = double.IsInfinity(this.range) ? time : time / this.range;
            // The count covers live property writes plus changes queued by resets and cascade
            // pushes since the previous update.
            int changes = this.rowContainer.UpdateTime(rowTime, suppressUpdater, out remove);
            // The tick is recorded even when no value changed.
            this.tick = time + this.referenceTick;

            this.insideUpdateTime = false;
            return changes > 0;
        }

        /// <summary>
        /// Timeline node bound to a property path on a data context; XmlInclude lets the serializer
        /// round-trip ValueRow and KeyframeRow nodes in a tree typed as Row. The base class acts as
        /// a hierarchical grouping row whose UpdateTime only recurses, while subclasses override
        /// Type, SetValue, SetRowLength and LastChangeTime to write values.
        /// </summary>
        [XmlInclude(typeof(Timeline.ValueRow)), XmlInclude(typeof(Timeline.KeyframeRow))]
        public class Row : GenericNode<Row>, ICloneable
        {
            /// <summary>
            /// Callback for Walk; the same args array reaches every visited row, so a
            /// ReferenceInteger in it can accumulate a count across the walk.
            /// </summary>
            public delegate void NodeHandler(Row row, double time, params object[] args);
            public enum RowType { Hierarchical, SingularValue, Keyframe };
            public enum WalkOrder { Pre, Post, Breadth };
            /// <summary>
            /// Raised by a parent's UpdateTime after it drops an auto-removed child.
            /// </summary>
            public delegate void RemoveNotifyHandler(Row row);
 
            /// <summary>
            /// Set by SetDescription when the bound list item implements ICascadeable; it decides
            /// whether this row's own cascade settings are consulted.
            /// </summary>
            private bool isCascadeable = false;
            private bool isContainer = false;
            private string description = string.Empty;
            private bool autoRemove = false;
            /// <summary>
            /// Invoked with updaterArgs through DynamicInvoke after a value row changes or asks to
            /// be removed, so its parameter list must match updaterArgs.
            /// </summary>
            private Delegate updater = null;
            private object[] updaterArgs = null;
            /// <summary>
            /// Each row owns a Cascade whose Parent is pointed back at this row in both
            /// constructors and in the Cascade setter, so toggling it can call CascadeProperties.
            /// </summary>
            private Cascade cascade = new Cascade();
            private bool maximized = false;
            private bool muted = false;
            private bool disabled = false;
            /// <summary>
            /// Tag written by Disable and DisableRow; EnableRow re-enables only rows whose key
            /// matches. Zero means untagged.
            /// </summary>
            private int disableKey = 0;
            private bool expanded = true;
            /// <summary>
            /// Depth of the row in its property chain, as set by AddRows; RemoveRow, RemoveChild
            /// and RemoveDisabledChildRows stop pruning empty parents at level 1 or below.
            /// </summary>
            private int level = 0;
            private double rowHeight = 3.2;
            /// <summary>
            /// Changes caused outside UpdateTime (resets on removal, cascade pushes and pops) are
            /// counted here, added to the next UpdateTime result, then cleared.
            /// </summary>
            private int unreportedChanges = 0;
            /// <summary>
            /// Sub-span of the parent's time that this row occupies; GetRelativeRange composes
            /// these up the tree.
            /// </summary>
            private Range range = new Range(0.0, 1.0);
            /// <summary>
            /// Length propagated from Timeline.Range; new children made by CreateRow inherit it.
            /// </summary>
            private double length = 1.0;
            /// <summary>
            /// Backing field for RemoveNotify, also read directly by the parent's UpdateTime to
            /// raise the event.
            /// </summary>
            private RemoveNotifyHandler _RemoveNotify = null;

            public Row(object datacontext, string binding, string description)
			{
                DataContext = datacontext;
                Binding = binding;

                if (description != null)
                {
                    this.description = description;
                }
                // Binds the default cascade to this row so its Enabled and Alias setters can call
                // CascadeProperties.
                cascade.Parent = this;
            }
            
            /// <summary>
            /// Used by CreateRow and needed for XML serialization; data context and binding are
            /// left unset.
            /// </summary>
            public Row()
			{
                cascade.Parent = this;
            }

            public Timeline.Row Clone()
            {
                // Deep copy through an XML round trip, so only serialized members survive:
                // Updater, UpdaterArgs, AutoRemove, the disable key and RemoveNotify subscribers
                // are not carried over.
                return (Sony.RaldaVo.TextGen.CoreGraphics.Timeline.Row)SerializerCache.CloneUsingXmlSerialization((Timeline.Row)this);
            }

            object ICloneable.Clone()
            {
                return this.Clone();
            }
            /// <summary>
            /// Formats an inclusive index span, e.g. start 2 and end 4 as "[2:4]", with invariant
            /// digits so the binding parser sees the same text in any culture.
            /// </summary>
            private string IndexRange(int start, int endInclusive)
            {
                return "[" + start.ToString(CultureInfo.InvariantCulture) + ":" + endInclusive.ToString(CultureInfo.InvariantCulture) + "]";
            }

            /// <summary>
            /// Builds the binding path that is actually resolved at update time by rebuilding it
            /// from the ancestors' live bindings. Each row contributes only the segment after its
            /// last dot. When a cascade applies, the first cascadeable row on the way up replaces
            /// its list index with a span from this item to the end of the list, so one binding
            /// addresses every following item.
            /// </summary>
            private string LiveBinding(bool includeCascade)
            {
                string s = this.Binding;

                // When the parent has a different data context, this row's full binding is already
                // relative to its own context and must not be joined to the parent's path.
                if (this.Parent != null && this.Parent.DataContext != this.DataContext)
                {
                    return s;
                }

                // Keeps only the final segment, because ancestors supply the rest; e.g. binding
                // "a.b.[2]" gives "[2]".
                int dot = s.LastIndexOf('.');
                if (dot >= 0)
                {
                    s = s.Substring(dot + 1);
                }

                if (includeCascade && isCascadeable)
                {
                    if (cascade.Enabled)
                    {
                        PropertyChain chain = new PropertyChain(this.DataContext, this.Binding);
                        // Needs at least two levels: the list holder and the item inside it.
                        if (!chain.HasMissingLinks && chain.Chain.Count > 1)
                        {
                            string alias = cascade.Alias;
                            if (string.IsNullOrEmpty(alias))
                            {
                                // Without an alias, the span runs over the list that directly
                                // holds the item; e.g. an item at index 2 of a 5-item list gives
                                // "[2:4]".
                                GenericList parentProp = new GenericList(chain.Chain[chain.Chain.Count - 2].GetProperty(typeof(object)));
                                int start = parentProp.IndexOf(chain.LastItem.GetProperty(typeof(object)));
                                int end = parentProp.Count - 1;
                                s = IndexRange(start, end);
                            }
                            else
                            {
                                // With an alias, the span is computed in the alias list reached
                                // from the parent's binding, and the segment becomes the alias
                                // followed by the span.
                                object refList = DataBinding.GetProperty(this.Parent.DataContext, this.Parent.Binding + "." + alias);
                                GenericList cascadeAlias = new GenericList(refList);
                                int start = cascadeAlias.IndexOf(chain.LastItem.GetProperty(typeof(object)));
                                int end = cascadeAlias.Count - 1;
                                s = alias + "." + IndexRange(start, end);
                            }
                        }
                    }
                    // Only one level may expand into a span, so the ancestors are rebuilt without
                    // cascade.
                    includeCascade = false;
                }

                // Recurses while the parent has a binding; the root container's empty binding ends
                // the join.
                if (this.Parent != null && !String.IsNullOrEmpty(this.Parent.Binding))
                {
                    return this.Parent.LiveBinding(includeCascade) + "." + s;
                }

                return s;
            }

            public override string ToString()
            {
                return "Timeline.Row: " + this.description;
            }

            [XmlAttribute("description")]
            public string Description
            {
                get { return this.description; }
                set { this.description = value; }
            }

            [XmlAttribute("level")]
            public int Level
            {
                get { return this.level; }
                set { this.level = value; }
            }
            
            [XmlElement("range")]
            public Range Range
            {
                get { return this.range; }
                set { this.range = value; }
            }
            
            [XmlAttribute("cascadeable"), System.ComponentModel.DefaultValue(false)]
            public bool IsCascadeable
            {
                get { return this.isCascadeable; }
                set { this.isCascadeable = value; }
            }

            /// <summary>
            /// Parses the binding on every read; true when the last path level addresses a list
            /// element, false with no data context.
            /// </summary>
            public bool IsListItem
            {
                get
                {
					if( DataContext != null ) {
						PropertyChain chain = new PropertyChain(this.DataContext, this.Binding);
						return (chain.LastItem.ItemClass == PropertyChain.PropertyLevel.PropertyClass.ListItem);
					}

					return false;

                }
            }

            [XmlAttribute("expanded"), System.ComponentModel.DefaultValue(true)]
            public bool Expanded
            {
                get { return this.expanded; }
                set { this.expanded = value;  }
            }

            [XmlIgnore]
            public bool IsHidden
            {
                // A row is hidden if any ancestor is collapsed; its own Expanded flag does not
                // hide it.
                get
                {
                    if (this.Parent != null)
                    {
                        if (!this.Parent.expanded)
                        {
                            return true;
                        }

                        return this.Parent.IsHidden;
                    }

                    return false;
                }
            }

            [XmlAttribute("maximized"), System.ComponentModel.DefaultValue(false)]
            public bool Maximized
            {
                get { return this.maximized; }
                set { this.maximized = value; }
            }

            [XmlAttribute("rowheight"), System.ComponentModel.DefaultValue(3.2)]
            public double RowHeight
            {
                get { return this.rowHeight; }
                set { this.rowHeight = value; }
            }

            [XmlAttribute("muted"), System.ComponentModel.DefaultValue(false)]
            public bool Muted
            {
                get { return this.muted; }
                set { this.muted = value; }
            }
            
            [XmlAttribute("disabled"), System.ComponentModel.DefaultValue(false)]
            public bool Disabled
            {
                get { return this.disabled; }
                set { this.disabled = value; }
            }

            /// <summary>
            /// With recursive true, the row counts as muted if it or any ancestor is muted; a muted
            /// row answers without asking its parent.
            /// </summary>
            public bool IsMuted(bool recursive)
            {
                if (!muted && recursive && Parent != null)
                {
                    return Parent.IsMuted(true);
                }

                return muted;
            }

            /// <summary>
            /// Finds the cascade that applies to this row. A cascadeable row whose own cascade is
            /// off stops the search with null, at this row or at any ancestor reached. Otherwise
            /// the nearest ancestor with an enabled cascade wins. The row's own enabled cascade is
            /// never returned, so a cascadeable list item yields its parent's cascade.
            /// </summary>
            public Cascade ActiveCascadeSetting
            {
                get
                {
                    if (isCascadeable && !cascade.Enabled)
                    {
                        return null;
                    }

                    if (Parent != null)
                    {
                        if (Parent.cascade.Enabled)
                        {
                            return Parent.cascade;
                        }

                        return Parent.ActiveCascadeSetting;
                    }

                    return null;
                }
            }
            
            /// <summary>
            /// With recursive true, a disabled ancestor disables the whole subtree; UpdateTime uses
            /// this to freeze branches.
            /// </summary>
            public bool IsDisabled(bool recursive)
            {
                if (!disabled && recursive && Parent != null)
                {
                    return Parent.IsDisabled(true);
                }
                
                return disabled;
            }

            [XmlAttribute("container"), System.ComponentModel.DefaultValue(false)]
            public bool IsContainer
            {
                get { return this.isContainer; }
                set { this.isContainer = value; }
            }
            
            [XmlElement("cascade")]
            public Cascade Cascade
            {
                get { return this.cascade; }
                // Re-links the assigned cascade to this row so its setters act on it.
                set { this.cascade = value; this.cascade.Parent = this;}
            }
           
            [XmlIgnore]
            public bool AutoRemove
            {
                get { return autoRemove; }
                set { autoRemove = value; }
            }
            
            [XmlIgnore]
            public Delegate Updater
            {
                get { return updater; }
                set { updater = value; }
            }
            
            [XmlIgnore]
            public object[] UpdaterArgs
            {
                get { return updaterArgs; }
                set { updaterArgs = value; }
            }

            /// <summary>
            /// Lock-free add and remove: combine with the current delegate, then swap with
            /// CompareExchange, retrying if another thread replaced the field in between.
            /// </summary>
            public event RemoveNotifyHandler RemoveNotify
            {
                add
                {
                    RemoveNotifyHandler oldValue, newValue;
                    do
                    {
                        oldValue = this._RemoveNotify;
                        newValue = (RemoveNotifyHandler)Delegate.Combine(oldValue, value);
                    } while (System.Threading.Interlocked.CompareExchange<RemoveNotifyHandler>(
                                  ref this._RemoveNotify, newValue, oldValue) != oldValue);
                }
                remove
                {
                    RemoveNotifyHandler oldValue, newValue;
                    do
                    {
                        oldValue = this._RemoveNotify;
                        newValue = (RemoveNotifyHandler)Delegate.Remove(oldValue, value);
                    } while (System.Threading.Interlocked.CompareExchange<RemoveNotifyHandler>(
                                  ref this._RemoveNotify, newValue, oldValue) != oldValue);
                }
            }

            /// <summary>
            /// Maps between this row's local 0..1 time and the time of target (or of the root when
            /// target is null), using the composed ranges of the ancestors. E.g. with a parent
            /// range of start 0.2 and length 0.5, t 0.6 maps to 0.2 + 0.6*0.5 = 0.5, and inverse
            /// maps 0.5 back to 0.6.
            /// </summary>
            public double GetRelativeTime(double t, Timeline.Row target, bool inverse)
            {
                // Excludes this row's own range; only ancestors up to target are applied.
                Range range = GetRelativeRange(target, true);
                if (inverse)
                {
                    return (t - range.Start) / range.Length;
                }

                return range.Start + t * range.Length;
            }

            /// <summary>
            /// Composes ranges from the parent upward until target (exclusive) or past the root.
            /// Each step maps the accumulated range into the ancestor's span: start' = row.start +
            /// row.length*start and length' = row.length*length. E.g. an own range of start 0.5,
            /// length 0.5 inside a parent of start 0.2, length 0.4 gives start 0.4, length 0.2.
            /// </summary>
            public Range GetRelativeRange(Timeline.Row target, bool excludeCurrentRow)
            {
                Range result = excludeCurrentRow ? new Range(0.0, 1.0) : this.range;
                for (Timeline.Row row = Parent; row != null && row != target; row = row.Parent)
                {
                    result = new Range(row.range.Start + row.range.Length * result.Start, row.range.Length * result.Length);
                }
                return result;
            }

            /// <summary>
            /// Stores the length, lets the subclass apply it (ValueRow resizes its block
            /// container), then repeats for every descendant.
            /// </summary>
            public void SetLength(double length)
            {
                this.length = length;
                this.SetRowLength(length);
                foreach (Timeline.Row child in base.Children)
                {
                    child.SetLength(length);
                }
            }

            /// <summary>
            /// True if this row or any descendant has an enabled cascade; stops at the first one
            /// found.
            /// </summary>
            public bool HasCascadingRows()
            {
                if (cascade.Enabled)
                {
                    return true;
                }

                foreach (Timeline.Row child in base.Children)
                {
                    if (child.HasCascadingRows())
                    {
                        return true;
                    }
                }

                return false;
            }
            
            /// <summary>
            /// Returns an existing row when one matches, so repeated calls do not duplicate rows.
            /// With buildHierarchy, the binding is split into chain levels and a row per level is
            /// found or created under this row; otherwise a single child is keyed by the full
            /// binding.
            /// </summary>
            public Timeline.Row AddRows(object datacontext, string bindings, bool buildHierarchy)
			{
                if (buildHierarchy)
                {
                    PropertyChain chain = new PropertyChain(datacontext, bindings);
                    return AddRows(datacontext, chain, 0);
                }

                // Flat mode checks direct children only, not deeper levels.
                Timeline.Row row = FindChild(datacontext, bindings);
                if (row == null)
                {
                    // No type is given, so CreateRow takes it from the resolved property chain.
                    row = CreateRow(null, datacontext, bindings);
                    AddChild(row, -1);
                }
                return row;
            }

            /// <summary>
            /// Hierarchical lookup follows the chain level by level from the direct children; the
            /// flat form searches the whole subtree depth-first for an exact data context and
            /// binding match.
            /// </summary>
            public Timeline.Row FindRow(object datacontext, string bindings, bool hierarchical)
            {
                if (hierarchical)
                {
                    PropertyChain chain = new PropertyChain(datacontext, bindings);
                    return FindHierarchicalRow(datacontext, chain, 0);
                }

                return FindRow(datacontext, bindings);
            }

            public void RemoveRow(object datacontext, string bindings, bool hierarchical, bool resetToInitialValue)
            {
                Timeline.Row row = this.FindRow(datacontext, bindings, hierarchical);
                if (row != null)
                {
                    Timeline.Row parent = row.Parent;
                    // Evaluating at time 0 with the updater suppressed writes the row's start
                    // values back to the bound properties before the row is dropped; the change is
                    // queued for the next UpdateTime of this row.
                    if (resetToInitialValue)
                    {
                        bool remove;
                        row.UpdateTime(0.0, true, out remove);
                        ++unreportedChanges;
                    }
                    // The found row always has a parent, because it was located among the children
                    // of some row in this subtree.
                    parent.Children.Remove(row);
                    
                    // After a hierarchical removal, an emptied parent deeper than level 1 is
                    // removed too, found again from the root, and this repeats up the chain.
                    // Levels 0 and 1 are kept even when empty.
                    if (hierarchical && parent.Children.Count == 0 && !(parent.IsRoot) && parent.level > 1)
                    {
                        this.Root.RemoveRow(parent.DataContext, parent.Binding, true, resetToInitialValue);
                    }
                }
            }
            
            /// <summary>
            /// Removes a direct child and, when asked, also this row and further ancestors once
            /// they are empty and deeper than level 1. Returns the topmost row removed, or null if
            /// row was not a child; the reset runs before that check, so it happens in both cases.
            /// </summary>
            public Timeline.Row RemoveChild(Timeline.Row row, bool recursivelyRemoveEmptyParents, bool resetToInitialValue)
            {
                if (resetToInitialValue)
                {
                    bool remove;
                    row.UpdateTime(0.0, true, out remove);
                    // The change is queued on this row, not on the removed one, so the next update
                    // of this row reports it.
                    ++unreportedChanges;
                }

                if (Children.Remove(row))
                {
                    if (recursivelyRemoveEmptyParents && Children.Count == 0 && !(IsRoot) && Level > 1)
                    {
                        return Parent.RemoveChild(this, recursivelyRemoveEmptyParents, resetToInitialValue);
                    }
                    return row;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Walks up the parents; a row is not its own descendant, and a null parentTest returns
            /// true for any row, since the walk ends at a root whose parent is null.
            /// </summary>
            public bool IsDescendantOf(Timeline.Row parentTest)
            {
                if (Parent == parentTest)
                {
                    return true;
                }

                return Parent != null && Parent.IsDescendantOf(parentTest); 
            }
            
            /// <summary>
            /// When the bound object is ICascadeable, visits every target of a list binding and
            /// pushes this object onto (enable) or pops it from (disable) the cascadeable
            /// properties that follow it. The counter starts at -1 so that targets up to the object
            /// itself are skipped.
            /// </summary>
            public void CascadeProperties(bool enable)
            {
                object cascadeObj = DataBinding.GetProperty(DataContext, Binding);
                if (cascadeObj is ICascadeable)
                {
                    string alias = cascade.Alias;
                    // The alias, when set, names the list the index text applies to; without one,
                    // the index follows the binding directly.
                    string index = string.IsNullOrEmpty(alias) ? "[0~1]" : alias + ".[0~1]";
                    PropertyChain refListBinding = new PropertyChain(this.DataContext, this.Binding + ".<" + index);
                    refListBinding.IterateThroughTargets(new PropertyChain.TargetHandler(this._CascadeProperties), cascadeObj, enable, new Timeline.Row.ReferenceInteger(-1));
                    // Counted once per call, however many properties were touched, so the next
                    // UpdateTime reports a change.
                    ++unreportedChanges;
                }
            }

            /// <summary>
            /// Iteration callback: count stays -1 until the target equal to the cascade object is
            /// reached, then becomes 0, so only later targets are pushed or popped and the object
            /// itself is not. E.g. if targets arrive in list order A, B, C and B cascades, only C
            /// is affected.
            /// </summary>
            private void _CascadeProperties(PropertyChain.PropertyLevel level, double rank, params object[] args)
            {
                object cascadeObject = args[0];
                bool isIncrement = (bool)args[1];
                Timeline.Row.ReferenceInteger count = (Timeline.Row.ReferenceInteger)args[2];
                object cascadeProperty = level.GetProperty(typeof(object));
                if (count.Value >= 0)
                {
                    // The casts require every later target to be ICascadeable; any other type
                    // throws InvalidCastException.
                    ICascadeable cascadeObj = (ICascadeable)cascadeObject;
                    ICascadeable property = (ICascadeable)cascadeProperty;
                    if (isIncrement)
                    {
                        property.Push(cascadeObj);
                    }
                    else
                    {
                        property.Pop();
                    }
                }
                else
                {
                    if (cascadeProperty == cascadeObject)
                    {
                        count.Value = 0;
                    }
                }
            }
            
            /// <summary>
            /// Updates the timeline parameters based on the rowTime.
            /// </summary>
            /// <param name="rowTime">Time between 0 and 1.</param>
            /// <param name="suppressUpdater">Do not update any clients.</param>
            /// <param name="remove">Signals that caller should remove this item.</param>
            /// <returns>Number of live change since last time it was polled.</returns>
            public int UpdateTime(double rowTime, bool suppressUpdater, out bool remove)
            {
                // A row that is disabled, or under a disabled ancestor, reports nothing and keeps
                // its queued changes for a later update.
                if (IsDisabled(true))
                {
                    remove = false;
                    return 0;
                }
                // Starts from changes queued outside updates and clears them, so each is reported
                // once.
                int changes = unreportedChanges;
                unreportedChanges = 0;
                
                remove = false;
                if (this.Type != Timeline.Row.RowType.Hierarchical)
                {
                    // Value and keyframe rows without a data context have nothing to write.
                    if (DataContext == null)
                    {
                        return changes;
                    }

                    // Resolves the live binding, which may expand a list index into a span when a
                    // cascade applies, so one row can write several targets.
                    PropertyChain chain = new PropertyChain(this.DataContext, LiveBinding(true));
                    // When a link in the path cannot be resolved, nothing is written, but queued
                    // changes are still reported.
                    if (chain.HasMissingLinks)
                    {
                        return changes;
                    }

                    Timeline.Row.ReferenceInteger valueChange = new Timeline.Row.ReferenceInteger(0);
                    // The inherited cascade gives each target a rank-based delay in SetValue;
                    // without one, rank has no effect.
                    Cascade cascade = ActiveCascadeSetting;
                    if (cascade != null)
                    {
                        chain.IterateThroughTargets(new PropertyChain.TargetHandler(this.SetProperty), rowTime, cascade, valueChange);
                    }
                    else
                    {
                        chain.IterateThroughTargets(new PropertyChain.TargetHandler(this.SetProperty), rowTime, null, valueChange);
                    }

                    changes += valueChange.Value;
                    // Asks to be removed once row time passes LastChangeTime (for a ValueRow, the
                    // latest block end); suppressed updates never remove.
                    if (!suppressUpdater && AutoRemove && LastChangeTime < rowTime)
                    {
                        remove = true;
                    }
                    
                    // The updater runs once per row update, not once per changed target.
                    if ((changes > 0 || remove) && !suppressUpdater && Updater != null)
                    {
                        Updater.DynamicInvoke(UpdaterArgs);
                    }
                }
                else
                {
                    // An enabled cascade pushes the cascade object onto the following list items
                    // again before the children are updated.
                    if (this.Type == Timeline.Row.RowType.Hierarchical && cascade.Enabled)
                    {
                        CascadeProperties(true);
                    }

                    // Uses an index loop because children may be removed mid-loop; i steps back
                    // after RemoveAt so the next child is not skipped.
                    for (int i = 0; i < Children.Count; ++i)
                    {
                        Timeline.Row child = Children[i];
                        bool removeChild;
                        changes += child.UpdateTime(rowTime, suppressUpdater, out removeChild);
                        if (removeChild)
                        {
                            this.Children.RemoveAt(i);
                            --i;
                            
                            // Subscribers of the removed child are raised after it has left the
                            // list.
                            if (child._RemoveNotify != null)
                            {
                                child._RemoveNotify(child);
                            }
                        }
                    }
                }

                return changes;
            }

            /// <summary>
            /// Depth-first walk over this row and all its descendants, calling handler on each; Pre
            /// calls it before the children and Post after. Breadth order throws.
            /// </summary>
            public void Walk(double time, NodeHandler handler, WalkOrder order, params object[] args)
            {
                if (order == WalkOrder.Breadth)
                {
                    throw new NotImplementedException("WalkOrder.Breadth");
                }
                this.orderedWalk(time, handler, order == WalkOrder.Pre, args);
            }

            /// <summary>
            /// Walk handler for RippleIndices and ReplaceIndices. For a row whose binding is
            /// listBinding followed by an indexed item, it parses the first bracketed index. Ripple
            /// mode shifts every index at or above baseIndex by offset. Replace mode sets offset as
            /// the new index where the index equals baseIndex, or on every row when baseIndex is
            /// negative. The binding text after the bracket is kept.
            /// </summary>
            private void _RippleOrReplace(Timeline.Row row, double time, params object[] args)
            {
                string listBinding = (string)args[0];
                int baseIndex = (int)args[1];
                int offset = (int)args[2];
                bool replace = (bool)args[3];
                Timeline.Row.ReferenceInteger changeCount = (Timeline.Row.ReferenceInteger)args[4];

                // Rows that are disabled themselves, or under a disabled ancestor, keep their
                // bindings.
                if (!row.IsDisabled(true) && row.Binding.StartsWith(listBinding + "."))
                {
                    // E.g. listBinding "items" and binding "items.[3].x" give item "[3].x" and
                    // index text "[3]"; rippling from baseIndex 2 by offset 1 rewrites it with
                    // index 4 and keeps ".x".
                    string item = row.Binding.Substring(listBinding.Length + 1);
                    int start = item.IndexOf('[');
                    int end = item.IndexOf(']');
                    if (start >= 0 && end >= 0)
                    {
                        string indexString = item.Substring(start, end - start + 1);
                        // The list is fetched so the index text can be parsed against it.
                        object refList = DataBinding.GetProperty(row.DataContext, listBinding);

                        PropertyChain.PropertyLevel index = PropertyChain.ParseIndex(null, refList, indexString);
                        if (index.ItemClass == PropertyChain.PropertyLevel.PropertyClass.ListItem)
                        {
                            if (index.HasMultipleTargets)
                            {
                                // Indecipherable wild card list. Bad binding for refactoring operations.
                                return;
                            }
                            
                            if (replace)
                            {
                                if (index.ListIndex == baseIndex || baseIndex < 0)
                                {
                                    row.Binding = listBinding + "." + DataBinding.IndexPropertyString(null, offset) + item.Substring(end + 1);
                                    ++changeCount.Value;
                                }
                            }
                            else if (index.ListIndex >= baseIndex)
                            {
                                row.Binding = listBinding + "." + DataBinding.IndexPropertyString(null, index.ListIndex + offset) + item.Substring(end + 1);
                                ++changeCount.Value;
                            }
                        }
                    }
                }
            }
            
            /// <summary>
            /// Mutable boxed int, so walk and iteration handlers that receive it through params
            /// arrays can add to a count the caller reads afterwards.
            /// </summary>
            private class ReferenceInteger
            {
                public int Value;
                
                public ReferenceInteger(int value)
                {
                    Value = value;
                }
            }

            /// <summary>
            /// Returns how many row bindings changed; e.g. RippleIndices(list, 2, 1) rewrites rows
            /// bound to list indices 2 and above to one higher.
            /// </summary>
            public int RippleIndices(string listBinding, int baseIndex, int offset)
            {
                Timeline.Row.ReferenceInteger changed = new Timeline.Row.ReferenceInteger(0);
                Walk(0.0, new NodeHandler(this._RippleOrReplace), WalkOrder.Pre, listBinding, baseIndex, offset, false, changed);
                return changed.Value;
            }

            /// <summary>
            /// Detaches the row found by a subtree-wide flat search and rewrites the binding prefix
            /// of that row and its descendants from binding to target. It then builds the target
            /// hierarchy and puts the moved row in place of the target row found or created there,
            /// at the same position. Returns 1 when a row was moved, otherwise 0.
            /// </summary>
            public int Move(object datacontext, string binding, string target)
            {
                Timeline.Row row = FindRow(datacontext, binding);
                if (row != null)
                {
                    row.Parent.Children.Remove(row);
                    row.ReplaceBindingPrefix(binding, target);
                    // AddRows returns an existing row at the target path if there is one; that row
                    // is taken out and replaced by the moved row.
                    Timeline.Row targetRow = AddRows(datacontext, target, true);
                    Timeline.Row targetParent = targetRow.Parent;
                    int ixChild = targetParent.Children.IndexOf(targetRow);
                    targetParent.Children.RemoveAt(ixChild);
                    targetParent.AddChild(row, ixChild);
                    return 1;
                }
                return 0;
            }
            
            /// <summary>
            /// Rewrites bindings that use oldIndex to use newIndex; a negative oldIndex rewrites
            /// every indexed row under listBinding to newIndex. Returns the number of rows changed.
            /// </summary>
            public int ReplaceIndices(string listBinding, int oldIndex, int newIndex)
            {
                Timeline.Row.ReferenceInteger changed = new Timeline.Row.ReferenceInteger(0);
                Walk(0.0, new NodeHandler(this._RippleOrReplace), WalkOrder.Pre, listBinding, oldIndex, newIndex, true, changed);
                return changed.Value;
            }
            
            /// <summary>
            /// Matches the binding exactly, not as a prefix; matching rows are tagged with the key
            /// so EnableRow can find them.
            /// </summary>
            private void _Disable(Timeline.Row row, double time, params object[] args)
            {
                string bindingPrefix = (string)args[0];
                int disableKey = (int)args[1];
                Timeline.Row.ReferenceInteger changeCount = (Timeline.Row.ReferenceInteger)args[2];

                if (row.Binding == bindingPrefix)
                {
                    row.disableKey = disableKey;
                    row.disabled = true;
                    ++changeCount.Value;
                }
            }

            /// <summary>
            /// Flags only this row; its descendants stop updating because UpdateTime checks
            /// IsDisabled recursively.
            /// </summary>
            public void Disable(int disableKey)
            {
                this.disabled = true;
                this.disableKey = disableKey;
            }

            public void Enable()
            {
                this.disabled = false;
                this.disableKey = 0;
            }
            
            /// <summary>
            /// Disables every row in this subtree whose binding equals binding, tagging each with
            /// disableKey; returns how many matched.
            /// </summary>
            public int DisableRow(string binding, int disableKey)
            {
                Timeline.Row.ReferenceInteger changed = new Timeline.Row.ReferenceInteger(0);
                Walk(0.0, new NodeHandler(this._Disable), WalkOrder.Pre, binding, disableKey, changed);
                return changed.Value;
            }
            
            /// <summary>
            /// For rows tagged with the key, the binding prefix of that row's subtree is swapped
            /// from its current binding to the replacement, then the row is re-enabled. Descendants
            /// keep their suffix; e.g. "a.[2]" becoming "a.[5]" turns child "a.[2].x" into
            /// "a.[5].x".
            /// </summary>
            private void _Enable(Timeline.Row row, double time, params object[] args)
            {
                string bindingReplacement = (string)args[0];
                int disableKey = (int)args[1];
                Timeline.Row.ReferenceInteger changeCount = (Timeline.Row.ReferenceInteger)args[2];

                // A key of 0 matches every untagged row, since Enable and the defaults leave the
                // key at 0.
                if (row.disableKey == disableKey)
                {
                    row.ReplaceBindingPrefix(row.Binding, bindingReplacement);
                    row.Binding = bindingReplacement;
                    row.disabled = false;
                    row.disableKey = 0;
                    ++changeCount.Value;
                }
            }
            
            /// <summary>
            /// Re-enables every row in this subtree tagged with disableKey and gives it the
            /// replacement binding; returns how many were re-enabled.
            /// </summary>
            public int EnableRow(int disableKey, string bindingReplacement)
            {
                Timeline.Row.ReferenceInteger changed = new Timeline.Row.ReferenceInteger(0);
                Walk(0.0, new NodeHandler(this._Enable), WalkOrder.Pre, bindingReplacement, disableKey, changed);
                return changed.Value;
            }
            
            /// <summary>
            /// The prefix test works on raw text, not on whole path segments.
            /// </summary>
            private void _Replace(Timeline.Row row, double time, params object[] args)
            {
                string prefix = (string)args[0];
                string replacement = (string)args[1];

                if (row.Binding.StartsWith(prefix))
                {
                    row.Binding = replacement + row.Binding.Substring(prefix.Length);
                }
            }
            
            /// <summary>
            /// Applies to this row and all its descendants, whether disabled or not.
            /// </summary>
            public void ReplaceBindingPrefix(string bindingPrefix, string replacement)
            {
                this.Walk(0.0, new NodeHandler(this._Replace), WalkOrder.Pre, bindingPrefix, replacement);
            }

            /// <summary>
            /// Finds or builds the hierarchy for row.Binding under this row and adds row's children
            /// to the resulting row; row itself is not inserted.
            /// </summary>
            public void AddRow(object datacontext, Timeline.Row row)
            {
                Timeline.Row clone = this.AddRows(datacontext, row.Binding, true);
                if (clone != null)
                {
                    foreach (Timeline.Row child in row.Children)
                    {
                        clone.AddChild(child, -1);
                    }
                }
            }
            
            /// <summary>
            /// Iterates backwards so that RemoveAt does not shift indices not yet visited. A
            /// disabled child is dropped with its whole subtree; otherwise that child's own
            /// disabled descendants are pruned.
            /// </summary>
            public int RemoveDisabledChildRows()
            {
                int result = 0;
                for (int ix = Children.Count - 1; ix >= 0; --ix)
                {
                    Timeline.Row row = Children[ix];
                    if (row.disabled)
                    {
                        Children.RemoveAt(ix);
                        ++result;
                    }
                    else
                    {
                        result += row.RemoveDisabledChildRows();
                    }
                }
                
                // If anything was removed and this row is now empty and deeper than level 1, it
                // removes itself from its parent; the returned count includes removed disabled
                // rows only, not emptied parents.
                if (result > 0 && Children.Count == 0 && level > 1)
                {
                    Parent.Children.Remove(this);
                }
                
                return result;
            }

            /// <summary>
            /// Recomputes the description, and for list items the cascadeable flag, from the row's
            /// last chain level; rows without a data context keep theirs.
            /// </summary>
            public void UpdateDescriptions(bool recursive)
            {
                if (DataContext != null)
                {
                    PropertyChain chain = new PropertyChain(DataContext, Binding);
                    SetDescription(this, chain, chain.Chain.Count - 1);
                }

                if (recursive)
                {
                    foreach (Timeline.Row row in this.Children)
                    {
                        row.UpdateDescriptions(true);
                    }
                }
            }
            
            /// <summary>
            /// Matches the data context by reference and the binding by exact string; the first
            /// match wins, and -1 means none.
            /// </summary>
            private int FindChildIndex(object datacontext, string binding)
            {
                for (int ix = 0; ix < this.Children.Count; ++ix)
                {
                    Timeline.Row row = this.Children[ix];
                    if (row.DataContext == datacontext && row.Binding == binding)
                    {
                        return ix;
                    }
                }

                return -1;
            }

            private Timeline.Row FindChild(object datacontext, string binding)
            {
                int ix = this.FindChildIndex(datacontext, binding);
                if (ix >= 0)
                {
                    return this.Children[ix];
                }
                return null;
            }

            /// <summary>
            /// Joins length entries starting at start with dots; e.g. ["a","b","c"], start 1,
            /// length 2 gives "b.c", and a length of 1 or less returns bindings[start] alone.
            /// </summary>
            private string FlatBinding(string[] bindings, int start, int length)
            {
                string result = bindings[start];
                for (int ix = start+1; ix < start+length; ++ix)
                {
                    result += "." + bindings[ix];
                }
                return result;
            }

			/// <summary>
			/// Chooses the subclass from the property type. Double, float, bool and int get a
			/// ValueRow, and types for which ParamLibrary builds a keyframe container get a
			/// KeyframeRow. Any other type gets a plain hierarchical Row. The new row inherits this
			/// row's length.
			/// </summary>
			private Timeline.Row CreateRow(Type type, object datacontext, string binding)
			{
				Timeline.Row row = null;
				if (type == null)
				{
					PropertyChain chain = new PropertyChain(datacontext, binding);
					type = chain.LastPropertyType;
				}

				if (type.Equals(typeof(double)) || type.Equals(typeof(float)) || type.Equals(typeof(bool)) || type.Equals(typeof(int)))
				{
					row = new Timeline.ValueRow();
				}
				else
				{
					IRow rowContainer = ParamLibrary.IRowHelper.CreateRowContainer(type, true);
					if (rowContainer != null)
					{
						row = new KeyframeRow(rowContainer);
					}
					else
					{
						row = new Timeline.Row();
					}
				}
				row.DataContext = datacontext;
				row.Binding = binding;
				row.SetLength(this.length);
				return row;
			}

            /// <summary>
            /// List items take the item's ToString, or the path text when the item is null, and are
            /// marked cascadeable when the item implements ICascadeable. Other levels use the path
            /// text, replaced by a localized display string from a DisplayAttribute's name, or from
            /// its category when the name is empty. The attribute is read for the row's full
            /// binding, and the lookup type is the level's declaring type.
            /// </summary>
            private static void SetDescription(Timeline.Row row, PropertyChain chain, int ixLevel)
            {
                object prop;
                if (chain.Chain[ixLevel].ItemClass == PropertyChain.PropertyLevel.PropertyClass.ListItem)
                {
                    prop = chain.Chain[ixLevel].GetProperty(typeof(object));
                    row.description = (prop != null) ? prop.ToString() : chain.Chain[ixLevel].Path;
                    row.IsCascadeable = (prop != null && ((prop is ICascadeable) ? true : false));
                }
                else
                {
                    string desc = chain.Chain[ixLevel].Path;
                    DisplayAttribute attr = (DisplayAttribute)DataBinding.GetAttribute(row.DataContext, row.Binding, typeof(DisplayAttribute));
                    if (attr != null)
                    {
                        Type type = chain.Chain[ixLevel].Info.DeclaringType;
                        if (!string.IsNullOrEmpty(attr.DisplayName))
                        {
                            desc = ResManager.GetDisplayString(type, attr.DisplayName);
                        }
                        else if (attr.Category != null)
                        {
                            desc = ResManager.GetDisplayString(type, attr.Category.ToString());
                        }
                    }
                    row.description = desc;
                }
            }

            /// <summary>
            /// Recursive step: at each level the key is the path of the first ixLevel+1 chain
            /// levels, each row a child of the previous one. Missing rows are created with the
            /// level's property type, container flag, level and description. Returns the row for
            /// the last level.
            /// </summary>
            private Timeline.Row AddRows(object datacontext, PropertyChain chain, int ixLevel)
            {
                string path = chain.FlatPath(0, ixLevel + 1);
                Timeline.Row row = this.FindChild(datacontext, path);
                if (row == null)
                {
					// Levels without reflection info pass a null type, so CreateRow resolves the
					// type from the chain.
					row = CreateRow(chain.Chain[ixLevel].Info != null ? chain.Chain[ixLevel].Info.PropertyType : null, datacontext, path);
					row.IsContainer = chain.Chain[ixLevel].IsContainer;
                    row.Level = ixLevel;
                    Timeline.Row.SetDescription(row, chain, ixLevel);
                    this.AddChild(row, -1);
                }

                if (ixLevel < chain.Chain.Count - 1)
                {
                    row = row.AddRows(datacontext, chain, ixLevel + 1);
                }

                return row;
            }

            /// <summary>
            /// Returns null as soon as a level is missing; this path never creates rows.
            /// </summary>
            private Timeline.Row FindHierarchicalRow(object datacontext, PropertyChain chain, int ixLevel)
            {
                Timeline.Row row = this.FindChild(datacontext, chain.FlatPath(0, ixLevel + 1));

                if (row == null)
                {
                    return null;
                }
                else if (ixLevel == chain.Chain.Count - 1)
                {
                    return row;
                }

                return row.FindHierarchicalRow(datacontext, chain, ixLevel + 1);
            }

            /// <summary>
            /// Depth-first: direct children are checked first, then each child's subtree in order,
            /// and the first hit is returned.
            /// </summary>
            private Timeline.Row FindRow(object datacontext, string bindings)
            {
                Timeline.Row result = this.FindChild(datacontext, bindings);

                if (result == null)
                {
                    foreach (Timeline.Row row in this.Children)
                    {
                        Timeline.Row child = row.FindRow(datacontext, bindings);
                        if (child != null)
                        {
                            result = child;
                            break;
                        }
                    }
                }

                return result;
            }
            
            /// <summary>
            /// IterateThroughTargets callback; args are the row time, the active cascade or null,
            /// and the change counter, in the order UpdateTime passes them, while rank comes from
            /// the chain iteration.
            /// </summary>
            private void SetProperty(PropertyChain.PropertyLevel level, double rank, params object[] args)
            {
                double time = (double)args[0];
#pragma warning disable 219
                Timeline.Row.ReferenceInteger changed;                
#pragma warning restore 219
                Timeline.Cascade cascade = (Timeline.Cascade)args[1];
                changed = (Timeline.Row.ReferenceInteger)args[2];
  

                if (this.SetValue(level, time, rank, cascade))
                {
                    ++changed.Value;
                }
            }
            
            /// <summary>
            /// Hook called by SetLength; the hierarchical base row keeps no length-dependent state.
            /// </summary>
            protected virtual void SetRowLength(double length)
            {
            }
            
            /// <summary>
            /// Hierarchical rows only recurse in UpdateTime; subclasses return their own kind so
            /// that UpdateTime writes values instead.
            /// </summary>
            public virtual Timeline.Row.RowType Type
            {
                get { return Timeline.Row.RowType.Hierarchical; }
            }
            
            /// <summary>
            /// Compared with row time for AutoRemove; a value row reporting 0 asks to be removed as
            /// soon as row time is positive.
            /// </summary>
            public virtual double LastChangeTime
            {
                get { return 0; }
            }
            
            /// <summary>
            /// Returns whether the target's value changed; the base row writes nothing.
            /// </summary>
            protected virtual bool SetValue(PropertyChain.PropertyLevel level, double time, double rank, Cascade cascade)
            {
                return false;
            }
            
            /// <summary>
            /// The same args array is passed to every call so handlers share state; pre decides
            /// whether the handler runs before or after the row's children.
            /// </summary>
            private void orderedWalk(double time, Timeline.Row.NodeHandler handler, bool pre, params object[] args)
            {
                if (pre)
                {
                    handler(this, time, args);
                }
                
                foreach (Timeline.Row row in this.Children)
                {
                    row.orderedWalk(time, handler, pre, args);
                }
                if (!pre)
                {
                    handler(this, time, args);
                }
            }
        }
        
        /// <summary>
        /// Row for a scalar property whose value over time comes from a block container evaluated
        /// at the row's local time; InitialValue is passed to the evaluation and written directly
        /// while muted.
        /// </summary>
        public class ValueRow : Timeline.Row
        {
            /// <summary>
            /// The top block spans from 0 to infinity; SetLength later sets its length to the
            /// timeline's.
            /// </summary>
            private Block blockContainer = new Block(0.0, System.Double.PositiveInfinity, true);
            /// <summary>
            /// Used only while the block container has no function; otherwise InitialValue reads
            /// and writes the function's value.
            /// </summary>
            private double initialValue = -9.999999999999998E+14;
            private Range nominalRange = new Range(0.0, 1.0);

            public ValueRow()
            {
            }
            
            /// <summary>
            /// Sets the function on the block container before InitializeValue runs, so the current
            /// property value lands in the function rather than in the local field. The extra args
            /// become the updater's arguments.
            /// </summary>
            public void Initialize(string description, Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary.Evaluator function, Block block, bool initializeValue, bool autoRemove, Delegate updater, params object[] args)
            {
                if(description != null)
                {
                    this.Description = description;
                }
                this.AutoRemove = autoRemove;
                this.Updater = updater;
                this.UpdaterArgs = args;
                if(block != null)
                {
                    this.blockContainer.AddBlock(block, false);
                }
                this.blockContainer.Function = function;
                if(initializeValue)
                {
                    this.InitializeValue();
                }
            }
            
            /// <summary>
            /// Reads the bound property as a double; a null result leaves the current initial value
            /// unchanged.
            /// </summary>
            public void InitializeValue()
            {
                object prop = DataBinding.GetProperty(this.DataContext, this.Binding, typeof(double));
                if(prop != null)
                {
                    this.InitialValue = (double)prop;
                }
            }

            [XmlElement("signal")]
            public Block BlockContainer
            {
                get { return this.blockContainer; }
                set { this.blockContainer = value; }
            }
            
            [XmlAttribute("initial")]
            public double InitialValue
            {
                // The function's value takes precedence over the local field whenever a function
                // is set.
                get
                {
                    if(this.blockContainer.Function != null)
                    {
                        return this.blockContainer.Function.InitialValue;
                    }
                    return this.initialValue;
                }
                set
                {
                    if(this.blockContainer.Function != null)
                    {
                        this.blockContainer.Function.InitialValue = value;
                        return;
                    }
                    this.initialValue = value;
                }
            }

            [XmlElement("nominal-range")]
            public Range NominalRange
            {
                get { return this.nominalRange; }
                set { this.nominalRange = value; }
            }

            /// <summary>
            /// Converts a time in the outer span to 0..1 within rangeRemap; e.g. start 0.2 and
            /// length 0.5 map 0.45 to 0.5. A null range returns t unchanged.
            /// </summary>
            public double RemapRange(double t, Range rangeRemap)
            {
                if (rangeRemap != null)
                {
                    return  (t - rangeRemap.Start) / rangeRemap.Length;
                }
                
                return t;
            }

            /// <summary>
            /// Evaluates the blocks at the remapped time, with InitialValue as the base value.
            /// </summary>
            public double ValueAt(double t, Range rangeRemap, bool debugHint)
            {
                return this.blockContainer.Evaluate(this.RemapRange(t, rangeRemap), this.InitialValue);
            }

            /// <summary>
            /// Same evaluation, also passing blendedRegion by reference to the block container's
            /// Evaluate.
            /// </summary>
            public double ValueAt(double t, Range rangeRemap, bool debugHint, ref bool blendedRegion)
            {
                return this.blockContainer.Evaluate(this.RemapRange(t, rangeRemap), this.InitialValue, null, ref blendedRegion);
            }
            
            public void AddBlock(Block block, bool skipSort)
            {
                this.blockContainer.AddBlock(block, false);
            }
            
            public void RemoveBlock(Block block)
            {
                this.blockContainer.RemoveBlock(block);
            }
            
            public void Resort(bool recursive)
            {
                this.blockContainer.Resort(recursive);
            }
            
            public override Timeline.Row.RowType Type
            {
                get { return Timeline.Row.RowType.SingularValue; }
            }

            /// <summary>
            /// Latest end (start + length) over the top-level blocks, or 0 when there are none.
            /// </summary>
            public override double LastChangeTime
            {
                get
                {
                    double result = 0;
                    foreach (Block blk in this.blockContainer.Children)
                    {
                        result = System.Math.Max(result, blk.Start + blk.Length);
                    }

                    foreach (Timeline.Row row in this.Children)
                    {
                        result = row.LastChangeTime;
                    }

                    return result;
                }
            }
            
            /// <summary>
            /// Keeps the top block's length in step with the timeline length propagated by
            /// SetLength.
            /// </summary>
            protected override void SetRowLength(double length)
            {
                this.blockContainer.Length = length;
            }
            
            /// <summary>
            /// When unmuted, takes the composed range of all ancestors, delays time by the
            /// cascade's shaped rank times Duration times the range length, and evaluates at the
            /// remapped time. E.g. rank 0.5 with no shape, Duration 0.2 and range length 1 give a
            /// delay of 0.1. When muted here or above, writes InitialValue.
            /// </summary>
            protected override bool SetValue(PropertyChain.PropertyLevel level, double time, double rank, Timeline.Cascade cascade)
            {
                double value;
                Range range;
                
                if (!IsMuted(true))  // mute traverses the hierarchy
                {
                    range = this.GetRelativeRange(null, true);
                    if (cascade != null)
                    {
                        rank = cascade.Evaluate(rank);
                        time -= rank * cascade.Duration * range.Length;
                    }

                    value = this.ValueAt(time, range, true);
                }
                else
                {
                    value = this.InitialValue;
                }
                
                // Reads the property before and after writing, so the comparison uses the value
                // the property actually holds after the write; a difference inside
                // Macro.IsOutsideEpsilon's tolerance does not count as a change.
                object prop = level.GetProperty(typeof(double));
                if (prop != null)
                {
                    double oldValue = (double)prop;
                    level.SetProperty(value);
                    
                    if (Macro.IsOutsideEpsilon(oldValue, (double)level.GetProperty(typeof(double))))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Row for properties of non-scalar types; its values come from an IRow keyframe container
        /// built by ParamLibrary for the property type.
        /// </summary>
        public class KeyframeRow : Timeline.Row
        {
            /// <summary>
            /// Set by CreateRow through the IRow constructor, by Initialize, or by either property
            /// setter.
            /// </summary>
            private IRow keyframeContainer;

            public KeyframeRow()
            {
            }

            /// <summary>
            /// Creates a container for the bound property's runtime type if none exists, then
            /// records the current value as a keyframe at time 0. GetType is called on the property
            /// value, so a null value throws.
            /// </summary>
            public void Initialize()
            {
                if (keyframeContainer == null)
                {
                    this.keyframeContainer = ParamLibrary.IRowHelper.CreateRowContainer(DataBinding.GetProperty(this.DataContext, this.Binding).GetType(), true);
                }
                object prop = DataBinding.GetProperty(this.DataContext, this.Binding);
                this.keyframeContainer.Points.Add(0.0, prop);
            }
            
            /// <summary>
            /// Serialization surrogate: only ObjectRow containers are written, and any other IRow
            /// serializes as null.
            /// </summary>
            [XmlElement("keyframes", IsNullable = true)]
            public ObjectRow _KeyframeContainer
            {
                get
                {
                    if (this.keyframeContainer is ObjectRow)
                    {
                        return (ObjectRow)this.keyframeContainer;
                    }

                    return null;
                }
                set
                {
                    this.keyframeContainer = (IRow)value;
                }
            }

            [XmlIgnore]
            public IRow KeyframeContainer
            {
                get { return this.keyframeContainer; }
                set { this.keyframeContainer = value; }
            }

            public KeyframeRow(IRow keyframeContainer)
            {
                this.keyframeContainer = keyframeContainer;
            }
            
            public override Timeline.Row.RowType Type
            {
                get { return Timeline.Row.RowType.Keyframe; }
            }

            public override double LastChangeTime
            {
                get
                {
                    return 0;
                }
            }

            protected override void SetRowLength(double length)
            {
            }
            
            /// <summary>
            /// Applies the same cascade delay as ValueRow, but looks the value up at time *
            /// range.Length rather than remapping into the range; while muted, it writes the
            /// container's Points[0].
            /// </summary>
            protected override bool SetValue(PropertyChain.PropertyLevel level, double time, double rank, Timeline.Cascade cascade)
            {
                object value;
                Range range;
                
                if (!IsMuted(true))  // mute traverses the hierarchy
                {
                    range = this.GetRelativeRange(null, true);
                    if (cascade != null)
                    {
                        rank = cascade.Evaluate(rank);
                        time -= rank * cascade.Duration * range.Length;
                    }
                    
                    value = ParamLibrary.IRowHelper.GetValue(this.keyframeContainer, time * range.Length);
                }
                else
                {
                    value = this.keyframeContainer.Points[0];
                }
                
                // A change is judged by the container's IsEquivalent on the new value and the
                // value read before writing.
                object currentValue = level.GetProperty(typeof(object));
                level.SetProperty(value);
                return !this.keyframeContainer.IsEquivalent(value, currentValue);
            }
        }

        /// <summary>
        /// Settings that stagger list items in time: each target's rank, optionally reshaped by a
        /// curve, delays its time by rank times Duration, scaled by the range length. The Enabled
        /// and Alias setters push or pop the parent row's cascade object on the following items
        /// through CascadeProperties.
        /// </summary>
        public class Cascade : IPrepareForDisplay
        {
            /// <summary>
            /// Multiplies the shaped rank; e.g. rank 1 delays by 0.2 of the range length.
            /// </summary>
            private double duration = 0.2;
            /// <summary>
            /// Null means the rank is used linearly; Prepare fills in a straight curve for display.
            /// </summary>
            private CompositeCurve shape = null;
            private bool enabled = false;
            private string alias = null;
            private Timeline.Row parent = null;
            private Dictionary<string, string> aliasDictionary = null;
            
            public Cascade()
            {
            }

            public Cascade(Timeline.Row parent)
            {
                this.parent = parent;
            }

            [XmlAttribute("enabled")]
            public bool Enabled
            {
                get { return enabled; }
                // Every assignment calls CascadeProperties, even one that leaves the value
                // unchanged.
                set 
                {
                    enabled = value;
                    if (parent != null)
                    {
                        parent.CascadeProperties(enabled);
                    }
                }
            }
            
            [Number(0.01, 1.0, 0.20, DisplayScaler=100.0), XmlAttribute("duration")]
            [Display("_Duration", 1)]
            public double Duration
            {
                get { return duration; }
                set { duration = value; }
            }
            
            [XmlAttribute("alias")]
            [StringList(StringListAttribute.StringListCategory.RelativeBinding, "AliasDictionary")]
            [Display("_Cascade_range", 2)]
            public string Alias 
            {
                // Lazily defaults to the last key enumerated from AliasDictionary, or to the empty
                // string. The result is cached in alias, so later dictionary changes are not seen.
                get 
                {
                    if (alias == null && parent != null)
                    {
                        if (AliasDictionary != null)
                        {
                            foreach (string s in AliasDictionary.Keys)
                            {
                                alias = s;
                            }
                        }
                    }

                    if (alias == null)
                    {
                        alias = string.Empty;
                    }
                    return alias;
                }

                // Pops with the old alias before switching and pushes with the new one, so pushed
                // properties always match the current list.
                set
                {
                    if (enabled && parent != null)
                    {
                        parent.CascadeProperties(false);
                    }
                    alias = value;
                    if (enabled && parent != null)
                    {
                        parent.CascadeProperties(true);
                    }
                }
            }
            
            [XmlIgnore]
            public Dictionary<string, string> AliasDictionary
            {
                // Fetched from the parent's bound ICascadeable object on first access and cached.
                // It stays null, and is tried again on the next read, while the parent is missing,
                // is not cascadeable, or is bound to a non-cascadeable object.
                get
                {
                    if (aliasDictionary == null && parent != null && parent.IsCascadeable)
                    {
						object o = DataBinding.GetProperty(parent.DataContext, parent.Binding);
						if( o != null && o is ICascadeable ) {
					        ICascadeable cascadeObject = ((ICascadeable)o);
	                        aliasDictionary = cascadeObject.Aliases;
						}
                    }

                    return aliasDictionary;
                }
            }
            
            [Display("_Delay_curve", 3)]
            [XmlElement("delay-shape", IsNullable = true)]
            public CompositeCurve Shape
            {
                get { return this.shape; }
                set { this.shape = value; }
            }

            [XmlIgnore]
            public Timeline.Row Parent
            {
                // Write-only back-reference set by Row; it is not serialized.
                set { parent = value; }
            }
            
            /// <summary>
            /// Without a shape the rank passes through unchanged; e.g. rank 0.3 stays 0.3.
            /// </summary>
            public double Evaluate(double rank)
            {
                if (shape == null)
                {
                    return rank;
                }

                return shape.Evaluate(rank);
            }
            
            /// <summary>
            /// Adds points (0,0) and (1,1) so the display has a curve to edit when none exists; an
            /// existing shape is left alone.
            /// </summary>
            void IPrepareForDisplay.Prepare()
            {
                if (this.shape == null)
                {
                    shape = new CompositeCurve();
                    this.shape.AddValue(0.0, 0.0);
                    this.shape.AddValue(1.0, 1.0);
                }
            }
        }
    }
}
