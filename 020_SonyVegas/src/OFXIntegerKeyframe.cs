/*
 * Exposes one integer-parameter keyframe; each get and set calls myCOM with the parameter and
 * keyframe IDs.
 */
namespace Sony.Vegas {
    /// <summary>
    /// An OpenFX 'Integer' parameter keyframe
    /// </summary>
    public class OFXIntegerKeyframe : OFXKeyframe<int> {
        internal OFXIntegerKeyframe(OFXParameter owner, IOFXPlugCOM com, int keyframeID)
            : base(owner, com, keyframeID) {

        }

        public int Value {
            get {
                int value;
                myCOM.GetIntegerKf(myParamID, KeyframeID, out value);
                return value;
            }
            set {
                // The new value is written at once; no local copy is kept.
                myCOM.SetIntegerKf(myParamID, KeyframeID, value);
            }
        }
    }
}
