/*
 * A search-criteria editor control for a rating property. The user picks a comparison (equal, at
 * least, at most) from a popup opened by a link label, and picks a rating from 0 to m_MaxRating by
 * clicking or using the arrow keys on a row of star images drawn to the right of that label. Every
 * edit repaints the stars and raises Changed. CreateSearchNode turns the chosen operator and
 * rating into a search predicate. GetStateData and the state-data constructor carry the property
 * type and rating across a rebuild of the editor, but not the chosen operator.
 */
namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.IO;
	using System.Reflection;
	using System.Drawing;
	using System.Windows.Forms;

	using log4net;
	using Sony.RaldaVo.Kernel;
	using Sony.RaldaVo.MediaMgr.DataAccess;
	using Sony.RaldaVo.MediaMgr;

	public class EditorRating : UserControl, IEditor
	{
		/// <summary>
		/// These names must match the embedded manifest resource names; otherwise no stream is
		/// found and the Bitmap cannot be built in the constructors.
		/// </summary>
		private const string RATINGSTAR_HOT_RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.ratingstar_hot.png";
		private const string RATINGSTAR_GRAY_RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.ratingstar_gray.png";

		private System.Windows.Forms.LinkLabel linkLabel1;

		private System.ComponentModel.Container components = null;


		#region private data members
		private PropertyType m_pt;
		private Bitmap m_RatingStarHot;
		private Bitmap m_RatingStarGray;
		/// <summary>
		/// Kept in the range 0 to m_MaxRating; 0 means no star is lit.
		/// </summary>
		private int m_CurrentRating;

		/// <summary>
		/// The pixel gap between the link label's right edge and the first star; a click inside
		/// this gap sets the rating to 0.
		/// </summary>
		private int m_StartSpacer = 15;
		private int m_MaxRating = 5;
		private Label label1;
		/// <summary>
		/// Holds the three operator choices in the order equal, greater-or-equal, less-or-equal;
		/// they are passed to the popup, and linkLabel1.Tag holds the one currently selected.
		/// </summary>
		private ArrayList m_OperatorValues;
		#endregion

		#region EditorRating: ctor/dtor
		/// <summary>
		/// A new editor starts at rating 0 with the equal operator selected.
		/// </summary>
		public EditorRating(PropertyType pt)
		{
			InitializeComponent();

			// Attributes
			this.m_pt = pt;

			#region Load Bitmaps
			Assembly thisAssembly = Assembly.GetExecutingAssembly();
			Stream hotStream = thisAssembly.GetManifestResourceStream(RATINGSTAR_HOT_RESOURCE_NAME);
			this.m_RatingStarHot = new Bitmap(hotStream);
			Stream grayStream = thisAssembly.GetManifestResourceStream(RATINGSTAR_GRAY_RESOURCE_NAME);
			this.m_RatingStarGray = new Bitmap(grayStream);
			#endregion

			// Initialize other state variables
			this.m_CurrentRating = 0;

			#region Register events
			this.KeyDown += new KeyEventHandler(EditorRating_KeyDown);
			this.MouseUp += new MouseEventHandler(EditorRating_MouseUp);
			this.MouseMove += new MouseEventHandler(EditorRating_MouseMove);
			this.Paint += new PaintEventHandler(EditorRating_Paint);
			#endregion


			// initialize rating operator
			
			this.m_OperatorValues = new ArrayList();

			// creates = equals 
			EditorRatingItem opEqual = new EditorRatingItem();
            RatingOperatorHelper helperEqual = new RatingOperatorHelper(RatingOperator.Equal);
			opEqual.Text = helperEqual.ToString();
			opEqual.Helper = helperEqual;
			this.m_OperatorValues.Add(opEqual);

			// The whole text is made clickable, and Tag holds the item that CreateSearchNode and
			// the popup later read.
			this.linkLabel1.Text = opEqual.Text;
			this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea(0, opEqual.Text.Length);
			this.linkLabel1.Tag = opEqual;

			//Creates >= 
			EditorRatingItem opGreaterOrEqual = new EditorRatingItem();
            RatingOperatorHelper helperGreater = new RatingOperatorHelper(RatingOperator.GreaterEqual);
			opGreaterOrEqual.Text = helperGreater.ToString();
			opGreaterOrEqual.Helper = helperGreater;
			this.m_OperatorValues.Add(opGreaterOrEqual);

			// Create <=
			EditorRatingItem opLessOrEqual = new EditorRatingItem();
            RatingOperatorHelper helperLess = new RatingOperatorHelper(RatingOperator.LessEqual);
			opLessOrEqual.Text = helperLess.ToString();
			opLessOrEqual.Helper = helperLess;
			this.m_OperatorValues.Add(opLessOrEqual);

			// Stars, hit testing and the cursor area are all placed relative to linkLabel1.Right,
			// so moving the label also moves them.
			this.linkLabel1.Location = new Point(this.label1.Width + 10, this.linkLabel1.Location.Y);
		}

		/// <summary>
		/// Restores an editor from the object GetStateData produced; any other type fails the cast.
		/// The operator always goes back to equal, because the state data does not hold it.
		/// </summary>
		public EditorRating(Object stateData)
		{
			InitializeComponent();
			EditorRatingStateData data = (EditorRatingStateData)stateData;

			// Attributes
			this.m_pt = data.PropertyType;

			#region Load Bitmaps
			Assembly thisAssembly = Assembly.GetExecutingAssembly();
			Stream hotStream = thisAssembly.GetManifestResourceStream(RATINGSTAR_HOT_RESOURCE_NAME);
			this.m_RatingStarHot = new Bitmap(hotStream);
			Stream grayStream = thisAssembly.GetManifestResourceStream(RATINGSTAR_GRAY_RESOURCE_NAME);
			this.m_RatingStarGray = new Bitmap(grayStream);
			#endregion

			// Initialize other state variables
			this.m_CurrentRating = data.CurrentRating;

			// Register events
			this.MouseUp += new MouseEventHandler(EditorRating_MouseUp);
			this.MouseMove += new MouseEventHandler(EditorRating_MouseMove);
			this.Paint += new PaintEventHandler(EditorRating_Paint);

			// initialize rating operator
			
			this.m_OperatorValues = new ArrayList();

			// creates = equals 
			EditorRatingItem opEqual = new EditorRatingItem();
            RatingOperatorHelper helperEqual = new RatingOperatorHelper(RatingOperator.Equal);
			opEqual.Text = helperEqual.ToString();
			opEqual.Helper = helperEqual;
			this.m_OperatorValues.Add(opEqual);

			this.linkLabel1.Text = opEqual.Text;
			this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea(0, opEqual.Text.Length);
			this.linkLabel1.Tag = opEqual;

			//Creates >= 
			EditorRatingItem opGreaterOrEqual = new EditorRatingItem();
            RatingOperatorHelper helperGreater = new RatingOperatorHelper(RatingOperator.GreaterEqual);
			opGreaterOrEqual.Text = helperGreater.ToString();
			opGreaterOrEqual.Helper = helperGreater;
			this.m_OperatorValues.Add(opGreaterOrEqual);

			// Create <=
			EditorRatingItem opLessOrEqual = new EditorRatingItem();
            RatingOperatorHelper helperLess = new RatingOperatorHelper(RatingOperator.LessEqual);
			opLessOrEqual.Text = helperLess.ToString();
			opLessOrEqual.Helper = helperLess;
			this.m_OperatorValues.Add(opLessOrEqual);

			this.linkLabel1.Location = new Point(this.label1.Width + 10, this.linkLabel1.Location.Y);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region EditorRating: Windows Generated Code
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(EditorRating));
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// linkLabel1
			// 
			resources.ApplyResources(this.linkLabel1, "linkLabel1");
			this.linkLabel1.Name = "linkLabel1";
			((Label)(this.linkLabel1)).TabStop = true;
			this.linkLabel1.UseCompatibleTextRendering = true;
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// EditorRating
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.linkLabel1);
			this.Name = "EditorRating";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region IEditor Members
		public event ChangedEventHandler Changed;

		public int RecommendedHeight()
		{
			int linkHeight = this.linkLabel1.Height;

			// A fixed height allowed for the star row; the recommendation is the larger of this
			// and the link label's height.
			int iconHeight = 20;

			int maxHeight = Math.Max(linkHeight, iconHeight);
			return maxHeight;
		}


		/// <summary>
		/// Equal gives a single leaf, while the other two give an OR of an equality leaf and a
		/// strict comparison leaf. For example, greater-or-equal with rating 3 becomes rating == 3
		/// OR rating &gt; 3.
		/// </summary>
		public SearchNode CreateSearchNode()
		{
			EditorRatingItem item = (EditorRatingItem)this.linkLabel1.Tag;
			RatingOperatorHelper helper = item.Helper;

			SearchNode searchNode = null;
			if (helper.RS == RatingOperator.Equal)
			{
				PropertyLeafNode leaf = new PropertyLeafNode();
				leaf.PropertyType = this.m_pt;
				leaf.Operator = Operator.Equals;
				leaf.PropertyValue = this.m_CurrentRating;
				searchNode = leaf;
			}
			else if (helper.RS == RatingOperator.GreaterEqual)
			{
				PredicateFactory factory = new PredicateFactory();
				PropertyLeafNode leaf = new PropertyLeafNode();
				leaf.PropertyType = this.m_pt;
				leaf.Operator = Operator.Equals;
				leaf.PropertyValue = this.m_CurrentRating;
				factory.AddLeaf(leaf, LinkOperator.OR);

				leaf = new PropertyLeafNode();
				leaf.PropertyType = this.m_pt;
				leaf.Operator = Operator.GreaterThan;
				leaf.PropertyValue = this.m_CurrentRating;
				factory.AddLeaf(leaf, LinkOperator.OR);
				searchNode = factory.Root;
			}
			else if (helper.RS == RatingOperator.LessEqual)
			{
				PredicateFactory factory = new PredicateFactory();
				PropertyLeafNode leaf = new PropertyLeafNode();
				leaf.PropertyType = this.m_pt;
				leaf.Operator = Operator.Equals;
				leaf.PropertyValue = this.m_CurrentRating;
				factory.AddLeaf(leaf, LinkOperator.OR);

				leaf = new PropertyLeafNode();
				leaf.PropertyType = this.m_pt;
				leaf.Operator = Operator.LessThan;
				leaf.PropertyValue = this.m_CurrentRating;
				factory.AddLeaf(leaf, LinkOperator.OR);

				searchNode = factory.Root;
			}

			return searchNode;
		}

		public EditorType GetEditorType()
		{
			return (EditorType.Rating);
		}

		/// <summary>
		/// The selected operator is not stored, so a restored editor shows the equal operator.
		/// </summary>
		public EditorStateData GetStateData()
		{
			EditorRatingStateData data = new EditorRatingStateData();
			data.PropertyType = this.m_pt;
			data.CurrentRating = this.m_CurrentRating;
			return data;
		}

		/// <summary>
		/// Looks up the property type again by its enum in the current library; if it is not found,
		/// m_pt becomes null and false is returned.
		/// </summary>
		public bool RefreshMediaLibrary()
		{
			this.m_pt = MediaMgrController.GetInstance().ItemManager.FindPropertyType(this.m_pt.PropertyTypeEnum);
			return (this.m_pt != null);
		}
		#endregion

		#region EditorRating: private methods
		/// <summary>
		/// Gives the region that is invalidated after a rating change: from x = linkLabel1.Width
		/// and the link label's top down to the control's right and bottom edges.
		/// </summary>
		private Rectangle CalculateDrawRect()
		{
			Point pt = new Point (this.linkLabel1.Width,  this.linkLabel1.Location.Y);
			Size extents = new Size(
				this.Width - this.linkLabel1.Width,
				this.Height - this.linkLabel1.Location.Y);

			Rectangle drawRect = new Rectangle(pt, extents);

			return (drawRect);
		}


		/// <summary>
		/// The arrow keys step the rating by one, clamped to 0 to m_MaxRating. Changed is raised
		/// even when the clamp leaves the value as it was, for example Right at 5.
		/// </summary>
		private void EditorRating_KeyDown(object sender, KeyEventArgs e)
		{
			Rectangle drawRect;
			switch (e.KeyCode)
			{
				case Keys.Left:
				{
					this.m_CurrentRating = Math.Max(0, this.m_CurrentRating - 1);
					drawRect = CalculateDrawRect();
					this.Invalidate(drawRect);
					if (this.Changed != null)
						this.Changed(this, ChangedEventArgs.Default);
					break;
				}

				case Keys.Right:
				{
					this.m_CurrentRating = Math.Min(this.m_MaxRating, this.m_CurrentRating + 1);
					drawRect = CalculateDrawRect();
					this.Invalidate(drawRect);
					if (this.Changed != null)
						this.Changed(this, ChangedEventArgs.Default);
					break;
				}

				default:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Sets the rating from the click position. For example, with Right = 100, spacer 15 and
		/// stars 16 wide, x = 110 gives 0, x = 120 gives 1 (first threshold 131) and x = 140 gives
		/// 2 (threshold 147). A click left of the label's right edge falls through and gives 1.
		/// </summary>
		private void EditorRating_MouseUp(object sender, MouseEventArgs e)
		{
			Rectangle drawRect = CalculateDrawRect();
			int x = e.X;
			if (x >= this.linkLabel1.Right && x < this.linkLabel1.Right + this.m_StartSpacer)
			{
				this.m_CurrentRating = 0;
			}
			else
			{
				bool found = false;
				Size starSize = this.m_RatingStarHot.Size;
				int threshold = this.linkLabel1.Right + this.m_StartSpacer;
				for (int i = 1; i <= this.m_MaxRating; i++)
				{
					threshold += starSize.Width;
					if (threshold > x)
					{
						this.m_CurrentRating = i;
						found = true;
						break;
					}
				}
				// Safety net if for some reason we get a weird x value
				// default to maximum rating
				if (found == false)
				{
					this.m_CurrentRating = 5;
				}
			}

			this.Invalidate(drawRect);

			if (this.Changed != null)
				this.Changed(this, ChangedEventArgs.Default);
		}

		private void EditorRating_MouseMove(object sender, MouseEventArgs e)
		{
			Rectangle drawRect = CalculateDrawRect();

			// The hand cursor shows anywhere at or to the right of the link label, including the
			// spacer gap where a click sets rating 0.
			int diff = Convert.ToInt32(e.X - this.linkLabel1.Right);
			if (diff >= 0)
			{
				Cursor.Current = Cursors.Hand;
			}
			else
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Draws m_MaxRating stars from Right + m_StartSpacer, with the first m_CurrentRating of
		/// them hot; rating 2 gives two hot stars and three gray ones. Drawing uses the gray
		/// bitmap's size while MouseUp uses the hot one's, so the two images need to be the same
		/// size.
		/// </summary>
		private void EditorRating_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			Size starSize = this.m_RatingStarGray.Size;
			Point pt = new Point (this.linkLabel1.Right, this.linkLabel1.Location.Y);
			pt.X += this.m_StartSpacer;

			if (this.Focused)
			{
				// A 200 by 10 strip at the top of the control marks keyboard focus.
				g.FillRectangle(Brushes.Chartreuse, 0, 0, 200, 10);
			}

			for (int i = 0; i < this.m_MaxRating; i++)
			{
				if (i < this.m_CurrentRating)
				{
					g.DrawImage(this.m_RatingStarHot, pt.X, pt.Y, starSize.Width, starSize.Height);
				}
				else
				{
					g.DrawImage(this.m_RatingStarGray, pt.X, pt.Y, starSize.Width, starSize.Height);
				}
				pt.X += starSize.Width;
			}
		}
		#endregion

		private enum RatingOperator
		{
			Equal,
			GreaterEqual,
			LessEqual
		}

		private class RatingOperatorHelper
		{
			public RatingOperator RS;
			public RatingOperatorHelper (RatingOperator rs)
			{
				this.RS = rs;
			}

			/// <summary>
			/// Returns the localized label for an operator, or an empty string for any value not
			/// listed.
			/// </summary>
			public static string GetRatingOperatorText (RatingOperator rs)
			{
                ResourceFactory rn = ResourceFactory.GetInstance();
				switch (rs)
				{
					case RatingOperator.Equal:
						return (rn.GetString("editorEqual"));
					case RatingOperator.GreaterEqual:
						return (rn.GetString("editorGreater"));
					case RatingOperator.LessEqual:
						return (rn.GetString("editorLess"));
				}
				return string.Empty;
			}


			public override string ToString()
			{
				return (GetRatingOperatorText(this.RS));
			}
		}
		/// <summary>
		/// One entry in the popup's operator list. ToString shows Text and falls back to the type
		/// name when Text is empty.
		/// </summary>
		private class EditorRatingItem
		{
			public string Text;
			public RatingOperatorHelper Helper;

			public EditorRatingItem()
			{
			}

			public override string ToString()
			{
				if (this.Text != string.Empty)
				{
					return (this.Text);
				}
				return (base.ToString());
			}
		}

		/// <summary>
		/// Opens the range popup at the cursor, listing all operators with the current one as the
		/// only selected item.
		/// </summary>
		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			ArrayList selectedList = new ArrayList();
			selectedList.Add (linkLabel1.Tag);
			EditorRangeInfo range = new EditorRangeInfo(this.m_OperatorValues, selectedList, false);
			EditorRangePopup pop = new EditorRangePopup();
			pop.EditorRangePopupInfo = new EditorRangePopupInfo(EditorRangePopupLocation.From, range);
			pop.Done += new EditorRangePopupEventHandler(pop_Done);
			pop.Location = pop.CalculatePopPosition(this, System.Windows.Forms.Cursor.Position);
			pop.Show();
		}

		private void pop_Done(object sender, EditorRangePopupEventArgs e)
		{
			EditorRangePopup pop = (EditorRangePopup) sender;
			// Unsubscribing here stops this editor from handling the same popup's Done event
			// again.
			pop.Done -= new EditorRangePopupEventHandler(pop_Done);
			
			EditorRangePopupInfo popupInfo = e.EditorRangePopupInfo;
			EditorRangeInfo rangeInfo = popupInfo.EditorRangeInfo;
			ArrayList selectedList = (ArrayList) rangeInfo.ListSelected;
			// Only the first selected item is used, so the popup is expected to return at least
			// one selection.
			object operatorItem = selectedList[0];

			this.linkLabel1.Tag = operatorItem;
			this.linkLabel1.Text  = operatorItem.ToString();
			this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea(0, this.linkLabel1.Text.Length);

			// Repaints the whole control at once, because the link text and its clickable area
			// have just been replaced.
			this.Refresh();

			if (this.Changed != null)
				this.Changed(this, ChangedEventArgs.Default);
		}

	}

	#region EditorRatingStateData
	[Serializable]
	public class EditorRatingStateData : EditorStateData
	{
		/// <summary>
		/// A field serialized with the state, set to 1 for data written by this class.
		/// </summary>
		public int Version = 1;
		public PropertyType PropertyType;
		public int CurrentRating;
	}
	#endregion
}
