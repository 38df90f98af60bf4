/*
 * Shows a fixed, non-interactive text line among search editors and stands for a search node that
 * was built beforehand, not one built from user input. It can be created from a label and node, or
 * restored from an EditorLabelStateData, and GetStateData writes the same two values back for a
 * later restore. RefreshMediaLibrary walks the stored node's tree and rebinds each property type
 * and related item to the instance the current item manager returns, reporting whether the lookups
 * found them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// Summary description for EditorLabel.
	/// </summary>
	public class EditorLabel : System.Windows.Forms.UserControl, IEditor
	{
		private Sony.RaldaVo.Controls.LinkLabel label1;
        private System.ComponentModel.Container components;

        // save search node at creation for later retrieval if needed
        private SearchNode m_preComputedSearchNode;

        #region IEditor Implementation

        public event ChangedEventHandler Changed;

        public EditorLabel( object stateData )
        {
            InitializeComponent();

            // The direct cast throws InvalidCastException if stateData is not an
            // EditorLabelStateData, so only state produced by GetStateData (or that type) may be
            // passed.
            EditorLabelStateData state = (EditorLabelStateData)stateData;

            this.label1.Text = state.Label;
            // The label1 control wants to display with link off,
            // but everything looks disabled.  So, force the LinkLabel look like a
            // Label by turning the hyper-link off.
            label1.TurnLinkOff();

            m_preComputedSearchNode = state.PreComputedSearchNode;
        }

        public EditorLabel( string label, SearchNode preComputedSearchNode )
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            this.label1.Text = label;
            //The label1 control wants to display with link off,
            // but everything looks disabled.  So, force the LinkLabel look like a
            // Label by turning the hyper-link off.
            label1.TurnLinkOff();

            m_preComputedSearchNode = preComputedSearchNode;
        }

        public int RecommendedHeight()
        {
            // Gives a floor of 20 pixels; for example, a label 13 pixels high still reports 20,
            // while one 26 pixels high reports 26.
            return Math.Max( label1.Height, 20 );
        }

        public SearchNode CreateSearchNode()
        {
            // Returns the stored node itself, so the in-place rebinding done by
            // RefreshMediaLibrary is seen by every later caller.
            return m_preComputedSearchNode;
        }

        public EditorType GetEditorType()
        {
            return EditorType.Label;
        }

        public EditorStateData GetStateData()
        {
            EditorLabelStateData stateData = new EditorLabelStateData();

            stateData.PreComputedSearchNode = m_preComputedSearchNode;
            stateData.Label = label1.NonEllipsedText;

            return ( EditorStateData )stateData;
        }

        /// <summary>
        /// The cookie is the BooleanObject created in RefreshMediaLibrary; each handled leaf
        /// overwrites its Value with its own lookup result rather than combining it, and that value
        /// is also returned to the walker.
        /// </summary>
        private bool NodeVisitor( LeafNode node, object cookie )
        {
            BooleanObject set = ( BooleanObject )cookie;
            PropertyLeafNode propertyLeafNode = node as PropertyLeafNode;
            RelationLeafNode relationLeafNode = node as RelationLeafNode;
            
            IItemMgr itemManager = MediaMgrController.GetInstance().ItemManager;

            // Update property type
            if ( propertyLeafNode != null )
            {
                // Looks the type up again by its enum value, so the leaf ends up holding the
                // current manager's instance, or null if that manager has none.
                propertyLeafNode.PropertyType = itemManager.FindPropertyType(propertyLeafNode.PropertyType.PropertyTypeEnum);
                set.Value = ( propertyLeafNode.PropertyType != null );
            }
            else if ( relationLeafNode != null )
            {
                // Only one side of a relation is rebound: the source item when one is set,
                // otherwise the target, which must then be non-null or reading UniqueId throws.
                if ( relationLeafNode.SourceItem != null )
                {
                    relationLeafNode.SourceItem = itemManager.FindItem(relationLeafNode.SourceItem.
                        UniqueId);
                    set.Value = ( relationLeafNode.SourceItem != null );
                }
                else
                {
                    relationLeafNode.TargetItem = itemManager.FindItem(relationLeafNode.TargetItem.UniqueId);
                    set.Value = ( relationLeafNode.TargetItem != null );
                }
            }
            return( set.Value );
        }

        public bool RefreshMediaLibrary()
        {
            // Starts as true, so a tree whose leaves are neither property nor relation leaves
            // reports success.
            BooleanObject set = new BooleanObject();
            set.Value= true;
            SearchTreeWalker.NodeVisitor visitor = new SearchTreeWalker.
                NodeVisitor( NodeVisitor );
            
            SearchTreeWalker.PostFixTraverse( m_preComputedSearchNode, visitor, set );

            return set.Value;
        }


        #endregion
                

        /// <summary>
        /// Every visual setting is read from resources keyed by "label1." or "$this.", so layout
        /// changes belong in the resource file rather than here.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditorLabel));
            this.label1 = new Sony.RaldaVo.Controls.LinkLabel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AccessibleDescription = ((string)(resources.GetObject("label1.AccessibleDescription")));
            this.label1.AccessibleName = ((string)(resources.GetObject("label1.AccessibleName")));
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
            this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
            this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
            this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
            this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
            this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
            this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
            this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
            this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
            this.label1.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("label1.LinkArea")));
            this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
            this.label1.Name = "label1";
            this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
            this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
            this.label1.TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
            this.label1.TabStop = true;
            this.label1.Text = resources.GetString("label1.Text");
            this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
            this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
            // 
            // EditorLabel
            // 
            this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
            this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.label1);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "EditorLabel";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.ResumeLayout(false);

        }

        /// <summary>
        /// This exists solely to silence the compiler warning CS0169 that says "The private field
        /// 'Sony.MediaManager.UI.Editors.EditorLabel.Changed' is never used".  It is not used
        /// because it is part of the IEditor interface.
        /// </summary>
        private void BogusMethodToShutupWarningCS0169()
        {
            if ( Changed != null )
            {
                Changed = null;
            }

            throw new Exception( "BogusMethodToShutupWarningCS0169 is never meant to be called!" );
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }        
	}

    /// <summary>
    /// Holds what the state-data constructor reads back: the text and the prebuilt search node,
    /// kept by reference.
    /// </summary>
    [Serializable]
    public class EditorLabelStateData : EditorStateData
    {
        public              string            Label;

        //save search node at creation for later retrieval if needed
        public              SearchNode        PreComputedSearchNode;

        public              int               Version = 1;

        public EditorLabelStateData()
                                              {
        }
    } // end class EditorLabelStateData
}
