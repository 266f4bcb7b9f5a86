using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Act;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Opportunities;

namespace IxviVex
{
    public class TextMerge
    {
        private ActLibrary ac;

        char fieldSeparator, openBracket, closeBracket;

        //// Properties
        public char FieldSeparator { get { return fieldSeparator; } set { fieldSeparator = value; } }
        public char OpenBracket { get { return openBracket; } set { openBracket = value; } }
        public char CloseBracket { get { return closeBracket; } set { closeBracket = value; } }

        public TextMerge(ActLibrary actLibrary)
        {
            ac = actLibrary;
            FieldSeparator = '.';
            UseSquareBrackets();
        }

        /// <summary>
        /// configures merge codes inside curly brackets
        /// </summary>
        public void UseCurlyBrackets()
        {
            // The brackets are read on every character while merging, so they must be set before
            // MergeText runs. The two characters must differ from each other and from
            // FieldSeparator.
            OpenBracket = '{';
            CloseBracket = '}';
        }

        /// <summary>
        /// configures merge codes  inside square brackets
        /// </summary>
        public void UseSquareBrackets()
        {
            OpenBracket = '[';
            CloseBracket = ']';
        }

        /// <summary>
        /// extracts the formatting string and the uppcase/lowercase flags from a merge item
        /// </summary>
        /// <param name="fieldNameAndFormatting">it not only contains the formatting string but also the colon and the
        /// "WithUpperCase:" or "WithLowerCase:" keywords</param>
        /// <param name="formatting">receives the formatting code after the colon, or null</param>
        /// <param name="toUpper">signals if the value has to be forced to UPPER CASE</param>
        /// <param name="toLower">signals if the value has to be forced to lower case</param>
        /// <returns>extracts the formatting string and the uppcase/lowercase flags from a merge item</returns>
        private string ExtractFormatting(string fieldNameAndFormatting, out string formatting, out bool toUpper, out bool toLower)
        {
            string fieldNameOnly;

            formatting = null;
            toUpper = false;
            toLower = false;

            // Without a colon, the whole text is the field name, formatting stays null and no case
            // change applies.
            if (! string.IsNullOrEmpty(fieldNameAndFormatting) && fieldNameAndFormatting.Contains(":"))
            {
                string[] parts = fieldNameAndFormatting.Split(new char[] { ':' });

                fieldNameOnly = parts[0];
                string fmtOrKeyword = parts[1];

                // The case keywords are matched exactly. Any other text after the colon is passed
                // on as a format string.
                switch (fmtOrKeyword)
                {
                    case "WithUpperCase":
                    case "WithUpperCase:":
                    case "UPPERCASE": toUpper = true; break;

                    case "WithLowerCase":
                    case "WithLowerCase:":
                    case "lowercase": toLower = true; break;

                    default: formatting = fmtOrKeyword; break;
                }
            }
            else
                fieldNameOnly = fieldNameAndFormatting;

            return fieldNameOnly;
        }

        #region --- Merging ---

        public string ReadTemplate(string filename)
        {
            string templateText;

            // A missing file yields an empty template, so merging it returns an empty string and
            // no exception is raised.
            if (File.Exists(filename))
                templateText = File.ReadAllText(filename);
            else
                templateText = string.Empty;

            return templateText;
        }

        /// <summary>
        /// Fuses a template stored in a file along with records from a database.
        /// Any of the record parameter can be null if not required for the template.
        /// The template's merge tags that don't correspond to a not-null parameter
        /// are left out.<para>
        /// Two merge tags exists to get data from the owner of a record. You specify
        /// the owner via MyRecord which normally is the current user. The tags are:<para>
        /// 1. <empty>MyRecordOrOwner<empty> - merge data from given record's owner record</para>
        /// 2. <empty>RecordManager<empty> - merge data from either the Contact, Company,
        /// or Group's manager, using normal rules to decide what manager record exists</para>
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="contact"></param>
        /// <param name="company"></param>
        /// <param name="group"></param>
        /// <param name="opportunity"></param>
        /// <param name="activity"></param>
        /// <param name="history"></param>
        /// <param name="myRecord"></param>
        /// <returns></returns>
        public string MergeFromFile(string filename,
                                    Contact contact = null,
                                    Company company = null,
                                    Group group = null,
                                    Opportunity opportunity = null,
                                    Activity activity = null,
                                    History history = null,
                                    Contact myRecord = null)
        {
            string template = ReadTemplate(filename);
            return MergeText(template, contact, company, group, opportunity, activity, history, myRecord);
        }

        /// <summary>
        /// Fuses a templateText with records from a database.
        /// Any of the record parameters can be null if not required for the templateText.
        /// The templateText's merge tags that don't correspond to a not-null parameter
        /// are left out.<para>
        /// Two merge tags exists to get data from the owner of a record. You specify
        /// the owner via MyRecord which normally is the current user. The tags are:</para><para>
        /// 1. MyRecordOrOwner - merge data from given record's owner record</para><para>
        /// 2. RecordManager - merge data from either the Contact, Company,
        /// or Group's manager, using normal rules to decide what manager record exists</para>
        /// </summary>
        /// <param name="templateText"></param>
        /// <param name="contact"></param>
        /// <param name="company"></param>
        /// <param name="group"></param>
        /// <param name="opportunity"></param>
        /// <param name="activity"></param>
        /// <param name="history"></param>
        /// <param name="myRecord"></param>
        /// <param name="rmContact"></param>
        /// <param name="myTimezone"></param>
        /// <returns></returns>
        public string MergeText(string templateText,
                                 Contact contact = null,
                                 Company company = null,
                                 Group group = null,
                                 Opportunity opportunity = null,
                                 Activity activity = null,
                                 History history = null,
                                 Contact myRecord = null,
                                 Contact rmContact = null,
                                 TimeZoneInfo myTimezone = null)
        {
            // Merged output is built here; text outside tags is copied unchanged, and tag text is
            // collected separately until its close bracket.
            StringBuilder final = new StringBuilder();
            bool inCode = false;
            StringBuilder tagText = new StringBuilder();

            // When no owner record is passed, the current user's own record stands in, so "my"
            // tags always have a source unless that lookup returns null.
            if (myRecord == null)
                myRecord = ac.Users.GetMyRecord(null);

            // The record manager comes from the first non-null record in this order: contact,
            // company, group, opportunity, activity. An activity supplies its organizer instead of
            // a record manager. History never supplies one.
            if (rmContact == null)
            {
                if (contact != null)
                    rmContact = ac.Users.GetMyRecord(ac.Users.getUser(contact.RecordManagerID));
                else if (company != null)
                    rmContact = ac.Users.GetMyRecord(ac.Users.getUser(company.RecordManagerID));
                else if (group != null)
                    rmContact = ac.Users.GetMyRecord(ac.Users.getUser(group.RecordManagerID));
                else if (opportunity != null)
                    rmContact = ac.Users.GetMyRecord(ac.Users.getUser(opportunity.RecordManagerID));
                else if (activity != null)
                    rmContact = ac.Users.GetMyRecord(ac.Users.getUser(activity.OrganizeUserId));
            }

            char[] template = templateText.ToCharArray();

            for (int i = 0; i < template.Length; ++i)
            {
                char c = template[i];
                bool startCode = c == OpenBracket;
                bool endCode = c == CloseBracket;
                string fieldValue = null;

                // An open bracket inside a tag does not clear the text already collected, so
                // "[a[b]" is treated as the single tag "ab".
                if (startCode)
                {
                    inCode = true;
                }
                else if (endCode)
                {
                    // A close bracket with no collected text, whether a stray one or the end of
                    // "[]", writes nothing to the output.
                    if (tagText.Length > 0)
                    {
                        // The limit of 2 keeps any later separators in the field part. With '.' as
                        // separator, "Contact.Birthday:MM/dd" gives "Contact" and
                        // "Birthday:MM/dd".
                        string[] fieldPartsArr = tagText.ToString().Split(new char[] { FieldSeparator }, 2);
                        string fieldName;
                        string formatting;
                        bool toUpper = false, toLower = false;

                        // Both halves must hold non-blank text. Anything else, including a tag
                        // with no separator, goes to the date and time keywords below.
                        if (fieldPartsArr.Length == 2 && !string.IsNullOrWhiteSpace(fieldPartsArr[0])
                            && !string.IsNullOrWhiteSpace(fieldPartsArr[1]))
                        {
                            //  record type is compared in lower case
                            string recordType = fieldPartsArr[0].ToLower();
                            // Returns the bare field name. For "Birthday:MM/dd" the name is
                            // "Birthday" and the formatting is "MM/dd". Only the text between the
                            // first and second colon becomes the formatting or keyword.
                            fieldName = ExtractFormatting(fieldPartsArr[1], out formatting, out toUpper, out toLower);

                            // A trailing '#' replaces any formatting with an empty string instead
                            // of null, and the '#' is removed from the field name.
                            if (fieldName.EndsWith("#"))
                            {
                                formatting = "";
                                fieldName = fieldName.TrimEnd(new char[] { '#' });
                            }

                            try
                            {
                                // A record type not listed here, or a null record for a listed
                                // type, leaves fieldValue null, so the tag is removed from the
                                // output.
                                switch (recordType)
                                {
                                    case "company":
                                        if (company != null)
                                            fieldValue = ac.Companies.getField_String(company, fieldName, formatting, "");
                                        break;

                                    case "contact":
                                        if (contact != null)
                                            fieldValue = ac.Contacts.getField_String(contact, fieldName, formatting, "");
                                        break;

                                    case "myrecordorowner":
                                    case "my":
                                        if (myRecord != null)
                                            fieldValue = ac.Contacts.getField_String(myRecord, fieldName, formatting, "");
                                        break;

                                    case "recordmanager":
                                    case "rm":
                                        if (rmContact != null)
                                            fieldValue = ac.Contacts.getField_String(rmContact, fieldName, formatting, "");
                                        break;

                                    case "opportunity":
                                        if (opportunity != null)
                                            fieldValue = ac.Opportunities.getField_String(opportunity, fieldName, formatting, "");
                                        break;

                                    case "activity":
                                        // Only activity fields use the time zone argument.
                                        if (activity != null)
                                            fieldValue = ac.Activities.GetField_String(activity, fieldName, myTimezone);
                                        break;

                                    case "history":
                                        if (history != null)
                                            fieldValue = ac.Histories.GetField_String(history, fieldName);
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(string.Format("Could not merge {0}:\r\n\r\n{1}", tagText, ex.Message));
                            }
                        }
                        else
                        {
                            #region --- Dates and Times ---
                            // Unlike record types, these keywords are matched case-sensitively.
                            // "Today" does not match and is echoed back.
                            switch (tagText.ToString())
                            {
                                case "today":
                                    // The date and time keywords append directly and never set
                                    // toUpper or toLower, so case keywords have no effect on them.
                                    final.Append(DateTime.Now.ToString("M/dd/yyyy"));
                                    break;

                                case "time":
                                    final.Append(DateTime.Now.ToString("h:mm tt").ToLower());
                                    break;

                                case "mytoday":
                                    // A numeric date has no letters, so ToUpper leaves this the
                                    // same as "today".
                                    final.Append(DateTime.Now.ToString("M/dd/yyyy").ToUpper());
                                    break;

                                case "date":
                                case "datetime":
                                case "now":
                                    final.Append(DateTime.Now.ToString("M/dd/yyyy h:mm:ss tt"));
                                    break;

                                case "timestamp":
                                    // Uses the current culture's default date and time format,
                                    // unlike the fixed patterns above.
                                    final.Append(DateTime.Now.ToString());
                                    break;

                                case "mytime":
                                case "mytimestamp":
                                    final.Append(DateTime.Now.ToString("d MMM yyyy h:mm tt"));
                                    break;

                                default:
                                    // An unrecognised tag is written back with the current
                                    // brackets, so literal bracketed text survives the merge. Its
                                    // inner spacing is kept.
                                    fieldValue = $"{ OpenBracket }{ tagText }{ CloseBracket }";
                                    break;
                            }
                            #endregion
                        }

                        // Values that are empty or only whitespace are dropped, together with
                        // their tag.
                        if (!string.IsNullOrWhiteSpace(fieldValue))
                        {
                            if (toUpper)
                                fieldValue = fieldValue.ToUpper();
                            else if (toLower)
                                fieldValue = fieldValue.ToLower();

                            final.Append(fieldValue);
                        }
                    }

                    // Collected tag text is reset on every close bracket, whether or not it
                    // produced output.
                    tagText = new StringBuilder();
                    inCode = false;
                }
                else
                {
                    // If the template ends inside an open tag, the characters collected after the
                    // open bracket are discarded.
                    if (inCode)
                        tagText.Append(c);
                    else
                        final.Append(c);
                }
            }

            return final.ToString();
        }

        /// <summary>
        /// Merge all the Contacts and other records associated with an Opportunity
        /// </summary>
        /// <param name="templateText"></param>
        /// <param name="opportunity"></param>
        /// <returns></returns>
        public string MergeText(string templateText,
                                Opportunity opportunity)
        {
            // Only the first linked contact, company and group are used. An empty or null list
            // passes null, and tags for that record type then produce no output.
            ContactList contacts = opportunity.GetContacts(null);
            CompanyList companies = opportunity.GetCompanies(null);
            GroupList groups = opportunity.GetGroups(null);

            Contact contact = contacts != null && contacts.Count > 0 ? contacts[0] : null;
            Company company = companies != null && companies.Count > 0 ? companies[0] : null;
            Group group = groups != null && groups.Count > 0 ? groups[0] : null;

            // The owner record and the record manager are looked up in MergeText. With a contact
            // linked, the record manager comes from the contact rather than from the opportunity.
            return MergeText(templateText, contact, company, group, opportunity);
        }

        #endregion
    }
}
