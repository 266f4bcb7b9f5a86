// Act! SDK stand-in (not the real Act! SDK). Written from the add-on's call sites only.
// This file: history types and histories (linked to contacts, companies, groups, opportunities,
// filtered and sorted on request), the supplemental-files folder and attachments copied into it,
// plus notes and associations (not reached by the add-on's jobs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Shared.Collections;

namespace Act.Framework.Histories
{
    /// <summary>
    /// Keeps histories only as objects in the framework's in-memory list, found by a scan of each
    /// history's linked record IDs, whereas the Act! SDK stores and queries them in the Act!
    /// database; in this stub a history is found only after History.Update adds it, and the history
    /// types come from a fixed table.
    /// </summary>
    public class HistoryManager
    {
        readonly ActFramework fw;
        /// <summary>
        /// This stub's history types are a fixed table built into the manager, whereas the Act! SDK
        /// reads the history types from the database.
        /// </summary>
        readonly HistoryType[] types =
        {
            new HistoryType(1, "Library Document", "", HistoryClearType.Close, false),
            new HistoryType(2, "Attachment", "", HistoryClearType.Close, false),
            new HistoryType(3, "Opportunity Change", "", HistoryClearType.Close, false),
            new HistoryType(10, "Call Completed", "Call", HistoryClearType.Close, true),
            new HistoryType(11, "Call Attempted", "Call", HistoryClearType.Incomplete, false),
            new HistoryType(20, "Meeting Held", "Meeting", HistoryClearType.Close, true),
            new HistoryType(21, "Meeting Not Held", "Meeting", HistoryClearType.Incomplete, false),
            new HistoryType(30, "To-do Done", "To-do", HistoryClearType.Close, true),
            new HistoryType(31, "To-do Not Done", "To-do", HistoryClearType.Incomplete, false),
        };
        internal HistoryManager(ActFramework fw) { this.fw = fw; }

        /// <summary>
        /// The stub ignores arg5, isPrivate and createUserId and saves nothing here, whereas the
        /// Act! SDK records privacy and the creating user.
        /// </summary>
        public History CreateHistory(ContactList contacts, GroupList groups, CompanyList companies, OpportunityList opportunities, Guid arg5,
            HistoryType type, bool isPrivate, DateTime start, DateTime end, string regarding, string details, Attachment attachment, Guid createUserId, Guid recordManagerId)
        {
            var h = new History(fw) { HistoryType = type, StartTime = start, EndTime = end, Regarding = regarding ?? "", Details = details ?? "", attachment = attachment, managerId = recordManagerId };
            foreach (var list in new MutableEntityList[] { contacts, groups, companies, opportunities })
                if (list != null) h.linkedIds.AddRange(list.items.Cast<MutableEntity>().Select(e => e.ID));
            h.OpportunityList = fw.Opportunities.List(fw.All<Opportunity>().Where(o => h.linkedIds.Contains(o.ID)), null);
            return h;
        }

        HistoryList For(MutableEntity e, HistorySortCriteria[] sorts, IFilterCriteria[] filters)
        {
            IEnumerable<History> l = fw.histories.Where(h => h.linkedIds.Contains(e.ID) && (filters == null || filters.All(f => Matches(h, f))));
            foreach (HistorySortCriteria s in (sorts ?? new HistorySortCriteria[0]).Reverse())
            {
                var s1 = s;
                l = s1.direction == ListSortDirection.Descending ? l.OrderByDescending(h => s1.field.Value(h)) : l.OrderBy(h => s1.field.Value(h));
            }
            return new HistoryList(l.ToList());
        }

        static bool Matches(History h, IFilterCriteria f)
        {
            var clause = f as FilterClause;
            if (clause != null)
                return clause.connector == FilterClause.LogicalConnector.Or ? clause.criteria.Any(c => Matches(h, c)) : clause.criteria.All(c => Matches(h, c));
            var inf = f as InFilterCriteria;
            if (inf != null) return inf.values.Contains(Convert.ToInt32(inf.field.Value(h)));
            var date = f as DateFilterCriteria;
            if (date != null) { var d = (DateTime)date.field.Value(h); return d >= date.from && d <= date.to; }
            var cmp = f as ComparisonFilterCriteria;
            if (cmp != null && (cmp.op == ComparisonFilterCriteria.Operation.Equal || cmp.op == ComparisonFilterCriteria.Operation.EqualTo))
                return Equals(Convert.ToString(cmp.field.Value(h)), Convert.ToString(cmp.value));
            throw new NotSupportedException("Unsupported history filter.");
        }

        /// <summary>
        /// Throws in this stub, whereas the Act! SDK returns the histories of the given activity.
        /// </summary>
        public HistoryList GetHistories(Activity activity) { throw new NotSupportedException(); }
        public HistoryList GetHistories(HistorySortCriteria[] sorts, Contact contact, IFilterCriteria[] filters, bool flag) { return For(contact, sorts, filters); }
        public HistoryList GetHistories(HistorySortCriteria[] sorts, Company company, AggregationType aggregation, IFilterCriteria[] filters, bool flag) { return For(company, sorts, filters); }
        public HistoryList GetHistories(HistorySortCriteria[] sorts, Group group, AggregationType aggregation, IFilterCriteria[] filters, bool flag) { return For(group, sorts, filters); }
        public HistoryList GetHistories(HistorySortCriteria[] sorts, Opportunity opportunity, IFilterCriteria[] filters, bool flag) { return For(opportunity, sorts, filters); }
        public HistoryType GetHistoryType(string name) { return types.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public HistoryType[] GetHistoryTypes(ActivityType type, bool a, bool b) { return GetHistoryTypes(type, a); }
        public HistoryType[] GetHistoryTypes(ActivityType type, bool a) { return types.Where(t => type != null && t.ActivityTypeName == type.Name).ToArray(); }
        History getHistory(Guid id) { return fw.histories.FirstOrDefault(h => h.ID == id); }
    }

    public class History
    {
        readonly ActFramework fw;
        internal readonly List<Guid> linkedIds = new List<Guid>();
        internal Attachment attachment;
        internal Guid managerId;
        internal History(ActFramework fw) { this.fw = fw; CreateDate = EditDate = DateTime.Now; }

        internal Guid ID { get; } = Guid.NewGuid();
        /// <summary>Saves the history, so that GetHistories finds it.</summary>
        public void Update() { EditDate = DateTime.Now; if (!fw.histories.Contains(this)) fw.histories.Add(this); }
        /// <summary>
        /// Always Guid.Empty in this stub, whereas the Act! SDK gives the ID of the activity whose
        /// clearing recorded the history.
        /// </summary>
        public Guid ActivityClearedId { get { return Guid.Empty; } }
        public OpportunityList OpportunityList { get; internal set; }
        public int HistoryTypeID { get { return HistoryType == null ? 0 : HistoryType.HistoryTypeId; } }
        public bool HasAttachment { get { return attachment != null; } }
        public string AttachmentDisplayName { get { return attachment == null ? null : attachment.displayName; } }
        /// <summary>The stored copy of the attached file (or the linked file for a shortcut).</summary>
        public string AttachmentFileName { get { return attachment == null ? null : attachment.path; } }
        public string Regarding { get; internal set; }
        public string Details { get; internal set; }
        public HistoryType HistoryType { get; internal set; }
        public string ManageUserName { get { var u = fw.Users.GetUser(managerId); return u == null ? "" : u.DisplayName; } }
        public DateTime CreateDate { get; }
        public DateTime EditDate { get; private set; }
        public DateTime StartTime { get; internal set; }
        public DateTime EndTime { get; internal set; }
        public string Duration { get { return ActivityDateTimeUtilities.DurationString(EndTime - StartTime, false); } }
    }

    public class HistoryList : DataList
    {
        internal HistoryList(IEnumerable items) : base(items) { }
        public History this[int index] { get { return (History)items[index]; } }
    }

    public class HistoryType
    {
        internal HistoryType(int id, string name, string activityTypeName, HistoryClearType clearType, bool isDefault)
        {
            HistoryTypeId = id; Name = name; ActivityTypeName = activityTypeName; ClearType = clearType; IsDefault = isDefault;
        }
        public int HistoryTypeId { get; }
        public string Name { get; }
        public string ActivityTypeName { get; }
        public bool IsDefault { get; }
        public HistoryClearType ClearType { get; }
    }

    public enum HistoryClearType { Close, Incomplete }

    public class HistorySortCriteria
    {
        internal readonly HistoryFieldDescriptor field; internal readonly ListSortDirection direction;
        public HistorySortCriteria(HistoryFieldDescriptor field, ListSortDirection dir) { this.field = field; direction = dir; }
    }

    public class HistoryFieldDescriptor
    {
        readonly HistoryField field;
        public HistoryFieldDescriptor(HistoryField field) { this.field = field; }
        internal object Value(History h)
        {
            switch (field)
            {
                case HistoryField.ActualStart: return h.StartTime;
                case HistoryField.HistoryTypeID: return h.HistoryTypeID;
                default: return h.Regarding;
            }
        }
    }

    public enum HistoryField { ActualStart, HistoryTypeID, Regarding }
}

namespace Act.Framework.SupplementalFiles
{
    public class SupplementalFileManager
    {
        readonly ActFramework fw;
        internal SupplementalFileManager(ActFramework fw) { this.fw = fw; Workgroup = new Workgroup(fw); }
        public Workgroup Workgroup { get; }

        /// <summary>Copies the file into the database's Attachments folder (a name already taken gets a number).</summary>
        public Attachment CreateAttachment(AttachmentMate mate, string sourcePath, string displayName, bool flag)
        {
            string dir = Path.Combine(Workgroup.Path, "Attachments");
            Directory.CreateDirectory(dir);
            string name = Path.GetFileNameWithoutExtension(displayName), ext = Path.GetExtension(displayName);
            string target = Path.Combine(dir, displayName);
            for (int i = 1; File.Exists(target); i++) target = Path.Combine(dir, name + " (" + i + ")" + ext);
            File.Copy(sourcePath, target);
            return new Attachment(target, displayName);
        }

        public Attachment CreateShortcutAttachment(AttachmentMate mate, string sourcePath, string displayName, bool flag)
        {
            return new Attachment(Path.GetFullPath(sourcePath), displayName);
        }
    }

    /// <summary>The database's supplemental-files folder; Path ends with a separator.</summary>
    public class Workgroup
    {
        readonly ActFramework fw;
        internal Workgroup(ActFramework fw) { this.fw = fw; }
        public string Path { get { return System.IO.Path.Combine(fw.folder, "SupplementalFiles") + System.IO.Path.DirectorySeparatorChar; } }
    }

    public class Attachment
    {
        internal readonly string path, displayName;
        internal Attachment(string path, string displayName) { this.path = path; this.displayName = displayName; }
    }

    public enum AttachmentMate { History, Note, Activity }
}

namespace Act.Framework.Notes
{
    /// <summary>
    /// Notes are not available in this stub: listing, creating or saving a note throws, and
    /// NoteList is always empty, whereas the Act! SDK stores notes in the database.
    /// </summary>
    public class NoteManager
    {
        public NoteList GetNotes(NoteSortCriteria[] sort, Opportunity opportunity, IFilterCriteria[] filters, bool flag) { throw new NotSupportedException(); }
        public Note CreateNote(NoteType type, string text, DateTime displayDate, bool isPrivate, Attachment a5, ContactList a6, CompanyList a7,
            OpportunityList opportunities, GroupList a9, Guid createUserId, Guid manageUserId) { throw new NotSupportedException(); }
    }

    public class Note { public string NoteText { get { return null; } } public void Update() { throw new NotSupportedException(); } }
    public class NoteList { public int Count { get { return 0; } } public Note this[int index] { get { throw new IndexOutOfRangeException(); } } }
    public class NoteSortCriteria { public NoteSortCriteria(NoteFieldDescriptor field, ListSortDirection dir) { } }
    public class NoteFieldDescriptor { public NoteFieldDescriptor(NoteField field) { } }
    public enum NoteField { CreateDate }
    public class NoteType { public NoteType(SystemNoteType type) { } }
    public enum SystemNoteType { ReadOnlyDetails }
}

namespace Act.Framework.Associations
{
    /// <summary>
    /// Associations are not available in this stub: getting a manager or its associations throws,
    /// and Association gives null values, unlike the Act! SDK.
    /// </summary>
    public class AssociationsManager { public AssociationManager GetAssociationManager(Contact a, Contact b) { throw new NotSupportedException(); } }
    public class AssociationManager { public Association[] GetAssociations(Contact contact) { throw new NotSupportedException(); } }

    public class Association
    {
        public AssociationFields Fields { get; } = new AssociationFields();
        public object EntityTwo { get { return null; } }
    }

    public class AssociationFields { public object this[StandardField field] { get { return null; } } }
    public enum StandardField { Field_1, Field_2, Field_3 }
}
