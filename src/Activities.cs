/*
 * Wraps the ACT! framework's activity API for looking up activity types, reading activity fields
 * as text, querying activities, scheduling them and removing them. Every method works through one
 * framework object taken from the ActLibrary passed to the constructor. Scheduling overloads
 * create an ActivityTemplate with CreateActivity, link it to contacts, companies, groups or
 * opportunities, set its text and alarm fields, and save it with Update. Series methods fetch a
 * named series template, reset its items' organizer and contacts, and schedule it from an anchor
 * date. The clear and delete methods find the open activities that belong to a series and delete
 * them.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Collections.Generic;

using Act.Framework;
using Act.Framework.Users;
using Act.Framework.Activities;
using Act.Framework.Histories;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.ActivityAccessors;
using Act.Framework.Opportunities;
using Act.Framework.Groups;
using Act.Framework.ActivitySeries;
using Act.Framework.CalendarDelegates;
using Act.Shared.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace IxviVex
{
    /// <summary>
    /// Stateless apart from the two framework references, so one instance can serve many calls
    /// against the same database session.
    /// </summary>
    public class Activities
    {
        /// <summary>
        /// The library passed in at construction; some methods reach the framework through
        /// ac.actfwk instead of the cached field below.
        /// </summary>
        ActLibrary ac;
        /// <summary>
        /// Cached once from ac.actfwk in the constructor, so it keeps pointing at the framework
        /// object that existed at that moment.
        /// </summary>
        ActFramework actfwk;

        /// <summary>
        /// The library must already hold a framework object here, because ac.actfwk is read
        /// straight away.
        /// </summary>
        public Activities(ActLibrary actLibrary)
        {
            ac = actLibrary;
            actfwk = ac.actfwk;
        }

        /// <summary>
        /// Returns null when no type has exactly this name, so callers must check the result before
        /// using it.
        /// </summary>
        public ActivityType GetActivityType(string activityTypeName)
        {
            ActivityType[] ActivityTypes = null;

            // Exceptions from the direct lookup are swallowed, so an unknown name does not stop
            // the method from trying the full scan below.
            try
            {
                ActivityType _At = actfwk.Activities.GetActivityType(activityTypeName);

                if (_At != null)
                    return _At;
            }
            catch
            {
            }

            // Fallback scan over the list returned by GetActivityTypes(true); it only runs when
            // the direct lookup threw or gave null.
            ActivityTypes = actfwk.Activities.GetActivityTypes(true);

            ActivityType ReturnValue = null;

            for (int i = 0; i < ActivityTypes.Length; i++)
            {
                ActivityType at = ActivityTypes[i];

                // Names are compared with ==, so the match is ordinal and case-sensitive, and the
                // first type in list order wins.
                if (at.Name == activityTypeName)
                {
                    ReturnValue = at;
                    break;
                }
            }

            return ReturnValue;
        }

        /// <summary>
        /// No fallback here, unlike the name-based overload; the framework's result or exception
        /// reaches the caller unchanged.
        /// </summary>
        public ActivityType GetActivityType(StandardActivityType standardActivityType)
        {
            return actfwk.Activities.GetActivityType(standardActivityType);
        }

        /// <summary>
        /// These are the names offered for display; the switch in GetField_String also handles
        /// "Timezone Offset", "Activity Type", "Priority" and the "(Adjusted)" names, which are not
        /// in this list, while "Banner Color", "Confirmation Text" and the three alarm names have
        /// no case there and reach its default branch.
        /// </summary>
        public List<string> GetActivityFieldnames()
        {
            return new List<string>
            {
                "Scheduled With",
                "Scheduled With Phone",
                "Scheduled With Company",
                "Scheduled For",
                "Scheduled By",
                "Start Date",
                "Date Completed",
                "Start Time",
                "End Time",
                "Time and Duration",
                "Duration",
                "Banner Color",
                "Confirmation Text",
                "Regarding",
                "Details",
                "Alarm Date",
                "Alarm Time",
                "Alarm Lead Minutes",
                "Timezone Name",
                "Timezone Abbreviation",
                "Is Daylight Savings Time",
                "Location"
            };
        }

        /// <summary>
        /// Maps one display field name to text for the given activity. Names must match the case
        /// labels exactly, and any name without a case gives an empty string instead of an error.
        /// </summary>
        public string GetField_String(IActivity activity, string fieldName, TimeZoneInfo myTimezone = null)
        {
            string returnValue;
            TimeSpan ts;
            DateTime activityTime;
            bool isDSTThis;

            switch (fieldName)
            {
                // This case and the time zone cases below dereference myTimezone directly, so
                // they need a non-null zone even though the parameter defaults to null.
                case "Timezone Offset":
                    // The hours get a "+" only when positive. For example, an offset of 5.5 hours
                    // gives "+5.5", minus 5 hours gives "-5", and zero gives "0" with no sign.
                    ts = myTimezone.GetUtcOffset(activity.OccurTime);
                    returnValue = string.Format("{0}{1}", ts.TotalHours > 0 ? "+" : "", ts.TotalHours);
                    break;

                case "Scheduled With":
                    returnValue = activity.ScheduledWith;
                    break;

                case "Scheduled With Phone":
                    returnValue = activity.ScheduledWithPhone;
                    break;

                case "Scheduled With Company":
                    returnValue = activity.ScheduledWithCompany;
                    break;

                case "Scheduled For":
                    returnValue = activity.ScheduledFor;
                    break;

                case "Scheduled By":
                    returnValue = activity.ScheduledBy;
                    break;

                // The raw OccurTime is converted with Converters.ChangeTimezone before it is
                // formatted, so the time shown depends on myTimezone and on the current culture's
                // short time pattern.
                case "Start Time":
                    activityTime = Converters.ChangeTimezone(activity.OccurTime, myTimezone);
                    returnValue = activityTime.ToShortTimeString();
                    break;

                case "End Time":
                    activityTime = Converters.ChangeTimezone(activity.OccurEndTime, myTimezone);
                    returnValue = activityTime.ToShortTimeString();
                    break;

                case "Time and Duration":
                    returnValue = activity.TimeAndDurationString;
                    break;

                case "Activity Type":
                    returnValue = activity.Type.Name;
                    break;

                case "Duration":
                    returnValue = activity.Duration;
                    break;

                // Formatted with the culture's short date pattern after the same time-zone
                // conversion used for the start time.
                case "Start Date":
                    activityTime = Converters.ChangeTimezone(activity.OccurTime, myTimezone);
                    returnValue = activityTime.ToShortDateString();
                    break;

                case "Date Completed":
                    // "Date Completed" is taken from OccurEndTime, the scheduled end, not from a
                    // separate completion field.
                    activityTime = Converters.ChangeTimezone(activity.OccurEndTime, myTimezone);
                    returnValue = activityTime.ToShortDateString();
                    break;

                case "Regarding":
                    returnValue = activity.Regarding;
                    break;

                case "Details":
                    // Details go through Converters.ToPlainText before they are returned, not as
                    // raw text.
                    returnValue = Converters.ToPlainText(activity.Details);
                    break;

                case "Location":
                    returnValue = activity.Location;
                    break;

                case "Priority":
                    returnValue = activity.Priority.Name;
                    break;

                // The plain and "(Adjusted)" names share one branch and give the same result;
                // daylight saving is tested at the activity's OccurTime, not at the current time.
                case "Timezone Name":
                case "Timezone Name (Adjusted)":
                    isDSTThis = myTimezone.IsDaylightSavingTime(activity.OccurTime);
                    returnValue = isDSTThis ? myTimezone.DaylightName : myTimezone.StandardName;
                    break;

                case "Timezone Abbreviation":
                case "Timezone Abbreviation (Adjusted)":
                    // Same daylight test as the name case; the chosen zone name is then passed to
                    // Converters.ToInitials.
                    isDSTThis = myTimezone.IsDaylightSavingTime(activity.OccurTime);
                    returnValue = isDSTThis ? Converters.ToInitials(myTimezone.DaylightName) : Converters.ToInitials(myTimezone.StandardName);
                    break;

                case "Is Daylight Savings Time":
                    returnValue = myTimezone.IsDaylightSavingTime(activity.OccurTime).ToString();
                    break;

                default:
                    // Unknown or unlisted names fall through to here, so a misspelt name gives an
                    // empty string, not an exception.
                    returnValue = string.Empty;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns activities sorted by OccurTime ascending. A null or empty type list applies no
        /// type filter, so every type is returned.
        /// </summary>
        public ActivityList GetActivities(DateTime? scheduledFrom, DateTime? scheduledTo, List<ActivityType> activityTypes)
        {
            // Type IDs are collected first, so the "any type" case can be told apart by
            // typeIds.Count being zero.
            List<int> typeIds = new List<int>();
            if (activityTypes != null && activityTypes.Count > 0)
            {
                foreach (ActivityType type in activityTypes) typeIds.Add(type.ActivityTypeId);
            }

            // With no start date, the query runs from the current moment to scheduledTo, or to the
            // framework's maximum date when that is null too.
            if (scheduledFrom == null)
            {
                IActivityFilterCriteria[] filters = typeIds.Count > 0
                    ? new IActivityFilterCriteria[] { new ActivityInFilterCriteria(Activity.FieldDescriptors.ActivityTypeId, typeIds.ToArray()) }
                    : new IActivityFilterCriteria[] { }
                    ;

                return actfwk.Activities.GetActivityList(new ActivitySortCriteria(Activity.FieldDescriptors.OccurTime, ListSortDirection.Ascending), filters, DateTime.Now, scheduledTo ?? actfwk.Activities.MAX_SMALL_DATE_TIME);
            }
            else
            {
                // A start date with no end date gets the framework's maximum date, so the date
                // filter below is always built with two real values.
                if (scheduledTo == null) scheduledTo = actfwk.Activities.MAX_SMALL_DATE_TIME;

                IActivityFilterCriteria[] filters = typeIds.Count > 0
                    ? new IActivityFilterCriteria[] {
                        new ActivityInFilterCriteria(Activity.FieldDescriptors.ActivityTypeId, typeIds.ToArray()),
                        new ActivityDateFilterCriteria(Activity.FieldDescriptors.OccurTime, (DateTime)scheduledFrom, (DateTime)scheduledTo)
                    }
                    : new IActivityFilterCriteria[] {
                        new ActivityDateFilterCriteria(Activity.FieldDescriptors.OccurTime, (DateTime)scheduledFrom, (DateTime)scheduledTo)
                    }
                    ;

                // The list call's own window runs from scheduledFrom to the framework's maximum
                // date; the upper limit at scheduledTo comes from the ActivityDateFilterCriteria
                // in the filters.
                return actfwk.Activities.GetActivityList(new ActivitySortCriteria(Activity.FieldDescriptors.OccurTime, ListSortDirection.Ascending), filters, (DateTime)scheduledFrom, actfwk.Activities.MAX_SMALL_DATE_TIME);
            }
        }

        /// <summary>
        /// Selects activities by their end time (OccurEndTime) within the given range, optionally
        /// narrowed to the given types, for the calendars of the given accessors.
        /// </summary>
        public Activity[] GetActivitiesEnding(DateTime endDateStart, DateTime endDateEnd, List<ActivityType> activityTypes, ActivityAccessor[] activityAccessors)
        {
            List<int> typeIds = new List<int>();
            if (activityTypes != null && activityTypes.Count > 0)
            {
                foreach (ActivityType type in activityTypes) typeIds.Add(type.ActivityTypeId);
            }

            // The date filter always uses the exact endDateStart and endDateEnd, so it trims
            // results inside the whole-day calendar window passed below.
            IActivityFilterCriteria[] filters = typeIds.Count > 0
                ? new IActivityFilterCriteria[] {
                    new ActivityInFilterCriteria(Activity.FieldDescriptors.ActivityTypeId, typeIds.ToArray()),
                    new ActivityDateFilterCriteria(Activity.FieldDescriptors.OccurEndTime, endDateStart, endDateEnd)
                }
                : new IActivityFilterCriteria[] {
                    new ActivityDateFilterCriteria(Activity.FieldDescriptors.OccurEndTime, endDateStart, endDateEnd)
                }
                ;

            // The calendar window runs from midnight of endDateStart's day to the midnight after
            // endDateEnd's day. For example, 2:30 PM on one day to 9:00 AM the next gives a
            // window of those two whole days.
            return actfwk.Activities.GetActivitiesForCalendar(filters, activityAccessors, false, endDateStart.Date, endDateEnd.Date.AddHours(24));
        }

        /// <summary>
        /// Gives the activity a history entry was created by clearing, or null when the history
        /// records no cleared activity (ActivityClearedId is Guid.Empty).
        /// </summary>
        public Activity GetActivity(History history)
        {
            Activity Act;

            if (history.ActivityClearedId != Guid.Empty)
            {
                // Only the first instance returned for that ID is used.
                Act = actfwk.Activities.GetActivityInstancesByActivityId(new Guid[] { history.ActivityClearedId })[0];
            }
            else
            {
                Act = null;
            }

            return Act;
        }

        /// <summary>
        /// Returns null both when the framework gives a null list and when the list is empty.
        /// </summary>
        public Contact GetFirstAcivityContact(IActivity a)
        {
            ContactList cntLst;
            Contact contact;

            cntLst = actfwk.Activities.ActivityContactsAsContactList(a, null);

            if (cntLst != null && cntLst.Count > 0)
                contact = cntLst[0];
            else
                contact = null;

            return contact;
        }

        /// <summary>
        /// Passes the framework's list through unchanged, which may be null or empty.
        /// </summary>
        public ContactList GetAcivityContact(IActivity a)
        {
            return actfwk.Activities.ActivityContactsAsContactList(a, null);
        }

        /// <summary>
        /// Joins each contact as "First Last" with " / " between them, for example "Ann Lee / Bo
        /// Chan"; an activity with no contacts gives an empty string.
        /// </summary>
        public string GetContactNames(IActivity activity)
        {
            StringBuilder sb;

            sb = new StringBuilder();

            foreach (ActivityContact ac in activity.ActivityContacts)
            {
                // The separator is added before every name except the first, so the result has no
                // leading or trailing " / ".
                if (sb.Length > 0)
                {
                    sb.Append(" / ");
                }

                sb.Append(ac.FirstName + " " + ac.LastName);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Looks up the standard meeting type and goes through the single-contact overload, which
        /// schedules an untimed-flag-off, unalarmed activity.
        /// </summary>
        public ActivityTemplate schedule_Meeting(Contact _C, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor)
        {
            ActivityType MeetingType	=	actfwk.Activities.GetActivityType(StandardActivityType.Meeting);

            return	schedule_Activity(_C, MeetingType, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor);
        }

        /// <summary>
        /// The only overload that takes an optional colour and location and that links an
        /// opportunity after saving.
        /// </summary>
        public ActivityTemplate schedule_Activity(ContactList _C, Opportunity opportunity, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor, Color? colour = null, string location = null)
        {
            ActivityTemplate Activity = this.actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            foreach (Contact Cnt in _C)
            {
                Activity.ActivityContacts.Add(Cnt);
            }

            Activity.Regarding = _Regarding;
            Activity.Details = _Details;
            // A zero duration marks the activity timeless, since start and end are then the same
            // moment.
            Activity.IsTimeless = (_DurationMinutes == 0);
            Activity.IsAlarmed = false;

            // A null colour or location leaves whatever default CreateActivity set.
            if(colour != null)
                Activity.BannerColor = (Color)colour;

            if(location != null)
                Activity.Location = location;

            // The activity is saved first so that it has a stored instance that can be fetched by
            // ActivityId below.
            Activity.Update();

            if (opportunity != null)
            {
                // Failures while linking the opportunity are passed on to the caller. The activity
                // stays saved without the link.
                try
                {
                    // The opportunity is set on the fetched instance and saved again; if no
                    // instance comes back, the link is skipped without an error.
                    ActivityList list = this.actfwk.Activities.GetActivityInstancesByActivityId(new Guid[] { Activity.ActivityId });

                    if (list != null && list.Count > 0)
                    {
                        list[0].SetOpportunities(this.actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity));
                        list[0].Update();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return Activity;
        }

        /// <summary>
        /// Shortcut for the list overload with timeless and alarm both off and no lead minutes.
        /// </summary>
        public ActivityTemplate schedule_Activity(ContactList _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor)
        {
            return schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor, false, false, 0);
        }

        /// <summary>
        /// Every contact in the list is linked, in list order; the end time is the start plus the
        /// duration in minutes.
        /// </summary>
        public ActivityTemplate schedule_Activity(ContactList _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate Activity;

            Activity = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            foreach (Contact Cnt in _C)
            {
                Activity.ActivityContacts.Add(Cnt);
            }

            Activity.Regarding = _Regarding;
            Activity.Details = _Details;

            Activity.IsTimeless = _isTimeless;
            Activity.IsAlarmed = _hasAlarm;

            // Lead minutes are only written when an alarm is requested; otherwise the value passed
            // is ignored.
            if (_hasAlarm)
            {
                Activity.LeadMinutes = _AlarmLeadMinutes;
            }

            Activity.Update();

            return Activity;
        }

        /// <summary>
        /// Matches an existing activity or builds a new one. Unlike the other overloads, neither
        /// branch calls Update here, and the end time is taken as given rather than derived from a
        /// duration.
        /// </summary>
        public IActivity schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, DateTime _EndDateTime, string _Regarding, string _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes, string _ExternalId)
        {
            IActivity returnValue;
            // An existing activity matches when it belongs to this contact, starts exactly at
            // _StartDateTime, has a clear reason of 0 and has the same type.
            ActivityList _List = this.ac.actfwk.Activities.GetActivitiesForContact
            (null,
                    new IActivityFilterCriteria[]{
                        new ActivityComparisonFilterCriteria(Activity.FieldDescriptors.OccurTime, ComparisonFilterCriteria.Operation.Equal, _StartDateTime),
                        new ActivityComparisonFilterCriteria(Activity.FieldDescriptors.ActivityClearReasonId, ComparisonFilterCriteria.Operation.Equal, 0),
                        new ActivityComparisonFilterCriteria(Activity.FieldDescriptors.ActivityTypeId, ComparisonFilterCriteria.Operation.Equal, _Type.ActivityTypeId)
                    },
            _C, FirstInstanceRestriction.BeginningActivity);

            if (_List != null && _List.Count > 0)
            {
                // On a match only ExternalId changes; Regarding, Details and the alarm settings
                // passed in are not applied to it.
                _List[0].ExternalId = _ExternalId;

                returnValue = _List[0];
            }
            else
            {
                // With no match, a new template is built from all the given fields.
                ActivityTemplate newActivity = this.actfwk.Activities.CreateActivity(_Type, _StartDateTime, _EndDateTime, _ScheduleFor.ID);

                newActivity.ActivityContacts.Add(_C);
                newActivity.Regarding = _Regarding;
                newActivity.Details = _Details;

                newActivity.IsTimeless = _isTimeless;
                newActivity.IsAlarmed = _hasAlarm;

                if (_hasAlarm) newActivity.LeadMinutes = _AlarmLeadMinutes;

                returnValue = newActivity;
            }

            return returnValue;
        }

        /// <summary>
        /// Keeps one open activity per contact, type and Regarding text by moving matches instead
        /// of adding a new one.
        /// </summary>
        public void schedule_Activity_NoDuplicate(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor)
        {
            // The match ignores start time: an activity with a clear reason of 0, the same
            // Regarding and the same type qualifies.
            ActivityList _List = this.ac.actfwk.Activities.GetActivitiesForContact
            (null,
            new IActivityFilterCriteria[]{
                                               new ActivityComparisonFilterCriteria (Activity.FieldDescriptors.ActivityClearReasonId, ComparisonFilterCriteria.Operation.Equal, 0),
                                               new ActivityComparisonFilterCriteria (Activity.FieldDescriptors.Regarding,				ComparisonFilterCriteria.Operation.Equal, _Regarding),
                                               new ActivityComparisonFilterCriteria (Activity.FieldDescriptors.ActivityTypeId,			ComparisonFilterCriteria.Operation.Equal, _Type.ActivityTypeId)
                                           },
            _C, FirstInstanceRestriction.BeginningActivity);

            if (_List != null && _List.Count > 0)
            {
                // Every match is moved to the new start and saved; Details, duration and the other
                // arguments are not applied to them.
                foreach (Activity Act in _List)
                {
                    Act.StartTime	=	_StartDateTime;
                    Act.Update();
                }

                return;
            }
            else
            {
                // No match: a new activity is scheduled through the single-contact overload, with
                // no alarm and not timeless.
                schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor, false, false, 0);
            }
        }

        /// <summary>
        /// Shortcut for the single-contact overload with timeless and alarm both off.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor)
        {
            return schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor, false, false, 0);
        }

        /// <summary>
        /// Core single-contact scheduling: create, link the contact, set text and alarm fields,
        /// then save once with Update.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate Activity;

            Activity = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            Activity.ActivityContacts.Add(_C);
            Activity.Regarding = _Regarding;
            Activity.Details = _Details;

            Activity.IsTimeless = _isTimeless;
            Activity.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                Activity.LeadMinutes = _AlarmLeadMinutes;
            }

            Activity.Update();

            return Activity;
        }

        /// <summary>
        /// Links the activity to a company instead of to contacts; the company is wrapped into a
        /// one-item CompanyList for SetCompanies.
        /// </summary>
        public ActivityTemplate schedule_Activity(Company _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate Activity;

            Activity = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            Activity.SetCompanies(ac.actfwk.Companies.GetCompanyAsCompanyList(_C));
            Activity.Regarding = _Regarding;
            Activity.Details = _Details;

            Activity.IsTimeless = _isTimeless;
            Activity.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                Activity.LeadMinutes = _AlarmLeadMinutes;
            }

            Activity.Update();

            return Activity;
        }

        /// <summary>
        /// Links the activity to the opportunity and, when asked, to that opportunity's contacts as
        /// well.
        /// </summary>
        public ActivityTemplate schedule_Activity(Opportunity _O, bool _LinkToContacts, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate Activity;

            Activity	=	actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            Activity.SetOpportunities(ac.actfwk.Opportunities.GetOpportunityAsOpportunityList(_O));

            // When _LinkToContacts is false, or the opportunity has no contacts, the activity is
            // saved with no contact links.
            if (_LinkToContacts)
            {
                ContactList Contacts	=	_O.GetContacts(null);

                if(Contacts != null && Contacts.Count > 0)
                {
                    foreach(Contact C in Contacts)
                    {
                        Activity.ActivityContacts.Add(C);
                    }
                }
            }

            Activity.Regarding	=	_Regarding;
            Activity.Details	=	_Details;

            Activity.IsTimeless	=	_isTimeless;
            Activity.IsAlarmed	=	_hasAlarm;

            if (_hasAlarm)
            {
                Activity.LeadMinutes	=	_AlarmLeadMinutes;
            }
            
            Activity.Update();

            return Activity;
        }

        /// <summary>
        /// Same as the core single-contact overload, plus a location.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes, string _Location)
        {
            ActivityTemplate Activity;

            Activity = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            Activity.ActivityContacts.Add(_C);
            Activity.Regarding = _Regarding;
            Activity.Details = _Details;

            Activity.IsTimeless = _isTimeless;
            Activity.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                Activity.LeadMinutes = _AlarmLeadMinutes;
            }

            // Assigned as given, including null, unlike the overload above that skips a null
            // location.
            Activity.Location = _Location;

            Activity.Update();

            return Activity;
        }

        /// <summary>
        /// Same as the core single-contact overload, plus a priority and a banner colour, both
        /// always set.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes, ActivityPriority _Priority, Color colour)
        {
            ActivityTemplate Activity;

            Activity = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            Activity.ActivityContacts.Add(_C);
            Activity.Regarding = _Regarding;
            Activity.Details = _Details;

            Activity.IsTimeless = _isTimeless;
            Activity.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                Activity.LeadMinutes = _AlarmLeadMinutes;
            }

            Activity.Priority = _Priority;

            Activity.BannerColor = colour;
            Activity.Update();

            return Activity;
        }

        /// <summary>
        /// Links the primary contact first, then each contact in the extra list.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ContactList _Contacts, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate Activity;

            Activity = ac.actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            Activity.ActivityContacts.Add(_C);
            Activity.Regarding = _Regarding;

            // A null extra list is allowed and only the primary contact is then linked.
            if (_Contacts != null)
            {
                foreach (Contact Cnt in _Contacts)
                {
                    Activity.ActivityContacts.Add(Cnt);
                }
            }

            Activity.Details = _Details;

            Activity.IsTimeless = _isTimeless;
            Activity.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                Activity.LeadMinutes = _AlarmLeadMinutes;
            }

            Activity.Update();

            return Activity;
        }

        /// <summary>
        /// A null opportunity list leaves the activity without opportunity links; the contact is
        /// always added.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, OpportunityList _Opportunities, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate Activity;

            Activity = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            Activity.ActivityContacts.Add(_C);

            if (_Opportunities != null)
            {
                Activity.SetOpportunities(_Opportunities);
            }

            Activity.Regarding	=	_Regarding;
            Activity.Details	=	_Details;

            Activity.IsTimeless	=	_isTimeless;
            Activity.IsAlarmed	=	_hasAlarm;

            if (_hasAlarm)
            {
                Activity.LeadMinutes	=	_AlarmLeadMinutes;
            }

            Activity.Update();

            return Activity;
        }

        /// <summary>
        /// Links the group and then either the given contacts or, when the list is null, the
        /// scheduling user's own contact record.
        /// </summary>
        public ActivityTemplate schedule_Activity(Group _G, ContactList _Contacts, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate Activity;

            // Both branches set the same fields; they differ only in which contacts are added.
            if (_Contacts != null)
            {
                Activity = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

                Activity.SetGroups(actfwk.Groups.GetGroupAsGroupList(_G));

                Activity.Regarding = _Regarding;
                Activity.Details = _Details;

                Activity.IsTimeless = _isTimeless;
                Activity.IsAlarmed = _hasAlarm;

                foreach (Contact Cnt in _Contacts)
                {
                    Activity.ActivityContacts.Add(Cnt);
                }
            }
            else
            {
                Activity = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

                Activity.SetGroups(actfwk.Groups.GetGroupAsGroupList(_G));
                Activity.Regarding = _Regarding;
                Activity.Details = _Details;
                Activity.IsTimeless = _isTimeless;
                Activity.IsAlarmed = _hasAlarm;

                // With no contact list, the contact linked is _ScheduleFor.Contact, so the
                // activity still has one contact.
                Activity.ActivityContacts.Add(_ScheduleFor.Contact);
            }

            // Lead minutes are applied after either branch, and only when an alarm is requested.
            if (_hasAlarm)
            {
                Activity.LeadMinutes = _AlarmLeadMinutes;
            }

            Activity.Update();

            return Activity;

        }

        /// <summary>
        /// Returns the first series template whose name matches exactly (case-sensitive), or null
        /// when none does.
        /// </summary>
        public ActivitySeries get_ActivitySeries(string _SeriesName)
        {
            ActivitySeriesList ActSeriesList;
            ActivitySeries ActSeries;

            ActSeriesList	=	actfwk.ActivitySeries.GetActivitySeriesTemplates();

            ActSeries		=	null;

            foreach (ActivitySeries AS in ActSeriesList)
            {
                if (AS.Name == _SeriesName)
                {
                    ActSeries = AS;
                    break;
                }
            }

            return ActSeries;
        }

        /// <summary>
        /// Does nothing when no series has this name; otherwise every item of the template gets the
        /// given contacts and is scheduled from the anchor date.
        /// </summary>
        public void schedule_ActivitySeries(User _RecordManager, string _SeriesName, ContactList _Contacts, DateTime _AnchorDate)
        {
            ActivitySeries ActSeries = null;

            // The name check runs before the template scan; if it passes but the scan finds no
            // exact match, nothing is scheduled.
            if (actfwk.ActivitySeries.ActivitySeriesNameExists(_SeriesName))
            {
                ActSeries = get_ActivitySeries(_SeriesName);

                if (ActSeries != null)
                {
                    for (int i = 0; i < ActSeries.Items.Count; i++)
                    {
                        // Items with no organizer get the record manager's calendar delegate
                        // grantor; items that already have one keep it.
                        if (ActSeries.Items[i].Organizer == null)
                            ActSeries.Items[i].Organizer = actfwk.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(_RecordManager.ID);

                        // Clearing first means each item ends up with exactly the contacts in
                        // _Contacts, replacing any stored on the template.
                        ActSeries.Items[i].ActivityContacts.Clear();

                        foreach (Contact Contact in _Contacts)
                        {
                            ActSeries.Items[i].ActivityContacts.Add(Contact);
                        }
                    }

                    // The changes are made on the fetched template objects and then passed to
                    // ScheduleActivitySeries with the anchor date.
                    actfwk.ActivitySeries.ScheduleActivitySeries(ActSeries, _AnchorDate);
                }
            }
        }

        /// <summary>
        /// Like the overload above, but when _SeriesID is given it also puts the ID at the front of
        /// every item's Regarding text.
        /// </summary>
        public void schedule_ActivitySeries(User _RecordManager, string _SeriesName, string _SeriesID, ContactList _Contacts, DateTime _AnchorDate)
        {
            ActivitySeries ActSeries = null;

            if (actfwk.ActivitySeries.ActivitySeriesNameExists(_SeriesName))
            {
                ActSeries = get_ActivitySeries(_SeriesName);

                if (ActSeries != null)
                {
                    for (int i = 0; i < ActSeries.Items.Count; i++)
                    {
                        // A null or empty ID leaves Regarding unchanged;
                        // clear_ActivitySeriesActivities depends on this prefix to find the
                        // activities later.
                        if (string.IsNullOrEmpty(_SeriesID) == false)
                        {
                            // A leading "#" is replaced by the ID, so "#Call" becomes "S12Call"
                            // for ID "S12"; any other text gets the ID and a space, so "Follow up"
                            // becomes "S12 Follow up".
                            if (ActSeries.Items[i].Regarding.StartsWith("#"))
                            {
                                ActSeries.Items[i].Regarding = string.Format("{0}{1}", _SeriesID, ActSeries.Items[i].Regarding.Substring(1));
                            }
                            else
                            {
                                ActSeries.Items[i].Regarding = string.Format("{0} {1}", _SeriesID, ActSeries.Items[i].Regarding);
                            }
                        }

                        if (ActSeries.Items[i].Organizer == null)
                            ActSeries.Items[i].Organizer = actfwk.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(_RecordManager.ID);

                        ActSeries.Items[i].ActivityContacts.Clear();

                        foreach (Contact Contact in _Contacts)
                        {
                            ActSeries.Items[i].ActivityContacts.Add(Contact);
                        }
                    }

                    actfwk.ActivitySeries.ScheduleActivitySeries(ActSeries, _AnchorDate);
                }
            }
        }

        /// <summary>
        /// Deletes the activity for the current user acting as delegation grantor; cleared
        /// activities are left alone.
        /// </summary>
        public void delete_Activity(Activity ACTIVITY)
        {
            ActivityAccessor _AccessorUser;

            _AccessorUser = actfwk.CalendarDelegates.UserAsDelegationGrantor();

            // Cleared activities are skipped, so calling this on a completed activity has no
            // effect.
            if (!ACTIVITY.IsCleared)
            {
                actfwk.Activities.DeleteActivity(ACTIVITY, _AccessorUser, true);
            }
        }

        /// <summary>
        /// For each contact, deletes the open activities that were created by applying the series
        /// with this key.
        /// </summary>
        public void delete_ActivitySeries_OpenActivities(ContactList _Contacts, Guid _SeriesKey)
        {
            ActivityAccessor _AccessorUser = null;
            IActivityFilterCriteria[] _Filters = null;
            ActivitySortCriteria _Sort = null;

            _AccessorUser = actfwk.CalendarDelegates.UserAsDelegationGrantor();

            // The clear-reason filter is built here, and cleared activities are still skipped in
            // the loop below.
            _Filters = new IActivityFilterCriteria[1] { new ActivityInFilterCriteria(Activity.FieldDescriptors.ActivityClearReasonId, new bool[1] { false }) };
            _Sort = new ActivitySortCriteria(Activity.FieldDescriptors.OccurTime, ListSortDirection.Ascending);

            foreach (Contact Cnt in _Contacts)
            {
                ActivityList _Activities;

                _Activities = actfwk.Activities.GetActivitiesForContact(_Sort, _Filters, Cnt, FirstInstanceRestriction.None);

                foreach (Activity Act in _Activities)
                {
                    bool itemMatches = false;

                    if (Act.IsCleared == false)
                    {
                        // Matching is on ActivitySeriesAppliedId, so only activities created from
                        // this applied series are deleted, whatever their Regarding text.
                        itemMatches = Act.ActivitySeriesAppliedId == _SeriesKey;
                    }

                    if (itemMatches)
                    {
                        actfwk.Activities.DeleteActivity(Act, _AccessorUser, true);
                    }
                }
            }
        }

        /// <summary>
        /// For each contact, deletes open activities whose Regarding text marks them as part of the
        /// series with this ID.
        /// </summary>
        public void clear_ActivitySeriesActivities(ContactList _Contacts, string _SeriesID)
        {
            ActivityAccessor _AccessorUser = null;
            IActivityFilterCriteria[] _Filters = null;
            ActivitySortCriteria _Sort = null;

            _AccessorUser = actfwk.CalendarDelegates.UserAsDelegationGrantor();

            _Filters = new IActivityFilterCriteria[1] { new ActivityInFilterCriteria(Activity.FieldDescriptors.ActivityClearReasonId, new bool[1] { false }) };
            _Sort = new ActivitySortCriteria(Activity.FieldDescriptors.OccurTime, ListSortDirection.Ascending);

            foreach (Contact Cnt in _Contacts)
            {
                ActivityList _Activities;

                _Activities = actfwk.Activities.GetActivitiesForContact(_Sort, _Filters, Cnt, FirstInstanceRestriction.None);

                foreach (Activity Act in _Activities)
                {
                    // Cleared activities are never deleted, even when their Regarding matches the
                    // series ID.
                    if (Act.IsCleared)
                    {
                        continue;
                    }

                    bool itemMatches = false;

                    // An open activity whose Regarding starts with "Series: " (and not "#") is
                    // deleted only when the series ID follows that prefix.
                    if (!Act.Regarding.StartsWith("#") && Act.Regarding.StartsWith("Series: "))
                    {
                        itemMatches = !string.IsNullOrEmpty(_SeriesID) && Act.Regarding.StartsWith("Series: " + _SeriesID);
                    }
                    else
                    {
                        // Otherwise, Regarding must start with the ID as schedule_ActivitySeries
                        // puts it there. For example, with ID "S12", "S12 Follow up" and "S12Call"
                        // match. An empty ID matches nothing. A null Regarding would throw on the
                        // StartsWith calls.
                        itemMatches = !string.IsNullOrEmpty(_SeriesID) && Act.Regarding.StartsWith(_SeriesID);
                    }

                    if (itemMatches)
                    {
                        actfwk.Activities.DeleteActivity(Act, _AccessorUser, true);
                    }
                }
            }
        }
    }
}
