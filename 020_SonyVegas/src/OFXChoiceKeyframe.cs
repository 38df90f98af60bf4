/*
 * Exposes one choice-parameter keyframe, storing its choice through myCOM as an integer index.
 */
namespace Sony.Vegas {
    using System;

    /// <summary>
    /// An OpenFX 'Choice' parameter keyframe
    /// </summary>
    public class OFXChoiceKeyframe : OFXKeyframe<OFXChoice> {
        internal OFXChoiceKeyframe(OFXParameter owner, IOFXPlugCOM com, int keyframeID)
            : base(owner, com, keyframeID) {

        }

        public OFXChoice Value {
            get {
                int choice;
                myCOM.GetChoiceKf(myParamID, KeyframeID, out choice);
                // The index picks from the owner's Choices, so the owner must be an
                // OFXChoiceParameter; index 2 gives Choices[2].
                return ((OFXChoiceParameter)myOwner).Choices[choice];
            }
            set {
                myCOM.SetChoiceKf(myParamID, KeyframeID, value.Index);
            }
        }
    }
}
