/*
 * Holds merge settings read from an XML file, mostly as strings, and turns them into a
 * MergePreset. load builds an instance with XmlSerializer, which runs the parameterless
 * constructor first, so the activity defaults set there stay in place for any element the file
 * leaves out. ToOneClickMergePreset copies text fields straight across, passes flag fields through
 * Converters.StringToBoolean, and splits the semicolon-separated To and CC field lists into lists.
 * Because load can return null, callers check its result before converting.
 */
using System.Collections.Generic;
using IxviVex.OneClickMerge;

namespace IxviVex.OneClickMerge
{
    public class QUOTES4ACT
    {
        /// <summary>
        /// Builds a new MergePreset on each call and only reads this object's properties, so
        /// calling it more than once gives presets with the same settings.
        /// </summary>
        public MergePreset ToOneClickMergePreset()
        {
            // Property names do not match one to one: ACTIVITY_STARTSIN feeds ActivityOffset,
            // SHOW_FORM feeds promptBeforeMerge, and COMBINE_SELECTED feeds both singleAttachment
            // and singleDocument, so one setting controls combining for documents and attachments
            // alike.
            MergePreset result = new MergePreset
            {
                AdditionalAttachments = this.AdditionalAttachments,
                attachmentTemplate = ATTACHMENT_TEMPLATE,
                addToDocumentLibrary = Converters.StringToBoolean(RecordEmailHistory),
                attachSelectedDocuments = Converters.StringToBoolean(ATTACH_SELECTED),
                bcc = EMAIL_BCC,
                documentTemplate = DOC_TEMPLATE,
                emailSubject = EMAIL_SUBJECT,
                emailTemplate = EMAIL_TEMPLATE,
                mergeLookup = Converters.StringToBoolean(CURRENT_LOOKUP),
                mergeRecord = Converters.StringToBoolean(CURRENT_RECORD),
                mergeSelection = Converters.StringToBoolean(CURRENT_SELECTION),
                mergeToDocument = Converters.StringToBoolean(MERGE_DOCUMENT),
                mergeToEmail = Converters.StringToBoolean(MERGE_EMAIL),
                openDocuments = Converters.StringToBoolean(OPEN_DOCUMENTS),
                pdfAttachment = Converters.StringToBoolean(ATTACH_PDF),
                pdfDocument = Converters.StringToBoolean(MERGE_PDF),
                promptBeforeMerge = Converters.StringToBoolean(SHOW_FORM),
                saveAsFilenameTemplate = FILENAME_TEMPLATE,
                SendImmediately = Converters.StringToBoolean(SEND_IMMEDIATELY),
                singleAttachment = Converters.StringToBoolean(COMBINE_SELECTED),
                singleDocument = Converters.StringToBoolean(COMBINE_SELECTED),
                taxRate = TAX_RATE,
                taxType = TAX_TYPE,
                wordAttachment = Converters.StringToBoolean(ATTACH_WORD),
                wordDocument = Converters.StringToBoolean(MERGE_WORD),

                ActivityAlarm = ACTIVITY_ALARM,
                ActivityDuration = ACTIVITY_DURATION,
                ActivityLocation = ACTIVITY_LOCATION,
                ActivityOffset = ACTIVITY_STARTSIN,
                ActivityPriority = ACTIVITY_PRIORITY,
                ActivityRegarding = ACTIVITY_REGARDING,
                ActivityScheduledFor = ACTIVITY_SCHEDULEDFOR,
                ActivityType = ACTIVITY_TYPE,
                ScheduleActivity = Converters.StringToBoolean(ACTIVITY)
            };

            // Blank or whitespace-only CC_FIELDS leaves CCEmailFields as MergePreset sets it,
            // since no list is assigned here.
            if(!string.IsNullOrWhiteSpace(CC_FIELDS))
            {
                result.CCEmailFields = new List<string>();
                // Splitting on ';' with RemoveEmptyEntries drops empty pieces but does not trim,
                // so "Email;; Home" yields "Email" and " Home".
                result.CCEmailFields.AddRange(CC_FIELDS.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));
            }

            // To fields follow the same rule as CC fields: blank input assigns nothing, and other
            // input is split on ';' with empty pieces dropped.
            if(!string.IsNullOrWhiteSpace(TO_FIELDS))
            {
                result.ToEmailFields = new List<string>();
                result.ToEmailFields.AddRange(TO_FIELDS.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));
            }

            return result;
        }

        #region Properties
        public string ATTACH_PDF { get; set; }
        public string ATTACH_WORD { get; set; }
        public string ATTACH_DOCUMENT { get; set; }
        public string CC_FIELDS { get; set; }
        public string TO_FIELDS { get; set; }
        public string DOC_TEMPLATE { get; set; }
        public string ATTACHMENT_TEMPLATE { get; set; }
        public string EMAIL_TEMPLATE { get; set; }
        public string EMAIL_SUBJECT { get; set; }
        public string COMPANY_SUBJECT { get; set; }
        public string CONTACT_SUBJECT { get; set; }
        public string GROUP_SUBJECT { get; set; }
        public string OPP_SUBJECT { get; set; }
        public string HISTORY_TYPE { get; set; }
        public string FILENAME_TEMPLATE { get; set; }
        public string COMPANY_FILENAME { get; set; }
        public string CONTACT_FILENAME { get; set; }
        public string GROUP_FILENAME { get; set; }
        public string OPPORTUNITY_FILENAME { get; set; }
        public string MERGE_DOCUMENT { get; set; }
        public string MERGE_EMAIL { get; set; }
        public string MERGE_RELATEDCONTACTS { get; set; }
        public string MERGE_PDF { get; set; }
        public string MERGE_WORD { get; set; }
        public string OPEN_DOCUMENTS { get; set; }
        public string SEND_IMMEDIATELY { get; set; }
        /// <summary>
        /// TAX_RATE is the only decimal here, so non-numeric text in its element makes Deserialize
        /// throw and load return null; a missing element leaves it at 0.
        /// </summary>
        public decimal TAX_RATE { get; set; }
        public string TAX_TYPE { get; set; }
        public string CURRENT_LOOKUP { get; set; }
        public string CURRENT_RECORD { get; set; }
        public string CURRENT_SELECTION { get; set; }
        public string DISPLAY_HIDDEN { get; set; }
        public string DOCUMENT_PASSWORD { get; set; }
        public string ATTACH_SELECTED { get; set; }
        public string COMBINE_SELECTED { get; set; }
        public string SHOW_FORM { get; set; }
        public string EMAIL_INCLUDEBCC { get; set; }
        public string EMAIL_BCC { get; set; }
        public string RecordEmailHistory { get; set; }
        public List<string> AdditionalAttachments { get; set; }
        public string ACTIVITY { get; set; }
        public string ACTIVITY_TYPE { get; set; }
        public string ACTIVITY_REGARDING { get; set; }
        public string ACTIVITY_STARTSIN { get; set; }
        public string ACTIVITY_DURATION { get; set; }
        public string ACTIVITY_ALARM { get; set; }
        public string ACTIVITY_PRIORITY { get; set; }
        public string ACTIVITY_LOCATION { get; set; }
        public string ACTIVITY_SCHEDULEDFOR { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// XmlSerializer calls this public parameterless constructor before reading elements, so
        /// these values act as defaults only for elements the file lacks; an element that is
        /// present, even an empty one, replaces its default.
        /// </summary>
        public QUOTES4ACT()
        {
            ACTIVITY = "no";
            ACTIVITY_TYPE = "activity";
            ACTIVITY_STARTSIN = "0";
            ACTIVITY_DURATION = "";
            ACTIVITY_ALARM = "";
            ACTIVITY_PRIORITY = "normal";
        }
        #endregion

        #region Static
        /// <summary>
        /// Loads the file at the designated file path
        /// </summary>
        /// <param name="filename">The file that contains the act data</param>
        public static QUOTES4ACT load(string filename)
        {
            try
            {
                // A missing file, or a null or malformed path, makes File.Exists return false, and
                // load returns null without writing any message.
                if(System.IO.File.Exists(filename))
                {
                    // By default the serializer expects a root element named QUOTES4ACT with child
                    // elements named after the public properties.
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(QUOTES4ACT));
                    // The file is opened read-only, and the using block closes the stream even
                    // when Deserialize throws.
                    using(System.IO.Stream reader = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        return (QUOTES4ACT)serializer.Deserialize(reader);
                }

            }
            catch (System.Exception ex)
            {
                // Any exception, such as a locked file or malformed XML, is written to standard
                // error with the file name and message, and control falls through to return null.
                System.Console.Error.WriteLine(string.Concat("Invalid file format for QUOTES4ACT file: ", filename, " [", ex.Message));
            }

            // The same null result covers a missing file and a failed read, so callers cannot tell
            // the two apart from the return value.
            return null;
        }
        #endregion

    }
}
