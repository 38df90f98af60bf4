/*
 * Turns a search tree into a readable sentence and paints it next to a clear link.
 * UpdateCurrentSearchNode builds the text through PostFixTraverse and stores it in m_description.
 * It then refreshes the tooltip and repaints. OnPaint only draws the stored text, so painting
 * never walks the tree. Clicking the link raises ShowAllRequest and leaves the reset of the query
 * to the owner. Library opening and closing events from the controller singleton clear the text,
 * and Dispose removes those subscriptions; both steps are skipped in designer mode.
 */
namespace Sony.RaldaVo.MediaMgr.UI
{
	using System;
	using ValueType = Sony.RaldaVo.MediaMgr.ValueType;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Resources;
	using System.Runtime.Remoting.Lifetime;
	using System.Windows.Forms;
	using System.Text;
	using Sony.RaldaVo.Controls;
	using Sony.RaldaVo.Kernel;

	/// <summary>
	/// Shows a readable description of the current search query.
	/// </summary>
	public class UIQueryViewerControl : SonyUserControl
	{
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Text built from the last search node. It starts as string.Empty and is only set to empty
		/// or to builder output, so it is never null.
		/// </summary>
		private string m_description;
		private System.Windows.Forms.ToolTip m_toolTip;
		private System.Windows.Forms.LinkLabel linkLabelClear;
		/// <summary>
		/// Reused for every property leaf to turn a typed property value into display text.
		/// </summary>
		private PropertyFace m_propFace;

		/// <summary>
		/// Raised when the clear link is clicked; the control does not clear its own text in
		/// response.
		/// </summary>
		public event EventHandler ShowAllRequest;

		public UIQueryViewerControl()
		{
			this.EnableDoubleBuffering();

			InitializeComponent();
			m_propFace = new PropertyFace();

			m_description = string.Empty;
			linkLabelClear.Visible = false;

			// The link sits at the top-left and its whole text is clickable; OnPaint starts the
			// description just past its width.
			linkLabelClear.Location = new Point(0,0);
			linkLabelClear.LinkArea = new LinkArea(0, linkLabelClear.Text.Length);

			// Hook up to MediaLibraryOpening so command line media library / query works
			if (MediaMgrController.NotInVisualStudioDesignMode)
			{
				// The controller singleton outlives this control, so both handlers added here must
				// be removed in Dispose.
				MediaMgrController.GetInstance().MediaLibraryOpening +=
					new MediaMgrController.MediaLibraryOpeningHandler(UIQueryViewerControl_MediaLibraryOpening);
				MediaMgrController.GetInstance().MediaLibraryClosing +=
					new MediaMgrController.MediaLibraryClosingHandler(UIQueryViewerControl_MediaLibraryClosing);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (MediaMgrController.NotInVisualStudioDesignMode)
				{
					// A new delegate with the same target and method compares equal to the one
					// added, so this removes the original subscription.
					MediaMgrController.GetInstance().MediaLibraryOpening -=
						new MediaMgrController.MediaLibraryOpeningHandler(UIQueryViewerControl_MediaLibraryOpening);
					MediaMgrController.GetInstance().MediaLibraryClosing -=
						new MediaMgrController.MediaLibraryClosingHandler(UIQueryViewerControl_MediaLibraryClosing);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIQueryViewerControl));
            this.linkLabelClear = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // linkLabelClear
            // 
            resources.ApplyResources(this.linkLabelClear, "linkLabelClear");
            this.linkLabelClear.Name = "linkLabelClear";
            this.linkLabelClear.TabStop = true;
            this.linkLabelClear.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelClear_LinkClicked);
            // 
            // UIQueryViewerControl
            // 
            this.BackColor = System.Drawing.SystemColors.Info;
            this.Controls.Add(this.linkLabelClear);
            this.Name = "UIQueryViewerControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			// Draw the description
			Font f = this.Font;
			SizeF size = g.MeasureString(m_description, f);
			// Centers the text vertically: with a 20-pixel display height and text 14 pixels high,
			// y is 3.
			float y = (this.DisplayRectangle.Height - size.Height) / 2f;
			g.DrawString(m_description, f, new SolidBrush(this.ForeColor),
				linkLabelClear.Size.Width, y);

			base.OnPaint(e);
		}

		public void UpdateCurrentSearchNode(SearchNode sn)
		{
			SuspendLayout();
			// A null node means no active query, so the text is emptied and the link is hidden.
			if (sn == null)
			{
				m_description = string.Empty;
				linkLabelClear.Visible = false;
			}
			else
			{
				// Traverse tree in postfix order
				StringBuilder builder = PostFixTraverse(sn);

				m_description = builder.ToString();
				linkLabelClear.Visible = true;
			}

			// The tooltip is refreshed before the repaint so both show the same text.
			KickToolTip();
			// Force an Update
			Invalidate();
			ResumeLayout(false);
		}

		/// <summary>
		/// Builds text bottom-up, rendering children before wrapping them in their parent. A link
		/// node gives "(left op right)", with op taken from the And or Or resource. A negation node
		/// gives the negativeSearch text followed by its child in parentheses. For example, a
		/// NegationNode over an AND of leaves A and B gives "&lt;negativeSearch&gt; ((A &lt;and&gt;
		/// B))". Unknown operators and unknown node types throw MediaMgrException.
		/// </summary>
		private StringBuilder PostFixTraverse(SearchNode node)
		{
			StringBuilder builder = null;
			ResourceFactory resData = ResourceFactory.GetInstance();

			LinkNode lNode = node as LinkNode;
			LeafNode leafNode = node as LeafNode;
			RelationLeafNode rNode = node as RelationLeafNode;
			PropertyLeafNode pNode = node as PropertyLeafNode;
			TextLeafNode tNode = node as TextLeafNode;
			NegationNode negNode = node as NegationNode;

			if (lNode != null)
			{
				StringBuilder lhs = PostFixTraverse(lNode.leftNode);
				StringBuilder rhs = PostFixTraverse(lNode.rightNode);
				// The extra 25 characters leave room for the parentheses, spaces and operator
				// word; longer text simply grows the builder.
				builder = new StringBuilder(lhs.Length + rhs.Length + 25);

				builder.Append('(');
				builder.Append(lhs.ToString());
				builder.Append(' ');
				switch (lNode.linkOperator)
				{
					case LinkOperator.AND:
						builder.Append(resData.GetString("queryDescriptionBooleanAnd"));
						break;
					case LinkOperator.OR:
						builder.Append(resData.GetString("queryDescriptionBooleanOr"));
						break;
					default:
						throw new MediaMgrException("Unsupported search tree operator " + lNode.linkOperator + ".");
				}
				builder.Append(' ');
				builder.Append(rhs.ToString());
				builder.Append(')');
			}
			else if ( negNode != null )
			{
				StringBuilder child = PostFixTraverse( negNode.child );
				builder = new StringBuilder( child.Length + 25 );
				builder.Append( resData.GetString( "negativeSearch" ) );
				builder.Append( " (" );
				builder.Append( child.ToString() );
				builder.Append( ')' );
			}
			else
			{
				builder = new StringBuilder(200);

				// Leaf-level negation is a bare prefix with no parentheses, unlike a NegationNode.
				if (leafNode.NegateSearch)
				{
					builder.Append(resData.GetString("negativeSearch"));
					builder.Append(' ');
				}

				if (pNode != null)
				{
					// Tag properties show only the tag name through the queryDescriptionTag
					// format; other properties read "name operator value".
					if (pNode.PropertyType.ValueType == ValueType.Tag)
					{
						builder.Append(string.Format(resData.GetString("queryDescriptionTag"),
							pNode.PropertyType.DisplayName));
					}
					else
					{
						builder.Append(pNode.PropertyType.DisplayName);
						builder.Append(' ');
						builder.Append(OperatorFace.GetDisplayName(pNode.Operator));
						builder.Append(' ');

						// PropertyValueFace overrides PropertyValue display
						if (pNode.PropertyValueFace != null)
						{
							builder.Append(pNode.PropertyValueFace);
						}
						else
						{
							string valueStr =
								m_propFace.GetDisplayString(pNode.PropertyType, pNode.PropertyValue);

							builder.Append(valueStr);
						}
					}
				}
				else if (tNode != null)
				{
					builder.Append(string.Format(resData.GetString("queryDescriptionTextLeaf"),	tNode.Value));
				}
				else if (rNode != null)
				{
					// Exactly one of SourceItem and TargetItem must be set, and which one is set
					// gives the direction. For example, a source item yields renderedTo and a
					// target item yields renderedFrom.
					if (rNode.SourceItem == null && rNode.TargetItem == null)
					{
						throw new MediaMgrException(ResourceFactory.UT(
							"Invalid RelationLeaf - either the source or the target item " +
							"must be specified."));
					}

					if (rNode.SourceItem != null && rNode.TargetItem != null)
					{
						throw new MediaMgrException(ResourceFactory.UT(
							"Invalid RelationLeaf - either the source or the target item must " +
							"be null to indicate desired navigation direction."));
					}

					switch (rNode.RelationType)
					{
						case RelationType.RenderedTo:
							if (rNode.SourceItem != null)
							{
								builder.Append(resData.GetString("renderedTo", rNode.SourceItem. DisplayName));
							}
							else
							{
								builder.Append(resData.GetString("renderedFrom", rNode.TargetItem.DisplayName));
							}
							break;
						case RelationType.ACIDMixedToNew:
							if (rNode.SourceItem != null)
							{
								builder.Append(resData.GetString("renderedTrackTo", rNode.SourceItem.DisplayName));
							}
							else
							{
								builder.Append(resData.GetString("renderedTrackFrom", rNode.TargetItem.DisplayName));
							}
							break;
						case RelationType.ACIDChoppedToNew:
							if (rNode.SourceItem != null)
							{
								builder.Append(resData.GetString("choppedTo", rNode.SourceItem.DisplayName));
							}
							else
							{
								builder.Append(resData.GetString("choppedFrom",	rNode.TargetItem.DisplayName));
							}
							break;
						// For this relation and the next, only a source item produces text; with
						// only a target, the leaf adds nothing beyond any negation prefix.
						case RelationType.UsedInProject:
							if (rNode.SourceItem != null)
							{
								builder.Append(resData.GetString("usedWith", rNode.SourceItem.DisplayName));
							}
							break;
						case RelationType.PreviewedInProject:
							if (rNode.SourceItem != null)
							{
								builder.Append(resData.GetString("previewedWith", rNode.SourceItem.DisplayName));
							}
							break;
					}
				}
				else
				{
					throw new MediaMgrException("Unsupported search tree object " + node + ".");
				}
			}

			return builder;
		}

		public string QueryDescription
		{
			get
			{
				return m_description;
			}
		}

		/// <summary>
		/// Setting a tooltip pushes the current description at once, so one assigned after a query
		/// is already shown starts with the right text.
		/// </summary>
		public ToolTip ToolTip
		{
			get
			{
				return m_toolTip;
			}

			set
			{
				m_toolTip = value;
				KickToolTip();
			}
		}

		/// <summary>
		/// Re-applies the description on every mouse entry.
		/// </summary>
		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			KickToolTip();
		}

		private void KickToolTip()
		{
			if (m_toolTip != null)
			{
				m_toolTip.SetToolTip(this, QueryDescription);
			}
		}

		private void linkLabelClear_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (ShowAllRequest != null)
			{
				ShowAllRequest(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Clearing on both opening and closing keeps the previous library's query from being shown
		/// against a different library.
		/// </summary>
		private void UIQueryViewerControl_MediaLibraryOpening(object sender, EventArgs e)
		{
			UpdateCurrentSearchNode(null);
		}

		private void UIQueryViewerControl_MediaLibraryClosing(object sender, EventArgs e)
		{
			UpdateCurrentSearchNode(null);
		}
	}
}
