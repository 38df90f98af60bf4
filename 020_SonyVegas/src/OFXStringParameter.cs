namespace Sony.Vegas {
    using System.Text;

    /// <summary>
    /// An OpenFX 'string' parameter
    /// </summary>
    public class OFXStringParameter : OFXParameter<string, OFXStringKeyframe> {
        internal OFXStringParameter(OFXEffect owner, IOFXPlugCOM com, int index)
            : base(owner, com, index) {

        }

        /// <summary>
        /// Gets a property value as a string
        /// </summary>
        /// <param name="propName">name of the property to get</param>
        /// <returns>the property's value</returns>
        protected override string GetProp(string propName) {
            string val;
            // Only element 0 of the property is read, so later values of a multi-valued property
            // are not returned.
            myCOM.GetParamPropString(myIndex, propName, 0, out val);
            return val;
        }

        /// <summary>
        /// Creates a keyframe wrapper for this type of parameter
        /// </summary>
        /// <param name="keyframeID">integer id of keyframe</param>
        internal override OFXStringKeyframe CreateKeyframe(int keyframeID) {
            return new OFXStringKeyframe(this, myCOM, keyframeID);
        }

        public override string Value {
            get {
                string val;
                // Uses the string accessors; OFXCustomParameter holds a string too but goes
                // through the custom accessors instead.
                myCOM.GetString(myIndex, out val);
                return val;
            }
            set {
                myCOM.SetString(myIndex, value);
            }
        }

        public override string GetValueAtTime(Timecode time) {
            string val;
            // The time is passed as nanoseconds, as for the other parameter types.
            myCOM.GetStringAt(myIndex, time.Nanos, out val);
            return val;
        }

        public override void SetValueAtTime(Timecode time, string value) {
            // Writes the string at the given time, given in nanoseconds.
            myCOM.SetStringAt(myIndex, time.Nanos, value);
        }
    }
}
