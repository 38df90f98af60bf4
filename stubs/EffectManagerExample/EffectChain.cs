// Stand-in for the editor's video effects manager as the owner (IPluginChainOwner) of the
// effect-chain window of part 018: a chain of two effects, each a parameter UI with an owner of
// its own, their keyframes (a Gain lane each) and presets, files saved with Serialize. Every
// callback is logged.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Sony.RaldaVo.VideoEffectsUI;
using Sony.RaldaVo.VideoEffectsUI.OFXParam;

namespace EffectManagerExample
{
    public class EffectChain : IPluginChainOwner
    {
        public class Effect
        {
            public ParameterUI UI;
            public EffectManager Owner;
            public bool Enabled = true;
            /// <summary>The keyframe lanes, one per double parameter: Gain.</summary>
            public AutomationParameterSet Lanes = new AutomationParameterSet();
        }

        public readonly IPluginChainUI Window;
        /// <summary>Presets are files FOLDER/effect name/preset name.preset.</summary>
        public readonly string PresetFolder;
        public readonly List<Effect> Effects = new List<Effect>();
        /// <summary>Every callback, one line each ("setPluginEnable 1 0 0").</summary>
        public readonly List<string> Log = new List<string>();
        public int Current = 0;
        public long Cursor = 0;
        /// <summary>The value each lane last gave its parameter.</summary>
        private Dictionary<AutomationParameter, double> m_Applied = new Dictionary<AutomationParameter, double>();

        public EffectChain(IPluginChainUI window, string presetFolder)
        {
            Window = window;
            PresetFolder = presetFolder;
            foreach (string name in new string[] { "Color Balance", "Color Balance 2" })
            {
                Effect e = new Effect();
                e.Owner = new EffectManager();
                e.UI = Program.DefineEffect(e.Owner, name);
                DoubleParamDescriptor d = (DoubleParamDescriptor)e.UI.Get("Gain");
                AutomationParameterDouble gain = new AutomationParameterDouble("Gain");
                gain.DisplayMin = d.DisplayRangeMin;
                gain.DisplayMax = d.DisplayRangeMax;
                gain.Default = d.Default;
                e.Lanes.Add(gain);
                Effects.Add(e);
            }
            window.setOwner(this);
            window.setDisplayText("Video Event FX", "Track 1", "Event 1");
            window.setDetails(0, 0, 0, 0, 1, 0, 0, 0, 5 * AutomationTimeline.TicksPerSecond);
            window.setSnapping(30, 1);
            ShowChain();
        }

        private void Note(string what, params object[] args)
        {
            string line = what;
            foreach (object a in args)
                line += " " + Convert.ToString(a, CultureInfo.InvariantCulture);
            Log.Add(line);
            Console.WriteLine(line);
        }

        private static char[] Chars(string s, int size)
        {
            char[] chars = new char[size];
            s.CopyTo(0, chars, 0, Math.Min(s.Length, size - 1));
            return chars;
        }

        /// <summary>
        /// Hands the chain, each effect's lanes, keyframes and presets, and the current effect to
        /// the window.
        /// </summary>
        private void ShowChain()
        {
            PluginChainInfo[] chain = new PluginChainInfo[Effects.Count];
            for (int n = 0; n < chain.Length; n++)
            {
                chain[n].pluginName = Chars(Effects[n].UI.PluginName, PluginChainInfo.MAX_PLUGINNAME);
                chain[n].pluginEnabled = new int[PluginChainInfo.MAX_PLUGINCHANNELS];
                chain[n].pluginEnabled[0] = Effects[n].Enabled ? 1 : 0;
                chain[n].iNumberOfViews = 1;
            }
            Window.setPluginChain(0, 0, 1, chain.Length, chain);
            Window.beginKeyframeUpdate();
            for (int n = 0; n < chain.Length; n++)
            {
                List<AutomationParameter> lanes = Effects[n].Lanes.Parameters;
                KeyframeLaneInfo[] infos = new KeyframeLaneInfo[lanes.Count];
                for (int l = 0; l < infos.Length; l++)
                {
                    AutomationParameterDouble lane = (AutomationParameterDouble)lanes[l];
                    infos[l].laneName = infos[l].laneLabel = Chars(lane.Name, KeyframeLaneInfo.MAX_LANENAME);
                    infos[l].laneType = KeyframeLaneType.Double;
                    infos[l].laneSubType = KeyframeLaneSubType.Double_Plain;
                    infos[l].laneKeyframeCount = lane.Keyframes.Count;
                    infos[l].laneDisplayDoubleMins = new double[] { lane.DisplayMin, 0, 0 };
                    infos[l].laneDisplayDoubleMaxs = new double[] { lane.DisplayMax, 0, 0 };
                    infos[l].laneDefaultValueDouble = new double[] { lane.Default, 0, 0, 0 };
                }
                Window.setPluginKeyframeLaneInfo(n, infos.Length, infos);
                for (int l = 0; l < infos.Length; l++)
                    HandBack(n, l);
                ShowPresets(n, "");
            }
            Window.endKeyframeUpdate();
            Current = Math.Min(Current, Effects.Count - 1);
            Window.setCurrentPlugin(Current);
        }

        #region Keyframes

        private AutomationParameterDouble Lane(int ixPlugin, int ixLane)
        {
            return (AutomationParameterDouble)Effects[ixPlugin].Lanes.Parameters[ixLane];
        }

        private void HandBack(int ixPlugin, int ixLane)
        {
            List<KeyframePoint> keys = Lane(ixPlugin, ixLane).Keyframes;
            KeyframeInfo[] infos = new KeyframeInfo[keys.Count];
            for (int n = 0; n < infos.Length; n++)
            {
                KeyframePointDouble k = (KeyframePointDouble)keys[n];
                infos[n].keyTime = k.TimeCode;
                infos[n].interpolation = (KeyframeInterpolationType)Enum.Parse(typeof(KeyframeInterpolationType), k.Interpolation.ToString());
                infos[n].keyDoubleValue = new double[] { k.Value, 0, 0, 0 };
                infos[n].keyDoubleControlPrevValue = new double[] { k.ControlPrev, 0, 0 };
                infos[n].keyDoubleControlPrevTime = new long[] { k.ControlPrevTime, 0, 0 };
                infos[n].keyDoubleControlNextValue = new double[] { k.ControlNext, 0, 0 };
                infos[n].keyDoubleControlNextTime = new long[] { k.ControlNextTime, 0, 0 };
            }
            Window.setPluginKeyframeInfo(ixPlugin, ixLane, infos.Length, infos);
        }

        /// <summary>
        /// Gives each animated parameter its lane's value at the cursor; a parameter set since its
        /// lane last gave it a value keeps it, as the current value a new keyframe takes.
        /// </summary>
        private void Apply()
        {
            foreach (Effect e in Effects)
                foreach (AutomationParameterDouble lane in e.Lanes.Parameters)
                {
                    double value, last;
                    e.UI.getDouble(lane.Name, out value);
                    if (lane.Keyframes.Count == 0 || (m_Applied.TryGetValue(lane, out last) && value != last))
                        continue;
                    e.UI.setDouble(lane.Name, lane.GetValueAt(Cursor));
                    e.UI.getDouble(lane.Name, out last);
                    m_Applied[lane] = last;
                }
        }

        private void Changed(int ixPlugin, int ixLane)
        {
            HandBack(ixPlugin, ixLane);
            Apply();
        }

        public void timeCursorMoved(long ntTime)
        {
            Note("timeCursorMoved", ntTime);
            Cursor = ntTime;
            Apply();
        }

        /// <summary>
        /// The new keyframe (or the one at that time) takes the parameter's current value.
        /// </summary>
        public void insertKeyframe(Int32 ixPlugin, Int32 ixLane, long ntTime)
        {
            Note("insertKeyframe", ixPlugin, ixLane, ntTime);
            AutomationParameterDouble lane = Lane(ixPlugin, ixLane);
            double value;
            Effects[ixPlugin].UI.getDouble(lane.Name, out value);
            KeyframePointDouble key = (KeyframePointDouble)lane.GetKeyframeAt(ntTime);
            if (key == null)
                lane.InsertKeyframe(new KeyframePointDouble(lane, ntTime, value));
            else
                key.Value = value;
            m_Applied.Remove(lane);
            Changed(ixPlugin, ixLane);
        }

        public void moveKeyframe(Int32 ixPlugin, Int32 ixLane, long ntPrevTime, long ntNewTime)
        {
            Note("moveKeyframe", ixPlugin, ixLane, ntPrevTime, ntNewTime);
            AutomationParameterDouble lane = Lane(ixPlugin, ixLane);
            KeyframePoint key = lane.GetKeyframeAt(ntPrevTime), over = lane.GetKeyframeAt(ntNewTime);
            if (key == null)
                return;
            if (over != null && over != key)
                lane.DeleteKeyframe(over);
            key.TimeCode = ntNewTime;
            lane.SortKeyframes();
            Changed(ixPlugin, ixLane);
        }

        public void copyKeyframe(Int32 ixPlugin, Int32 ixLane, long ntPrevTime, long ntNewTime)
        {
            Note("copyKeyframe", ixPlugin, ixLane, ntPrevTime, ntNewTime);
            AutomationParameterDouble lane = Lane(ixPlugin, ixLane);
            KeyframePointDouble key = (KeyframePointDouble)lane.GetKeyframeAt(ntPrevTime);
            KeyframePoint over = lane.GetKeyframeAt(ntNewTime);
            if (key == null || over == key)
                return;
            if (over != null)
                lane.DeleteKeyframe(over);
            KeyframePointDouble copy = new KeyframePointDouble(lane, ntNewTime, key.Value);
            copy.Interpolation = key.Interpolation;
            lane.InsertKeyframe(copy);
            Changed(ixPlugin, ixLane);
        }

        public void setKeyframeType(Int32 ixPlugin, Int32 ixLane, Int32 ixKeyframe, KeyframeInterpolationType eInterpolation)
        {
            Note("setKeyframeType", ixPlugin, ixLane, ixKeyframe, eInterpolation);
            Lane(ixPlugin, ixLane).Keyframes[ixKeyframe].Interpolation = (InterpolationType)Enum.Parse(typeof(InterpolationType), eInterpolation.ToString());
            Changed(ixPlugin, ixLane);
        }

        public void deleteKeyframe(Int32 ixPlugin, Int32 ixLane, long ntKeyTime)
        {
            Note("deleteKeyframe", ixPlugin, ixLane, ntKeyTime);
            AutomationParameterDouble lane = Lane(ixPlugin, ixLane);
            KeyframePoint key = lane.GetKeyframeAt(ntKeyTime);
            if (key != null)
                lane.DeleteKeyframe(key);
            Changed(ixPlugin, ixLane);
        }

        public void deleteAllKeyframes(Int32 ixPlugin, Int32 ixLane)
        {
            Note("deleteAllKeyframes", ixPlugin, ixLane);
            Lane(ixPlugin, ixLane).Keyframes.Clear();
            Changed(ixPlugin, ixLane);
        }

        public void insertKeyframeVariable(Int32 ixPlugin, String szVariable, long ntTime) { Note("insertKeyframeVariable", ixPlugin, szVariable, ntTime); }
        public void setKeyframeValueInt(int ixPlugin, int ixLane, int ixKeyframe, int ixIndex, int iValue) { Note("setKeyframeValueInt", ixPlugin, ixLane, ixKeyframe, ixIndex, iValue); }
        public void setKeyframeValueDouble(int ixPlugin, int ixLane, int ixKeyframe, int ixIndex, double dValue) { Note("setKeyframeValueDouble", ixPlugin, ixLane, ixKeyframe, ixIndex, dValue); }
        public void setKeyframeValueColor(int ixPlugin, int ixLane, int ixKeyframe, int ixIndex, double dR, double dG, double gB, double dA) { Note("setKeyframeValueColor", ixPlugin, ixLane, ixKeyframe, ixIndex, dR, dG, gB, dA); }
        public void setKeyframeValueString(int ixPlugin, int ixLane, int ixKeyframe, String szValue) { Note("setKeyframeValueString", ixPlugin, ixLane, ixKeyframe, szValue); }
        public void moveKeyframeControlPoint(int ixPlugin, int ixLane, int ixKeyframe, int ixIndex, KeyframeControlPointType eWhich, long ntNewTime, double dNewValue) { Note("moveKeyframeControlPoint", ixPlugin, ixLane, ixKeyframe, ixIndex, eWhich, ntNewTime, dNewValue); }
        public void keyframeSelectionChanged(int cKeysSelected, int ixPlugin, long ntEditTime) { Note("keyframeSelectionChanged", cKeysSelected, ixPlugin, ntEditTime); }
        public void canPaste(int ixPlugin, out int canPaste) { canPaste = 0; Note("canPaste", ixPlugin); }
        public void doPaste(int ixPlugin, long ntTime) { Note("doPaste", ixPlugin, ntTime); }
        public void clipboardAddStart(int ixPlugin, int cKeys, long ntStart, int clear) { Note("clipboardAddStart", ixPlugin, cKeys, ntStart, clear); }
        public void clipboardAdd(int ixPlugin, int ixLane, int ixKeyframe) { Note("clipboardAdd", ixPlugin, ixLane, ixKeyframe); }
        public void clipboardAddEnd() { Note("clipboardAddEnd"); }

        #endregion

        #region Chain

        public void selectPlugin(int loc)
        {
            Note("selectPlugin", loc);
            Current = loc;
            Window.setCurrentPlugin(loc);
        }

        public void setPluginEnable(int loc, int enabled, int channel)
        {
            Note("setPluginEnable", loc, enabled, channel);
            Effects[loc].Enabled = enabled != 0;
        }

        /// <summary>
        /// Moves count effects from startloc so that the first is at destloc.
        /// </summary>
        public void reorderPlugins(int startloc, int destloc, int count, int setprecrop, int setpostcomposite)
        {
            Note("reorderPlugins", startloc, destloc, count, setprecrop, setpostcomposite);
            List<Effect> moved = Effects.GetRange(startloc, count);
            Effects.RemoveRange(startloc, count);
            Effects.InsertRange(destloc, moved);
            Current = destloc;
            ShowChain();
        }

        public void deletePlugin(int loc)
        {
            Note("deletePlugin", loc);
            Control page = Effects[loc].UI.Panel;
            if (page != null && page.Parent != null)
                page.Parent.Controls.Remove(page);
            Effects.RemoveAt(loc);
            ShowChain();
        }

        public void showPluginChooser() { Note("showPluginChooser"); }
        public void conformToLength() { Note("conformToLength"); }
        public void showMediaProperties() { Note("showMediaProperties"); }
        public void showPluginHelp() { Note("showPluginHelp"); }
        public void setPluginViewMode(int loc, int mode) { Note("setPluginViewMode", loc, mode); }
        public void animateButtonClicked(int ixPlugin) { Note("animateButtonClicked", ixPlugin); }
        public void forwardEditCommand(EditCommand command) { Note("forwardEditCommand", command); }
        public void drawTrackId(IntPtr hdc, int x, int y, int width, int height) { Note("drawTrackId"); }
        public void beginUIChange() { Note("beginUIChange"); }
        public void endUIChange() { Note("endUIChange"); }
        public void setSyncToTimeline(int on) { Note("setSyncToTimeline", on); }
        public void changeGeneratorDetails(ref Int32 width, ref Int32 height, ref long ntLength) { Note("changeGeneratorDetails", width, height, ntLength); }
        public void showTimeFormatContextMenu(int ix, int iy, out int bGotoSelectionStart) { bGotoSelectionStart = 0; Note("showTimeFormatContextMenu", ix, iy); }

        #endregion

        #region Property page

        /// <summary>
        /// Puts the effect's parameter UI in the site, in place of the page there.
        /// </summary>
        public void showPropertyPage(int ixPlugin, int ixView, IntPtr hwndSite, out Int32 width, out Int32 height, out Int32 canresize)
        {
            Note("showPropertyPage", ixPlugin, ixView);
            IntPtr hwnd;
            Effects[ixPlugin].UI.CreateControlUI(out hwnd);
            Control site = Control.FromHandle(hwndSite);
            site.Controls.Clear();
            site.Controls.Add(Control.FromHandle(hwnd));
            Effects[ixPlugin].UI.GetPreferredSize(out width, out height);
            canresize = 1;
        }

        public void movePropertyPage(int ixPlugin, Int32 cx, Int32 cy, Int32 cwidth, Int32 cheight)
        {
            if (Effects[ixPlugin].UI.Panel != null)
                Effects[ixPlugin].UI.Panel.Bounds = new Rectangle(cx, cy, cwidth, cheight);
        }

        #endregion

        #region Presets

        private string PresetFile(int ixPlugin, string name)
        {
            return Path.Combine(Path.Combine(PresetFolder, Effects[ixPlugin].UI.PluginName), name + ".preset");
        }

        private void ShowPresets(int ixPlugin, string lastUsed)
        {
            string folder = Path.GetDirectoryName(PresetFile(ixPlugin, "x"));
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.preset") : new string[0];
            Array.Sort(files);
            PluginPresetInfo[] presets = new PluginPresetInfo[files.Length];
            for (int n = 0; n < files.Length; n++)
                presets[n].presetName = Chars(Path.GetFileNameWithoutExtension(files[n]), PluginPresetInfo.MAX_PLUGINPRESETNAME);
            Window.setPluginPresetInfo(ixPlugin, lastUsed, presets.Length, presets);
        }

        public void loadPreset(int ixPlugin, String szName)
        {
            Note("loadPreset", ixPlugin, szName);
            Program.Load(Effects[ixPlugin].UI, PresetFile(ixPlugin, szName));
            ShowPresets(ixPlugin, szName);
        }

        public void savePreset(int ixPlugin, String szName)
        {
            Note("savePreset", ixPlugin, szName);
            string file = PresetFile(ixPlugin, szName);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            Program.Save(Effects[ixPlugin].UI, file);
            ShowPresets(ixPlugin, szName);
        }

        public void deletePreset(int ixPlugin, String szName)
        {
            Note("deletePreset", ixPlugin, szName);
            File.Delete(PresetFile(ixPlugin, szName));
            ShowPresets(ixPlugin, "");
        }

        #endregion

        #region Times

        public void formatTimeCode(long ntTime, StringBuilder sbTime, Int32 ccTime)
        {
            TimeSpan ts = TimeSpan.FromTicks(ntTime);
            string text = String.Format("{0}:{1:00}:{2:00}.{3:000}", (int)ts.TotalHours, ts.Minutes, ts.Seconds, ts.Milliseconds);
            sbTime.Append(text.Substring(0, Math.Min(text.Length, ccTime - 1)));
        }

        public void parseTimeCode(String szTime, out long ntTime)
        {
            ntTime = TimeSpan.Parse(szTime, CultureInfo.InvariantCulture).Ticks;
        }

        public void getRulerDetails(long minTextWidth, double pixelsToTime, out double nanosMajor, out int minorTicks, out double fpsQuantize, out int fTruncateDecimal)
        {
            nanosMajor = AutomationTimeline.TicksPerSecond;
            minorTicks = 10;
            fpsQuantize = 30;
            fTruncateDecimal = 0;
        }

        #endregion
    }
}
