namespace Sony.Vegas {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An OpenFX choice parameter
    /// </summary>
    public class OFXChoiceParameter : OFXParameter<OFXChoice, OFXChoiceKeyframe> {

        /// <summary>
        /// Filled on first read of Choices and reused afterwards, so the list of entries is fetched
        /// once per parameter wrapper.
        /// </summary>
        private OFXChoice[] myChoices;

        internal OFXChoiceParameter(OFXEffect owner, IOFXPlugCOM com, int index)
            : base(owner, com, index) {

        }

        /// <summary>
        /// Gets a property value as an OFXChoice
        /// </summary>
        /// <param name="propName">name of the property to get</param>
        /// <returns>the property's value</returns>
        protected override OFXChoice GetProp(string propName) {
            int choice;
            myCOM.GetParamPropInteger(myIndex, propName, 0, out choice);
            // The stored integer is used as a position in Choices, so it must fall within the
            // enumerated entries or indexing throws.
            return Choices[choice];
        }

        /// <summary>
        /// Creates a keyframe wrapper for this type of parameter
        /// </summary>
        /// <param name="keyframeID">integer id of keyframe</param>
        internal override OFXChoiceKeyframe CreateKeyframe(int keyframeID) {
            return new OFXChoiceKeyframe(this, myCOM, keyframeID);
        }

        public override OFXChoice Value {
            get {
                int choice;
                myCOM.GetChoice(myIndex, out choice);
                // The returned integer is mapped back to the cached OFXChoice at that position,
                // which is why Choices must be in enumeration order.
                return Choices[choice];
            }
            set {
                // Only the choice's Index is sent, so the value must come from this parameter's
                // Choices for the index to mean the same entry.
                myCOM.SetChoice(myIndex, value.Index);
            }
        }

        public override OFXChoice GetValueAtTime(Timecode time) {
            int choice;
            myCOM.GetChoiceAt(myIndex, time.Nanos, out choice);
            return Choices[choice];
        }

        public override void SetValueAtTime(Timecode time, OFXChoice value) {
            // Like the setter, only Index is passed, here together with the time in nanoseconds.
            myCOM.SetChoiceAt(myIndex, time.Nanos, value.Index);
        }

        /// <summary>
        /// An array of the valid OFXChoice values
        /// </summary>
        public OFXChoice[] Choices {
            get {
                if (myChoices == null) {
                    List<OFXChoice> choices = new List<OFXChoice>();
                    string entry = null;
                    // Enumeration stops at the first index for which the call does not return 0;
                    // entry is cleared before each call so a failed call leaves no stale text.
                    for (int index = 0; myCOM.EnumParameterChoices(myIndex, index, out entry) == 0; entry = null, index++) {
                        choices.Add(new OFXChoice(entry, index));
                    }
                    // An empty array results if the first enumeration call already fails.
                    myChoices = choices.ToArray();
                }
                return myChoices;
            }
        }
    }
}
