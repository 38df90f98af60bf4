// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;

namespace Syncfusion.Documentation
{
    /// <summary>Marks a member as left out of the generated documentation; no effect at run time.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class DocumentationExcludeAttribute : Attribute
    {
    }
}
