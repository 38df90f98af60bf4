using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// The effect-chain window the editor's effect manager drives through IPluginChainUI: a strip
    /// with one item per plug-in (its name and enable box), the selected plug-in's presets, the
    /// site where the owner shows the plug-in's property page, and the automation timeline of its
    /// keyframe lanes. The user's actions go to the owner (IPluginChainOwner), which answers with
    /// the set calls; what the owner sets is not reported back.
    /// </summary>
    [ComVisible(true)]
    [Guid("6F1D2B84-3C5A-4E9B-8D27-A4C0E5B9F361")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PluginChainUI : IPluginChainUI
    {
        /// <summary>
        /// What the owner told of one plug-in of the chain.
        /// </summary>
        private class Plugin
        {
            public PluginChainInfo Info;
            public PluginViewInfo[] Views = new PluginViewInfo[0];
            public PluginPresetInfo[] Presets = new PluginPresetInfo[0];
            public string LastPreset = "";
            public AutomationParameterSet Lanes = new AutomationParameterSet();
        }

        private IPluginChainOwner m_Owner = null;
        private List<Plugin> m_Plugins = new List<Plugin>();
        private int m_Current = -1;
        private int m_View = 0;
        private Size m_PageSize = Size.Empty;
        private bool m_PageCanResize = true;
        private long m_Offset = 0;
        private int m_KeyframeUpdate = 0;
        private bool m_Filling = false;
        private string m_Title = "";
        private Dictionary<AutomationParameter, KeyframeInfo[]> m_Pending = null;

        private UserControl m_Window = new UserControl();
        private Label m_Text = new Label();
        private ListView m_Chain = new ListView();
        private ToolStrip m_Tools = new ToolStrip();
        private ToolStripComboBox m_Presets = new ToolStripComboBox();
        private ToolStripComboBox m_Views = new ToolStripComboBox();
        private ToolStripButton m_Sync = new ToolStripButton("Sync to timeline");
        private Panel m_Site = new Panel();
        private AutomationTimeline m_Timeline = new AutomationTimeline();

        public PluginChainUI()
        {
            m_Text.Dock = DockStyle.Top;
            m_Text.Height = 18;

            m_Chain.Name = "chain";
            m_Chain.Dock = DockStyle.Top;
            m_Chain.Height = 28;
            m_Chain.View = View.SmallIcon;
            m_Chain.CheckBoxes = true;
            m_Chain.MultiSelect = false;
            m_Chain.HideSelection = false;
            m_Chain.SelectedIndexChanged += delegate(object s, EventArgs e)
            {
                if (!m_Filling && m_Owner != null && m_Chain.SelectedIndices.Count > 0 && m_Chain.SelectedIndices[0] != m_Current)
                    m_Owner.selectPlugin(m_Chain.SelectedIndices[0]);
            };
            m_Chain.ItemChecked += delegate(object s, ItemCheckedEventArgs e)
            {
                if (!m_Filling && m_Owner != null)
                    m_Owner.setPluginEnable(e.Item.Index, e.Item.Checked ? 1 : 0, 0);
            };
            m_Chain.KeyDown += delegate(object s, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Delete)
                    DeleteCurrent();
            };
            m_Chain.ContextMenuStrip = new ContextMenuStrip();
            m_Chain.ContextMenuStrip.Items.Add("Move Left", null, delegate(object s, EventArgs e) { MoveCurrent(-1); });
            m_Chain.ContextMenuStrip.Items.Add("Move Right", null, delegate(object s, EventArgs e) { MoveCurrent(1); });
            m_Chain.ContextMenuStrip.Items.Add("Remove", null, delegate(object s, EventArgs e) { DeleteCurrent(); });

            m_Presets.Name = "preset";
            // picked from the list, the shown preset too
            m_Presets.ComboBox.SelectionChangeCommitted += delegate(object s, EventArgs e)
            {
                if (m_Owner != null && Current != null && m_Presets.SelectedIndex >= 0)
                    m_Owner.loadPreset(m_Current, (string)m_Presets.SelectedItem);
            };
            ToolStripButton save = new ToolStripButton("Save", null, delegate(object s, EventArgs e)
            {
                if (m_Owner != null && Current != null && m_Presets.Text.Length > 0 && !WriteProtected(m_Presets.Text))
                    m_Owner.savePreset(m_Current, m_Presets.Text);
            }, "savepreset");
            ToolStripButton delete = new ToolStripButton("Delete", null, delegate(object s, EventArgs e)
            {
                if (m_Owner != null && Current != null && m_Presets.Text.Length > 0 && !WriteProtected(m_Presets.Text))
                    m_Owner.deletePreset(m_Current, m_Presets.Text);
            }, "deletepreset");
            m_Views.Visible = false;
            m_Views.DropDownStyle = ComboBoxStyle.DropDownList;
            m_Views.ComboBox.SelectionChangeCommitted += delegate(object s, EventArgs e)
            {
                if (m_Views.SelectedIndex >= 0)
                {
                    m_View = m_Views.SelectedIndex;
                    ShowPage();
                }
            };
            m_Sync.CheckOnClick = true;
            m_Sync.Visible = false;
            m_Sync.CheckedChanged += delegate(object s, EventArgs e)
            {
                if (!m_Filling && m_Owner != null)
                    m_Owner.setSyncToTimeline(m_Sync.Checked ? 1 : 0);
            };
            m_Tools.Items.AddRange(new ToolStripItem[] { new ToolStripLabel("Preset:"), m_Presets, save, delete, m_Views, m_Sync });

            m_Site.Name = "site";
            m_Site.Dock = DockStyle.Fill;
            m_Site.Resize += delegate(object s, EventArgs e) { MovePage(); };

            m_Timeline.Dock = DockStyle.Bottom;
            m_Timeline.Height = 160;
            m_Timeline.UpdateStyle(Controller.Styles);
            m_Timeline.TimeCursorChanged += delegate(object s, EventArgs e)
            {
                if (m_Owner != null)
                    m_Owner.timeCursorMoved(m_Timeline.CursorTimeCode);
            };
            m_Timeline.OnKeyframeInserted += delegate(AutomationTimeline t, AutomationParameter lane, long time)
            {
                if (m_Owner != null)
                    m_Owner.insertKeyframe(m_Current, lane.VariableID, time);
            };
            m_Timeline.OnKeyframeDeleted += delegate(AutomationTimeline t, AutomationParameter lane, long time)
            {
                if (m_Owner != null)
                    m_Owner.deleteKeyframe(m_Current, lane.VariableID, time);
            };
            m_Timeline.OnSelectionMoving += delegate()
            {
                m_Pending = new Dictionary<AutomationParameter, KeyframeInfo[]>();
                if (m_Owner != null)
                    m_Owner.beginUIChange();
            };
            // the timeline ends a move with its own keyframes; then the owner's keyframes apply
            m_Timeline.MouseUp += delegate(object s, MouseEventArgs e)
            {
                Dictionary<AutomationParameter, KeyframeInfo[]> pending = m_Pending;
                m_Pending = null;
                if (pending == null)
                    return;
                foreach (KeyValuePair<AutomationParameter, KeyframeInfo[]> lane in pending)
                    SetKeyframes(lane.Key, lane.Value.Length, lane.Value, 0);
                m_Timeline.UpdateView(false);
            };
            m_Timeline.OnSelectionMoved += delegate()
            {
                if (m_Owner != null)
                    m_Owner.endUIChange();
            };
            m_Timeline.OnSelectionMovedTo += delegate(AutomationTimeline t, AutomationParameter lane, long from, long to)
            {
                if (m_Owner != null)
                    m_Owner.moveKeyframe(m_Current, lane.VariableID, from, to);
            };
            m_Timeline.OnSelectionCopiedTo += delegate(AutomationTimeline t, AutomationParameter lane, long from, long to)
            {
                if (m_Owner != null)
                    m_Owner.copyKeyframe(m_Current, lane.VariableID, from, to);
            };
            m_Timeline.OnKeyframeTypeChanged += delegate(AutomationTimeline t, KeyframePoint key, InterpolationType type)
            {
                if (m_Owner != null)
                    m_Owner.setKeyframeType(m_Current, key.Owner.VariableID, key.Owner.Keyframes.IndexOf(key),
                        (KeyframeInterpolationType)Enum.Parse(typeof(KeyframeInterpolationType), type.ToString()));
            };

            // docked from the last added: the texts, the chain and the tools at the top, the
            // timeline at the bottom, the page site in what is left
            m_Window.Controls.AddRange(new Control[] { m_Site, m_Timeline, m_Tools, m_Chain, m_Text });
            m_Window.Size = new Size(520, 560);
        }

        private Plugin Current
        {
            get { return (m_Current >= 0 && m_Current < m_Plugins.Count) ? m_Plugins[m_Current] : null; }
        }

        /// <summary>
        /// The text of a fixed-size character field, up to its terminating zero ("" for none).
        /// </summary>
        private static string Str(char[] chars)
        {
            return Sony.RaldaVo.StringHelpers.NullTerminatedCharArrayToString(chars) ?? "";
        }

        private string FormatTime(long time)
        {
            StringBuilder sb = new StringBuilder(64);
            m_Owner.formatTimeCode(m_Offset + time, sb, sb.Capacity);
            return sb.ToString();
        }

        #region Chain

        /// <summary>
        /// The owner also formats the timeline's times, as the editor shows them.
        /// </summary>
        public void setOwner(IPluginChainOwner owner)
        {
            m_Owner = owner;
            m_Timeline.FormatTimeCode = (owner != null) ? FormatTime : (AutomationTimeline.FormatTimeCodeDelegate)null;
        }

        public void setDisplayText(String title, String context1, String context2)
        {
            m_Title = title ?? "";
            List<string> texts = new List<string>();
            foreach (string s in new string[] { title, context1, context2 })
                if (!String.IsNullOrEmpty(s))
                    texts.Add(s);
            m_Text.Text = String.Join(" - ", texts.ToArray());
        }

        /// <summary>
        /// Shows the plug-in: selected in the strip, its views, presets, property page and lanes.
        /// </summary>
        public void setCurrentPlugin(int loc)
        {
            m_Current = loc;
            m_View = 0;
            m_Filling = true;
            foreach (ListViewItem item in m_Chain.Items)
                item.Selected = (item.Index == loc);
            m_Filling = false;
            ShowViews();
            ShowPresets();
            ShowPage();
            m_Timeline.AutomationInformation = (Current != null) ? Current.Lanes : null;
        }

        /// <summary>
        /// One item a plug-in, its box showing and setting the first channel's enable; the window
        /// has no pan/crop or composite entries.
        /// </summary>
        public void setPluginChain(int showPanCrop, int showComposite, int channels, int count, PluginChainInfo[] pluginList)
        {
            m_Filling = true;
            m_Plugins.Clear();
            m_Chain.Items.Clear();
            for (int n = 0; n < count; n++)
            {
                Plugin p = new Plugin();
                p.Info = pluginList[n];
                m_Plugins.Add(p);
                ListViewItem item = m_Chain.Items.Add(Str(p.Info.pluginName));
                item.Checked = p.Info.pluginEnabled[0] != 0;
                item.Selected = (n == m_Current);
            }
            m_Filling = false;
        }

        public void setPluginChainViewInfo(int ixPlugin, int count, PluginViewInfo[] pluginViewList)
        {
            Array.Resize(ref pluginViewList, count);
            m_Plugins[ixPlugin].Views = pluginViewList;
            if (ixPlugin == m_Current)
                ShowViews();
        }

        public void setPluginPresetInfo(int ixPlugin, String lastUsedPresetName, int count, PluginPresetInfo[] pluginPresetList)
        {
            Array.Resize(ref pluginPresetList, count);
            m_Plugins[ixPlugin].Presets = pluginPresetList;
            m_Plugins[ixPlugin].LastPreset = lastUsedPresetName ?? "";
            if (ixPlugin == m_Current)
                ShowPresets();
        }

        /// <summary>
        /// The place in the chain for a drop at the screen point: the plug-in under it, or the end.
        /// </summary>
        public void getDropLocation(int dx, int dy, out int ixPlugin)
        {
            Point pt = m_Chain.PointToClient(new Point(dx, dy));
            ListViewItem item = m_Chain.GetItemAt(pt.X, pt.Y);
            ixPlugin = (item != null) ? item.Index : m_Plugins.Count;
        }

        public void getDropLocationEx(int dx, int dy, out int ixPlugin, out int bPreCrop, out int bPostComposite)
        {
            getDropLocation(dx, dy, out ixPlugin);
            bPreCrop = (ixPlugin < m_Plugins.Count) ? m_Plugins[ixPlugin].Info.bPreCrop : 0;
            bPostComposite = (ixPlugin < m_Plugins.Count) ? m_Plugins[ixPlugin].Info.bPostComposite : 0;
        }

        /// <summary>
        /// Highlights the plug-in at the drop place; a place outside the chain clears it.
        /// </summary>
        public void showDropHighlight(int ixPlugin, int bPackage, int bPreCrop, int bPostComposite)
        {
            foreach (ListViewItem item in m_Chain.Items)
                item.BackColor = (item.Index == ixPlugin) ? SystemColors.Highlight : m_Chain.BackColor;
        }

        private void MoveCurrent(int delta)
        {
            int dest = m_Current + delta;
            if (m_Owner != null && Current != null && dest >= 0 && dest < m_Plugins.Count)
                m_Owner.reorderPlugins(m_Current, dest, 1, Current.Info.bPreCrop, Current.Info.bPostComposite);
        }

        private void DeleteCurrent()
        {
            if (m_Owner != null && Current != null)
                m_Owner.deletePlugin(m_Current);
        }

        private void ShowViews()
        {
            m_Views.Items.Clear();
            if (Current != null)
                foreach (PluginViewInfo v in Current.Views)
                    m_Views.Items.Add(Str(v.pluginViewName));
            m_Views.Visible = m_Views.Items.Count > 1;
            if (m_View < m_Views.Items.Count)
                m_Views.SelectedIndex = m_View;
        }

        private void ShowPresets()
        {
            m_Presets.Items.Clear();
            if (Current != null)
                foreach (PluginPresetInfo p in Current.Presets)
                    m_Presets.Items.Add(Str(p.presetName));
            m_Presets.Text = (Current != null) ? Current.LastPreset : "";
        }

        private bool WriteProtected(string name)
        {
            foreach (PluginPresetInfo p in Current.Presets)
                if (Str(p.presetName) == name)
                    return p.bWriteProtected != 0;
            return false;
        }

        #endregion

        #region Property page

        /// <summary>
        /// Has the owner put the current plug-in's page (of the chosen view) in the site.
        /// </summary>
        private void ShowPage()
        {
            if (m_Owner == null || Current == null)
                return;
            int width, height, canresize;
            m_Owner.showPropertyPage(m_Current, m_View, m_Site.Handle, out width, out height, out canresize);
            m_PageSize = new Size(width, height);
            m_PageCanResize = canresize != 0;
            MovePage();
        }

        /// <summary>
        /// A page that can resize fills the site; another keeps its size.
        /// </summary>
        private void MovePage()
        {
            if (m_Owner != null && Current != null)
                m_Owner.movePropertyPage(m_Current, 0, 0, m_PageCanResize ? m_Site.ClientSize.Width : m_PageSize.Width,
                                         m_PageCanResize ? m_Site.ClientSize.Height : m_PageSize.Height);
        }

        public void updatePropertyPageSize(int width, int height)
        {
            m_PageSize = new Size(width, height);
            MovePage();
        }

        #endregion

        #region Window

        /// <summary>
        /// Takes the window size, the sync-to-timeline state and the effect's place on the
        /// editor's timeline (offset, for the shown times) and length.
        /// </summary>
        public void setDetails(int showtrackbadge, int showgeneratorcontrols, int syncToTimeline, int allowSyncToTimeline,
                               int currentcolumns, int width, int height, long offset, long duration)
        {
            m_Filling = true;
            m_Sync.Checked = syncToTimeline != 0;
            m_Sync.Visible = allowSyncToTimeline != 0;
            m_Filling = false;
            if (width > 0 && height > 0)
                m_Window.Size = new Size(width, height);
            updateDuration(offset, duration);
        }

        public void updateDuration(long offset, long duration)
        {
            m_Offset = offset;
            m_Timeline.SetLength(duration);
            m_Timeline.Invalidate();
        }

        public void setSnapping(double fps, int on)
        {
            m_Timeline.SetSnapping(fps, on != 0);
        }

        public void setTimeCursor(long ntTime)
        {
            m_Timeline.CursorTimeCode = ntTime;
        }

        /// <summary>
        /// The window's size with the whole property page in view.
        /// </summary>
        public void getIdealSize(out int width, out int height)
        {
            width = Math.Max(480, m_Window.Width - m_Site.ClientSize.Width + m_PageSize.Width);
            height = m_Window.Height - m_Site.ClientSize.Height + m_PageSize.Height;
        }

        /// <summary>
        /// Where a part of the window is, in the window; empty for a part it does not have.
        /// </summary>
        public void getUIElementLocation(UIElement element, out int x, out int y, out int width, out int height)
        {
            Rectangle r = Rectangle.Empty;
            if (element == UIElement.PluginChain)
                r = m_Chain.Bounds;
            else if (element == UIElement.ParameterArea)
                r = m_Site.Bounds;
            else if (element == UIElement.Timeline)
                r = m_Timeline.Bounds;
            x = r.X;
            y = r.Y;
            width = r.Width;
            height = r.Height;
        }

        /// <summary>
        /// Shows the window in a dialog of its own; returns the DialogResult.
        /// </summary>
        public int ShowDialog()
        {
            using (Form f = new Form())
            {
                int width, height;
                getIdealSize(out width, out height);
                f.Text = m_Title;
                f.ClientSize = new Size(width, height);
                m_Window.Dock = DockStyle.Fill;
                f.Controls.Add(m_Window);
                int result = (int)f.ShowDialog();
                f.Controls.Remove(m_Window);
                m_Window.Dock = DockStyle.None;
                return result;
            }
        }

        public void GetControlWindowHandle(out IntPtr hwndChild)
        {
            hwndChild = m_Window.Handle;
        }

        #endregion

        #region Keyframes

        public void beginKeyframeUpdate()
        {
            m_KeyframeUpdate++;
        }

        public void endKeyframeUpdate()
        {
            if (--m_KeyframeUpdate <= 0)
            {
                m_KeyframeUpdate = 0;
                m_Timeline.UpdateView(true);
            }
        }

        private void KeyframesChanged(int ixPlugin)
        {
            if (ixPlugin == m_Current && m_KeyframeUpdate == 0)
                m_Timeline.UpdateView(false);
        }

        public void setPluginKeyframeLaneInfo(int ixPlugin, int count, KeyframeLaneInfo[] laneList)
        {
            AutomationParameterSet set = new AutomationParameterSet();
            for (int n = 0; n < count; n++)
                set.Add(MakeLane(laneList[n]));
            m_Plugins[ixPlugin].Lanes = set;
            if (ixPlugin == m_Current)
                m_Timeline.AutomationInformation = set;
        }

        public void setPluginKeyframeLaneState(int ixPlugin, int count, KeyframeLaneState[] laneList)
        {
            for (int n = 0; n < count; n++)
                SetDisabled(m_Plugins[ixPlugin].Lanes.Parameters[n], laneList[n].laneDisabled != 0);
            KeyframesChanged(ixPlugin);
        }

        public void setPluginKeyframeLaneChoiceInfo(int ixPlugin, int ixLane, int count, KeyframeLaneChoiceInfo[] choiceList)
        {
            AutomationParameterChoice choice = m_Plugins[ixPlugin].Lanes.Parameters[ixLane] as AutomationParameterChoice;
            if (choice == null)
                return;
            choice.Options.Clear();
            for (int n = 0; n < count; n++)
                choice.Options.Add(Str(choiceList[n].choice));
            KeyframesChanged(ixPlugin);
        }

        /// <summary>
        /// Keyframes handed over while the timeline reports a move apply when the move is done.
        /// </summary>
        public void setPluginKeyframeInfo(int ixPlugin, int ixLane, int count, KeyframeInfo[] laneList)
        {
            AutomationParameter lane = m_Plugins[ixPlugin].Lanes.Parameters[ixLane];
            Array.Resize(ref laneList, count);
            if (m_Pending != null)
                m_Pending[lane] = laneList;
            else
            {
                SetKeyframes(lane, count, laneList, 0);
                KeyframesChanged(ixPlugin);
            }
        }

        public void selectPluginKeyframeLane(int ixPlugin, int ixLane)
        {
            if (ixPlugin != m_Current)
                return;
            foreach (ParamUIInfo row in m_Timeline.AllParameters)
                if (row.Parameter == Current.Lanes.Parameters[ixLane])
                {
                    m_Timeline.SelectedParameters.Clear();
                    m_Timeline.SelectedParameters.Add(row);
                }
            m_Timeline.Invalidate();
        }

        /// <summary>
        /// The timeline's parameter for a lane: a multi-dimensional lane is a group with a child
        /// per dimension.
        /// </summary>
        private static AutomationParameter MakeLane(KeyframeLaneInfo info)
        {
            string name = Str(info.laneName);
            AutomationParameter p;
            switch (info.laneType)
            {
                case KeyframeLaneType.Double:
                    p = DoubleLane(name, info, 0);
                    break;
                case KeyframeLaneType.Int:
                    p = IntLane(name, info, 0);
                    break;
                case KeyframeLaneType.Boolean:
                    p = new AutomationParameterBoolean(name) { Default = info.laneDefaultValueInt[0] != 0 };
                    break;
                case KeyframeLaneType.Choice:
                    p = new AutomationParameterChoice(name) { Default = info.laneDefaultValueInt[0] };
                    break;
                case KeyframeLaneType.RGB:
                case KeyframeLaneType.RGBA:
                    double[] c = info.laneDefaultValueDouble;
                    p = new AutomationParameterColor(name, info.laneType == KeyframeLaneType.RGBA) { Default = new ColorValue(c[0], c[1], c[2], c[3]) };
                    break;
                case KeyframeLaneType.Double2D:
                case KeyframeLaneType.Double3D:
                case KeyframeLaneType.Int2D:
                case KeyframeLaneType.Int3D:
                    AutomationParameterGroup g = new AutomationParameterGroup(name, (ParamTypeEnum)info.laneType);
                    char[][] labels = { info.laneLabelDimension0, info.laneLabelDimension1, info.laneLabelDimension2 };
                    bool dbl = info.laneType == KeyframeLaneType.Double2D || info.laneType == KeyframeLaneType.Double3D;
                    int dims = (info.laneType == KeyframeLaneType.Double2D || info.laneType == KeyframeLaneType.Int2D) ? 2 : 3;
                    for (int n = 0; n < dims; n++)
                    {
                        AutomationParameter child = dbl ? DoubleLane(name, info, n) : IntLane(name, info, n);
                        child.Label = Str(labels[n]);
                        g.AddChild(child);
                    }
                    p = g;
                    break;
                default:
                    p = new AutomationParameterString(name);
                    if (info.laneSubType == KeyframeLaneSubType.String_RichTextFormat)
                        ((AutomationParameterString)p).SubType = OFXParam.StringTypeEnum.RichTextFormat;
                    break;
            }
            string label = Str(info.laneLabel);
            p.Label = (label.Length > 0) ? label : name;
            SetDisabled(p, info.laneDisabled != 0);
            return p;
        }

        private static AutomationParameterDouble DoubleLane(string name, KeyframeLaneInfo info, int dim)
        {
            AutomationParameterDouble p = new AutomationParameterDouble(name);
            p.DisplayMin = info.laneDisplayDoubleMins[dim];
            p.DisplayMax = info.laneDisplayDoubleMaxs[dim];
            p.Default = info.laneDefaultValueDouble[dim];
            return p;
        }

        private static AutomationParameterInt IntLane(string name, KeyframeLaneInfo info, int dim)
        {
            AutomationParameterInt p = new AutomationParameterInt(name);
            p.DisplayMin = info.laneDisplayIntMins[dim];
            p.DisplayMax = info.laneDisplayIntMaxs[dim];
            p.Default = info.laneDefaultValueInt[dim];
            return p;
        }

        private static void SetDisabled(AutomationParameter p, bool disabled)
        {
            p.Disabled = disabled;
            if (p is AutomationParameterGroup)
                foreach (AutomationParameter c in ((AutomationParameterGroup)p).Children)
                    c.Disabled = disabled;
        }

        /// <summary>
        /// Gives the lane (the dimension dim of its group) the owner's keyframes. A keyframe the
        /// timeline already has at a key's time, a selected one first, takes the key's values, so
        /// that the timeline's selection and the keyframes it is going through stay its own.
        /// </summary>
        private void SetKeyframes(AutomationParameter p, int count, KeyframeInfo[] keys, int dim)
        {
            List<KeyframePoint> list = new List<KeyframePoint>();
            for (int n = 0; n < count; n++)
            {
                KeyframePoint k = null;
                foreach (KeyframePoint e in p.Keyframes)
                    if (e.TimeCode == keys[n].keyTime && !list.Contains(e) && (k == null || m_Timeline.SelectedKeyframes.Contains(e) || m_Timeline.SelectedCurvePoints.Contains(e)))
                        k = e;
                if (k == null)
                    k = p.CreateKeyframe(keys[n].keyTime);
                k.Interpolation = (InterpolationType)Enum.Parse(typeof(InterpolationType), keys[n].interpolation.ToString());
                SetValue(k, keys[n], dim);
                list.Add(k);
            }
            p.Keyframes.Clear();
            p.Keyframes.AddRange(list);
            p.SortKeyframes();
            if (p is AutomationParameterGroup)
                foreach (AutomationParameter c in ((AutomationParameterGroup)p).Children)
                    SetKeyframes(c, count, keys, c.VariableSubIndex);
        }

        private static void SetValue(KeyframePoint k, KeyframeInfo info, int dim)
        {
            if (k is KeyframePointDouble)
            {
                KeyframePointDouble d = (KeyframePointDouble)k;
                d.Value = info.keyDoubleValue[dim];
                d.ControlPrev = info.keyDoubleControlPrevValue[dim];
                d.ControlPrevTime = info.keyDoubleControlPrevTime[dim];
                d.ControlNext = info.keyDoubleControlNextValue[dim];
                d.ControlNextTime = info.keyDoubleControlNextTime[dim];
            }
            else if (k is KeyframePointInt)
                ((KeyframePointInt)k).Value = info.keyIntValue[dim];
            else if (k is KeyframePointChoice)
                ((KeyframePointChoice)k).Value = info.keyIntValue[dim];
            else if (k is KeyframePointBoolean)
                ((KeyframePointBoolean)k).Value = info.keyIntValue[dim] != 0;
            else if (k is KeyframePointColor)
                ((KeyframePointColor)k).Value = new ColorValue(info.keyDoubleValue[0], info.keyDoubleValue[1], info.keyDoubleValue[2], info.keyDoubleValue[3]);
            else if (k is KeyframePointString)
                ((KeyframePointString)k).Value = Str(info.keyStringValue);
        }

        #endregion
    }
}
