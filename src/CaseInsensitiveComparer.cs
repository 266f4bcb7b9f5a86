/*
 * Compares characters without regard to case, so a collection or lookup using this comparer treats
 * upper and lower case letters as equal.
 */
using System;
using System.Collections.Generic;
using Act.Shared.Collections;

namespace IxviVex
{
    class CaseInsensitiveComparer : IEqualityComparer<char>
    {
        public bool Equals(char x, char y)
        {
            try
            {
                // Both sides are lowered under the current culture, so 'A' and 'a' match; any
                // exception gives false.
                return char.ToLower(x) == char.ToLower(y);
            }
            catch
            {
                return false;
            }

        }

        public int GetHashCode(char obj)
        {
            return base.GetHashCode();
        }
    }
}
