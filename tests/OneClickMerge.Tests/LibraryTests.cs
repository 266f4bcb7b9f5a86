/*
 * Exercises ActLibrary's parsing and text helpers, the id, date-range, history and activity
 * methods reached through s.UI, and the time zone fields of an activity. Tests that need records
 * open their own ActSession in a fresh temporary folder, fill records through Data.Set or the
 * framework's create methods, and dispose it at the end. The helper tests instead build ActLibrary
 * over a bare ActFramework that was never logged on.
 */
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.Activities;
using IxviVex;
using Xunit;

namespace OneClickMerge.Tests
{
    /// <summary>The library classes behind ActUI (s.UI.Contacts, s.UI.Histories, …) and ActLibrary's helpers.</summary>
    public class LibraryTests
    {
        [Fact]
        public void ParseDateAndTime_OneDigitDayAnd24HourTimes()
        {
            var ac = new ActLibrary(new ActFramework());

            // The dash form reads the day first and the slash form reads the month first, so both
            // strings give the same date, each with a one-digit day.
            Assert.Equal(new DateTime(2024, 3, 5), ac.parseDate("5-03-2024"));
            Assert.Equal(new DateTime(2024, 3, 5), ac.parseDate("03/5/2024"));
            // parseTime returns a nullable DateTime, and only its time of day is compared.
            Assert.Equal(new TimeSpan(14, 30, 0), ac.parseTime("14:30").Value.TimeOfDay);
            // 12:30 must stay at half past twelve rather than wrap to 0:30, and the next line
            // checks that a one-digit hour is accepted.
            Assert.Equal(new TimeSpan(12, 30, 0), ac.parseTime("12:30").Value.TimeOfDay);
            Assert.Equal(new TimeSpan(9, 15, 0), ac.parseTime("9:15").Value.TimeOfDay);
        }

        [Fact]
        public void StaticHelpers_WholeMonthSecondAmountAndDoubleSpaces()
        {
            // Receives the text ExtractDollarValue leaves over; here only "Fee" remains.
            string rest;

            // From the first of one month to the first of the next counts as exactly 1.0 months.
            Assert.Equal(1.0, ActLibrary.ReturnDiffereceBetweenTwoDatesInMonths(new DateTime(2023, 1, 1), new DateTime(2023, 2, 1)));
            // With two dollar amounts in the text, the second one, 2.25, is returned.
            Assert.Equal(2.25m, ActLibrary.ExtractDollarValue("Fee $1.50 then $2.25", out rest));
            Assert.Equal("Fee", rest);
            // Each word gets a capital and the rest lower case, the double space is kept and a
            // trailing space is added; an empty string becomes a single space.
            Assert.Equal("Ann  Lee ", ActLibrary.ToProperCase("ann  LEE"));
            Assert.Equal(" ", ActLibrary.ToProperCase(""));
        }

        /// <summary>Ids are stored as text, so "9" sorts above "10"; the next id still follows the highest number.</summary>
        [Fact]
        public void NextId_FollowsHighestNumberAndDefaultsWhenNoneParses()
        {
            using (var s = new ActSession())
            {
                Data.Set(s, s.Fw.Groups.CreateGroup(), "Name", "G", "Description", "none");
                // The only group's Description is "none", which is not a number, so nextId starts
                // from the given 5 and returns 6 padded to width 3.
                Assert.Equal("006", s.UI.Groups.nextId("Description", 5, 3, '0'));

                // Ten records of each kind, numbered 1 to 10 as text, so a text sort would put "9"
                // highest.
                for (int n = 1; n <= 10; n++)
                {
                    Data.Set(s, s.Fw.Contacts.CreateContact(), "Department", n.ToString());
                    Data.Set(s, s.Fw.Companies.CreateCompany(), "Name", "C" + n, "Division", n.ToString());
                    Data.Set(s, s.Fw.Groups.CreateGroup(), "Name", "G" + n, "Description", n.ToString());
                }

                // "11" shows that each library takes the next id from the largest numeric value,
                // padded to width 2.
                Assert.Equal("11", s.UI.Contacts.nextID("Department", 0, 2, '0'));
                Assert.Equal("11", s.UI.Companies.nextID("Division", 0, 2, '0'));
                Assert.Equal("11", s.UI.Groups.nextId("Description", 0, 2, '0'));
            }
        }

        /// <summary>Each record's own Create Date: a lookup from its day on, and one within its day at other times.</summary>
        [Fact]
        public void DateRangeLookups_StartOnlyAndWithinOneDay()
        {
            using (var s = new ActSession())
            {
                var c = Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test");
                var co = Data.Company(s, "Acme");
                // Only the date part is passed as the start, so the lookup must still match a
                // record created later that day.
                DateTime day = c.CreateDate.Date, coDay = co.CreateDate.Date;

                Assert.Contains(c, s.UI.Contacts.lookupContacts_DateRange("Create Date", day, null, "Create Date").Cast<object>());
                // An end one second after the create time keeps the range within one day, and the
                // record is still included.
                Assert.Contains(c, s.UI.Contacts.lookupContacts_DateRange("Create Date", day, c.CreateDate.AddSeconds(1), "Create Date").Cast<object>());
                Assert.Contains(co, s.UI.Companies.lookupCompanies_DateRange("Create Date", coDay, null, "Create Date").Cast<object>());
                Assert.Contains(co, s.UI.Companies.lookupCompanies_DateRange("Create Date", coDay, co.CreateDate.AddSeconds(1), "Create Date").Cast<object>());
            }
        }

        [Fact]
        public void NewHistoryDailyLimit_CreatesUpToTheLimit()
        {
            using (var s = new ActSession())
            {
                var c = Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test");
                var type = s.Fw.Histories.GetHistoryType("Call Completed");
                // All three histories fall on today for the same contact, so the third one goes
                // over the limit of 2.
                DateTime at = DateTime.Today.AddHours(10);

                Assert.NotNull(s.UI.Histories.NewHistory_DailyLimit(2, type, at, 0, "Call", _Contact: c));
                Assert.NotNull(s.UI.Histories.NewHistory_DailyLimit(2, type, at.AddHours(1), 0, "Call", _Contact: c));
                // Over the limit the method returns null instead of a history.
                Assert.Null(s.UI.Histories.NewHistory_DailyLimit(2, type, at.AddHours(2), 0, "Call", _Contact: c));
            }
        }

        [Fact]
        public void GetMyRecord_NoUserSignedIn_ReturnsNull()
        {
            // A framework that was never logged on has no current user, so GetMyRecord finds no
            // record.
            Assert.Null(new ActLibrary(new ActFramework()).Users.GetMyRecord());
        }

        /// <summary>Series activities are scheduled with the ID before their Regarding ("S12 Call", "#Visit" gives "S12Visit").</summary>
        [Fact]
        public void Activities_TimelessAsAskedAndSeriesClearedByItsId()
        {
            using (var s = new ActSession())
            {
                var c = Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test");
                DateTime at = DateTime.Today.AddHours(9);
                // Four activities on one contact: two whose Regarding starts with S12 (with and
                // without a space), one with S13 and one starting "Series:".
                foreach (string r in new[] { "S12 Call", "S12Visit", "S13 Call", "Series: Follow up" })
                    s.UI.Activities.schedule_Activity(c, null, at, 30, r, "", s.Fw.CurrentUser, false, false, 0);

                // With the extra location argument the scheduled activity is not timeless.
                Assert.False(s.UI.Activities.schedule_Activity(c, null, at, 30, "Timed", "", s.Fw.CurrentUser, false, false, 0, "Room 1").IsTimeless);
                // Clearing series S12 must remove both S12 activities and leave the S13 and
                // "Series:" ones.
                s.UI.Activities.clear_ActivitySeriesActivities(s.Fw.Contacts.GetContactAsContactList(c), "S12");
                // The remaining Regardings must match in exactly this order, the timed one last.
                Assert.Equal(new[] { "S13 Call", "Series: Follow up", "Timed" },
                    s.Fw.Activities.GetActivitiesForContact(null, null, c, FirstInstanceRestriction.None).Cast<Activity>().Select(a => a.Regarding));
            }
        }

        /// <summary>
        /// A minimal IActivity with fixed and equal start and end times; every other member is
        /// empty or null, because the test depends only on the times.
        /// </summary>
        sealed class At9 : IActivity
        {
            public DateTime OccurTime => new DateTime(2024, 1, 15, 9, 0, 0);
            public DateTime OccurEndTime => OccurTime;
            public string ScheduledWith => ""; public string ScheduledWithPhone => ""; public string ScheduledWithCompany => "";
            public string ScheduledFor => ""; public string ScheduledBy => ""; public string TimeAndDurationString => "";
            public string Duration => ""; public string Regarding => ""; public string Details => ""; public string Location => "";
            public ActivityType Type => null;
            public ActivityPriority Priority => null;
            public ActivityContactCollection ActivityContacts => null;
        }

        /// <summary>The time zone names GetActivityFieldnames offers (as an activity tag in a text merge reads them).</summary>
        [Fact]
        public void ActivityField_OfferedTimeZoneNamesHaveValues()
        {
            // A custom zone at UTC+10 built without adjustment rules, so it never observes
            // daylight saving time.
            var zone = TimeZoneInfo.CreateCustomTimeZone("Test", TimeSpan.FromHours(10), "Test Zone", "Test Standard Time");
            var activities = new ActLibrary(new ActFramework()).Activities;

            // The expected values are the zone's standard name, the initials of that name, and the
            // text "False" for daylight saving.
            Assert.Equal("Test Standard Time", activities.GetField_String(new At9(), "Timezone Name", zone));
            Assert.Equal("TST", activities.GetField_String(new At9(), "Timezone Abbreviation", zone));
            Assert.Equal("False", activities.GetField_String(new At9(), "Is Daylight Savings Time", zone));
        }
    }
}
