/*
 * Exposes one boolean-parameter keyframe, with each get and set of Value going straight through
 * myCOM.
 */
namespace Sony.Vegas {
    /// <summary>
    /// An OpenFX 'boolean' parameter keyframe
    /// </summary>
    public class OFXBooleanKeyframe : OFXKeyframe<bool> {
        internal OFXBooleanKeyframe(OFXParameter owner, IOFXPlugCOM com, int keyframeID)
            : base(owner, com, keyframeID) {

        }

        public bool Value {
            get {
                bool value;
                // Nothing is cached here, so every read makes a fresh call for the current value.
                myCOM.GetBoolKf(myParamID, KeyframeID, out value);
                return value;
            }
            set {
                myCOM.SetBoolKf(myParamID, KeyframeID, value);
            }
        }
    }
}
