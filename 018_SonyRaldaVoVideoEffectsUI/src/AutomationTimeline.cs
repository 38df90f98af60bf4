/*
 * Handles mouse hit-testing, clicks and releases for the automation timeline control, and formats
 * hover tips for keyframes. PointToHitInformation turns a client point into a HitInformation
 * recording which area was hit and, where it applies, the parameter, keyframe and time code.
 * OnMouseDown uses that result to change the selection, move the time cursor and set DragMode for
 * a pending drag. OnMouseUp acts on whatever DragMode holds at release: it reports moved, copied
 * or edited keyframes through the control's events, deletes keyframes a move landed on, and resets
 * DragMode to None. Both handlers share DragMode, DragStartKey, DragCursorStart and the selection
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Sony.Vegas;
using Sony.RaldaVo.VideoEffectsUI.Rtf;
using Sony.RaldaVo.TextGen.OFXInterop.Rtf;

namespace Sony.RaldaVo.VideoEffectsUI {
	public partial class AutomationTimeline : Control {

		/// <summary>
		/// Hit-tests a stepped curve. Each step is a horizontal run at the earlier key's value,
		/// followed by a vertical riser at the later key's time. Returns the key that owns the
		/// segment under the point, or null. A curve with fewer than two keys returns null, so a
		/// lone keyframe is never hit as a segment here.
		/// </summary>
		private KeyframePoint PointHitsBooleanChoiceIntCurve(Rectangle rLane, AutomationParameter param, Point pt) {
			if (param.Keyframes.Count < 2) {
				return null;
			}

			int valuemin, valuemax, scalemin, scalemax;
			GetScaledIntCurveRange(param, out valuemin, out valuemax, out scalemin, out scalemax);

			long prevtimecode = param.Keyframes[0].TimeCode;
			int prevvalue = GetScaledIntKeyframeValue(param, param.Keyframes[0]);

			Point prevpoint = new Point();
			Point curpoint = new Point();

			for (int n = 1; n < param.Keyframes.Count; ++n) {
				KeyframePoint curkey = param.Keyframes[n];

				// prevpoint is rebuilt on each pass from prevtimecode and prevvalue, which are
				// carried forward at the bottom of the loop.
				prevpoint = ScaleValueToLane(rLane, prevtimecode, prevvalue, scalemin, scalemax);
				int curvalue = GetScaledIntKeyframeValue(param, curkey);

				curpoint = ScaleValueToLane(rLane, curkey.TimeCode, curvalue, scalemin, scalemax);

				// Only steps that overlap the lane horizontally are tested. With a lane spanning x
				// 100..500 and keys at x 50 and x 80, the test 80 > 100 fails and that step is
				// skipped.
				if (prevpoint.X < rLane.Right && curpoint.X > rLane.Left) {
					// is the curve crossing the left edge of the lane?
					if (n == 1 && prevpoint.X > rLane.Left) {
						if (PointByLine(pt, rLane.Left, prevpoint.Y, prevpoint.X, prevpoint.Y)) {
							return param.Keyframes[0];
						}
					}

					// Both the horizontal run and the riser belong to the later key, so a hit on
					// either returns curkey, the key where the step lands.
					if (PointByLine(pt, prevpoint.X, prevpoint.Y, curpoint.X, prevpoint.Y) || PointByLine(pt, curpoint.X, prevpoint.Y, curpoint.X, curpoint.Y)) {
						return curkey;
					}
				}

				prevtimecode = curkey.TimeCode;
				prevvalue = curvalue;
			}

			// is the end key crossing the right edge of the lane?
			if (curpoint.X < rLane.Right && PointByLine(pt, curpoint.X, curpoint.Y, rLane.Right, curpoint.Y)) {
				return param.Keyframes[param.Keyframes.Count - 1];
			}

			return null;
		}

		/// <summary>
		/// Classifies a client point. Regions are tested in order: ruler, body (by view mode),
		/// parameter header (by view mode), then divider. A point matching none of them returns the
		/// HitInformation with Location left at its initial value.
		/// </summary>
		private HitInformation PointToHitInformation(Point pt) {
			HitInformation hi = new HitInformation();

			if (RulerRect.Contains(pt)) {
				// hit in the ruler area
				int cursorscale = ScaleTimeToLane(BodyRect, CursorTimeCode);
				// The grip is centred on the cursor's x position and shifted by
				// CursorHeaderOffsetX. For example, a cursor at x 300 with width 10 and offset 0
				// gives a grip spanning 295..305. A grip hit keeps the exact time, while a plain
				// ruler hit is snapped to frames.
				int cursorleft = cursorscale - CursorHeaderWidth / 2 + CursorHeaderOffsetX;
				if (CursorVisible && pt.X >= cursorleft && pt.X <= cursorleft + CursorHeaderWidth) {
					hi.Location = HitLocation.CursorGrip;
					hi.TimeCode = ScaleTimeFromLocation(pt.X);
				}
				else {
					hi.Location = HitLocation.Ruler;
					hi.TimeCode = SnapToFrames(ScaleTimeFromLocation(pt.X));
				}
			}
			else if (BodyRect.Contains(pt) && CurrentViewMode == ViewMode.AutomationLanes) {
				// hit in the lane area
				int laneindex = (pt.Y - BodyRect.Top) / LaneHeight;
				// Row index is the vertical offset divided by LaneHeight, plus the scroll offset.
				// With LaneHeight 20, an offset of 45 gives lane 2, and a scroll value of 3 makes
				// that parameter 5.
				int paramindex = laneindex + vScrollBar1.Value;
				if (paramindex < AllParameters.Count) {
					hi.Location = HitLocation.Lane;
					hi.Parameter = AllParameters[paramindex];
					hi.TimeCode = ScaleTimeFromLocation(pt.X);

					// Lanes of disabled parameters report as background with a snapped time.
					// Clicking them moves the cursor, but their keyframes can never be hit.
					if (hi.Parameter.Parameter.Disabled) {
						hi.Location = HitLocation.LanesBackground;
						hi.TimeCode = SnapToFrames(hi.TimeCode);
						return hi; //early exit
					}

					ParamUIInfo info = AllParameters[paramindex];
					// The rectangle is narrowed to this lane's row so key times scale into the
					// same band the lane is drawn in.
					Rectangle rect = BodyRect;
					rect.Y += (laneindex * LaneHeight);
					rect.Height = LaneHeight;
					IList<KeyframePoint> keys = info.Parameter.Keyframes;
					foreach (KeyframePoint key in keys) {
						// The break is only correct if keys are ordered by time: it stops at the
						// first key past the visible range, and keys before the range are skipped.
						if (key.TimeCode > MaxTimeCode) {
							break;
						}
						if (key.TimeCode < MinTimeCode) {
							continue;
						}

						int keyscale = ScaleTimeToLane(rect, key.TimeCode);
						// The hit window is KeyframeWidth wide and centred on the key. The first
						// key that matches wins.
						if (pt.X >= (keyscale - KeyframeWidth / 2) && pt.X <= (keyscale + KeyframeWidth / 2)) {
							hi.Location = HitLocation.Keyframe;
							hi.Key = key;
							break;
						}
					}
				}
				else {
					// A row below the last parameter counts as empty background.
					hi.Location = HitLocation.LanesBackground;
					hi.TimeCode = ScaleTimeFromLocation(pt.X);
				}

				// Only background times are snapped. Lane and keyframe hits keep the exact pointer
				// time.
				if (hi.Location == HitLocation.LanesBackground) {
					hi.TimeCode = SnapToFrames(hi.TimeCode);
				}
			}
			else if (BodyRect.Contains(pt) && CurrentViewMode == ViewMode.Curves) {
				// hit in the curve area
				hi.Location = HitLocation.CurveBackground;
				hi.TimeCode = ScaleTimeFromLocation(pt.X);

				// have to hit test all the curves

				// for hit testing the twiddles, we're going to scale relative to the whole curve client area
				Rectangle rCenter = CurvesCenter;

				// Only selected parameters expose points and tension handles to hit-testing. A
				// later match overwrites an earlier one, so among overlapping items the last key
				// and last parameter iterated win.
				foreach (ParamUIInfo info in SelectedParameters) {
					// These defaults serve the Double case, which scales through the parameter's
					// own overload instead of an integer range.
					int valuemin = 0, valuemax = 1;
					int scalemin = 0, scalemax = 1;
					switch (info.Parameter.Type) {
						case ParamTypeEnum.Int:
						case ParamTypeEnum.Boolean:
						case ParamTypeEnum.Choice:
							GetScaledIntCurveRange(info.Parameter, out valuemin, out valuemax, out scalemin, out scalemax);
							break;
						case ParamTypeEnum.Double:
							break;
					}

					Point prevpoint = new Point();
					Point prevleft = new Point(), prevright = new Point();
					Point curpoint = new Point();

					foreach (KeyframePoint key in info.Parameter.Keyframes) {
						bool haspt = false;
						bool hastwiddles = false;

						switch (info.Parameter.Type) {
							case ParamTypeEnum.Int:
							case ParamTypeEnum.Boolean:
							case ParamTypeEnum.Choice:
								int intval = GetScaledIntKeyframeValue(info.Parameter, key);
								curpoint = ScaleValueToLane(rCenter, key.TimeCode, intval, scalemin, scalemax);
								haspt = true;
								break;
							case ParamTypeEnum.Double:
								AutomationParameterDouble doubleinfo = (AutomationParameterDouble)info.Parameter;
								KeyframePointDouble doublekey = (KeyframePointDouble)key;

								curpoint = ScaleValueToLane(rCenter, doubleinfo, key.TimeCode, doublekey.Value);
								haspt = true;

								// Only keys with Manual or Split interpolation have tension
								// handles, placed from their control times and values.
								if (doublekey.Interpolation == InterpolationType.Manual || doublekey.Interpolation == InterpolationType.Split) {
									prevleft = ScaleValueToLane(rCenter, doubleinfo, doublekey.ControlPrevTime, doublekey.ControlPrev);
									prevright = ScaleValueToLane(rCenter, doubleinfo, doublekey.ControlNextTime, doublekey.ControlNext);
									hastwiddles = true;
								}
								break;
						}

						// Points scaled outside the curve area are not hit-testable.
						if (haspt && rCenter.Contains(curpoint)) {
							Rectangle rPoint = new Rectangle(curpoint.X - CurvePointWidth / 2, curpoint.Y - CurvePointHeight / 2, CurvePointWidth, CurvePointHeight);
							if (rPoint.Contains(pt)) {
								hi.Location = HitLocation.CurvePoint;
								hi.Key = key;
							}
						}

						// Handles are tested after the key point, so a handle overlapping its own
						// point wins. Next is tested after prev, so it wins when both overlap.
						if (hastwiddles) {
							Rectangle rLeft = new Rectangle(prevleft.X - CurveTensionPointWidth / 2, prevleft.Y - CurveTensionPointHeight / 2, CurveTensionPointWidth, CurveTensionPointHeight);
							if (rLeft.Contains(pt)) {
								hi.Location = HitLocation.CurvePrevTensionPoint;
								hi.Key = key;
							}
							Rectangle rRight = new Rectangle(prevright.X - CurveTensionPointWidth / 2, prevright.Y - CurveTensionPointHeight / 2, CurveTensionPointWidth, CurveTensionPointHeight);
							if (rRight.Contains(pt)) {
								hi.Location = HitLocation.CurveNextTensionPoint;
								hi.Key = key;
							}
						}
					}

					// The segment test runs only while nothing has been hit yet. The continue
					// statements move on to the next selected parameter.
					if (hi.Location == HitLocation.CurveBackground) {
						KeyframePoint kp;

						switch (info.Parameter.Type) {
							case ParamTypeEnum.Int:
							case ParamTypeEnum.Boolean:
							case ParamTypeEnum.Choice:
								kp = PointHitsBooleanChoiceIntCurve(rCenter, info.Parameter, pt);
								if (kp == null) {
									continue;
								}

								hi.Location = HitLocation.CurveSegment;
								hi.Key = kp;
								// Unlike selected-curve hits, none of these set hi.Parameter.
								// OnMouseDown's curve cases do not read it.
								continue;
							case ParamTypeEnum.Double:
								break;
							default:
								continue;
						}

						AutomationParameterDouble dinfo = (AutomationParameterDouble)info.Parameter;
						kp = PointHitsDoubleCurve(rCenter, dinfo, pt);

						if (kp != null) {
							hi.Location = HitLocation.CurveSegment;
							hi.Key = kp;
						}
					}
				}

				// Unselected curves are tested only when no selected curve produced a hit. The
				// loop covers every parameter and records the owning parameter so OnMouseDown can
				// select it. The last matching curve wins.
				if (hi.Location == HitLocation.CurveBackground) {
					// hit test for non selected curves
					foreach (ParamUIInfo info in AllParameters) {
						switch (info.Parameter.Type) {
							case ParamTypeEnum.Int:
							case ParamTypeEnum.Boolean:
							case ParamTypeEnum.Choice:
								KeyframePoint kp = PointHitsBooleanChoiceIntCurve(rCenter, info.Parameter, pt);
								if (kp != null) {
									hi.Location = HitLocation.UnselectedCurve;
									hi.Key = kp;
									hi.Parameter = info;
								}
								break;
							case ParamTypeEnum.Double:
								AutomationParameterDouble dinfo = (AutomationParameterDouble)info.Parameter;
								KeyframePoint dpoint = PointHitsDoubleCurve(rCenter, dinfo, pt);
								if (dpoint != null) {
									hi.Location = HitLocation.UnselectedCurve;
									hi.Key = dpoint;
									hi.Parameter = info;
								}
								break;
							default:
								break;
						}
					}
				}

				if (hi.Location == HitLocation.CurveBackground) {
					hi.TimeCode = SnapToFrames(hi.TimeCode);
				}
			}
			else if (TrackLeftRect.Contains(pt) && CurrentViewMode == ViewMode.AutomationLanes) {
				// hit in the parameter names area
				int paramindex = (pt.Y - TrackLeftRect.Top) / LaneHeight + vScrollBar1.Value;
				if (paramindex < AllParameters.Count) {
					hi.Location = HitLocation.ParameterHeader;
					hi.Parameter = AllParameters[paramindex];
					ParamUIInfo info = hi.Parameter;
					if (info.Parameter is AutomationParameterGroup) {
						// The header rectangle is computed for the visible row (index minus
						// scroll). A click inside its reveal button becomes GroupRevealButton
						// instead of a header hit.
						Rectangle rInfo = GetHeaderRect(info, paramindex - vScrollBar1.Value);
						Rectangle rReveal = GetRevealButtonRect(rInfo);
						if (rReveal.Contains(pt)) {
							hi.Location = HitLocation.GroupRevealButton;
						}
					}
				}
			}
            else if (TrackLeftRect.Contains(pt) && CurrentViewMode == ViewMode.Curves) {
                // hit in the parameter names area
                int paramindex = (pt.Y - TrackLeftRect.Top) / LaneHeight + vScrollBar2.Value;
                if (paramindex < AllParameters.Count) {
                    hi.Location = HitLocation.ParameterHeader;
                    hi.Parameter = AllParameters[paramindex];
                    ParamUIInfo info = hi.Parameter;
                    if (info.Parameter is AutomationParameterGroup) {
                        Rectangle rInfo = GetHeaderRect(info, paramindex - vScrollBar2.Value);
                        Rectangle rReveal = GetRevealButtonRect(rInfo);
                        if (rReveal.Contains(pt)) {
                            hi.Location = HitLocation.GroupRevealButton;
                        }
                    }
                }
            }
			else if (DividerRectHit.Contains(pt)) {
				// The divider is tested last, so it only wins where no other region contains the
				// point.
				hi.Location = HitLocation.Divider;
			}

			return hi;
		}

        /// <summary>
        /// Cancels an active keyframe drag by restoring each selected key's TimeCode from
        /// InitialTimeCode. OnMouseUp rebases InitialTimeCode after every committed move, so keys
        /// return to where the current drag began. Does nothing in any other drag mode.
        /// </summary>
        private void AbortKeyframeDrag() {
            if (DragMode == DraggingMode.Keyframes) {
                DragMode = DraggingMode.None;
                foreach (KeyframePoint key in SelectedKeyframes) {
                    key.TimeCode = key.InitialTimeCode;
                }

                AutomationInformation.UpdateKeyframeTiming();
                Invalidate();
            }
        }

		protected override void OnMouseDown(MouseEventArgs e) {
			HitInformation hi = PointToHitInformation(e.Location);

			// A right click cancels any keyframe drag. If it lands on an unselected keyframe or
			// curve point, that item becomes the only selection and the cursor jumps to it.
			// Returning early skips focus, DragStartPoint, UpdateContextMenu and base.OnMouseDown.
			if (e.Button == MouseButtons.Right) {
                if (DragMode == DraggingMode.Keyframes) {
                    AbortKeyframeDrag();
                }

                if (hi.Location == HitLocation.Keyframe && !SelectedKeyframes.Contains(hi.Key)) {
                    SelectedKeyframes.Clear();
                    SelectedKeyframes.Add(hi.Key);
                    DragStartKey = hi.Key;
                    CursorTimeCode = hi.Key.TimeCode;
                    DragCursorStart = CursorTimeCode;
                    Invalidate();
                    TriggerTimeCursorChanged();
                    TriggerKeyframeSelectionChanged();
                    TriggerParameterSelectionChanged();
                }

                if (hi.Location == HitLocation.CurvePoint && !SelectedCurvePoints.Contains(hi.Key)) {
                    SelectedCurvePoints.Clear();
                    SelectedCurvePoints.Add(hi.Key);
                    DragStartKey = hi.Key;
                    CursorTimeCode = hi.Key.TimeCode;
                    DragCursorStart = CursorTimeCode;
                    Invalidate();
                    TriggerTimeCursorChanged();
                    TriggerKeyframeSelectionChanged();
                    TriggerParameterSelectionChanged();
                }

				return;
			}

			switch (hi.Location) {
				case HitLocation.CursorGrip:
				case HitLocation.LanesBackground:
					// The cursor goes to the hit time: snapped for background, exact for the grip.
					// DragCursorStart records where the cursor drag began.
					SelectedKeyframes.Clear();
					CursorTimeCode = hi.TimeCode;
					DragMode = DraggingMode.Cursor;
					DragCursorStart = CursorTimeCode;
					Invalidate();
					TriggerTimeCursorChanged();
					TriggerKeyframeSelectionChanged();
					break;

				case HitLocation.Ruler:
					// A ruler press only arms the ruler drag. The cursor is not moved here.
					DragMode = DraggingMode.Ruler;
					break;

				case HitLocation.Keyframe:
					bool inselection = SelectedKeyframes.Contains(hi.Key);

					// Shift-click selects the keys between the previous anchor DragCursorStart and
					// this key's time. It starts no drag and leaves the anchor unchanged.
					if ((ModifierKeys & Keys.Shift) == Keys.Shift) {
						SelectedKeys.Clear();
						SelectKeyframesInRange(DragCursorStart, hi.Key.TimeCode);
					}
					else {
						// A plain click on an unselected key replaces the selection. A click on an
						// already selected key keeps the whole group so it can be dragged
						// together, and Ctrl adds to the selection.
						if ((ModifierKeys & Keys.Control) != Keys.Control && !inselection) {
							SelectedParameters.Clear();
							SelectedKeyframes.Clear();
						}

						if (!hi.Parameter.Parameter.Disabled) {
							SelectedParametersAdd(hi.Parameter);
						}

						LastClickedParam = hi.Parameter;

						if (!inselection && !hi.Key.Owner.Disabled) {
							SelectedKeyframes.Add(hi.Key);
						}

                        // The Start mode is pending. If the button is released without a drag,
                        // OnMouseUp narrows the selection to this key.
                        DragMode = DraggingMode.KeyframesStart;
                        DragStartKey = hi.Key;
                        DragCursorStart = hi.Key.TimeCode;
                    }

					Invalidate();
					TriggerKeyframeSelectionChanged();
					TriggerParameterSelectionChanged();
					break;

                case HitLocation.CurvePoint:
                    bool isPointKeySelected = SelectedCurvePoints.Contains(hi.Key);

                    if ((ModifierKeys & Keys.Shift) == Keys.Shift) {
                        SelectedKeys.Clear();
                        SelectKeyframesInRange(DragCursorStart, hi.Key.TimeCode);
                    }
                    else {
                        if (((ModifierKeys & Keys.Control) != Keys.Control && !isPointKeySelected)) {
                            SelectedCurvePoints.Clear();
                            SelectedNextCurveTensionPoints.Clear();
                            SelectedPrevCurveTensionPoints.Clear();
                        }

                        // A Ctrl-click on an already selected point leaves the selection
                        // unchanged. Any other click adds the point if it is not already selected
                        // and its owner is enabled.
                        if (((ModifierKeys & Keys.Control) != Keys.Control || !isPointKeySelected)) {
                            if (!hi.Key.Owner.Disabled && !isPointKeySelected) {
                                SelectedCurvePoints.Add(hi.Key);
                            }
                        }

                        DragMode = DraggingMode.CurvePointStart;
                        DragStartKey = hi.Key;
                        DragCursorStart = hi.Key.TimeCode;
                    }

                    Invalidate();
                    TriggerKeyframeSelectionChanged();
                    break;

                case HitLocation.CurveBackground:
                    SelectedCurvePoints.Clear();
                    // Clearing DragStartKey marks that the cursor drag is not anchored to a key.
                    DragStartKey = null;
                    CursorTimeCode = hi.TimeCode;
                    DragMode = DraggingMode.Cursor;
                    DragCursorStart = CursorTimeCode;
                    Invalidate();
                    TriggerTimeCursorChanged();
                    TriggerKeyframeSelectionChanged();
                    break;

                // A segment hit selects the segment's key and arms a point drag just like a point
                // click, but it does not move the cursor.
                case HitLocation.CurveSegment:
                    SelectedCurvePoints.Clear();
                    SelectedNextCurveTensionPoints.Clear();
                    SelectedPrevCurveTensionPoints.Clear();
                    SelectedCurvePoints.Add(hi.Key);
                    DragMode = DraggingMode.CurvePointStart;
                    DragStartKey = hi.Key;
                    Invalidate();
                    TriggerKeyframeSelectionChanged();
                    break;

                case HitLocation.CurveNextTensionPoint:
                    SelectedCurvePoints.Clear();
                    SelectedNextCurveTensionPoints.Clear();
                    SelectedPrevCurveTensionPoints.Clear();
                    // Selecting a tension handle clears every other point and handle, so only one
                    // handle is armed for dragging.
                    SelectedNextCurveTensionPoints.Add(hi.Key);
                    DragMode = DraggingMode.CurveNextTensionPointStart;
                    DragStartKey = hi.Key;
                    Invalidate();
                    TriggerKeyframeSelectionChanged();
                    break;

                case HitLocation.CurvePrevTensionPoint:
                    SelectedCurvePoints.Clear();
                    SelectedNextCurveTensionPoints.Clear();
                    SelectedPrevCurveTensionPoints.Clear();
                    SelectedPrevCurveTensionPoints.Add(hi.Key);
                    DragMode = DraggingMode.CurvePrevTensionPointStart;
                    DragStartKey = hi.Key;
                    Invalidate();
                    TriggerKeyframeSelectionChanged();
                    break;

                case HitLocation.UnselectedCurve:
                    // Clicking an unselected curve makes its parameter the only selected one and
                    // starts no drag.
                    SelectedParameters.Clear();
                    SelectedCurvePoints.Clear();
                    SelectedNextCurveTensionPoints.Clear();
                    SelectedPrevCurveTensionPoints.Clear();

                    if (!hi.Parameter.Parameter.Disabled) {
                        SelectedParameters.Add(hi.Parameter);
                    }

                    LastClickedParam = hi.Parameter;
                    Invalidate();
                    TriggerKeyframeSelectionChanged();
                    TriggerParameterSelectionChanged();
                    break;

                case HitLocation.Lane:
				case HitLocation.ParameterHeader:
					if (!hi.Parameter.Parameter.Disabled) {
						// With no modifier, the selection is replaced. With Shift, every enabled
						// parameter between the anchor and the clicked one is added, inclusive and
						// in either direction; for example, an anchor at index 5 and a click at 2
						// adds 2..5, and the anchor stays. With Ctrl alone, the parameter is
						// toggled.
						if ((ModifierKeys & (Keys.Shift | Keys.Control)) == 0) {
							SelectedParameters.Clear();
							SelectedKeyframes.Clear();
						}

						if ((ModifierKeys & Keys.Shift) == Keys.Shift && LastClickedParam != null && AllParameters.Contains(LastClickedParam)) {
							int index1 = AllParameters.IndexOf(hi.Parameter);
							int index2 = AllParameters.IndexOf(LastClickedParam);

							int left = index1 < index2 ? index1 : index2;
							int right = index1 < index2 ? index2 : index1;

							for (int n = left; n <= right; ++n) {
								if (!SelectedParameters.Contains(AllParameters[n]) && !AllParameters[n].Parameter.Disabled) {
									SelectedParameters.Add(AllParameters[n]);
								}
							}
						}
						else {
							if ((ModifierKeys & Keys.Control) != Keys.Control || !SelectedParameters.Contains(hi.Parameter)) {
								SelectedParameters.Add(hi.Parameter);
							}
							else {
								SelectedParameters.Remove(hi.Parameter);
							}

							LastClickedParam = hi.Parameter;
						}

						DragStartKey = null;

						// Only lane clicks move the cursor. Header clicks change the selection
						// only.
						if (hi.Location == HitLocation.Lane) {
							CursorTimeCode = hi.TimeCode;
							DragMode = DraggingMode.Cursor;
							DragCursorStart = CursorTimeCode;
							TriggerTimeCursorChanged();
						}


						Invalidate();
						TriggerKeyframeSelectionChanged();
						TriggerParameterSelectionChanged();
					}
					break;

				case HitLocation.GroupRevealButton:
					AutomationParameterGroup group = (AutomationParameterGroup)hi.Parameter.Parameter;
					group.Expanded = !group.Expanded;
					// The view is rebuilt so the group's child rows appear or disappear.
					UpdateView(true);
					break;

				case HitLocation.Divider:
					DragMode = DraggingMode.Divider;
					break;
			}

			// Taking focus routes keyboard input to the control after any non-right click.
			if (CanSelect) {
				Select();
				if (!ContainsFocus) {
					Focus();
				}
			}

			// Recorded for every press that reaches this point, which excludes right clicks.
			DragStartPoint = e.Location;

			UpdateContextMenu();

			base.OnMouseDown(e);
		}

		/// <summary>
		/// After a move, deletes every other keyframe of the same owner that sits at exactly the
		/// same time code and is not part of the moving list. Owners marked Subparameter are left
		/// alone. The decrements re-examine the same index as the list shrinks by one per deletion.
		/// </summary>
		private void SwallowPointsOver(KeyframePoint point, List<KeyframePoint> movelist) {
			if (point.Owner.Subparameter) {
				return;
			}

			int count = point.Owner.Keyframes.Count;
			for (int n = 0; n < count; ++n) {
				KeyframePoint kp = point.Owner.Keyframes[n];
				if (kp != point && !movelist.Contains(kp) && kp.TimeCode == point.TimeCode) {
					point.Owner.DeleteKeyframe(kp);
					--n;
					--count;
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			switch (DragMode) {
				case DraggingMode.KeyframesStart:
				case DraggingMode.CurvePointStart: {
					HitInformation hi = PointToHitInformation(e.Location);
					// Mouse down has already added the clicked key, so a plain left release
					// normally finds it in the selection and narrows the selection to that key.
					// This lets a press on one key of a group keep the group for dragging, while a
					// click without a drag ends with only that key selected.
					bool inselection = DragMode == DraggingMode.CurvePointStart ? SelectedCurvePoints.Contains(hi.Key) : SelectedKeyframes.Contains(hi.Key);

                    if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Shift) != Keys.Shift && (ModifierKeys & Keys.Control) != Keys.Control) {
                        if (inselection && DragMode == DraggingMode.CurvePointStart) {
                            // only select this point in the selection
                            SelectedCurvePoints.Clear();
                            SelectedNextCurveTensionPoints.Clear();
                            SelectedPrevCurveTensionPoints.Clear();
                            SelectedCurvePoints.Add(hi.Key);

                            DragStartKey = hi.Key;
                            DragCursorStart = hi.Key.TimeCode;

                            TriggerKeyframeSelectionChanged();
                        }
                        else if (inselection) {
							// only select this item in the selection
							SelectedParameters.Clear();
							SelectedKeyframes.Clear();

							if (!hi.Parameter.Parameter.Disabled) {
								SelectedParametersAdd(hi.Parameter);
							}

                            LastClickedParam = hi.Parameter;
                            SelectedKeyframes.Add(hi.Key);

                            DragMode = DraggingMode.KeyframesStart;
                            DragStartKey = hi.Key;
                            DragCursorStart = hi.Key.TimeCode;

                            TriggerKeyframeSelectionChanged();
							TriggerParameterSelectionChanged();
						}
					}

					// On release, the cursor jumps to the key the press started on.
					CursorTimeCode = DragStartKey.TimeCode;
					Invalidate();

					TriggerTimeCursorChanged();
					break;
				}

				case DraggingMode.Keyframes: {
					if (OnSelectionMoving != null) {
						OnSelectionMoving();
					}

					// Events are raised in a fixed order: OnSelectionMoving, then one copied-to or
					// moved-to event per key from InitialTimeCode to TimeCode, then
					// OnSelectionMoved.
					List<KeyframePoint> selection = ReduceMovementSelection();

					foreach (KeyframePoint key in selection) {
						if (DragIsCopy) {
							if (OnSelectionCopiedTo != null) {
								OnSelectionCopiedTo(this, key.Owner, key.InitialTimeCode, key.TimeCode);
							}
						}
						else {
							if (OnSelectionMovedTo != null) {
								OnSelectionMovedTo(this, key.Owner, key.InitialTimeCode, key.TimeCode);
							}
						}
					}

					if (OnSelectionMoved != null) {
						OnSelectionMoved();
					}

					// Kill any keyframes we moved over
					foreach (KeyframePoint key in selection) {
						SwallowPointsOver(key, selection);
					}

					// update the initial time code
					foreach (KeyframePoint key in SelectedKeyframes) {
						key.InitialTimeCode = key.TimeCode;
					}

					// The reduced selection is taken before UpdateKeyframes(true) and reapplied
					// afterwards through SmartSelection.
					List<KeyframePoint> reduced = ReducedSelectionForSmart();
					AutomationInformation.UpdateKeyframes(true);
					SmartSelection(reduced);

					break;
				}

				case DraggingMode.CurvePoint: {
					if (OnSelectionMoving != null) {
						OnSelectionMoving();
					}

					List<KeyframePoint> selection = ReduceMovementSelection();

					foreach (KeyframePoint key in selection) {
						// Each value is committed in its own form: booleans as 1 or 0, choices as
						// their option index, ints and doubles as stored.
						if (key is KeyframePointBoolean) {
							KeyframePointBoolean k = (KeyframePointBoolean)key;
							if (OnIntKeyframeCommitted != null) {
								OnIntKeyframeCommitted(this, key, key.TimeCode, k.Value ? 1 : 0);
							}
						}
						if (key is KeyframePointChoice) {
							KeyframePointChoice k = (KeyframePointChoice)key;
							if (OnIntKeyframeCommitted != null) {
								OnIntKeyframeCommitted(this, key, key.TimeCode, k.Value);
							}
						}
						if (key is KeyframePointInt) {
							KeyframePointInt k = (KeyframePointInt)key;
							if (OnIntKeyframeCommitted != null) {
								OnIntKeyframeCommitted(this, key, key.TimeCode, k.Value);
							}
						}
						if (key is KeyframePointDouble) {
							KeyframePointDouble k = (KeyframePointDouble)key;
							if (OnDoubleKeyframeCommitted != null) {
								OnDoubleKeyframeCommitted(this, key, key.TimeCode, k.Value);
							}
						}
					}

					if (OnSelectionMoved != null) {
						OnSelectionMoved();
					}

					// update the initial time code
					foreach (KeyframePoint key in SelectedCurvePoints) {
						key.InitialTimeCode = key.TimeCode;
					}

					AutomationInformation.UpdateKeyframes(true);
					break;
				}

                case DraggingMode.CurveNextTensionPoint: {
                    // Each selected handle is reported with its keyframe's index in the parameter
                    // that owns DragStartKey, plus its control time and value.
                    AutomationParameterDouble param = (AutomationParameterDouble)DragStartKey.Owner;
                    KeyframePointDouble keyframe = (KeyframePointDouble)DragStartKey;
                    foreach (KeyframePoint key in SelectedNextCurveTensionPoints) {
                        keyframe = (KeyframePointDouble)key;
                        if (OnDoubleTensionCommitted != null) {
                            OnDoubleTensionCommitted(this, param.VariableID, param.VariableSubIndex, KeyframeControlPointType.Next, param.Keyframes.IndexOf(keyframe), keyframe.ControlNextTime, keyframe.ControlNext);
                        }
                    }
                    break;
                }

                case DraggingMode.CurvePrevTensionPoint: {
                    AutomationParameterDouble param = (AutomationParameterDouble)DragStartKey.Owner;
                    KeyframePointDouble keyframe = (KeyframePointDouble)DragStartKey;
                    foreach (KeyframePoint key in SelectedPrevCurveTensionPoints) {
                        keyframe = (KeyframePointDouble)key;
                        if (OnDoubleTensionCommitted != null) {
                            OnDoubleTensionCommitted(this, param.VariableID, param.VariableSubIndex, KeyframeControlPointType.Prev, param.Keyframes.IndexOf(keyframe), keyframe.ControlPrevTime, keyframe.ControlPrev);
                        }
                    }
                    break;
                }
            }

			// Every release ends the drag state, including pending Start modes, hides the tip, and
			// clears the snap indicator.
			DragMode = DraggingMode.None;

			toolTip1.Hide(this);

			if (e.Button == MouseButtons.Right) {
				UpdateContextMenu();
			}
			ShowSnapIndicator = false;

			Invalidate();

			base.OnMouseUp(e);
		}

		/// <summary>
		/// Builds the hover text: the key time plus TimeCodeOffset, then the value on a second
		/// line. Doubles use "0.0###", so 2 gives "2.0" and 1.23456 gives "1.2346". Choices show
		/// the option text at the stored index. Types with no case here show the time only.
		/// </summary>
		private string GetTrackTipForKeyframe(KeyframePoint key) {
			string timeCode = FormatTimeCodeLocal(key.TimeCode + TimeCodeOffset);
			string valueString = null;

			switch (key.Owner.Type) {
			case ParamTypeEnum.Boolean:
				valueString = ((KeyframePointBoolean)key).Value ? OnText : OffText;
				break;
			case ParamTypeEnum.Choice:
				valueString = ((AutomationParameterChoice)key.Owner).Options[((KeyframePointChoice)key).Value];
				break;
			case ParamTypeEnum.Double:
				valueString = ((KeyframePointDouble)key).Value.ToString("0.0###");
				break;
			case ParamTypeEnum.Int:
				valueString = ((KeyframePointInt)key).Value.ToString();
				break;
            case ParamTypeEnum.RGB:
                valueString = ((KeyframePointColor)key).Value.GetString(false);
                break;
            case ParamTypeEnum.RGBA:
                valueString = ((KeyframePointColor)key).Value.GetString(true);
                break;
            case ParamTypeEnum.String:
                valueString = ((KeyframePointString)key).Value;
                if (valueString != null) {
                    AutomationParameterString p = (AutomationParameterString)key.Owner;
                    switch (p.SubType) {
                        case OFXParam.StringTypeEnum.RichTextFormat:
                            // Rich text is flattened by joining the text of every span of every
                            // line with no separators. If parsing throws, the raw RTF string is
                            // shown.
                            if (valueString.Trim().StartsWith("{\\rtf")) {
                                // convert rich text to plain text, for display in track tip
                                try {
                                    StringBuilder sb = new StringBuilder();
                                    Group rtfTree = RtfLibrary.ParseRtf(valueString);
                                    Block dom = TextFormat.TextFromRtf(rtfTree);
                                    foreach (Line l in dom.Lines) {
                                        foreach (Span s in l.Spans) {
                                            sb.Append(s.Text);
                                        }
                                    }
                                    valueString = sb.ToString();
                                } catch (Exception) {
                                    // ignore exception here
                                }
                            }
                            break;
                    }
                }
                break;
            default:
				valueString = null;
				break;
			}

			if (valueString != null) {
				return String.Format("{0}\n{1}", timeCode, valueString);
			}
			else {
				return String.Format("{0}", timeCode);
			}
		}

		private void UpdateToolTip(Point pt, KeyframePoint key) {
			// A zero delay selects the ToolTip.Show overload without a duration.
			UpdateToolTip(pt, key, 0);
		}

		private void UpdateToolTip(Point pt, KeyframePoint key, int delay) {
			// Throttles the tip: it is shown only when the pointer has moved since the last tip
			// and more than TipDelayTime milliseconds of TickCount have passed. It appears 16
			// pixels below the pointer, and a nonzero delay is passed to ToolTip.Show as its
			// display duration.
			if (pt != PrevTipLocation && Environment.TickCount > PrevTipShowTime + TipDelayTime) {
				Point loc = pt;
				loc.Offset(0, 16);

				if (delay != 0) {
					toolTip1.Show(GetTrackTipForKeyframe(key), this, loc, delay);
				}
				else {
					toolTip1.Show(GetTrackTipForKeyframe(key), this, loc);
				}

				PrevTipLocation = pt;
				PrevTipShowTime = Environment.TickCount;
			}
		}

		/// <summary>
		/// Returns true when pt1 lies outside a rectangle of SystemInformation.DragSize centred on
		/// pt2. With a 4x4 drag size and pt2 at (100,100), the rectangle covers x 98..101, so pt1
		/// at x 102 returns true.
		/// </summary>
		private bool MovedPastDragSlop(Point pt1, Point pt2) {
			Size sz = SystemInformation.DragSize;
			Rectangle rc = new Rectangle(pt2.X - sz.Width / 2, pt2.Y - sz.Height / 2, sz.Width, sz.Height);
			return !rc.Contains(pt1);
		}
	}
}
