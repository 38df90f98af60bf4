using System;

namespace Sony.Vegas
{
    /// <summary>
    /// Event data for a change of the ruler format.
    /// </summary>
    public class RulerFormatChangedEventArgs : EventArgs
    {
        private IRulerFormatChangedEventArgs myCOM;
        internal RulerFormatChangedEventArgs(object com)
        {
            // The cast throws InvalidCastException at construction when the object lacks this
            // interface.
            myCOM = (IRulerFormatChangedEventArgs)com;
        }

        public RulerFormat RulerFormat
        {
            get {
                // The raw integer from COM is cast without range checking, so an unknown value
                // becomes an undefined RulerFormat.
                return (RulerFormat)myCOM.RulerFormat;
            }
        }
    }
}
