/*
 * Hosts a vertical stack of search editor wrappers, with each new wrapper inserted at the top and
 * the older ones pushed down. m_alWrappers mirrors that stack newest-first, while Controls keeps
 * the order in which the wrappers were added. Editors are added by dragging a column header or
 * picker entry onto the panel, by the floating picker's AutoAdd event, by the defaults, or from
 * saved state. File drops go to the controller instead. Checked wrappers become search leaves
 * joined by a PredicateFactory, and the whole stack can be saved as per-editor state data,
 * optionally as BinaryFormatter bytes in Base64.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using log4net;
using Sony.RaldaVo.Controls;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// AdvancedSearchControl is the top-level UserControl for the application's search panel.It contains
	/// many AdvancedSearchEditorWrappers. AdvancedSearchEditorWrapper may host any user control
	/// derived from AdvancedSearchEditorBase, the encapsulated user control then determines the UI
	/// and search node type and parameters. 
	/// </summary>
	public class AdvancedSearchControl : SonyUserControl
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set to Point.Empty and never changed here, so every new wrapper lands at X 0 and at Y 0
		/// plus any scroll offset.
		/// </summary>
		private Point m_InsertPoint;
		/// <summary>
		/// Holds the wrappers newest first, so index 0 is the one drawn at the top; DeleteEditor
		/// relies on this order to shift the right neighbours.
		/// </summary>
		private ArrayList m_alWrappers;
		private EditorFactory m_EditorFactory;
		/// <summary>
		/// Created lazily by ShowEditorPicker, rebuilt once disposed, and disposed together with
		/// this control.
		/// </summary>
		private UIEditorPicker m_EditorPicker;
		private ILog m_log;
		/// <summary>
		/// Records that the picker was hidden only because the application lost activation, so the
		/// next activation can show it again.
		/// </summary>
		private bool m_ActivateHidePicker;

		/// <summary>
		/// Raised when a wrapper reports a change, or when a wrapper that was checked is deleted.
		/// </summary>
		public event EventHandler CheckedChanged;

		public AdvancedSearchControl()
		{
			m_log = LogManager.GetLogger(GetType());

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Additional functionality
			DragEnter += new DragEventHandler(AdvancedSearchControl_DragEnter);
			DragDrop += new DragEventHandler(AdvancedSearchControl_DragDrop);

			this.Paint += new PaintEventHandler(AdvancedSearchControl_Paint);

			m_InsertPoint = Point.Empty;
			m_alWrappers = new ArrayList();

			m_EditorFactory = new EditorFactory();

			m_EditorPicker = null;
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (m_EditorPicker != null)
				{
					m_EditorPicker.Dispose();
				}

				if (components != null) 
				{
					components.Dispose();
				}

			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AdvancedSearchControl));
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.AllowDrop = true;
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "AdvancedSearchControl";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
		}
		#endregion

		/// <summary>
		/// AdvancedSearchControl_DragEnter 
		/// </summary>
		private void AdvancedSearchControl_DragEnter(object sender, DragEventArgs e)
		{
			// Starting from None means any payload not matched below is refused.
			e.Effect = DragDropEffects.None;

			if (e.Data != null && e.Data.GetDataPresent(typeof(ValuePair)))
			{
				ValuePair pair = (ValuePair)e.Data.GetData(typeof(ValuePair));
				
				// The ValuePair's text tells a dragged column header from a picker entry, and its
				// B member carries the matching payload.
				if (pair.ToString().Equals("DNDColumnHeader"))
				{
					DNDColumnHeaderInfo info = (DNDColumnHeaderInfo) pair.B;
					
					if (m_EditorFactory.HasEditor(info.PropertyType))
					{
						e.Effect = DragDropEffects.All;
					}
				}
				else if (pair.ToString().Equals("DNDEditorPicker"))
				{
					PropertyType type = (PropertyType) pair.B;
					
					if (m_EditorFactory.HasEditor(type))
					{
						e.Effect = DragDropEffects.All;
					}
				}
			}
			else if (e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop)) 
			{
				// File drops are accepted without inspection; DragDrop passes them to the
				// controller.
				e.Effect = DragDropEffects.All;
			}
		}

		/// <summary>
		/// AdvancedSearchControl_DragDrop
		/// </summary>
		private void AdvancedSearchControl_DragDrop(object sender, DragEventArgs e)
		{
			// The same checks as in DragEnter are repeated, so only a payload with an editor
			// creates a wrapper.
			if (e.Data != null && e.Data.GetDataPresent(typeof(ValuePair)))
			{
				ValuePair pair = (ValuePair)e.Data.GetData(typeof(ValuePair));
				
				if (pair.ToString().Equals("DNDColumnHeader"))
				{
					DNDColumnHeaderInfo info = (DNDColumnHeaderInfo) pair.B;
					
					if (m_EditorFactory.HasEditor(info.PropertyType))
					{
						// A dropped editor starts unchecked and with no value.
						AddEditor(info.PropertyType, null, false);				
					}
				}
				else if (pair.ToString().Equals("DNDEditorPicker"))
				{
					PropertyType type = (PropertyType) pair.B;
					
					if (m_EditorFactory.HasEditor(type))
					{
						AddEditor(type, null, false);
					}
				}
			}
			else if (e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop)) 
			{
				MediaMgrController controller = MediaMgrController.GetInstance();
				controller.HandleFileDrop(e);
			}
		}


		/// <summary>
		/// DeleteEditor 
		/// </summary>
		private void DeleteEditor(UserControl corpse)
		{
    		// Only wrappers tracked in m_alWrappers are removed; any other control makes this a
    		// no-op. The cast further down assumes the control is an AdvancedSearchEditorWrapper.
    		int index = m_alWrappers.IndexOf(corpse); 

			if (index != -1) 
			{
				SuspendLayout();

				// Shift up the items below the one to be deleted
				for (int i = index + 1; i < m_alWrappers.Count; i++) 
				{
					Control control = (Control) m_alWrappers[i];
					control.Location = new Point(control.Location.X, (control.Location.Y - corpse.Height));
				}

				// Read before disposal, because it decides whether CheckedChanged must fire
				// afterwards.
				bool wasChecked = ((AdvancedSearchEditorWrapper)corpse).Checked;
				Controls.Remove(corpse);
				m_alWrappers.Remove(corpse);			
				
				corpse.Dispose();
				corpse = null;
				
				ResumeLayout();

				// the event is fired after resume layout to ensure that the new search
				// controls are sorted
				if (CheckedChanged != null && wasChecked)
				{
					CheckedChanged(this, EventArgs.Empty);			
				}
			}
		}

		/// <summary>
		/// SaveStateData 
		/// </summary>
		public AdvancedSearchControlState SaveStateData()
		{
			AdvancedSearchControlState state = new AdvancedSearchControlState();

			foreach (UserControl control in Controls)
			{
				// The exact type test skips any other child control and also any subclass of the
				// wrapper.
				if (control.GetType() == typeof(AdvancedSearchEditorWrapper))
				{
					AdvancedSearchEditorWrapper wrapper = (AdvancedSearchEditorWrapper)control;
					EditorStateData data = wrapper.GetStateData();
					state.EditorStateDataList.Add(data);
				}
			}

			return state;
		}

		/// <summary>
		/// RestoreStateData 
		/// </summary>
		public void RestoreStateData(AdvancedSearchControlState state)
		{
			// WM_SETREDRAW with 0 stops painting while every editor is torn down and rebuilt. The
			// finally block sends 1 again so drawing resumes even if an AddEditor call throws.
			SuspendLayout();

			// Turn off redraw
			NativeWin32.SendMessage(this.Handle, NativeWin32.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);

			try
			{
				// Delete all the existing editors
				DeleteAllEditors();

				// Add in all the new ones from the state data passed in
				foreach (EditorStateData data in state.EditorStateDataList)
				{
					// Controls lists wrappers in the order they were added, and each AddEditor
					// call puts its wrapper on top, so the last-saved editor ends up on top again.
					AddEditor(data);
				}
			}
			finally
			{
				// Resume drawing
				NativeWin32.SendMessage(this.Handle, NativeWin32.WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);

				ResumeLayout();
			}
		}

		/// <summary>
		/// SaveStateDataToBase64 
		/// </summary>
		public string SaveStateDataToBase64()
		{
			try 
			{
				AdvancedSearchControlState state = SaveStateData();
				BinaryFormatter b = new BinaryFormatter();
				
				using (MemoryStream mem = new MemoryStream()) 
				{
					b.Serialize(mem, state);

					byte[] bytes = mem.ToArray();
					string encoded = Convert.ToBase64String(bytes);
					return encoded;
				}
			}
			catch (Exception e)
			{
				m_log.Error("SaveStateDataToBase64 failed with exception.", e);
				// Failures are logged and reported to the caller as null rather than thrown.
				return null;
			}
		}

		/// <summary>
		/// RestoreStateDataFromBase64 
		/// </summary>
		public bool RestoreStateDataFromBase64(string base64)
		{
			try 
			{
				// Null or malformed Base64 throws here and lands in the general catch, where it is
				// logged and returns false.
				byte[] bytes = Convert.FromBase64String(base64);

				BinaryFormatter b = new BinaryFormatter();
				
				using (MemoryStream mem = new MemoryStream(bytes)) 
				{
					AdvancedSearchControlState state = (AdvancedSearchControlState)b.Deserialize(mem);
					RestoreStateData(state);
					return true;
				}
			}
			catch (System.Runtime.Serialization.SerializationException)
			{
				// We intentionally suppress the warning message 
				// so we can deal with the dataset version mismatches
				return false;
			}
			catch (Exception e)
			{
				m_log.Error("RestoreStateDataFromBase64 failed with exception.", e);
				return false;
			}
		}

		/// <summary>
		/// UncheckAllEditors 
		/// </summary>
		public void UncheckAllEditors()
		{
			foreach (UserControl control in Controls)
			{
				if (control.GetType() == typeof(AdvancedSearchEditorWrapper))
				{
					AdvancedSearchEditorWrapper wrapper = (AdvancedSearchEditorWrapper)control;
					wrapper.Checked = false;
				}
			}
		}

		/// <summary>
		/// DefaultEditors 
		/// </summary>
		public void DefaultEditors()
		{
			// The existing editors are cleared first, so if ItemManager is null the panel is
			// simply left empty.
			DeleteAllEditors();

			MediaMgrController controller = MediaMgrController.GetInstance();
			IItemMgr mgr = controller.ItemManager;

			if (mgr != null)
			{
				// Each branch adds three unchecked editors, and the last one added is drawn on
				// top.
				if (controller.IsVegas)
				{
					PropertyType pt = mgr.FindPropertyType(PropertyTypeEnum.HasImage);
					AddEditor(pt, null, false);
					pt = mgr.FindPropertyType(PropertyTypeEnum.HasVideo);
					AddEditor(pt, null, false);
					pt = mgr.FindPropertyType(PropertyTypeEnum.HasAudio);
					AddEditor(pt, null, false);
				}
				else
				{
				// now add three default editors
					PropertyType pt = mgr.FindPropertyType(PropertyTypeEnum.ACID_BeatCount);
					AddEditor(pt, null, false);
					pt = mgr.FindPropertyType(PropertyTypeEnum.ACID_Tempo);
					AddEditor(pt, null, false);
					pt = mgr.FindPropertyType(PropertyTypeEnum.ACID_Type);
					AddEditor(pt, null, false);
				}
			}
		}

		/// <summary>
		/// RefreshMediaLibrary 
		/// </summary>
		public void RefreshMediaLibrary()
		{			
			// do it in reverse
			int count = Controls.Count;

			// The loop runs backwards because DeleteEditor removes from Controls, and going
			// backwards keeps the indices still to be visited valid.
			for (int i = count - 1; i >= 0; i--)
			{
				UserControl control = Controls[i] as UserControl;

				// Any child implementing IEditor is asked, but DeleteEditor only removes wrappers
				// tracked in m_alWrappers.
				IEditor wrapper = control as IEditor;

				if (wrapper != null)
				{
					bool bFound = wrapper.RefreshMediaLibrary();

					// A false result from the editor's own refresh removes that editor from the
					// panel.
					if (bFound == false)
					{
						DeleteEditor(control);
					}
				}
			}
		}

		/// <summary>
		/// DeleteAllEditors 
		/// </summary>
		public void DeleteAllEditors()
		{
			// do it in reverse
			int count = Controls.Count;

			// The loop runs backwards for the same reason as in RefreshMediaLibrary.
			for (int i = count - 1; i >= 0; i--) 
			{
				Control control = Controls[i];

				if (control.GetType() == typeof(AdvancedSearchEditorWrapper)) 
				{
					DeleteEditor((UserControl) control);
				}
			}
		}

		/// <summary>
		/// AddEditor 
		/// </summary>
		private void AddEditor(AdvancedSearchEditorWrapper myWrapper)
		{
			SuspendLayout();

			// When the panel is scrolled, AutoScroll gives children negative Top values. Adding
			// the first wrapper's Top places the new one at the content origin. Example: scrolled
			// down 50 px, the first Top is -50, so the new wrapper goes to Y -50.
			int offset = 0;

			if (m_alWrappers.Count > 0)
			{
				AdvancedSearchEditorWrapper firstWrapper =
					(AdvancedSearchEditorWrapper) m_alWrappers[0];

				if (firstWrapper.Top < 0)
				{
					offset = firstWrapper.Top;
				}
			}

			myWrapper.Location = new Point(m_InsertPoint.X, m_InsertPoint.Y + offset);
			myWrapper.BackColor = this.BackColor;
			// The wrapper keeps its own height but spans the client width, and the anchor keeps it
			// stretched when the panel resizes.
			myWrapper.Size = new Size(ClientRectangle.Width, myWrapper.Height);
			myWrapper.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);

			myWrapper.Changed += new ChangedEventHandler(myWrapper_CheckedChanged);
			myWrapper.Delete += new EventHandler(myWrapper_Delete);

			// Shift down the previously added items above the one about to be inserted.
			foreach (AdvancedSearchEditorWrapper wrapper in m_alWrappers)
			{
				wrapper.Location = new Point(wrapper.Location.X, wrapper.Location.Y + myWrapper.Height);
			}

			Controls.Add(myWrapper);
			// Inserting at 0 keeps m_alWrappers newest first, matching the on-screen order.
			m_alWrappers.Insert(0, myWrapper);

			ResumeLayout();

			// This is a bad-boy line. For testing purposes, when you toggle the search panel user
			// controls that have more than three wrappers in them do not scroll into view 
			// and appear to be missing.
			ScrollControlIntoView(myWrapper);
		}

		public void AddStaticEditor(string label, SearchNode searchNode, bool isChecked)
		{
			// This wrapper is built from a label and a ready-made search node rather than from a
			// property type.
			AdvancedSearchEditorWrapper myWrapper = new AdvancedSearchEditorWrapper(m_EditorFactory, label, searchNode);
			myWrapper.Checked = isChecked;
			AddEditor(myWrapper);
		}

		/// <summary>
		/// AddEditor 
		/// </summary>
		public void AddEditor(PropertyType pt, object currentValue, bool isChecked)
		{
			AdvancedSearchEditorWrapper myWrapper = new AdvancedSearchEditorWrapper(m_EditorFactory, pt, currentValue);
			myWrapper.Checked = isChecked;
			AddEditor(myWrapper);
		}

		/// <summary>
		/// AddEditor 
		/// </summary>
		public void AddEditor(object stateData)
		{
			// The wrapper is rebuilt from one EditorStateData entry, as produced by SaveStateData.
			// No Checked value is set here.
			AdvancedSearchEditorWrapper myWrapper = new AdvancedSearchEditorWrapper(m_EditorFactory, stateData);
			AddEditor(myWrapper);
		}

		/// <summary>
		/// ShowEditorPicker 
		/// </summary>
		public void ShowEditorPicker()
		{
			// A picker closed by the user is disposed, so it is rebuilt rather than reshown.
			if (m_EditorPicker == null || m_EditorPicker.IsDisposed)
			{
				ArrayList picks = new ArrayList();
				// Only property types that the factory can build an editor for are offered in the
				// picker.
				ICollection pts = MediaMgrController.GetInstance().ItemManager.FindAllPropertyTypes();

				foreach (PropertyType pt in pts)
				{
					if (m_EditorFactory.HasEditor(pt))
					{
						picks.Add(pt);
					}
				}

				m_EditorPicker = new UIEditorPicker(picks);
				m_EditorPicker.AutoAdd += new EditorPickerAutoAddHandler(m_EditorPicker_AutoAdd);

				m_EditorPicker.Show();
			}
			else
			{
				if (m_EditorPicker.Visible == false)
				{
					m_EditorPicker.Show();
				}
			}
		}

		/// <summary>
		/// HideEditorPicker 
		/// </summary>
		public void HideEditorPicker()
		{
			if (m_EditorPicker != null)
			{
				if (m_EditorPicker.Visible)
				{
					m_EditorPicker.Hide();
				}
			}
		}

		/// <summary>
		/// ApplicationActivate 
		/// </summary>
		public void ApplicationActivate(bool hasActivated)
		{
			if (m_EditorPicker != null)
			{
				// Losing activation while the picker is visible hides it and sets the flag; a
				// later call with the flag set shows it again and clears the flag.
				if (!hasActivated && m_EditorPicker.Visible)
				{
					HideEditorPicker();
					m_ActivateHidePicker = true;
				}
				else
				{
					if (m_ActivateHidePicker == true)
					{
						ShowEditorPicker();
						m_ActivateHidePicker = false;
					}
				}
			}
		}

		/// <summary>
		/// BuildAdvancedSearchNode 
		/// </summary>
		public SearchNode BuildAdvancedSearchNode(LinkOperator op, out bool stopSearch)
		{
			// The same link operator is passed to every leaf added to the factory.
			stopSearch = false;
			
			PredicateFactory factory = new PredicateFactory();
			
			foreach (UserControl control in Controls)
			{
				if (control.GetType() == typeof(AdvancedSearchEditorWrapper))
				{
					AdvancedSearchEditorWrapper wrapper = (AdvancedSearchEditorWrapper) control;

					if (wrapper.Checked)
					{
						SearchNode searchNode = wrapper.CreateSearchNode();

						// A null node means that wrapper's node creation was canceled. The search
						// is flagged to stop, but the remaining wrappers are still visited.
						if (searchNode != null)
						{
							factory.AddLeaf(searchNode, op);
						}
						else
						{
							// canceled
							stopSearch = true;
						}
					}
				}
			}
			return factory.Root;
		}

		private void AdvancedSearchControl_Paint(object sender, PaintEventArgs e)
		{
		}

		/// <summary>
		/// Any Changed event from a wrapper is passed on as CheckedChanged, whatever changed.
		/// </summary>
		private void myWrapper_CheckedChanged(object sender, 
			ChangedEventArgs e)
		{			
			if (CheckedChanged != null)
			{
				CheckedChanged(this, EventArgs.Empty);			
			}
		}

		private void myWrapper_Delete(object sender, EventArgs e)
		{
			// The sender is the wrapper that asked to be removed.
			DeleteEditor((UserControl) sender);
		}

		private void m_EditorPicker_AutoAdd(object sender, 
			EditorPickerAutoAddEventArgs e)
		{
			PropertyType type = e.PropertyTypeToAdd;
			
			// Checked again because the picker's list was built earlier and the event carries only
			// a type.
			if (m_EditorFactory.HasEditor(type))
			{
				AddEditor(type, null, false);
			}
		}
	}

	/// <summary>
	/// AdvancedSearchControlState 
	/// </summary>
	[Serializable]
	public class AdvancedSearchControlState
	{
		/// <summary>
		/// Holds one EditorStateData per wrapper, in Controls order, as filled by SaveStateData.
		/// </summary>
		public IList EditorStateDataList
		{
			get 
			{
				return m_editors;
			}

			set 
			{
				m_editors = value;
			}
		}
		/// <summary>
		/// Starting as an empty ArrayList means a new state serializes and restores as no editors.
		/// The class is Serializable so that BinaryFormatter can write it.
		/// </summary>
		private IList m_editors = new ArrayList();
	}
}
