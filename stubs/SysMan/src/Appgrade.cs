// Stands in for the native editor's edition query (SysMan.Appgrade). The edition is a purchase:
// this stand-in answers "no edition" (every query false). Nothing here reads a setting, file,
// environment variable or command line; only a test's own call (through the internal setter,
// visible to the test assembly alone) can set an edition.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace SysMan
{
    /// <summary>Which edition of the editor is running.</summary>
    public static class Appgrade
    {
        internal enum Edition { None, VegasPro, Maestro, VMS, VMSPE, VMSHD }

        static Edition theEdition = Edition.None;
        static bool theAllowProjectRotation = false;

        /// <summary>For tests only: the edition the queries below answer for.</summary>
        internal static void SetEditionForTest(Edition edition, bool allowProjectRotation)
        {
            theEdition = edition;
            theAllowProjectRotation = allowProjectRotation;
        }

        public static bool IsVegasPro() { return Edition.VegasPro == theEdition; }
        public static bool IsMaestro() { return Edition.Maestro == theEdition; }
        public static bool IsVMS() { return Edition.VMS == theEdition; }
        public static bool IsVMSPE() { return Edition.VMSPE == theEdition; }
        public static bool IsVMSHD() { return Edition.VMSHD == theEdition; }

        public static bool AllowProjectRotation { get { return theAllowProjectRotation; } }
    }
}
