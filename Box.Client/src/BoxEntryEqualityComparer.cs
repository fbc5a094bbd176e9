/*
 * Lets sets and lookups match local and remote entries by name alone, using ordinal comparison
 * that either respects or ignores case. Id, type and parent path play no part, so a file and a
 * folder with the same name count as equal.
 */
using System;
using System.Collections.Generic;

namespace Box.Client
{
    /// <summary>
    /// Compares entries by name; the flag says whether case counts.
    /// </summary>
    class BoxEntryEqualityComparer : IEqualityComparer<BoxEntry>
    {
        private StringComparer comparer_;

        public BoxEntryEqualityComparer(bool caseSensitive)
        {
            comparer_ = caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
        }

        public bool Equals(BoxEntry x, BoxEntry y)
        {
            return comparer_.Equals(x.Name, y.Name);
        }

        public int GetHashCode(BoxEntry entry)
        {
            return comparer_.GetHashCode(entry.Name);
        }
    }
}
