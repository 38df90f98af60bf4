using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
    /// <summary>
    /// A set of tags kept as one string, separated by spaces or commas. The string form lists
    /// each tag once, in the order first given.
    /// </summary>
    public class Tags
    {
        private readonly List<string> tags = new List<string>();

        public string TagString
        {
            get { return string.Join(" ", tags.ToArray()); }
            set
            {
                tags.Clear();
                if (value != null)
                {
                    foreach (string tag in value.Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!tags.Contains(tag))
                        {
                            tags.Add(tag);
                        }
                    }
                }
            }
        }
    }
}
