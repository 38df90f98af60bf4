namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// Common members of an image filter.
    /// </summary>
    public interface IFilter
    {
        bool Enabled { get; set; }
        /// <summary>
        /// HasEffect is get-only and separate from the settable Enabled flag.
        /// </summary>
        bool HasEffect { get; }
        bool ExpandBoundingBox { get; set; }
        string[] PresetDescriptions { get; }
    }
}
