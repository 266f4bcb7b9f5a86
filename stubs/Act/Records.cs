// Act! SDK stand-in (not the real Act! SDK). Written from the add-on's call sites only.
// This file: contacts, companies, groups, opportunities and their product lines, held in memory
// with their field values and links; the record lists (sorted by the SortCriteria given); the
// managers that create, find and list them; users, roles, teams, lookups, phones and pick lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.PickLists;
using Act.Framework.Roles;
using Act.Framework.Users;
using Act.Shared.Collections;

namespace Act.Framework.Contacts
{
    /// <summary>
    /// Holds contacts, companies, groups, opportunities and product lines as objects in the
    /// framework's in-memory collections, with links kept as ID lists on the records, whereas the
    /// Act! SDK reads and writes them in the Act! database. Many of these managers throw
    /// NotSupportedException or return fixed values where the SDK would do the work.
    /// </summary>
    public class ContactManager
    {
        readonly ActFramework fw;
        internal ContactManager(ActFramework fw) { this.fw = fw; }
        internal ContactList List(IEnumerable<Contact> items, SortCriteria[] sort) { return new ContactList(FieldTable.Sort(items, sort)); }

        public ContactFieldDescriptor[] GetSecondaryContactFieldDescriptors() { return new ContactFieldDescriptor[0]; }
        public ContactList GetContacts(SortCriteria[] sort) { return List(fw.All<Contact>(), sort); }
        public ContactList GetContactsByID(SortCriteria[] sortCriteria, params Guid[] ids) { return List(fw.All<Contact>().Where(c => ids.Contains(c.ID)), sortCriteria); }
        /// <summary>Finds a field by its field name (e.g. "Name", "First name"), else by display name.</summary>
        public ContactFieldDescriptor GetContactFieldDescriptor(string name, bool flag) { return (ContactFieldDescriptor)FieldTable.ByName(fw, RecordType.Contacts, name); }
        public ContactFieldDescriptor GetContactFieldDescriptor(string name, FieldNameType nameType) { return (ContactFieldDescriptor)FieldTable.Lookup(fw, RecordType.Contacts, name, nameType); }
        public ContactFieldDescriptor[] GetContactFieldDescriptors() { return FieldTable.Of<ContactFieldDescriptor>(fw, RecordType.Contacts); }
        public ContactFieldDescriptor[] GetContactFieldDescriptors(FieldDataType[] types) { return FieldTable.Of<ContactFieldDescriptor>(fw, RecordType.Contacts, types); }
        /// <summary>
        /// Throws in this stub, whereas the Act! SDK returns the primary field descriptors. The
        /// same holds for the other managers' GetPrimaryFieldDescriptors.
        /// </summary>
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors() { throw new NotSupportedException(); }
        public Contact CreateContact() { return new Contact(fw); }
        public Company GetLinkedCompany(Contact contact) { return fw.Find<Company>(contact.CompanyID); }
        /// <summary>
        /// Record access is not kept in this stub: these three accessor methods throw, whereas the
        /// Act! SDK reads and sets a record's accessors.
        /// </summary>
        public Accessor[] GetAccessors() { throw new NotSupportedException(); }
        public Accessor[] GetAccessors(Guid[] userIds) { throw new NotSupportedException(); }
        public void SetAccessors(Contact contact, Accessor[] accessors) { throw new NotSupportedException(); }
        /// <summary>The users' own contact records.</summary>
        public ContactList GetContactsUsers(SortCriteria[] sort) { return List(fw.users.Select(u => u.Contact).Where(c => c != null), sort); }
        public ContactList GetContactAsContactList(Contact contact) { return new ContactList(new[] { contact }); }
    }

    public class Contact : MutableEntity
    {
        internal Contact(ActFramework fw) : base(fw) { }

        /// <summary>Setting the full name splits it into first and last name.</summary>
        public string FullName
        {
            get { return Get("FULLNAME") as string; }
            set
            {
                Set("FULLNAME", value);
                string[] parts = (value ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Set("FIRSTNAME", parts.Length > 0 ? parts[0] : "");
                Set("LASTNAME", parts.Length > 1 ? parts[parts.Length - 1] : "");
            }
        }

        internal void SetNamePart(string column, string value)
        {
            Set(column, value);
            Set("FULLNAME", ((FirstName ?? "") + " " + (LastName ?? "")).Trim());
        }

        public string FirstName { get { return Get("FIRSTNAME") as string; } }
        public string LastName { get { return Get("LASTNAME") as string; } }
        public string Company { get { return Get("COMPANYNAME") as string; } }
        public Guid CompanyID { get; private set; }

        /// <summary>Links the contact to the company (null unlinks) and copies the company's name.</summary>
        public void SetCompanyLink(Company company)
        {
            CompanyID = company == null ? Guid.Empty : company.ID;
            if (company != null) Set("COMPANYNAME", company.Name);
        }

        /// <summary>
        /// Always false in this stub, whereas the Act! SDK reports whether the contact's access is
        /// limited.
        /// </summary>
        public bool IsLimitedAccess() { return false; }
        public AccessType AccessType { get; set; }

        public OpportunityList GetOpportunities(SortCriteria[] sort, IFilterCriteria[] filters)
        {
            return fw.Opportunities.List(fw.All<Opportunity>().Where(o => o.contactIds.Contains(ID)), sort, filters);
        }
    }

    public class ContactList : MutableEntityList
    {
        internal ContactList(IEnumerable items) : base(items) { }
        public Contact this[int index] { get { return (Contact)items[index]; } }
        public bool Contains(Contact contact) { return items.Contains(contact); }
    }

    public class ContactFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal ContactFieldDescriptor(RecordType rt, string t, string c, string n, string d, FieldDataType ty, Func<MutableEntity, object> g, Action<MutableEntity, object> s)
            : base(rt, t, c, n, d, ty, g, s) { }
    }
}

namespace Act.Framework.Companies
{
    public class CompanyManager
    {
        readonly ActFramework fw;
        internal CompanyManager(ActFramework fw) { this.fw = fw; }
        internal CompanyList List(IEnumerable<Company> items, SortCriteria[] sort) { return new CompanyList(FieldTable.Sort(items, sort)); }

        public CompanyList GetCompanies(SortCriteria[] sort) { return List(fw.All<Company>(), sort); }
        public CompanyList GetCompaniesByID(SortCriteria[] sort, Guid[] ids) { return List(fw.All<Company>().Where(c => ids.Contains(c.ID)), sort); }
        public Company CreateCompany() { return new Company(fw); }
        public CompanyFieldDescriptor GetCompanyFieldDescriptor(string name, FieldNameType nameType) { return (CompanyFieldDescriptor)FieldTable.Lookup(fw, RecordType.Companies, name, nameType); }
        public CompanyFieldDescriptor[] GetCompanyFieldDescriptors() { return FieldTable.Of<CompanyFieldDescriptor>(fw, RecordType.Companies); }
        public CompanyFieldDescriptor[] GetCompanyFieldDescriptors(FieldDataType[] types) { return FieldTable.Of<CompanyFieldDescriptor>(fw, RecordType.Companies, types); }
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors() { throw new NotSupportedException(); }
        public CompanyList GetCompanyAsCompanyList(Company company) { return new CompanyList(new[] { company }); }
        /// <summary>The company the contact is linked to (Contact.SetCompanyLink).</summary>
        public CompanyList GetCompaniesByStaticContact(Contact contact, SortCriteria[] sort) { return List(fw.All<Company>().Where(c => c.ID == contact.CompanyID), sort); }
    }

    public class Company : MutableEntity
    {
        internal Company(ActFramework fw) : base(fw) { }
        public string Name { get { return Get("NAME") as string; } set { Set("NAME", value); } }
        public ContactList GetContacts(SortCriteria[] sort) { return fw.Contacts.List(fw.All<Contact>().Where(c => c.CompanyID == ID), sort); }
        public OpportunityList GetOpportunities(SortCriteria[] sort, IFilterCriteria[] filters)
        {
            return fw.Opportunities.List(fw.All<Opportunity>().Where(o => o.companyIds.Contains(ID)), sort, filters);
        }
    }

    public class CompanyList : MutableEntityList
    {
        internal CompanyList(IEnumerable items) : base(items) { }
        public Company this[int index] { get { return (Company)items[index]; } }
    }

    public class CompanyFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal CompanyFieldDescriptor(RecordType rt, string t, string c, string n, string d, FieldDataType ty, Func<MutableEntity, object> g, Action<MutableEntity, object> s)
            : base(rt, t, c, n, d, ty, g, s) { }
    }
}

namespace Act.Framework.Groups
{
    public class GroupManager
    {
        readonly ActFramework fw;
        internal GroupManager(ActFramework fw) { this.fw = fw; }
        internal GroupList List(IEnumerable<Group> items, SortCriteria[] sort) { return new GroupList(FieldTable.Sort(items, sort)); }

        public GroupList GetGroups(SortCriteria[] sort) { return List(fw.All<Group>(), sort); }
        public GroupList GetGroupsByID(SortCriteria[] sort, Guid[] ids) { return List(fw.All<Group>().Where(g => ids.Contains(g.ID)), sort); }
        public Group CreateGroup() { return new Group(fw); }
        /// <summary>The groups the contact is a member of (Group.AddContact).</summary>
        public GroupList GetGroupsByStaticContact(Contact contact, SortCriteria[] sort) { return List(fw.All<Group>().Where(g => g.memberIds.Contains(contact.ID)), sort); }
        public GroupList GetSubGroups(Group parent, SortCriteria[] sort) { return List(fw.All<Group>().Where(g => g.parentId == parent.ID), sort); }
        public GroupFieldDescriptor GetGroupFieldDescriptor(string name, FieldNameType nameType) { return (GroupFieldDescriptor)FieldTable.Lookup(fw, RecordType.Groups, name, nameType); }
        public GroupFieldDescriptor[] GetGroupFieldDescriptors() { return FieldTable.Of<GroupFieldDescriptor>(fw, RecordType.Groups); }
        public GroupFieldDescriptor[] GetGroupFieldDescriptors(FieldDataType[] types) { return FieldTable.Of<GroupFieldDescriptor>(fw, RecordType.Groups, types); }
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors() { throw new NotSupportedException(); }
        public GroupList GetGroupAsGroupList(Group group) { return new GroupList(new[] { group }); }
    }

    public class Group : MutableEntity
    {
        internal readonly List<Guid> memberIds = new List<Guid>();
        internal Guid parentId;
        internal Group(ActFramework fw) : base(fw) { }
        public string Name { get { return Get("NAME") as string; } set { Set("NAME", value); } }
        public void SetParent(Group parent) { parentId = parent == null ? Guid.Empty : parent.ID; }
        public bool HasSubGroups { get { return fw.All<Group>().Any(g => g.parentId == ID); } }

        /// <summary>Host side (the add-on has no call for it): makes the contact a member of the group.</summary>
        public void AddContact(Contact contact) { if (!memberIds.Contains(contact.ID)) memberIds.Add(contact.ID); }

        public ContactList GetContacts(SortCriteria[] sort) { return fw.Contacts.List(fw.All<Contact>().Where(c => memberIds.Contains(c.ID)), sort); }
        public OpportunityList GetOpportunities(SortCriteria[] sort, IFilterCriteria[] filters)
        {
            return fw.Opportunities.List(fw.All<Opportunity>().Where(o => o.groupIds.Contains(ID)), sort, filters);
        }
    }

    public class GroupList : MutableEntityList
    {
        internal GroupList(IEnumerable items) : base(items) { }
        public Group this[int index] { get { return (Group)items[index]; } }
    }

    public class GroupFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal GroupFieldDescriptor(RecordType rt, string t, string c, string n, string d, FieldDataType ty, Func<MutableEntity, object> g, Action<MutableEntity, object> s)
            : base(rt, t, c, n, d, ty, g, s) { }
    }
}

namespace Act.Framework.Opportunities
{
    public class OpportunityManager
    {
        readonly ActFramework fw;
        internal OpportunityManager(ActFramework fw) { this.fw = fw; }

        internal OpportunityList List(IEnumerable<Opportunity> items, SortCriteria[] sort, IFilterCriteria[] filters = null)
        {
            // Any non-empty filter array throws in this stub, whereas the Act! SDK filters the
            // opportunities.
            if (filters != null && filters.Length > 0) throw new NotSupportedException("Opportunity filters are not supported.");
            return new OpportunityList(FieldTable.Sort(items, sort));
        }

        /// <summary>Host side (the add-on never creates one): a new opportunity, saved by Update().</summary>
        public Opportunity CreateOpportunity() { return new Opportunity(fw); }

        public OpportunityList GetOpportunitiesByID(SortCriteria[] sortCriteria, params Guid[] ids) { return List(fw.All<Opportunity>().Where(o => ids.Contains(o.ID)), sortCriteria); }
        public OpportunityList GetOpportunityAsOpportunityList(Opportunity opportunity) { return new OpportunityList(new[] { opportunity }); }
        public MutableEntityFieldDescriptor GetOpportunityFieldDescriptor(string name, FieldNameType nameType) { return FieldTable.Lookup(fw, RecordType.Opportunities, name, nameType); }
        public MutableEntityFieldDescriptor[] GetMutableEntityFieldDescriptors() { return FieldTable.Of<MutableEntityFieldDescriptor>(fw, RecordType.Opportunities); }
        public MutableEntityFieldDescriptor[] GetOpportunityFieldDescriptors(FieldDataType[] types) { return FieldTable.Of<MutableEntityFieldDescriptor>(fw, RecordType.Opportunities, types); }
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors() { throw new NotSupportedException(); }
    }

    public class OpportunityFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal OpportunityFieldDescriptor(RecordType rt, string t, string c, string n, string d, FieldDataType ty, Func<MutableEntity, object> g, Action<MutableEntity, object> s)
            : base(rt, t, c, n, d, ty, g, s) { }
    }

    public enum OpportunityStatus { Open, Won, Lost, Inactive }

    public class Opportunity : MutableEntity
    {
        internal readonly List<Guid> contactIds = new List<Guid>(), companyIds = new List<Guid>(), groupIds = new List<Guid>();
        internal OpportunityStatus status;
        internal Stage stage;
        internal Opportunity(ActFramework fw) : base(fw) { }

        public string Name { get { return Get("NAME") as string; } }
        public Stage Stage { set { stage = value; } }
        public OpportunityStatus Status { set { status = value; } }
        /// <summary>The sum of the product lines' totals.</summary>
        public decimal ProductTotal { get { return Products().Sum(p => p.Total); } }

        public object User1 { get { return Get("USER1"); } set { Set("USER1", value); } }
        public object User2 { get { return Get("USER2"); } set { Set("USER2", value); } }
        public object User3 { get { return Get("USER3"); } set { Set("USER3", value); } }
        public object User4 { get { return Get("USER4"); } set { Set("USER4", value); } }
        public object User5 { get { return Get("USER5"); } set { Set("USER5", value); } }
        public object User6 { get { return Get("USER6"); } set { Set("USER6", value); } }
        public object User7 { get { return Get("USER7"); } set { Set("USER7", value); } }
        public object User8 { get { return Get("USER8"); } set { Set("USER8", value); } }

        IEnumerable<OpportunityProduct> Products() { return fw.All<OpportunityProduct>().Where(p => p.opportunityIds.Contains(ID)); }

        public CustomEntityList<OpportunityProduct> GetProducts(SortCriteria[] sort) { return new CustomEntityList<OpportunityProduct>(FieldTable.Sort(Products(), sort)); }
        public ContactList GetContacts(SortCriteria[] sort) { return fw.Contacts.List(fw.All<Contact>().Where(c => contactIds.Contains(c.ID)), sort); }
        public CompanyList GetCompanies(SortCriteria[] sort) { return fw.Companies.List(fw.All<Company>().Where(c => companyIds.Contains(c.ID)), sort); }
        public GroupList GetGroups(SortCriteria[] sort) { return fw.Groups.List(fw.All<Group>().Where(g => groupIds.Contains(g.ID)), sort); }

        // Host side (the add-on has no call for these): the records the opportunity is linked to.
        public void SetContacts(ContactList list) { Link(contactIds, list); }
        public void SetCompanies(CompanyList list) { Link(companyIds, list); }
        public void SetGroups(GroupList list) { Link(groupIds, list); }

        static void Link(List<Guid> ids, MutableEntityList list)
        {
            ids.Clear();
            if (list != null) ids.AddRange(list.items.Cast<MutableEntity>().Select(e => e.ID));
        }
    }

    public class OpportunityList : MutableEntityList
    {
        internal OpportunityList(IEnumerable items) : base(items) { }
        public Opportunity this[int index] { get { return (Opportunity)items[index]; } }
    }

    /// <summary>A product line of an opportunity. Discount is a percentage off the price.</summary>
    public class OpportunityProduct : CustomEntity
    {
        internal readonly List<Guid> opportunityIds = new List<Guid>();
        internal OpportunityProduct(ActFramework fw) : base(fw) { }

        decimal Dec(string column) { object v = Get(column); return v == null ? 0m : Convert.ToDecimal(v); }

        public decimal Price { get { return Dec("PRICE"); } set { Set("PRICE", value); } }
        public decimal Quantity { get { return Dec("QUANTITY"); } set { Set("QUANTITY", value); } }
        public decimal Cost { set { Set("COST", value); } }
        public decimal Discount { set { Set("DISCOUNT", value); } }
        public string Name { set { Set("NAME", value); } }
        public string ItemNumber { set { Set("ITEMNUMBER", value); } }
        public decimal DiscountPrice { get { return Math.Round(Price * (100m - Dec("DISCOUNT")) / 100m, 2); } }
        internal decimal Total { get { return Math.Round(Quantity * DiscountPrice, 2); } }

        public void SetOpportunities(OpportunityList list)
        {
            opportunityIds.Clear();
            if (list != null) opportunityIds.AddRange(list.items.Cast<Opportunity>().Select(o => o.ID));
        }
    }

    public class Stage { public string Name { get; set; } public int Number { get; set; } }
    public class Process { public string Name { get; set; } = ""; public Stage[] Stages { get; set; } = new Stage[0]; }
    public class Product { }

    /// <summary>
    /// Always empty in this stub, whereas the Act! SDK returns the database's active sales
    /// processes and their stages.
    /// </summary>
    public class StageManager { public Process[] ActiveProcesses { get { return new Process[0]; } } }

    public class ProductManager
    {
        internal ProductManager(ActFramework fw) { OpportunityProductManager = new OpportunityProductManager(fw); }
        /// <summary>
        /// Product lookups throw in this stub, whereas the Act! SDK finds the product by name or
        /// item number.
        /// </summary>
        public Product GetProductByName(string name) { throw new NotSupportedException(); }
        public Product GetProductByItemNumber(string itemNumber) { throw new NotSupportedException(); }
        public OpportunityProductManager OpportunityProductManager { get; }
    }

    public class OpportunityProductManager
    {
        readonly ActFramework fw;
        internal OpportunityProductManager(ActFramework fw) { this.fw = fw; }
        public CustomEntityFieldDescriptor GetCustomEntityFieldDescriptor(string name, FieldNameType nameType) { return (CustomEntityFieldDescriptor)FieldTable.Lookup(fw, RecordType.OpportunityProduct, name, nameType); }
        public CustomEntityFieldDescriptor[] GetCustomEntityFieldDescriptors() { return FieldTable.Of<CustomEntityFieldDescriptor>(fw, RecordType.OpportunityProduct); }
        public CustomEntityFieldDescriptor[] GetCustomEntityFieldDescriptors(FieldDataType[] types) { return FieldTable.Of<CustomEntityFieldDescriptor>(fw, RecordType.OpportunityProduct, types); }
        public DBFieldDescriptor[] GetFieldDescriptors() { return FieldTable.Of<CustomEntityFieldDescriptor>(fw, RecordType.OpportunityProduct); }
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors() { throw new NotSupportedException(); }
        public OpportunityProduct CreateCustomEntity() { return new OpportunityProduct(fw); }
    }
}

namespace Act.Framework.CustomEntities
{
    public abstract class CustomEntity : MutableEntity { internal CustomEntity(ActFramework fw) : base(fw) { } }

    public class CustomEntityList<T> : MutableEntityList where T : MutableEntity
    {
        internal CustomEntityList(IEnumerable items) : base(items) { }
        public T this[int index] { get { return (T)items[index]; } }
    }

    public class CustomEntityFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal CustomEntityFieldDescriptor(RecordType rt, string t, string c, string n, string d, FieldDataType ty, Func<MutableEntity, object> g, Action<MutableEntity, object> s)
            : base(rt, t, c, n, d, ty, g, s) { }
    }
}

namespace Act.Framework.Lookups
{
    public class LookupManager
    {
        readonly ActFramework fw;
        internal LookupManager(ActFramework fw) { this.fw = fw; }
        public CriteriaColumn GetCriteriaColumn(MutableEntityFieldDescriptor field) { return field == null ? null : new CriteriaColumn(field); }
        public Lookup LookupContactsReplace(Criteria[] criteria, bool a, bool includeUsers) { return new Lookup(fw, Criteria.Filter(fw.All<Contact>(), criteria)); }
        /// <summary>
        /// Value lookups of companies and groups, and criteria lookups of groups and opportunities,
        /// throw in this stub, whereas the Act! SDK runs them.
        /// </summary>
        public Lookup LookupCompaniesReplace(string value, OperatorEnum op, CompanyFieldDescriptor field) { throw new NotSupportedException(); }
        public Lookup LookupCompaniesReplace(Criteria[] criteria) { return new Lookup(fw, Criteria.Filter(fw.All<Company>(), criteria)); }
        public Lookup LookupGroupsReplace(object value, OperatorEnum op, MutableEntityFieldDescriptor field) { throw new NotSupportedException(); }
        public Lookup LookupGroupsReplace(Criteria[] criteria) { throw new NotSupportedException(); }
        public Lookup LookupOpportunitiesReplace(Criteria[] criteria) { throw new NotSupportedException(); }
    }

    /// <summary>The records a lookup found (only criteria lookups of contacts and companies are supported).</summary>
    public class Lookup
    {
        readonly ActFramework fw; readonly List<MutableEntity> found;
        internal Lookup(ActFramework fw, IEnumerable<MutableEntity> found) { this.fw = fw; this.found = found.ToList(); }
        public ContactList GetContacts(SortCriteria[] sort) { return fw.Contacts.List(found.OfType<Contact>(), sort); }
        /// <summary>
        /// The overload without sort criteria and the group and opportunity lists throw in this
        /// stub, unlike the Act! SDK.
        /// </summary>
        public CompanyList GetCompanies() { throw new NotSupportedException(); }
        public CompanyList GetCompanies(SortCriteria[] sort) { return fw.Companies.List(found.OfType<Company>(), sort); }
        public GroupList GetGroups(SortCriteria[] sort) { throw new NotSupportedException(); }
        public OpportunityList GetOpportunities(SortCriteria[] sort) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// One test of a lookup. Its LogicalOperator joins it to the next criterion, so the last one carries
    /// None; a chain left open is refused. Parentheses are not supported.
    /// </summary>
    public class Criteria
    {
        readonly CriteriaColumn column; readonly OperatorEnum oper; readonly object value;
        public Criteria(LogicalOperator op, byte openParens, byte closeParens, CriteriaColumn column, OperatorEnum oper, object value)
        {
            LogicalOperator = op; this.column = column; this.oper = oper; this.value = value;
        }
        public LogicalOperator LogicalOperator { get; set; }

        bool Matches(MutableEntity e)
        {
            object v = column.field.GetValue(e);
            int c = v is DateTime ? ((DateTime)v).CompareTo(Convert.ToDateTime(value)) : FieldTable.CompareValues(v, value);
            switch (oper)
            {
                case OperatorEnum.Equals: case OperatorEnum.Equal: return c == 0;
                case OperatorEnum.NotEqual: return c != 0;
                case OperatorEnum.GreaterThan: return c > 0;
                case OperatorEnum.GreaterThanEqualTo: case OperatorEnum.GreaterThanOrEqual: return c >= 0;
                case OperatorEnum.LessThan: return c < 0;
                case OperatorEnum.LessThanEqualTo: case OperatorEnum.LessThanOrEqual: return c <= 0;
                // Text operators such as StartsWith and Contains throw here, whereas the Act! SDK
                // runs lookups with them.
                default: throw new NotSupportedException("Unsupported lookup operator " + oper + ".");
            }
        }

        internal static IEnumerable<T> Filter<T>(IEnumerable<T> items, Criteria[] criteria) where T : MutableEntity
        {
            if (criteria.Length == 0 || criteria[criteria.Length - 1].LogicalOperator != LogicalOperator.None)
                throw new ArgumentException("The last lookup criterion must carry LogicalOperator.None.");
            return items.Where(e =>
            {
                bool result = criteria[0].Matches(e);
                for (int i = 1; i < criteria.Length; i++)
                    result = criteria[i - 1].LogicalOperator == LogicalOperator.Or ? result || criteria[i].Matches(e) : result && criteria[i].Matches(e);
                return result;
            }).ToList();
        }
    }

    public class CriteriaColumn
    {
        internal readonly MutableEntityFieldDescriptor field;
        internal CriteriaColumn(MutableEntityFieldDescriptor field) { this.field = field; }
    }

    public enum OperatorEnum
    {
        Equals, Equal, NotEqual, GreaterThan, GreaterThanEqualTo, GreaterThanOrEqual, LessThan, LessThanEqualTo, LessThanOrEqual,
        Matches, StartsWith, Contains, Replace
    }

    public enum LogicalOperator { None, And, Or }
    public enum ValueEnum { Replace, Add, Subtract }
}

namespace Act.Framework.Users
{
    public class UserManager
    {
        readonly ActFramework fw;
        internal UserManager(ActFramework fw) { this.fw = fw; }
        /// <summary>
        /// Counts only the logged-on stub session (1 or 0), whereas the Act! SDK counts the users
        /// logged on to the database.
        /// </summary>
        public int ActiveUserCount { get { return fw.IsLoggedOn ? 1 : 0; } }
        public User GetUser(Guid userId) { return fw.users.FirstOrDefault(u => u.ID == userId); }
        public User GetUser(string loginName) { return fw.users.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase)); }
        public User[] Users { get { return fw.users.ToArray(); } }
    }

    public class User
    {
        internal User(Guid id, string name, Role role) { ID = id; LoginName = DisplayName = name; Role = role; }
        public Guid ID { get; }
        public string LoginName { get; }
        public string DisplayName { get; }
        /// <summary>The user's own contact record ("My Record").</summary>
        public Contact Contact { get; internal set; }
        public Role Role { get; }
    }
}

namespace Act.Framework.Roles
{
    public class RoleManager
    {
        public Role Role_Administrator { get; } = new Role("Administrator");
        public Role Role_Manager { get; } = new Role("Manager");
        public Role Role_Standard { get; } = new Role("Standard");
    }

    public class Role
    {
        internal Role(string name) { Name = name; }
        public Guid RoleID { get; } = Guid.NewGuid();
        public string Name { get; }
    }
}

namespace Act.Framework.Teams
{
    public class TeamManager
    {
        /// <summary>
        /// Teams are not kept in this stub: both lists are always empty and ContainsUser is always
        /// false, unlike the Act! SDK.
        /// </summary>
        public Team[] Teams { get { return new Team[0]; } }
        public Team[] GetUsersTeams(User user) { return new Team[0]; }
    }

    public class Team
    {
        public string Name { get; set; }
        public bool ContainsUser(User user) { return false; }
    }
}

namespace Act.Framework.Phones
{
    public class PhoneManager
    {
        /// <summary>
        /// Every phone method throws in this stub, whereas the Act! SDK maps countries, codes and
        /// masks and reads phone fields.
        /// </summary>
        public int GetCountryCodeFromCountry(string countryName) { throw new NotSupportedException(); }
        public Mask GetDefaultMask(string countryName, bool flag) { throw new NotSupportedException(); }
        public string GetCountryFromCountryCode(int code) { throw new NotSupportedException(); }
        public PhoneNumberFieldDescriptor GetPhoneNumberFieldDescriptor(string tableDotColumn) { throw new NotSupportedException(); }
        public string CountryNameFromEntity(MutableEntity entity) { throw new NotSupportedException(); }
    }

    public class PhoneNumber
    {
        readonly string number;
        public PhoneNumber(string number, string rawNumber, Mask mask, int countryCode) { this.number = number; }
        public override string ToString() { return number; }
    }

    public class Mask { public Mask() { } }

    public class PhoneNumberFieldDescriptor
    {
        internal PhoneNumberFieldDescriptor() { }
        public object GetValue(MutableEntity entity) { throw new NotSupportedException(); }
        public void SetValue(MutableEntity entity, object value) { throw new NotSupportedException(); }
    }
}

namespace Act.Framework.PickLists
{
    public interface IPickListControlSupport { PickListFieldBindingInfo GetPickListBindingInfo(MutableEntityFieldDescriptor field); }

    /// <summary>No field has a pick list in the stand-in; named pick lists are kept by name.</summary>
    public class PickListManager : IPickListControlSupport
    {
        readonly Dictionary<string, PickList> named = new Dictionary<string, PickList>(StringComparer.OrdinalIgnoreCase);
        public PickList GetPickList(MutableEntityFieldDescriptor field) { return null; }
        public PickList GetPickList(string name) { return named.TryGetValue(name, out PickList p) ? p : null; }
        public PickList CreatePickList(string name, string description, PickListType type) { return named[name] = new PickList(); }
        public PickListFieldBindingInfo GetPickListBindingInfo(MutableEntityFieldDescriptor field) { return new PickListFieldBindingInfo(); }
    }

    /// <summary>
    /// Always false in this stub, so no field limits entry to its pick list, unlike the Act! SDK,
    /// which reports the field's setting.
    /// </summary>
    public class PickListFieldBindingInfo { public bool IsLimitToList { get { return false; } } }

    public class PickList { public PickListItemCollection Items { get; } = new PickListItemCollection(); }

    public class PickListItemCollection : IEnumerable
    {
        readonly List<PickListItem> items = new List<PickListItem>();
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public PickListItem FindByStringValue(string value, bool flag) { return items.FirstOrDefault(i => Convert.ToString(i.Value) == value); }
        public void Add(PickListItem item) { items.Add(item); }
    }

    public class PickListItem { public string Description { get; set; } public object Value { get; set; } }

    public enum PickListType { ListValues, ListOfNames }

    public class PickListAttribute : Attribute
    {
        public PickListAttribute(PickList pickList, bool allowEmpty, bool autoAdd, bool limitEntryToList, bool showEmptyItem) { PickList = pickList; }
        public PickList PickList { get; }
    }
}

namespace Act.Framework.Addresses { public class AddressTemplate { public Guid ID { get; } = Guid.NewGuid(); } }
