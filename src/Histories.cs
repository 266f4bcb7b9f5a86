/*
 * Wraps the Act framework's history manager with helpers that create history records, query them
 * for a contact, company, group or opportunity, and classify or format them. Every creation path
 * goes through NewHistory, which checks any attachment file, builds the attachment, creates the
 * history and updates it. The daily-limit and library-document helpers add a lookup or an optional
 * file deletion around that call. Queries combine a newest-first sort with filters for history
 * types (joined by OR), exact regarding text and an ActualStart range. The library-document
 * lookups then scan those results for a matching attachment name, and all calls share the
 * framework instance taken from the ActLibrary given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Act.Framework;
using Act.Shared.Collections;

using Act.Framework.Activities;
using Act.Framework.Addresses;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.Framework.Groups;
using Act.Framework.SupplementalFiles;

using AggregationType = Act.Framework.ComponentModel.AggregationType;

namespace IxviVex
{
    /// <summary>
    /// Holds no fields beyond the two framework references set in the constructor, so each method's
    /// result depends only on its arguments and the framework's data.
    /// </summary>
    public class Histories
    {
        /// <summary>
        /// Cached from actLibrary.actfwk at construction; every method except getHistory_ByID goes
        /// through this reference rather than through act.
        /// </summary>
        private Act.Framework.ActFramework actfwk;

        public Histories(ActLibrary actLibrary)
        {
            act = actLibrary;
            // actLibrary must not be null: reading its actfwk member then throws
            // NullReferenceException, after act has already been assigned.
            actfwk = actLibrary.actfwk;
        }

        public ActLibrary act { get; private set; }

        /// <summary>
        /// Create a new History
        /// </summary>
        public History NewHistory(HistoryType _HistoryType, DateTime? _StartTime = null, double _DurationMinutes = 0, string _Regarding = "", string _Details = "", bool _IsPrivate = false, string _AttachmentFilename = null, bool _AttachAsShortcut = false, ContactList _Contacts = null, CompanyList _Companies = null, GroupList _Groups = null, OpportunityList _Opportunities = null, Guid? _RecordManagerID = null)
        {
            // The existence check runs before anything is created, so a missing file fails the
            // whole call with FileNotFoundException and no attachment or history is made. A null
            // or empty filename skips both this check and the attachment.
            if (!string.IsNullOrEmpty(_AttachmentFilename) && !File.Exists(_AttachmentFilename))
            {
                throw new FileNotFoundException(_AttachmentFilename);
            }

            // A null start time means now, read once so the start and the derived end share the
            // same base value.
            if (!_StartTime.HasValue)
            {
                _StartTime = DateTime.Now;
            }

            // Stays null when no filename is given, and the history is then created without an
            // attachment.
            Attachment attach = null;

            if (!string.IsNullOrEmpty(_AttachmentFilename))
            {
                // Only the name part of the path becomes the attachment's display name, so
                // C:\docs\plan.pdf shows as plan.pdf; the library-document lookups later match
                // against that display name.
                FileInfo file = new FileInfo(_AttachmentFilename);

                // The flag chooses CreateShortcutAttachment over CreateAttachment; the
                // library-document helpers use the same flag to decide whether the source file may
                // be deleted afterwards.
                if (_AttachAsShortcut)
                {
                    attach = actfwk.SupplementalFileManager.CreateShortcutAttachment(AttachmentMate.History, _AttachmentFilename, file.Name, false);
                }
                else
                {
                    attach = actfwk.SupplementalFileManager.CreateAttachment(AttachmentMate.History, _AttachmentFilename, file.Name, false);
                }
            }

            // The end time is the start plus _DurationMinutes: a 10:00 start with 45 minutes ends
            // at 10:45, and the default 0 makes start and end equal. The current user is passed as
            // creator and, unless _RecordManagerID is supplied, also as record manager. Null
            // entity lists are passed through unchanged.
            History hist = actfwk.Histories.CreateHistory(_Contacts, _Groups, _Companies, _Opportunities, Guid.Empty, _HistoryType, _IsPrivate, _StartTime.Value, _StartTime.Value.AddMinutes(_DurationMinutes), _Regarding, _Details, attach, actfwk.CurrentUser.ID, _RecordManagerID.HasValue ? _RecordManagerID.Value : actfwk.CurrentUser.ID);

            // Update runs before returning, so callers receive a history on which Update has
            // already been called and need not call it themselves.
            hist.Update();

            return hist;
        }

        /// <summary>
        /// Creates a history only if the contact has fewer than _DailyLimit of the same type and the
        /// exact same regarding text on the calendar day of _StartTime. It returns null when the
        /// limit is reached, so callers must handle null as "already logged today".
        /// </summary>
        public History NewHistory_DailyLimit(int _DailyLimit, HistoryType _HistoryType, DateTime _StartTime, double _DurationMinutes = 0, string _Regarding = "", string _Details = "", bool _IsPrivate = false, string _AttachmentFilename = null, bool _AttachAsShortcut = false, Contact _Contact = null, Guid? _RecordManagerID = null)
        {
            // The window runs from midnight of _StartTime's date to the next midnight, so a 15:40
            // start counts every entry of that day for this contact with this one type and the
            // exact regarding text. An empty _Regarding still filters and matches only entries
            // with empty regarding, because only null skips that filter.
            HistoryList histories = GetContactHistories(_Contact, new List<HistoryType>() { _HistoryType }, _Regarding, _StartTime.Date, _StartTime.Date.AddDays(1));

            // A null list counts as no entries. With _DailyLimit 2 and two matches found, null is
            // returned. With _DailyLimit 0, null is returned whenever the query yields a list,
            // since any count is at least 0.
            if (histories != null && histories.Count >= _DailyLimit)
            {
                return null;
            }
            else
            {
                // The single contact is wrapped in a ContactList; company, group and opportunity
                // links are left null.
                return NewHistory(_HistoryType, _StartTime, _DurationMinutes, _Regarding, _Details, _IsPrivate, _AttachmentFilename, _AttachAsShortcut, actfwk.Contacts.GetContactAsContactList(_Contact), null, null, null, _RecordManagerID);
            }
        }

        /// <summary>
        /// Hands the activity straight to the framework's overload; no sort or filter is applied
        /// here, unlike the record-based queries below.
        /// </summary>
        public HistoryList GetHistory(Activity _Activity)
        {
            return actfwk.Histories.GetHistories(_Activity);
        }

        /// <summary>
        /// Every filter here is optional, unlike the company and group variants: given only a
        /// contact, the query carries no criteria and returns all of its histories in the sort
        /// order below.
        /// </summary>
        public HistoryList GetContactHistories(Contact _Contact, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)
        {
            // Sorting by ActualStart descending puts the newest history first, so the lookups
            // below that return the first match they meet return the most recent one.
            HistorySortCriteria[] sorts = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.ActualStart), ListSortDirection.Descending) };
            List<IFilterCriteria> crits = new List<IFilterCriteria>();
            List<IFilterCriteria> crits2 = new List<IFilterCriteria>();

            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                foreach (var _History in _Historytypes)
                {
                    // Each type becomes its own one-element In criterion. These are wrapped in a
                    // single OR clause, so a history of any listed type passes: types with IDs 5
                    // and 7 give (ID in {5}) OR (ID in {7}).
                    crits2.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryTypeID), new int[] { _History.HistoryTypeId }));
                }
            }

            // The clause is added only when at least one type was given, so a null or empty list
            // applies no type filter.
            if (crits2.Count > 0)
            {
                crits.Add(new FilterClause(crits2.ToArray(), FilterClause.LogicalConnector.Or));
            }

            // Null skips the regarding filter, while any other value, including an empty string,
            // requires an exact match on Regarding.
            if (_Regarding != null)
            {
                crits.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.EqualTo, _Regarding));
            }
            
            // The range is applied only when both bounds are given; supplying just one leaves the
            // dates unfiltered.
            if (_FromDate.HasValue && _ToDate.HasValue)
            {
                crits.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.ActualStart), _FromDate.Value, _ToDate.Value));
            }

            return actfwk.Histories.GetHistories(sorts, _Contact, crits.ToArray(), false);
        }

        /// <summary>
        /// Returns null, not an empty list, when no history types are supplied. The regarding and
        /// date filters are only built inside the typed branch, so they cannot be used on their own
        /// here.
        /// </summary>
        public HistoryList GetCompanyHistories(Company _Company, Act.Framework.ComponentModel.AggregationType _AggregationsType, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)
        {
            HistorySortCriteria[] sorts = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.ActualStart), ListSortDirection.Descending) };

            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                List<IFilterCriteria> crits = new List<IFilterCriteria>();
                List<IFilterCriteria> crits2 = new List<IFilterCriteria>();

                foreach (HistoryType _History in _Historytypes)
                {
                    crits2.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryTypeID), new int[] { _History.HistoryTypeId }));
                }

                if (crits2.Count > 0)
                {
                    crits.Add(new FilterClause(crits2.ToArray(), FilterClause.LogicalConnector.Or));
                }

                if (_Regarding != null)
                {
                    crits.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.EqualTo, _Regarding));
                }

                if (_FromDate.HasValue && _ToDate.HasValue)
                {
                    crits.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.ActualStart), _FromDate.Value, _ToDate.Value));
                }

                return actfwk.Histories.GetHistories(sorts, _Company, _AggregationsType, crits.ToArray(), false);
            }
            else
            {
                return null; 
            }

        }

        /// <summary>
        /// Same shape as GetCompanyHistories: null without history types, otherwise the OR-joined
        /// type clause, optional exact regarding and two-sided date range, queried for the group
        /// with the given aggregation.
        /// </summary>
        public HistoryList GetGroupHistories(Group _Group, Act.Framework.ComponentModel.AggregationType _AggregationsType, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)
        {
            HistorySortCriteria[] sorts = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.ActualStart), ListSortDirection.Descending) };

            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                List<IFilterCriteria> crits = new List<IFilterCriteria>();
                List<IFilterCriteria> crits2 = new List<IFilterCriteria>();

                foreach (HistoryType _History in _Historytypes)
                {
                    crits2.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryTypeID), new int[] { _History.HistoryTypeId }));
                }

                if (crits2.Count > 0)
                {
                    crits.Add(new FilterClause(crits2.ToArray(), FilterClause.LogicalConnector.Or));
                }

                if (_Regarding != null)
                {
                    crits.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.EqualTo, _Regarding));
                }

                if (_FromDate.HasValue && _ToDate.HasValue)
                {
                    crits.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.ActualStart), _FromDate.Value, _ToDate.Value));
                }

                return actfwk.Histories.GetHistories(sorts, _Group, _AggregationsType, crits.ToArray(), false);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Like GetContactHistories, each filter is independent: the regarding and date criteria
        /// apply even when no types are given, and an empty criteria array is passed when nothing
        /// is set.
        /// </summary>
        public HistoryList GetOpportunityHistories(Opportunity _Opportunity, Act.Framework.ComponentModel.AggregationType _AggregationsType, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)
        {
            HistorySortCriteria[] sorts = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.ActualStart), ListSortDirection.Descending) };
            List<IFilterCriteria> crits = new List<IFilterCriteria>();

            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                List<IFilterCriteria> crits2 = new List<IFilterCriteria>();

                foreach (HistoryType _History in _Historytypes)
                {
                    crits2.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryTypeID), new int[] { _History.HistoryTypeId }));
                }

                if (crits2.Count > 0)
                {
                    crits.Add(new FilterClause(crits2.ToArray(), FilterClause.LogicalConnector.Or));
                }
            }

            if (_Regarding != null)
            {
                crits.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.EqualTo, _Regarding));
            }
 
            if (_FromDate.HasValue && _ToDate.HasValue)
            {
                crits.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.ActualStart), _FromDate.Value, _ToDate.Value));
            }

            return actfwk.Histories.GetHistories(sorts, _Opportunity, crits.ToArray(), false);
        }

        /// <summary>
        /// Reaches the framework's getHistory member by name through the Reflection helper, passing
        /// the id as the only argument. The as cast turns any result that is not a History into
        /// null rather than throwing.
        /// </summary>
        public History getHistory_ByID(Guid _HistoryID)
        {
            return Reflection.invokeMethod(act.actfwk.Histories, "getHistory", new object[] { _HistoryID }) as History;
        }

        /// <summary>
        /// Resolves the type by name on every read, with no caching; the library-document methods
        /// below repeat the same lookup inline.
        /// </summary>
        public HistoryType libraryDocumentHistoryType
        {
            get
            {
                return GetHistoryType("Library Document");
            }
        }

        /// <summary>
        /// True when the history matches any of the three checks, tried left to right until one
        /// succeeds. A history without opportunities can still match the stage/new or status sets,
        /// because only isOpportunityFieldChange looks at the opportunity list.
        /// </summary>
        public bool isStandardOpportunityHistory(History history)
        {
            return isOpportunityStatusChange(history) ||
                isOpportunityStageChangeOrNewOpportunity(history) ||
                isOpportunityFieldChange(history);
        }

        public bool isOpportunityFieldChange(History _History)
        {
            // ID 3 counts only when the history is linked to at least one opportunity; a null or
            // empty OpportunityList gives false whatever the type.
            if (_History.OpportunityList != null && _History.OpportunityList.Count > 0)
            {
                return _History.HistoryTypeID == 3; // checking for Opportunity Change
            }
            else
            {
                return false;
            }
        }

        public bool isOpportunityStageChangeOrNewOpportunity(History _History)
        {
            // Accepts IDs 61 and 59, exactly the union of the IDs tested by
            // isOpportunityStageChange and isNewOpportunity.
            return _History.HistoryTypeID == 61 || 
                   _History.HistoryTypeID == 59;
        }

        public bool isOpportunityStageChange(History _History)
        {
            return _History.HistoryTypeID == 61;
        }

        public bool isOpportunityStatusChange(History _History)
        {
            // These checks read only HistoryTypeID, so passing a null history throws
            // NullReferenceException.
            return _History.HistoryTypeID == 58 ||
                   _History.HistoryTypeID == 57 ||
                   _History.HistoryTypeID == 60 ||
                   _History.HistoryTypeID == 66;
        }

        public bool isOpportunityStatusChangeOrNewOpportunity(History _History)
        {
            // Must stay in step with isOpportunityStatusChange: this is that method's four IDs
            // plus 59, the ID tested by isNewOpportunity.
            return _History.HistoryTypeID == 58 ||
                   _History.HistoryTypeID == 57 ||
                   _History.HistoryTypeID == 60 ||
                   _History.HistoryTypeID == 66 ||
                   _History.HistoryTypeID == 59;
        }

        public bool isNewOpportunity(History _History)
        {
            return _History.HistoryTypeID == 59;
        }

        /// <summary>
        /// A single-ID test like isNewOpportunity; the history's linked records are not consulted.
        /// </summary>
        public bool isAccessChanged(History _History)
        {
            return _History.HistoryTypeID == 18;
        }

        /// <summary>
        /// Passes the name straight to the framework, and its result reaches callers such as the
        /// library-document helpers unchanged.
        /// </summary>
        public HistoryType GetHistoryType(string _HistoryResult)
        {
            return actfwk.Histories.GetHistoryType(_HistoryResult);
        }

        /// <summary>
        /// Names are compared case-insensitively by lowering both sides, and the first match in the
        /// framework's order wins. Null is returned when nothing matches. A null _Result throws
        /// NullReferenceException as soon as one type is compared.
        /// </summary>
        public HistoryType GetHistoryType(ActivityType _ActivityType, string _Result)
        {
            HistoryType histType = null;

            HistoryType[] histTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true, false);

            foreach (HistoryType _HistoryType in histTypes)
            {
                if (_HistoryType.Name.ToLower() == _Result.ToLower())
                {
                    histType = _HistoryType;
                    break;
                }
            }

            return histType;
        }

        /// <summary>
        /// 
        /// There should be only 1 default history type per 
        /// activity type.
        /// 
        /// </summary>
        public HistoryType GetDefaultHistoryType(StandardActivityType _StandardType)
        {
            // Resolves the standard type to an ActivityType and defers to the overload below,
            // which returns null if that resolution yields null.
            return GetDefaultHistoryType(actfwk.Activities.GetActivityType(_StandardType));
        }

        /// <summary>
        /// 
        /// There should be only 1 default history type per 
        /// activity type.
        /// 
        /// </summary>
        public HistoryType GetDefaultHistoryType(ActivityType _ActivityType)
        {
            HistoryType hType = null;

            // Returns the first history type flagged IsDefault, or null when the activity type is
            // null or none is flagged; if several are flagged, the earliest in the returned array
            // wins.
            if (_ActivityType != null)
            {
                HistoryType[] histTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true);

                for (int i = 0; i < histTypes.Length; i++)
                {
                    HistoryType history = histTypes[i];
                    
                    if (history.IsDefault)
                    {
                        hType = history;
                        break;
                    }
                }
            }
            else
            {
                hType = null;
            }

            return hType;
        }

        /// <summary>
        /// Same scan as GetDefaultHistoryType, but it selects the first type whose ClearType is
        /// Close; null when none qualifies or _ActivityType is null.
        /// </summary>
        public HistoryType GetCompletedHistoryType(ActivityType _ActivityType)
        {
            HistoryType hType = null;

            if (_ActivityType != null)
            {
                HistoryType[] histTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true);

                for (int i = 0; i < histTypes.Length; i++)
                {
                    HistoryType history = histTypes[i];

                    if (history.ClearType == HistoryClearType.Close)
                    {
                        hType = history;
                        break;
                    }
                }
            }

            return hType;
        }

        /// <summary>
        /// Mirrors GetCompletedHistoryType, selecting the first type whose ClearType is Incomplete
        /// instead of Close.
        /// </summary>
        public HistoryType GetNotCompletedHistoryType(ActivityType _ActivityType)
        {
            HistoryType hType = null;

            if (_ActivityType != null)
            {
                HistoryType[] histTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true);

                for (int i = 0; i < histTypes.Length; i++)
                {
                    HistoryType history = histTypes[i];

                    if (history.ClearType == HistoryClearType.Incomplete)
                    {
                        hType = history;
                        break;
                    }
                }
            }

            return hType;
        }

        #region " Library Documents "

        /// <summary>
        /// Scans the contact's library-document histories newest first and returns the first one
        /// with an attachment whose display name matches _Filename. Returns null when nothing
        /// matches or the contact has none.
        /// </summary>
        public History GetLibraryDocument(Contact _Contact, string _Filename, bool endsWith = false, bool contains = false)
        {
            HistoryList histories = GetContactHistories(_Contact, new List<HistoryType>() { GetHistoryType("Library Document") });

            if (histories != null && histories.Count > 0)
            {
                // Only the name part is compared in the endsWith and exact modes, so a full path
                // in _Filename still matches a display name such as plan.pdf.
                string filename = Path.GetFileName(_Filename);

                foreach (History history in histories)
                {
                    if (history.HasAttachment)
                    {
                        if (!string.IsNullOrWhiteSpace(history.AttachmentDisplayName))
                        {
                            // This test is case-insensitive and needs the display name to contain
                            // the base name and end with the extension. For report.pdf, a display
                            // name of Q1 Report v2.PDF lowers to q1 report v2.pdf, contains report
                            // and ends with .pdf, so it matches. When it fails, the endsWith or
                            // exact test below is still tried on the same history.
                            if (contains)
                            {
                                string searchFile = Path.GetFileNameWithoutExtension(_Filename).ToLower();
                                string ext = Path.GetExtension(_Filename).ToLower();

                                string actualDisplayName = history.AttachmentDisplayName.ToLower();

                                if (actualDisplayName.Contains(searchFile))
                                {
                                    if (actualDisplayName.EndsWith(ext))
                                    {
                                        return history;
                                    }
                                }
                            }

                            // Unlike the contains test, the endsWith and exact comparisons are
                            // case-sensitive; endsWith lets a name with a prefix, such as copy of
                            // plan.pdf, match plan.pdf.
                            if (endsWith && history.AttachmentDisplayName.EndsWith(filename))
                            {
                                return history;
                            }

                            // With endsWith false, the name must equal the display name exactly;
                            // contains can be combined with either mode.
                            if (endsWith == false && filename == history.AttachmentDisplayName)
                            {
                                return history;
                            }
                        }
                    }
                }
            }

            return null;
        }

        public History GetLibraryDocument(Group _Group, string _Filename, bool endsWith = false, bool contains = false)
        {
            // Same matching rules as the contact overload, with the group's histories queried at
            // the History aggregation level.
            HistoryList histories = GetGroupHistories(_Group, AggregationType.History, new List<HistoryType>() { GetHistoryType("Library Document") });

            if (histories != null && histories.Count > 0)
            {
                string filename = Path.GetFileName(_Filename);

                foreach (History history in histories)
                {
                    if (history.HasAttachment)
                    {
                        if (!string.IsNullOrWhiteSpace(history.AttachmentDisplayName))
                        {
                            if (contains)
                            {
                                string searchFile = Path.GetFileNameWithoutExtension(_Filename).ToLower();
                                string ext = Path.GetExtension(_Filename).ToLower();

                                string actualDisplayName = history.AttachmentDisplayName.ToLower();

                                if (actualDisplayName.Contains(searchFile))
                                {
                                    if (actualDisplayName.EndsWith(ext))
                                    {
                                        return history;
                                    }
                                }
                            }

                            if (endsWith && history.AttachmentDisplayName.EndsWith(filename))
                            {
                                return history;
                            }

                            if (endsWith == false && filename == history.AttachmentDisplayName)
                            {
                                return history;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the other two overloads, this compares AttachmentFileName rather than the display
        /// name, with _Filename exactly as given: case-sensitive and without stripping the
        /// directory.
        /// </summary>
        public History GetLibraryDocument(Opportunity _Opportunity, string _Filename, AggregationType _AggregationType = AggregationType.History)
        {
            HistoryList histories =  GetOpportunityHistories(_Opportunity, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });

            if (histories != null && histories.Count > 0)
            {
                foreach (History history in histories)
                {
                    if (history.HasAttachment)
                    {
                        if (history.AttachmentFileName == _Filename)
                        {
                            return history;
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        #region " Library Documents Historoes "

        public HistoryList GetLibraryDocuments(Contact _Contact)
        {
            return GetContactHistories(_Contact, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        /// <summary>
        /// The type list always holds one entry, so the null return that GetCompanyHistories and
        /// GetGroupHistories give for missing types is not reached from these overloads.
        /// </summary>
        public HistoryList GetLibraryDocuments(Company _Group, AggregationType _AggregationType = AggregationType.History)
        {
            return GetCompanyHistories(_Group, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        public HistoryList GetLibraryDocuments(Group _Group, AggregationType _AggregationType = AggregationType.History)
        {
            return GetGroupHistories(_Group, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        public HistoryList GetLibraryDocuments(Opportunity _Opportunity, AggregationType _AggregationType = AggregationType.History)
        {
            return GetOpportunityHistories(_Opportunity, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        #endregion

        #region " New Library Documents Historoes "

        /// <summary>
        /// Links the document to whichever of the four records are non-null, each wrapped in its
        /// own single-item list; a null record leaves that link empty.
        /// </summary>
        public History NewLibraryDocument(Contact _Contact, Company _Company, Group _Group, Opportunity _Opportunity, 
                                                string _AttachmentFilename, bool _AttachAsShortcut, bool _DeleteFileAfterwards = false, string regarding = "")
        {
            // The start is now with a zero duration, so start and end coincide; details are empty
            // and the entry is never private.
            History hist = NewHistory(GetHistoryType("Library Document"), DateTime.Now, 0, 
                                            regarding, string.Empty, false, _AttachmentFilename, _AttachAsShortcut, 
                                            _Contact == null ? null : actfwk.Contacts.GetContactAsContactList(_Contact), 
                                            _Company == null ? null : actfwk.Companies.GetCompanyAsCompanyList(_Company), 
                                            _Group == null ? null : actfwk.Groups.GetGroupAsGroupList(_Group), 
                                            _Opportunity == null ? null : actfwk.Opportunities.GetOpportunityAsOpportunityList(_Opportunity));

            // The source file is deleted only after the history exists, and only for non-shortcut
            // attachments. Any exception from File.Delete is swallowed, so a file that cannot be
            // removed stays on disk and the history is still returned. If NewHistory throws,
            // nothing is deleted.
            if (!_AttachAsShortcut && _DeleteFileAfterwards)
            {
                try
                {
                    File.Delete(_AttachmentFilename);
                }
                catch { }
            }

            return hist;
        }

        /// <summary>
        /// The runtime type of entity decides which list receives it; an entity of none of the four
        /// types gets a history with no links. A null entity returns null and skips the deletion.
        /// </summary>
        public History NewLibraryDocument(Act.Framework.MutableEntities.MutableEntity entity, string attachmentFilename, bool attachAsShortcut = false, bool deleteFileAfterAttaching = false)
        {
            History hist;

            if (entity != null)
            {
                hist = NewHistory(GetHistoryType("Library Document"), DateTime.Now, 0, 
                                        string.Empty, string.Empty, false, attachmentFilename, attachAsShortcut, 
                                        entity is Contact ? actfwk.Contacts.GetContactAsContactList(entity as Contact) : null, 
                                        entity is Company ? actfwk.Companies.GetCompanyAsCompanyList(entity as Company) : null, 
                                        entity is Group ? actfwk.Groups.GetGroupAsGroupList(entity as Group) : null, 
                                        entity is Opportunity ? actfwk.Opportunities.GetOpportunityAsOpportunityList(entity as Opportunity) : null);
            }
            else
            {
                hist = null;
            }

            if (entity != null && !attachAsShortcut && deleteFileAfterAttaching)
            {
                try
                {
                    File.Delete(attachmentFilename);
                }
                catch { }
            }

            return hist;
        }

        public History NewLibraryDocument(Act.Framework.MutableEntities.MutableEntityList entities, string attachmentFilename, bool attachAsShortcut = false, bool deleteFileAfterAttaching = false)
        {
            if (entities == null)
            {
                return null;
            }

            // The list is passed on under its own type, and a list of any other type yields a
            // history with no links; the regarding text is always empty here.
            History hist = NewHistory(GetHistoryType("Library Document"), DateTime.Now, 0,
                                        string.Empty, string.Empty, false, attachmentFilename, attachAsShortcut,
                                        entities is ContactList ? entities as ContactList : null,
                                        entities is CompanyList ? entities as CompanyList : null,
                                        entities is GroupList ? entities as GroupList : null,
                                        entities is OpportunityList ? entities as OpportunityList : null);

            if (!attachAsShortcut && deleteFileAfterAttaching)
            {
                try
                {
                    File.Delete(attachmentFilename);
                }
                catch { }
            }

            return hist;
        }

        #endregion

        /// <summary>
        /// This function will return a standard field as string for the given history.
        /// </summary>
        public string GetField_String(History history, string fieldName)
        {
            // Names that are not recognised, including ones without the leading colon or in a
            // different letter case, fall to the default and return an empty string.
            string result = string.Empty;

            switch (fieldName)
            {
                case ":Regarding":
                    {
                        result = history.Regarding;
                        break;
                    }

                case ":Details":
                    {
                        result = history.Details;
                        break;
                    }

                // :Activity gives the history type's own name, while :ActivityType gives the name
                // of the activity type it belongs to.
                case ":Activity":
                    {
                        result = history.HistoryType.Name;
                        break;
                    }

                case ":ActivityType":
                    {
                        result = history.HistoryType.ActivityTypeName;
                        break;
                    }

                case ":ManageUserName":
                    {
                        result = history.ManageUserName;
                        break;
                    }

                case ":CreateShortDate":
                    {
                        // Date and time fields use the current culture's short formats, so the
                        // same history can produce different text on different machines.
                        result = history.CreateDate.ToShortDateString();

                        break;
                    }

                case ":EditShortDate":
                    {
                        result = history.EditDate.ToShortDateString();
                        break;
                    }

                case ":StartDate":
                    {
                        // :StartDate and :StartTime read the same StartTime value, split into date
                        // and time text; :EndDate and :EndTime do the same with EndTime.
                        result = history.StartTime.ToShortDateString();
                        break;
                    }

                case ":StartTime":
                    {
                        result = history.StartTime.ToShortTimeString();
                        break;
                    }

                case ":EndTime":
                    {
                        result = history.EndTime.ToShortTimeString();
                        break;
                    }

                case ":EndDate":
                    {
                        result = history.EndTime.ToShortDateString();
                        break;
                    }

                case ":Duration":
                    {
                        // Duration is returned as the history provides it, without any formatting
                        // applied here.
                        result = history.Duration;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            return result;
        }

    }
}
