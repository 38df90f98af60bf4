// Stands in for the native editor's video motion (pan/crop) keyframes of an event: the stand-in keeps
// none, so every event reads as having no keyframes; editing them is not supported.
using System;
using Sony.Vegas;

namespace EditorHost
{
    public partial class ProjectCOM
    {
        public void CreateVideoMotionCOM(out IVideoMotionCOM com) { com = new VideoMotionCOM(); }
    }

    public class VideoMotionCOM : IVideoMotionCOM
    {
        public void GetKeyframeCount(uint trackID, long eventID, VMKeyframeType listType, out int n) { n = 0; }
        public void GetFlags(uint trackID, long eventID, out uint flags) { flags = 0; }
        public void SetScaleToFit(uint trackID, long eventID, bool value) { }

        public void AddKeyframe(uint trackID, long eventID, VMKeyframeType listType, long addPosition, out int keyframeID) { throw NoKeyframes(); }
        public void GetKeyframeAngle(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, out double value) { throw NoKeyframes(); }
        public void GetKeyframeBounds(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, out float x, out float y, out float x2, out float y2, out float x3, out float y3, out float x4, out float y4) { throw NoKeyframes(); }
        public void GetKeyframePosition(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, out long nanos) { throw NoKeyframes(); }
        public void GetKeyframeTension(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, out float value) { throw NoKeyframes(); }
        public void GetKeyframeType(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, out VideoKeyframeType val) { throw NoKeyframes(); }
        public void GetKeyframeVertex(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, int vertexID, out float x, out float y) { throw NoKeyframes(); }
        public void RemoveKeyframe(uint trackID, long eventID, VMKeyframeType listType, int keyframeID) { throw NoKeyframes(); }
        public void RotateKeyframe(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, double delta) { throw NoKeyframes(); }
        public void ScaleKeyframe(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, float x, float y) { throw NoKeyframes(); }
        public void SetKeyframeAngle(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, double value) { throw NoKeyframes(); }
        public int SetKeyframeBounds(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, float x, float y, float x2, float y2, float x3, float y3, float x4, float y4) { throw NoKeyframes(); }
        public void SetKeyframePosition(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, long nanos, out int tmpKeyframeID) { throw NoKeyframes(); }
        public void SetKeyframeTension(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, float value) { throw NoKeyframes(); }
        public void SetKeyframeType(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, VideoKeyframeType value) { throw NoKeyframes(); }
        public void SetKeyframeVertex(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, int vertexID, float x, float y) { throw NoKeyframes(); }
        public void TranslateKeyframe(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, float x, float y) { throw NoKeyframes(); }

        static Exception NoKeyframes() { return new NotSupportedException("the stand-in keeps no video motion keyframes"); }
    }
}
