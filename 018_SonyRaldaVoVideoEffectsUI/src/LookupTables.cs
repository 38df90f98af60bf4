/*
 * Holds seven static string-to-integer dictionaries shared inside the assembly.
 */
using System.Collections.Generic;

namespace Sony.RaldaVo.VideoEffectsUI
{
    class LookupTables
    {
        /// <summary>
        /// The shown code never assigns these, so each stays null until other code does.
        /// </summary>
        internal static Dictionary<string, int> Table1;
        internal static Dictionary<string, int> Table2;
        internal static Dictionary<string, int> Table3;
        internal static Dictionary<string, int> Table4;
        internal static Dictionary<string, int> Table5;
        internal static Dictionary<string, int> Table6;
        internal static Dictionary<string, int> Table7;

    }
}
