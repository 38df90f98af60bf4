/*
 * Appends every item of src to the end of dest, in enumeration order.
 */
namespace Sony.RaldaVo.Tools
{
    using System.Collections;

    public class ListUtil
    {
        public static void AddList(IList dest, IList src)
        {
            foreach(object o in src)
            {
                dest.Add(o);
            }
        }
    }
}
