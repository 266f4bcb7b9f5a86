// Act! SDK stand-in (not the real Act! SDK). Written from the add-on's call sites only.
// This file: the activity, activity-series and calendar-delegate types. No job of the add-on
// reaches activities, so these members throw NotSupportedException; only the duration helpers work.
using System;
using System.Collections;
using System.ComponentModel;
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
        public ActivityType GetActivityType(string name) => throw Unsupported.E();
        public ActivityType GetActivityType(StandardActivityType type) => throw Unsupported.E();
        public ActivityType[] GetActivityTypes(bool includeAll) => throw Unsupported.E();
        public ActivityList GetActivityList(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, DateTime start, DateTime end) => throw Unsupported.E();
        public DateTime MAX_SMALL_DATE_TIME { get { return new DateTime(2079, 6, 6); } }
        public Activity[] GetActivitiesForCalendar(IActivityFilterCriteria[] filters, ActivityAccessor[] accessors, bool flag, DateTime start, DateTime end) => throw Unsupported.E();
        public ActivityList GetActivityInstancesByActivityId(Guid[] ids) => throw Unsupported.E();
        public ContactList ActivityContactsAsContactList(IActivity activity, SortCriteria[] sort) => throw Unsupported.E();
        public ActivityTemplate CreateActivity(ActivityType type, DateTime start, DateTime end, Guid scheduleForUserId) => throw Unsupported.E();
        public ActivityList GetActivitiesForContact(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Contact contact, FirstInstanceRestriction restriction) => throw Unsupported.E();
        public void DeleteActivity(Activity activity, ActivityAccessor accessor, bool flag) => throw Unsupported.E();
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
        internal ActivityBase() { }
        public DateTime OccurTime => throw Unsupported.E();
        public DateTime OccurEndTime => throw Unsupported.E();
        public string ScheduledWith => throw Unsupported.E();
        public string ScheduledWithPhone => throw Unsupported.E();
        public string ScheduledWithCompany => throw Unsupported.E();
        public string ScheduledFor => throw Unsupported.E();
        public string ScheduledBy => throw Unsupported.E();
        public string TimeAndDurationString => throw Unsupported.E();
        public ActivityType Type => throw Unsupported.E();
        public string Duration => throw Unsupported.E();
        public string Regarding { get => throw Unsupported.E(); set => throw Unsupported.E(); }
        public string Details { get => throw Unsupported.E(); set => throw Unsupported.E(); }
        public string Location { get => throw Unsupported.E(); set => throw Unsupported.E(); }
        public ActivityPriority Priority { get => throw Unsupported.E(); set => throw Unsupported.E(); }
        public ActivityContactCollection ActivityContacts => throw Unsupported.E();
        public void SetOpportunities(OpportunityList list) => throw Unsupported.E();
        public void Update() => throw Unsupported.E();
    }

    public class Activity : ActivityBase
    {
        internal Activity() { }
        public static ActivityFieldDescriptors FieldDescriptors { get; } = new ActivityFieldDescriptors();
        public DateTime CreateDate => throw Unsupported.E();
        public string ExternalId { set => throw Unsupported.E(); }
        public DateTime StartTime { set => throw Unsupported.E(); }
        public bool IsCleared => throw Unsupported.E();
        public Guid ActivitySeriesAppliedId => throw Unsupported.E();
        public Guid OrganizeUserId => throw Unsupported.E();
    }

    public class ActivityTemplate : ActivityBase
    {
        internal ActivityTemplate() { }
        public bool IsTimeless { set => throw Unsupported.E(); }
        public bool IsAlarmed { set => throw Unsupported.E(); }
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
        internal ActivityContactCollection() { }
        public void Add(Contact contact) => throw Unsupported.E();
        public void Clear() => throw Unsupported.E();
        public IEnumerator GetEnumerator() => throw Unsupported.E();
    }

    public class ActivityContact { public string FirstName => throw Unsupported.E(); public string LastName => throw Unsupported.E(); }
    public class ActivityType { public string Name => throw Unsupported.E(); public int ActivityTypeId => throw Unsupported.E(); }
    public enum StandardActivityType { Call, Meeting, ToDo }
    public class ActivityPriority { public string Name => throw Unsupported.E(); }

    public class ActivityList : IEnumerable
    {
        internal ActivityList() { }
        public int Count => throw Unsupported.E();
        public Activity this[int index] => throw Unsupported.E();
        public IEnumerator GetEnumerator() => throw Unsupported.E();
    }

    public interface IActivityFilterCriteria { }
    public class ActivityInFilterCriteria : IActivityFilterCriteria
    {
        public ActivityInFilterCriteria(ActivityFieldDescriptor field, int[] values) { }
        public ActivityInFilterCriteria(ActivityFieldDescriptor field, bool[] values) { }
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
        public ActivityAccessor UserAsDelegationGrantor() => throw Unsupported.E();
    }

    public class UserCalendarDelegate
    {
        public Guid RoleID => throw Unsupported.E();
        public CalendarAccessLevel CalendarAccessLevel { get => throw Unsupported.E(); set => throw Unsupported.E(); }
    }

    public enum CalendarAccessLevel { None, All_Appointments }
}
