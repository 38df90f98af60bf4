/*
 * Declares the COM contract between a native host and the managed effects UI. IVideoEffectsUI is
 * initialized with an IGeneralHost that answers colour, toolbar image and font queries.
 * IParameterInterface takes parameter definitions, ranges, defaults and values and hands out a
 * native window handle, while IParameterInterfaceOwner carries user edits back; IPluginChainUI and
 * IPluginChainOwner do the same for the effect chain, presets, time and keyframes. The interfaces
 * marked InterfaceIsIUnknown are bound by vtable slot in declaration order, so adding, removing or
 * reordering a member shifts every later slot. Under default marshaling each void member returns
 * an HRESULT natively, so an exception in a managed implementation reaches a native caller as a
 * failure code.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////
    // enum
    //
    public enum InterpolationType
    {
        /// <summary>
        /// Later members take consecutive values from Linear's 0, so Fast is 1, Hold is 5 and
        /// Unknown is 8; any stored or exchanged number depends on this order.
        /// </summary>
        Linear = 0,
        Fast,
        Slow,
        Smooth,
        Sharp,
        Hold,
        Manual,
        Split,
        Unknown
    };

    /// <summary>
    /// Native code receives this enum as its integer, as in IPluginChainOwner.forwardEditCommand:
    /// Unknown is 0, Undo 1, Redo 2, so inserting or reordering members changes what each number
    /// means.
    /// </summary>
    [ComVisible(true)]
    [Guid("4C5DB3AF-8AF7-4ae4-ADFB-14AD5246C47C")]
    public enum EditCommand
    {
        Unknown = 0,
        Undo,
        Redo
    };

    ///////////////////////////////////////////////////////////////////////////////////////////////////
    // IParameterInterface - interface for hosts to pass back results
    //
    [ComVisible(true)]
    [Guid("B5440F0E-C420-4227-A372-DF47B140F9E7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IParameterInterface
    {
        // Definition
        void defineIntParam([MarshalAs(UnmanagedType.LPWStr)] String name);
        /// <summary>
        /// Each define call takes only a name, and every later per-parameter call addresses the
        /// parameter by that same string, so labels, ranges, defaults and values reach it only when
        /// the spelling matches exactly.
        /// </summary>
        void defineInt2DParam([MarshalAs(UnmanagedType.LPWStr)] String name);
        void defineInt3DParam([MarshalAs(UnmanagedType.LPWStr)] String name);

        void defineDoubleParam([MarshalAs(UnmanagedType.LPWStr)] String name);
        void defineDouble2DParam([MarshalAs(UnmanagedType.LPWStr)] String name);
        void defineDouble3DParam([MarshalAs(UnmanagedType.LPWStr)] String name);

        /// <summary>
        /// Both colour kinds carry their values as svfxColor, through setDefaultColor, setColor and
        /// getColor, and edits come back through IParameterInterfaceOwner.valueChangedColor.
        /// </summary>
        void defineRGBAParam([MarshalAs(UnmanagedType.LPWStr)] String name);
        void defineRGBParam([MarshalAs(UnmanagedType.LPWStr)] String name);

        void defineBooleanParam([MarshalAs(UnmanagedType.LPWStr)] String name);
        void defineChoiceParam([MarshalAs(UnmanagedType.LPWStr)] String name);

        /// <summary>
        /// Group names defined here are what setParentGroup takes as its groupName and what
        /// setGroupExpanded and IParameterInterfaceOwner.toggleGroupExpand address.
        /// </summary>
        void defineGroupParam([MarshalAs(UnmanagedType.LPWStr)] String name);
        void definePageParam([MarshalAs(UnmanagedType.LPWStr)] String name);
        /// <summary>
        /// Push buttons have no set or get value member here; presses come back as a name through
        /// IParameterInterfaceOwner.buttonPressed.
        /// </summary>
        void definePushButtonParam([MarshalAs(UnmanagedType.LPWStr)] String name);

        void defineStringParam([MarshalAs(UnmanagedType.LPWStr)] String name);
        void defineImageParam([MarshalAs(UnmanagedType.LPWStr)] String name);

        // Identity
        void setLabels([MarshalAs(UnmanagedType.LPWStr)] String paramName,
                       [MarshalAs(UnmanagedType.LPWStr)] String label, [MarshalAs(UnmanagedType.LPWStr)] String shortLabel, [MarshalAs(UnmanagedType.LPWStr)] String longLabel);
        void setParentGroup([MarshalAs(UnmanagedType.LPWStr)] String paramName, [MarshalAs(UnmanagedType.LPWStr)] String groupName);
        void setHint([MarshalAs(UnmanagedType.LPWStr)] String paramName, [MarshalAs(UnmanagedType.LPWStr)] String hint);

        // SetRange
        // setRange is not a valid choice for choice params since any param can be turned into choice types.
        //            choice types don't setRange.  booleans also have discrete ranges.  multi-choice params
        //            such as colors, strings, and images don't need a range.
        void setRangeInt([MarshalAs(UnmanagedType.LPWStr)] String paramName, int display_low, int display_high, int value_low, int value_high);
        /// <summary>
        /// Arguments run display low, display high, value low, value high, with X then Y inside
        /// each; a display range of 0 to 100 on X and 0 to 50 on Y is passed as 0, 0, 100, 50,
        /// followed by the four value bounds in the same order.
        /// </summary>
        void setRangeInt2D([MarshalAs(UnmanagedType.LPWStr)] String paramName, int display_lowX, int display_lowY, int display_highX, int display_highY, int value_lowX, int value_lowY, int value_highX, int value_highY);
        /// <summary>
        /// Same layout with Z after each Y, so the twelve numbers are display low XYZ, display high
        /// XYZ, value low XYZ, then value high XYZ.
        /// </summary>
        void setRangeInt3D([MarshalAs(UnmanagedType.LPWStr)] String paramName, int display_lowX, int display_lowY, int display_lowZ, int display_highX, int display_highY, int display_highZ, int value_lowX, int value_lowY, int value_lowZ, int value_highX, int value_highY, int value_highZ);
        /// <summary>
        /// The double ranges follow exactly the integer layouts, one, two or three axes per bound.
        /// </summary>
        void setRangeDouble([MarshalAs(UnmanagedType.LPWStr)] String paramName, double display_low, double display_high, double value_low, double value_high);
        void setRangeDouble2D([MarshalAs(UnmanagedType.LPWStr)] String paramName, double display_lowX, double display_lowY, double display_highX, double display_highY, double value_lowX, double value_lowY, double value_highX, double value_highY);
        void setRangeDouble3D([MarshalAs(UnmanagedType.LPWStr)] String paramName, double display_lowX, double display_lowY, double display_lowZ, double display_highX, double display_highY, double display_highZ, double value_lowX, double value_lowY, double value_lowZ, double value_highX, double value_highY, double value_highZ);

        // Double setup
        void setIncrementDouble([MarshalAs(UnmanagedType.LPWStr)] String paramName, double increment);
        void setDigitsDouble([MarshalAs(UnmanagedType.LPWStr)] String paramName, int digits);

        // Multi-dimensional Params
        void setDimensionLabel([MarshalAs(UnmanagedType.LPWStr)] String paramName, int dimension, [MarshalAs(UnmanagedType.LPWStr)] String dimensionLabel);

        // Choice options
        void clearChoiceOptions([MarshalAs(UnmanagedType.LPWStr)] String paramName);
        /// <summary>
        /// Options go one string per call against the parameter name, while the selected value
        /// travels separately as an Int32 through setChoice, getChoice and setDefaultChoice.
        /// </summary>
        void addChoiceOption([MarshalAs(UnmanagedType.LPWStr)] String paramName, [MarshalAs(UnmanagedType.LPWStr)] String choice);

        // specific overrides
        void setDoubleSubType([MarshalAs(UnmanagedType.LPWStr)] String paramName, DoubleParamSubType subType);
        void setStringSubType([MarshalAs(UnmanagedType.LPWStr)] String paramName, StringParamSubType subType);
        void setColorWheelLevel([MarshalAs(UnmanagedType.LPWStr)] String paramName, double level);
        void setColorColorSpace([MarshalAs(UnmanagedType.LPWStr)] String paramName, ColorParamColorSpace colorspace);

        // image
        void setImageHideGrabFromPreview([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 hidepreviewbutton);
        void setImageHideGrabControls([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 hide);
        /// <summary>
        /// Unlike the Int32 flags around it, this bool is marshaled by COM interop's default as a
        /// two-byte VARIANT_BOOL, where true is -1, so a native caller must pass that form rather
        /// than a four-byte integer.
        /// </summary>
        void setImageGrabFromTrimmer([MarshalAs(UnmanagedType.LPWStr)] String paramName, bool bEnable); 

        // animation settings
        void setParamIsAnimated([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 animated);
        void setParamCanAnimate([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 cananimate);

        // default settings
        void setDefaultInt([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        void setDefaultInt2D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 valX, Int32 valY);
        void setDefaultInt3D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 valX, Int32 valY, Int32 valZ);
        void setDefaultDouble([MarshalAs(UnmanagedType.LPWStr)] String paramName, Double val);
        void setDefaultDouble2D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Double valX, Double valY);
        void setDefaultDouble3D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Double valX, Double valY, Double valZ);
        void setDefaultColor([MarshalAs(UnmanagedType.LPWStr)] String paramName, svfxColor val);
        void setDefaultBoolean([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        void setDefaultChoice([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        /// <summary>
        /// Defaults exist for every value kind that has a setter below except images.
        /// </summary>
        void setDefaultString([MarshalAs(UnmanagedType.LPWStr)] String paramName, [MarshalAs(UnmanagedType.LPWStr)] String val);
        
        // value sets
        void setInt([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        /// <summary>
        /// Getters return through out parameters because the native return slot carries the
        /// HRESULT; when a native implementation returns a failure code, a managed caller gets an
        /// exception instead of a filled val.
        /// </summary>
        void getInt([MarshalAs(UnmanagedType.LPWStr)] String paramName, out Int32 val);

        void setInt2D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 valX, Int32 valY);
        void getInt2D([MarshalAs(UnmanagedType.LPWStr)] String paramName, out Int32 valX, out Int32 valY);

        void setInt3D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 valX, Int32 valY, Int32 valZ);
        void getInt3D([MarshalAs(UnmanagedType.LPWStr)] String paramName, out Int32 valX, out Int32 valY, out Int32 valZ);

        void setDouble([MarshalAs(UnmanagedType.LPWStr)] String paramName, Double val);
        void getDouble([MarshalAs(UnmanagedType.LPWStr)] String paramName, out Double val);

        void setDouble2D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Double valX, Double valY);
        void getDouble2D([MarshalAs(UnmanagedType.LPWStr)] String paramName, out Double valX, out Double valY);

        void setDouble3D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Double valX, Double valY, Double valZ);
        void getDouble3D([MarshalAs(UnmanagedType.LPWStr)] String paramName, out Double valX, out Double valY, out Double valZ);
        
        void setColor([MarshalAs(UnmanagedType.LPWStr)] String paramName, svfxColor val);
        /// <summary>
        /// svfxColor crosses by value in setColor and as an out struct here, so its field layout is
        /// part of this binary contract.
        /// </summary>
        void getColor([MarshalAs(UnmanagedType.LPWStr)] String paramName, out svfxColor val);

        void setBoolean([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        /// <summary>
        /// Booleans are read and written as Int32, not bool, so native code sees a plain 32-bit
        /// integer.
        /// </summary>
        void getBoolean([MarshalAs(UnmanagedType.LPWStr)] String paramName, out Int32 val);

        void setChoice([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        void getChoice([MarshalAs(UnmanagedType.LPWStr)] String paramName, out Int32 val);

        /// <summary>
        /// Strings and images can be set but have no matching get, unlike every other value kind
        /// above.
        /// </summary>
        void setString([MarshalAs(UnmanagedType.LPWStr)] String paramName, [MarshalAs(UnmanagedType.LPWStr)] String val);
        /// <summary>
        /// The image arrives as a raw pixel pointer with cx, cy and stride rather than as a managed
        /// object; nothing here transfers that memory, so an implementation that needs the pixels
        /// after returning has to copy them.
        /// </summary>
        void setImage([MarshalAs(UnmanagedType.LPWStr)] String paramName, IntPtr ptrScan0, Int32 cx, Int32 cy, Int32 stride);

        // Settings
        void setEnableParam(
            [MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        /// <summary>
        /// These take Int32 where ISetParamValue's setParamEnable and setParamVisible take bool, so
        /// code bridging the two converts the flag.
        /// </summary>
        void setShowParam(
            [MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);

        void setGroupExpanded(
            [MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        /// <summary>
        /// Same Int32 versus bool difference as ISetParamValue's setGroupExpanded and
        /// setParameterExpanded.
        /// </summary>
        void setParameterExpanded(
            [MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);

        ////////////////////////////////////////////////
        // Calls - the UI lays out controls in pairs of
        // begin\end UIUpdate and then the setRange and
        // value calls will refresh.
        //
        void beginUIUpdate();
        void endUIUpdate();

        ////////////////////////////////////////////////
        // Calls - when you're ready to use the UI
        // and expect the user to actually interact with
        // the controls, then do as follows:
        void ShowPluginAbout();
        /// <summary>
        /// The owner set here is the IParameterInterfaceOwner that receives value changes, button
        /// presses and toggles.
        /// </summary>
        void setOwner(IParameterInterfaceOwner owner);
        void setShowAnimationToggles(int show);
        /// <summary>
        /// ISetParamValue declares the same call as setPersistentMessage(type, message), with the
        /// message kind as Int32.
        /// </summary>
        void setPersistentMessage(Int32 msgtype, [MarshalAs(UnmanagedType.LPWStr)] String message);

        ////////////////////////////////////////////////
        // Generator Settings - optional. Sent from the
        // plugin's generator values.
        //
        void setHeaderInfo(
            [MarshalAs(UnmanagedType.LPWStr)] String company,
            [MarshalAs(UnmanagedType.LPWStr)] String pluginName,
            [MarshalAs(UnmanagedType.LPWStr)] String pluginGrouping,
            [MarshalAs(UnmanagedType.LPWStr)] String pluginDescription,
            int verMajor, int verMinor);

        /// <summary>
        /// The control comes back only as a raw native window handle, and GetPreferredSize reports
        /// width and height through out parameters.
        /// </summary>
        void CreateControlUI(
             out IntPtr hwndChild);

        void GetPreferredSize(out Int32 width, out Int32 height);
        void SetViewMode(Int32 viewmode);

        Int32 ShowDialog();

        /// <summary>
        /// The interop marshaler allocates the returned string with CoTaskMemAlloc, and the native
        /// caller owns it and frees it with CoTaskMemFree.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        String getDisplayString([MarshalAs(UnmanagedType.LPWStr)] String value, StringParamSubType subType, int displaystringlength);
        
        /// <summary>
        /// State moves through a COM IStream rather than a managed Stream, so a native host can
        /// pass its own stream object.
        /// </summary>
        void Serialize(IStream stream);
        void Deserialize(IStream stream, int cbStream);

        void SetValuesFromDefaults();
   
    };

    ///////////////////////////////////////////////////////////////////////////////////////////////////
    // IParameterInterfaceOwner - interface for controller to receive UI events
    [ComVisible(true)]
    [Guid("25DDE3F7-CC95-4e75-996C-98563706D6EF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IParameterInterfaceOwner
    {
        /// <summary>
        /// Each event names its parameter by the same string IParameterInterface was defined with.
        /// </summary>
        void buttonPressed([MarshalAs(UnmanagedType.LPWStr)] String name);
        void valueChangedInt([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        void valueChangedInt2D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 valX, Int32 valY);
        void valueChangedInt3D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 valX, Int32 valY, Int32 valZ);

        void valueChangedDouble([MarshalAs(UnmanagedType.LPWStr)] String paramName, Double val);
        void valueChangedDouble2D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Double valX, Double valY);
        void valueChangedDouble3D([MarshalAs(UnmanagedType.LPWStr)] String paramName, Double valX, Double valY, Double valZ);

        void valueChangedColor([MarshalAs(UnmanagedType.LPWStr)] String paramName, svfxColor val);

        /// <summary>
        /// Boolean and choice edits come back as Int32, matching setBoolean and setChoice.
        /// </summary>
        void valueChangedBoolean([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        void valueChangedChoice([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        void valueChangedString([MarshalAs(UnmanagedType.LPWStr)] String paramName, [MarshalAs(UnmanagedType.LPWStr)] String val);

        /// <summary>
        /// Same pointer, cx, cy and stride layout as IParameterInterface.setImage; the owner gets
        /// no managed image, only that pointer and its dimensions.
        /// </summary>
        void valueChangedImage([MarshalAs(UnmanagedType.LPWStr)] String paramName, IntPtr ptrScan0, Int32 cx, Int32 cy, Int32 stride);

        void getHostImage([MarshalAs(UnmanagedType.LPWStr)] String paramName, [MarshalAs(UnmanagedType.LPWStr)] String szHost);
        
        void toggleAnimation([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);

        void activeParameterChanged([MarshalAs(UnmanagedType.LPWStr)] String paramName);

        void controlSizeChanged(
            int width, int height);

        void toggleGroupExpand([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        void toggleParameterExpand([MarshalAs(UnmanagedType.LPWStr)] String paramName, Int32 val);
        /// <summary>
        /// The result comes back through the out Int32 rather than a return value, because the
        /// native return slot holds the HRESULT.
        /// </summary>
        void tryAboutOverride([Out] out Int32 handled);
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////
    // IPluginChainOwner - interface for controller to talk with the Plugin Chain UI
    [ComVisible(true)]
    [Guid("8AD3419B-0D80-45ce-AE77-19F89AE8D068")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginChainOwner
    {
        // The Chain was modified...
        void reorderPlugins(int startloc, int destloc, int count, int setprecrop, int setpostcomposite);
        /// <summary>
        /// Plugins in this interface are addressed by integer position in the chain, loc or
        /// ixPlugin, not by name as parameters are.
        /// </summary>
        void deletePlugin(int loc);
        void setPluginEnable(int loc, int enabled, int channel);
        void selectPlugin(int loc);
        void showPluginChooser();
        void conformToLength();
        void showMediaProperties();
        void showPluginHelp();
        void setPluginViewMode(int loc, int mode);

        void animateButtonClicked(int ixPlugin);

        void forwardEditCommand(EditCommand command);

        /// <summary>
        /// Receives a native device-context handle and a target rectangle as plain ints; drawing on
        /// it from managed code needs a wrapper such as Graphics.FromHdc.
        /// </summary>
        void drawTrackId(IntPtr hdc, int x, int y, int width, int height);

        /// <summary>
        /// hwndSite is a raw native window handle, and width, height and canresize come back as out
        /// Int32 values, the last an integer flag.
        /// </summary>
        void showPropertyPage(int ixPlugin, int ixView, IntPtr hwndSite,
                              out Int32 width, out Int32 height, out Int32 canresize);
        void movePropertyPage(int ixPlugin, Int32 cx, Int32 cy, Int32 cwidth, Int32 cheight);

        void loadPreset(int ixPlugin, [MarshalAs(UnmanagedType.LPWStr)] String szName);
        void savePreset(int ixPlugin, [MarshalAs(UnmanagedType.LPWStr)] String szName);
        void deletePreset(int ixPlugin, [MarshalAs(UnmanagedType.LPWStr)] String szName);

        void beginUIChange();
        void endUIChange();

        /// <summary>
        /// The StringBuilder is marshaled as a writable UTF-16 buffer owned by the caller, so the
        /// callee fills text into it in place rather than returning a string.
        /// </summary>
        void formatTimeCode(long ntTime, StringBuilder sbTime, Int32 ccTime);
        void parseTimeCode([MarshalAs(UnmanagedType.LPWStr)] String szTime, out long ntTime);

        void getRulerDetails(long minTextWidth, double pixelsToTime,
            out double nanosMajor, out int minorTicks, out double fpsQuantize,
            out int fTruncateDecimal);

        /// <summary>
        /// Each ref value goes in with its current setting and may be overwritten, so callers read
        /// width, height and ntLength again after the call.
        /// </summary>
        void changeGeneratorDetails(ref Int32 width, ref Int32 height, ref long ntLength);

        void timeCursorMoved(long ntTime);

        void setSyncToTimeline(int on);

        void keyframeSelectionChanged(int cKeysSelected, int ixPlugin, long ntEditTime);

        // Keyframe messages
        void moveKeyframe(Int32 ixPlugin, Int32 ixLane, long ntPrevTime, long ntNewTime);
        /// <summary>
        /// Most keyframe calls address a key by plugin and lane index plus either a time or a
        /// keyframe index; times are 64-bit longs.
        /// </summary>
        void copyKeyframe(Int32 ixPlugin, Int32 ixLane, long ntPrevTime, long ntNewTime);
        void setKeyframeType(Int32 ixPlugin, Int32 ixLane, Int32 ixKeyframe, KeyframeInterpolationType eInterpolation);
        void deleteKeyframe(Int32 ixPlugin, Int32 ixLane, long ntKeyTime);
        void deleteAllKeyframes(Int32 ixPlugin, Int32 ixLane);
        void insertKeyframe(Int32 ixPlugin, Int32 ixLane, long ntTime);
        void insertKeyframeVariable(Int32 ixPlugin, [MarshalAs(UnmanagedType.LPWStr)] String szVariable, long ntTime);
        void setKeyframeValueInt(int ixPlugin, int ixLane, int ixKeyframe, int ixIndex, int iValue);
        void setKeyframeValueDouble(int ixPlugin, int ixLane, int ixKeyframe, int ixIndex, double dValue);
        /// <summary>
        /// Colour keyframe values travel as four separate doubles here, not as the svfxColor struct
        /// used by the parameter interfaces.
        /// </summary>
        void setKeyframeValueColor(int ixPlugin, int ixLane, int ixKeyframe, int ixIndex, double dR, double dG, double gB, double dA);
        void setKeyframeValueString(int ixPlugin, int ixLane, int ixKeyframe, [MarshalAs(UnmanagedType.LPWStr)] String szValue);
        void moveKeyframeControlPoint(int ixPlugin, int ixLane, int ixKeyframe, int ixIndex, KeyframeControlPointType eWhich, long ntNewTime, double dNewValue);
        void canPaste(int ixPlugin, out int canPaste);
        void doPaste(int ixPlugin, long ntTime);
        /// <summary>
        /// clipboardAddStart takes a key count and a start time, the clipboardAdd calls between it
        /// and clipboardAddEnd identify keys by plugin, lane and keyframe index, and clear is an
        /// integer flag.
        /// </summary>
        void clipboardAddStart(int ixPlugin, int cKeys, long ntStart, int clear);
        void clipboardAdd(int ixPlugin, int ixLane, int ixKeyframe );
        void clipboardAddEnd();
        
        /// <summary>
        /// The result flag comes back as an out int, not bool.
        /// </summary>
        void showTimeFormatContextMenu(int ix, int iy, out int bGotoSelectionStart);
    };

    ///////////////////////////////////////////////////////////////////////////////////////////////////
    // IPluginChainUI - interface for controller to know PluginChain UI
    [ComVisible(true)]
    [Guid("FF51052D-911C-4eaa-BC6F-6EA4D1DD1301")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginChainUI
    {
        // Setup the ownership & details...
        void setOwner(IPluginChainOwner owner);
        void setDisplayText(
            [MarshalAs(UnmanagedType.LPWStr)] String title,
            [MarshalAs(UnmanagedType.LPWStr)] String context1,
            [MarshalAs(UnmanagedType.LPWStr)] String context2);

        void setCurrentPlugin(int loc);
        /// <summary>
        /// SizeParamIndex 3 is zero-based and points at count, so passing 4 makes the marshaler
        /// read four PluginChainInfo entries; count must equal the number of elements native code
        /// supplies.
        /// </summary>
        void setPluginChain(
            int showPanCrop,
            int showComposite,
            int channels,
            int count,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)]
                PluginChainInfo[] pluginList);

        /// <summary>
        /// SizeParamIndex 1 is count, so the view list's length on the managed side is whatever
        /// count says, for example 3 gives three PluginViewInfo entries.
        /// </summary>
        void setPluginChainViewInfo(int ixPlugin, int count,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
                PluginViewInfo[] pluginViewList);

        /// <summary>
        /// SizeParamIndex 2 skips ixPlugin and lastUsedPresetName and lands on count, which alone
        /// sizes the preset array.
        /// </summary>
        void setPluginPresetInfo(
            int ixPlugin,
            [MarshalAs(UnmanagedType.LPWStr)] String lastUsedPresetName,
            int count,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
            PluginPresetInfo[] pluginPresetList);

        void getDropLocation(
            int dx, int dy,
            out int ixPlugin);

        /// <summary>
        /// Returns the pre-crop and post-composite flags as out ints as well, the same pair of
        /// flags reorderPlugins and showDropHighlight take.
        /// </summary>
        void getDropLocationEx(
            int dx, int dy,
            out int ixPlugin,
            out int bPreCrop,
            out int bPostComposite);


        void showDropHighlight(
            int ixPlugin,
            int bPackage,
            int bPreCrop,
            int bPostComposite);

        /// <summary>
        /// Mixes Int32 flags and sizes with two 64-bit longs for offset and duration;
        /// updateDuration takes only that pair.
        /// </summary>
        void setDetails(
            int showtrackbadge,
            int showgeneratorcontrols,
            int syncToTimeline,
            int allowSyncToTimeline,
            int currentcolumns,
            int width,
            int height,
            long offset,
            long duration);

        void updateDuration(long offset, long duration);

        void setSnapping(double fps, int on);

        void getIdealSize(out int width, out int height);

        /// <summary>
        /// Position and size for the requested UIElement come back through four out ints.
        /// </summary>
        void getUIElementLocation(
            UIElement element,
            out int x, out int y,
            out int width, out int height);

        void setTimeCursor(long ntTime);

        void beginKeyframeUpdate();
        void endKeyframeUpdate();

        // keyframe lane sets
        void setPluginKeyframeLaneInfo(int ixPlugin, int count,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
            KeyframeLaneInfo[] laneList);
        /// <summary>
        /// SizeParamIndex 1 is count here too, sizing the lane state array.
        /// </summary>
        void setPluginKeyframeLaneState(int ixPlugin, int count,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
            KeyframeLaneState[] laneList);
        /// <summary>
        /// SizeParamIndex 2 skips ixPlugin and ixLane to reach count.
        /// </summary>
        void setPluginKeyframeLaneChoiceInfo(
            int ixPlugin,
            int ixLane,
            int count, 
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
            KeyframeLaneChoiceInfo[] choiceList);

        /// <summary>
        /// SizeParamIndex 2 again points at count, after ixPlugin and ixLane.
        /// </summary>
        void setPluginKeyframeInfo(int ixPlugin, int ixLane,
            int count,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
            KeyframeInfo[] laneList
            );

        void selectPluginKeyframeLane(int ixPlugin, int ixLane);
        void updatePropertyPageSize(int width, int height);

        // Create PluginChainUI with all of its UI defaults.
        int ShowDialog();
        /// <summary>
        /// Hands out the control's native window handle through an out IntPtr, as CreateControlUI
        /// does for parameters.
        /// </summary>
        void GetControlWindowHandle(out IntPtr hwndChild);
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////
    // IGeneralHost - main host interface. Supplies all options needed from the host.
    [ComVisible(true)]
    [Guid("E1E04BAB-61CC-4f3b-B224-99EDF53D3D35")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGeneralHost
    {
        /// <summary>
        /// The answer comes back as a uint rather than bool.
        /// </summary>
        void GetUsingCustomAppColors(out uint val);
        /// <summary>
        /// Each colour comes back as a packed ARGB uint through an out parameter.
        /// </summary>
        void GetCustomAppColor(uint syscolor, out uint argb);
        void GetAppToolbarButtons(out IntPtr himlMain, out IntPtr himlHot, out IntPtr himlDisabled);
        /// <summary>
        /// Font and image-list handles arrive as raw IntPtr values; WinForms code has to wrap them,
        /// for example with Font.FromHfont, before use.
        /// </summary>
        void GetAppFonts(out IntPtr hfontDefault, out IntPtr hfontDefaultBold, out IntPtr hfontLarge, out IntPtr hfontLargeBold, out IntPtr hfontSmall);
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////
    // IVideoEffectsUI - main, root, ui interface. Only one of these is created per host. Creates PluginChain
    [ComVisible(true)]
    [Guid("5DA42785-7D6F-4002-981A-56A2B6E7D9E5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoEffectsUI
    {
        /// <summary>
        /// Takes a data path, a locale id as Int32 and the IGeneralHost object.
        /// </summary>
        void Initialize( 
            [MarshalAs(UnmanagedType.LPWStr)] String hostLocalDataPath,
            Int32 userLCID,
            IGeneralHost ghComObject);
        void Terminate();
        /// <summary>
        /// The frame window arrives as a raw handle, not a managed Form.
        /// </summary>
        void SetAppFrame(IntPtr hwndAppFrame);

        /// <summary>
        /// The three texts marshal as null-terminated UTF-16 pointers, like the other string
        /// arguments here.
        /// </summary>
        void SetZoomSliderToolTips( 
            [MarshalAs(UnmanagedType.LPWStr)] String zoomin, 
            [MarshalAs(UnmanagedType.LPWStr)] String zoommiddle, 
            [MarshalAs(UnmanagedType.LPWStr)] String zoomout); 
    };
}
