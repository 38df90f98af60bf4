namespace Sony.Vegas
{
    /// <summary>
    /// TakeAddParams stores the params used to create a new Take.
    /// </summary>
    internal class TakeAddParams
    {
        internal MediaStream stream = null;
        /// <summary>
        /// New takes are active unless the caller clears this flag.
        /// </summary>
        internal bool active = true;
        internal string name = null;

        public TakeAddParams() {}
    }
}
