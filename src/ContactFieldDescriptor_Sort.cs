/*
 * Orders ContactFieldDescriptor objects alphabetically by DisplayName for use as a sort comparer,
 * placing null descriptors after every non-null one.
 */
using Act.Framework.Contacts;
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxviVex
{
    public class ContactFieldDescriptor_Sort : IComparer<ContactFieldDescriptor>
    {
        public int Compare(ContactFieldDescriptor x, ContactFieldDescriptor y)
        {
            int rVal = 0;

            if (x == null)
            {
                if (y == null)
                {
                    rVal = 0;
                }
                else
                {
                    // A null x counts as greater, so null descriptors end up last; two nulls
                    // compare equal.
                    rVal = 1;
                }
            }
            else
            {
                if (y == null)
                {
                    rVal = -1;
                }
                else
                {
                    // String.CompareTo compares using the current culture, and any non-null name
                    // compares greater than a null one.
                    rVal = x.DisplayName.CompareTo(y.DisplayName);
                }
            }
            return rVal;
        }
    }
}
