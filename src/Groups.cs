using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Lookups;
using Act.Shared;
using Act.Shared.Collections;
using Act.Shared.Relational;

namespace IxviVex
{
    public class Groups : MutableEntities
    {
        public Groups(ActLibrary actLibrary): base(actLibrary, RecordType.Groups) { }  // Optional Constructor
        public GroupFieldDescriptor getGroupFieldDescriptor(string fieldName) => (GroupFieldDescriptor)getFieldDescriptor(fieldName);
        public GroupFieldDescriptor fdGroupName => getGroupFieldDescriptor(nameof(GroupFieldDescriptor.Name));


        public string nextId(GroupFieldDescriptor fd, string prefix, char padChar, int valueLength, int initialNumber)
        {
            // The default id is the initial number itself, not initial+1; a higher stored value
            // yields that value+1. Example: initialNumber 1, length 4, pad '0' gives "0001"; a
            // stored "PRJ0041" with prefix "PRJ" gives "PRJ0042".
            string s = initialNumber.ToString().PadLeft(valueLength, padChar); // Default id, used if no higher id is found

            // fd is null here, so the name in the message is always empty.
            if (fd == null)
                throw new Exception("Group field '" + fd?.DisplayName + "' was not found.");

            // Create lookup criteria
            SortCriteria[] sortCriteria = new[]
            {
                new SortCriteria(fd, System.ComponentModel.ListSortDirection.Descending)
            };
            // With an empty prefix every group is looked up; otherwise only groups whose field
            // starts with the prefix.
            GroupList groups = prefix != string.Empty
                ? actfwk.Lookups.LookupGroupsReplace(prefix, OperatorEnum.StartsWith, fd).GetGroups(sortCriteria) // Lookup groups starting with the prefix
                : actfwk.Lookups.LookupGroupsReplace(ValueEnum.Replace, OperatorEnum.Replace, (MutableEntityFieldDescriptor)fd).GetGroups(sortCriteria); // Lookup groups

            // get next(build) id
            int highest = initialNumber - 1;
            if (groups.Count > 0)
            {
                foreach (Group grp in groups)
                {
                    string tmpStr = getField_String(grp, fd, null, "");

                    // Remove prefix from field value
                    // Every looked-up value starts with the prefix, so cutting prefix.Length
                    // characters leaves only the numeric part.
                    if (prefix != string.Empty)
                        tmpStr = tmpStr.Substring(prefix.Length);

                    // Skip any value that contains non numeric characters
                    if (!int.TryParse(tmpStr, out int i2))
                        continue;

                    // The sort is on the field's stored text, where "9999" comes before "10000",
                    // so every value is compared. Values below initialNumber keep the default id.
                    if (i2 <= highest)
                        continue;

                    // Increment and format the new value to a string
                    highest = i2;
                    s = (i2 + 1).ToString().PadLeft(valueLength, padChar);
                }
            }

            // Add prefix
            s = prefix + s;

            return s;
        }

        /// <summary>
        /// Unlike the other overload, this one always returns the found value + 1, or defaultValue
        /// + 1 when none parses, and adds no prefix.
        /// </summary>
        public string nextId(string fieldName, int defaultValue, int paddingCount, char paddingCharacter)
        {
            string s;

            // Lookup the highest id value
            GroupList groups = actfwk.Groups.GetGroups(new[] { new SortCriteria(getFieldDescriptor(fieldName), System.ComponentModel.ListSortDirection.Descending) });

            // Start the default number, then override it with the highest value found
            int i = defaultValue;
            bool found = false;

            // Find the next code
            if (groups != null && groups.Count > 0)
            {
                // The sort is on the field's stored text, where "9" comes before "10", so every
                // parseable value is compared.
                IEnumerator GroupsEnum = groups.GetEnumerator();

                // Loop through the groups, until we find the highest one
                while (GroupsEnum.MoveNext())
                {
                    Group grp = (Group)GroupsEnum.Current;

                    // Only care if the group has only numeric id fields (otherwise don't worry about it)
                    bool i_Success;
                    int parsed;
                    // Reading the field may throw for some groups; those are skipped like
                    // non-numeric values.
                    try
                    {
                        string tmpStr = getField_String(grp, fieldName, null, "");
                        i_Success = int.TryParse(tmpStr, out parsed);
                    }
                    catch { continue; }
                    if (!i_Success) continue;

                    // Compare and get the higher vallue
                    if (!found || parsed > i) i = parsed;
                    found = true;
                }
            }

            // Next Number
            i = i + 1;

            // Convert the integer value to a padded string
            s = i.ToString().PadLeft(paddingCount, paddingCharacter);

            return s;
        }


        public Group getGroupBy_Id(Guid groupId)
        {
            // Looks up a single id, so at most the first match is used.
            GroupList groups = actfwk.Groups.GetGroupsByID(null, new Guid[] { groupId });

            if (groups != null && groups.Count > 0)
                return groups[0];

            return null;
        }

        /// <summary>
        /// Throws if idStr is not a valid Guid.
        /// </summary>
        public Group getGroupBy_Id(string idStr) => getGroupBy_Id(new Guid(idStr));


        public Group getGroup(string groupName) => getGroup(fdGroupName, groupName);

        /// <summary>
        /// Returns only the first match; duplicates beyond it are ignored.
        /// </summary>
        public Group getGroup(GroupFieldDescriptor fd, string fieldValue, OperatorEnum operater = OperatorEnum.Matches)
        {
            GroupList groups = actfwk.Lookups.LookupGroupsReplace(fieldValue, operater, fd).GetGroups(null);

            return (groups != null && groups.Count > 0) ? groups[0] : null;

        }

        /// <summary>
        /// Gets an existing group out of the system or creates a new one if it doesn't already exist.
        /// </summary>
        /// <param name="groupName">Name of the group we are looking for</param>
        /// <param name="create">Should we create it if it doesn't exist yet</param>
        /// <param name="parentGroup">What is the group's parent, if the group needs to be created.</param>
        /// <returns>Group object of the group</returns>
        public Group getGroup(string groupName, bool create = false, Group parentGroup = null)
        {
            // Matches on the exact name; with duplicate names the first found is returned and
            // nothing new is created.
            Group group = getGroup(fdGroupName, groupName);

            if (group == null && create) // Create the group, if it doesn't exist
            {
                group = actfwk.Groups.CreateGroup();
                group.Name = groupName;

                // Set the parent reference
                if (parentGroup != null)
                    group.SetParent(parentGroup);

                // Update persists the new group and its parent link; neither is saved before this.
                group.Update();
            }

            // Return found(and/or created) group
            return group;
        }


        public GroupList lookupGroups(string fieldName, object fieldValue, OperatorEnum operater = OperatorEnum.Matches, string sortByFieldName = null) => lookupGroups(getGroupFieldDescriptor(fieldName), fieldValue, operater, sortByFieldName);

        /// <summary>
        /// Returns null, not an empty list, when the field is unknown.
        /// </summary>
        public GroupList lookupGroups(GroupFieldDescriptor fd, object fieldValue, OperatorEnum operater = OperatorEnum.Matches, string sortByFieldName = null)
        {
            Criteria[] crit;

            if (fd != null)
                crit = new[] { new Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, actfwk.Lookups.GetCriteriaColumn(fd), operater, fieldValue) };
            else
            {
                return null;
            }

            // Without a sort field the results are sorted by name ascending.
            SortCriteria[] sortBy = sortByFieldName != null
                ? new[] { new SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending) }
                : SortBy_Name
                ;

            // Lookup and return the results
            return actfwk.Lookups.LookupGroupsReplace(crit).GetGroups(sortBy);
        }


        public GroupList lookupGroups_DateRange(string fieldName, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null) => lookupGroups_DateRange(getGroupFieldDescriptor(fieldName), fromDate, toDate, sortByFieldName);

        /// <summary>
        /// Dates are compared as "yyyy-MM-dd" strings, so the time part is dropped. Returns null if
        /// the field is unknown or both dates are null.
        /// </summary>
        public GroupList lookupGroups_DateRange(GroupFieldDescriptor fd, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null)
        {
            Criteria[] crit;

            if (fd != null)
            {
                CriteriaColumn criteriaColumn = actfwk.Lookups.GetCriteriaColumn(fd);

                crit = null;
                // A single lower bound is given the And operator even though no other criterion
                // follows it.
                if (fromDate != null && toDate == null)
                    crit = new Criteria[] { new Criteria(LogicalOperator.And, 0, 0, criteriaColumn, OperatorEnum.GreaterThanOrEqual, fromDate.Value.ToString(@"yyyy-MM-dd")) };

                else if (fromDate == null && toDate != null)
                    crit = new Criteria[] { new Criteria(LogicalOperator.None, 0, 0, criteriaColumn, OperatorEnum.LessThanOrEqual, toDate.Value.ToString(@"yyyy-MM-dd")) };

                else if (fromDate != null && toDate != null)
                {
                    // Equal days use Matches instead of a range, e.g. both 2-Mar at any hour match
                    // only that day.
                    if (fromDate.Value.Date == toDate.Value.Date)
                        crit = new Criteria[]{new Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, criteriaColumn, Act.Framework.Lookups.OperatorEnum.Matches, fromDate.Value.ToString(@"yyyy-MM-dd")),

                        };
                    else
                        crit = new Criteria[]{
                            new Criteria(Act.Framework.Lookups.LogicalOperator.And, 0, 0, criteriaColumn, Act.Framework.Lookups.OperatorEnum.GreaterThanOrEqual, fromDate.Value.ToString(@"yyyy-MM-dd")),
                            new Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, criteriaColumn, Act.Framework.Lookups.OperatorEnum.LessThanOrEqual, toDate.Value.ToString(@"yyyy-MM-dd")),
                        };
                }

                if (crit == null) return null;
            }
            else
                return null;

            SortCriteria[] sortBy = sortByFieldName != null
                ? new[] { new SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending) }
                : SortBy_Name
                ;

            // Lookup and return the results
            return actfwk.Lookups.LookupGroupsReplace(crit).GetGroups(sortBy);
        }

        /// <summary>
        /// Despite the name, groups created on the given day are included, since the bound is
        /// GreaterThanOrEqual.
        /// </summary>
        public GroupList lookupGroups_CreatedAfter(DateTime createDate) => lookupGroups_DateRange("Create_Date", createDate, null, "Name");

        public GroupList lookupGroups_EditedAfter(DateTime editDate) => lookupGroups_DateRange("Edit_Date", editDate, null, "Name");


        /// <summary>
        /// Only static membership is looked up, sorted by name.
        /// </summary>
        public GroupList getContactsGroups(Contact c) => actfwk.Groups.GetGroupsByStaticContact(c, SortBy_Name);


        /// <summary>
        /// Always creates a new group, even if one with this name exists.
        /// </summary>
        public Group new_Group(string groupName)
        {
            Group group;

            group = actfwk.Groups.CreateGroup();

            group.Name = groupName;

            group.Update();

            return group;
        }


        public SortCriteria[] SortBy_Name { get => new[] { new SortCriteria(getFieldDescriptor("Name"),    System.ComponentModel.ListSortDirection.Ascending) }; }
        public SortCriteria[] SortBy_CreateDate { get => new[] { new SortCriteria(getFieldDescriptor("Create_Date"),    System.ComponentModel.ListSortDirection.Ascending) }; }

        public SortCriteria[] SortGroups_ByField(string _FieldName) => new[] { new SortCriteria(getFieldDescriptor(_FieldName), System.ComponentModel.ListSortDirection.Ascending) };

        /// <summary>
        /// The parent is the first item; subgroups follow depth-first, each level sorted by name.
        /// Recursion depth equals the nesting depth.
        /// </summary>
        public List<Group> GetAllSubGroups(Group Parent)
        {
            List<Group> AllSubGroups = new List<Group>();

            AllSubGroups.Add(Parent);
            if (Parent.HasSubGroups)
            {
                foreach (Group sg in actfwk.Groups.GetSubGroups(Parent, SortBy_Name))
                    AllSubGroups.AddRange(GetAllSubGroups(sg));
            }

            return AllSubGroups;
        }

    }
}
