using System;
using System.Collections.Generic;
using Act.Framework.MutableEntities;
using System.Runtime.CompilerServices;

namespace IxviVex
{
    /// <summary>
    /// Orders field descriptors alphabetically by display name using current-culture comparison.
    /// </summary>
    class SortFieldDescriptors : IComparer<MutableEntityFieldDescriptor>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(MutableEntityFieldDescriptor x, MutableEntityFieldDescriptor y)
        {
            // Throws if either descriptor or x's DisplayName is null.
            return x.DisplayName.CompareTo(y.DisplayName);
        }
    }

}
