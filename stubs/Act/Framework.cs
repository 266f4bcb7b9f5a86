// Act! SDK stand-in (not the real Act! SDK). Written from the add-on's call sites only.
// This file: the framework object (logon, database folder, in-memory record store, current user),
// field descriptors and field definitions, base entity and list types, sorting, filter criteria,
// and placeholder types for namespaces the add-on imports but takes nothing from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Act.Framework.Activities;
using Act.Framework.ActivitySeries;
using Act.Framework.CalendarDelegates;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Act.Framework.Phones;
using Act.Framework.PickLists;
using Act.Framework.Roles;
using Act.Framework.SupplementalFiles;
using Act.Framework.Teams;
using Act.Framework.Users;
using Act.Framework.Associations;
using Act.Shared.Collections;
using Act.Shared.Licensing;

namespace Act.Framework
{
    public class ActFramework
    {
        internal string folder;
        internal string dbName;
        internal readonly List<MutableEntity> records = new List<MutableEntity>();
        internal readonly List<History> histories = new List<History>();
        internal readonly Dictionary<RecordType, List<MutableEntityFieldDescriptor>> fields;
        internal readonly List<User> users = new List<User>();

        public ActFramework()
        {
            fields = FieldTable.Build();
            Contacts = new ContactManager(this); Companies = new CompanyManager(this);
            Groups = new GroupManager(this); Opportunities = new OpportunityManager(this);
            Products = new ProductManager(this); Histories = new HistoryManager(this);
            Users = new UserManager(this); Roles = new RoleManager(); Fields = new FieldManager(this);
            SupplementalFileManager = new SupplementalFileManager(this); ActDatabase = new ActDatabase(this);
            Lookups = new LookupManager(this); PickLists = new PickListManager(); Database = new DatabaseManager();
            PhoneManager = new PhoneManager(); Teams = new TeamManager(); LicenseManager = new ActLicenseManager();
            Activities = new ActivityManager(); ActivitySeries = new ActivitySeriesManager();
            CalendarDelegates = new CalendarDelegateManager(); StageManager = new StageManager();
            Notes = new NoteManager(); Associations = new AssociationsManager();
        }

        /// <summary>Opens the database whose .pad file is given: its folder holds the supplemental
        /// files. The user is created on first logon with a contact record of their own.</summary>
        public void LogOn(string padFilename, string userName, string password)
        {
            string full = Path.GetFullPath(padFilename);
            Open(Path.GetDirectoryName(full), Path.GetFileNameWithoutExtension(full), userName);
        }

        internal void Open(string databaseFolder, string databaseName, string userName)
        {
            string full = Path.GetFullPath(databaseFolder);
            if (folder != null && folder != full)
            {
                records.Clear(); histories.Clear(); users.Clear(); fields.Clear();
                foreach (var kv in FieldTable.Build()) fields.Add(kv.Key, kv.Value);
            }
            folder = full;
            dbName = databaseName;
            Directory.CreateDirectory(SupplementalFileManager.Workgroup.Path);
            User u = Users.GetUser(userName);
            if (u == null)
            {
                u = new User(Guid.NewGuid(), userName, Roles.Role_Administrator);
                users.Add(u);
                CurrentUser = u;
                Contact me = Contacts.CreateContact();
                me.FullName = userName;
                me.Update();
                u.Contact = me;
            }
            CurrentUser = u;
            IsLoggedOn = true;
        }

        internal void LogOff() { IsLoggedOn = false; }

        internal IEnumerable<T> All<T>() where T : MutableEntity { return records.OfType<T>(); }
        internal T Find<T>(Guid id) where T : MutableEntity { return records.OfType<T>().FirstOrDefault(r => r.ID == id); }

        public bool IsLoggedOn { get; private set; }
        public User CurrentUser { get; private set; }
        public string CurrentDatabase { get { return dbName; } }
        public ActDatabase ActDatabase { get; }
        public DatabaseManager Database { get; }
        public SupplementalFileManager SupplementalFileManager { get; }
        public PhoneManager PhoneManager { get; }
        public CalendarDelegateManager CalendarDelegates { get; }
        public RoleManager Roles { get; }
        public ActLicenseManager LicenseManager { get; }
        public UserManager Users { get; }
        public ActivityManager Activities { get; }
        public ActivitySeriesManager ActivitySeries { get; }
        public OpportunityManager Opportunities { get; }
        public CompanyManager Companies { get; }
        public GroupManager Groups { get; }
        public ContactManager Contacts { get; }
        public HistoryManager Histories { get; }
        public LookupManager Lookups { get; }
        public ProductManager Products { get; }
        public FieldManager Fields { get; }
        public PickListManager PickLists { get; }
        public StageManager StageManager { get; }
        public NoteManager Notes { get; }
        public TeamManager Teams { get; }
        public AssociationsManager Associations { get; }
    }

    public class NotLoggedOnException : Exception { public NotLoggedOnException() : base("Not logged on to a database.") { } }

    public enum DatabaseLockType { Unlocked, Locked, LockPending }

    public class ActDatabase
    {
        readonly ActFramework fw;
        internal ActDatabase(ActFramework fw) { this.fw = fw; }
        public bool IsSubscriber { get { return false; } }
        /// <summary>
        /// This stub gives one fixed schema string whatever database is open, unlike Act!, which
        /// reports the schema version of the database it is logged on to.
        /// </summary>
        public string SchemaVersion { get { return "22.0.0"; } }
        /// <summary>
        /// This stub counts only its own logon, so the result is 1 or 0, unlike Act!, which counts
        /// every user currently logged on to the database.
        /// </summary>
        public int GetActiveUsersCount() { return fw.IsLoggedOn ? 1 : 0; }
        public SessionUser[] GetSessionUsers()
        {
            return fw.IsLoggedOn ? new[] { new SessionUser { UserName = fw.CurrentUser.DisplayName } } : new SessionUser[0];
        }
        /// <summary>
        /// This stub always reports the database as unlocked, unlike Act!, which reports the
        /// database's actual lock state.
        /// </summary>
        public DatabaseLockInformation RetrieveDatabaseLockInfo() { return new DatabaseLockInformation(); }

        public class SessionUser { public string UserName { get; internal set; } }
        public class DatabaseLockInformation { public DatabaseLockType LockType { get { return DatabaseLockType.Unlocked; } } }
    }

    /// <summary>
    /// This stub always answers true, unlike Act!, which can refuse when other users are logged on
    /// to the database.
    /// </summary>
    public class DatabaseManager { public bool CanILockImmediately() { return true; } }

    public enum RecordType { Contacts, Companies, Groups, Opportunities, OpportunityProduct }

    public interface IFilterCriteria { }

    public class ComparisonFilterCriteria : IFilterCriteria
    {
        internal readonly HistoryFieldDescriptor field; internal readonly Operation op; internal readonly object value;
        public ComparisonFilterCriteria(HistoryFieldDescriptor field, Operation op, object value) { this.field = field; this.op = op; this.value = value; }
        public enum Operation { Equal, EqualTo, NotEqual, LessThan, GreaterThan }
    }

    public class InFilterCriteria : IFilterCriteria
    {
        internal readonly HistoryFieldDescriptor field; internal readonly int[] values;
        public InFilterCriteria(HistoryFieldDescriptor field, int[] values) { this.field = field; this.values = values; }
    }

    public class DateFilterCriteria : IFilterCriteria
    {
        internal readonly HistoryFieldDescriptor field; internal readonly DateTime from, to;
        public DateFilterCriteria(HistoryFieldDescriptor field, DateTime from, DateTime to) { this.field = field; this.from = from; this.to = to; }
    }

    public class FilterClause : IFilterCriteria
    {
        internal readonly IFilterCriteria[] criteria; internal readonly LogicalConnector connector;
        public FilterClause(IFilterCriteria[] criteria, LogicalConnector connector) { this.criteria = criteria; this.connector = connector; }
        public enum LogicalConnector { And, Or }
    }

    /// <summary>The built-in field definitions of each record type, and sorting of record lists.</summary>
    internal static class FieldTable
    {
        static readonly string[] Tables = { "TBL_CONTACT", "TBL_COMPANY", "TBL_GROUP", "TBL_OPPORTUNITY", "TBL_OPPORTUNITYPRODUCT" };

        static MutableEntityFieldDescriptor Make(RecordType rt, string name, string display, string column, FieldDataType type,
            Func<MutableEntity, object> get = null, Action<MutableEntity, object> set = null)
        {
            string table = Tables[(int)rt];
            switch (rt)
            {
                case RecordType.Contacts: return new ContactFieldDescriptor(rt, table, column, name, display, type, get, set);
                case RecordType.Companies: return new CompanyFieldDescriptor(rt, table, column, name, display, type, get, set);
                case RecordType.Groups: return new GroupFieldDescriptor(rt, table, column, name, display, type, get, set);
                case RecordType.Opportunities: return new OpportunityFieldDescriptor(rt, table, column, name, display, type, get, set);
                default: return new CustomEntityFieldDescriptor(rt, table, column, name, display, type, get, set);
            }
        }

        /// <summary>A field added through FieldManager.Save: its name is the display name.</summary>
        internal static MutableEntityFieldDescriptor Custom(RecordType rt, string name, FieldDataType type)
        {
            return Make(rt, name, name, "CUST_" + name.Replace(' ', '_').ToUpperInvariant(), type);
        }

        static object ManagerName(MutableEntity e)
        {
            User u = e.fw.users.FirstOrDefault(x => x.ID == e.RecordManagerID);
            return u == null ? null : u.DisplayName;
        }

        static void Common(List<MutableEntityFieldDescriptor> l, RecordType rt)
        {
            l.Add(Make(rt, "Create Date", "Create Date", "CREATEDATE", FieldDataType.DateTime, e => e.CreateDate));
            l.Add(Make(rt, "Edit Date", "Edit Date", "EDITDATE", FieldDataType.DateTime, e => e.EditDate));
            l.Add(Make(rt, "Record Manager", "Record Manager", "MANAGER", FieldDataType.Character, ManagerName));
        }

        static void Add(List<MutableEntityFieldDescriptor> l, RecordType rt, FieldDataType type, params string[] nameDisplayColumn)
        {
            for (int i = 0; i < nameDisplayColumn.Length; i += 3)
                l.Add(Make(rt, nameDisplayColumn[i], nameDisplayColumn[i + 1], nameDisplayColumn[i + 2], type));
        }

        static void Address(List<MutableEntityFieldDescriptor> l, RecordType rt)
        {
            Add(l, rt, FieldDataType.Character, "Address 1", "Address 1", "ADDRESS_LINE1", "Address 2", "Address 2", "ADDRESS_LINE2",
                "Address 3", "Address 3", "ADDRESS_LINE3", "City", "City", "CITY", "State", "State", "STATE",
                "ZIP Code", "ZIP Code", "POSTALCODE", "Country", "Country", "COUNTRY", "Web Site", "Web Site", "WEBSITE");
        }

        internal static Dictionary<RecordType, List<MutableEntityFieldDescriptor>> Build()
        {
            var d = new Dictionary<RecordType, List<MutableEntityFieldDescriptor>>();
            var rt = RecordType.Contacts;
            var l = d[rt] = new List<MutableEntityFieldDescriptor>();
            l.Add(Make(rt, "Name", "Contact", "FULLNAME", FieldDataType.Character, e => ((Contact)e).FullName, (e, v) => ((Contact)e).FullName = v as string));
            l.Add(Make(rt, "First name", "First Name", "FIRSTNAME", FieldDataType.Character, null, (e, v) => ((Contact)e).SetNamePart("FIRSTNAME", v as string)));
            l.Add(Make(rt, "Last name", "Last Name", "LASTNAME", FieldDataType.Character, null, (e, v) => ((Contact)e).SetNamePart("LASTNAME", v as string)));
            Add(l, rt, FieldDataType.Character, "Members Company", "Company", "COMPANYNAME", "Title", "Title", "JOBTITLE", "Department", "Department", "DEPARTMENT",
                "Salutation", "Salutation", "SALUTATION", "ID/Status", "ID/Status", "IDSTATUS");
            Add(l, rt, FieldDataType.Email, "Email", "E-mail", "EMAIL", "Personal email", "Personal E-mail", "PERSONAL_EMAIL");
            Add(l, rt, FieldDataType.PhoneNumber, "Phone", "Phone", "PHONE", "Mobile", "Mobile Phone", "MOBILE_PHONE", "Fax", "Fax", "FAX");
            Address(l, rt);
            Common(l, rt);

            rt = RecordType.Companies;
            l = d[rt] = new List<MutableEntityFieldDescriptor>();
            l.Add(Make(rt, "Name", "Name", "NAME", FieldDataType.Character, e => ((Company)e).Name, (e, v) => ((Company)e).Name = v as string));
            Add(l, rt, FieldDataType.Character, "Division", "Division", "DIVISION", "Industry", "Industry", "INDUSTRY");
            Add(l, rt, FieldDataType.Email, "Email", "E-mail", "EMAIL");
            Add(l, rt, FieldDataType.PhoneNumber, "Phone", "Phone", "PHONE", "Fax", "Fax", "FAX");
            Address(l, rt);
            Common(l, rt);

            rt = RecordType.Groups;
            l = d[rt] = new List<MutableEntityFieldDescriptor>();
            l.Add(Make(rt, "Name", "Name", "NAME", FieldDataType.Character, e => ((Group)e).Name, (e, v) => ((Group)e).Name = v as string));
            Add(l, rt, FieldDataType.Character, "Description", "Description", "DESCRIPTION");
            Common(l, rt);

            rt = RecordType.Opportunities;
            l = d[rt] = new List<MutableEntityFieldDescriptor>();
            l.Add(Make(rt, "Name", "Opportunity Name", "NAME", FieldDataType.Character));
            l.Add(Make(rt, "Status", "Status", "STATUS", FieldDataType.Character, e => ((Opportunity)e).status.ToString(),
                (e, v) => ((Opportunity)e).Status = (OpportunityStatus)Enum.Parse(typeof(OpportunityStatus), Convert.ToString(v), true)));
            l.Add(Make(rt, "Stage", "Stage", "STAGE", FieldDataType.Character, e => ((Opportunity)e).stage == null ? null : ((Opportunity)e).stage.Name));
            l.Add(Make(rt, "Total", "Total", "TOTAL", FieldDataType.Currency, e => ((Opportunity)e).ProductTotal));
            Add(l, rt, FieldDataType.Number, "Probability", "Probability", "PROBABILITY");
            Add(l, rt, FieldDataType.Date, "Estimated Close Date", "Estimated Close Date", "ESTIMATEDCLOSEDATE", "Actual Close Date", "Actual Close Date", "ACTUALCLOSEDATE");
            Add(l, rt, FieldDataType.Character, "Reason", "Reason", "REASON", "Source", "Source", "SOURCE", "Competitor", "Competitor", "COMPETITOR");
            for (int i = 1; i <= 8; i++) Add(l, rt, FieldDataType.Character, "User " + i, "User " + i, "USER" + i);
            Common(l, rt);

            rt = RecordType.OpportunityProduct;
            l = d[rt] = new List<MutableEntityFieldDescriptor>();
            Add(l, rt, FieldDataType.Character, "Name", "Name", "NAME", "Item Number", "Item Number", "ITEMNUMBER");
            Add(l, rt, FieldDataType.Decimal, "Quantity", "Quantity", "QUANTITY", "Discount", "Discount", "DISCOUNT");
            Add(l, rt, FieldDataType.Currency, "Price", "Price", "PRICE", "Cost", "Cost", "COST");
            l.Add(Make(rt, "Adjusted Price", "Adjusted Price", "DISCOUNTPRICE", FieldDataType.Currency, e => ((OpportunityProduct)e).DiscountPrice));
            l.Add(Make(rt, "Total", "Total", "TOTAL", FieldDataType.Currency, e => ((OpportunityProduct)e).Total));
            l.Add(Make(rt, "Create Date", "Create Date", "CREATEDATE", FieldDataType.Date, e => e.CreateDate));
            return d;
        }

        static MutableEntityFieldDescriptor Match(IEnumerable<MutableEntityFieldDescriptor> l, string s, Func<MutableEntityFieldDescriptor, string> key)
        {
            return l.FirstOrDefault(f => string.Equals(key(f), s, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Display lookup accepts "Display" or "Table.Display"; column lookup "COLUMN" or "TABLE.COLUMN".</summary>
        internal static MutableEntityFieldDescriptor Lookup(ActFramework fw, RecordType rt, string name, FieldNameType nameType)
        {
            if (name == null) return null;
            var l = fw.fields[rt];
            if (nameType == FieldNameType.Column)
                return Match(l, name, f => f.ColumnName) ?? Match(l, name, f => f.TableName + "." + f.ColumnName);
            var fd = Match(l, name, f => f.DisplayName);
            int dot = name.IndexOf('.');
            return fd ?? (dot > 0 ? Match(l, name.Substring(dot + 1), f => f.DisplayName) : null);
        }

        internal static MutableEntityFieldDescriptor ByName(ActFramework fw, RecordType rt, string name)
        {
            return Match(fw.fields[rt], name, f => f.Name) ?? Match(fw.fields[rt], name, f => f.DisplayName);
        }

        internal static T[] Of<T>(ActFramework fw, RecordType rt, FieldDataType[] types = null) where T : MutableEntityFieldDescriptor
        {
            return fw.fields[rt].Where(f => types == null || types.Contains(f.ACTFieldType)).Cast<T>().ToArray();
        }

        internal static int CompareValues(object a, object b)
        {
            if (a == null || a is DBNull) return (b == null || b is DBNull) ? 0 : -1;
            if (b == null || b is DBNull) return 1;
            if (a.GetType() == b.GetType() && a is IComparable && !(a is string)) return ((IComparable)a).CompareTo(b);
            return string.Compare(Convert.ToString(a, CultureInfo.CurrentCulture), Convert.ToString(b, CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>Sorts by each criterion in turn (stable, so equal records keep their stored order).</summary>
        internal static IEnumerable<T> Sort<T>(IEnumerable<T> items, SortCriteria[] sort) where T : MutableEntity
        {
            var list = items.ToList();
            if (sort == null) return list;
            IOrderedEnumerable<T> ordered = null;
            foreach (SortCriteria sc in sort)
            {
                if (sc == null || sc.field == null) continue;
                var cmp = Comparer<object>.Create(CompareValues);
                Func<T, object> key = e => sc.field.GetValue(e);
                bool desc = sc.direction == ListSortDirection.Descending;
                ordered = ordered == null
                    ? (desc ? list.OrderByDescending(key, cmp) : list.OrderBy(key, cmp))
                    : (desc ? ordered.ThenByDescending(key, cmp) : ordered.ThenBy(key, cmp));
            }
            return ordered ?? (IEnumerable<T>)list;
        }
    }
}

namespace Act.Framework.Database
{
    public enum FieldDataType
    {
        Character, InitialCaps, Lowercase, Uppercase, Number, Decimal, Currency, Date, DateTime, Time,
        AnnualEvent, Boolean, YesNo, Phone, PhoneNumber, Email, URL, Memo, Picture
    }

    public enum FieldNameType { Display, Column }

    public enum FieldProperty { Length, DefaultValue, Mask, PickList, Precision }

    public class LengthAttribute : Attribute { public LengthAttribute(int length) { Length = length; } public int Length { get; } }
    public class MaskAttribute : Attribute { public MaskAttribute(string mask) { Mask = mask; } public string Mask { get; } }
    public class StringSizeAttribute : Attribute { public StringSizeAttribute(int size) { Size = size; } public int Size { get; } }

    public class DecimalPrecisionAttribute : Attribute
    {
        public DecimalPrecisionAttribute(int leftPrecision, int rightPrecision) { LeftPrecision = leftPrecision; RightPrecision = rightPrecision; }
        public int LeftPrecision { get; }
        public int RightPrecision { get; }
    }

    public class DBFieldDescriptor
    {
        internal DBFieldDescriptor(string table, string column, string display) { TableName = table; ColumnName = column; DisplayName = display; }
        public string TableName { get; }
        public string ColumnName { get; }
        public string DisplayName { get; }
        public override string ToString() { return DisplayName; }
    }

    /// <summary>A field definition to be added with FieldManager.Save.</summary>
    public class FieldDescriptor
    {
        internal readonly string name; internal readonly RecordType recordType; internal readonly FieldDataType dataType;
        public FieldDescriptor(string name, string alias, RecordType recordType, FieldDataType dataType)
        {
            this.name = name; Alias = alias; this.recordType = recordType; this.dataType = dataType;
        }
        public string Alias { get; }
        public string ColumnName { get { return "CUST_" + name.Replace(' ', '_').ToUpperInvariant(); } }
        public Guid VirtualTypeID { get { return Guid.Empty; } }
        public bool AllowEmpty { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsTracked { get; set; }
        public FieldAttributes Attributes { get; } = new FieldAttributes();
    }

    public class FieldAttributes
    {
        readonly Dictionary<FieldProperty, object> map = new Dictionary<FieldProperty, object>();
        public object this[FieldProperty p]
        {
            get { object v; return map.TryGetValue(p, out v) ? v : null; }
            set { map[p] = value; }
        }
    }

    public class FieldManager
    {
        readonly ActFramework fw;
        internal FieldManager(ActFramework fw) { this.fw = fw; }
        /// <summary>
        /// This stub throws for every record type, unlike Act!, which returns the field descriptors
        /// of the given record type.
        /// </summary>
        public IEnumerable GetFields(RecordType type) { throw new NotSupportedException(); }

        /// <summary>Adds the field to its record type; its name becomes the display name.</summary>
        public void Save(FieldDescriptor fd)
        {
            var l = fw.fields[fd.recordType];
            if (FieldTable.Lookup(fw, fd.recordType, fd.name, FieldNameType.Display) == null)
                l.Add(FieldTable.Custom(fd.recordType, fd.name, fd.dataType));
        }
    }
}

namespace Act.Framework.MutableEntities
{
    public abstract class MutableEntity
    {
        internal readonly ActFramework fw;
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal bool stored;

        internal MutableEntity(ActFramework fw)
        {
            this.fw = fw;
            ID = Guid.NewGuid();
            CreateDate = EditDate = DateTime.Now;
            RecordManagerID = fw.CurrentUser == null ? Guid.Empty : fw.CurrentUser.ID;
        }

        public Guid ID { get; }
        public DateTime CreateDate { get; }
        public DateTime EditDate { get; private set; }
        public Guid RecordManagerID { get; private set; }
        public void SetRecordManager(User user) { RecordManagerID = user == null ? Guid.Empty : user.ID; }

        internal object Get(string column) { object v; return values.TryGetValue(column, out v) ? v : null; }
        internal void Set(string column, object value) { values[column] = value; }

        /// <summary>Saves the record: a new record joins the database, so lists and lookups find it.</summary>
        public void Update()
        {
            EditDate = DateTime.Now;
            if (!stored) { stored = true; fw.records.Add(this); }
        }
    }

    public class MutableEntityList : DataList
    {
        internal MutableEntityList(IEnumerable items) : base(items) { }
    }

    public class MutableEntityFieldDescriptor : DBFieldDescriptor
    {
        internal readonly RecordType recordType;
        readonly Func<MutableEntity, object> getter;
        readonly Action<MutableEntity, object> setter;

        internal MutableEntityFieldDescriptor(RecordType rt, string table, string column, string name, string display, FieldDataType type,
            Func<MutableEntity, object> getter, Action<MutableEntity, object> setter) : base(table, column, display)
        {
            recordType = rt; Name = name; ACTFieldType = type; this.getter = getter; this.setter = setter;
        }

        public string Name { get; }
        public FieldDataType ACTFieldType { get; }
        public bool IsReadOnly { get { return getter != null && setter == null; } }

        /// <summary>The record's stored value of this field (string, decimal, int, DateTime, bool), or null.</summary>
        public object GetValue(MutableEntity entity) { return getter != null ? getter(entity) : entity.Get(ColumnName); }

        public void SetValue(MutableEntity entity, object value)
        {
            if (IsReadOnly) throw new InvalidOperationException("The field " + DisplayName + " is read-only.");
            value = Coerce(value);
            if (setter != null) setter(entity, value); else entity.Set(ColumnName, value);
        }

        object Coerce(object v)
        {
            if (v == null || v is DBNull) return null;
            string s = v as string;
            try
            {
                switch (ACTFieldType)
                {
                    case FieldDataType.Currency:
                    case FieldDataType.Decimal:
                        return s == null ? Convert.ToDecimal(v) : s.Trim().Length == 0 ? null : (object)decimal.Parse(s, NumberStyles.Any);
                    case FieldDataType.Number:
                        return s == null ? v : s.Trim().Length == 0 ? null : (object)decimal.Parse(s, NumberStyles.Any);
                    case FieldDataType.Date:
                    case FieldDataType.DateTime:
                    case FieldDataType.Time:
                    case FieldDataType.AnnualEvent:
                        return s == null ? v : s.Trim().Length == 0 ? null : (object)DateTime.Parse(s);
                    case FieldDataType.Boolean:
                    case FieldDataType.YesNo:
                        return s == null ? v : s.Trim().Length == 0 ? null : (object)bool.Parse(s);
                }
            }
            catch (FormatException) { }
            return v;
        }

        public AttributeCollection Attributes
        {
            get
            {
                bool text = ACTFieldType == FieldDataType.Character || ACTFieldType == FieldDataType.InitialCaps || ACTFieldType == FieldDataType.Lowercase || ACTFieldType == FieldDataType.Uppercase;
                return new AttributeCollection(text ? new Attribute[] { new StringSizeAttribute(256) } : new Attribute[0]);
            }
        }
    }

    public class Accessor
    {
        public static Accessor Empty { get; } = new Accessor();
        public string Name { get { return ""; } }
        public AccessorType AccessorType { get { return AccessorType.None; } }
    }

    public enum AccessorType { None, User, Team }

    public enum AccessType { Public, Private, Limited }
}

namespace Act.Shared.Collections
{
    public class SortCriteria
    {
        internal readonly MutableEntityFieldDescriptor field; internal readonly ListSortDirection direction;
        public SortCriteria(MutableEntityFieldDescriptor field, ListSortDirection dir) { this.field = field; direction = dir; }
    }

    public class DataList : IEnumerable
    {
        internal readonly List<object> items;
        internal DataList(IEnumerable items) { this.items = items == null ? new List<object>() : items.Cast<object>().ToList(); }
        public int Count { get { return items.Count; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }
}

namespace Act.Shared.Licensing
{
    public class ActLicenseManager
    {
        /// <summary>The Act! serial numbers registered with this database: none here.</summary>
        public string[] GetSerialNumbers() { return new string[0]; }
    }
}

namespace Act.Framework.ComponentModel { public enum AggregationType { History, Contact, Company, Group } }

// Namespaces the add-on imports without taking anything from them (a type makes each one exist).
namespace Act.Framework.Attachments { internal class Placeholder { } }
namespace Act.Framework.Comments { internal class Placeholder { } }
namespace Act.Framework.ContactRoles { internal class Placeholder { } }
namespace Act.Framework.Coordinator { internal class Placeholder { } }
namespace Act.Framework.Data { internal class Placeholder { } }
namespace Act.Framework.Data.ByField { internal class Placeholder { } }
namespace Act.Framework.Data.ValuesByDate { internal class Placeholder { } }
namespace Act.Framework.Editors { internal class Placeholder { } }
namespace Act.Framework.Employees { internal class Placeholder { } }
namespace Act.Framework.Employers { internal class Placeholder { } }
namespace Act.Framework.Entities { internal class Placeholder { } }
namespace Act.Framework.Event { internal class Placeholder { } }
namespace Act.Framework.Events { internal class Placeholder { } }
namespace Act.Framework.Ledger { internal class Placeholder { } }
namespace Act.Framework.Lists { internal class Placeholder { } }
namespace Act.Framework.Memberships { internal class Placeholder { } }
namespace Act.Framework.Messages { internal class Placeholder { } }
namespace Act.Framework.Organizations { internal class Placeholder { } }
namespace Act.Framework.RecordLinks { internal class Placeholder { } }
namespace Act.Framework.Search { internal class Placeholder { } }
namespace Act.Framework.Serialization { internal class Placeholder { } }
namespace Act.Framework.Settings { internal class Placeholder { } }
namespace Act.Framework.Tables { internal class Placeholder { } }
namespace Act.Framework.Tasks { internal class Placeholder { } }
namespace Act.Framework.UserInterface { internal class Placeholder { } }
namespace Act.Shared { internal class Placeholder { } }
namespace Act.Shared.Containers { internal class Placeholder { } }
namespace Act.Shared.Relational { internal class Placeholder { } }
namespace ActUpdater { internal class Placeholder { } }
