/*
 * Orders Activity objects by ascending CreateDate for use as a sort comparer, placing null entries
 * after every non-null one.
 */
using Act.Framework.Activities;
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxviVex
{
    public class ActivityCreateDate_Sort : IComparer<Activity>
    {
        public int Compare(Activity x, Activity y)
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
                    // A null x counts as greater than a non-null y, so nulls sink to the end; two
                    // nulls compare equal.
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
                    rVal = x.CreateDate.CompareTo(y.CreateDate);
                }
            }
            return rVal;
        }
    }
}
