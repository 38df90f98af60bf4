using System;
using System.Linq;
using Sony.RaldaVo.Tools;

namespace LorveNo
{
    public static class UMIDExtension
    {
        /// <summary>
        /// Byte count produced by ToByteArray.
        /// </summary>
        public const uint UMIDSizeInBytes = 32;

        /// <summary>
        /// Converts the umid to byte array
        /// </summary>
        /// <param name="umid">The umid</param>
        /// <returns>Byte array with umid's data</returns>
        public static byte[] ToByteArray(this UMID umid)
        {
            byte[] byteArray = new byte[UMIDSizeInBytes];
            // Assumes the string form is hex digits with dashes; after removing dashes it needs at
            // least 64 characters or Substring throws.
            string StrUmid = umid.ToString();

            // Remove the dashes from umid
            StrUmid = StrUmid.Replace("-", "");
            for (uint i = 0; i < UMIDSizeInBytes; i++)
            {
                // Each pair of hex characters becomes one byte.
                byteArray[i] = System.Convert.ToByte(StrUmid.Substring((int)i * 2, 2), 16);
            }

            return byteArray;
        }



    }
}
