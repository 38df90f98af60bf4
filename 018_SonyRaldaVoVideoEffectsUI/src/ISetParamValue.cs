/*
 * Declares a plain interface, with no COM attributes, for writing parameter values and display
 * state by parameter name: typed value setters from single integers up to images, plus enable,
 * visibility, expansion, label, metadata and message updates. Several names match
 * IParameterInterface members.
 */
using System;
using System.Drawing;

namespace Sony.RaldaVo.VideoEffectsUI
{
    //
    // Parameter helper interface to pass data into params.
    //
    public interface ISetParamValue
    {
        void setInt(string paramName, Int32 val);
        void setInt2D(string paramName, Int32 valX, Int32 valY);
        void setInt3D(string paramName, Int32 valX, Int32 valY, Int32 valZ);
        void setDouble(string paramName, Double val);
        void setDouble2D(string paramName, Double valX, Double valY);
        void setDouble3D(string paramName, Double valX, Double valY, Double valZ);
        void setColor(string paramName, svfxColor val);
        /// <summary>
        /// setBoolean and setParamIsAnimated take Int32 flags, as on IParameterInterface, while the
        /// enable, visible and expanded setters below take bool, where IParameterInterface uses
        /// Int32.
        /// </summary>
        void setBoolean(string paramName, Int32 val);
        void setChoice(string paramName, Int32 val);
        void setString(string paramName, string val);
        void setImage(string paramName, Bitmap img);

        void setParamIsAnimated(string paramName, Int32 animated);
        void setParamEnable(string paramName, bool enable);
        void setParamVisible(string paramName, bool visible);
        void setGroupExpanded(string paramName, bool expanded);
        void setParameterExpanded(string paramName, bool expanded);
        void setPersistentMessage(Int32 type, string message);
        void setLabel(string paramName, string label, bool updatelayout);
        void updateParamMetadata(string paramName);
        void updateControlsVisible();
        void setImageGrabFromTrimmer(string paramName, bool bGrabFromTrimmer);
    }
}
