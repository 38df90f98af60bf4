namespace Sony.Vegas {
    /// <summary>
    /// An OpenFX 'double' parameter
    /// </summary>
    public class OFXDoubleParameter : OFXRangeParameter<double, OFXDoubleKeyframe> {
        internal OFXDoubleParameter(OFXEffect owner, IOFXPlugCOM com, int index)
            : base(owner, com, index) {

        }

        /// <summary>
        /// Gets a property value as a double
        /// </summary>
        /// <param name="propName">name of the property to get</param>
        /// <returns>the property's value</returns>
        protected override double GetProp(string propName) {
            double val;
            // Only element 0 of the property is read; further elements of a multi-valued property
            // are ignored.
            myCOM.GetParamPropDouble(myIndex, propName, 0, out val);
            return val;
        }

        /// <summary>
        /// Creates a keyframe wrapper for this type of parameter
        /// </summary>
        /// <param name="keyframeID">integer id of keyframe</param>
        internal override OFXDoubleKeyframe CreateKeyframe(int keyframeID) {
            return new OFXDoubleKeyframe(this, myCOM, keyframeID);
        }

        public override double Value {
            get {
                double val;
                // This reads the parameter as a whole; use GetValueAtTime for the value at a given
                // time.
                myCOM.GetDouble(myIndex, out val);
                return val;
            }
            set {
                myCOM.SetDouble(myIndex, value);
            }
        }

        /// <summary>
        /// The Timecode is handed over as nanoseconds.
        /// </summary>
        public override double GetValueAtTime(Timecode time) {
            double val;
            myCOM.GetDoubleAt(myIndex, time.Nanos, out val);
            return val;
        }

        public override void SetValueAtTime(Timecode time, double value) {
            // Stores the value at the given time, passed in nanoseconds.
            myCOM.SetDoubleAt(myIndex, time.Nanos, value);
        }
    }
}
