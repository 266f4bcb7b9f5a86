/*
 * Orders opportunity products by creation date, earliest first, and places null entries ahead of
 * any product.
 */
using System;
using System.Collections.Generic;
using Act.Framework.Opportunities;


namespace IxviVex
{
    public class ProductSort_CreateDate : IComparer<OpportunityProduct>
    {
        public int Compare(OpportunityProduct x, OpportunityProduct y)
        {
            int rVal = 0;
            {
                // Two nulls compare equal, and a lone null sorts before the other product, so
                // nulls lead an ascending sort.
                if (System.Object.ReferenceEquals(x, null) == true & System.Object.ReferenceEquals(y, null) == true)
                {
                    rVal = 0;
                }
                else if (System.Object.ReferenceEquals(x, null) == true)
                {
                    rVal = -1;
                 }
                else if (System.Object.ReferenceEquals(y, null) == true)
                {
                    rVal = 1;
                }
                else
                {
                    DateTime dtx = x.CreateDate;
                    DateTime dty = y.CreateDate;
                    // DateTime.CompareTo is negative when x was created earlier, so a product
                    // created Monday sorts before one created Tuesday.
                    rVal = dtx.CompareTo(dty);/* Expected to fetch proudct according the earliest create date */
                }
            }
            return rVal;
        }

    }

}
