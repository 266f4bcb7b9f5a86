using System;
using System.Collections.Generic;
using Act.Framework.PickLists;

namespace IxviVex
{
    /// <summary>
    /// Pick lists looked up by name.
    /// </summary>
    public class PickLists
    {
        private ActLibrary ac;

        public PickLists(ActLibrary actLibrary)
        {
            ac = actLibrary;
        }

        /// <summary>
        /// Returns the named pick list, or null when it does not exist and createIfBlank is false.
        /// The given items that the list does not hold yet are added to it.
        /// </summary>
        public PickList getPickList(string pickListName, bool createIfBlank, string description = null, List<PickListItem> items = null, PickListType listType = PickListType.ListValues)
        {
            PickList pickList = ac.actfwk.PickLists.GetPickList(pickListName);

            if (pickList == null && createIfBlank)
                pickList = ac.actfwk.PickLists.CreatePickList(pickListName, description, listType);

            if (pickList != null && items != null)
                foreach (PickListItem item in items)
                    if (pickList.Items.FindByStringValue(Convert.ToString(item.Value), false) == null)
                        pickList.Items.Add(item);

            return pickList;
        }
    }
}
