using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI {
	/// <summary>
	/// The two ways the automation timeline shows parameters: one lane of keyframes per row, or
	/// the value curves of the parameters drawn over each other.
	/// </summary>
	public enum ViewMode {
		AutomationLanes,
		Curves
	}

	/// <summary>
	/// Layout, drawing and editing half of the automation timeline: a header column of parameter
	/// names, a ruler with the time cursor, a body of lanes or curves, a zoom slider for the
	/// visible time range. Times are in 100 ns units from the start of the effect.
	/// </summary>
	public partial class AutomationTimeline {
		public delegate void SelectionMovingDelegate();
		public delegate void SelectionMovedToDelegate(AutomationTimeline sender, AutomationParameter param, long fromtime, long totime);
		public delegate void IntKeyframeCommittedDelegate(AutomationTimeline sender, KeyframePoint key, long time, int value);
		public delegate void DoubleKeyframeCommittedDelegate(AutomationTimeline sender, KeyframePoint key, long time, double value);
		public delegate void DoubleTensionCommittedDelegate(AutomationTimeline sender, int variableID, int subindex, KeyframeControlPointType which, int keyindex, long time, double value);
		public delegate void KeyframeChangedDelegate(AutomationTimeline sender, AutomationParameter param, long time);
		public delegate void KeyframeTypeChangedDelegate(AutomationTimeline sender, KeyframePoint key, InterpolationType type);
		public delegate string FormatTimeCodeDelegate(long time);

		/// <summary>Before the moved or copied keyframes are reported.</summary>
		public event SelectionMovingDelegate OnSelectionMoving;
		/// <summary>After the moved or copied keyframes are reported.</summary>
		public event SelectionMovingDelegate OnSelectionMoved;
		public event SelectionMovedToDelegate OnSelectionMovedTo;
		public event SelectionMovedToDelegate OnSelectionCopiedTo;
		public event IntKeyframeCommittedDelegate OnIntKeyframeCommitted;
		public event DoubleKeyframeCommittedDelegate OnDoubleKeyframeCommitted;
		public event DoubleTensionCommittedDelegate OnDoubleTensionCommitted;
		public event KeyframeChangedDelegate OnKeyframeInserted;
		public event KeyframeChangedDelegate OnKeyframeDeleted;
		public event KeyframeTypeChangedDelegate OnKeyframeTypeChanged;
		public event EventHandler TimeCursorChanged;
		public event EventHandler KeyframeSelectionChanged;
		public event EventHandler ParameterSelectionChanged;

		/// <summary>
		/// Formats times for the ruler and the keyframe tips; without it times show as
		/// h:mm:ss.fff.
		/// </summary>
		public FormatTimeCodeDelegate FormatTimeCode = null;

		// localizable texts
		public string OnText = "On";
		public string OffText = "Off";
		public string AddKeyframeText = "Add Keyframe";
		public string DeleteText = "Delete";
		public string LinearText = "Linear";
		public string FastText = "Fast";
		public string SlowText = "Slow";
		public string SmoothText = "Smooth";
		public string SharpText = "Sharp";
		public string HoldText = "Hold";

		public const long TicksPerSecond = 10000000;

		// layout
		public int LaneHeight = 20;
		public int HeaderWidth = 140;
		public int RulerHeight = 22;
		public int ZoomHeight = 16;
		public int DividerWidth = 4;
		public int ScrollWidth = 16;
		public int KeyframeWidth = 9;
		public int CurvePointWidth = 7;
		public int CurvePointHeight = 7;
		public int CurveTensionPointWidth = 7;
		public int CurveTensionPointHeight = 7;
		public int CursorHeaderWidth = 11;
		public int CursorHeaderOffsetX = 0;
		public int CurveMargin = 8;
		public int LineHitTolerance = 3;
		public int TimeCodeOffset = 0;

		private Rectangle RulerRect, BodyRect, TrackLeftRect, DividerRect, DividerRectHit, CurvesCenter;

		// state
		private long m_Length = 10 * TicksPerSecond;
		private long m_CursorTimeCode = 0;
		public bool CursorVisible = true;
		private ViewMode m_ViewMode = ViewMode.AutomationLanes;
		private AutomationParameterSet m_AutomationInformation = null;
		public double SnapFps = 0;
		public bool SnapEnabled = false;
		private bool ShowSnapIndicator = false;
		private long SnapIndicatorTime = 0;

		public List<ParamUIInfo> AllParameters = new List<ParamUIInfo>();
		public List<ParamUIInfo> SelectedParameters = new List<ParamUIInfo>();
		public List<KeyframePoint> SelectedKeyframes = new List<KeyframePoint>();
		public List<KeyframePoint> SelectedCurvePoints = new List<KeyframePoint>();
		public List<KeyframePoint> SelectedNextCurveTensionPoints = new List<KeyframePoint>();
		public List<KeyframePoint> SelectedPrevCurveTensionPoints = new List<KeyframePoint>();

		private ParamUIInfo LastClickedParam = null;
		private KeyframePoint DragStartKey = null;
		private long DragCursorStart = 0;
		private Point DragStartPoint = new Point();
		private bool DragIsCopy = false;
		private DraggingMode m_DragMode = DraggingMode.None;
		private Dictionary<KeyframePoint, double> DragInitialValues = new Dictionary<KeyframePoint, double>();
		private long DragStartMin = 0;

		private Point PrevTipLocation = new Point();
		private int PrevTipShowTime = 0;
		private int TipDelayTime = 300;

		private VScrollBar vScrollBar1;
		private VScrollBar vScrollBar2;
		private ToolTip toolTip1;
		private ZoomSlider zoomSlider;
		private ContextMenuStrip contextMenu;

		public AutomationTimeline() {
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, true);

			vScrollBar1 = new VScrollBar();
			vScrollBar2 = new VScrollBar();
			vScrollBar2.Visible = false;
			vScrollBar1.ValueChanged += new EventHandler(vScrollBar_ValueChanged);
			vScrollBar2.ValueChanged += new EventHandler(vScrollBar_ValueChanged);
			toolTip1 = new ToolTip();
			zoomSlider = new ZoomSlider();
			zoomSlider.ID = "automationtimeline";
			zoomSlider.ValueChanged += new ZoomSlider.ValueChangedDelegate(zoomSlider_ValueChanged);
			contextMenu = new ContextMenuStrip();
			ContextMenuStrip = contextMenu;

			Controls.Add(vScrollBar1);
			Controls.Add(vScrollBar2);
			Controls.Add(zoomSlider);

			Size = new Size(500, 200);
			SetLength(m_Length);
		}

		public void UpdateStyle(StyleManager manager) {
			zoomSlider.UpdateStyle(manager);
		}

		#region Properties

		public DraggingMode DragMode {
			get { return m_DragMode; }
			set { m_DragMode = value; }
		}

		public ViewMode CurrentViewMode {
			get { return m_ViewMode; }
			set {
				m_ViewMode = value;
				vScrollBar1.Visible = (value == ViewMode.AutomationLanes);
				vScrollBar2.Visible = (value == ViewMode.Curves);
				Invalidate();
			}
		}

		/// <summary>
		/// The parameters shown; the timeline follows their keyframe changes.
		/// </summary>
		public AutomationParameterSet AutomationInformation {
			get { return m_AutomationInformation; }
			set {
				if (m_AutomationInformation != null)
					m_AutomationInformation.KeyframesChanged -= new AutomationParameterSet.KeyframesChangedDelegate(AutomationInformation_KeyframesChanged);
				m_AutomationInformation = value;
				if (m_AutomationInformation != null)
					m_AutomationInformation.KeyframesChanged += new AutomationParameterSet.KeyframesChangedDelegate(AutomationInformation_KeyframesChanged);
				SelectedParameters.Clear();
				SelectedKeyframes.Clear();
				SelectedCurvePoints.Clear();
				UpdateView(true);
			}
		}

		public long CursorTimeCode {
			get { return m_CursorTimeCode; }
			set { m_CursorTimeCode = Math.Max(0, Math.Min(m_Length, value)); Invalidate(); }
		}

		/// <summary>
		/// The length of the effect; the view is zoomed out to all of it.
		/// </summary>
		public long Length {
			get { return m_Length; }
		}

		public long MinTimeCode {
			get { return zoomSlider.Value; }
		}

		public long MaxTimeCode {
			get { return zoomSlider.Value + zoomSlider.ValueRange; }
		}

		/// <summary>
		/// The keyframes the current view selects: lanes or curve points.
		/// </summary>
		private List<KeyframePoint> SelectedKeys {
			get { return (m_ViewMode == ViewMode.Curves) ? SelectedCurvePoints : SelectedKeyframes; }
		}

		#endregion

		public void SetLength(long length) {
			m_Length = Math.Max(1, length);
			zoomSlider.Minimum = 0;
			zoomSlider.Maximum = m_Length;
			zoomSlider.MinimumRange = Math.Max(1, m_Length / 1000);
			zoomSlider.SmallChange = Math.Max(1, m_Length / 50);
			zoomSlider.LargeChange = Math.Max(1, m_Length / 5);
			zoomSlider.DoZoomFullOut();
			if (m_CursorTimeCode > m_Length)
				m_CursorTimeCode = m_Length;
		}

		/// <summary>
		/// Shows the time range start..start+range.
		/// </summary>
		public void SetVisibleRange(long start, long range) {
			zoomSlider.ValueRange = Math.Max(zoomSlider.MinimumRange, Math.Min(range, m_Length));
			zoomSlider.Value = start;
			zoomSlider.Scroll(0);
		}

		public void SetSnapping(double fps, bool on) {
			SnapFps = fps;
			SnapEnabled = on;
		}

		#region Layout

		private void CalcLayout() {
			int w = ClientSize.Width, h = ClientSize.Height;
			HeaderWidth = Math.Max(20, Math.Min(HeaderWidth, w - 60));
			int bodyLeft = HeaderWidth + DividerWidth;
			int bodyWidth = Math.Max(1, w - bodyLeft - ScrollWidth);
			int bodyHeight = Math.Max(1, h - RulerHeight - ZoomHeight);

			RulerRect = new Rectangle(bodyLeft, 0, bodyWidth, RulerHeight);
			BodyRect = new Rectangle(bodyLeft, RulerHeight, bodyWidth, bodyHeight);
			TrackLeftRect = new Rectangle(0, RulerHeight, HeaderWidth, bodyHeight);
			DividerRect = new Rectangle(HeaderWidth, 0, DividerWidth, h);
			DividerRectHit = new Rectangle(HeaderWidth - 2, 0, DividerWidth + 4, h);
			CurvesCenter = new Rectangle(BodyRect.Left, BodyRect.Top + CurveMargin, BodyRect.Width, Math.Max(1, BodyRect.Height - 2 * CurveMargin));

			vScrollBar1.Bounds = new Rectangle(BodyRect.Right, BodyRect.Top, ScrollWidth, BodyRect.Height);
			vScrollBar2.Bounds = vScrollBar1.Bounds;
			zoomSlider.Bounds = new Rectangle(BodyRect.Left, BodyRect.Bottom, BodyRect.Width + ScrollWidth, ZoomHeight);
			UpdateScrollBars();
		}

		private int VisibleRows {
			get { return Math.Max(1, BodyRect.Height / LaneHeight); }
		}

		private void UpdateScrollBars() {
			foreach (VScrollBar sb in new VScrollBar[] { vScrollBar1, vScrollBar2 }) {
				sb.Minimum = 0;
				sb.LargeChange = VisibleRows;
				sb.Maximum = Math.Max(0, AllParameters.Count - 1);
				int maxValue = Math.Max(0, AllParameters.Count - VisibleRows);
				if (sb.Value > maxValue)
					sb.Value = maxValue;
			}
		}

		protected override void OnResize(EventArgs e) {
			CalcLayout();
			base.OnResize(e);
		}

		private Rectangle GetHeaderRect(ParamUIInfo info, int row) {
			return new Rectangle(TrackLeftRect.Left, TrackLeftRect.Top + row * LaneHeight, TrackLeftRect.Width, LaneHeight);
		}

		private Rectangle GetRevealButtonRect(Rectangle rInfo) {
			return new Rectangle(rInfo.Left + 3, rInfo.Top + (rInfo.Height - 9) / 2, 9, 9);
		}

		private int FirstRow {
			get { return (m_ViewMode == ViewMode.Curves) ? vScrollBar2.Value : vScrollBar1.Value; }
		}

		/// <summary>
		/// Rebuilds the rows from the parameters (children of expanded groups under their group)
		/// and drops selections of rows and keyframes that are gone.
		/// </summary>
		public void UpdateView(bool layout) {
			List<ParamUIInfo> rows = new List<ParamUIInfo>();
			if (m_AutomationInformation != null) {
				foreach (AutomationParameter p in m_AutomationInformation.Parameters) {
					rows.Add(FindRow(p, 0));
					AutomationParameterGroup g = p as AutomationParameterGroup;
					if (g != null && g.Expanded)
						foreach (AutomationParameter c in g.Children)
							rows.Add(FindRow(c, 1));
				}
			}
			AllParameters = rows;
			SelectedParameters.RemoveAll(delegate(ParamUIInfo i) { return !rows.Contains(i); });
			if (LastClickedParam != null && !rows.Contains(LastClickedParam))
				LastClickedParam = null;
			SelectedKeyframes.RemoveAll(delegate(KeyframePoint k) { return !k.Owner.Keyframes.Contains(k); });
			SelectedCurvePoints.RemoveAll(delegate(KeyframePoint k) { return !k.Owner.Keyframes.Contains(k); });
			if (layout)
				CalcLayout();
			else
				UpdateScrollBars();
			Invalidate();
		}

		private ParamUIInfo FindRow(AutomationParameter p, int level) {
			foreach (ParamUIInfo info in AllParameters)
				if (info.Parameter == p)
					return info;
			return new ParamUIInfo(p, level);
		}

		#endregion

		#region Scaling

		private int ScaleTimeToLane(Rectangle rect, long time) {
			long range = Math.Max(1, MaxTimeCode - MinTimeCode);
			return rect.Left + (int)Math.Round((double)(time - MinTimeCode) * rect.Width / range);
		}

		private long ScaleTimeFromLocation(int x) {
			long range = Math.Max(1, MaxTimeCode - MinTimeCode);
			long t = MinTimeCode + (long)Math.Round((double)(x - BodyRect.Left) * range / Math.Max(1, BodyRect.Width));
			return Math.Max(0, Math.Min(m_Length, t));
		}

		/// <summary>
		/// Rounds a time to the nearest frame while snapping is on.
		/// </summary>
		private long SnapToFrames(long time) {
			if (!SnapEnabled || SnapFps <= 0)
				return time;
			double frame = TicksPerSecond / SnapFps;
			long snapped = (long)(Math.Round(time / frame) * frame);
			ShowSnapIndicator = true;
			SnapIndicatorTime = snapped;
			return Math.Max(0, Math.Min(m_Length, snapped));
		}

		private Point ScaleValueToLane(Rectangle rect, long time, int value, int scalemin, int scalemax) {
			int x = ScaleTimeToLane(rect, time);
			double f = (scalemax == scalemin) ? 0 : (double)(value - scalemin) / (scalemax - scalemin);
			return new Point(x, rect.Bottom - (int)Math.Round(f * rect.Height));
		}

		private Point ScaleValueToLane(Rectangle rect, AutomationParameterDouble param, long time, double value) {
			int x = ScaleTimeToLane(rect, time);
			double span = param.DisplayMax - param.DisplayMin;
			double f = (span == 0) ? 0 : (value - param.DisplayMin) / span;
			return new Point(x, rect.Bottom - (int)Math.Round(f * rect.Height));
		}

		private double ScaleValueFromLane(Rectangle rect, AutomationParameterDouble param, int y) {
			double f = (double)(rect.Bottom - y) / Math.Max(1, rect.Height);
			return param.DisplayMin + f * (param.DisplayMax - param.DisplayMin);
		}

		/// <summary>
		/// The value range of an int, boolean or choice curve, and the range it is scaled over.
		/// </summary>
		private void GetScaledIntCurveRange(AutomationParameter param, out int valuemin, out int valuemax, out int scalemin, out int scalemax) {
			valuemin = 0;
			valuemax = 1;
			if (param is AutomationParameterInt) {
				valuemin = ((AutomationParameterInt)param).DisplayMin;
				valuemax = ((AutomationParameterInt)param).DisplayMax;
			}
			else if (param is AutomationParameterChoice) {
				valuemax = Math.Max(0, ((AutomationParameterChoice)param).Options.Count - 1);
			}
			scalemin = valuemin;
			scalemax = (valuemax > valuemin) ? valuemax : valuemin + 1;
		}

		private int GetScaledIntKeyframeValue(AutomationParameter param, KeyframePoint key) {
			if (key is KeyframePointBoolean)
				return ((KeyframePointBoolean)key).Value ? 1 : 0;
			if (key is KeyframePointChoice)
				return ((KeyframePointChoice)key).Value;
			if (key is KeyframePointInt)
				return ((KeyframePointInt)key).Value;
			return 0;
		}

		/// <summary>
		/// True when pt lies within LineHitTolerance pixels of the segment.
		/// </summary>
		private bool PointByLine(Point pt, int x1, int y1, int x2, int y2) {
			double dx = x2 - x1, dy = y2 - y1;
			double len2 = dx * dx + dy * dy;
			double t = (len2 == 0) ? 0 : ((pt.X - x1) * dx + (pt.Y - y1) * dy) / len2;
			t = Math.Max(0, Math.Min(1, t));
			double px = x1 + t * dx - pt.X, py = y1 + t * dy - pt.Y;
			return px * px + py * py <= LineHitTolerance * LineHitTolerance;
		}

		/// <summary>
		/// The keyframe nearest in time to a hit on a double curve, tested in short pieces between
		/// keys and on the flat ends before the first and after the last key.
		/// </summary>
		private KeyframePoint PointHitsDoubleCurve(Rectangle rLane, AutomationParameterDouble param, Point pt) {
			if (param.Keyframes.Count == 0)
				return null;
			long t = ScaleTimeFromLocation(pt.X);
			int x0 = Math.Max(rLane.Left, pt.X - 2 * LineHitTolerance), x1 = Math.Min(rLane.Right, pt.X + 2 * LineHitTolerance);
			Point prev = Point.Empty;
			bool first = true;
			for (int x = x0; x <= x1; x += 2) {
				long tx = ScaleTimeFromLocation(x);
				Point p = ScaleValueToLane(rLane, param, tx, param.GetValueAt(tx));
				if (!first && PointByLine(pt, prev.X, prev.Y, p.X, p.Y)) {
					KeyframePoint best = null;
					foreach (KeyframePoint key in param.Keyframes)
						if (best == null || Math.Abs(key.TimeCode - t) < Math.Abs(best.TimeCode - t))
							best = key;
					return best;
				}
				prev = p;
				first = false;
			}
			return null;
		}

		#endregion

		#region Triggers

		private void TriggerTimeCursorChanged() {
			if (TimeCursorChanged != null)
				TimeCursorChanged(this, EventArgs.Empty);
		}

		private void TriggerKeyframeSelectionChanged() {
			if (KeyframeSelectionChanged != null)
				KeyframeSelectionChanged(this, EventArgs.Empty);
		}

		private void TriggerParameterSelectionChanged() {
			if (ParameterSelectionChanged != null)
				ParameterSelectionChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Selection

		private void SelectedParametersAdd(ParamUIInfo info) {
			if (info != null && !SelectedParameters.Contains(info))
				SelectedParameters.Add(info);
		}

		/// <summary>
		/// Selects the keyframes between the two times (inclusive) of the selected parameters, or
		/// of every enabled parameter when none is selected.
		/// </summary>
		private void SelectKeyframesInRange(long time1, long time2) {
			long lo = Math.Min(time1, time2), hi = Math.Max(time1, time2);
			List<ParamUIInfo> rows = (SelectedParameters.Count > 0) ? SelectedParameters : AllParameters;
			foreach (ParamUIInfo info in rows) {
				if (info.Parameter.Disabled)
					continue;
				foreach (KeyframePoint key in info.Parameter.Keyframes)
					if (key.TimeCode >= lo && key.TimeCode <= hi && !SelectedKeys.Contains(key))
						SelectedKeys.Add(key);
			}
		}

		/// <summary>
		/// The keyframes a move reports: one per lane and time, since a group's keyframe and its
		/// children's keyframes at that time are one keyframe of the host's lane.
		/// </summary>
		private List<KeyframePoint> ReduceMovementSelection() {
			List<KeyframePoint> source = (m_DragMode == DraggingMode.CurvePoint) ? SelectedCurvePoints : SelectedKeyframes;
			List<KeyframePoint> result = new List<KeyframePoint>();
			foreach (KeyframePoint key in source) {
				bool dup = false;
				foreach (KeyframePoint r in result)
					if (r.Owner.VariableID == key.Owner.VariableID && r.InitialTimeCode == key.InitialTimeCode &&
						r.Owner.VariableSubIndex == key.Owner.VariableSubIndex && (m_DragMode == DraggingMode.CurvePoint || r.Owner.Subparameter == key.Owner.Subparameter))
						dup = true;
				if (!dup && !(m_DragMode != DraggingMode.CurvePoint && key.Owner.Subparameter && ContainsGroupKey(source, key)))
					result.Add(key);
			}
			return result;
		}

		private static bool ContainsGroupKey(List<KeyframePoint> keys, KeyframePoint child) {
			foreach (KeyframePoint k in keys)
				if (k.Owner == child.Owner.Parent && k.InitialTimeCode == child.InitialTimeCode)
					return true;
			return false;
		}

		private List<KeyframePoint> ReducedSelectionForSmart() {
			return new List<KeyframePoint>(SelectedKeyframes);
		}

		/// <summary>
		/// Selects again, after the keyframes were rebuilt, the keyframes at the times and lanes of
		/// the given ones.
		/// </summary>
		private void SmartSelection(List<KeyframePoint> reduced) {
			SelectedKeyframes.Clear();
			foreach (KeyframePoint old in reduced) {
				KeyframePoint k = old.Owner.GetKeyframeAt(old.TimeCode);
				if (k != null && !SelectedKeyframes.Contains(k))
					SelectedKeyframes.Add(k);
			}
			Invalidate();
			TriggerKeyframeSelectionChanged();
		}

		#endregion

		#region Editing

		/// <summary>
		/// Adds a keyframe to the parameter at the time (on a subparameter: to its whole lane),
		/// selects it and tells OnKeyframeInserted.
		/// </summary>
		public KeyframePoint AddKeyframe(AutomationParameter param, long time) {
			AutomationParameter lane = (param.Subparameter && param.Parent != null) ? param.Parent : param;
			lane.AddKeyframe(time);
			if (OnKeyframeInserted != null)
				OnKeyframeInserted(this, lane, time);
			KeyframePoint key = param.GetKeyframeAt(time);
			if (m_AutomationInformation != null)
				m_AutomationInformation.UpdateKeyframes(false);
			SelectedKeys.Clear();
			SelectedKeys.Add(key);
			Invalidate();
			TriggerKeyframeSelectionChanged();
			return key;
		}

		/// <summary>
		/// Deletes the selected keyframes, one per lane and time, telling OnKeyframeDeleted.
		/// </summary>
		public void DeleteSelectedKeyframes() {
			List<KeyframePoint> keys = new List<KeyframePoint>(SelectedKeys);
			List<KeyValuePair<AutomationParameter, long>> done = new List<KeyValuePair<AutomationParameter, long>>();
			foreach (KeyframePoint key in keys) {
				AutomationParameter lane = (key.Owner.Subparameter && key.Owner.Parent != null) ? key.Owner.Parent : key.Owner;
				KeyValuePair<AutomationParameter, long> id = new KeyValuePair<AutomationParameter, long>(lane, key.TimeCode);
				if (done.Contains(id))
					continue;
				done.Add(id);
				KeyframePoint lanekey = lane.GetKeyframeAt(key.TimeCode);
				if (lanekey != null)
					lane.DeleteKeyframe(lanekey);
				if (OnKeyframeDeleted != null)
					OnKeyframeDeleted(this, lane, key.TimeCode);
			}
			SelectedKeyframes.Clear();
			SelectedCurvePoints.Clear();
			if (m_AutomationInformation != null)
				m_AutomationInformation.UpdateKeyframes(true);
			Invalidate();
			TriggerKeyframeSelectionChanged();
		}

		/// <summary>
		/// Gives the selected keyframes an interpolation, telling OnKeyframeTypeChanged.
		/// </summary>
		public void SetSelectedInterpolation(InterpolationType type) {
			foreach (KeyframePoint key in SelectedKeys) {
				key.Interpolation = type;
				if (OnKeyframeTypeChanged != null)
					OnKeyframeTypeChanged(this, key, type);
			}
			Invalidate();
		}

		private void AutomationInformation_KeyframesChanged(AutomationParameterSet sender, bool updateview) {
			UpdateView(false);
		}

		private string FormatTimeCodeLocal(long time) {
			if (FormatTimeCode != null)
				return FormatTimeCode(time);
			TimeSpan ts = TimeSpan.FromTicks(time);
			return String.Format("{0}:{1:00}:{2:00}.{3:000}", (int)ts.TotalHours, ts.Minutes, ts.Seconds, ts.Milliseconds);
		}

		private void UpdateContextMenu() {
			contextMenu.Items.Clear();
			ToolStripItem add = contextMenu.Items.Add(AddKeyframeText, null, delegate(object s, EventArgs e) {
				ParamUIInfo row = (LastClickedParam != null) ? LastClickedParam : (SelectedParameters.Count > 0 ? SelectedParameters[0] : null);
				if (row != null)
					AddKeyframe(row.Parameter, m_CursorTimeCode);
			});
			add.Enabled = (LastClickedParam != null || SelectedParameters.Count > 0);
			ToolStripItem del = contextMenu.Items.Add(DeleteText, null, delegate(object s, EventArgs e) { DeleteSelectedKeyframes(); });
			del.Enabled = SelectedKeys.Count > 0;
			contextMenu.Items.Add(new ToolStripSeparator());
			InterpolationType[] types = { InterpolationType.Linear, InterpolationType.Fast, InterpolationType.Slow, InterpolationType.Smooth, InterpolationType.Sharp, InterpolationType.Hold };
			string[] texts = { LinearText, FastText, SlowText, SmoothText, SharpText, HoldText };
			for (int n = 0; n < types.Length; n++) {
				InterpolationType type = types[n];
				ToolStripMenuItem item = new ToolStripMenuItem(texts[n], null, delegate(object s, EventArgs e) { SetSelectedInterpolation(type); });
				item.Enabled = SelectedKeys.Count > 0;
				item.Checked = SelectedKeys.Count > 0 && SelectedKeys.TrueForAll(delegate(KeyframePoint k) { return k.Interpolation == type; });
				contextMenu.Items.Add(item);
			}
		}

		#endregion

		#region Mouse and keys

		protected override void OnMouseMove(MouseEventArgs e) {
			switch (m_DragMode) {
				case DraggingMode.Cursor:
					CursorTimeCode = SnapToFrames(ScaleTimeFromLocation(e.X));
					TriggerTimeCursorChanged();
					break;

				case DraggingMode.Ruler: {
					// dragging the ruler pans the view
					long delta = ScaleTimeFromLocation(DragStartPoint.X) - ScaleTimeFromLocation(e.X);
					if (delta != 0) {
						zoomSlider.Scroll(delta);
						DragStartPoint = e.Location;
					}
					break;
				}

				case DraggingMode.KeyframesStart:
					if (MovedPastDragSlop(e.Location, DragStartPoint)) {
						DragMode = DraggingMode.Keyframes;
						DragIsCopy = (ModifierKeys & Keys.Control) == Keys.Control;
						AddGroupChildrenToSelection();
						DragStartMin = long.MaxValue;
						foreach (KeyframePoint key in SelectedKeyframes) {
							key.InitialTimeCode = key.TimeCode;
							DragStartMin = Math.Min(DragStartMin, key.TimeCode);
						}
					}
					break;

				case DraggingMode.Keyframes: {
					long delta = ScaleTimeFromLocation(e.X) - ScaleTimeFromLocation(DragStartPoint.X);
					long target = SnapToFrames(DragStartKey.InitialTimeCode + delta);
					delta = target - DragStartKey.InitialTimeCode;
					// keys stay inside the effect
					if (DragStartMin + delta < 0)
						delta = -DragStartMin;
					long max = 0;
					foreach (KeyframePoint key in SelectedKeyframes)
						max = Math.Max(max, key.InitialTimeCode);
					if (max + delta > m_Length)
						delta = m_Length - max;
					foreach (KeyframePoint key in SelectedKeyframes)
						key.TimeCode = key.InitialTimeCode + delta;
					if (m_AutomationInformation != null)
						m_AutomationInformation.UpdateKeyframeTiming();
					CursorTimeCode = DragStartKey.TimeCode;
					UpdateToolTip(e.Location, DragStartKey);
					break;
				}

				case DraggingMode.CurvePointStart:
					if (MovedPastDragSlop(e.Location, DragStartPoint)) {
						DragMode = DraggingMode.CurvePoint;
						DragInitialValues.Clear();
						foreach (KeyframePoint key in SelectedCurvePoints)
							DragInitialValues[key] = GetKeyValue(key);
					}
					break;

				case DraggingMode.CurvePoint:
					MoveCurvePoints(e.Location);
					UpdateToolTip(e.Location, DragStartKey);
					break;

				case DraggingMode.CurveNextTensionPointStart:
				case DraggingMode.CurvePrevTensionPointStart:
					if (MovedPastDragSlop(e.Location, DragStartPoint))
						DragMode = (m_DragMode == DraggingMode.CurveNextTensionPointStart) ? DraggingMode.CurveNextTensionPoint : DraggingMode.CurvePrevTensionPoint;
					break;

				case DraggingMode.CurveNextTensionPoint:
				case DraggingMode.CurvePrevTensionPoint:
					MoveTensionPoint(e.Location, m_DragMode == DraggingMode.CurveNextTensionPoint);
					break;

				case DraggingMode.Divider:
					HeaderWidth = Math.Max(20, Math.Min(e.X, ClientSize.Width - 60));
					CalcLayout();
					break;

				case DraggingMode.None: {
					HitInformation hi = PointToHitInformation(e.Location);
					Cursor = (hi.Location == HitLocation.Divider) ? Cursors.VSplit : Cursors.Default;
					if ((hi.Location == HitLocation.Keyframe || hi.Location == HitLocation.CurvePoint) && hi.Key != null)
						UpdateToolTip(e.Location, hi.Key, 2000);
					break;
				}
			}

			if (m_DragMode != DraggingMode.None)
				Invalidate();
			base.OnMouseMove(e);
		}

		/// <summary>
		/// A group keyframe moves with its children's keyframes at the same time.
		/// </summary>
		private void AddGroupChildrenToSelection() {
			foreach (KeyframePoint key in new List<KeyframePoint>(SelectedKeyframes)) {
				AutomationParameterGroup g = key.Owner as AutomationParameterGroup;
				if (g == null)
					continue;
				foreach (AutomationParameter c in g.Children) {
					KeyframePoint ck = c.GetKeyframeAt(key.TimeCode);
					if (ck != null && !SelectedKeyframes.Contains(ck))
						SelectedKeyframes.Add(ck);
				}
			}
		}

		private static double GetKeyValue(KeyframePoint key) {
			if (key is KeyframePointDouble) return ((KeyframePointDouble)key).Value;
			if (key is KeyframePointInt) return ((KeyframePointInt)key).Value;
			if (key is KeyframePointChoice) return ((KeyframePointChoice)key).Value;
			if (key is KeyframePointBoolean) return ((KeyframePointBoolean)key).Value ? 1 : 0;
			return 0;
		}

		/// <summary>
		/// Moves the values of the selected curve points by the vertical distance dragged, in
		/// each curve's own scale, clamped to its display range.
		/// </summary>
		private void MoveCurvePoints(Point pt) {
			double f = (double)(DragStartPoint.Y - pt.Y) / Math.Max(1, CurvesCenter.Height);
			foreach (KeyValuePair<KeyframePoint, double> kv in DragInitialValues) {
				KeyframePoint key = kv.Key;
				if (key is KeyframePointDouble) {
					AutomationParameterDouble p = (AutomationParameterDouble)key.Owner;
					double v = kv.Value + f * (p.DisplayMax - p.DisplayMin);
					((KeyframePointDouble)key).Value = Utilities.Limit(v, Math.Min(p.DisplayMin, p.DisplayMax), Math.Max(p.DisplayMin, p.DisplayMax));
				}
				else {
					int vmin, vmax, smin, smax;
					GetScaledIntCurveRange(key.Owner, out vmin, out vmax, out smin, out smax);
					int v = Utilities.Limit((int)Math.Round(kv.Value + f * (smax - smin)), vmin, vmax);
					if (key is KeyframePointInt) ((KeyframePointInt)key).Value = v;
					else if (key is KeyframePointChoice) ((KeyframePointChoice)key).Value = v;
					else if (key is KeyframePointBoolean) ((KeyframePointBoolean)key).Value = v != 0;
				}
			}
		}

		/// <summary>
		/// Puts a Bezier handle of the dragged keyframe under the pointer; the handle stays on its
		/// side of the key. A Manual key's other handle mirrors it; a Split key's stays.
		/// </summary>
		private void MoveTensionPoint(Point pt, bool next) {
			KeyframePointDouble key = DragStartKey as KeyframePointDouble;
			if (key == null)
				return;
			AutomationParameterDouble p = (AutomationParameterDouble)key.Owner;
			long t = ScaleTimeFromLocation(pt.X);
			double v = ScaleValueFromLane(CurvesCenter, p, pt.Y);
			if (next) {
				key.ControlNextTime = Math.Max(t, key.TimeCode);
				key.ControlNext = v;
				if (key.Interpolation == InterpolationType.Manual) {
					key.ControlPrevTime = 2 * key.TimeCode - key.ControlNextTime;
					key.ControlPrev = 2 * key.Value - key.ControlNext;
				}
			}
			else {
				key.ControlPrevTime = Math.Min(t, key.TimeCode);
				key.ControlPrev = v;
				if (key.Interpolation == InterpolationType.Manual) {
					key.ControlNextTime = 2 * key.TimeCode - key.ControlPrevTime;
					key.ControlNext = 2 * key.Value - key.ControlPrev;
				}
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e) {
			HitInformation hi = PointToHitInformation(e.Location);
			if (hi.Location == HitLocation.Lane && hi.Parameter != null && !hi.Parameter.Parameter.Disabled) {
				AddKeyframe(hi.Parameter.Parameter, SnapToFrames(hi.TimeCode));
			}
			else if (hi.Location == HitLocation.CurveBackground && SelectedParameters.Count == 1) {
				AddKeyframe(SelectedParameters[0].Parameter, hi.TimeCode);
			}
			base.OnMouseDoubleClick(e);
		}

		protected override bool IsInputKey(Keys keyData) {
			if (keyData == Keys.Delete || keyData == Keys.Escape)
				return true;
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			if (e.KeyCode == Keys.Delete) {
				DeleteSelectedKeyframes();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Escape) {
				AbortKeyframeDrag();
				e.Handled = true;
			}
			base.OnKeyDown(e);
		}

		private void vScrollBar_ValueChanged(object sender, EventArgs e) {
			Invalidate();
		}

		private void zoomSlider_ValueChanged(ZoomSlider from, long val, long range) {
			Invalidate();
		}

		#endregion

		#region Drawing

		private static Color InterpolationColor(InterpolationType type) {
			switch (type) {
				case InterpolationType.Hold: return Controller.GetAppColor(Win32COLOR.COLOR_VEGAS_KEYFRAME_HOLD, Color.Red);
				case InterpolationType.Slow: return Controller.GetAppColor(Win32COLOR.COLOR_VEGAS_KEYFRAME_SLOW, Color.Orange);
				case InterpolationType.Fast: return Controller.GetAppColor(Win32COLOR.COLOR_VEGAS_KEYFRAME_FAST, Color.Gold);
				case InterpolationType.Smooth: return Controller.GetAppColor(Win32COLOR.COLOR_VEGAS_KEYFRAME_SMOOTH, Color.LimeGreen);
				case InterpolationType.Sharp: return Controller.GetAppColor(Win32COLOR.COLOR_VEGAS_KEYFRAME_SHARP, Color.DeepSkyBlue);
				default: return Controller.GetAppColor(Win32COLOR.COLOR_VEGAS_KEYFRAME_LINEAR, Color.DarkGray);
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;
			g.Clear(SystemColors.Control);
			DrawRuler(g);
			DrawHeaders(g);
			g.SetClip(BodyRect);
			if (m_ViewMode == ViewMode.AutomationLanes)
				DrawLanes(g);
			else
				DrawCurves(g);
			if (ShowSnapIndicator) {
				int sx = ScaleTimeToLane(BodyRect, SnapIndicatorTime);
				using (Pen p = new Pen(Color.Yellow) { DashStyle = DashStyle.Dot })
					g.DrawLine(p, sx, BodyRect.Top, sx, BodyRect.Bottom);
			}
			if (CursorVisible) {
				int cx = ScaleTimeToLane(BodyRect, m_CursorTimeCode);
				g.DrawLine(Pens.Black, cx, BodyRect.Top, cx, BodyRect.Bottom);
			}
			g.ResetClip();
			g.FillRectangle(SystemBrushes.ControlDark, DividerRect);
			base.OnPaint(e);
		}

		private void DrawRuler(Graphics g) {
			g.FillRectangle(SystemBrushes.ControlLight, RulerRect);
			long range = Math.Max(1, MaxTimeCode - MinTimeCode);
			// a label about every 80 pixels, on a round number of milliseconds
			double ticksPerPixel = (double)range / Math.Max(1, RulerRect.Width);
			long step = 10000;
			long[] steps = { 10000, 50000, 100000, 500000, 1000000, 5000000, 10000000, 50000000, 100000000, 600000000, 3000000000, 6000000000, 36000000000 };
			foreach (long s in steps) {
				step = s;
				if (s / ticksPerPixel >= 80)
					break;
			}
			g.SetClip(RulerRect);
			for (long t = (MinTimeCode / step) * step; t <= MaxTimeCode; t += step) {
				int x = ScaleTimeToLane(RulerRect, t);
				g.DrawLine(Pens.Gray, x, RulerRect.Bottom - 6, x, RulerRect.Bottom);
				g.DrawString(FormatTimeCodeLocal(t + TimeCodeOffset), Font, Brushes.Black, x + 2, RulerRect.Top + 2);
			}
			if (CursorVisible) {
				int cx = ScaleTimeToLane(RulerRect, m_CursorTimeCode) + CursorHeaderOffsetX;
				Point[] grip = { new Point(cx - CursorHeaderWidth / 2, RulerRect.Bottom - CursorHeaderWidth), new Point(cx + CursorHeaderWidth / 2, RulerRect.Bottom - CursorHeaderWidth), new Point(cx, RulerRect.Bottom) };
				g.FillPolygon(Brushes.Black, grip);
			}
			g.ResetClip();
		}

		private void DrawHeaders(Graphics g) {
			g.SetClip(TrackLeftRect);
			int first = FirstRow;
			for (int row = 0; first + row < AllParameters.Count && row * LaneHeight < TrackLeftRect.Height; row++) {
				ParamUIInfo info = AllParameters[first + row];
				Rectangle r = GetHeaderRect(info, row);
				if (SelectedParameters.Contains(info))
					g.FillRectangle(SystemBrushes.Highlight, r);
				int indent = 14 + info.Level * 12;
				if (info.Parameter is AutomationParameterGroup) {
					Rectangle rb = GetRevealButtonRect(r);
					Point[] tri = ((AutomationParameterGroup)info.Parameter).Expanded
						? new Point[] { new Point(rb.Left, rb.Top + 2), new Point(rb.Right, rb.Top + 2), new Point(rb.Left + rb.Width / 2, rb.Bottom - 1) }
						: new Point[] { new Point(rb.Left + 2, rb.Top), new Point(rb.Left + 2, rb.Bottom), new Point(rb.Right - 1, rb.Top + rb.Height / 2) };
					g.FillPolygon(Brushes.Black, tri);
				}
				Brush text = info.Parameter.Disabled ? SystemBrushes.GrayText : (SelectedParameters.Contains(info) ? SystemBrushes.HighlightText : SystemBrushes.ControlText);
				g.DrawString(info.Parameter.Label ?? info.Parameter.Name, Font, text, r.Left + indent, r.Top + 3);
				g.DrawLine(SystemPens.ControlDark, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
			}
			g.ResetClip();
		}

		private void DrawLanes(Graphics g) {
			int first = vScrollBar1.Value;
			for (int row = 0; first + row < AllParameters.Count && row * LaneHeight < BodyRect.Height; row++) {
				ParamUIInfo info = AllParameters[first + row];
				Rectangle r = new Rectangle(BodyRect.Left, BodyRect.Top + row * LaneHeight, BodyRect.Width, LaneHeight);
				g.FillRectangle(SelectedParameters.Contains(info) ? SystemBrushes.ControlLightLight : ((row % 2 == 0) ? SystemBrushes.Window : SystemBrushes.ControlLight), r);
				g.DrawLine(SystemPens.ControlDark, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
				foreach (KeyframePoint key in info.Parameter.Keyframes) {
					if (key.TimeCode < MinTimeCode || key.TimeCode > MaxTimeCode)
						continue;
					int x = ScaleTimeToLane(r, key.TimeCode);
					int cy = r.Top + LaneHeight / 2, h = KeyframeWidth / 2;
					Point[] diamond = { new Point(x, cy - h), new Point(x + h, cy), new Point(x, cy + h), new Point(x - h, cy) };
					using (Brush b = new SolidBrush(info.Parameter.Disabled ? Color.Silver : InterpolationColor(key.Interpolation)))
						g.FillPolygon(b, diamond);
					g.DrawPolygon(SelectedKeyframes.Contains(key) ? Pens.White : Pens.Black, diamond);
				}
			}
		}

		private void DrawCurves(Graphics g) {
			g.FillRectangle(SystemBrushes.Window, BodyRect);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			Rectangle rc = CurvesCenter;
			foreach (ParamUIInfo info in AllParameters) {
				bool selected = SelectedParameters.Contains(info);
				AutomationParameter p = info.Parameter;
				using (Pen pen = new Pen(selected ? Color.RoyalBlue : Color.Silver, selected ? 2 : 1)) {
					if (p is AutomationParameterDouble) {
						AutomationParameterDouble dp = (AutomationParameterDouble)p;
						List<Point> pts = new List<Point>();
						for (int x = rc.Left; x <= rc.Right; x += 2) {
							long t = ScaleTimeFromLocation(x);
							pts.Add(ScaleValueToLane(rc, dp, t, dp.GetValueAt(t)));
						}
						if (pts.Count > 1)
							g.DrawLines(pen, pts.ToArray());
					}
					else if (p is AutomationParameterInt || p is AutomationParameterBoolean || p is AutomationParameterChoice) {
						int vmin, vmax, smin, smax;
						GetScaledIntCurveRange(p, out vmin, out vmax, out smin, out smax);
						Point prev = Point.Empty;
						for (int n = 0; n < p.Keyframes.Count; n++) {
							Point cur = ScaleValueToLane(rc, p.Keyframes[n].TimeCode, GetScaledIntKeyframeValue(p, p.Keyframes[n]), smin, smax);
							if (n == 0)
								g.DrawLine(pen, rc.Left, cur.Y, cur.X, cur.Y);
							else {
								g.DrawLine(pen, prev.X, prev.Y, cur.X, prev.Y);
								g.DrawLine(pen, cur.X, prev.Y, cur.X, cur.Y);
							}
							if (n == p.Keyframes.Count - 1)
								g.DrawLine(pen, cur.X, cur.Y, rc.Right, cur.Y);
							prev = cur;
						}
					}
				}
				if (!selected)
					continue;
				foreach (KeyframePoint key in p.Keyframes) {
					Point cp;
					if (key is KeyframePointDouble) {
						KeyframePointDouble dk = (KeyframePointDouble)key;
						AutomationParameterDouble dp = (AutomationParameterDouble)p;
						cp = ScaleValueToLane(rc, dp, key.TimeCode, dk.Value);
						if (dk.Interpolation == InterpolationType.Manual || dk.Interpolation == InterpolationType.Split) {
							Point pl = ScaleValueToLane(rc, dp, dk.ControlPrevTime, dk.ControlPrev);
							Point pr = ScaleValueToLane(rc, dp, dk.ControlNextTime, dk.ControlNext);
							g.DrawLine(Pens.Gray, pl, cp);
							g.DrawLine(Pens.Gray, cp, pr);
							g.FillEllipse(Brushes.Gray, pl.X - CurveTensionPointWidth / 2, pl.Y - CurveTensionPointHeight / 2, CurveTensionPointWidth, CurveTensionPointHeight);
							g.FillEllipse(Brushes.Gray, pr.X - CurveTensionPointWidth / 2, pr.Y - CurveTensionPointHeight / 2, CurveTensionPointWidth, CurveTensionPointHeight);
						}
					}
					else if (p is AutomationParameterInt || p is AutomationParameterBoolean || p is AutomationParameterChoice) {
						int vmin, vmax, smin, smax;
						GetScaledIntCurveRange(p, out vmin, out vmax, out smin, out smax);
						cp = ScaleValueToLane(rc, key.TimeCode, GetScaledIntKeyframeValue(p, key), smin, smax);
					}
					else
						continue;
					Rectangle rp = new Rectangle(cp.X - CurvePointWidth / 2, cp.Y - CurvePointHeight / 2, CurvePointWidth, CurvePointHeight);
					using (Brush b = new SolidBrush(InterpolationColor(key.Interpolation)))
						g.FillRectangle(b, rp);
					g.DrawRectangle(SelectedCurvePoints.Contains(key) ? Pens.White : Pens.Black, rp);
				}
			}
			g.SmoothingMode = SmoothingMode.Default;
		}

		#endregion
	}
}
