/*
 * Shows the properties of the selected media items in a categorized PropertyGrid, with a panel
 * below it listing the tags all of them share. The grid is filled in three stages:
 * RefreshPropertyTypes turns the active library's property types into general, audio and video
 * PropertySpec lists, and UpdatePropertyBag picks from those lists according to the current
 * selection and binds a new PropertyBag to the grid. The bag's GetValue and SetValue events then
 * read values from the selected items and write edits back through the controller's worker queue.
 * Controller library events, hooked once in OnLoad and unhooked in Dispose, rerun these stages
 * whenever property types or item properties change.
 */
namespace Sony.RaldaVo.MediaMgr.UI {
    using System;
    using ValueType = Sony.RaldaVo.MediaMgr.ValueType;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Sony.RaldaVo.Controls;
    using Sony.RaldaVo.Kernel;

    using NullableTypes;

    //======================================================================
    // Class - UIPropertiesControl.
    // Represents a rectangular control that displays a property form.
    //======================================================================
    public class UIPropertiesControl : SonyUserControl {

        /// <summary>
        /// Grid that displays whatever PropertyBag UpdatePropertyBag last assigned; the splitter
        /// resizes it.
        /// </summary>
        private System.Windows.Forms.PropertyGrid propertyGrid1;

        // add a component container to contain other components
        private System.ComponentModel.Container components;

        // property bag holding the property specification array used to populate the property form
        // in the order in which they should appear.
        // The category name is passed to the constructor of the PropertySpec class
        private PropertyBag m_propertyBag = null;

        /// <summary>
        /// Shared resource lookup used for category titles, the tag panel title and message text.
        /// </summary>
        private ResourceFactory m_rf;
        /// <summary>
        /// Private copy of the current selection, replaced by SelectedItemsChanged and cleared when
        /// a library opens; read by the bag event handlers and the tag panel.
        /// </summary>
        private IList m_selectedItems;

        /// <summary>
        /// PropertyType objects of the tag properties that every selected item has, sorted by
        /// display name; drawn by panelTags_Paint.
        /// </summary>
        private ArrayList m_commonTags;     // array of property types
        /// <summary>
        /// Spec lists rebuilt by RefreshPropertyTypes; each spec's Tag holds its PropertyType,
        /// which the bag handlers cast back.
        /// </summary>
        private IList m_generalPropertySpecs;
        private IList m_audioPropertySpecs;
        private IList m_videoPropertySpecs;


        /// <summary>
        /// The margins below size panelTags in UpdateCommonTags; panelTags_Paint uses the same
        /// amounts as literals, so the two must change together.
        /// </summary>
        private HotSplitter splitter1;
        private SonyPanel panelTags;
        private SonyPanel panelFiller;
        private const int PanelTags_TopMargin = 5;
        private const int PanelTags_LeftMargin = 5;
        private const int PanelTags_BottomMargin = 5;
        private const int PanelTags_InterItemSpace = 3;

        /// <summary>
        /// Parses formatted numeric text typed into the grid for Int64 properties.
        /// </summary>
        private PropertyFace m_pf;
        /// <summary>
        /// Persisted settings, loaded in OnLoad; only the splitter position is read and written
        /// here.
        /// </summary>
        private PropertiesControlPersistToApp m_PersistState;

        /// <summary>
        /// Orders PropertyType objects by DisplayName with string.CompareTo; throws
        /// ArgumentException if either argument is not a PropertyType, so m_commonTags must hold
        /// only PropertyType objects.
        /// </summary>
        private class TagDisplayNameComparer : IComparer {
            #region IComparer Members
            public int Compare(object x, object y) {
                PropertyType ptx = x as PropertyType;
                PropertyType pty = y as PropertyType;

                if (ptx != null && pty != null) {
                    return ptx.DisplayName.CompareTo(pty.DisplayName);
                } else {
                    throw new ArgumentException("TagDisplayNameComparer can only compare non-null property type objects.");
                }
            }
            #endregion
        }

		//------------------------------------------------------------------
		// Constructor
		//------------------------------------------------------------------
		public UIPropertiesControl() {
            // InitializeComponent must run before the ControlToResize assignment below, because it
            // is what creates splitter1 and propertyGrid1.
            this.EnableDoubleBuffering();
			// This call is required by the Windows.Forms Designer. As part of your control logic, you 
			// must call InitializeComponent(); after you set up your
			// property spec array
			InitializeComponent();
          
            // The lists start empty, so the grid and tag panel stay empty until OnLoad or a
            // library event fills them.
            m_rf = ResourceFactory.GetInstance();
			m_selectedItems = new ArrayList();
			m_commonTags = new ArrayList();
            m_generalPropertySpecs = new ArrayList();
            m_audioPropertySpecs = new ArrayList();
            m_videoPropertySpecs = new ArrayList();
            m_pf = new PropertyFace();

            // Dragging the splitter resizes the property grid.
            this.splitter1.ControlToResize = this.propertyGrid1;
        }

        /// <summary>
        /// Rebuilds the three spec lists from every property type of the active library; with no
        /// active library the lists are just left empty. UpdatePropertyBag reads these lists, so it
        /// must be called after this whenever property types change.
        /// </summary>
        private void RefreshPropertyTypes() {
            MediaMgrController controller = MediaMgrController.GetInstance();

            // Initialize the three property spec lists.
            m_generalPropertySpecs.Clear();
            m_audioPropertySpecs.Clear();
            m_videoPropertySpecs.Clear();

            if (controller.MediaLibraryManager.GetActiveLibrary() != null) {
                // Get all the property types for the various items.
                ICollection propertyTypes = controller.ItemManager.FindAllPropertyTypes();

                foreach (PropertyType propertyType in propertyTypes) {
                    IList propertySpecList;
                    // The helper picks both the category title and the target list; a null result
                    // means the type is not shown in the grid.
                    string category = GetCategoryForPropertyTypeEnum(propertyType, out propertySpecList);

                    if (category != null && propertySpecList != null) {
                        Type propertyValueType = null;
                        // Enum and Tag values are edited as int; any ValueType not listed leaves
                        // the spec type null.
                        switch (propertyType.ValueType) {
                            case ValueType.Boolean:
                                propertyValueType = typeof(System.Boolean); break;
                            case ValueType.DateTime:
                                propertyValueType = typeof(DateTime); break;
                            case ValueType.Double:
                                propertyValueType = typeof(double); break;
                            case ValueType.Int64:
                                propertyValueType = typeof(long); break;
                            case ValueType.String:
                                propertyValueType = typeof(string); break;
                            case ValueType.Enum:
                                propertyValueType = typeof(int);
                                break;
                            case ValueType.Tag:
                                propertyValueType = typeof(int);
                                break;
                        }

                        PropertySpec propertySpec = new PropertySpec(propertyType.DisplayName, propertyValueType, category);
                        // The handlers and PropertyConverter find the PropertyType through this
                        // Tag.
                        propertySpec.Tag = propertyType;

                        // Factor out all of the special case property processing into a Convert class.
                        propertySpec.ConverterTypeName = typeof(PropertyConverter).AssemblyQualifiedName;

                        // Read-only types get ReadOnlyAttribute so the grid does not let them be
                        // edited; in multi-selection UpdatePropertyBag drops them completely.
                        if (propertyType.IsReadOnly) {
                            propertySpec.Attributes = new Attribute[] { ReadOnlyAttribute.Yes };
                        }

                        propertySpecList.Add(propertySpec);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a property type to its grid category and spec list. User-defined Tag types and the
        /// listed file flags return null for both and are skipped; user-defined types go under the
        /// custom title, the listed audio and video kinds under their titles, and everything else
        /// under the general title.
        /// </summary>
        private string GetCategoryForPropertyTypeEnum(PropertyType pt, out IList list) {
            switch (pt.PropertyTypeEnum) {
                case PropertyTypeEnum.UserDefined:
                    // User-defined tag properties are shown in the tag panel rather than the grid.
                    if (pt.ValueType == ValueType.Tag) {
                        list = null;
                        return null;
                    }
                    list = m_generalPropertySpecs;
                    return m_rf.GetString("propertiesPane.CustomTitle");

                case PropertyTypeEnum.FileFormat:
                case PropertyTypeEnum.TagSummary:
                case PropertyTypeEnum.HasVideo:
                case PropertyTypeEnum.HasAudio:
                case PropertyTypeEnum.HasMIDI:
                case PropertyTypeEnum.HasImage:
                case PropertyTypeEnum.FileExtension:
                case PropertyTypeEnum.IsOffline:
                    list = null;
                    return null;

                case PropertyTypeEnum.Samplerate:
                case PropertyTypeEnum.Channels:
                case PropertyTypeEnum.BitDepth:
                case PropertyTypeEnum.ACID_Type:
                case PropertyTypeEnum.ACID_BeatCount:
                case PropertyTypeEnum.ACID_Tempo:
                case PropertyTypeEnum.ACID_RootNote:
                case PropertyTypeEnum.TrackNumber:
                case PropertyTypeEnum.DiscNumber:
                case PropertyTypeEnum.Album:
                case PropertyTypeEnum.Composer:
                case PropertyTypeEnum.Year:
                    list = m_audioPropertySpecs;
                    return m_rf.GetString("propertiesPane.AudioTitle");

                case PropertyTypeEnum.FrameWidth:
                case PropertyTypeEnum.FrameHeight:
                case PropertyTypeEnum.TapeName:
                case PropertyTypeEnum.FrameRate:
                case PropertyTypeEnum.FieldOrder:
                case PropertyTypeEnum.AlphaChannelMode:
                case PropertyTypeEnum.PixelAspectRatio:
                case PropertyTypeEnum.EXIF_DateOriginalUtc:
                case PropertyTypeEnum.EXIF_Make:
                case PropertyTypeEnum.EXIF_Model:
                    list = m_videoPropertySpecs;
                    return m_rf.GetString("propertiesPane.VideoTitle");

                default:
                    list = m_generalPropertySpecs;
                    return m_rf.GetString("propertiesPane.GeneralTitle");
            }
        }

        /// <summary>
        /// Builds a fresh PropertyBag for the current selection and hands it to the grid. Handlers
        /// are taken off the old bag first so it raises no more events into this control. Audio
        /// specs are included only when every selected item has audio, video specs only when every
        /// item has video or an image. Example: item A has audio and video, item B only an image;
        /// after B fHasAudio is false and fHasVideo stays true, so the bag gets general plus video
        /// specs.
        /// </summary>
        private void UpdatePropertyBag() {
            if (m_propertyBag != null) {
                m_propertyBag.GetValue -= new PropertySpecEventHandler(PropertyBag_GetValue);
                m_propertyBag.SetValue -= new PropertySpecEventHandler(PropertyBag_SetValue);
            }
            // Walk through all the selected items.
            // If any of them has audio, then drop in the audio specified properties.
            // Else see if we need to do the same for any of the other two categories.
            bool fHasAudio = true;
            bool fHasVideo = true;
            // Stops scanning once both flags are false, since neither can become true again.
            foreach (IItem item in m_selectedItems) {
                if (!item.HasAudio) {
                    fHasAudio = false;
                }
                if (!item.HasVideo && !item.HasImage) {
                    fHasVideo = false;
                }
                if (!fHasAudio && !fHasVideo) {
                    break;
                }
            }

            // Using the property spec array that was set when 
            // the control was instantiated, create a new 
            // PropertyBag object.
            var newPropertyBag = new PropertyBag();

            // An empty selection leaves the bag with no properties, giving an empty grid.
            if (m_selectedItems.Count > 0) {
                // With several items one value is written to all of them, so read-only specs are
                // left out; a single item shows them as well.
                if (m_selectedItems.Count > 1) {
                    foreach (PropertySpec spec in m_generalPropertySpecs) {
                        PropertyType pt = (PropertyType)spec.Tag;
                        if (!pt.IsReadOnly) {
                            newPropertyBag.Properties.Add(spec);
                        }
                    }

                    if (fHasAudio) {
                        foreach (PropertySpec spec in m_audioPropertySpecs) {
                            PropertyType pt = (PropertyType)spec.Tag;
                            if (!pt.IsReadOnly) {
                                newPropertyBag.Properties.Add(spec);
                            }
                        }
                    }

                    if (fHasVideo) {
                        foreach (PropertySpec spec in m_videoPropertySpecs) {
                            PropertyType pt = (PropertyType)spec.Tag;
                            if (!pt.IsReadOnly) {
                                newPropertyBag.Properties.Add(spec);
                            }
                        }
                    }
                } else {
                    foreach (PropertySpec spec in m_generalPropertySpecs) {
                        newPropertyBag.Properties.Add(spec);
                    }

                    if (fHasAudio) {
                        foreach (PropertySpec spec in m_audioPropertySpecs) {
                            newPropertyBag.Properties.Add(spec);
                        }
                    }

                    if (fHasVideo) {
                        foreach (PropertySpec spec in m_videoPropertySpecs) {
                            newPropertyBag.Properties.Add(spec);
                        }
                    }
                }
            }


            // Update the event handlers.
            newPropertyBag.GetValue += new PropertySpecEventHandler(PropertyBag_GetValue);
            newPropertyBag.SetValue += new PropertySpecEventHandler(PropertyBag_SetValue);

            // Keeping the bag in m_propertyBag lets the next call unhook it and lets a library
            // refresh rebind it.
            m_propertyBag = newPropertyBag;
            propertyGrid1.SelectedObject = newPropertyBag;
        }

        /// <summary>
        /// Supplies each displayed value. For exactly one selected item it reads the value through
        /// the PropertyType in the spec's Tag; for several items every field shows an empty string
        /// instead of choosing one item's value.
        /// </summary>
        private void PropertyBag_GetValue(object sender, PropertySpecEventArgs e) {
            // this event is raised by the PropertyGrid control
            // each time it needs to display the value for a
            // given property.

            // will vary slightly depending on whether we
            // are in singleton or multiselect mode
            if (m_selectedItems.Count == 1) {
                PropertyType pt = (PropertyType)e.Property.Tag;
                IItem item = (IItem)m_selectedItems[0];

                e.Value = item.GetProperty(pt);
            } else {
                // empty because we have 2 or more items selected
                e.Value = string.Empty;
            }
        }

        /// <summary>
        /// Checks an edited value and writes it to every selected item. Int64 text is parsed,
        /// Rating must lie from 0 to 5, and an empty string deletes the property; String values
        /// longer than MaxLength are refused. A rejected value shows an error box and writes
        /// nothing; value types other than Int64 and String are not written at all.
        /// </summary>
        private void PropertyBag_SetValue(object sender, PropertySpecEventArgs e) {
            bool fSetValue = false;
            bool fDeleteValue = false;
            String valueString = e.Value as string;
            Object value = null;

            PropertyType pt = (PropertyType)e.Property.Tag;

            // If the property type is int64, try parsing the
            // string into an 64bit integer.
            if (pt.ValueType == ValueType.Int64) {
                // Validate
                bool fIsValidateFail = true;
                try {
                    // Rating is parsed the same way but checked against the range 0 to 5
                    // inclusive; for example 7 shows the rating error and sets nothing.
                    if (pt.PropertyTypeEnum == PropertyTypeEnum.Rating) {
                        // Rating is special - we don't want a formatted value (it doesn't
                        // have a multiplier and the number is only "value".
                        // Hit the no-conversion case.
                        long ratingValue = m_pf.ParseFormattedInt(valueString);
                        if (ratingValue >= 0 && ratingValue <= 5) {
                            value = ratingValue;
                            fSetValue = true;
                            fIsValidateFail = false;
                        } else {
                            ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
                            MessageBoxCustom.Show(
                                            MediaMgrController.GetInstance().AppFrameWindow,
                                            rf.GetString("invalidRating", 0, 5),
                                            rf.GetString("msgBoxTitle"),
                                            MessageBoxCustomButtons.OK,
                                            MessageBoxCustomIcon.Error);
                            // Cleared here so that the generic number error below is not shown on
                            // top of the rating error.
                            fIsValidateFail = false;
                        }
                    } else {
                        // For non-editable values (e.g. Duration) we may be
                        // given an empty string to process instead of a
                        // nummeric value.
                        if (valueString == string.Empty) {
                            // An empty string is treated as a delete; the 0 only keeps value
                            // non-null so the write step below runs.
                            fDeleteValue = true;
                            value = 0;
                            fSetValue = true;
                            fIsValidateFail = false;
                        } else {
                            long v = m_pf.ParseFormattedInt(valueString);
                            value = v;
                            fSetValue = true;
                            fIsValidateFail = false;
                        }
                    }
                } catch (System.FormatException) {
                    // Do nothing... the validate fail logic will result in an error message
                } catch (System.OverflowException) {
                    // Do nothing... the validate fail logic will result in an error message
                }
                // Reached when ParseFormattedInt threw a FormatException or OverflowException,
                // before any flag was cleared.
                if (fIsValidateFail) {
                    ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
                    MessageBoxCustom.Show(
                                    MediaMgrController.GetInstance().AppFrameWindow,
                                    rf.GetString("invalidNumber", valueString),
                                    rf.GetString("msgBoxTitle"),
                                    MessageBoxCustomButtons.OK,
                                    MessageBoxCustomIcon.Error);
                }
            } else if (pt.ValueType == ValueType.String) {
                // Over-long strings show a message naming the property and its limit, and are not
                // written.
                if (((NullableInt32)valueString.Length > pt.MaxLength)) {
                    ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
                    var msg = rf.GetString("stringTooLongWithArgs", pt.DisplayName, pt.MaxLength);
                    MessageBoxCustom.Show(
                                    MediaMgrController.GetInstance().AppFrameWindow,
                                    msg,
                                    rf.GetString("msgBoxTitle"),
                                    MessageBoxCustomButtons.OK,
                                    MessageBoxCustomIcon.Error);
                } else {
                    value = valueString;
                    fSetValue = true;
                }
            }

            if (fSetValue && value != null) {
                MediaMgrController controller = MediaMgrController.GetInstance();

                if (fDeleteValue) {
                    // The worker gets a copy of the selection, so a selection change while it runs
                    // does not alter the list it works on.
                    controller.DeletePropertyForItemsUsingWorker(new ArrayList(m_selectedItems), pt);
                } else {
                    controller.SetPropertyForItemsUsingWorker(new ArrayList(m_selectedItems), pt, value);
                }

                // Block the main thread until propogation is complete so that we don't write
                // in a stale saved state for any problematic item
                // If the worker will ever multi-thread this will have to be dealt with.
                controller.WaitForWorkerQueueToEmpty();
            }
        }

		//------------------------------------------------------------------
		// Dispose
		//------------------------------------------------------------------
		// Clean up any resources being used.
		protected override void Dispose( bool disposing ) {
			// Only a disposing call unhooks the controller events added in OnLoad and saves the
			// splitter position; skipping the unhook would let the controller keep calling into a
			// disposed control.
			if( disposing ) {
                if (MediaMgrController.NotInVisualStudioDesignMode) {
                    MediaMgrController controller = MediaMgrController.GetInstance();
                    controller.MediaLibraryOpening -= new MediaMgrController.MediaLibraryOpeningHandler(controller_MediaLibraryOpening);
                    controller.MediaLibraryRefresh -= new MediaMgrController.MediaLibraryRefreshHandler(controller_MediaLibraryRefresh);
                    controller.MediaLibraryClosing -= new MediaMgrController.MediaLibraryClosingHandler(controller_MediaLibraryClosing);

                    // m_PersistState is null if OnLoad never ran its setup, such as in the
                    // designer, so nothing is saved then.
                    if (m_PersistState != null) {
                        m_PersistState.SplitterPosition = this.splitter1.SplitPosition;
                        m_PersistState.Save(MediaMgrController.GetInstance().HostAppConfigMgr);
                    }
                }
				if (components != null) {
					components.Dispose();
				}
            }
            // Base disposal runs in both cases, after the control's own cleanup.
            base.Dispose( disposing );
		}
			
		//------------------------------------------------------------------
		// InitializeComponent
		//------------------------------------------------------------------
		// Required method for Designer support - do not modify
		// the contents of this method with the code editor
		private void InitializeComponent() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIPropertiesControl));
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.splitter1 = new Sony.RaldaVo.Controls.HotSplitter();
            this.panelTags = new Sony.RaldaVo.Controls.SonyPanel();
            this.panelFiller = new Sony.RaldaVo.Controls.SonyPanel();
            this.panelFiller.SuspendLayout();
            this.SuspendLayout();
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.AccessibleDescription = resources.GetString("propertyGrid1.AccessibleDescription");
            this.propertyGrid1.AccessibleName = resources.GetString("propertyGrid1.AccessibleName");
            this.propertyGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("propertyGrid1.Anchor")));
            this.propertyGrid1.BackColor = System.Drawing.SystemColors.Window;
            this.propertyGrid1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("propertyGrid1.BackgroundImage")));
            this.propertyGrid1.CommandsBackColor = System.Drawing.Color.Red;
            this.propertyGrid1.CommandsVisibleIfAvailable = true;
            this.propertyGrid1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("propertyGrid1.Dock")));
            this.propertyGrid1.Enabled = ((bool)(resources.GetObject("propertyGrid1.Enabled")));
            this.propertyGrid1.Font = ((System.Drawing.Font)(resources.GetObject("propertyGrid1.Font")));
            this.propertyGrid1.HelpBackColor = System.Drawing.Color.Magenta;
            this.propertyGrid1.HelpVisible = ((bool)(resources.GetObject("propertyGrid1.HelpVisible")));
            this.propertyGrid1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("propertyGrid1.ImeMode")));
            this.propertyGrid1.LargeButtons = false;
            this.propertyGrid1.LineColor = System.Drawing.SystemColors.Control;
            this.propertyGrid1.Location = ((System.Drawing.Point)(resources.GetObject("propertyGrid1.Location")));
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propertyGrid1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("propertyGrid1.RightToLeft")));
            this.propertyGrid1.Size = ((System.Drawing.Size)(resources.GetObject("propertyGrid1.Size")));
            this.propertyGrid1.TabIndex = ((int)(resources.GetObject("propertyGrid1.TabIndex")));
            this.propertyGrid1.Text = resources.GetString("propertyGrid1.Text");
            this.propertyGrid1.ToolbarVisible = false;
            this.propertyGrid1.ViewBackColor = System.Drawing.SystemColors.Window;
            this.propertyGrid1.ViewForeColor = System.Drawing.SystemColors.WindowText;
            this.propertyGrid1.Visible = ((bool)(resources.GetObject("propertyGrid1.Visible")));
            // 
            // splitter1
            // 
            this.splitter1.AccessibleDescription = resources.GetString("splitter1.AccessibleDescription");
            this.splitter1.AccessibleName = resources.GetString("splitter1.AccessibleName");
            this.splitter1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("splitter1.Anchor")));
            this.splitter1.BackColor = System.Drawing.SystemColors.Control;
            this.splitter1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("splitter1.BackgroundImage")));
            this.splitter1.ControlToResize = null;
            this.splitter1.Cursor = System.Windows.Forms.Cursors.HSplit;
            this.splitter1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("splitter1.Dock")));
            this.splitter1.Enabled = ((bool)(resources.GetObject("splitter1.Enabled")));
            this.splitter1.Font = ((System.Drawing.Font)(resources.GetObject("splitter1.Font")));
            this.splitter1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("splitter1.ImeMode")));
            this.splitter1.Interval = 4;
            this.splitter1.Location = ((System.Drawing.Point)(resources.GetObject("splitter1.Location")));
            this.splitter1.Name = "splitter1";
            this.splitter1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("splitter1.RightToLeft")));
            this.splitter1.Size = ((System.Drawing.Size)(resources.GetObject("splitter1.Size")));
            this.splitter1.SplitPosition = 40;
            this.splitter1.TabIndex = ((int)(resources.GetObject("splitter1.TabIndex")));
            this.splitter1.TabStop = false;
            this.splitter1.Text = resources.GetString("splitter1.Text");
            this.splitter1.Visible = ((bool)(resources.GetObject("splitter1.Visible")));
            // 
            // panelTags
            // 
            this.panelTags.AccessibleDescription = resources.GetString("panelTags.AccessibleDescription");
            this.panelTags.AccessibleName = resources.GetString("panelTags.AccessibleName");
            this.panelTags.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelTags.Anchor")));
            this.panelTags.AutoScroll = ((bool)(resources.GetObject("panelTags.AutoScroll")));
            this.panelTags.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelTags.AutoScrollMargin")));
            this.panelTags.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelTags.AutoScrollMinSize")));
            this.panelTags.BackColor = System.Drawing.SystemColors.Window;
            this.panelTags.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelTags.BackgroundImage")));
            this.panelTags.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelTags.Dock")));
            this.panelTags.Enabled = ((bool)(resources.GetObject("panelTags.Enabled")));
            this.panelTags.Font = ((System.Drawing.Font)(resources.GetObject("panelTags.Font")));
            this.panelTags.ForeColor = System.Drawing.SystemColors.WindowText;
            this.panelTags.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelTags.ImeMode")));
            this.panelTags.Location = ((System.Drawing.Point)(resources.GetObject("panelTags.Location")));
            this.panelTags.Name = "panelTags";
            this.panelTags.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelTags.RightToLeft")));
            this.panelTags.Size = ((System.Drawing.Size)(resources.GetObject("panelTags.Size")));
            this.panelTags.TabIndex = ((int)(resources.GetObject("panelTags.TabIndex")));
            this.panelTags.Text = resources.GetString("panelTags.Text");
            this.panelTags.Visible = ((bool)(resources.GetObject("panelTags.Visible")));
            this.panelTags.Paint += new System.Windows.Forms.PaintEventHandler(this.panelTags_Paint);
            // 
            // panelFiller
            // 
            this.panelFiller.AccessibleDescription = resources.GetString("panelFiller.AccessibleDescription");
            this.panelFiller.AccessibleName = resources.GetString("panelFiller.AccessibleName");
            this.panelFiller.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelFiller.Anchor")));
            this.panelFiller.AutoScroll = ((bool)(resources.GetObject("panelFiller.AutoScroll")));
            this.panelFiller.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelFiller.AutoScrollMargin")));
            this.panelFiller.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelFiller.AutoScrollMinSize")));
            this.panelFiller.BackColor = System.Drawing.SystemColors.Window;
            this.panelFiller.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelFiller.BackgroundImage")));
            this.panelFiller.Controls.Add(this.panelTags);
            this.panelFiller.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelFiller.Dock")));
            this.panelFiller.Enabled = ((bool)(resources.GetObject("panelFiller.Enabled")));
            this.panelFiller.Font = ((System.Drawing.Font)(resources.GetObject("panelFiller.Font")));
            this.panelFiller.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelFiller.ImeMode")));
            this.panelFiller.Location = ((System.Drawing.Point)(resources.GetObject("panelFiller.Location")));
            this.panelFiller.Name = "panelFiller";
            this.panelFiller.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelFiller.RightToLeft")));
            this.panelFiller.Size = ((System.Drawing.Size)(resources.GetObject("panelFiller.Size")));
            this.panelFiller.TabIndex = ((int)(resources.GetObject("panelFiller.TabIndex")));
            this.panelFiller.Text = resources.GetString("panelFiller.Text");
            this.panelFiller.Visible = ((bool)(resources.GetObject("panelFiller.Visible")));
            // 
            // UIPropertiesControl
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.panelFiller);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.propertyGrid1);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "UIPropertiesControl";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.panelFiller.ResumeLayout(false);
            this.ResumeLayout(false);

		}
			
		//------------------------------------------------------------------
		// SelectedFilesChanged - event handler
		// The 'view' modules calls this to inform us of a change in
		// disk file selection
		//------------------------------------------------------------------
		public void SelectedItemsChanged(IList selectedItems) {
			// Copies the caller's list so later changes to it do not affect this control.
			m_selectedItems = new ArrayList(selectedItems);
		    // The bag is rebuilt from the new selection before the tag panel is recomputed; both
		    // read m_selectedItems.
		    UpdatePropertyBag();
		    UpdateCommonTags();
        }

        /// <summary>
        /// Set on the first real OnLoad so controller events are hooked only once even if OnLoad
        /// runs again.
        /// </summary>
        bool m_fOnLoadDone = false;
		//------------------------------------------------------------------
		// OnLoad override
		//------------------------------------------------------------------
		protected override void OnLoad(System.EventArgs e) {
			// call base implementation
			base.OnLoad(e);

			// Do not execute OnLoad implementation if in designer environment
			// as it will try to access resources not stored in this project.
            if (MediaMgrController.NotInVisualStudioDesignMode && !m_fOnLoadDone) {
                // The flag is set before anything else so the setup cannot run a second time.
                m_fOnLoadDone = true;
                MediaMgrController controller = MediaMgrController.GetInstance();
                controller.MediaLibraryOpening += new MediaMgrController.MediaLibraryOpeningHandler(controller_MediaLibraryOpening);
                controller.MediaLibraryRefresh += new MediaMgrController.MediaLibraryRefreshHandler(controller_MediaLibraryRefresh);
                controller.MediaLibraryClosing += new MediaMgrController.MediaLibraryClosingHandler(controller_MediaLibraryClosing);

                // A negative stored position is ignored and the designer default is kept.
                m_PersistState = PropertiesControlPersistToApp.Load();
                if (m_PersistState.SplitterPosition >= 0) {
                    this.splitter1.SplitPosition = m_PersistState.SplitterPosition;
                }

                // With no active library the grid stays empty until a MediaLibraryOpening event
                // fills it.
                if (controller.MediaLibraryManager.GetActiveLibrary() != null) {
                    RefreshPropertyTypes();

                    UpdatePropertyBag();

                    UpdateCommonTags();
                }
            }
		}

        /// <summary>
        /// Old selection refers to the previous library, so it is cleared before the specs are
        /// rebuilt; the grid and tag panel then show nothing until a new selection arrives.
        /// </summary>
        private void controller_MediaLibraryOpening(object sender, EventArgs e) {
            if (MediaMgrController.GetInstance().MediaLibraryManager.GetActiveLibrary() != null) {
                m_selectedItems.Clear();

                RefreshPropertyTypes();

                UpdatePropertyBag();

                UpdateCommonTags();
            }
        }

        private void controller_MediaLibraryClosing(object sender, EventArgs e) {
        }

        /// <summary>
        /// Changed user-defined property types need the full rebuild of specs, bag and tags.
        /// Changed item properties only need the grid to reread values, which reassigning
        /// SelectedObject forces, plus a tag recount because tag properties may have been added or
        /// removed.
        /// </summary>
        private void controller_MediaLibraryRefresh(object sender, MediaLibraryRefreshEventArgs e) {
            if (e.Changes.IsChanged(LibraryChange.UserDefinedPropertyTypes)) {
                RefreshPropertyTypes();
                UpdatePropertyBag();
                UpdateCommonTags();
            } else if (e.Changes.IsChanged(LibraryChange.ItemProperties)) {
                // Trigger a refresh of the grid properties.
                this.propertyGrid1.SelectedObject = m_propertyBag;

                // In 6.1 we didn't support updating common tags when the LibraryChange was ItemProperties, but now we do.
                UpdateCommonTags();
            }
        }

		/// <summary>
		/// Finds the tags shared by every selected item by intersection: the first item's tag types
		/// are the start set, and each later item removes what it lacks. Example: A has tags {X, Y}
		/// and B has {Y, Z}, leaving {Y}. With no selection the list stays empty. The panel is then
		/// resized to fit the list and repainted.
		/// </summary>
		private void UpdateCommonTags() {
			m_commonTags.Clear();
			bool isFirst = true;
			foreach (IItem item in m_selectedItems) {
				ArrayList itemList = new ArrayList();
				foreach (Property p in item.GetUserDefinedProperties()) {
					if (p.PropertyType.ValueType == ValueType.Tag) {
						itemList.Add(p.PropertyType);
					}
				}
				if (isFirst) {
					// Replacing rather than appending means the first item alone sets the start
					// set.
					m_commonTags = new ArrayList(itemList);				
					isFirst = false;
				} else {
					// Walks backwards so RemoveAt does not shift unvisited entries and skip one.
					for (int i = m_commonTags.Count - 1; i >= 0; i--) {
						PropertyType pt = (PropertyType)m_commonTags[i];
						if (!itemList.Contains(pt)) {
							m_commonTags.RemoveAt(i);
						}
					}
				}
			}

            m_commonTags.Sort(new TagDisplayNameComparer());

            using (Font font = new Font(panelTags.Font, FontStyle.Bold)) {
                ImageList il = UISharedResources.GetInstance().TagsImageList;

               // Height = top margin + bold title height + gap, then one row per tag of the taller
               // of icon and font plus a gap, then bottom margin. Example with a 13-pixel font,
               // 16-pixel icons and 2 tags: 5 + 13 + 3 + 2 * (16 + 3) + 5 = 64.
               int height = 
                    PanelTags_TopMargin +
                    font.Height + PanelTags_InterItemSpace;
               height += m_commonTags.Count*(Math.Max(il.ImageSize.Height,panelTags.Font.Height)+PanelTags_InterItemSpace);
                height += PanelTags_BottomMargin;
                panelTags.Size = new System.Drawing.Size(panelTags.Width,height);
            }

            // Invalidate makes panelTags_Paint redraw with the new list.
            panelTags.Invalidate();
        }

        /// <summary>
        /// Draws the bold title, then one row per common tag indented 5 pixels, with the icon and
        /// the name beside it offset by the icon width plus 5. Row height and gaps match the height
        /// worked out in UpdateCommonTags.
        /// </summary>
        private void panelTags_Paint(object sender, PaintEventArgs e) {
            Graphics g = e.Graphics;
            float x = 5;
            float y = 5;

            String strText = m_rf.GetString("propertiesPane.TagsTitle");
            using (Font font = new Font(this.Font, FontStyle.Bold)) {
                g.DrawString(strText, font, SystemBrushes.WindowText, x, y);
                x += 5;
                y = y + font.Height + 3;
            }

            ImageList il = UISharedResources.GetInstance().TagsImageList;
            {
                float itemx = x;
                float textx = itemx + il.ImageSize.Width + 5;
                foreach (PropertyType pt in m_commonTags) {
                    // Tags without an image id get no icon, but their name stays in the same text
                    // column.
                    if (!pt.ImageInternalId.IsNull) {
                        int ix, iy;
                        ix = System.Convert.ToInt32(itemx);
                        iy = System.Convert.ToInt32(y);
                        il.Draw(g,ix,iy, pt.ImageInternalId.Value);
                    }
                    g.DrawString(pt.DisplayName, this.Font, SystemBrushes.WindowText, textx, y);
                    y = y + Math.Max(il.ImageSize.Height,panelTags.Font.Height) + 3;
                }
            }
        }

        /// <summary>
        /// When grid plus splitter are taller than the control, the shortfall is taken off the
        /// split position. Example: Height 300, grid 280 and splitter 40 give -20, so SplitPosition
        /// drops by 20.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent) {
            base.OnLayout(levent);

            int heightAvailableToGrid = this.Height - (propertyGrid1.Height + this.splitter1.Height);
            if (heightAvailableToGrid < 0) {
                this.splitter1.SplitPosition += heightAvailableToGrid;
            }
        }
    }

}
