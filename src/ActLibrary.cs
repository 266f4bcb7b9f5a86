/*
 * Gives plugin code one object that holds a logged-on Act framework session and the entity
 * wrappers built over it, plus a large set of helpers. The helpers build paths under the database
 * and install folders, parse and format dates, durations, phone numbers, dollar amounts and
 * addresses, convert note details between RTF, HTML and plain text, and set calendar delegate
 * access. The object must be built through one of its constructors first, because the instance
 * members read the shared framework handle and the wrappers it creates. Every constructed object
 * also replaces the static instance, so code that reaches the library through that property sees
 * the most recently built one. Static helpers need no logon and depend only on their arguments,
 * the machine's culture and the defaults set in the static constructor.
 */
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Phones;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Act.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace IxviVex
{
    /// <summary>
    /// Each instance owns one framework session in actfwk and one wrapper object per entity area,
    /// each built with a reference back to this object so it can reach the session and the other
    /// wrappers.
    /// </summary>
    public class ActLibrary
    {
        #region Singleton

        /// <summary>
        /// Stays null until the first constructor finishes, then holds the most recently built
        /// object.
        /// </summary>
        private static ActLibrary                   _instance;

        /// <summary>
        /// The setter is public, so callers can also replace or clear the shared object; later
        /// constructions overwrite it again.
        /// </summary>
        public static ActLibrary instance
        {
            get { return ActLibrary._instance; }
            set { ActLibrary._instance = value; }
        }

        #endregion

        #region Constant Members

        /// <summary>
        /// This field and the four below are set once by the static constructor before any member
        /// of the class is used; they are plain public fields, so writes to them from anywhere
        /// change them for all callers.
        /// </summary>
        public static int                           MaximumCharacterFieldLength;
        /// <summary>
        /// Must contain the {BODY_TEXT} placeholder, which FormatHTMLDetails replaces with each
        /// escaped line of text.
        /// </summary>
        public static string                        htmlLineTemplate;

        /// <summary>
        /// parseDate compares only the year of this value, so its half-hour time part has no effect
        /// there.
        /// </summary>
        public static DateTime                      actMinDate;
        public static DateTime                      actMaxDate;
        public static DateTime                      actSmallDateMin;

        #endregion

        #region Framework Members

        public Act.Framework.ActFramework           actfwk;
        public Assembly                             Plugin;
        public ActDatabase                          actDB;
        public Activities                           Activities;
        public Companies                            Companies;
        public Contacts                             Contacts;
        public Groups                               Groups;
        public Histories                            Histories;
        public MutableEntities                      MutableEntities;
        public Opportunities                        Opportunities;
        public PickLists                            PickLists;
        public Relationships                        Relationships;
        public Teams                                Teams;
        public Users                                Users;

        #endregion

        #region Constructors

        /// <summary>
        /// Logs on to the given database file before building the wrappers; if LogOn throws, the
        /// exception propagates and neither the members nor the static instance are set.
        /// </summary>
        public ActLibrary( String _PadFilename
                         , String _Username
                         , String _Password )
        {
            actfwk = new Act.Framework.ActFramework();
            actfwk.LogOn(_PadFilename, _Username, _Password);

            initialiseMembers();
        }

        /// <summary>
        /// Wraps a framework object that the caller has already created, and does not log on or
        /// check the logon state; isLoggedIn can be used for that.
        /// </summary>
        public ActLibrary(Act.Framework.ActFramework _ActFramework)
        {
            actfwk = _ActFramework;

            initialiseMembers();
        }

        /// <summary>
        /// Shared by both constructors. actDB is created from actfwk before the wrappers, and each
        /// wrapper receives this object, so actfwk must already be assigned. The method ends by
        /// publishing this object as the static instance.
        /// </summary>
        private void initialiseMembers()
        {
            Plugin                                  = new Assembly((System.Reflection.Assembly)null);
            actDB                                   = new ActDatabase(actfwk);
            Activities                              = new Activities(this);
            Companies                               = new Companies(this);

            Contacts                                = new Contacts(this);
            Groups                                  = new Groups(this);
            Histories                               = new Histories(this);
            MutableEntities                         = new MutableEntities(this);

            Opportunities                           = new Opportunities(this);
            PickLists                               = new PickLists(this);
            Relationships                           = new Relationships(this);
            Teams                                   = new Teams(this);

            Users                                   = new Users(this);

            // create a link to this instance of ActLibrary via the singleton pattern for compatibility purposes.
            ActLibrary.instance                     = this;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Never returns false: a missing framework or a logged-off session throws
        /// NotLoggedOnException, so callers can use it as a guard that either passes or throws.
        /// </summary>
        public bool isLoggedIn()
        {
            if ( actfwk == null || !actfwk.IsLoggedOn )
            {
                throw new Act.Framework.NotLoggedOnException();
            }

            return true;
        }

        #endregion

        #region Public Static Members

        /// <summary>
        /// Reads the process's current working directory, which can change while the process runs,
        /// and ensures it ends with a backslash; an empty result is returned unchanged.
        /// </summary>
        public static string getExecutingPath()
        {
            String executable = System.IO.Directory.GetCurrentDirectory();

            if ( !String.IsNullOrEmpty(executable) && !executable.EndsWith(@"\") )
            {
                executable = executable + @"\";
            }

            return executable;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads the install folder from a value under HKEY_LOCAL_MACHINE through clsRegistry,
        /// falls back to a fixed folder when the value is missing or blank, and always returns it
        /// with a trailing backslash.
        /// </summary>
        public string installpath
        {
            get
            {
                string installPath;
                string registryPath;

                // get the installation folder from the registry
                clsRegistry rg              = new clsRegistry();
                // Reads LocalMachine, so the value that is found depends on the registry view of
                // the running process.
                installPath                 = rg.GetStringValue(Microsoft.Win32.Registry.LocalMachine, @"Software\Melvavel Software\One-click merge", "InstallPath");

                if ( string.IsNullOrWhiteSpace(installPath) )
                {
                    installPath             = @"C:\Program Files (x86)\Envolve Software\One-click merge\";
                }

                // Appends the separator only when it is missing, e.g. "D:\Apps\Tool" becomes
                // "D:\Apps\Tool\" and "D:\Apps\Tool\" is kept as it is.
                registryPath                = installPath.EndsWith(@"\") ? installPath : $@"{ installPath }\";

                // return the folder
                if ( !string.IsNullOrEmpty(registryPath) )
                {
                    return registryPath;
                }

                // calc install path
                installPath                 = getExecutingPath();

                return installPath.EndsWith(@"\") ? $@"{ installPath }" : $@"{ installPath }\";
            }
        }

        /// <summary>
        /// This property and the subfolder properties below concatenate onto databasepath directly,
        /// with no separator added, so they expect databasepath to end in a backslash.
        /// </summary>
        public string layoutpath
        {
            get { return ( databasepath + @"Layouts\" ); }
        }

        public string reportpath
        {
            get { return (databasepath + @"Reports\"); }
        }

        public string templatepath
        {
            get { return ( databasepath + @"Templates\" ); }
        }

        public string dashboardpath
        {
            get { return ( databasepath + @"Dashboards\" ); }
        }

        public string attachmentpath
        {
            get { return ( databasepath + @"Attachments\" ); }
        }

        /// <summary>
        /// Read live from the framework on every call, so it needs a logged-on session and reflects
        /// the current workgroup folder.
        /// </summary>
        public string databasepath
        {
            get { return actfwk.SupplementalFileManager.Workgroup.Path; }
        }

        /// <summary>
        /// Builds a folder path with a trailing backslash, e.g. SUBFOLDER "Exports" gives
        /// "&lt;databasepath&gt;DatabaseFiles\Exports\". Nothing checks or creates the folder.
        /// </summary>
        public string GetDatabaseFilesFolder(string SUBFOLDER)
        {
            string databaseFilesPath            = string.Format(@"{0}DatabaseFiles\{1}\", this.databasepath, SUBFOLDER);
            return                              ( databaseFilesPath );
        }

        /// <summary>
        /// Derived from installpath, so it carries the same registry lookup and fallback.
        /// </summary>
        public string PluginsFolder
        {
            get { return string.Format(@"{0}Plugins\", installpath); }
        }

        #endregion

        #region Basic Utilities

        /// <summary>
        /// Creates the roaming application-data folder if it is missing, then joins the filename to
        /// it with a backslash. The filename is not cleaned, so any subfolder in it must already
        /// exist before a file is written there.
        /// </summary>
        public static string getAppDataFileName(string filename)
        {
            string path                         = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            if ( !System.IO.Directory.Exists(path) )
            {
                System.IO.Directory.CreateDirectory(path);
            }

            string fullFilename                 = string.Format(@"{0}\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), filename);
            return ( fullFilename );
        }

        /// <summary>
        /// Produces a file path directly inside the DatabaseFiles folder, e.g. "map.xml" gives
        /// "&lt;databasepath&gt;DatabaseFiles\map.xml", unlike GetDatabaseFilesFolder, which adds a
        /// subfolder.
        /// </summary>
        public string getDBFilesFileName(string filename)
        {
            string fullFilename                 = string.Format(@"{0}DatabaseFiles\{1}", this.databasepath, filename);
            return ( fullFilename );
        }

        public string getTemplateFileName(string filename)
        {
            string fullFilename                 = string.Format(@"{0}{1}", this.templatepath, filename);
            return ( fullFilename );
        }

        public string getReportFileName(string filename)
        {
            string fullFilename                 = string.Format(@"{0}{1}", this.reportpath, filename);
            return ( fullFilename );
        }

        public string getAttachmentsFileName(string filename)
        {
            string fullFilename                 = String.Format(@"{0}{1}", this.attachmentpath, filename);
            return ( fullFilename );
        }

        /// <summary>
        /// Unlike the other file-name helpers, this one first strips characters that are invalid in
        /// file names, so "a/b:c.txt" becomes "abc.txt" under the user's temp folder. A null
        /// filename throws.
        /// </summary>
        public static string getTempFileName(string filename)
        {
            string strippedFilename             = String.Join("", filename.Split(System.IO.Path.GetInvalidFileNameChars()));
            string fullFilename                 = string.Format(@"{0}{1}", System.IO.Path.GetTempPath(), strippedFilename);
            return                              ( fullFilename );
        }

        /// <summary>
        /// Returns the exact template path when that file exists. Otherwise it searches the
        /// template folder for files whose names extend the base name and returns the one that
        /// sorts last under SortFileInfo_ByModifiedDate, or null when none match.
        /// </summary>
        public string getTemplateFileName(string filename, bool checkstartswith)
        {
            string fullFilename;

            // check if the name matches
            fullFilename                    = string.Format(@"{0}{1}", this.templatepath, filename);
            bool fileExists                 = System.IO.File.Exists(fullFilename);

            if ( fileExists )
            {
                return ( fullFilename );
            }

            // find the latest file that starts with the base file name.
            System.IO.FileInfo[]              files;
            System.Collections.Generic.List<System.IO.FileInfo>    sortedFiles;
            int                               dot_index;
            String                            filterexpr                      = null;

            System.IO.DirectoryInfo                directory;

            // The filter puts a wildcard before the extension, e.g. "Quote.docx" becomes
            // "Quote*.*.docx" and a name without a dot, "Quote", becomes "Quote*.*".
            dot_index                   = filename.LastIndexOf('.');
            filterexpr                  = ((dot_index > -1) && (dot_index < filename.Length)) ? filename.Insert(dot_index, "*.*") : $"{filename}*.*";

            directory                   = new System.IO.DirectoryInfo(this.templatepath);
            // Only the top level of the template folder is searched; a missing folder makes
            // GetFiles throw DirectoryNotFoundException rather than return null.
            files                       = directory.GetFiles(filterexpr, System.IO.SearchOption.TopDirectoryOnly);

            if ( files.Length != 0 )
            {
                sortedFiles             = new System.Collections.Generic.List<System.IO.FileInfo>(files);
                // The result depends on SortFileInfo_ByModifiedDate's ordering, because the last
                // element after sorting is the one returned.
                sortedFiles.Sort( new SortFileInfo_ByModifiedDate() );

                return sortedFiles[sortedFiles.Count - 1].FullName;
            }

            return ( null );
        }

        public string getPluginsFileName(string filename)
        {
            string fullFilename                 = string.Format(@"{0}{1}", this.installpath, filename);
            return ( fullFilename );
        }

        /// <summary>
        /// Tools files live in a Tools subfolder of installpath, whereas getPluginsFileName joins
        /// directly onto installpath.
        /// </summary>
        public string getToolsFileName(string filename)
        {
            string fullFilename                 = string.Format(@"{0}Tools\{1}", this.installpath, filename);
            return ( fullFilename );
        }

        /// <summary>
        /// Strips invalid file-name characters and places the file in a fixed subfolder of the
        /// user's desktop; the subfolder is not created here.
        /// </summary>
        public string getDesktopFileName(string filename)
        {
            System.String                   processedFilename       = String.Join("", filename.Split(System.IO.Path.GetInvalidFileNameChars()));
            System.String                   fullFilename            = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\OCMExports\" + processedFilename;
            return fullFilename;
        }

        /// <summary>
        /// Keeps only the digits and groups them by count. Eleven digits are split 2-3-3-3, so "+61
        /// 412 345 678" becomes "61 412 345 678", and ten digits are split 4-3-3, so "(0412)
        /// 345-678" becomes "0412 345 678". Null or empty input returns an empty string.
        /// </summary>
        public static string Format_Phone(string PHONE)
        {
            System.Text.StringBuilder               digits                      = new System.Text.StringBuilder();

            if ( string.IsNullOrEmpty(PHONE) )
            {
                return System.String.Empty;
            }

            String                       acceptedPhone             = PHONE;

            for (int i = 0; i < acceptedPhone.Length; i++)
            {
                Char                     thisChar                = acceptedPhone[i];

                if ( Char.IsDigit(thisChar) )
                {
                    digits.Append(thisChar);
                }
            }

            string                      digitsStr                   = digits.ToString();

            // Any other digit count, including none, falls through to the last return, which gives
            // back the original text, punctuation included.
            if ( !string.IsNullOrEmpty(digitsStr) && digitsStr.Length == 11 )
            {
                return ( digitsStr.Substring(0,  2) + " "
                       + digitsStr.Substring(2,  3) + " "
                       + digitsStr.Substring(5,  3) + " "
                       + digitsStr.Substring(8) );
            }
            else if ( !string.IsNullOrEmpty(digitsStr) && digitsStr.Length == 10 )
            {
                return digitsStr.Substring(0, 4) + " " + digitsStr.Substring(4, 3) + " " + digitsStr.Substring(7, 3);
            }

            return PHONE;
        }

        /// <summary>
        /// Builds a framework PhoneNumber using the named country's code and default mask, with
        /// "Australia" used when no country is given. Only leading spaces are removed, and
        /// rawNumber must not be null.
        /// </summary>
        public Act.Framework.Phones.PhoneNumber formatPhone(string rawNumber, string countryName, bool removeCountryCode)
        {
            Act.Framework.Phones.PhoneManager   pm                          = actfwk.PhoneManager;
            int                                 countryCode;
            Act.Framework.Phones.Mask           useMask;
            string                              numberOnly;

            if ( countryName == "" || countryName == null)
            {
                countryName = "Australia";
            }

            countryCode     = pm.GetCountryCodeFromCountry(countryName);
            useMask         = new Act.Framework.Phones.Mask();

            useMask         = actfwk.PhoneManager.GetDefaultMask(countryName, true);
            numberOnly      = rawNumber.TrimStart(new char[] { ' ' });

            // Strips the country code only when it is the literal prefix, e.g. with code 61
            // "61412345678" becomes "412345678", while "+61412345678" is kept as it is because of
            // the '+'.
            if ( removeCountryCode && numberOnly.StartsWith(countryCode.ToString()))
            {
                numberOnly  = numberOnly.Substring(countryCode.ToString().Length);
            }

            Act.Framework.Phones.PhoneNumber phoneNumber    = new Act.Framework.Phones.PhoneNumber(numberOnly, rawNumber, useMask, countryCode);
            return ( phoneNumber );
        }

        /// <summary>
        /// Does the same job as formatPhone, but the country is given as a numeric code string,
        /// with 61 used when it is blank. The code is looked up to a country name to choose the
        /// mask.
        /// </summary>
        public Act.Framework.Phones.PhoneNumber formatPhoneNumber(string rawNumber, string countryCodeString, bool removeCountryCode)
        {
            Act.Framework.Phones.PhoneManager                   pm                      = actfwk.PhoneManager;
            Act.Framework.Phones.Mask                           phoneMask;
            string                                              strippedNumber;

            int                                                 countryCode;

            // Set up phone Manager & strip details
            pm                                  = actfwk.PhoneManager;
            // Convert.ToInt16 throws FormatException for non-numeric text and OverflowException
            // for values outside the Int16 range, and neither is caught here.
            countryCode                         = (String.IsNullOrWhiteSpace(countryCodeString)) ? 61 : System.Convert.ToInt16(countryCodeString);
            phoneMask                           = actfwk.PhoneManager.GetDefaultMask(pm.GetCountryFromCountryCode(countryCode), true);
            strippedNumber                      = rawNumber.TrimStart(' ');

            if ( removeCountryCode && strippedNumber.StartsWith(countryCode.ToString()) )
            {
                strippedNumber                  = strippedNumber.Substring(countryCode.ToString().Length);
            }

            // Return PhoneNumber OBJ
            PhoneNumber                         phoneNumber             = new PhoneNumber(strippedNumber, rawNumber, phoneMask, countryCode);
            return phoneNumber;
        }

        /// <summary>
        /// Moves by weekdays only. Each step moves one calendar day and then skips forward or back
        /// over a weekend, so Friday plus 1 gives Monday and Monday minus 1 gives Friday. With zero
        /// days the start date is returned unchanged, even when it falls on a weekend.
        /// </summary>
        public static DateTime AddBusinessDays(DateTime STARTDATE, Int32 ADD_DAYS)
        {
            DateTime                    due                         = STARTDATE;
            Boolean                     isNegative                  = ADD_DAYS < 0;
            Int32                       remainingDays               = ADD_DAYS;

            if(isNegative)
            {
                remainingDays       = 0;

                // Counts down from 0 to ADD_DAYS, so ADD_DAYS = -3 runs the loop three times.
                while ( remainingDays > ADD_DAYS )
                {
                    due             = due.AddDays(-1);
                    remainingDays--;

                    // Going backwards, landing on a Saturday steps one more day back to Friday,
                    // and landing on a Sunday steps two days back, also to Friday.
                    if ( due.DayOfWeek == DayOfWeek.Saturday )             due = due.AddDays(-1);
                    else if ( due.DayOfWeek == DayOfWeek.Sunday )          due = due.AddDays(-2);
                }
            }
            else
            {
                for ( int i = 0; i < ADD_DAYS; i++ )
                {
                    due                         = due.AddDays(1);
                    // Going forwards, a Saturday jumps two days to Monday and a Sunday jumps one
                    // day to Monday, so every step ends on a weekday.
                    if ( due.DayOfWeek == DayOfWeek.Saturday )      due = due.AddDays(2);
                    else if(due.DayOfWeek == DayOfWeek.Sunday )     due = due.AddDays(1);
                }
            }

            return( due );
        }

        /// <summary>
        /// Delegates to the framework's duration parser, so the accepted text formats and the error
        /// behaviour are the framework's.
        /// </summary>
        public static TimeSpan ParseDuration(string DURATION_STRING)
        {
            return Act.Framework.Activities.ActivityDateTimeUtilities.ParseDurationString(DURATION_STRING);
        }

        public string Time_ToString(TimeSpan DURATION)
        {
            return Act.Framework.Activities.ActivityDateTimeUtilities.DurationString(DURATION, false);
        }

        /// <summary>
        /// Tries a fixed list of numeric date formats under en-US rules and returns null for any
        /// failure, including null or empty input.
        /// </summary>
        public DateTime? parseDate(string dateStr)
        {
            try
            {
                IFormatProvider                                     culture                     = new System.Globalization.CultureInfo("en-US", true);
                // ParseExact tries these formats in order, so day-first wins when both readings
                // are valid: "05/06/2024" matches "d/MM/yyyy" as 5 June, while "06/13/2024" fails
                // day-first and is read by "MM/d/yyyy" as 13 June.
                String[]                                            dtFormats                   = {
                                                                                                        "yyyy/MM/dd"
                                                                                                      , "yyyy-MM-dd"
                                                                                                      , "yy/MM/dd"
                                                                                                      , "yy-MM-dd"
                                                                                                      , "d/MM/yyyy"
                                                                                                      , "d-MM-yyyy"
                                                                                                      , "MM/d/yyyy"
                                                                                                      , "dd/MM/yyyy"
                                                                                                      , "MM/dd/yyyy"
                                                                                                      , "dd-MM-yyyy"
                                                                                                      , "MM-dd-yyyy"
                                                                                                   };

                DateTime                                            dte                         = DateTime.ParseExact(dateStr, dtFormats, culture, DateTimeStyles.AllowWhiteSpaces);

                // A two-digit year can come back with a year earlier than 1754 (e.g. "0024" read
                // as year 24). Such a year is rebuilt as "20" plus the last two digits of its
                // four-digit text, so 0024 becomes 2024.
                if ( dte.Year < ActLibrary.actMinDate.Year )
                {
                    int                                             yr                          = Convert.ToInt32("20" + dte.Year.ToString("0000").Substring(2));

                    dte                                 = dte.AddYears(yr - dte.Year);
                }

                return new DateTime?(dte);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses with one caller-supplied format under the current culture, or with DateTime.Parse
        /// under the current culture when the format is empty. It applies the same early-year
        /// correction as the other overload and returns null on any failure.
        /// </summary>
        public DateTime? parseDate(string dateStr, string dateFormat)
        {
            try
            {
                string[]                                                dtFormats                   = { dateFormat };
                DateTime                                                dte                         = (!string.IsNullOrEmpty(dateFormat)) ? DateTime.ParseExact(dateStr, dtFormats, System.Globalization.CultureInfo.CurrentCulture , System.Globalization.DateTimeStyles.AllowWhiteSpaces) : DateTime.Parse(dateStr);

                if ( dte.Year < ActLibrary.actMinDate.Year )
                {
                    int                               yr                  = Convert.ToInt32("20" + dte.Year.ToString("0000").Substring(2));

                    dte                             = dte.AddYears(yr - dte.Year);
                }

                return(new DateTime?(dte));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts 12-hour times with an AM/PM designator and 24-hour times under en-AU rules.
        /// Because the text has no date, the date part of the result is the current date.
        /// </summary>
        public DateTime? parseTime(string dateStr)
        {
            try
            {
                IFormatProvider                     culture                     = new System.Globalization.CultureInfo("en-au", true);
                string[]                            dtFormats                   = {
                                                                                     "h:mmtt",
                                                                                     "hh:mmtt",
                                                                                     "HH:mm",
                                                                                     "H:mm"
                                                                                  };

                DateTime                            dte                         = DateTime.ParseExact(dateStr, dtFormats, culture, DateTimeStyles.AllowWhiteSpaces);

                return new DateTime?(dte);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a fractional month count. An end date at or before the start gives 0, because
        /// the loop never runs and no leftover days are added.
        /// </summary>
        public static double ReturnDiffereceBetweenTwoDatesInMonths(DateTime startDateTime, DateTime endDateTime)
        {
            double                              returnValue                 = 0;
            DateTime                            tempDateTime;
            double                              remainingDays;
            bool                                doIncrement;

            tempDateTime        = startDateTime;

            // Whole months are counted while another full month still fits up to the end date.
            // The leftover days are then taken as a fraction of the month the end date falls in.
            // For 1 Jan to 16 Feb: one whole month reaches 1 Feb, plus 15 days out of 28 (non-leap
            // year), which gives about 1.54.
            while ( endDateTime >= tempDateTime.AddMonths(1) )
            {
                returnValue     += 1;
                tempDateTime    = tempDateTime.AddMonths(1);
            }

            // Because each step adds a month to the running date, the day of the month can shift
            // for good, e.g. from 31 Jan the steps reach 28 Feb (non-leap year) and then 28 Mar.
            doIncrement         = (endDateTime > tempDateTime);

            if ( doIncrement )
            {
                remainingDays = endDateTime.Subtract(tempDateTime).TotalDays;
            }
            else
            {
                remainingDays = 0f;
            }

            // The leftover is divided by the length of the end date's month, not the month in
            // which the leftover days fall.
            return ( returnValue + (remainingDays / System.DateTime.DaysInMonth(endDateTime.Year, endDateTime.Month)) );
        }

        public bool isWeekend(System.DateTime _date)
        {
            return ( (_date.DayOfWeek == DayOfWeek.Sunday) || (_date.DayOfWeek == DayOfWeek.Saturday));
        }

        public bool isWorkDay(System.DateTime _date)
        {
            return ( !isWeekend(_date) );
        }

        /// <summary>
        /// Matching ignores case, so "hours" and "Hours" both give HOURS. Any unrecognised text
        /// falls back to DAYS, while null throws on ToUpper.
        /// </summary>
        public TimeUnits getTimeUnit(string _tu)
        {
            TimeUnits                       tu                              = TimeUnits.DAYS;
            string                          timeUnitStr                     = _tu.ToUpper();

            switch ( timeUnitStr )
            {
                case "SECONDS":   tu = TimeUnits.SECONDS;        break;
                case "MINUTES":   tu = TimeUnits.MINUTES;        break;
                case "HOURS":     tu = TimeUnits.HOURS;          break;
                case "DAYS":      tu = TimeUnits.DAYS;           break;
                case "WEEKS":     tu = TimeUnits.WEEKS;          break;
                case "MONTHS":    tu = TimeUnits.MONTHS;         break;
                case "YEARS":     tu = TimeUnits.YEARS;          break;
                default:                                         break;
            }

            return ( tu );
        }

        /// <summary>
        /// Returns a suffix to append to a word: Plural(1) gives "" and Plural(0) or Plural(2) give
        /// "s", so zero is treated as plural.
        /// </summary>
        public static string Plural(int count, string singleSuffix = "", string puralSuffix = "s")
        {
            return ( count == 1 ? singleSuffix : puralSuffix );
        }

        #endregion

        #region Clean Utilities

        /// <summary>
        /// Removes characters that are invalid in paths, plus '/'. Backslash and ':' are kept, so
        /// whole paths can pass through. A null FILENAME throws.
        /// </summary>
        public static string CleanFilename(string FILENAME)
        {
            System.Collections.Generic.List<char>                   invalidFilenameChars            = new System.Collections.Generic.List<char>(System.IO.Path.GetInvalidPathChars());
            string                                                  finalString                     = "";

            // '/' is added by hand because it does not appear in the invalid path characters.
            invalidFilenameChars.Add('/');

            for (var i = 0; i < FILENAME.Length; i++)
            {
                var                     nextChar                            = FILENAME[i];

                if ( invalidFilenameChars.Contains( nextChar ) )            continue;

                finalString += nextChar.ToString();
            }

            return ( finalString );
        }

        /// <summary>
        /// Same character set as the overload above, but each invalid character is replaced with
        /// REPLACE_CHAR, which may be more than one character; a null or empty REPLACE_CHAR drops
        /// the character instead, giving the same result as the first overload.
        /// </summary>
        public static string CleanFilename(string FILENAME, string REPLACE_CHAR)
        {
            System.Collections.Generic.List<char>                   invalidFilenameChars            = new System.Collections.Generic.List<char>(System.IO.Path.GetInvalidPathChars());
            string                                                  finalString                     = "";

            invalidFilenameChars.Add('/');

            for (var i = 0; i < FILENAME.Length; i++)
            {
                var                     nextChar                            = FILENAME[i];
                var                     bCharFound                          = invalidFilenameChars.Contains(nextChar);

                if (bCharFound)
                {
                    if ( string.IsNullOrEmpty(REPLACE_CHAR) )            continue;

                    finalString += $"{ REPLACE_CHAR }";
                }
                else
                {
                    finalString += nextChar.ToString();
                }
            }

            return ( finalString );
        }

        /// <summary>
        /// Joins items with "; ", e.g. ["a", "b"] gives "a; b". The final TrimEnd also removes any
        /// ';' or ' ' at the end of the last item. An empty list gives "" and a null list throws.
        /// </summary>
        public static string ListToString(List<String> OBJECTS)
        {
            StringBuilder                   retVal          = new StringBuilder();

            foreach ( string item in OBJECTS )
            {
                try   { retVal.AppendFormat("{0}; ", item); }
                catch { }
            }

            return ( retVal.ToString().TrimEnd(';', ' ') );
        }

        /// <summary>
        /// Splits on ';' and trims each piece, so "a; b;;c" gives ["a", "b", "c"]. Empty pieces are
        /// removed before trimming, so a whitespace-only piece survives as an empty string. Null
        /// input throws.
        /// </summary>
        public static List<String> StringToList(string STRING)
        {
            List<string>                    retVal          = new List<string>();
            String[]                        items           = STRING.Split(new char[]{ ';' }, StringSplitOptions.RemoveEmptyEntries );

            foreach (string item in items)
            {
                try   { retVal.Add(item.Trim()); }
                catch { }
            }

            return ( retVal );
        }

        /// <summary>
        /// Cuts TEXT to at most LENGTH characters and returns null, empty and short strings
        /// unchanged; a negative LENGTH makes Substring throw for any non-empty text.
        /// </summary>
        public string TrimToLength(string TEXT, int LENGTH)
        {
            string      retVal;

            bool                stringValid         = !string.IsNullOrEmpty(TEXT);
            bool                stringTooLong       = stringValid && TEXT.Length > LENGTH;

            retVal              = (stringValid && stringTooLong) ? TEXT.Substring(0, LENGTH) : TEXT;

            return ( retVal );
        }

        /// <summary>
        /// Does not remove spaces or other characters first: only a string of exactly 11 characters
        /// is grouped 2-3-3-3, and anything else is returned as it is.
        /// </summary>
        public static string Format_ABN(string RAW_ABN)
        {
            string formattedABN;

            if ( !string.IsNullOrEmpty(RAW_ABN) && RAW_ABN.Length == 11 )
            {
                formattedABN = RAW_ABN.Substring(0, 2) + " " + RAW_ABN.Substring(2, 3) + " " + RAW_ABN.Substring(5, 3) + " " + RAW_ABN.Substring(8);
            }
            else
            {
                formattedABN = RAW_ABN;
            }

            return formattedABN;
        }

        /// <summary>
        /// Converts a full state name to its code through the "Australian States" pick list. Text
        /// of three characters or fewer is treated as already abbreviated and returned unchanged,
        /// as are names with no matching entry and all input when the pick list is missing.
        /// </summary>
        public string Get_AbbrieviatedState(string STATE)
        {
            // if we have an abbreviated state then just return it
            if ( !string.IsNullOrEmpty(STATE) && STATE.Length <= 3 )
            {
                return ( STATE );
            }

            // The false argument is passed through to the PickLists wrapper, whose handling of it
            // is defined there.
            Act.Framework.PickLists.PickList        pl                      = this.PickLists.getPickList("Australian States",false);

            if ( pl == null )
            {
                return ( STATE );
            }

            System.Collections.IEnumerator         itr                                     = pl.Items.GetEnumerator();

            try
            {
                while ( itr.MoveNext() )
                {
                    Act.Framework.PickLists.PickListItem        pli                     = (Act.Framework.PickLists.PickListItem)itr.Current;
                    // The comparison is exact and case-sensitive against the item's description,
                    // and the item's Value is what gets returned.
                    bool                                        foundMatchingState      = STATE == pli.Description;

                    if ( foundMatchingState )
                    {
                        return ( pli.Value.ToString() );
                    }
                }
            }
            finally
            {
                // Disposes the enumerator the same way a foreach loop would, including when a
                // match returns from inside the loop.
                IDisposable                                 disposable              = itr as IDisposable;

                if ( disposable != null )
                {
                    disposable.Dispose();
                }
            }

            return ( STATE );
        }

        /// <summary>
        /// Street lines are joined with spaces, then ", " separates them from the locality, and
        /// suburb, state and postcode share one space-separated group. For example "1 Main St",
        /// "Town", "NSW", "2000", "Australia" gives "1 Main St, Town NSW 2000, Australia". Empty or
        /// null parts are skipped together with their separators.
        /// </summary>
        public static string Format_Address_SingleLine(string ADDRESS1, string ADDRESS2, string ADDRESS3, string SUBURB, string STATE, string POSTCODE, string COUNTRY)
        {
            System.Text.StringBuilder       sbAddress       = new System.Text.StringBuilder();
            bool                            hasSubarb;
            bool                            hasState;
            bool                            hasPostcode;
            bool                            hasCountry;

            // Build it:
            //    - Check if Add 1 Exits, skip if not
            if ( !string.IsNullOrEmpty(ADDRESS1) )
            {
                sbAddress.Append(ADDRESS1);
            }

            //    - Check if Line cont. Exists, append line delim
            if ( !string.IsNullOrEmpty(ADDRESS2) )
            {
                if ( sbAddress.Length > 0 )
                {
                    sbAddress.Append(" ");
                }

                sbAddress.Append(ADDRESS2);
            }

            if ( !string.IsNullOrEmpty(ADDRESS3) )
            {
                if ( sbAddress.Length > 0 )
                {
                    sbAddress.Append(" ");
                }

                sbAddress.Append(ADDRESS3);
            }

            // append suburb, Line delim only if there is something before it
            hasSubarb   = !string.IsNullOrEmpty(SUBURB);

            // A separator is written only when something is already in the builder, so an address
            // with no street lines starts directly with the suburb.
            if ( hasSubarb )
            {
                if ( sbAddress.Length > 0 )
                {
                    sbAddress.Append(", ");
                }

                sbAddress.Append(SUBURB);
            }

            //    - Check if State Exists, append State
            hasState    = !string.IsNullOrEmpty(STATE);

            // Without a suburb, the state opens the locality group with ", " instead of a space,
            // e.g. "1 Main St, NSW 2000".
            if ( hasState )
            {
                if ( hasSubarb )
                {
                    sbAddress.Append(" ");
                }
                else if ( sbAddress.Length > 0 )
                {
                    sbAddress.Append(", ");
                }

                sbAddress.Append(STATE);
            }

            //    - Check if Postcode Exists, append Postcode
            hasPostcode     = !string.IsNullOrEmpty(POSTCODE);

            // The postcode joins the suburb or state with a space; when both are missing it starts
            // its own group with ", ".
            if ( hasPostcode )
            {
                if ( hasSubarb || hasState )
                {
                    sbAddress.Append(" ");
                }
                else if ( sbAddress.Length > 0 )
                {
                    sbAddress.Append(", ");
                }

                sbAddress.Append(POSTCODE);
            }

            //    - Check if Country Exists, append Country
            hasCountry = !string.IsNullOrEmpty(COUNTRY);

            // The country is always separated by ", " unless it is the only part present.
            if ( hasCountry )
            {
                if ( sbAddress.Length > 0 )
                {
                    sbAddress.Append(", ");
                }

                sbAddress.Append(COUNTRY);
            }

            // And reutrn it.
            return ( sbAddress.ToString() );
        }

        /// <summary>
        /// Unlike the single-line version, the street lines are separated by ", " (e.g. "1 Main St,
        /// Unit 3"). State and postcode are always added after a plain space, so without a suburb
        /// the result is "1 Main St NSW 2000".
        /// </summary>
        public static string Format_Address_CommaSeparated(string ADDRESS1, string ADDRESS2, string ADDRESS3, string SUBURB, string STATE, string POSTCODE, string COUNTRY)
        {
            System.Text.StringBuilder   sbAddress       = new System.Text.StringBuilder();
            bool                        hasComma;
            bool                        hasSubarb;
            bool                        hasPostcode;
            bool                        hasCountry;

            if ( !string.IsNullOrEmpty(ADDRESS1)) sbAddress.Append(ADDRESS1);

            if ( !string.IsNullOrEmpty(ADDRESS2) )
            {
                hasComma    = sbAddress.Length > 0;
                if ( hasComma )
                {
                    sbAddress.Append(", ");
                }

                sbAddress.Append(ADDRESS2);
            }

            if ( !string.IsNullOrEmpty(ADDRESS3) )
            {
                hasComma    = sbAddress.Length > 0;
                if ( hasComma )
                {
                    sbAddress.Append(", ");
                }

                sbAddress.Append(ADDRESS3);
            }

            hasSubarb   = !string.IsNullOrEmpty(SUBURB);

            if ( hasSubarb)
            {
                // calculate prior to adding fields
                hasComma    = sbAddress.Length > 0;

                if ( hasComma )
                {
                    sbAddress.Append(", ");
                }

                sbAddress.Append( SUBURB );
            }

            // There is no suburb check here: whatever comes before the state is followed by a
            // space, not a comma.
            if ( !string.IsNullOrEmpty(STATE) )
            {
                if ( sbAddress.Length > 0 )
                {
                    sbAddress.Append(" ");
                }

                sbAddress.Append(STATE);
            }

            hasPostcode = !string.IsNullOrEmpty(POSTCODE);

            if ( hasPostcode )
            {
                if ( sbAddress.Length > 0 )
                {
                    sbAddress.Append(" ");
                }

                sbAddress.Append(POSTCODE);
            }

            hasCountry  = !string.IsNullOrEmpty(COUNTRY);

            if ( hasCountry)
            {
                if ( sbAddress.Length > 0 )
                {
                    sbAddress.Append(", ");
                }

                sbAddress.Append(COUNTRY);
            }

            return ( sbAddress.ToString() );
        }

        /// <summary>
        /// Uses int.TryParse under the current culture. Null, empty, non-numeric or out-of-range
        /// text returns _DefaultValue.
        /// </summary>
        public static int convert_StringToInt(string _StringValue, int _DefaultValue)
        {
            int convertedValue;

            if ( int.TryParse(_StringValue, out convertedValue) )
            {
                return ( convertedValue );
            }

            return ( _DefaultValue );
        }

        /// <summary>
        /// Reads the number that follows the first '$'. Digits and the first '.' are kept and
        /// copying stops at any other character, so "Total $1,234.50" gives 1 and "$12.5.3" gives
        /// 12.5. No '$', or nothing usable after it, gives null, and a null STR throws.
        /// </summary>
        public static Nullable<decimal> ExtractDollarValue(string STR)
        {
            string                                  txtdollarvalue          = string.Empty;
            bool                                    startcopy               = false;
            bool                                    found_dot               = false;

            // A later '$' leaves copying switched on without clearing the text collected so far,
            // so "$$5" gives 5.
            foreach(char c in STR)
            {
                if ( c == '$' )
                {
                    startcopy                           = true;
                }
                else if ( startcopy )
                {
                    if ( Char.IsDigit(c) )
                    {
                        txtdollarvalue                  += c.ToString();
                    }
                    else if ( c == '.' && !found_dot )
                    {
                        txtdollarvalue                  += c.ToString();
                        found_dot                       = true;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            decimal                                 convertedValue;
            bool                                    haveDollarString        = !string.IsNullOrEmpty(txtdollarvalue);
            // A trailing dot is trimmed before parsing so that "$12." parses as 12; "$." leaves an
            // empty string, which fails to parse and gives null.
            bool                                    validDecimalDollars     = decimal.TryParse(txtdollarvalue.TrimEnd(new char[]{'.'}), out convertedValue);
            Nullable<decimal>                       retval                  = (haveDollarString && validDecimalDollars) ? new Nullable<decimal>(convertedValue) : null;

            return ( retval );
        }

        /// <summary>
        /// Uses the same scan as the decimal version, but parses with Double.TryParse and returns a
        /// nullable double.
        /// </summary>
        public static Nullable<double> ExtractDollarValue_AsDouble(string STR)
        {
            string                                  txtdollarvalue              = string.Empty;
            bool                                    startcopy                   = false;
            bool                                    found_dot                   = false;

            foreach(char c in STR)
            {
                if ( c == '$' )
                {
                    startcopy                           = true;
                }
                else if ( startcopy )
                {
                    if ( Char.IsDigit(c) )
                    {
                        txtdollarvalue                  += c.ToString();
                    }
                    else if ( c == '.' && !found_dot )
                    {
                        txtdollarvalue                  += c.ToString();
                        found_dot                       = true;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            double                                  convertedValue;
            bool                                    haveDollarString        = !string.IsNullOrEmpty(txtdollarvalue);
            bool                                    validDoubleDollars      = Double.TryParse(txtdollarvalue.TrimEnd(new char[]{'.'}), out convertedValue);
            Nullable<double>                        retval                  = (haveDollarString && validDoubleDollars) ? new Nullable<double>(convertedValue) : null;

            return ( retval );
        }

        /// <summary>
        /// Returns the amount after a '$' and passes out the trimmed text before the first '$',
        /// e.g. "Price $4.50" gives 4.50 and "Price". STR_WITHOUTDOLLAR is assigned on every path,
        /// empty when STR starts with '$'.
        /// </summary>
        public static Nullable<decimal> ExtractDollarValue(string STR, out string STR_WITHOUTDOLLAR)
        {
            string                          txtdollarvalue              = STR_WITHOUTDOLLAR = string.Empty;
            bool                            startcopy                   = false;
            bool                            found_dot                   = false;

            foreach(char c in STR)
            {
                // Each '$' clears the collected digits and the dot flag, so when several '$'
                // appear only the digits after the last one are kept.
                if ( c == '$' )
                {
                    startcopy                           = true;
                    txtdollarvalue                      = "";
                    found_dot                           = false;
                }
                else if ( startcopy )
                {
                    if ( Char.IsDigit(c) )
                    {
                        txtdollarvalue                  += c.ToString();
                    }
                    else if ( c == '.' && !found_dot )
                    {
                        txtdollarvalue                  += c.ToString();
                        found_dot                       = true;
                    }
                }
                else
                {
                    // Text is added here only until the first '$'. After that every character goes
                    // to the branch above, where digits and the first dot are kept and all other
                    // characters are dropped rather than ending the scan.
                    STR_WITHOUTDOLLAR                   += c.ToString();
                }
            }

            if ( !string.IsNullOrEmpty(STR_WITHOUTDOLLAR) )
            {
                STR_WITHOUTDOLLAR                   = STR_WITHOUTDOLLAR.Trim();
            }

            decimal                         convertedValue;
            bool                            haveDollarString            = !string.IsNullOrEmpty(txtdollarvalue);
            bool                            validDecimalDollars         = decimal.TryParse(txtdollarvalue.TrimEnd(new char[]{'.'}), out convertedValue);
            Nullable<decimal>               retval                      = (haveDollarString  && validDecimalDollars) ? new Nullable<decimal>(convertedValue) : null;

            return ( retval );
        }

        /// <summary>
        /// Strips commas as thousands separators before parsing, so "1,234.5" gives 1234.5.
        /// Unparseable text returns _DefaultValue, but null throws on Replace before TryParse is
        /// reached.
        /// </summary>
        public static decimal convert_StringToDecimal(String _StringValue, decimal _DefaultValue)
        {
            decimal convertedValue;

            if ( decimal.TryParse(_StringValue.Replace(",", ""), out convertedValue) )
            {
                return ( convertedValue );
            }

            return ( _DefaultValue );
        }

        /// <summary>
        /// Returns an empty string for zero and the boxed decimal for any other value, so the
        /// caller gets an object that is either a string or a number.
        /// </summary>
        public static object formatDecimalValue(decimal _Value)
        {
            bool                ignoreValue         = (_Value == 0);
            object              retVal              = ignoreValue ? "" : (object)_Value;

            return ( retVal );
        }

        /// <summary>
        /// Treats DateTime.MinValue and MaxValue as "no date" and returns an empty string for them.
        /// In the format, '/' is the current culture's date separator rather than a literal slash.
        /// </summary>
        public static object formatDateValue(DateTime _Value)
        {
            object                      retVal;

            bool                ignoreTimeStamp          = (_Value == DateTime.MinValue || _Value == DateTime.MaxValue);

            retVal                          = ignoreTimeStamp ? string.Empty : (object)_Value.ToString("dd/MM/yyyy");

            return ( retVal );
        }

        /// <summary>
        /// Uses the same no-date rule as formatDateValue, then writes the date with a 12-hour time
        /// and designator under the current culture.
        /// </summary>
        public static object formatDateTimeValue(DateTime _Value)
        {
            object                      retVal                          = null;

            bool                ignoreTimeStamp                 = _Value == DateTime.MinValue || _Value == DateTime.MaxValue;

            // return either the value or an empty string
            retVal                                              = ignoreTimeStamp ? string.Empty : (object)_Value.ToString("dd/MM/yyyy h:mm tt");

            return ( retVal );
        }

        /// <summary>
        /// Uses the same no-date rule as formatDateValue, then formats with the current culture's
        /// short time pattern.
        /// </summary>
        public static object formatTimeValue(DateTime _Value)
        {
            bool                    ignoreTimeStamp             = _Value == DateTime.MinValue || _Value == DateTime.MaxValue;

            return ignoreTimeStamp
                   ? string.Empty :
                      (object) _Value.ToShortTimeString();
        }

        /// <summary>
        /// Uses only the Hours and Minutes components, so days and seconds are ignored: 1:30 gives
        /// "1 Hr 30 Mins", 2:00 gives "2 Hrs " with a trailing space, and zero or a span under a
        /// minute gives "".
        /// </summary>
        public static string formatTimeValue(TimeSpan _Value)
        {
            string                      value                           = string.Empty;
            bool                        addMin                          = false;

            if ( _Value.Hours != 0 )
            {
                value                               = string.Format( "{0} Hr{1} "
                                                                    ,  _Value.Hours
                                                                    , (_Value.Hours > 1) ? "s" : "");
            }

            addMin                  = (_Value.Minutes != 0);

            if ( addMin )
            {
                value                               += string.Format( "{0} Min{1}"
                                                                     ,  _Value.Minutes
                                                                     , (_Value.Minutes > 1) ? "s" : "");
            }

            return ( value );
        }

        /// <summary>
        /// Returns false only when a non-empty value fails the pattern; null or an empty string
        /// returns true.
        /// </summary>
        public static bool validate_EmailAddress(object _EmailAddress)
        {
            string                      emailAddressPattern     = @"^[a-zA-Z0-9]([\w\.-]*[a-zA-Z0-9])?@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$";
            bool                        invalidAddress          = false;

            // Check the pattern
            if ( _EmailAddress != null && _EmailAddress.ToString() != string.Empty)
            {
                Regex                           reg                     = new Regex(emailAddressPattern);

                // invalidAddress is true when the pattern does NOT match, and in that case the method
                // returns false.
                invalidAddress                  = !reg.IsMatch(_EmailAddress.ToString());
            }

            // If Does not match, return false.
            if ( invalidAddress )
            {
                return ( false );
            }

            // Return true
            return ( true );
        }

        /// <summary>
        /// Chooses a converter from the text's shape. Text starting with "{\rtf" is treated as RTF,
        /// and text containing "&lt;br&gt;" in any case, or starting with exactly "&lt;!DOCTYPE
        /// HTML&gt;", is treated as HTML. Anything else, including null or whitespace-only input,
        /// is returned unchanged.
        /// </summary>
        public static string clean_Details(string formattedText)
        {
            string                          result                          = formattedText;
            bool                            canParse                        = !string.IsNullOrWhiteSpace(formattedText);
            bool                            isRTF                           = false;

            if ( canParse )
            {
                isRTF                               = formattedText.StartsWith(@"{\rtf");

                if ( isRTF )
                {
                    result                          = IxviVex.Converters.RTFToPlainText(formattedText);
                }
                else if ( formattedText.IndexOf("<br>", StringComparison.OrdinalIgnoreCase) > -1
                          || formattedText.StartsWith("<!DOCTYPE HTML>")
                        )
                {
                    result                          = IxviVex.Converters.HTMLToPlainText(formattedText);
                }
                else
                {
                    result                          = formattedText;
                }
            }

            return ( result );
        }

        /// <summary>
        /// Uses the same detection as clean_Details and returns true only when a conversion ran.
        /// htmlRemoved comes back as false for RTF, true for HTML, and null when the text was left
        /// unchanged.
        /// </summary>
        public static bool PlainTextDetails(string formattedText, out string plainText, out Nullable<bool> htmlRemoved)
        {
            bool                            canParse                        = !string.IsNullOrWhiteSpace(formattedText);
            bool                            convertedDetail                 = false;

            if ( canParse && formattedText.StartsWith(@"{\rtf") )
            {
                plainText                           = IxviVex.Converters.RTFToPlainText(formattedText);
                htmlRemoved                         = false;
                convertedDetail                     = true;
            }
            else if ( canParse
                      && ( formattedText.IndexOf("<br>", StringComparison.OrdinalIgnoreCase) > -1
                           || formattedText.StartsWith("<!DOCTYPE HTML>") ) )
            {
                plainText                           = Converters.HTMLToPlainText(formattedText);
                htmlRemoved                         = true;
                convertedDetail                     = true;
            }
            else
            {
                plainText                           = formattedText;
                htmlRemoved                         = default(Nullable<bool>);
            }

            return ( convertedDetail );
        }

        #region Utility Methods

        /// <summary>
        /// Lower-cases everything, then capitalises the first letter of each space-separated piece,
        /// e.g. "hELLO world" gives "Hello World ". A space is appended after every piece, so the
        /// result always ends with one, and empty input gives " ". Null throws.
        /// </summary>
        public static string ToProperCase(string s)
        {
            string retVal = "";
            var separators = new char[] { ' ' };
            s = s.ToLower();
            var strings = s.Split(separators);

            for (var i = 0; i < strings.Length; i++)
            {
                var          item     = strings[i];
                // Math.Min keeps both Substring calls in range for empty pieces produced by
                // repeated spaces, which come out as a bare space.
                string       temp     = item.Substring(Math.Min(1, item.Length)) + " ";
                retVal = retVal + item.Substring(0, Math.Min(1, item.Length)).ToUpper() + temp;
            }

            return retVal;
        }

        /// <summary>
        /// Lower-casing first is needed because ToTitleCase leaves all-uppercase words unchanged;
        /// with it, "NEW SOUTH WALES" becomes "New South Wales".
        /// </summary>
        public static string ToInitialCaps(string strText)
        {
            System.Globalization.TextInfo  textInfo  = new System.Globalization.CultureInfo("en-AU").TextInfo;
            return textInfo.ToTitleCase(strText.ToLower());
        }

        /// <summary>
        /// Returns true when the database's major version is 22 or later; this check reads actDB,
        /// so it needs a constructed object.
        /// </summary>
        public bool UseHTMLDetails()
        {
            bool useHTML        = this.actDB.Version.Major >= 22;

            return ( useHTML );
        }

        /// <summary>
        /// Wraps each non-empty line in htmlLineTemplate and joins the results, so "a\r\n\r\nb"
        /// gives two divs and blank lines are dropped. Null or whitespace-only input gives "".
        /// </summary>
        public string FormatHTMLDetails(string plainText)
        {
            string      formattedText       = "";

            if ( !System.String.IsNullOrWhiteSpace(plainText) )
            {
                // Splitting on both '\r' and '\n' with empty entries removed handles Windows, Unix
                // and old Mac line endings the same way.
                string[]                            lines                           = plainText.Split(new char[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
                System.Text.StringBuilder           sb                              = new System.Text.StringBuilder();
                int                                 i;

                for ( i = 0; i < lines.Length; i++ )
                {
                    string                          item    = lines[i];

                    // '<' and '>' are escaped so note text cannot open tags. Tabs become four
                    // non-breaking spaces, zero-width spaces (8203) are removed, and non-breaking
                    // spaces (160) are written as the &nbsp; entity. '&' is not escaped.
                    sb.Append(ActLibrary.htmlLineTemplate.Replace("{BODY_TEXT}"
                                                                 , item.Replace("<", "&lt;")
                                                                       .Replace(">", "&gt;")
                                                                       .Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;")
                                                                       .Replace(char.ConvertFromUtf32(8203), "")
                                                                       .Replace(char.ConvertFromUtf32(160), "&nbsp;")));
                }

                formattedText                           = sb.ToString();
            }

            return ( formattedText );
        }

        #endregion

        #region Calendar Access Utils

        /// <summary>
        /// Fetches the framework's delegate list, sets ACCESSLEVEL on each entry whose role is the
        /// Standard role, leaves other entries as they were, and sends the whole array back for
        /// USER.
        /// </summary>
        public void setCalendarPermissions(Act.Framework.Users.User USER, Act.Framework.CalendarDelegates.CalendarAccessLevel ACCESSLEVEL)
        {
            Act.Framework.CalendarDelegates.UserCalendarDelegate[]    currentCalendarDelegates;

            currentCalendarDelegates                = actfwk.CalendarDelegates.UserDelegateList();

            foreach ( Act.Framework.CalendarDelegates.UserCalendarDelegate delegatePermissions in currentCalendarDelegates )
            {
                // Entries with any other role are skipped, but they are still part of the array
                // passed to UpdateDelegateAccess.
                if (delegatePermissions.RoleID   != actfwk.Roles.Role_Standard.RoleID)   continue;

                delegatePermissions.CalendarAccessLevel = ACCESSLEVEL;
            }

            actfwk.CalendarDelegates.UpdateDelegateAccess(USER.ID, currentCalendarDelegates);
        }

        /// <summary>
        /// Does the same as the overload above, but works on the caller's array and changes its
        /// entries in place, so the caller sees the new access levels afterwards.
        /// </summary>
        public void setCalendarPermissions(Act.Framework.Users.User USER, Act.Framework.CalendarDelegates.CalendarAccessLevel ACCESSLEVEL, Act.Framework.CalendarDelegates.UserCalendarDelegate[] DELEGATEARRAY)
        {
            Act.Framework.CalendarDelegates.UserCalendarDelegate[]    currentCalendarDelegates;

            currentCalendarDelegates                = DELEGATEARRAY;

            foreach ( Act.Framework.CalendarDelegates.UserCalendarDelegate delegatePermissions in currentCalendarDelegates )
            {
                if (delegatePermissions.RoleID != actfwk.Roles.Role_Standard.RoleID)    continue;

                delegatePermissions.CalendarAccessLevel = ACCESSLEVEL;
            }

            actfwk.CalendarDelegates.UpdateDelegateAccess(USER.ID, DELEGATEARRAY);
        }

        /// <summary>
        /// Reads the delegate list once and reuses the same array for every user, giving
        /// Standard-role entries All_Appointments. An empty USERS array makes no updates.
        /// </summary>
        public void grantCalendarPermissions(Act.Framework.Users.User[] USERS)
        {
            Act.Framework.CalendarDelegates.UserCalendarDelegate[]    currentCalendarDelegates;

            currentCalendarDelegates                = actfwk.CalendarDelegates.UserDelegateList();

            for (var i = 0; i < USERS.Length; i++)
            {
                var   user        = USERS[i];

                // After the first user the array already holds the new level, so later calls only
                // send it again under each user's ID.
                setCalendarPermissions(user, Act.Framework.CalendarDelegates.CalendarAccessLevel.All_Appointments, currentCalendarDelegates);
            }
        }

        #endregion

        /// <summary>
        /// Calls the Windows API that returns the system default locale identifier.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetSystemDefaultLCID();

        /// <summary>
        /// Builds a CultureInfo from the system locale rather than the current thread's culture;
        /// the CultureInfo constructor throws if that identifier is not supported.
        /// </summary>
        public static System.Globalization.CultureInfo getSystemRegionalSettings()
        {
            uint mylcid             = GetSystemDefaultLCID();
            return ( new System.Globalization.CultureInfo((int)mylcid) );
        }

        /// <summary>
        /// Rounds to the nearest multiple. Decimal Math.Round rounds halves to even by default, so
        /// MRound(7.5, 5) gives 10 (1.5 becomes 2) and MRound(12.5, 5) also gives 10 (2.5 becomes
        /// 2). A zero multiple throws DivideByZeroException.
        /// </summary>
        public static decimal MRound(decimal _Value, decimal _Multiple)
        {
            return ( System.Math.Round( (_Value / _Multiple), 0 ) * _Multiple );
        }

        #endregion

        #region Static Constructors

        // ----------------------------------------------------------------------------
        // static constructors
        // ----------------------------------------------------------------------------
        static ActLibrary()
        {
            // The static constructor runs once, before the first use of any member of the class,
            // so parseDate and FormatHTMLDetails always see these values.
            MaximumCharacterFieldLength     = 450;
            // The text of each line replaces {BODY_TEXT}, and the space after the placeholder ends
            // up inside every generated div.
            htmlLineTemplate                = @"<div style=""background-color: #FFFFFF; font-family: Calibri; font-size: 10pt"">{BODY_TEXT} </div>";
            // parseDate uses only the year of this value (1754) as the cutoff for its
            // two-digit-year correction.
            actMinDate                      = new DateTime(1754, 1, 1, 0, 30, 0);
            actMaxDate                      = new DateTime(3000, 1, 1, 0, 30, 0);
            actSmallDateMin                 = new DateTime(1900, 1, 2);
        }

        #endregion
    }
}
