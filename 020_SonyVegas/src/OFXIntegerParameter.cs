namespace Sony.Vegas {
    /// <summary>
    /// An OpenFX 'integer' parameter
    /// </summary>
    public class OFXIntegerParameter : OFXRangeParameter<int, OFXIntegerKeyframe> {
        internal OFXIntegerParameter(OFXEffect owner, IOFXPlugCOM com, int index)
            : base(owner, com, index) {

        }

        /// <summary>
        /// Gets a property value as a int
        /// </summary>
        /// <param name="propName">name of the property to get</param>
        /// <returns>the property's value</returns>
        protected override int GetProp(string propName) {
            int val;
            // The property is read at element 0, so only the first value of a multi-valued
            // property is returned.
            myCOM.GetParamPropInteger(myIndex, propName, 0, out val);
            return val;
        }

        /// <summary>
        /// Creates a keyframe wrapper for this type of parameter
        /// </summary>
        /// <param name="keyframeID">integer id of keyframe</param>
        internal override OFXIntegerKeyframe CreateKeyframe(int keyframeID) {
            return new OFXIntegerKeyframe(this, myCOM, keyframeID);
        }

        public override int Value {
            get {
                int val;
                // This reads the parameter as a whole, not at a particular time; GetValueAtTime
                // takes a time.
                myCOM.GetInteger(myIndex, out val);
                return val;
            }
            set {
                myCOM.SetInteger(myIndex, value);
            }
        }

        /// <summary>
        /// The Timecode is passed to the plug-in interface as nanoseconds.
        /// </summary>
        public override int GetValueAtTime(Timecode time) {
            int val;
            myCOM.GetIntegerAt(myIndex, time.Nanos, out val);
            return val;
        }

        public override void SetValueAtTime(Timecode time, int value) {
            // Writes the value at the given time, passed in nanoseconds.
            myCOM.SetIntegerAt(myIndex, time.Nanos, value);
        }
    }
}
