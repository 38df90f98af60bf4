/*
 * Decides which property types get an editor panel and builds the matching editor control, set up
 * with its choices, its starting range or its initial selection. HasEditor is the gate:
 * CreateEditor(PropertyType, object) returns null for any type it rejects. Otherwise it switches
 * on the property kind to build either a list editor, whose items each carry a ready-made search
 * node, or a range editor driven by an EditorRangeInfo and a range helper. Types with no specific
 * case fall back on their value type: strings get a text editor and booleans a two-item true/false
 * list. The other two CreateEditor overloads build editors directly, one from a label and a
 * prepared search node, the other from an EditorType and opaque state data.
 */
using System;
using System.Collections;
using Sony.RaldaVo.Kernel;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI.Editors 
{
    /// <summary>
    /// static factory for creating editors
    /// </summary>
    public class EditorFactory 
    {
        /// <summary>
        /// ctor
        /// </summary>
        public EditorFactory() 
        {
        }

        /// <summary>
        /// This is the place where we tell it what type which should be displayed with an editor. 
        /// If it is not listed here, the Editor Panel will not be displayed for the PropertyType.</summary>
        public bool HasEditor(PropertyType pt)
        {
            // The specific property kind is checked before the value type. A listed kind therefore
            // gets an editor whatever its value type, and each kind listed here has its own case
            // in CreateEditor(PropertyType, object).
            switch (pt.PropertyTypeEnum)
            {
                case PropertyTypeEnum.Rating:
                case PropertyTypeEnum.BitDepth:
                case PropertyTypeEnum.Channels:
                case PropertyTypeEnum.Samplerate:
                case PropertyTypeEnum.ACID_Type:
                case PropertyTypeEnum.ACID_Tempo:
                case PropertyTypeEnum.ACID_BeatCount:
                case PropertyTypeEnum.ACID_RootNote:
                case PropertyTypeEnum.CreatedUtc:
                case PropertyTypeEnum.LastModifiedUtc:
                case PropertyTypeEnum.SizeInBytes:
                case PropertyTypeEnum.FileFormatString:
                case PropertyTypeEnum.FrameWidth:
                case PropertyTypeEnum.FrameHeight:
                case PropertyTypeEnum.FieldOrder:
                case PropertyTypeEnum.AlphaChannelMode:
                case PropertyTypeEnum.EXIF_DateOriginalUtc:
                    return true;

                // TagSummary is excluded here, before the value-type fallback, so it never gets an
                // editor even if its value type is String or Boolean.
                case PropertyTypeEnum.TagSummary:
                    // no editor
                    return false;

                // Any kind not named above is judged by its value type alone. String and Boolean
                // are the only value types that match, because they are the only ones the fallback
                // at the end of CreateEditor(PropertyType, object) can build.
                default:
                    // no! don't just return true here for all. It prevents pt specific editors from (easily)
                    // being hooked up!!
                    switch (pt.ValueType)
                    {
                        case ValueType.String:
                        case ValueType.Boolean:
                            return true;
                    }
                    break;
            }
            // Reached only from the default branch, when the value type is neither String nor
            // Boolean.
            return false;
        }

        /// <summary>
        /// Wraps the caller's label text and its already-built search node in a label editor.
        /// HasEditor is not consulted here, so this works for any property.
        /// </summary>
        public IEditor CreateEditor(string label, SearchNode preComputedSearchNode)
        {
            return new EditorLabel(label, preComputedSearchNode) as IEditor;
        }

        /// <summary>
        /// Return an object cuyrrently implementing the requested EditorType
        /// </summary>
        /// <param name="editorType">Type of editor</param>
        /// <param name="stateData">object containing state of requested editor</param>
        public IEditor CreateEditor(EditorType editorType, object stateData)
        {
            // Stays null for any EditorType not handled below, so callers get null for those
            // values.
            IEditor editor = null;
            switch (editorType)
            {
                // MonthCalendar and Range both produce an EditorRange from the same state data.
                // Any difference between them has to come from stateData itself.
                case EditorType.MonthCalendar:
                case EditorType.Range:
                    {
                        editor = new EditorRange(stateData) as IEditor;
                    }
                    break;
                case EditorType.Text:
                    {
                        editor = new EditorText(stateData) as IEditor;
                    }
                    break;
                case EditorType.Enum:
                    {
                        editor = new EditorEnum(stateData) as IEditor;
                    }
                    break;
                case EditorType.Label:
                    {
                        editor = new EditorLabel(stateData) as IEditor;
                    }
                    break;
                case EditorType.Rating:
                    {
                        editor = new EditorRating(stateData) as IEditor;
                    }
                    break;
                case EditorType.Combo:
                    {
                        editor = new EditorCombo(stateData) as IEditor;
                    }
                    break;
            }
            return editor;
        }

        /// <summary>
        /// Return an editor object for the particular PropertyType
        /// </summary>
        /// <param name="pt">PropertyType</param>
        /// <param name="initialValue">pass null to not have initial value, (and thus use min/max default for range)</param>
        public IEditor CreateEditor(PropertyType pt, object initialValue)
        {
            // This keeps the factory in step with HasEditor, so a property that has no editor
            // panel also gets no editor object.
            if (HasEditor(pt) == false)
            {
                return null;
            }

            // default return null
            UserControl editor = null;
            // Each case below assigns editor. A kind that falls through unassigned goes on to the
            // value-type fallback after this switch.
            switch (pt.PropertyTypeEnum)
            {
                case PropertyTypeEnum.Rating:
                {
                    // The rating editor is built from the property type alone, so initialValue has
                    // no effect for Rating.
                    editor = new Sony.RaldaVo.MediaMgr.UI.Editors.EditorRating(pt);

				}
                break;

            case PropertyTypeEnum.FileFormatString:
                {
                    // The items' search nodes point at the FileFormat property, not at pt, the
                    // string property being edited. Choosing an item therefore searches on the
                    // numeric format code, which is stored as an int below.
                    PropertyType fileFormatPt = MediaMgrController.GetInstance().ItemManager.FindPropertyType(PropertyTypeEnum.FileFormat);
                    ArrayList al = new ArrayList();

                    PropertyFace namer = new PropertyFace();
                    // Enum.GetValues returns the values sorted by their numeric value, and the
                    // item list keeps that order.
                    Array values = Enum.GetValues(typeof(FileFormat));
                    EditorEnumItem match = null;
                    foreach (object val in values)
                    {

                        FileFormat eValue = (FileFormat)val;
                        PropertyLeafNode leaf = new PropertyLeafNode();
                        leaf.PropertyType = fileFormatPt;
                        leaf.Operator = Operator.Equals;
                        leaf.PropertyValue = (int)eValue;
                        EditorEnumItem enumItem = new EditorEnumItem();
                        enumItem.Text = namer.GetDisplayNameForEnum(eValue);
                        enumItem.SearchNode = leaf;
                        // The initial value here is the format's display string, so matching is by
                        // text. A non-string initialValue makes the cast throw, and if two formats
                        // share a display name the later one wins.
                        if (initialValue != null && enumItem.Text.Equals((string)initialValue))
                        {
                            match = enumItem;
                        }
                        al.Add(enumItem);
                    }

                    // match stays null when initialValue is null or no display name equals it, so
                    // no item starts selected.
                    editor = new EditorEnum(pt, al, match, true);

				}
				break;
                case PropertyTypeEnum.ACID_Type:
                    {
                        ArrayList al = new ArrayList();

                        PropertyFace namer = new PropertyFace();
                        Array values = Enum.GetValues(typeof(ACIDType));
                        EditorEnumItem match = null;
                        foreach (object val in values)
                        {
                            ACIDType eValue = (ACIDType)val;
                            PropertyLeafNode leaf = new PropertyLeafNode();
                            // Unlike FileFormatString, these search nodes target pt itself and
                            // hold the ACIDType value. PropertyValueFace holds the display name
                            // alongside it.
                            leaf.PropertyType = pt;
                            leaf.Operator = Operator.Equals;
                            leaf.PropertyValue = eValue;
                            leaf.PropertyValueFace = namer.GetDisplayNameForEnum(eValue);
                            EditorEnumItem enumItem = new EditorEnumItem();
                            enumItem.Text = namer.GetDisplayNameForEnum(eValue);
                            enumItem.SearchNode = leaf;
                            // initialValue is unboxed directly to ACIDType. Any other boxed type
                            // makes this cast throw instead of leaving match null.
                            if (initialValue != null && (ACIDType)initialValue == eValue)
                            {
                                match = enumItem;
                            }
                            al.Add(enumItem);
                        }

                        editor = new EditorEnum(pt, al, match, true);
                    }
                    break;
                case PropertyTypeEnum.ACID_RootNote:
                    {
                        ArrayList al = new ArrayList();
                        Array values = System.Enum.GetValues(typeof(EditorValuesRootNote.RootNoteValues));
                        EditorEnumItem match = null;

                        // The initial value is converted once, before the loop, and is passed on
                        // even when null. How null is handled is left to ConvertToEnum, unlike the
                        // BitDepth and Channels cases, which check for null first.
                        EditorValuesRootNote.RootNoteValues actualVal = EditorValuesRootNote.ConvertToEnum((string)initialValue);
                        foreach (object val in values)
                        {
                            EditorValuesRootNote.RootNoteValues eValue = (EditorValuesRootNote.RootNoteValues)val;
                            EditorEnumItem enumItem = new EditorEnumItem();
                            enumItem.Text = EditorValuesRootNote.GetString(eValue);
                            enumItem.SearchNode = EditorValuesRootNote.GetSearchNode(eValue);
                            if (eValue == actualVal)
                            {
                                match = enumItem;
                            }
                            al.Add(enumItem);
                        }

                        editor = new EditorEnum(pt, al, match, true);
                    }
                    break;
                case PropertyTypeEnum.BitDepth:
                    {
                        ArrayList al = new ArrayList();
                        Array values = Enum.GetValues(typeof(EditorValuesBitDepth.BitDepthValues));
                        EditorEnumItem match = null;
                        // With no initial value, the Any item is preselected: eActualVal stays
                        // Any, and the loop below sets match to the Any item.
                        EditorValuesBitDepth.BitDepthValues eActualVal = EditorValuesBitDepth.BitDepthValues.Any;
                        if (initialValue != null)
                        {
                            // Convert.ToInt32 accepts any numeric value or numeric string.
                            // ConvertToEnum then maps that raw bit depth onto one of the editor's
                            // choices.
                            eActualVal = EditorValuesBitDepth.ConvertToEnum(Convert.ToInt32(initialValue));
                        }

                        foreach (object val in values)
                        {
                            EditorValuesBitDepth.BitDepthValues eValue = (EditorValuesBitDepth.BitDepthValues)val;
                            EditorEnumItem enumItem = new EditorEnumItem();
                            enumItem.Text = EditorValuesBitDepth.GetString(eValue);
                            enumItem.SearchNode = EditorValuesBitDepth.GetSearchNode(eValue);
                            if (eValue == eActualVal)
                            {
                                match = enumItem;
                            }
                            al.Add(enumItem);
                        }

                        editor = new EditorEnum(pt, al, match, true);
                    }
                    break;
                case PropertyTypeEnum.Channels:
                    {
                        ArrayList al = new ArrayList();
                        Array values = Enum.GetValues(typeof(EditorValuesChannel.ChannelValues));
                        EditorEnumItem match = null;
                        // Same pattern as BitDepth: Any is the starting choice, and a raw channel
                        // count is mapped through ConvertToEnum.
                        EditorValuesChannel.ChannelValues eActualVal = EditorValuesChannel.ChannelValues.Any;
                        if (initialValue != null)
                        {
                            eActualVal = EditorValuesChannel.ConvertToEnum(Convert.ToInt32(initialValue));
                        }

                        foreach (object val in values)
                        {
                            EditorValuesChannel.ChannelValues eValue = (EditorValuesChannel.ChannelValues)val;
                            EditorEnumItem enumItem = new EditorEnumItem();
                            enumItem.Text = EditorValuesChannel.GetString(eValue);
                            enumItem.SearchNode = EditorValuesChannel.GetSearchNode(eValue);
                            if (eValue == eActualVal)
                            {
                                match = enumItem;
                            }
                            al.Add(enumItem);
                        }

                        editor = new EditorEnum(pt, al, match, true);
                    }
                    break;
                case PropertyTypeEnum.AlphaChannelMode:
                    {
                        ArrayList al = new ArrayList();
                        Array values = Enum.GetValues(typeof(AlphaChannelMode));
                        EditorEnumItem match = null;
                        // With no initial value, None is preselected.
                        AlphaChannelMode eActualVal = AlphaChannelMode.None;
                        if (initialValue != null)
                        {
                            // The integer is cast straight to the enum. A number that matches no
                            // defined value leaves match null, so no item starts selected.
                            eActualVal = (AlphaChannelMode)Convert.ToInt32(initialValue);
                        }

                        foreach (object val in values)
                        {
                            AlphaChannelMode eValue = (AlphaChannelMode)val;
                            EditorEnumItem enumItem = new EditorEnumItem();
                            enumItem.Text = EditorValuesAlphaChannelMode.GetString(eValue);
                            enumItem.SearchNode = EditorValuesAlphaChannelMode.GetSearchNode(eValue);
                            if (eValue == eActualVal)
                            {
                                match = enumItem;
                            }
                            al.Add(enumItem);
                        }

                        editor = new EditorEnum(pt, al, match, true);
                    }
                    break;
                case PropertyTypeEnum.FieldOrder:
                    {
                        ArrayList al = new ArrayList();
                        Array values = Enum.GetValues(typeof(FieldOrder));
                        EditorEnumItem match = null;
                        // With no initial value, Progressive is preselected. As with
                        // AlphaChannelMode, an undefined number selects nothing.
                        FieldOrder eActualVal = FieldOrder.Progressive;
                        if (initialValue != null)
                        {
                            eActualVal = (FieldOrder)Convert.ToInt32(initialValue);
                        }

                        foreach (object val in values)
                        {
                            FieldOrder eValue = (FieldOrder)val;
                            EditorEnumItem enumItem = new EditorEnumItem();
                            enumItem.Text = EditorValuesFieldOrder.GetString(eValue);
                            enumItem.SearchNode = EditorValuesFieldOrder.GetSearchNode(eValue);
                            if (eValue == eActualVal)
                            {
                                match = enumItem;
                            }
                            al.Add(enumItem);
                        }

                        editor = new EditorEnum(pt, al, match, true);
                    }
                    break;
                case PropertyTypeEnum.ACID_BeatCount:
                    {
                        EditorRangeHelperBeatCount beatCounter = new EditorRangeHelperBeatCount();
                        // The range bounds always come from the helper. Only the starting ValueMin
                        // and ValueMax depend on initialValue.
                        EditorRangeInfo eri = new EditorRangeInfo(EditorRangeType.Int64);

                        eri.Min = beatCounter.Min;
                        eri.Max = beatCounter.Max;
                        if (initialValue != null)
                        {
                            // A given value becomes a single-point range, with both ends equal.
                            // The object is stored as passed, without the conversion the other
                            // range cases apply.
                            eri.ValueMin = initialValue;
                            eri.ValueMax = initialValue;
                        }
                        else
                        {
                            eri.ValueMin = beatCounter.MinDefault;
                            eri.ValueMax = beatCounter.MaxDefault;
                        }
                        eri.IRangeHelper = beatCounter;

                        editor = new EditorRange(pt, eri);
                    }
                    break;
                case PropertyTypeEnum.LastModifiedUtc:
                case PropertyTypeEnum.CreatedUtc:
                case PropertyTypeEnum.EXIF_DateOriginalUtc:
                    {
                        // A single date helper serves all three date properties and is told which
                        // one it is configured for.
                        EditorRangeHelperDateTime dateTimeHelper = new EditorRangeHelperDateTime(pt.PropertyTypeEnum);
                        EditorRangeInfo eri = new EditorRangeInfo(EditorRangeType.MonthCalendar);

                        eri.Min = dateTimeHelper.Min;
                        eri.Max = dateTimeHelper.Max;
                        if (initialValue != null)
                        {
                            // ValueMax is set from ValueMin, so both ends hold the same converted
                            // DateTime.
                            eri.ValueMin = Convert.ToDateTime(initialValue);
                            eri.ValueMax = eri.ValueMin;
                        }
                        else
                        {
                            eri.ValueMin = dateTimeHelper.MinDefault;
                            eri.ValueMax = dateTimeHelper.MaxDefault;
                        }
                        eri.IRangeHelper = dateTimeHelper;

                        editor = new EditorRange(pt, eri);
                    }
                    break;
                case PropertyTypeEnum.SizeInBytes:
                    {
                        EditorRangeHelperSizeInBytes sizeHelper = new EditorRangeHelperSizeInBytes();
                        EditorRangeInfo eri = new EditorRangeInfo(EditorRangeType.Int64);

                        eri.Min = sizeHelper.Min;
                        eri.Max = sizeHelper.Max;
                        if (initialValue != null)
                        {
                            // The stored size in bytes is converted to the helper's unit of
                            // hundredths of a megabyte (10,000 bytes), so 2,500,000 starts the
                            // range at 250. Sizes past the helper's range start at its "no max".
                            eri.ValueMin = (int)Math.Min(Convert.ToInt64(initialValue) / (10 * 1000), sizeHelper.Max);
                            // Both ends take the clamped, converted value, giving a single-point
                            // starting range.
                            eri.ValueMax = eri.ValueMin;
                        }
                        else
                        {
                            // With no initial value, the range opens at the helper's default span
                            // rather than its outer limits.
                            eri.ValueMin = sizeHelper.MinDefault;
                            eri.ValueMax = sizeHelper.MaxDefault;
                        }
                        eri.IRangeHelper = sizeHelper;

                        editor = new EditorRange(pt, eri);
                    }
                    break;
                case PropertyTypeEnum.FrameWidth:
                case PropertyTypeEnum.FrameHeight:
                    {
                        // Width and height share one generic integer helper, built with 1 and 8192
                        // passed as two pairs of numeric arguments. Its Min, Max and default
                        // values feed the range info below.
                        EditorRangeHelperGenericInt intHelper = new EditorRangeHelperGenericInt(pt.PropertyTypeEnum, 1, 8192, 1, 8192, null);
                        EditorRangeInfo eri = new EditorRangeInfo(EditorRangeType.Int64);

                        eri.Min = intHelper.Min;
                        eri.Max = intHelper.Max;
                        if (initialValue != null)
                        {
                            // A given width or height becomes a single-point range, for example
                            // 1920 for both ends. Unlike SizeInBytes, it is not clamped to the
                            // helper's Max.
                            eri.ValueMin = Convert.ToInt32(initialValue);
                            eri.ValueMax = eri.ValueMin;
                        }
                        else
                        {
                            eri.ValueMin = intHelper.MinDefault;
                            eri.ValueMax = intHelper.MaxDefault;
                        }
                        eri.IRangeHelper = intHelper;

                        editor = new EditorRange(pt, eri);
                    }
                    break;
                case PropertyTypeEnum.Samplerate:
                    {
                        EditorRangeHelperSamplerate samplerateHelper = new EditorRangeHelperSamplerate();
                        EditorRangeInfo eri = new EditorRangeInfo(EditorRangeType.Int64);

                        eri.Min = samplerateHelper.Min;
                        eri.Max = samplerateHelper.Max;
                        if (initialValue != null)
                        {
                            // Same single-point start as the frame sizes, taken from the raw
                            // sample rate without clamping.
                            eri.ValueMin = Convert.ToInt32(initialValue);
                            eri.ValueMax = eri.ValueMin;
                        }
                        else
                        {
                            eri.ValueMin = samplerateHelper.MinDefault;
                            eri.ValueMax = samplerateHelper.MaxDefault;
                        }
                        eri.IRangeHelper = samplerateHelper;

                        editor = new EditorRange(pt, eri);
                    }
                    break;
                case PropertyTypeEnum.ACID_Tempo:
                    {
                        EditorRangeHelperTempo helper = new EditorRangeHelperTempo();
                        EditorRangeInfo eri = new EditorRangeInfo(EditorRangeType.Int64);

                        eri.Min = helper.Min;
                        eri.Max = helper.Max;
                        // Tempo ignores initialValue entirely and always opens at the helper's
                        // default span.
                        eri.ValueMin = helper.MinDefault;
                        eri.ValueMax = helper.MaxDefault;
                        eri.IRangeHelper = helper;


                        editor = new EditorRange(pt, eri);
                    }
                    break;
            }

            // This is reached only through HasEditor's value-type branch, because every explicitly
            // listed kind assigns editor in the switch above.
            if (editor == null)
            {
                switch (pt.ValueType)
                {
                    case ValueType.String:
                        {
                            // The text editor receives initialValue as is, including null.
                            editor = new EditorText(pt, initialValue);
                        }
                        break;
                    case ValueType.Boolean:
                        {
                            // The two items are added in a fixed order, true then false. The index
                            // lookup below relies on that order.
                            ArrayList al = new ArrayList(2);
                            ResourceFactory rf = ResourceFactory.GetInstance();

                            PropertyLeafNode leaf = new PropertyLeafNode();
                            leaf.PropertyType = pt;
                            leaf.Operator = Operator.Equals;
                            leaf.PropertyValue = true;
                            // Both search nodes compare pt for equality with a boolean, and their
                            // labels are looked up from resources under the keys "true" and
                            // "false".
                            al.Add(new EditorEnumItem(rf.GetString("true"), leaf));

                            leaf = new PropertyLeafNode();
                            leaf.PropertyType = pt;
                            leaf.Operator = Operator.Equals;
                            leaf.PropertyValue = false;
                            al.Add(new EditorEnumItem(rf.GetString("false"), leaf));

                            EditorEnumItem match = null;
                            if (initialValue != null)
                            {
                                // initialValue must be a boxed bool, or the cast throws. For
                                // example, true picks index 0, the "true" item, and false picks
                                // index 1.
                                bool b = (bool)initialValue;
                                match = (EditorEnumItem)al[b ? 0 : 1];
                            }

                            // The last argument is false here, while every other list editor in
                            // this method passes true.
                            editor = new EditorEnum(pt, al, match, false);
                        }
                        break;
                }
            }


            // Every path past the gate assigns a control. The as conversion yields null if that
            // control doesn't implement IEditor.
            return editor as IEditor;
        }
    }
}
