/*
 * Shows a tag palette as a grid of toggle buttons in panel1, where each button's Tag holds the
 * PropertyType it stands for, or null when the slot is empty. SetupButtonGrid builds one button
 * per palette GUID, and panel1_Layout places them in the palette's rows and columns. Pressing a
 * button disables any button whose tag is a child of it, then raises Changed. The host can then
 * call GenerateSearchNode, which turns the pressed buttons into a query. The right-click menu
 * assigns, clears, edits or deletes, and assignments are saved back to the palette by button
 * position. TagTree must be set before any button is pressed, because the child checks go through
 * that tree control.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Sony.RaldaVo.Controls;
using Sony.RaldaVo.Kernel;


namespace Sony.RaldaVo.MediaMgr.UI
{
  /// <summary>
  /// Summary description for UIPalette.
  /// </summary>
  public class UIPaletteControl : System.Windows.Forms.UserControl
  {
    /// <summary>
    /// Raised by QueryDatabase once per user-driven button change, after child buttons have been
    /// updated, so the host can rebuild its query.
    /// </summary>
    public event EventHandler Changed;
    /// <summary>
    /// Raised from the Delete menu item; this control deletes nothing itself and leaves removal to
    /// whoever handles the event.
    /// </summary>
    public event EventHandler RequestDeleteCurrentPalette;

    /// <summary>
    /// The palette on screen, or null after MushroomGrid. SetupButtonGrid compares it by reference
    /// to choose between revalidating and rebuilding, and panel1_Layout lays out nothing while it
    /// is null.
    /// </summary>
    TagPalette m_currentPalette = null;
    /// <summary>
    /// Reentrancy count used by paletteButton_Changed. It is nonzero while FixUpChildren changes
    /// other buttons' states, so any Changed events those changes raise are ignored.
    /// </summary>
    int m_ignoreCheckEvents = 0;
    MediaMgrController m_Controller;
    /// <summary>
    /// Used by IsChildProperty; if it is still null when a button is pressed or synced, the call
    /// throws a NullReferenceException.
    /// </summary>
    UITagTreeControl m_UITagTreeControl = null;

    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.ContextMenu contextMenu1;
    private System.Windows.Forms.MenuItem menuItem1;
    private System.Windows.Forms.MenuItem menuItem2;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    private System.Windows.Forms.MenuItem menuItem3;
    private System.Windows.Forms.MenuItem menuItemDelete;
    private System.Windows.Forms.MenuItem menuItemEdit;
    /// <summary>
    /// Text shown on an empty slot, loaded once in the constructor.
    /// </summary>
    string m_clearedText;

    /// <summary>
    /// Button that was under the cursor when the context menu opened; the menu handlers act on this
    /// button.
    /// </summary>
    Sony.RaldaVo.Controls.Button m_ContextButton;

    public UIPaletteControl()
    {
      InitializeComponent();
      // The layout handler is wired here rather than in designer code, and it keeps the buttons
      // arranged as a grid whenever panel1 resizes.
      this.panel1.Layout += new LayoutEventHandler(panel1_Layout);
      m_ignoreCheckEvents = 0;
      m_clearedText = ResourceFactory.ZZT("MCRB","--");

      // In designer mode the controller is never fetched and m_Controller stays null, so
      // controller-dependent paths only work at run time.
      if( true == MediaMgrController.NotInVisualStudioDesignMode  )
      {
        m_Controller = MediaMgrController.GetInstance();
        m_Controller.MediaLibraryOpening += new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);
        m_Controller.MediaLibraryRefresh += new MediaMgrController.MediaLibraryRefreshHandler(m_Controller_MediaLibraryRefresh);
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        // Same test as in the constructor, so the handlers are only unhooked when they were
        // hooked.
        if( true == MediaMgrController.NotInVisualStudioDesignMode  )
        {
          m_Controller.MediaLibraryOpening -= new MediaMgrController.MediaLibraryOpeningHandler(m_Controller_MediaLibraryOpening);
          m_Controller.MediaLibraryRefresh -= new MediaMgrController.MediaLibraryRefreshHandler(m_Controller_MediaLibraryRefresh);
          // unwire context menu events
          this.menuItem1.Click -= new EventHandler(menuItem1_Click);
          this.menuItem2.Click -= new EventHandler(menuItem2_Click);
          this.menuItemDelete.Click -= new EventHandler(menuItemDelete_Click);
          this.menuItemEdit.Click -= new EventHandler(menuItemEdit_Click);
          // contextMenu1 is never added to components, so it has to be disposed here explicitly.
          this.contextMenu1.Dispose();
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
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIPaletteControl));
      this.panel1 = new System.Windows.Forms.Panel();
      this.contextMenu1 = new System.Windows.Forms.ContextMenu();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.menuItem2 = new System.Windows.Forms.MenuItem();
      this.menuItem3 = new System.Windows.Forms.MenuItem();
      this.menuItemEdit = new System.Windows.Forms.MenuItem();
      this.menuItemDelete = new System.Windows.Forms.MenuItem();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.AccessibleDescription = ((string)(resources.GetObject("panel1.AccessibleDescription")));
      this.panel1.AccessibleName = ((string)(resources.GetObject("panel1.AccessibleName")));
      this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panel1.Anchor")));
      this.panel1.AutoScroll = ((bool)(resources.GetObject("panel1.AutoScroll")));
      this.panel1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panel1.AutoScrollMargin")));
      this.panel1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panel1.AutoScrollMinSize")));
      this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
      this.panel1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panel1.Dock")));
      this.panel1.Enabled = ((bool)(resources.GetObject("panel1.Enabled")));
      this.panel1.Font = ((System.Drawing.Font)(resources.GetObject("panel1.Font")));
      this.panel1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panel1.ImeMode")));
      this.panel1.Location = ((System.Drawing.Point)(resources.GetObject("panel1.Location")));
      this.panel1.Name = "panel1";
      this.panel1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panel1.RightToLeft")));
      this.panel1.Size = ((System.Drawing.Size)(resources.GetObject("panel1.Size")));
      this.panel1.TabIndex = ((int)(resources.GetObject("panel1.TabIndex")));
      this.panel1.Text = resources.GetString("panel1.Text");
      this.panel1.Visible = ((bool)(resources.GetObject("panel1.Visible")));
      // 
      // contextMenu1
      // 
      this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                 this.menuItem1,
                                                                                 this.menuItem2,
                                                                                 this.menuItem3,
                                                                                 this.menuItemEdit,
                                                                                 this.menuItemDelete});
      this.contextMenu1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("contextMenu1.RightToLeft")));
      // 
      // menuItem1
      // 
      this.menuItem1.Enabled = ((bool)(resources.GetObject("menuItem1.Enabled")));
      this.menuItem1.Index = 0;
      this.menuItem1.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem1.Shortcut")));
      this.menuItem1.ShowShortcut = ((bool)(resources.GetObject("menuItem1.ShowShortcut")));
      this.menuItem1.Text = resources.GetString("menuItem1.Text");
      this.menuItem1.Visible = ((bool)(resources.GetObject("menuItem1.Visible")));
      this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
      // 
      // menuItem2
      // 
      this.menuItem2.Enabled = ((bool)(resources.GetObject("menuItem2.Enabled")));
      this.menuItem2.Index = 1;
      this.menuItem2.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem2.Shortcut")));
      this.menuItem2.ShowShortcut = ((bool)(resources.GetObject("menuItem2.ShowShortcut")));
      this.menuItem2.Text = resources.GetString("menuItem2.Text");
      this.menuItem2.Visible = ((bool)(resources.GetObject("menuItem2.Visible")));
      this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
      // 
      // menuItem3
      // 
      this.menuItem3.Enabled = ((bool)(resources.GetObject("menuItem3.Enabled")));
      this.menuItem3.Index = 2;
      this.menuItem3.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem3.Shortcut")));
      this.menuItem3.ShowShortcut = ((bool)(resources.GetObject("menuItem3.ShowShortcut")));
      this.menuItem3.Text = resources.GetString("menuItem3.Text");
      this.menuItem3.Visible = ((bool)(resources.GetObject("menuItem3.Visible")));
      // 
      // menuItemEdit
      // 
      this.menuItemEdit.Enabled = ((bool)(resources.GetObject("menuItemEdit.Enabled")));
      this.menuItemEdit.Index = 3;
      this.menuItemEdit.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemEdit.Shortcut")));
      this.menuItemEdit.ShowShortcut = ((bool)(resources.GetObject("menuItemEdit.ShowShortcut")));
      this.menuItemEdit.Text = resources.GetString("menuItemEdit.Text");
      this.menuItemEdit.Visible = ((bool)(resources.GetObject("menuItemEdit.Visible")));
      this.menuItemEdit.Click += new System.EventHandler(this.menuItemEdit_Click);
      // 
      // menuItemDelete
      // 
      this.menuItemDelete.Enabled = ((bool)(resources.GetObject("menuItemDelete.Enabled")));
      this.menuItemDelete.Index = 4;
      this.menuItemDelete.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemDelete.Shortcut")));
      this.menuItemDelete.ShowShortcut = ((bool)(resources.GetObject("menuItemDelete.ShowShortcut")));
      this.menuItemDelete.Text = resources.GetString("menuItemDelete.Text");
      this.menuItemDelete.Visible = ((bool)(resources.GetObject("menuItemDelete.Visible")));
      this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
      // 
      // UIPaletteControl
      // 
      this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
      this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
      this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
      this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
      this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
      this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
      this.Controls.Add(this.panel1);
      this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
      this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
      this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
      this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
      this.Name = "UIPaletteControl";
      this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
      this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
      this.ResumeLayout(false);

    }
    #endregion


    protected override void WndProc(ref Message m)
    {
      switch( m.Msg )
      {
        // The comment names this as the context menu request; the point is handled here and never
        // reaches the base handling.
        case 0x7B: // context menu request
          // LParam packs the screen point: the low 16 bits are x and the high 16 bits are y.
          int lparam = m.LParam.ToInt32();
          // Shifting left then right sign-extends the low word, so negative coordinates survive.
          // For example, lparam 0x0032FFF6 gives x = -10 and y = 50.
          short x = (short)((lparam << 16)>>16); 
          short y = (short)(lparam >> 16);
          Point pt = new Point(x, y);
          DoContextMenu(pt);
          break;
        default:
          base.WndProc (ref m);
          break;
      }
    }

    /// <summary>
    /// Write-only; the caller supplies the tree control that IsChildProperty delegates to.
    /// </summary>
    public UITagTreeControl TagTree
    {
      set
      {
        this.m_UITagTreeControl = (UITagTreeControl)value;
      }
    }
    /// <summary>
    /// Depth-first search below currentTreeNode that tests each child before descending into it and
    /// returns the first match. The starting node itself is never compared, and the result is null
    /// when nothing matches.
    /// </summary>
    TagTreeNode FindTreeNodeForPTRecursively(TagTreeNode currentTreeNode, PropertyType pt)
    {
      TagTreeNode ptCandidate = null;
      foreach (TagTreeNode child in currentTreeNode.Nodes )
      {
        if( child.PropertyType.Equals( pt ) )
        {
          ptCandidate = child;
          break;
        }
        ptCandidate = FindTreeNodeForPTRecursively( child, pt );
        if( ptCandidate != null )
        {
          break;
        }
      }
      return ptCandidate;
    }

    /// <summary>
    /// Rewrites the palette's GUID list by position. The index i advances for every button, empty
    /// ones included, so slots stay aligned; non-button controls are skipped. For example, buttons
    /// [A, empty, B] store [A.GUID, Empty, B.GUID].
    /// </summary>
    private void SaveTagPalette(TagPalette tp)
    {
      tp.TagGuids.Clear();
      tp.FillWithEmptyGuids();
      int i = 0;
      foreach( Control ctl in this.panel1.Controls )
      {
        Sony.RaldaVo.Controls.Button button = ctl as Sony.RaldaVo.Controls.Button;
        if( null != button  )
        {
          if( null != button.Tag )
          {
            PropertyType pt = (PropertyType)button.Tag;
            tp.TagGuids[i] = pt.GUID;
          }
          i++;
        }
      }
      // Persists through the item manager on every assign and clear, so the stored palette follows
      // the buttons immediately.
      m_Controller.ItemManager.SaveTagPalette(tp);
    }

    /// <summary>
    /// Adds a HasTag leaf for this node and then, recursively, for every descendant, linking each
    /// one with OR into the given factory.
    /// </summary>
    private void AddChildrenAsOR(PredicateFactory predicateFactory, TagTreeNode childNode )
    {
      PropertyType pt = childNode.PropertyType;

      PropertyLeafNode ptLeafNode = new PropertyLeafNode();
      ptLeafNode.PropertyType = pt;
      ptLeafNode.Operator = Operator.HasTag;
      ptLeafNode.PropertyValue = null;

      predicateFactory.AddLeaf(ptLeafNode, LinkOperator.OR );

      foreach( TagTreeNode child in childNode.Nodes )
      {
        AddChildrenAsOR(predicateFactory, child);
      }
    }

    /// <summary>
    /// Tags already placed on enabled buttons are handed to the picker. On OK the chosen type is
    /// assigned to the button and the button is set to Up. The palette is saved whether or not the
    /// dialog was confirmed.
    /// </summary>
    private void DoTagChooser(Sony.RaldaVo.Controls.Button paletteButton)
    {
      ArrayList alUserControlPropTypes = new ArrayList();
      foreach( Control ctl in this.panel1.Controls )
      {
        Sony.RaldaVo.Controls.Button button = ctl as Sony.RaldaVo.Controls.Button;
        if( null != button  )
        {
          if( true == button.Enabled )
          {
            if (null != button.Tag)
            {
              alUserControlPropTypes.Add(button.Tag);
            }
          }
        }
      }

      using( UITreePicker chooserDialog = new UITreePicker(m_Controller, m_Controller.RootTagNode, alUserControlPropTypes, false, TagOperation.Add))
      {
        chooserDialog.Location = System.Windows.Forms.Cursor.Position;
        if( System.Windows.Forms.DialogResult.OK == chooserDialog.ShowDialog() )
        {
          PropertyType pt = chooserDialog.SelectedPropertyType;
          paletteButton.Text = pt.DisplayName;
          paletteButton.Tag  = pt;
          paletteButton.State = Sony.RaldaVo.Controls.Button.ButtonStateEnum.Up;
        }
      }
      SaveTagPalette(m_currentPalette);
    }

    /// <summary>
    /// Hit-tests the screen point against each panel control's screen rectangle. The exact type
    /// comparison means a subclass of Button does not count as a hit. When the point is not over a
    /// button, no menu is shown.
    /// </summary>
    private void DoContextMenu( Point pt )
    {
      bool hit = false;
      // Determine if the mouse is in one of our controls. 
      foreach(Control ctl in this.panel1.Controls )
      {
        Rectangle rcScreen = ctl.RectangleToScreen(ctl.ClientRectangle);
        if( rcScreen.Contains(pt) && ctl.GetType() == typeof(Sony.RaldaVo.Controls.Button))
        {
          // We are over the control. So we should do the context menu.
          hit = true;
          m_ContextButton = (Sony.RaldaVo.Controls.Button)ctl;
          // Assign is offered for Down, Up and Empty buttons, and Clear only for Down and Up. A
          // DownDisabled button, covered by a pressed parent, gets neither.
          this.menuItem1.Enabled = (m_ContextButton.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.Down)||
                                   (m_ContextButton.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.Up  )||
                                   (m_ContextButton.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.Empty);
          this.menuItem2.Enabled = (m_ContextButton.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.Down)||
                                   (m_ContextButton.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.Up  );
          break;
        }
      }
      if( true == hit )
      {
        this.contextMenu1.Show(m_ContextButton, m_ContextButton.PointToClient(pt));
      }
    }


    /// <summary>
    /// Only raises Changed; the query itself is built by whoever handles the event.
    /// </summary>
    private void QueryDatabase()
    {
      if( null != this.Changed )
      {
        this.Changed(this, EventArgs.Empty);
      }
    }

    public void InitializeForDatabase()
    {
      MushroomGrid();
    }


    /// <summary>
    /// Replaces the grid with a single centred label and sets m_currentPalette to null, so
    /// panel1_Layout does nothing and the next SetupButtonGrid always rebuilds.
    /// </summary>
    void MushroomGrid()
    {
      this.m_currentPalette = null;
      this.panel1.SuspendLayout();
      this.panel1.Controls.Clear();
      ResourceFactory rf = ResourceFactory.GetInstance();
      Label label = new Label();
      label.TextAlign = ContentAlignment.MiddleCenter;
      label.Dock = DockStyle.Fill;
      label.Text = rf.GetString("paletteNoneAvail");
      this.panel1.Controls.Add(label);
      this.panel1.ResumeLayout(true);
    }

    /// <summary>
    /// True when ptChild lies under any property type in the list, according to the tag tree
    /// control.
    /// </summary>
    bool IsPropertyTypeChildOf(PropertyType ptChild, ArrayList alTopLevelPressedPTs)
    {
      foreach(PropertyType ptParent in alTopLevelPressedPTs)
      {
        if( IsChildProperty(ptParent, ptChild) )
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Works in place on tp: any non-empty GUID with no matching user-defined property type is
    /// replaced by Guid.Empty, so a deleted tag becomes an empty slot.
    /// </summary>
    void ValidatePaletteGuidsExist(TagPalette tp)
    {
      for(int i=0; i<tp.TagGuids.Count; ++i)
      {
        Guid guid = (Guid)tp.TagGuids[i];
        if( guid != Guid.Empty )
        {
          PropertyType pt = m_Controller.ItemManager.FindUserDefinedPropertyType(guid);
          if( null == pt )
          {
            tp.TagGuids[i] = Guid.Empty;
          }
        }
      }
    }

    /// <summary>
    /// Reconciles existing buttons with the palette without rebuilding them, so pressed states
    /// survive. The first pass empties any button whose tag's GUID is no longer listed in the
    /// palette.
    /// </summary>
    void ValidateUIIsKosher(TagPalette tp)
    {     
      foreach( Control ctl in this.panel1.Controls )
      {
        Sony.RaldaVo.Controls.Button button = ctl as Sony.RaldaVo.Controls.Button;
        if( null != button  )
        {
          if( true == button.Enabled )
          {
            // Clear buttons whose tag is no longer in the palette.
            if(null != button.Tag)
            {
              PropertyType pt = (PropertyType)button.Tag;
              bool foundIt = false;
              foreach(Guid guid in tp.TagGuids)
              {
                if( guid == pt.GUID )
                {
                  foundIt = true;
                  break;
                }
              }

              if( false == foundIt )
              {
                button.Tag       = null;
                button.Text      = m_clearedText;
                button.State = Sony.RaldaVo.Controls.Button.ButtonStateEnum.Empty;
              }
            }
          }
        }
      }

      // The second pass collects the tags of every button that is Down or DownDisabled; these are
      // treated as the parents for the pass that follows.
      ArrayList alTopLevelPressedPTs = new ArrayList();
      foreach( Control ctl in this.panel1.Controls )
      {
        Sony.RaldaVo.Controls.Button button = ctl as Sony.RaldaVo.Controls.Button;
        if( null != button  )
        {
          if( true == button.Enabled )
          {
            if (null != button.Tag)
            {
              if (button.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.Down || button.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.DownDisabled)
              {
                alTopLevelPressedPTs.Add(button.Tag);
              }
            } 
          }
        }
      }
      // The third pass recomputes states: a DownDisabled button stays disabled only while some
      // collected tag is its parent, otherwise it becomes Down again. Any other button becomes
      // DownDisabled when it falls under a collected tag.
      foreach( Control ctl in this.panel1.Controls )
      {
        Sony.RaldaVo.Controls.Button button = ctl as Sony.RaldaVo.Controls.Button;
        if( null != button  )
        {
          if( true == button.Enabled )
          {
            if (null != button.Tag)
            {
              if( button.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.DownDisabled )
              {
                PropertyType pt = (PropertyType)button.Tag;
                if( IsPropertyTypeChildOf(pt, alTopLevelPressedPTs) )
                {
                  button.State = Sony.RaldaVo.Controls.Button.ButtonStateEnum.DownDisabled;
                }
                else
                {
                  button.State = Sony.RaldaVo.Controls.Button.ButtonStateEnum.Down;
                }
              }
              else
              {
                PropertyType pt = (PropertyType)button.Tag;
                if( IsPropertyTypeChildOf(pt, alTopLevelPressedPTs) )
                {
                  button.State = Sony.RaldaVo.Controls.Button.ButtonStateEnum.DownDisabled;
                }
              }
            } 
          }
        }
      }
      // The final pass refreshes labels from DisplayName, so renamed tags show their current
      // names.
      foreach( Control ctl in this.panel1.Controls )
      {
        Sony.RaldaVo.Controls.Button button = ctl as Sony.RaldaVo.Controls.Button;
        if( null != button  )
        {
          if( true == button.Enabled )
          {
            // Do UI Logic. Display Correct Text for Button.
            if(null != button.Tag)
            {
              PropertyType pt = (PropertyType)button.Tag;
              button.Text      = pt.DisplayName;
            }
          }
        }
      }
    }

    /// <summary>
    /// Showing the same palette instance again only revalidates it, which keeps pressed states. A
    /// different palette discards all buttons and creates one per GUID, all starting Up or Empty.
    /// </summary>
    void SetupButtonGrid(TagPalette tp)
    {
      if( m_currentPalette == tp )
      {
        ValidatePaletteGuidsExist(tp);
        ValidateUIIsKosher(tp);
        return;
      }

      ValidatePaletteGuidsExist(tp);
      this.m_currentPalette = tp;
      this.panel1.SuspendLayout();
      this.panel1.Controls.Clear();
      IList guids = tp.TagGuids;
      foreach( Guid guid in guids )
      {
        PropertyType pt = m_Controller.ItemManager.FindUserDefinedPropertyType(guid);
        Sony.RaldaVo.Controls.Button button = new Sony.RaldaVo.Controls.Button();
        button.Location = new System.Drawing.Point(0, 0);
        // When no property type is found for a GUID, the button shows the cleared text, has a null
        // Tag and is in the Empty state.
        button.Text = pt != null ? pt.DisplayName : m_clearedText;
        button.Tag  = pt;
        button.State = pt != null ? Sony.RaldaVo.Controls.Button.ButtonStateEnum.Up : Sony.RaldaVo.Controls.Button.ButtonStateEnum.Empty;
        button.Changed += new EventHandler(paletteButton_Changed);
        button.AlwaysUpClick += new EventHandler(paletteButton_AlwaysUpClick);
        this.panel1.Controls.Add(button);
      }
      this.panel1.ResumeLayout(true);
    }

    /// <summary>
    /// Sets every other enabled, tagged button that lies under btnParent: to DownDisabled when the
    /// parent is pressed, or back to Up when it is released.
    /// </summary>
    void FixUpChildren(Sony.RaldaVo.Controls.Button btnParent, bool pressedParent)
    {
      PropertyType ptParent = (PropertyType)btnParent.Tag;
      foreach( Control ctl in this.panel1.Controls )
      {
        Sony.RaldaVo.Controls.Button button = ctl as Sony.RaldaVo.Controls.Button;
        if( null != button  )
        {
          if( button == btnParent )
          {
            continue;
          }
          if( true == button.Enabled )
          {
            // Do UI Logic. Check to see if the control is below us. 
            if(null != button.Tag)
            {
              PropertyType ptChild = (PropertyType)button.Tag;
              if( IsChildProperty(ptParent, ptChild) )
              {
                if( pressedParent )
                {
                  button.State = Sony.RaldaVo.Controls.Button.ButtonStateEnum.DownDisabled;
                } 
                else
                {
                  button.State = Sony.RaldaVo.Controls.Button.ButtonStateEnum.Up;
                }
              }
            }
          }
        }
      }
    }

    bool IsChildProperty(PropertyType ptParent, PropertyType ptChild)
    {
      return m_UITagTreeControl.IsChildProperty(ptParent, ptChild);
    }

    private void menuItem1_Click(object sender, System.EventArgs e)
    {
      Sony.RaldaVo.Controls.Button buttonContext = this.m_ContextButton;
      DoTagChooser(buttonContext);
    }

    private void menuItem2_Click(object sender, System.EventArgs e)
    {
      Sony.RaldaVo.Controls.Button buttonContext = this.m_ContextButton;

      buttonContext.Text  = this.m_clearedText; // Clear me.
      buttonContext.Tag   = null;
      buttonContext.State = Sony.RaldaVo.Controls.Button.ButtonStateEnum.Empty;
      SaveTagPalette(m_currentPalette);
    }

    private void menuItemDelete_Click(object sender, System.EventArgs e)
    {
      if( null != this.RequestDeleteCurrentPalette )
      {
        this.RequestDeleteCurrentPalette(this, EventArgs.Empty);
      }
    }

    private void m_Controller_MediaLibraryOpening(object sender, System.EventArgs e)
    {
    }

    private void m_Controller_MediaLibraryRefresh( object sender, MediaLibraryRefreshEventArgs e )
    {
    }
    /// <summary>
    /// Splits the client area into equal cells using integer division, so leftover pixels stay
    /// unused. For example, a width of 302 with 4 columns gives cells 75 wide and 2 spare pixels.
    /// </summary>
    private void panel1_Layout(object sender, LayoutEventArgs e)
    {
      if( null != this.m_currentPalette )
      {
        int rows = this.m_currentPalette.Rows;
        int cols = this.m_currentPalette.Cols;

        if( cols > 0 && rows > 0 )
        {
          panel1.SuspendLayout();
          int width   = Convert.ToInt32( panel1.ClientRectangle.Width / cols );
          int height  = Convert.ToInt32( panel1.ClientRectangle.Height / rows );
          int count = 0;
          for( int row = 0; row < rows; row++ )
          {
            for( int col = 0; col < cols; col++ )
            {
              // Controls are addressed by position, so panel1 must hold at least Rows times Cols
              // controls, in palette order.
              Control button = panel1.Controls[count];
              button.SetBounds(width*col, height*row, width, height);
              count++;
            }
          }
          panel1.ResumeLayout(false);
        }
      }
    }

    private void paletteButton_AlwaysUpClick(object sender, EventArgs e)
    {
      Sony.RaldaVo.Controls.Button button = (Sony.RaldaVo.Controls.Button)sender;
      DoTagChooser(button);
    }

    /// <summary>
    /// Only a change with the count at zero is handled; nested Changed events raised while
    /// FixUpChildren runs are skipped.
    /// </summary>
    private void paletteButton_Changed(object sender, EventArgs e)
    {
      if( 0 == m_ignoreCheckEvents )
      {
        this.m_ignoreCheckEvents++;
        Sony.RaldaVo.Controls.Button parentControl = (Sony.RaldaVo.Controls.Button)sender;
        {
          // Check below me, if it's necessary. 
          FixUpChildren( parentControl, parentControl.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.Down);
        }
        this.m_ignoreCheckEvents--;
        // Raised after the count is back to zero, so the host sees the child states already
        // updated.
        QueryDatabase();
      }
    }
    public void ShowThisPalette(TagPalette tp)
    {
      SetupButtonGrid(tp);
    }

    public TagPalette CurrentPalette()
    {
      return this.m_currentPalette;
    }

    /// <summary>
    /// Only Down buttons are collected, since DownDisabled ones are covered by their parent's
    /// descendants. Each pressed tag becomes (HasTag tag OR HasTag on every descendant), and these
    /// groups are joined with mainOperator. For example, pressed A with children A1 and A2, plus B,
    /// joined with AND, gives (A OR A1 OR A2) AND (B).
    /// </summary>
    public SearchNode GenerateSearchNode(LinkOperator mainOperator)
    {
      PredicateFactory predicateFactory = new PredicateFactory();
      ArrayList alTopLevelPressedPTs = new ArrayList();
      foreach( Control ctl in this.panel1.Controls )
      {
        Sony.RaldaVo.Controls.Button button = ctl as Sony.RaldaVo.Controls.Button;
        if( null != button  )
        {
          if( true == button.Enabled )
          {
            if( button.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.Down )
            {
              // We are going to add the pressed button into our collection.
              PropertyType pt = (PropertyType)button.Tag;
              alTopLevelPressedPTs.Add(pt);
            }
          }
        }
      }
      // Now we have all of the pressed buttons into our collection. Walk through them, and do the query.
      // 1. OR the pressed items together.
      // 2. Do a SearchForChildren for each pressed item.

      foreach( PropertyType ptPressed in alTopLevelPressedPTs )
      {
        PredicateFactory pfTemp = new PredicateFactory();
        PropertyLeafNode ptLeafNode = new PropertyLeafNode();
        ptLeafNode.PropertyType = ptPressed;
        ptLeafNode.Operator = Operator.HasTag;
        ptLeafNode.PropertyValue = null;
        pfTemp.AddLeaf(ptLeafNode, LinkOperator.OR );
        // Locates the pressed tag in the controller's tag tree so its descendants can be added to
        // the group.
        TagTreeNode node = FindTreeNodeForPTRecursively(m_Controller.RootTagNode, ptPressed);
        foreach( TagTreeNode child in node.Nodes )
        {
          AddChildrenAsOR(pfTemp,child);
        }
        predicateFactory.AddLeaf(pfTemp.Root, mainOperator);
      }
      return predicateFactory.Root;
    }

    /// <summary>
    /// Releases every pressed or covered button back to Up; Empty buttons are left as they are.
    /// </summary>
    public void UncheckEntirePalette()
    {
      foreach( Control ctl in this.panel1.Controls )
      {
        Sony.RaldaVo.Controls.Button button = ctl as Sony.RaldaVo.Controls.Button;
        if( null != button  )
        {
          if( button.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.Down || button.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.DownDisabled )
          {
            button.State = Sony.RaldaVo.Controls.Button.ButtonStateEnum.Up;
          }
        }
      }
    }
    #region TreeControl Sync
    /// <summary>
    /// Walks a query tree and presses every Up button whose tag is the same instance as a property
    /// leaf's type, disabling its children. Link nodes recurse into both sides. The result is true
    /// once any property leaf is reached, even if no button matched, and false for a null palette
    /// or a null node.
    /// </summary>
    public bool RecursiveSyncPaletteToQuery(SearchNode searchNode)
    {
      bool ret = false;
      if( this.m_currentPalette != null && searchNode != null )
      {
        LinkNode linkNode = searchNode as LinkNode;
        PropertyLeafNode propNode = searchNode as PropertyLeafNode;
        TextLeafNode txtNode = searchNode as TextLeafNode;
        if( null != linkNode )
        {
          ret |= RecursiveSyncPaletteToQuery(linkNode.leftNode);
          ret |= RecursiveSyncPaletteToQuery(linkNode.rightNode);
        }
        else if( null == txtNode && null != propNode)
        {
          PropertyType ptTarget = propNode.PropertyType;
          // Now compare the buttons.
          foreach( Control ctl in this.panel1.Controls )
          {
            Sony.RaldaVo.Controls.Button button = ctl as Sony.RaldaVo.Controls.Button;
            if( null != button  )
            {
              if( true == button.Enabled )
              {
                if(null != button.Tag)
                {
                  PropertyType pt = (PropertyType)button.Tag;
                  if( pt == ptTarget && button.State == Sony.RaldaVo.Controls.Button.ButtonStateEnum.Up )
                  {
                    button.State = Sony.RaldaVo.Controls.Button.ButtonStateEnum.Down;
                    FixUpChildren(button, true);
                  }
                }
              }
            }
          }
          ret = true;
        }
      }
      return ret;
    }


    #endregion

    /// <summary>
    /// Existing names are passed to the dialog so it can check for a conflict. The dialog works on
    /// m_currentPalette itself. On OK the record under the old name is deleted before saving, so an
    /// unchanged name is rewritten rather than left deleted.
    /// </summary>
    private void menuItemEdit_Click(object sender, System.EventArgs e)
    {
      // Get a list of palette names, so we can make sure  
      // the new name does not conflict with any existing ones
      IList palettes = m_Controller.ItemManager.FindAllTagPalettes();
      ArrayList paletteNames = new ArrayList();
      foreach( TagPalette palette in palettes )
      {
        paletteNames.Add(palette.Name);
      }

      // Display the Palette Information dialog
      string origPaletteName = this.m_currentPalette.Name;
      using(UINewPalette paletteInfo = new UINewPalette((IList)paletteNames, this.m_currentPalette) )
      {
        // If the user clicked OK...
        if (DialogResult.OK == paletteInfo.ShowDialog())
        {
          // Delete the palette stored under its previous name.
          m_Controller.ItemManager.DeleteTagPalette( origPaletteName );

          // Save the new palette in the database.
          m_Controller.ItemManager.SaveTagPalette(this.m_currentPalette);
        }
      }
    }
  }
}
