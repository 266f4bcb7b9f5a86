// Act! SDK stand-in (not the real Act! SDK). Written from the add-on's call sites only.
// This file: the activity, activity-series and calendar-delegate types. No job of the add-on
// reaches activities, so most members throw NotSupportedException. What works: the duration
// helpers, and activities held in memory: created from a template (Regarding, Details, contacts,
// times, timeless), listed for a contact (open-only filter) and deleted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Text.RegularExpressions;
using Act.Framework.ActivityAccessors;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Shared.Collections;

namespace Act.Framework.Activities
{
    internal static class Unsupported { internal static NotSupportedException E() { return new NotSupportedException("Activities are not supported by the stand-in."); } }

    public class ActivityManager
    {
        internal readonly List<Activity> activities = new List<Activity>();
        public ActivityType GetActivityType(string name) => throw Unsupported.E();
        public ActivityType GetActivityType(StandardActivityType type) => throw Unsupported.E();
        public ActivityType[] GetActivityTypes(bool includeAll) => throw Unsupported.E();
        public ActivityList GetActivityList(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, DateTime start, DateTime end) => throw Unsupported.E();
        public DateTime MAX_SMALL_DATE_TIME { get { return new DateTime(2079, 6, 6); } }
        public Activity[] GetActivitiesForCalendar(IActivityFilterCriteria[] filters, ActivityAccessor[] accessors, bool flag, DateTime start, DateTime end) => throw Unsupported.E();
        public ActivityList GetActivityInstancesByActivityId(Guid[] ids) => throw Unsupported.E();
        public ContactList ActivityContactsAsContactList(IActivity activity, SortCriteria[] sort) => throw Unsupported.E();
        /// <summary>
        /// The type and scheduleForUserId are ignored here, whereas the Act! SDK gives the new
        /// activity that type and schedules it for that user.
        /// </summary>
        public ActivityTemplate CreateActivity(ActivityType type, DateTime start, DateTime end, Guid scheduleForUserId)
        {
            return new ActivityTemplate { manager = this, occurTime = start, occurEndTime = end };
        }

        /// <summary>The contact's activities; the only filter supported is the open-only one (ActivityClearReasonId in {false}).</summary>
        public ActivityList GetActivitiesForContact(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Contact contact, FirstInstanceRestriction restriction)
        {
            // The sort and first-instance restriction arguments are ignored, so activities come in
            // the order they were saved and not sorted as in the Act! SDK.
            foreach (IActivityFilterCriteria f in filters ?? new IActivityFilterCriteria[0])
                if (!(f is ActivityInFilterCriteria in1 && in1.field == Activity.FieldDescriptors.ActivityClearReasonId && in1.values is bool[] b && b.Length == 1 && !b[0]))
                    throw Unsupported.E();
            return new ActivityList(activities.Where(a => a.ActivityContacts.contacts.Contains(contact)).ToList());
        }

        /// <summary>
        /// This only removes the activity from the in-memory list and ignores the accessor and
        /// flag; the Act! SDK deletes it from the database.
        /// </summary>
        public void DeleteActivity(Activity activity, ActivityAccessor accessor, bool flag) { activities.Remove(activity); }
    }

    public interface IActivity
    {
        DateTime OccurTime { get; }
        DateTime OccurEndTime { get; }
        string ScheduledWith { get; }
        string ScheduledWithPhone { get; }
        string ScheduledWithCompany { get; }
        string ScheduledFor { get; }
        string ScheduledBy { get; }
        string TimeAndDurationString { get; }
        ActivityType Type { get; }
        string Duration { get; }
        string Regarding { get; }
        string Details { get; }
        string Location { get; }
        ActivityPriority Priority { get; }
        ActivityContactCollection ActivityContacts { get; }
    }

    public abstract class ActivityBase : IActivity
    {
        internal ActivityManager manager;
        internal DateTime occurTime, occurEndTime;
        internal ActivityBase() { }
        public DateTime OccurTime => occurTime;
        public DateTime OccurEndTime => occurEndTime;
        public string ScheduledWith => throw Unsupported.E();
        public string ScheduledWithPhone => throw Unsupported.E();
        public string ScheduledWithCompany => throw Unsupported.E();
        public string ScheduledFor => throw Unsupported.E();
        public string ScheduledBy => throw Unsupported.E();
        public string TimeAndDurationString => throw Unsupported.E();
        public ActivityType Type => throw Unsupported.E();
        public string Duration => throw Unsupported.E();
        public string Regarding { get; set; } = "";
        public string Details { get; set; } = "";
        public string Location { get; set; }
        public ActivityPriority Priority { get => throw Unsupported.E(); set => throw Unsupported.E(); }
        public ActivityContactCollection ActivityContacts { get; } = new ActivityContactCollection();
        public bool IsTimeless { get; set; }
        public void SetOpportunities(OpportunityList list) => throw Unsupported.E();

        /// <summary>Saves a template as a new activity of its manager; a saved activity stays as it is.</summary>
        public void Update()
        {
            // In the Act! SDK, Update on an existing activity also saves its edits; here only a
            // template creates anything.
            if (!(this is ActivityTemplate)) return;
            var a = new Activity { manager = manager, occurTime = occurTime, occurEndTime = occurEndTime, Regarding = Regarding, Details = Details, Location = Location, IsTimeless = IsTimeless };
            a.ActivityContacts.contacts.AddRange(ActivityContacts.contacts);
            manager.activities.Add(a);
        }
    }

    public class Activity : ActivityBase
    {
        internal Activity() { }
        public static ActivityFieldDescriptors FieldDescriptors { get; } = new ActivityFieldDescriptors();
        public DateTime CreateDate => throw Unsupported.E();
        public string ExternalId { set => throw Unsupported.E(); }
        public DateTime StartTime { set => throw Unsupported.E(); }
        public bool IsCleared => false;
        public Guid ActivitySeriesAppliedId => throw Unsupported.E();
        public Guid OrganizeUserId => throw Unsupported.E();
    }

    public class ActivityTemplate : ActivityBase
    {
        internal ActivityTemplate() { }
        public bool IsAlarmed { get; set; }
        public int LeadMinutes { set => throw Unsupported.E(); }
        public Color BannerColor { set => throw Unsupported.E(); }
        public Guid ActivityId => throw Unsupported.E();
        public void SetCompanies(CompanyList list) => throw Unsupported.E();
        public void SetGroups(GroupList list) => throw Unsupported.E();
    }

    public class ActivityFieldDescriptors
    {
        public ActivityFieldDescriptor ActivityTypeId { get; } = new ActivityFieldDescriptor();
        public ActivityFieldDescriptor OccurTime { get; } = new ActivityFieldDescriptor();
        public ActivityFieldDescriptor OccurEndTime { get; } = new ActivityFieldDescriptor();
        public ActivityFieldDescriptor ActivityClearReasonId { get; } = new ActivityFieldDescriptor();
        public ActivityFieldDescriptor Regarding { get; } = new ActivityFieldDescriptor();
    }

    public class ActivityFieldDescriptor { internal ActivityFieldDescriptor() { } }

    public class ActivityContactCollection : IEnumerable
    {
        internal readonly List<Contact> contacts = new List<Contact>();
        internal ActivityContactCollection() { }
        public void Add(Contact contact) { contacts.Add(contact); }
        public void Clear() { contacts.Clear(); }
        /// <summary>
        /// The Act! SDK enumerates an activity's contacts; this stub throws, so only Add and Clear
        /// can be used.
        /// </summary>
        public IEnumerator GetEnumerator() => throw Unsupported.E();
    }

    public class ActivityContact { public string FirstName => throw Unsupported.E(); public string LastName => throw Unsupported.E(); }
    public class ActivityType { public string Name => throw Unsupported.E(); public int ActivityTypeId => throw Unsupported.E(); }
    public enum StandardActivityType { Call, Meeting, ToDo }
    public class ActivityPriority { public string Name => throw Unsupported.E(); }

    public class ActivityList : IEnumerable
    {
        readonly List<Activity> items;
        internal ActivityList(List<Activity> items) { this.items = items; }
        public int Count => items.Count;
        public Activity this[int index] => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public interface IActivityFilterCriteria { }
    public class ActivityInFilterCriteria : IActivityFilterCriteria
    {
        internal readonly ActivityFieldDescriptor field; internal readonly Array values;
        public ActivityInFilterCriteria(ActivityFieldDescriptor field, int[] values) { this.field = field; this.values = values; }
        public ActivityInFilterCriteria(ActivityFieldDescriptor field, bool[] values) { this.field = field; this.values = values; }
    }
    public class ActivityDateFilterCriteria : IActivityFilterCriteria { public ActivityDateFilterCriteria(ActivityFieldDescriptor field, DateTime from, DateTime to) { } }
    public class ActivityComparisonFilterCriteria : IActivityFilterCriteria { public ActivityComparisonFilterCriteria(ActivityFieldDescriptor field, ComparisonFilterCriteria.Operation op, object value) { } }
    public class ActivitySortCriteria { public ActivitySortCriteria(ActivityFieldDescriptor field, ListSortDirection dir) { } }
    public enum FirstInstanceRestriction { None, BeginningActivity }

    /// <summary>Durations as text, e.g. "1 hour 30 minutes", and back.</summary>
    public static class ActivityDateTimeUtilities
    {
        public static TimeSpan ParseDurationString(string duration)
        {
            TimeSpan t = TimeSpan.Zero;
            foreach (Match m in Regex.Matches(duration ?? "", @"(\d+)\s*(d|h|m)", RegexOptions.IgnoreCase))
            {
                int n = int.Parse(m.Groups[1].Value);
                char u = char.ToLowerInvariant(m.Groups[2].Value[0]);
                t += u == 'd' ? TimeSpan.FromDays(n) : u == 'h' ? TimeSpan.FromHours(n) : TimeSpan.FromMinutes(n);
            }
            return t;
        }

        /// <summary>
        /// The flag is ignored. Whole days count as hours, so a span of 1 day 2 hours gives "26
        /// hours".
        /// </summary>
        public static string DurationString(TimeSpan duration, bool flag)
        {
            int h = (int)duration.TotalHours, m = duration.Minutes;
            string hs = h == 0 ? "" : h + (h == 1 ? " hour" : " hours");
            string ms = m == 0 && h != 0 ? "" : m + (m == 1 ? " minute" : " minutes");
            return (hs + " " + ms).Trim();
        }
    }
}

namespace Act.Framework.ActivityAccessors { public class ActivityAccessor { internal ActivityAccessor() { } } }

namespace Act.Framework.ActivitySeries
{
    using Act.Framework.Activities;

    public class ActivitySeriesManager
    {
        public ActivitySeriesList GetActivitySeriesTemplates() => throw Unsupported.E();
        public bool ActivitySeriesNameExists(string name) => throw Unsupported.E();
        public void ScheduleActivitySeries(ActivitySeries series, DateTime anchorDate) => throw Unsupported.E();
    }

    public class ActivitySeries { public string Name => throw Unsupported.E(); public ActivitySeriesItemList Items => throw Unsupported.E(); }
    public class ActivitySeriesItemList { public int Count => throw Unsupported.E(); public ActivitySeriesItem this[int index] => throw Unsupported.E(); }

    public class ActivitySeriesItem
    {
        public ActivityAccessor Organizer { get => throw Unsupported.E(); set => throw Unsupported.E(); }
        public ActivityContactCollection ActivityContacts => throw Unsupported.E();
        public string Regarding { get => throw Unsupported.E(); set => throw Unsupported.E(); }
    }

    public class ActivitySeriesList : IEnumerable { public IEnumerator GetEnumerator() => throw Unsupported.E(); }
}

namespace Act.Framework.CalendarDelegates
{
    using Act.Framework.Activities;

    public class CalendarDelegateManager
    {
        public UserCalendarDelegate[] UserDelegateList() => throw Unsupported.E();
        public void UpdateDelegateAccess(Guid userId, UserCalendarDelegate[] delegates) => throw Unsupported.E();
        public ActivityAccessor GetCalendarDelegateGrantorByAccessorId(Guid userId) => throw Unsupported.E();
        /// <summary>
        /// This returns an empty accessor, not the logged-on user's accessor as the Act! SDK does.
        /// </summary>
        public ActivityAccessor UserAsDelegationGrantor() { return new ActivityAccessor(); }
    }

    public class UserCalendarDelegate
    {
        public Guid RoleID => throw Unsupported.E();
        public CalendarAccessLevel CalendarAccessLevel { get => throw Unsupported.E(); set => throw Unsupported.E(); }
    }

    public enum CalendarAccessLevel { None, All_Appointments }
}
