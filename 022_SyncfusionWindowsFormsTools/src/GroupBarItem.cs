using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;
using Syncfusion.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Syncfusion.Documentation;

namespace Syncfusion.Windows.Forms.Tools
{
	/// <summary>
	/// Represents an item in a GroupBar control.
	/// </summary>
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	[DefaultProperty("Client")]
	public class GroupBarItem : Component, ICustomTypeDescriptor
	{
		/// <summary>
		/// Client control associated with this item.
		/// </summary>
		[DocumentationExclude]
		protected Control wndClient = null;
		/// <summary>
		/// Indicates whether the item is enabled/disabled.
		/// </summary>
		[DocumentationExclude]
		protected bool bEnabled = true;
		/// <summary>
		/// Indicates whether the item is visible.
		/// </summary>
		[DocumentationExclude]
		protected bool bVisible = true;
		/// <summary>
		/// Text displayed in the item.
		/// </summary>
		[DocumentationExclude]
		protected string szText = String.Empty;
		/// <summary>
		/// Icon displayed in the item.
		/// </summary>
		[DocumentationExclude]
		protected Icon iItemIcon = null;
		/// <summary>
		/// Font to render the item text.
		/// </summary>
		[DocumentationExclude]
		protected Font ftText = null;
		/// <summary>
		/// Indicates whether the font has been changed by the user.
		/// </summary>
		[DocumentationExclude]
		protected bool bFontSet = false;
		/// <summary>
		/// Foreground color to render the item text.
		/// </summary>
		[DocumentationExclude]
		protected Color clrForeGround = SystemColors.ControlText;
		/// <summary>
		/// Indicates whether the foreground color has been changed by the user.
		/// </summary>
		[DocumentationExclude]
		protected bool bForeColorSet = false;
		/// <summary>
		/// Background brush to color the item.
		/// </summary>
		[DocumentationExclude]
		protected Brush brBackground = new SolidBrush(SystemColors.Control);
		/// <summary>
		/// Indicates whether the background color has been changed by the user.
		/// </summary>
		[DocumentationExclude]
		protected bool bBackColorSet = false;
		/// <summary>
		/// BorderColors to render the borders around the client area.
		/// </summary>
		[DocumentationExclude]
		protected BorderColors bdrColors = BorderColors.Default;
		/// <summary>
		/// Indicates whether the border colors has been changed by the user.
		/// </summary>
		[DocumentationExclude]
		protected bool bBorderColorsSet = false;
		/// <summary>
		/// Stores data about the GroupBarItem.
		/// </summary>
		[DocumentationExclude]
		protected object objTag = null;
		/// <summary>
		/// GroupBar control container.
		/// </summary>
		[DocumentationExclude]
		protected GroupBar groupBarCtrl = null;
		/// <summary>
		/// Indicates whether the item has to be hosted in the navigation pane of the parent GroupBar.
		/// </summary>
		[DocumentationExclude]
		protected bool bInNavigationPane = false;
		/// <summary>
		/// Icon displayed in the navigation pane.
		/// </summary>
		[DocumentationExclude]
		protected Icon iNavPaneIcon = null;

		/// <summary>
		/// Initializes a new instance of the <b>GroupBarItem</b> class.
		/// </summary>
		public GroupBarItem()
		{
		}

		PropertyChangedEventHandler propertyChangedHandler;

		[Browsable(false)]
		[Syncfusion.Documentation.DocumentationExclude]
		public event PropertyChangedEventHandler PropertyChanged
		{
			// The Synchronized attribute locks on this instance while handlers are added or
			// removed; raising the event in OnPropertyChanged takes no lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.propertyChangedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.propertyChangedHandler -= value;
			}
		}


		/// <summary>
		/// Raises the PropertyChanged event.
		/// </summary>
		protected void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			// With no subscribers, nothing happens.
			if (this.propertyChangedHandler != null)
				propertyChangedHandler(this, args);
		}
		/// <summary>
		/// Releases unmanaged and optionally managed resources
		/// </summary>
		/// <param name="bdispose">true to release managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool bdispose)
		{
			if(bdispose)
			{
				// The bar event handlers added in SetGroupBarControlReference are detached
				// before the references are dropped.
				if(groupBarCtrl != null)
				{
					groupBarCtrl.FontChanged -= new EventHandler(GroupBar_FontChanged);
					groupBarCtrl.ForeColorChanged -= new EventHandler(GroupBar_ForeColorChanged);
					groupBarCtrl.BackColorChanged -= new EventHandler(GroupBar_BackColorChanged);
				}
				wndClient = null;
				groupBarCtrl = null;
			}
			base.Dispose (bdispose);
		}

		#region EventHandlers
		/// <summary>
		/// Handler for the FontChanged event of the GroupBar.
		/// </summary>
		/// <param name="sender">Object which sent the event.</param>
		/// <param name="e">Arguments associated with the event.</param>
		protected void GroupBar_FontChanged(object sender, System.EventArgs e)
		{
			if(!bFontSet)
				ResetFont();
		}
		/// <summary>
		/// Handler for the ForeColorChanged event of the GroupBar.
		/// </summary>
		/// <param name="sender">Object which sent the event.</param>
		/// <param name="e">Arguments associated with the event.</param>
		protected void GroupBar_ForeColorChanged(object sender, System.EventArgs e)
		{
			if(!bForeColorSet)
				ResetForeColor();
		}
		/// <summary>
		/// Handler for the BackColorChanged event of the GroupBar.
		/// </summary>
		/// <param name="sender">Object which sent the event.</param>
		/// <param name="e">Arguments associated with the event.</param>
		protected void GroupBar_BackColorChanged(object sender, System.EventArgs e)
		{
			if(!bBackColorSet)
				ResetBackColor();
			if(!bBorderColorsSet)
				ResetClientBorderColors();
		}

		#endregion		
		#region GroupBarItem Public Properties
		/// <summary>
		/// Gets or sets the text of the item.
		/// </summary>
		[Localizable(true)]
		[Category("Appearance")]
		[Description("The text displayed in the GroupBarItem.")]
		public string Text
		{
			get
			{
				return szText;
			}
			set
			{
				// Ordinal string comparison; setting null when the text is empty still counts as a
				// change.
				if(szText != value)
				{
					szText = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Text"));
				}
			}
		}
		/// <summary>
		/// Gets or sets the client control associated with the item.
		/// </summary>
		[Category("Behavior")]
		[Description("The client control associated with this item.")]
		public Control Client
		{
			get
			{
				return wndClient;
			}
			set
			{
				if(wndClient != value)
				{
					// Valid value for client
					if(value != null)
					{
						// Designtime case?
						if(groupBarCtrl == null)
						{
							// Only save client reference 
							if(!value.IsHandleCreated)
								value.CreateControl();

							// Let the user worry about making the window visible.
							value.Visible = false;

							// Save our client handle
							wndClient = value;
						}
						else
						{
							/* WARNING ! It is dangerous to set the "client" to a child window. This
							 * is because if the client is destroyed, we will be destroyed as well. */
							if(!NativeMethods.IsChild(value.Handle, groupBarCtrl.Handle) && value != groupBarCtrl)
							{
								if(!value.IsHandleCreated)
									value.CreateControl();

								// Always make the window invisible
								value.Visible = false;

								// Save our client handle
								wndClient = value;
								
								// Validate that the new client is rooted at this form
								if(!groupBarCtrl.Controls.Contains(value))
									groupBarCtrl.Controls.Add(value);							
							}
						}
					}
					else
					{
						// Pass on to a temp variable
						Control c = wndClient;
						// Invalidate the client
						wndClient = null;
						// The old client is removed from the bar but not disposed; the caller
						// keeps ownership of it.
						if(groupBarCtrl != null)
							groupBarCtrl.Controls.Remove(c);
					}

					// Fire a property change notification.
					OnPropertyChanged(new PropertyChangedEventArgs("Client"));

				} // value distinct

			} // set
		}

		/// <summary>
		/// Indicates whether the item is visible.
		/// </summary>
		[Localizable(true)]
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Indicates whether the item is visible.")]
		public bool Visible
		{
			get
			{
				return bVisible;
			}
			set
			{
				if(bVisible != value)
				{
					bVisible = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Visible"));
				}
			}
		}

		/// <summary>
		/// Indicates whether the item is enabled/disabled.
		/// </summary>
		[Localizable(true)]
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Indicates whether the item is enabled/disabled.")]
		public bool Enabled
		{
			get
			{
				return bEnabled;
			}
			set
			{
				if(bEnabled != value)
				{
					bEnabled = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Enabled"));
				}
			}
		}
		/// <summary>
		/// Gets or sets the icon of the item.
		/// </summary>
		[Localizable(true)]
		[Category("Appearance")]
		[DefaultValue(null)]
		[Description("The icon displayed on the GroupBarItem.")]
		public Icon Icon
		{
			get
			{
				return iItemIcon;
			}
			set
			{
				if(iItemIcon != value)
				{
					iItemIcon = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Icon"));
				}
			}
		}
		/// <summary>
		/// Gets or sets the font used to draw the item text.
		/// </summary>
		[Localizable(true)]
		[Category("Appearance")]
		[Description("The font used to display the text in the GroupBarItem.")]
		public Font Font
		{
			get
			{
				return ftText;
			}
			set
			{
				// Reference comparison, so an equal but separate Font instance still raises the
				// event and marks the font as user-set.
				if(ftText != value)
				{
					ftText = value;
					bFontSet = true;
					OnPropertyChanged(new PropertyChangedEventArgs("Font"));
				}			
			}
		}
		/// <summary>
		/// Indicates whether the user has changed the default font.
		/// </summary>
		[DocumentationExclude]
		protected bool ShouldSerializeFont()
		{
			return bFontSet;
		}
		/// <summary>
		/// Resets the font used to render the item text to it's default.
		/// </summary>
		public void ResetFont()
		{
			// Assigning through the Font property sets bFontSet to true, so the flag must be
			// cleared afterwards or the item would stop following the bar's font.
			Font = groupBarCtrl.Font;
			bFontSet = false;
		}
		/// <summary>
		/// Gets or sets the foreground color used to draw the item text.
		/// </summary>
		[Category("Appearance")]
		[Description("The foreground color used to paint the text in the GroupBarItem.")]
		public Color ForeColor
		{
			get
			{
				return clrForeGround;
			}
			set
			{
				if(clrForeGround != value)
				{
					clrForeGround = value;
					bForeColorSet = true;
					OnPropertyChanged(new PropertyChangedEventArgs("ForeColor"));
				}
			}
		}
		/// <summary>
		/// Indicates whether the user has changed the default foreground color.
		/// </summary>
		[DocumentationExclude]
		protected bool ShouldSerializeForeColor()
		{
			return bForeColorSet;
		}
		/// <summary>
		/// Resets the foreground color to it's default.
		/// </summary>
		public void ResetForeColor()
		{
			// Same ordering as ResetFont: the setter marks the colour as user-set, and the next
			// line undoes that.
			ForeColor = groupBarCtrl.ForeColor;
			bForeColorSet = false;
		}
		/// <summary>
		/// Gets or sets the background color.
		/// </summary>
		/// <remarks>This property uses the <see cref="BackgroundBrush"/> property to get or set the color. 
		/// Therefore, if the existing brush is not an instance of SolidBrush, then this property will return 
		/// the back color set on the GroupBar control.</remarks>
		[Category("Appearance")]
		[Description("The background color used to fill the GroupBarItem.")]
		public Color BackColor
		{
			get
			{
				// A brush of any other kind, such as a gradient, has no single colour, so the
				// parent's back colour is reported instead, which needs a parent to be set.
				if(brBackground is SolidBrush)
					return (brBackground as SolidBrush).Color;
				else
					return groupBarCtrl.BackColor;
			}
			set
			{
				// A new brush is created rather than changing the existing one, so a brush handed
				// out earlier by BackgroundBrush keeps its old colour.
				if(brBackground is SolidBrush)
				{
					if((brBackground as SolidBrush).Color != value)
					{
						brBackground = new SolidBrush(value);
						bBackColorSet = true;
						OnPropertyChanged(new PropertyChangedEventArgs("BackColor"));
					}
				}
				else
				{
					// Any non-solid brush is replaced even though the colours cannot be compared,
					// so this branch always raises the change event.
					brBackground = new SolidBrush(value);
					bBackColorSet = true;
					OnPropertyChanged(new PropertyChangedEventArgs("BackColor"));
				}
			}
		}
		/// <summary>
		/// Indicates whether the user has changed the default background color.
		/// </summary>
		[DocumentationExclude]
		protected bool ShouldSerializeBackColor()
		{
			return bBackColorSet;
		}
		/// <summary>
		/// Resets the background color to it's default.
		/// </summary>
		public void ResetBackColor()
		{
			// The setter marks the back colour as user-set, and the next line undoes that.
			BackColor = groupBarCtrl.BackColor;
			bBackColorSet = false;
		}
		/// <summary>
		/// Gets or sets the background brush.
		/// </summary>
		[Browsable(false)]
		public Brush BackgroundBrush
		{
			get
			{
				return brBackground;
			}
			set
			{
				if(brBackground != value)
				{
					brBackground = value;
					// Any brush assignment counts as a user change for BackColor serialization as
					// well.
					bBackColorSet = true;
					OnPropertyChanged(new PropertyChangedEventArgs("BackgroundBrush"));
				}
			}
		}

		/// <summary>
		/// Gets or sets the client border colors.
		/// </summary>
		[Category("Appearance")]
		[Description("The colors used to draw the borders around the client control.")]
		public BorderColors ClientBorderColors
		{
			get
			{
				return bdrColors;
			}
			set
			{
				// Compared side by side because BorderColors is compared here by its four colours
				// only.
				if(!(bdrColors.Left == value.Left
					&& bdrColors.Top == value.Top
					&& bdrColors.Right == value.Right
					&& bdrColors.Bottom == value.Bottom))
				{
					bdrColors = value;
					bBorderColorsSet = true;
					OnPropertyChanged(new PropertyChangedEventArgs("ClientBorderColors"));
				}
			}
		}
		/// <summary>
		/// Indicates whether the user has changed the default border colors.
		/// </summary>
		[DocumentationExclude]
		protected bool ShouldSerializeClientBorderColors()
		{
			return bBorderColorsSet;
		}
		/// <summary>
		/// Resets the border colors to its default.
		/// </summary>
		public void ResetClientBorderColors()
		{			
			Color clrShadow = groupBarCtrl.BackColor;

			/* Set the left and top colors to the same color and the right and
			 * bottom colors to the same color. This will emulate the GroupBox
			 * control with no button style under XP */
			Color darkColor = ControlPaint.DarkDark(groupBarCtrl.BackColor);
			// Left and top get the darkest shade of the bar's back colour, while right and bottom
			// get the back colour itself.
			ClientBorderColors = new BorderColors(darkColor,
				darkColor,
				clrShadow,
				clrShadow);

			// Cleared after the assignment because the ClientBorderColors setter always marks the
			// colours as user-set.
			bBorderColorsSet = false;
		}
		/// <summary>
		/// Gets or sets data about the GroupBarItem.
		/// </summary>
		[Category("Data")]
		[Description("Gets or sets the object that contains data about the item.")]
		[DefaultValue(null)]
		[TypeConverter(typeof(System.ComponentModel.StringConverter))]
		public object Tag
		{
			get
			{
				return objTag;
			}
			set
			{
				// Raises no PropertyChanged, unlike the other setters.
				objTag = value;
			}
		}
		/// <summary>
		/// Gets the GroupBar parent for this item.
		/// </summary>
		[Browsable(false)]
		public GroupBar GroupBar
		{
			get
			{
				return groupBarCtrl;
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether the item has to be hosted in the navigation pane of the parent GroupBar.
		/// </summary>
		[Localizable(true)]
		[Category("Stacked Mode")]
		[DefaultValue(false)]
		[Description("Indicates whether the item should be added to the GroupBar's navigation pane.")]
		public bool InNavigationPane
		{
			get
			{
				return bInNavigationPane;
			}
			set
			{
				if(bInNavigationPane != value)
				{
					// Only a true value is refused when the parent is not stacked; clearing the
					// flag, or setting it before a parent reference exists, is always accepted.
					if(value && groupBarCtrl != null && !groupBarCtrl.StackedMode)
						throw new ApplicationException("This property can be set only when the GroupBar is in the StackedMode.");
					bInNavigationPane = value;
					OnPropertyChanged(new PropertyChangedEventArgs("InNavigationPane"));
				}
			}
		}
		/// <summary>
		/// Gets or sets the icon displayed associated with this item in a GroupBar's navigation pane.
		/// </summary>
		[Localizable(true)]
		[Category("Stacked Mode")]
		[DefaultValue(null)]
		[Description("The icon representing the item in the GroupBar's navigation pane.")]
		public Icon NavigationPaneIcon
		{
			get
			{
				return iNavPaneIcon;
			}
			set
			{
				if(iNavPaneIcon != value)
				{
					iNavPaneIcon = value;
					OnPropertyChanged(new PropertyChangedEventArgs("NavigationPaneIcon"));
				}
			}
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Indicates if this item is created at designtime.
		/// </summary>
		[DocumentationExclude]
		protected internal bool InDesignMode
		{
			get
			{
				return this.DesignMode;
			}
		}

		/// <summary>
		/// Internal function to set the parent GroupBar reference.
		/// </summary>
		protected internal void SetGroupBarControlReference(GroupBar ctrl)
		{
			// A null argument only clears the reference; every Reset method and the non-solid
			// branch of the BackColor getter then dereference groupBarCtrl and need a parent.
			groupBarCtrl = ctrl;

			// We need to track any changes in the appearance and update our appearance accordingly
			if(groupBarCtrl != null)
			{
				// Unset appearance values are copied from the parent before the change handlers
				// are attached, so the item starts out matching the bar. Font and fore colour are
				// written to the fields directly and stay marked as not user-set, while the back
				// colour goes through the property.
				if(!bFontSet)
					ftText = groupBarCtrl.Font;
				if(!bForeColorSet)
					clrForeGround = groupBarCtrl.ForeColor;
				// ResetBackColor goes through BackColor and then clears bBackColorSet, so the
				// back colour stays marked as not user-set.
				if(!bBackColorSet)
					ResetBackColor();

				// Handlers are added each time a non-null bar is passed in and are never removed
				// here, so calling this again with the same bar makes each parent change run the
				// reset more than once.
				groupBarCtrl.FontChanged += new EventHandler(GroupBar_FontChanged);
				groupBarCtrl.ForeColorChanged += new EventHandler(GroupBar_ForeColorChanged);
				groupBarCtrl.BackColorChanged += new EventHandler(GroupBar_BackColorChanged);
			}

		}
		#endregion

		#region ICustomTypeDescriptor Members
		[DocumentationExclude]
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
		{
			// The third argument makes TypeDescriptor skip this custom descriptor, which avoids
			// re-entering this method and recursing without end.
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, attributes, true);
			bool bstackfound = false;
			foreach(PropertyDescriptor pd in pdc)
			{
				// Only the presence of the category is tested here; the count of matching
				// descriptors is fixed by the array size below rather than counted.
				if(pd.Category == "Stacked Mode")
				{
					bstackfound = true;
					break;
				}
			}

			/* If stacked related properties are found and the parent GroupBar is in the default mode,
			 * remove the related properties from our custom type descriptor */
			if(bstackfound && groupBarCtrl != null && !groupBarCtrl.StackedMode)
			{
				// Sized on the assumption that exactly two descriptors, InNavigationPane and
				// NavigationPaneIcon, carry the "Stacked Mode" category; adding or recategorising
				// a property in that category makes this array the wrong size and the fill loop
				// below overruns or leaves null slots.
				PropertyDescriptor[] pdcs = new PropertyDescriptor[pdc.Count - 2];
				int i = 0;
				foreach(PropertyDescriptor pd in pdc)
				{
					if(pd.Category != "Stacked Mode")
						pdcs[i++] = pd;
				}
				return new PropertyDescriptorCollection(pdcs);
			}
			else
				return pdc;
			
		}
		[DocumentationExclude]
		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}
		[DocumentationExclude]
		string ICustomTypeDescriptor.GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}
		[DocumentationExclude]
		string ICustomTypeDescriptor.GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}
		[DocumentationExclude]
		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}
		[DocumentationExclude]
		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}
		[DocumentationExclude]
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}
		[DocumentationExclude]
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}
		[DocumentationExclude]
		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}
		[DocumentationExclude]
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			return TypeDescriptor.GetProperties(this, true);
		}
		[DocumentationExclude]
		object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
		{			
			// get the editor for this class type         
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}
		[DocumentationExclude]
		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}
		#endregion
	}

	/// <summary>
	/// Provides information about the ProvideGroupBarItemBrush event.
	/// </summary>
	public class ProvideGroupBarItemBrushEventArgs : EventArgs
	{
		/// <summary>
		/// Index of the item in the bar, not the item itself; the brush starts out null until a
		/// handler supplies one.
		/// </summary>
		int nIndex;
		Brush brBackground;
		Rectangle rcBounds;

		/// <summary>
		/// Initializes a new instance of the ProvideGroupBarItemBrushEventArgs class 
		/// with a client item, and the corresponding bounds of the item.
		/// </summary>
		public ProvideGroupBarItemBrushEventArgs(int item, Rectangle bounds)
		{
			nIndex = item;
			rcBounds = bounds;
		}

		/// <summary>
		/// Gets the index of the client GroupBarItem.
		/// </summary>
		public int Item
		{
			get
			{
				return nIndex;
			}
		}

		/// <summary>
		/// Gets the bounds of the client GroupBarItem.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				return rcBounds;
			}
		}

		/// <summary>
		/// Gets or sets a brush that represents the background brush for this GroupBarItem.
		/// </summary>
		public Brush BackgroundBrush
		{
			get
			{
				return brBackground;
			}
			set
			{
				brBackground = value;
			}
		}
		
	}
	
	/// <summary>
	/// Provides information about the ClientClosing, ItemBeingRemoved, and ItemRemoved events.
	/// </summary>
	public class GroupBarItemEventArgs : EventArgs
	{
		GroupBarItem gbItem;

		/// <summary>
		/// Gets the GroupBarItem being removed from the GroupBar.
		/// </summary>
		public GroupBarItem Item
		{
			get
			{
				return gbItem;
			}
		}

		/// <summary>
		/// Initializes a new instance of the GroupBarItemEventArgs class with the GroupBarItem  being removed from the GroupBar.
		/// </summary>
		public GroupBarItemEventArgs(GroupBarItem item)
		{
			gbItem = item;
		}
	}
	
	/// <summary>
	/// Provides data for the NavigationPaneDropDownClick event.
	/// </summary>
	public class NavigationPaneDropDownClickEventArgs : EventArgs
	{
		IContextMenuProvider menuProvider;

		/// <summary>
		/// Gets the IContextMenuProvider object that stores the data for the context menu to be displayed.
		/// </summary>
		public IContextMenuProvider ContextMenuProvider
		{
			get
			{
				return menuProvider;
			}
		}

		/// <summary>
		/// Initializes a new instance of the NavigationPaneDropDownClickEventArgs class with the context menu menu to be displayed.
		/// </summary>
		public NavigationPaneDropDownClickEventArgs(IContextMenuProvider provider)
		{
			menuProvider = provider;
		}
	}
}
