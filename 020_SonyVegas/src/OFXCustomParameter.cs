namespace Sony.Vegas {
    /// <summary>
    /// An OpenFX 'string' parameter with a custom interface
    /// </summary>
    public class OFXCustomParameter : OFXParameter<string, OFXCustomKeyframe> {
        internal OFXCustomParameter(OFXEffect owner, IOFXPlugCOM com, int index)
            : base(owner, com, index) {

        }

        /// <summary>
        /// Gets a property value as a string
        /// </summary>
        /// <param name="propName">name of the property to get</param>
        /// <returns>the property's value</returns>
        protected override string GetProp(string propName) {
            string val;
            // Properties are read with the string accessor at element 0, the same as in
            // OFXStringParameter.
            myCOM.GetParamPropString(myIndex, propName, 0, out val);
            return val;
        }

        /// <summary>
        /// Creates a keyframe wrapper for this type of parameter
        /// </summary>
        /// <param name="keyframeID">integer id of keyframe</param>
        internal override OFXCustomKeyframe CreateKeyframe(int keyframeID) {
            return new OFXCustomKeyframe(this, myCOM, keyframeID);
        }

        public override string Value {
            get {
                string val;
                // The custom accessors are used rather than the string ones, even though the value
                // is also a string.
                myCOM.GetCustom(myIndex, out val);
                return val;
            }
            set {
                myCOM.SetCustom(myIndex, value);
            }
        }

        public override string GetValueAtTime(Timecode time) {
            string val;
            // The time is passed as nanoseconds to the custom accessor.
            myCOM.GetCustomAt(myIndex, time.Nanos, out val);
            return val;
        }

        public override void SetValueAtTime(Timecode time, string value) {
            // Writes the custom value at the given time, given in nanoseconds.
            myCOM.SetCustomAt(myIndex, time.Nanos, value);
        }
    }
}
