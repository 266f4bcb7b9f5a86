/*
 * Orders field descriptors alphabetically by display name, using culture-sensitive string
 * comparison.
 */
using System;
using System.Collections.Generic;
using Act.Framework.MutableEntities;

namespace IxviVex
{
    class SortFieldDescriptors : IComparer<MutableEntityFieldDescriptor>
    {
        public int Compare(MutableEntityFieldDescriptor x, MutableEntityFieldDescriptor y)
        {
            return x.DisplayName.CompareTo(y.DisplayName);
        }
    }

}
