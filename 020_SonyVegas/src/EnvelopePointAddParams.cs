namespace Sony.Vegas
{
    /// <summary>
    /// EnvelopePointAddParams stores the params for a new envelope point.
    /// </summary>
    internal class EnvelopePointAddParams
    {
        internal Timecode X = null;
        internal double Y = 0.0;
        /// <summary>
        /// Invalid is kept when the two-argument constructor is used, marking that no curve type
        /// was given.
        /// </summary>
        internal CurveType Curve = CurveType.Invalid;

        internal EnvelopePointAddParams(Timecode x, double y)
        {
            X = x;
            Y = y;
        }

        internal EnvelopePointAddParams(Timecode x, double y, CurveType curveType)
        {
            X = x;
            Y = y;
            Curve = curveType;
        }
    }
}
