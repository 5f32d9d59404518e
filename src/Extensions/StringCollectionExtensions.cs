/*
 * Removes duplicate entries from a StringCollection in place, ignoring case, keeping the first of
 * each and the order of the rest.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MD_CD_PST_Rename.Extensions
{
    public static class StringCollectionExtensions
    {
        /// <summary>
        /// Keeps the first of each folder, comparing case-insensitively.
        /// </summary>
        public static void RemoveDuplicates(this StringCollection collection)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < collection.Count; i++)
            {
                if (!seen.Add(collection[i]))
                {
                    // The i-- makes the loop look again at the index the next item has moved into;
                    // for ["A", "a", "B"], "a" goes and "B" is checked next.
                    collection.RemoveAt(i--);
                }
            }
        }
    }
}
