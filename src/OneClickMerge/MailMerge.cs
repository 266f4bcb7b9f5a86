/*
 * Runs a mail merge inside Act! from a saved or last-used merge preset. It either writes merged
 * Word documents, optionally as PDF, into the primary record's history, or builds Outlook emails
 * from an email template with an optional merged attachment. MergeDocument settles the preset and
 * optionally shows the MergeWizard. ScanForMergeFields then reads the template's field codes to
 * learn which linked record types matter, and turns the user's record choice into a list of
 * MergingRecords sets. ProgressForm runs a BackgroundWorker whose DoWork handler merges each set
 * through doMerge: tables first, then body, headers and footers, through MailMergeOpenXML. The
 * class also builds and removes Write-menu items for preset files under a Menu Items folder, and
 * those items call back into MergeDocument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Act.UI;

using IxviVex.OpenXML;

using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Opportunities;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;

using FieldCode = DocumentFormat.OpenXml.Wordprocessing.FieldCode;
using SimpleField = DocumentFormat.OpenXml.Wordprocessing.SimpleField;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;


namespace IxviVex.OneClickMerge
{    
    /*
     * class for managing, executing and wrapping up mailmerge
     * the merge is driven by a merge preset: either the one passed in, or the last used settings file
     * 
     * this class will prompt the user about the details of the mailmerge, then produce either:
     *      merged documents (optionally converted to pdf) attached to the primary record's history
     *      emails built from an email template, with an optional merged attachment
     * 
     * it also maintains the menu items that launch a merge from a saved preset
     */
    public class MailMerge
    {
        //View of Act!
        private ActUI m_actUI;
        /// <summary>
        /// Act! UI wrapper given to the constructor. Framework lookups, history attachments and
        /// menu creation all go through it.
        /// </summary>
        private ActUI actUI
        {
            get { return m_actUI; }
            set { m_actUI = value; }
        }

        //Actual OpenXML handling
        private MailMergeOpenXML m_mm;
        /// <summary>
        /// Built in the constructor from the same actUI. ExtractActField splits a field instruction
        /// into a record type and a field name, returning false when the text is not an Act! field.
        /// processFIELD yields the replacement value for one record set, returning false when it
        /// has none.
        /// </summary>
        private MailMergeOpenXML mm            //The actual code that does the merging
        {
            get { return m_mm; }
            set { m_mm = value; }
        }

        //base folder for menu templates
        private string m_menuBaseFolder;
        /// <summary>
        /// Optional root for the Menu Items and Converted Invalid Templates folders. When it is
        /// blank or whitespace, both folders are placed under the Act! template path instead.
        /// </summary>
        public string menuBaseFolder
        {
            get { return m_menuBaseFolder; }
            set { m_menuBaseFolder = value; }
        }

        /// <summary>
        /// Path of the per-database last-settings file, set by the constructor. It is static, so
        /// the most recently constructed instance decides it for all instances.
        /// </summary>
        public static string previousSettingsFilename = "";   //File name of previous settings

        /// <summary>
        /// Search pattern used when listing preset files for the menus. The constructor sets it to
        /// *.ocm, so it is null until a MailMerge has been constructed.
        /// </summary>
        public static string menuFileExtenstion;

        private int actfield_trim_index;
        private int customfield_trim_index;
        private string actfield_prefix;
        private string customfield_prefix;

        //Word instance used for pdf conversion
        private WordPIA word;

        /// <summary>
        /// Preset for the current merge. MergeDocument replaces it before each run, and the worker
        /// and ScanForMergeFields read it afterwards. A merge therefore uses the preset as the
        /// wizard left it, not the object first passed in.
        /// </summary>
        private MergePreset m_mergeSettings;      //Settings for this merge
        public MergePreset mergeSettings
        {
            get { return m_mergeSettings; }
            set { m_mergeSettings = value; }
        }


        /// <summary>
        /// Shared subject merger, rebuilt by every constructor. MergeEmailSubject uses it to fill
        /// record fields into the email subject after its fixed tokens are replaced.
        /// </summary>
        public static TextMerge textMerge;

        /// <summary>
        /// Turns the current Act! selection into a MergingRecords. It is used whenever no
        /// application state is passed in.
        /// </summary>
        private applicationState m_appState;
        public applicationState appState
        {
            get { return m_appState; }
            set { m_appState = value; }
        }

        /// <summary>
        /// URNs of each submenu and menu item created by addtemplatestomenu, kept so
        /// RemoveSettingsTemplateMenus can take them down. AddPresetsToMenus replaces this with a
        /// new list. RemoveSettingsTemplateMenus must therefore run before it, or the URNs of the
        /// old items are lost.
        /// </summary>
        private static List<string> presetURNs;
        /// <summary>
        /// Second URN list walked by RemoveSettingsTemplateMenus. AddPresetsToMenus resets it to an
        /// empty list.
        /// </summary>
        private static List<string> menus;

        /// <summary>
        /// Builds the helpers from the Act! UI and derives the settings file from the current
        /// database name. GetFileNameWithoutExtension drops both folder and extension, so a
        /// database named Sales.db gives Sales.ocm. That name is then resolved by
        /// ActLibrary.getAppDataFileName.
        /// </summary>
        public MailMerge(ActUI actUI)
        {
            this.actUI = actUI;
            mm = new MailMergeOpenXML(actUI);
            appState = new applicationState(actUI);
            textMerge = new TextMerge(actUI);
            menuFileExtenstion = "*.ocm";
            previousSettingsFilename = ActLibrary.getAppDataFileName(Path.GetFileNameWithoutExtension(actUI.actfwk.CurrentDatabase) + ".ocm");
        }

        /// <summary>
        /// Fills mergeSettings from the first source that exists. The order is the per-database
        /// .ocm file, then an older QUOTES4ACT settings file named after the database and converted
        /// with ToOneClickMergePreset, then a new default MergePreset.
        /// </summary>
        public void LoadPreviousSettings()
        {
            if (File.Exists(previousSettingsFilename))
            {
                mergeSettings = MergePreset.load(previousSettingsFilename);
                // The loaded preset's file name is cleared, so the preset no longer refers to the
                // last-settings file it was read from.
                mergeSettings.FileName = null;
            }
            else
            {
                string filename;
                QUOTES4ACT q4a = null;
                bool old_settings_loaded = false;

                //attempt to load relocated previous settings of this database, if they exist
                filename = ActLibrary.getAppDataFileName(string.Concat("", actUI.actfwk.CurrentDatabase, ""));

                // The older settings file is looked up by the current database name. A load that
                // returns null counts as not found and falls through to a default preset.
                if (File.Exists(filename))
                {
                    q4a = QUOTES4ACT.load(filename);

                    old_settings_loaded = q4a != null;
                }

                if (old_settings_loaded)
                    mergeSettings = q4a.ToOneClickMergePreset();
                else
                    mergeSettings = new MergePreset();
            }

        }

        /// <summary>
        /// Current Act! selection with no override. The menu preset editors use it to seed the
        /// wizard.
        /// </summary>
        public MergingRecords GetDefaultApplicationState()
        {
            return appState.GetApplicationState(null);
        }

        /// <summary>
        /// Entry point for a merge. The optional flags override the preset's output and record
        /// modes before any prompt. Within each pair the first one wins: document over email,
        /// record over lookup. A null preset loads the last used settings, and a null state reads
        /// the current Act! selection. The call blocks while the wizard and then the progress
        /// dialog are shown.
        /// </summary>
        public void MergeDocument(
            MergePreset loadPreset,
            MergingRecords applicationState = null,
            bool? forceToDocument = null,
            bool? forceToEmail = null,
            bool? forceToRecord = null,
            bool? forceToLookup = null
            )
        {
            List<MergingRecords> ocms;
            BackgroundWorker mergeWorker;
            ProgressForm progressForm;

            if (applicationState == null)
                applicationState = appState.GetApplicationState(null);

            if (loadPreset == null)
                LoadPreviousSettings();
            else
                mergeSettings = loadPreset;

            // Only an explicit true forces a mode. Null or false leaves the preset's own flags as
            // they are.
            if (forceToDocument == true)
            {
                mergeSettings.mergeToDocument = true;
                mergeSettings.mergeToEmail = false;
            }
            else if (forceToEmail == true)
            {
                mergeSettings.mergeToDocument = false;
                mergeSettings.mergeToEmail = true;
            }

            if (forceToRecord == true)
            {
                mergeSettings.mergeRecord = true;
                mergeSettings.mergeLookup = false;
            }
            else if (forceToLookup == true)
            {
                mergeSettings.mergeRecord = false;
                mergeSettings.mergeLookup = true;
            }

            // With prompting off, the preset goes straight to scanning. Otherwise the wizard may
            // change the preset and may end the merge.
            if (mergeSettings.promptBeforeMerge == false)
            {
            }
            else
            {
                // The wizard is a WPF window opened from the Windows Forms based Act! host. These
                // two interop calls let it share the Forms message loop, so keyboard input reaches
                // its controls.
                System.Windows.Forms.Integration.WindowsFormsHost.EnableWindowsFormsInterop();

                MergeWizard mergeWizard = new MergeWizard(mergeSettings, applicationState, this, false);
                System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(mergeWizard);

                bool? mergeResult = mergeWizard.ShowDialog();

                // Menus are rebuilt whenever the wizard saved new presets, even if the user then
                // cancels the merge, so the Write menu shows the new files at once. Old items are
                // removed before new ones are added.
                if (mergeWizard.newPresetsCreated)
                {
                    RemoveSettingsTemplateMenus();
                    AddPresetsToMenus();
                }

                // Only an explicit true from the dialog continues. False or null ends the call
                // with nothing produced. On true, the wizard's edited preset replaces the current
                // one.
                if (mergeResult != true)
                    return;
                else
                    mergeSettings = mergeWizard.mergeSettings;
            }

            mergeSettings.LocaliseTemplateNames();

            //this is how we determine the overall number of merges to be made
            ocms = ScanForMergeFields(mergeSettings, applicationState);

            // ScanForMergeFields returns null when a template could not be made usable or when the
            // user cancelled the count confirmation. Each of those cases shows this single
            // message. An empty list is not null: it still starts the worker, which then returns a
            // null result.
            if (ocms == null)
                System.Windows.MessageBox.Show(
                    "Fields were found in the merge document that may prevent this from working correctly.\r\nPlease check the Act! Log for details.",
                    "One Click Mail Merge", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Error
                    );
            else
            {
                Logging.WriteLine("Merging " + ocms?.Count + " record set" + ((ocms != null && ocms.Count != 1) ? "s" : ""));

                // Only DoWork is wired here. ProgressForm receives both the worker and the record
                // sets, and DoWork expects that list as its argument. Progress reports carry a
                // label string from GetProgressLabel.
                mergeWorker = new BackgroundWorker();
                mergeWorker.DoWork += MergeWorker_DoWork;

                progressForm = new ProgressForm(mergeWorker, ocms);
                progressForm.ShowDialog();
            }
        }

        /// <summary>
        /// Produces one output per record set and counts successes and errors, so a failed set
        /// never stops the rest. Document mode merges each set, optionally converts it to PDF and
        /// attaches it to the primary record's history. Email mode merges a body and an optional
        /// attachment and hands them to Outlook. The result is a summary string, or null when the
        /// list is null or empty.
        /// </summary>
        private void MergeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker;
            List<MergingRecords> mergingRecordsList;

            bool cancel;
            string retVal;
            int successCount;
            int errorCount;

            worker = sender as BackgroundWorker;
            mergingRecordsList = e.Argument as List<MergingRecords>;

            cancel = false;
            successCount = 0;
            errorCount = 0;

            if (mergingRecordsList == null || mergingRecordsList.Count == 0)
            {
                e.Result = null;

                return;
            }

            // Document mode is checked first, so when both output flags are set only documents are
            // produced.
            if (mergeSettings.mergeToDocument == true)
            {
                // A single Word instance serves every PDF conversion in this run and is closed
                // after the loop. ConvertToPDF relies on this field being set before it is called.
                if (mergeSettings.pdfDocument == true)
                    word = new WordPIA(false, true);

                foreach (MergingRecords ocm in mergingRecordsList)
                {
                    // Cancellation is checked only before each set, so a set already in progress
                    // always finishes.
                    if (worker.CancellationPending)
                    {
                        cancel = true;

                        break;
                    }
                    else
                        if (worker != null)
                            worker.ReportProgress(1, GetProgressLabel("Generating Merge", ocm.PrimaryEntity));

                    string filename = "";

                    try
                    {
                        ocm.tax_percent = mergeSettings.taxRate;
                        ocm.tax_type = mergeSettings.taxType;
                        // SetSaveAsFilename fixes the template and output name on the set. doMerge
                        // reads both and returns the same output name, which is why filename is
                        // assigned twice.
                        filename = ocm.SetSaveAsFilename(mergeSettings.documentTemplate, mergeSettings.saveAsFilenameTemplate);

                        filename = doMerge(ocm);

                        // With deleteWordFile true, the docx is removed after conversion and
                        // filename then names the PDF. Only the PDF reaches the history and the
                        // cleanup below.
                        if (mergeSettings.pdfDocument == true)
                            filename = ConvertToPDF(filename, true);

                        // The merged file becomes a library document on the primary record's
                        // history. Opening uses the history's AttachmentFileName rather than the
                        // temporary output, which the finally block may delete.
                        Act.Framework.Histories.History tmp_History = actUI.Histories.NewLibraryDocument(ocm.PrimaryEntity, filename, false, false);

                        if (mergeSettings.openDocuments == true)
                        {
                            try
                            {
                                // A failure to open the attachment is ignored, and the set still
                                // counts as a success.
                                Applications.OpenFile_WithDefaultApplication(tmp_History.AttachmentFileName);
                            }
                            catch { };
                        }

                        successCount++;
                    }
                    catch (Exception)
                    {
                        // Any failure in merging, converting or attaching counts as one error, and
                        // the loop moves on to the next set.
                        errorCount++;
                    }
                    finally
                    {
                        try
                        {
                            // The temporary output is deleted unless savedExternally is true on
                            // the set. Delete failures are ignored so that cleanup never changes
                            // the counts.
                            if (ocm.savedExternally != true
                                && !string.IsNullOrWhiteSpace(filename)
                                && File.Exists(filename))
                                File.Delete(filename);
                        }
                        catch { }
                    }
                }

                if (mergeSettings.pdfDocument == true)
                    word.Close(false, true);
            }
            else if (mergeSettings.mergeToEmail == true)
            {
                //email
                bool toDoc = !string.IsNullOrWhiteSpace(mergeSettings.attachmentTemplate)
                                && File.Exists(mergeSettings.attachmentTemplate);
                // A template counts only when its path is set and the file exists. If neither
                // template counts, each set still creates an email, with no body file and no
                // attachment.
                bool toEmail = !string.IsNullOrWhiteSpace(mergeSettings.emailTemplate)
                                && File.Exists(mergeSettings.emailTemplate);

                // Each set runs inside a while loop. A continue starts the same set again after a
                // template conversion, and the closing break ends it after one normal pass.
                foreach (MergingRecords ocm in mergingRecordsList)
                {
                    //a record is repeated after a template has been converted to a compatible format
                    while (true)
                    {
                        // This break only leaves the retry loop. The cancel check after the loop
                        // then leaves the outer loop.
                        if (worker.CancellationPending)
                        {
                            cancel = true;

                            break;
                        }
                        else
                            if (worker != null)
                                worker.ReportProgress(1, GetProgressLabel("Generating Merge", ocm.PrimaryEntity));

                        string tmpEmailAttachmentFilename = "";
                        string tmpEmailMaterFilename = "";

                        string[] attachToDocIDS = null;

                        //pre-merge before taking down company details
                        ocm.tax_percent = mergeSettings.taxRate;
                        // Tax settings go onto the set before either merge, because both the body
                        // and the attachment merge read from the same set.
                        ocm.tax_type = mergeSettings.taxType;

                        try
                        {
                            try
                            {
                                if (toEmail)
                                {
                                    // The body is named with a null save-as template. Its merged
                                    // file is read by Outlook as the message body and then
                                    // deleted.
                                    tmpEmailMaterFilename = ocm.SetSaveAsFilename(mergeSettings.emailTemplate, null);
                                    tmpEmailMaterFilename = doMerge(ocm);
                                }
                            }
                            catch (FileFormatException)
                            {
                                // VerifyTemplate is run through Task.Run and waited on with
                                // Result. If the user accepts conversion, continue restarts the
                                // same set, and the finally block still deletes any temporary
                                // files first. If the user declines, the whole merge stops as
                                // cancelled.
                                if (Task.Run(() => VerifyTemplate(mergeSettings.emailTemplate)).Result)
                                    continue;

                                errorCount++;
                                cancel = true;

                                break;
                            }
                            catch (Exception)
                            {
                                // Other failures of the body merge are counted, but the set
                                // carries on. The email may then be built without a body.
                                errorCount++;
                            }

                            try
                            {
                                if (toDoc)
                                {
                                    // SetSaveAsFilename is called again because one set drives
                                    // both merges, and doMerge reads whichever template was set
                                    // last. The attachment uses the preset's save-as template,
                                    // while the body used none.
                                    tmpEmailAttachmentFilename = ocm.SetSaveAsFilename(mergeSettings.attachmentTemplate, mergeSettings.saveAsFilenameTemplate);
                                    tmpEmailAttachmentFilename = doMerge(ocm);

                                    if (mergeSettings.pdfAttachment == true)
                                    {
                                        // For attachments, a new Word instance is created and
                                        // closed for each conversion, and the finally close runs
                                        // even when conversion throws. It is assigned to the
                                        // shared word field because ConvertToPDF reads that field.
                                        word = new WordPIA(false, true);
                                        try
                                        {
                                            tmpEmailAttachmentFilename = ConvertToPDF(tmpEmailAttachmentFilename, true);
                                        }
                                        finally
                                        {
                                            word.Close(false, true);
                                        }
                                    }

                                    // The merged attachment, as PDF or docx, is the only file
                                    // attached.
                                    attachToDocIDS = new string[] { tmpEmailAttachmentFilename };
                                }

                                string[] to,
                                         cc;

                                GetEmailAddresses(ocm, mergeSettings, out to, out cc);

                                // Only the To and CC arrays and the preset's BCC text are filled,
                                // and the name arrays are null. The merged body file becomes the
                                // message text, and sending happens only when the preset asks for
                                // it.
                                NewEmailMessage(
                                "",
                                to,
                                null,
                                "",
                                cc,
                                null,
                                mergeSettings.bcc,
                                null,
                                null,
                                MergeEmailSubject(mergeSettings.emailSubject, mergeSettings.emailTemplate, ocm, ""),
                                tmpEmailMaterFilename,
                                attachToDocIDS,
                                mergeSettings.SendImmediately == true);

                                // A set counts as one success once the message is created,
                                // whatever happened to its body merge.
                                successCount++;
                            }
                            catch (FileFormatException)
                            {
                                // Same retry rule as for the body. An accepted conversion restarts
                                // the whole set, including its body merge.
                                if (Task.Run(() => VerifyTemplate(mergeSettings.attachmentTemplate)).Result)
                                    continue;

                                errorCount++;
                                cancel = true;

                                break;
                            }
                            catch (Exception)
                            {
                                errorCount++;
                            }

                            // Reached after one pass with no retry, ending the while loop for this
                            // set.
                            break;
                        }
                        finally
                        {
                            try
                            {
                                // Both temporary files are deleted after the message is built, on
                                // every path out of the try, including a retry.
                                if (!string.IsNullOrWhiteSpace(tmpEmailMaterFilename) && File.Exists(tmpEmailMaterFilename))
                                    File.Delete(tmpEmailMaterFilename);

                                if (!string.IsNullOrWhiteSpace(tmpEmailAttachmentFilename) && File.Exists(tmpEmailAttachmentFilename))
                                    File.Delete(tmpEmailAttachmentFilename);
                            }
                            catch { }
                        }
                    }

                    // Cancellation stops the remaining sets, whether the user asked for it or a
                    // template conversion was declined.
                    if (cancel)
                        break;
                }
            }

            retVal = "";

            if (cancel)
                retVal = "Merge cancelled.\r\n";

            // Example: cancelled after 2 outputs from 5 sets with 1 error, the result reads "Merge
            // cancelled." on its first line, then "Completed merge, producing 2 documents from 5
            // record sets.", then "1 errors occurred during the merge." The plural s follows the
            // record-set count.
            retVal += string.Format(
                "Completed merge, producing {0} {2}{3} from {1} record sets.",
                successCount,
                mergingRecordsList.Count,
                mergeSettings.mergeToEmail == true ? "email" : "document",
                mergingRecordsList.Count == 1 ? "" : "s");

            if (errorCount > 0)
                retVal += string.Format("\r\n{0} errors occurred during the merge.", errorCount);

            e.Result = retVal;
        }

        /// <summary>
        /// Used in record mode. It builds a set for the primary record whose lists hold the records
        /// linked to it, ordered by name. The list of the primary's own type is left null.
        /// Companies and groups also get null group and company lists. An unrecognised primary type
        /// returns null.
        /// </summary>
        private MergingRecords GetLinkedSecondaryRecords(MergingRecords appState)
        {
            MergingRecords ocm;

            ocm = null;

            switch (appState.primaryRecordType)
            {
                case Entities.ENTITY_CONTACT:
                    ocm = new MergingRecords(appState.contact);

                    //populate with companies, groups and opportunities
                    ocm.companyList = actUI.actfwk.Companies.GetCompaniesByStaticContact(appState.contact, actUI.Companies.SortBy_CompanyName);
                    ocm.contactList = null;
                    ocm.groupList = actUI.actfwk.Groups.GetGroupsByStaticContact(appState.contact, actUI.Groups.SortBy_Name);
                    ocm.opportunityList = appState.contact.GetOpportunities(actUI.Opportunities.SortByField(Entities.FIELD_OPPORTUNITY_NAME), new Act.Framework.IFilterCriteria[0]);
                    break;
                case Entities.ENTITY_COMPANY:
                    ocm = new MergingRecords(appState.company);

                    //populate with contacts and opportunities
                    ocm.companyList = null;
                    ocm.contactList = appState.company.GetContacts(actUI.Contacts.SortBy_ContactName);
                    ocm.groupList = null;
                    ocm.opportunityList = appState.company.GetOpportunities(actUI.Opportunities.SortByField(Entities.FIELD_OPPORTUNITY_NAME), new Act.Framework.IFilterCriteria[0]);
                    break;
                case Entities.ENTITY_GROUP:
                    ocm = new MergingRecords(appState.group);

                    //populate with contacts and opportunities
                    ocm.companyList = null;
                    ocm.contactList = appState.group.GetContacts(actUI.Contacts.SortBy_ContactName);
                    ocm.groupList = null;
                    ocm.opportunityList = appState.group.GetOpportunities(actUI.Opportunities.SortByField(Entities.FIELD_OPPORTUNITY_NAME), new Act.Framework.IFilterCriteria[0]);
                    break;
                case Entities.ENTITY_OPPORTUNITY:
                    ocm = new MergingRecords(appState.opportunity);

                    //populate with companies, contacts and groups
                    ocm.companyList = appState.opportunity.GetCompanies(actUI.Companies.SortBy_CompanyName);
                    ocm.contactList = appState.opportunity.GetContacts(actUI.Contacts.SortBy_ContactName);
                    ocm.groupList = appState.opportunity.GetGroups(actUI.Groups.SortBy_Name);
                    ocm.opportunityList = null;
                    break;
            }

            return ocm;
        }

        /// <summary>
        /// Used in lookup mode. Only the list matching the primary type is copied from appState,
        /// and the other three lists are null. An unrecognised primary type returns null.
        /// </summary>
        private MergingRecords GetLinkedSecondaryRecords_ForList(MergingRecords appState)
        {
            MergingRecords ocm;

            ocm = null;

            switch (appState.primaryRecordType)
            {
                case Entities.ENTITY_CONTACT:
                    ocm = new MergingRecords(appState.contact);

                    //populate with the listed contacts
                    ocm.companyList = null;
                    ocm.contactList = appState.contactList;
                    ocm.groupList = null;
                    ocm.opportunityList = null;
                    break;

                case Entities.ENTITY_COMPANY:
                    ocm = new MergingRecords(appState.company);

                    //populate with the listed companies
                    ocm.companyList = appState.companyList;
                    ocm.contactList = null;
                    ocm.groupList = null;
                    ocm.opportunityList = null;
                    break;

                case Entities.ENTITY_GROUP:
                    ocm = new MergingRecords(appState.group);

                    //populate with the listed groups
                    ocm.companyList = null;
                    ocm.contactList = null;
                    ocm.groupList = appState.groupList;
                    ocm.opportunityList = null;
                    break;

                case Entities.ENTITY_OPPORTUNITY:
                    ocm = new MergingRecords(appState.opportunity);

                    //populate with the listed opportunities
                    ocm.companyList = null;
                    ocm.contactList = null;
                    ocm.groupList = null;
                    ocm.opportunityList = appState.opportunityList;
                    break;
            }

            return ocm;
        }

        /// <summary>
        /// Builds the progress text for one set, for example "Generating Merge for company: "
        /// followed by the company name. Contacts also get the company after " at company:". A
        /// primary of any other type gives an empty label.
        /// </summary>
        private string GetProgressLabel(string mergeType, MutableEntity primaryRecord)
        {
            string retVal;

            if (primaryRecord is Act.Framework.Contacts.Contact)
            {
                retVal = "" + mergeType
                            + " for contact: " + (((Act.Framework.Contacts.Contact)primaryRecord).FullName)
                            + " at company:" +  (((Act.Framework.Contacts.Contact)primaryRecord).Company);
            }
            else if (primaryRecord is Act.Framework.Companies.Company)
            {
                retVal = "" + mergeType
                            + " for company: " + (((Act.Framework.Companies.Company)primaryRecord).Name)
                            ;
            }
            else if (primaryRecord is Act.Framework.Groups.Group)
            {
                retVal = "" + mergeType
                            + " for group: " + (((Act.Framework.Groups.Group)primaryRecord).Name)
                            ;
            }
            else if (primaryRecord is Act.Framework.Opportunities.Opportunity)
            {
                retVal = "" + mergeType
                            + " for opportunity: " + (((Act.Framework.Opportunities.Opportunity)primaryRecord).Name)
                            ;
            }
            else
            {
                retVal = "";
            }

            return retVal;
        }

        /// <summary>
        /// Converts a merged document to PDF through the word field, which the caller must have
        /// created first. The PDF goes beside the source with only the extension changed, so
        /// Quote.docx becomes Quote.pdf. The PDF path is returned.
        /// </summary>
        private string ConvertToPDF(string wordFilename, bool deleteWordFile = false)
        {
            string pdfFilename;

            //asume wordFilename is just a .docx
            pdfFilename = Path.ChangeExtension(wordFilename, ".pdf");

            word.Open(wordFilename, false, false, true);

            // The document is closed before the source file is deleted. A failed delete is ignored
            // and still returns the PDF path.
            word.doc.SaveAs2(pdfFilename, Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatPDF);
            word.Close(false, false);

            if (deleteWordFile == true)
            {
                try
                {
                    File.Delete(wordFilename);
                }
                catch (Exception) { }
            }

            return pdfFilename;
        }

        /*
         * backs up the document, then saves it over itself in the Word XML template format using Word COM
         * if COM is not available (i.e. Word is not installed), this doesn't work!                           */
        public string ConvertToDocx(string filename)
        {
            WordPIA word = null;

            // The backup is taken before Word opens the file, so the original contents survive in
            // the backup folder when the file is overwritten below.
            BackupTemplate(filename);

            if (word == null)
                word = new WordPIA(filename, true, false, false);
            else
                word.Open(filename, false, false, false);

            // Saving to the same path replaces the contents in Word's XML template format while
            // keeping the name and extension. A caller that retries the same path then reads the
            // converted file.
            word.doc.SaveAs2(filename, Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXMLTemplate);

            word.Close(false, false);

            return filename;
        }

        /// <summary>
        /// Copies a template into the Converted Invalid Templates folder before conversion. The
        /// first backup keeps the plain file name. Later ones get a timestamp suffix so earlier
        /// backups are kept.
        /// </summary>
        private void BackupTemplate(string filename)
        {
            string backupFilename;

            backupFilename = Path.Combine(GetConversionBackupFolder(), Path.GetFileName(filename));

            if (!File.Exists(backupFilename))
            {
                File.Copy(filename, backupFilename);

                return;
            }

            // Example: when Quote.docx is already backed up, the next copy is named
            // Quote-ddMMyyyy-HHmmss.docx from the current time. File.Copy is called without
            // overwrite, so a second backup within the same second throws.
            backupFilename = string.Format("{0}\\{1}-{2:ddMMyyyy-HHmmss}{3}", Path.GetDirectoryName(backupFilename), Path.GetFileNameWithoutExtension(backupFilename), DateTime.Now, Path.GetExtension(backupFilename));

            File.Copy(filename, backupFilename);
        }

        /// <summary>
        /// Returns true when the file opens as a WordXML document, or when it failed to open but
        /// the user agreed to convert it. Returns false when the user cancels. It is used both
        /// before a scan and when a merge hits FileFormatException.
        /// </summary>
        public bool VerifyTemplate(string filename)
        {
            bool retVal;

            try
            {
                IxviVex.OpenXML.WordXML wordXML = new IxviVex.OpenXML.WordXML(filename, null);

                wordXML.Close();

                retVal = true;
            }
            catch (Exception)
            {
                if (System.Windows.MessageBox.Show("The file selected as the template file is not a compatible file format.\r\n\r\nIf you convert this file to the correct file type with Word, the merge can proceed, but it will overwrite the original file.\r\n\r\nInstead of doing this, let the program create a converted copy of the file for you.\r\n\r\nWould you like to proceed? Select OK to attempt to create a converted copy, or Cancel to exit.\r\n\r\n" + Path.GetFileName(filename),
                            "One Click Mail Merge",
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    // Conversion overwrites the file in place after backing it up, so callers that
                    // retry open the same path. An exception during conversion propagates to the
                    // caller.
                    ConvertToDocx(filename);

                    retVal = true;
                }
                else
                    retVal = false;
            }

            return retVal;
        }

        /*
         * obtain file(s) as per user's selections, determining merge fields from this template, then add to MergingRecords
         */
        private List<MergingRecords> ScanForMergeFields(MergePreset preset, MergingRecords appState)

        {
            List<MergingRecords> ocms;
            List<MergingRecords> scanned;

            ocms = new List<MergingRecords>();
            scanned = new List<MergingRecords>();

            StringBuilder errorMessage;

            errorMessage = new StringBuilder();

            // Email mode reports every missing template in one exception, which is thrown to the
            // caller. Only one template is scanned, the email template when set and otherwise the
            // attachment template, so the record sets come from that file's fields alone.
            if (preset.mergeToEmail == true)
            {
                if (!string.IsNullOrWhiteSpace(preset.emailTemplate) && !File.Exists(preset.emailTemplate))
                    errorMessage.AppendLine("Cannot find the file " + preset.emailTemplate);

                if (!string.IsNullOrWhiteSpace(preset.attachmentTemplate) && !File.Exists(preset.attachmentTemplate))
                    errorMessage.AppendLine("Cannot find the file " + preset.attachmentTemplate);

                if (errorMessage.Length > 0)
                    throw new Exception(errorMessage.ToString());

                if (!string.IsNullOrWhiteSpace(preset.emailTemplate))
                    scanned = ScanForMergeFields(preset.emailTemplate, appState);
                else if (!string.IsNullOrWhiteSpace(preset.attachmentTemplate))
                    scanned = ScanForMergeFields(preset.attachmentTemplate, appState);
            }
            else if (preset.mergeToDocument == true)
            {
                // Document mode throws for a missing template. A blank template path leaves
                // scanned empty, so no record sets are produced.
                if (!string.IsNullOrWhiteSpace(preset.documentTemplate) && !File.Exists(preset.documentTemplate))
                    throw new Exception("Cannot find the file " + preset.documentTemplate);

                if (!string.IsNullOrWhiteSpace(preset.documentTemplate))
                    scanned = ScanForMergeFields(preset.documentTemplate, appState);
            }

            //the scan was cancelled or the template could not be used
            if (scanned == null)
                return null;

            // With neither output mode set, scanned stays the empty list created above, and the
            // result is empty.
            ocms.AddRange(scanned);

            return ocms;
        }

        /*
         * obtain the selected merge fields from the template
         */
        private List<MergingRecords> ScanForMergeFields(string templateFilename, MergingRecords appState)
        {
            // Scans one template and returns the record sets to merge. It finds which record types
            // the field codes use, gets linked records from the user in record mode or takes the
            // lookup in lookup mode, and builds the combinations. When more than one set results,
            // it asks for confirmation. Returns null when the template stays unusable or the
            // confirmation is cancelled, and an empty list when the template has no field codes.
            List<MergingRecords> ocms;

            ocms = new List<MergingRecords>();

            bool containsContact = false;
            bool containsCompany = false;
            bool containsGroup = false;
            bool containsOpportunity = false;

            string temporaryWordXMLFilename;

            // The scan works against a temporary path named after the template and the current
            // time. Quote.docx becomes scanned_documentQuote-ddMMyyyy-HHmmss.docx, resolved
            // through ActLibrary.getTempFileName, which keeps separate scans apart.
            temporaryWordXMLFilename = ActLibrary.getTempFileName(
                                                string.Format("scanned_document{0}-{1:ddMMyyyy-HHmmss}{2}",
                                                    Path.GetFileNameWithoutExtension(templateFilename),
                                                    DateTime.Now,
                                                    Path.GetExtension(templateFilename)
                                                    )
                                                 );


            WordXML wordDoc = null;
            try
            {
                wordDoc = new WordXML(templateFilename, temporaryWordXMLFilename);
            }
            catch
            {
                // Any open failure goes through VerifyTemplate. After a conversion the open is
                // tried once more, and a second failure is not caught here.
                if (!VerifyTemplate(templateFilename))
                    return null;

                wordDoc = new WordXML(templateFilename, temporaryWordXMLFilename);
            }

            //extract fields from document
            IEnumerable<FieldCode> fieldCodes = wordDoc.GetDocumentFields();

            if (fieldCodes != null && fieldCodes.Count() > 0)
            {
                //now extract 
                foreach (FieldCode fc in fieldCodes)
                {
                    // Only the record type matters for the scan, so the field name is discarded.
                    // Upper-casing matches singular, plural and list spellings of each type
                    // regardless of case.
                    if (mm.ExtractActField(fc.InnerText, out string recordType, out _))
                    {
                        if (!string.IsNullOrWhiteSpace(recordType))
                        {
                            switch (recordType.ToUpper())
                            {
                                case "CONTACT":
                                case "CONTACTS":
                                case "CONTACTLIST":
                                    containsContact = true;
                                    break;

                                case "COMPANY":
                                case "COMPANIES":
                                case "COMPANYLIST":
                                    containsCompany = true;
                                    break;

                                case "GROUP":
                                case "GROUPS":
                                case "GROUPLIST":
                                    containsGroup = true;
                                    break;

                                case "OPPORTUNITY":
                                case "OPPORTUNITIES":
                                case "OPPORTUNITYLIST":
                                    containsOpportunity = true;
                                    break;
                            }
                        }
                    }
                }

                // The scan copy is closed and deleted once its fields are read; a template without
                // fields does the same below.
                wordDoc.Close();

                try
                {
                    File.Delete(temporaryWordXMLFilename);
                }
                catch { };


                // A type equal to the primary record's own type name does not count. For a contact
                // merge, contact fields alone set none of these flags. The resulting flags go to
                // the record selection dialog.
                bool has_company = appState.primaryRecordType != "COMPANY" && containsCompany;
                bool has_contact = appState.primaryRecordType != "CONTACT" && containsContact;
                bool has_group = appState.primaryRecordType != "GROUP" && containsGroup;
                bool has_opportunity = appState.primaryRecordType != "OPPORTUNITY" && containsOpportunity;
                MergingRecords linkedRecords = null;

                // In record mode the linked records feed frmRecordSelect2. If the dialog is not
                // confirmed, ocms stays empty and nothing is merged.
                if (mergeSettings.mergeRecord == true)
                {
                    linkedRecords = GetLinkedSecondaryRecords(appState);

                    frmRecordSelect2 dlg = new frmRecordSelect2(
                        this.actUI,
                        has_company, has_contact, has_group, has_opportunity,
                        linkedRecords
                        );


                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        MergingRecords selectedRecords = dlg.mergeRecords;

                        ocms = mergeSettings.mergeRecord == true
                                    ? GetRecordCombinations(appState.PrimaryEntity, selectedRecords)
                                    : GetRecordCombinations(selectedRecords);
                    }
                }
                else if (mergeSettings.mergeLookup == true)
                {
                    // In lookup mode, GetRecordCombinations is given the application state itself,
                    // so each record in its lists becomes a set of its own.
                    linkedRecords = GetLinkedSecondaryRecords_ForList(appState);
                    ocms = GetRecordCombinations(appState);
                }

                // Any merge over one set asks first, and a cancel returns null. Example: 12 sets
                // show the exclamation icon, while 5 show a question icon.
                if (ocms.Count > 1)
                {
                    if (
                        System.Windows.MessageBox.Show(string.Format(
                                            "This merge will launch {0} messages / files.\r\n\r\nDo you wish to continue?",
                                            ocms.Count
                                         ),
                                         "Generation of Multiple Messages / Files",
                                         MessageBoxButton.OKCancel,
                                         ocms.Count > 10 ? MessageBoxImage.Exclamation : MessageBoxImage.Question) == MessageBoxResult.Cancel
                        )
                        return null;
                }
            }
            else
            {
                // A template without field codes still has its scan copy closed and deleted, and
                // returns an empty list.
                wordDoc.Close();

                try
                {
                    File.Delete(temporaryWordXMLFilename);
                }
                catch { };
            }

            return ocms;
        }


        /*
         * based upon the lists of selected records, return all combinations of record sets for the primary record
         */
        private List<MergingRecords> GetRecordCombinations(MutableEntity primaryRecord, MergingRecords lists)
        {
            // Builds the cross product of the non-empty lists, with the primary record fixed in
            // every set. Each branch matches one pattern of empty and non-empty lists and nests
            // one loop per non-empty list. For example, 2 contacts and 3 companies with no groups
            // or opportunities give 6 sets. When every list is null or empty, a single set holding
            // only the primary record is returned.
            List<MergingRecords> ocms = new List<MergingRecords>();

            if ((lists.contactList == null || lists.contactList.Count == 0)
                && (lists.companyList == null || lists.companyList.Count == 0)
                && (lists.groupList == null || lists.groupList.Count == 0)
                && (lists.opportunityList == null || lists.opportunityList.Count == 0))
            {
                ocms.Add(new MergingRecords(primaryRecord));
            }
            else if ((lists.contactList == null || lists.contactList.Count == 0)
                && lists.companyList != null && lists.companyList.Count > 0
                && lists.groupList != null && lists.groupList.Count > 0
                && lists.opportunityList != null && lists.opportunityList.Count > 0)
            { 
                //company / group / opp
                foreach (Company tmpCompany in (DataList) lists.companyList)
                {
                    // Loop nesting fixes the output order: the outer list varies slowest and the
                    // inner list fastest. Here each company gets all its group and opportunity
                    // pairs before the next company.
                    foreach (Group tmpGroup in (DataList) lists.groupList)
                    {
                        foreach (Opportunity tmpOpportunity in (DataList) lists.opportunityList)
                        {
                            ocms.Add(new MergingRecords(primaryRecord)
                            {
                                company = tmpCompany,
                                group = tmpGroup,
                                opportunity = tmpOpportunity
                            });
                        }
                    }
                }
            }
            else if ((lists.contactList == null || lists.contactList.Count == 0)
                && lists.companyList != null && lists.companyList.Count > 0
                && lists.groupList != null && lists.groupList.Count > 0
                && (lists.opportunityList == null || lists.opportunityList.Count == 0))
            {
                //company / group
                foreach (Company tmpCompany in (DataList) lists.companyList)
                {
                    foreach (Group tmpGroup in (DataList) lists.groupList)
                    {
                        ocms.Add(new MergingRecords(primaryRecord)
                        {
                            company = tmpCompany,
                            group = tmpGroup
                        });
                    }
                }

            }
            else if ((lists.contactList == null || lists.contactList.Count == 0)
                && lists.companyList != null && lists.companyList.Count > 0
                && (lists.groupList == null || lists.groupList.Count == 0)
                && lists.opportunityList != null && lists.opportunityList.Count > 0)
            {
                //company / opp
                foreach (Company tmpCompany in (DataList) lists.companyList)
                {
                    foreach (Opportunity tmpOpportunity in (DataList) lists.opportunityList)
                    {
                        ocms.Add(new MergingRecords(primaryRecord)
                        {
                            company = tmpCompany,
                            opportunity = tmpOpportunity
                        });
                    }
                }
            }
            else if (lists.contactList != null && lists.contactList.Count > 0
                && lists.companyList != null && lists.companyList.Count > 0
                && (lists.groupList == null || lists.groupList.Count == 0)
                && lists.opportunityList != null && lists.opportunityList.Count > 0)
            {
                //contact / company /  opp
                foreach (Contact contact in (DataList) lists.contactList)
                {
                    // Contact is the outermost loop when contacts are chosen, so all the sets for
                    // one contact come out together.
                    foreach (Company tmpCompany in (DataList) lists.companyList)
                    {                        
                        foreach (Opportunity tmpOpportunity in (DataList) lists.opportunityList)
                        {
                            ocms.Add(
                                new MergingRecords(primaryRecord)
                                {
                                    contact = contact,
                                    company = tmpCompany,
                                    opportunity = tmpOpportunity
                                });
                        }
                    }
                }
            }
            else if (lists.contactList != null && lists.contactList.Count > 0
                && lists.companyList != null && lists.companyList.Count > 0
                && lists.groupList != null && lists.groupList.Count > 0
                && (lists.opportunityList == null || lists.opportunityList.Count == 0))
            {
                //contact / company / group
                foreach (Contact contact in (DataList) lists.contactList)
                {
                    foreach (Company tmpCompany in (DataList) lists.companyList)
                    {
                        foreach (Group tmpGroup in (DataList) lists.groupList)
                        {
                            ocms.Add(
                                new MergingRecords(primaryRecord)
                                {
                                    contact = contact,
                                    company = tmpCompany,
                                    group = tmpGroup
                                });
                        }
                    }
                }
            }
            else if (lists.contactList != null && lists.contactList.Count > 0
                && lists.companyList != null && lists.companyList.Count > 0
                && (lists.groupList == null || lists.groupList.Count == 0)
                && (lists.opportunityList == null || lists.opportunityList.Count == 0))
            {
                //contact / company
                foreach (Contact contact in (DataList) lists.contactList)
                {
                    foreach (Company tmpCompany in (DataList) lists.companyList)
                    {
                        ocms.Add(
                            new MergingRecords(primaryRecord)
                            {
                                contact = contact,
                                company = tmpCompany
                            });
                    }
                }
            }
            else if (lists.contactList != null && lists.contactList.Count > 0
                && (lists.companyList == null || lists.companyList.Count == 0)
                && lists.groupList != null && lists.groupList.Count > 0
                && lists.opportunityList != null && lists.opportunityList.Count > 0)
            {
                //contact / group  / opp
                foreach (Contact contact in (DataList) lists.contactList)
                {
                    foreach (Group tmpGroup in (DataList) lists.groupList)
                    {
                        foreach (Opportunity tmpOpportunity in (DataList) lists.opportunityList)
                        {
                            ocms.Add(
                                new MergingRecords(primaryRecord)
                                {
                                    contact = contact,
                                    group = tmpGroup,
                                    opportunity = tmpOpportunity
                                });
                        }
                    }
                }
            }

            else if (lists.contactList != null && lists.contactList.Count > 0
                && (lists.companyList == null || lists.companyList.Count == 0)
                && lists.groupList != null && lists.groupList.Count > 0
                && (lists.opportunityList == null || lists.opportunityList.Count == 0))
            {
                //contact / group
                foreach (Contact contact in (DataList) lists.contactList)
                {
                    foreach (Group tmpGroup in (DataList) lists.groupList)
                    {
                        ocms.Add(
                            new MergingRecords(primaryRecord)
                            {
                                contact = contact,
                                group = tmpGroup
                            });
                    }
                }
            }
            else if (lists.contactList != null && lists.contactList.Count > 0
                && (lists.companyList == null || lists.companyList.Count == 0)
                && (lists.groupList == null || lists.groupList.Count == 0)
                && lists.opportunityList != null && lists.opportunityList.Count > 0)
            {
                //contact / opportunity
                foreach (Contact contact in (DataList) lists.contactList)
                {
                    foreach (Opportunity tmpOpportunity in (DataList) lists.opportunityList)
                    {
                        ocms.Add(
                            new MergingRecords(primaryRecord)
                            {
                                contact = contact,
                                opportunity = tmpOpportunity
                            });
                    }
                }
            }
            else if ((lists.contactList == null || lists.contactList.Count == 0)
                && (lists.companyList == null || lists.companyList.Count == 0)
                && lists.groupList != null && lists.groupList.Count > 0
                && lists.opportunityList != null && lists.opportunityList.Count > 0)
            {
                //group / opportunity
                foreach (Group tmpGroup in (DataList) lists.groupList)
                {
                    foreach (Opportunity tmpOpportunity in (DataList) lists.opportunityList)
                    {
                        ocms.Add(
                            new MergingRecords(primaryRecord)
                            {
                                group = tmpGroup,                                
                                opportunity = tmpOpportunity
                            });
                    }
                }
            }
            else if (lists.contactList != null && lists.contactList.Count > 0
                && (lists.companyList == null || lists.companyList.Count == 0)
                && (lists.groupList == null || lists.groupList.Count == 0)
                && (lists.opportunityList == null || lists.opportunityList.Count == 0))
            {
                //contact
                foreach (Contact contact in (DataList) lists.contactList)
                {
                    ocms.Add(
                        new MergingRecords(primaryRecord)
                        {
                            contact = contact
                        });
                }
            }
            else if ((lists.contactList == null || lists.contactList.Count == 0)
                && lists.companyList != null && lists.companyList.Count > 0
                && (lists.groupList == null || lists.groupList.Count == 0)
                && (lists.opportunityList == null || lists.opportunityList.Count == 0))
            {
                //company
                foreach (Company tmpCompany in (DataList) lists.companyList)
                {
                    ocms.Add(
                        new MergingRecords(primaryRecord)
                        {
                            company = tmpCompany
                        });
                }
            }
            else if ((lists.contactList == null || lists.contactList.Count == 0)
                && (lists.companyList == null || lists.companyList.Count == 0)
                && lists.groupList != null && lists.groupList.Count > 0
                && (lists.opportunityList == null || lists.opportunityList.Count == 0))
            {
                //group
                foreach (Group tmpGroup in (DataList) lists.groupList)
                {
                    ocms.Add(
                        new MergingRecords(primaryRecord)
                        {
                            group = tmpGroup
                        });
                }
            }
            else if ((lists.contactList == null || lists.contactList.Count == 0)
                && (lists.companyList == null || lists.companyList.Count == 0)
                && (lists.groupList == null || lists.groupList.Count == 0)
                && lists.opportunityList != null && lists.opportunityList.Count > 0)
            {
                //opportunity
                foreach (Opportunity tmpOpportunity in (DataList) lists.opportunityList)
                {
                    ocms.Add(
                        new MergingRecords(primaryRecord)
                        {
                            opportunity = tmpOpportunity
                        });
                }
            }

            return ocms;

        }

        private List<MergingRecords> GetRecordCombinations(MergingRecords lists)
        {
            // Makes each listed record its own set, with that record as primary. Sets come out in
            // the order contacts, companies, groups, opportunities. For example, 2 contacts and 1
            // company give 3 sets.
            List<MergingRecords> ocms = new List<MergingRecords>();

            //add unconnected
            if (lists.contactList != null && lists.contactList.Count > 0)
            {
                foreach (Contact tmp_c in (DataList) lists.contactList)
                {
                    // A contact's set also gets its linked company, and an opportunity's set below
                    // gets a contact, so fields of those types can merge even though they are not
                    // the primary.
                    Company tmp_co = actUI.Companies.getLinkedCompany(tmp_c);

                    ocms.Add(
                        new MergingRecords(tmp_c)
                        {
                            company = tmp_co
                        }
                    );
                }
            }

            if (lists.companyList != null && lists.companyList.Count > 0)
            {
                foreach (Company tmp_co in (DataList) lists.companyList)
                {
                    ocms.Add(
                        new MergingRecords(tmp_co)
                    );

                }
            }

            if (lists.groupList != null && lists.groupList.Count > 0)
            {
                foreach (Group tmp_g in (DataList) lists.groupList)
                {
                    ocms.Add(
                        new MergingRecords(tmp_g)
                    );
                }
            }

            if (lists.opportunityList != null && lists.opportunityList.Count > 0)
            {
                foreach (Opportunity tmp_o in (DataList) lists.opportunityList)
                {
                    Contact tmp_c = actUI.Opportunities.getContact(tmp_o);

                    ocms.Add(
                        new MergingRecords(tmp_o)
                        {
                            contact = tmp_c
                        }
                    );
                }

            }

            return ocms;
        }

        /// <summary>
        /// Merges one set from its template into its save-as file and returns that path. Both names
        /// must already be set through SetSaveAsFilename. The document is closed even when a pass
        /// throws, and the exception then reaches the caller. A null set only logs and returns
        /// null.
        /// </summary>
        private string doMerge(MergingRecords ocm)
        {
            IxviVex.OpenXML.WordXML doc;
            string retVal;

            if (ocm != null)
            {
                doc = new IxviVex.OpenXML.WordXML(ocm.templateFilename, ocm.saveAsFilename);

                try
                {
                    Logging.WriteLine("---------- Merging " + ocm.saveAsFilename);

                    Logging.WriteLine("---------- Merging Tables ----------");

                    //tables merged with the document merge incase they are in a header
                    MergeTables(ref doc, ocm);

                    Logging.WriteLine("---------- Merging Document ----------");

                    MergeDocumentFields(ref doc, ocm);

                    Logging.WriteLine("----------- Merging Headers ----------");

                    MergeHeaderFields(ref doc, ocm);

                    Logging.WriteLine("---------- Merging Footers ----------");

                    MergeFooterFields(ref doc, ocm);
                    doc.Save();

                    Logging.WriteLine("---------- Saved Merged Document ----------");
                }
                finally
                {
                    doc.Close();
                }

                retVal = ocm.saveAsFilename;
            }
            else
            {
                Logging.WriteLine("Failed to merge!");

                retVal = null;
            }

            return retVal;
        }

        private CustomEntityList<Act.Framework.Opportunities.OpportunityProduct> GetOpportunityProducts(Opportunity opportunity)
        {
            if (opportunity != null)
                return opportunity.GetProducts(null);
            else
                return null;
        }

        #region merge fields


        /// <summary>
        /// Replaces Act! fields in every header part. Complex fields come first; their code sits in
        /// FieldCode (instrText) elements. Simple fields follow; their code is the SimpleField's
        /// Instruction. A field is replaced only when ExtractActField recognises it and
        /// processFIELD yields a value. All other fields stay unchanged.
        /// </summary>
        private void MergeHeaderFields(ref IxviVex.OpenXML.WordXML wordDoc, MergingRecords ocm)
        {
            string recordType, fieldName;
            string replacementValue;

            //headers
            IEnumerable<DocumentFormat.OpenXml.Packaging.HeaderPart> headers = wordDoc.GetHeaderParts();

            foreach (DocumentFormat.OpenXml.Packaging.HeaderPart header in headers)
            {
                IEnumerable<FieldCode> fieldCodes = header.RootElement.Descendants<FieldCode>();
                IEnumerable<SimpleField> simpleFields;

                // ToList takes a snapshot first, because replacing a field changes the element
                // tree that Descendants is enumerating.
                foreach (FieldCode fieldCode in fieldCodes.ToList())  //the underlying docX equiv of the placeholder 'Act.Contact.FirstName'
                {
                    Logging.Write("Field Codes: " + fieldCode.InnerText);

                    if (mm.ExtractActField(fieldCode.InnerText, out recordType, out fieldName)
                        && mm.processFIELD(recordType, fieldName, ocm, out replacementValue))
                    {
                        wordDoc.ReplaceMergeField(fieldCode, replacementValue);

                        Logging.Write("Merging in header field:" + replacementValue);
                    }

                    Logging.WriteLine();
                }

                // Simple fields are collected after the complex fields are replaced, so they are
                // read from the updated tree.
                simpleFields = header.RootElement.Descendants<SimpleField>();

                foreach (SimpleField simpleField in simpleFields.ToList())
                {
                    Logging.Write("Simple Fields: " + simpleField.InnerText);

                    if (mm.ExtractActField(simpleField.Instruction, out recordType, out fieldName)
                        && mm.processFIELD(recordType, fieldName, ocm, out replacementValue))
                    {
                        wordDoc.ReplaceMergeField(simpleField, replacementValue);

                        Logging.Write("Merging in header simple field: " + replacementValue);
                    }

                    Logging.WriteLine();
                }
            }
        }

        /// <summary>
        /// Same two passes as MergeHeaderFields, applied to the main document body. Complex fields
        /// are walked by index rather than over a snapshot.
        /// </summary>
        private void MergeDocumentFields(ref IxviVex.OpenXML.WordXML wordDoc, MergingRecords ocm)
        {
            string recordType, fieldName;
            string replacementValue;
            int count;
            int index;
            bool replaced;

            IEnumerable<FieldCode> fieldCodes = wordDoc.GetDocumentFields();
            IEnumerable<SimpleField> simpleFields;

            if (fieldCodes != null && fieldCodes.Count() > 0)
            {
                FieldCode fieldCode;

                index = 0;
                count = fieldCodes.Count();

                // The index advances only when nothing was replaced. The loop depends on a
                // replaced field code leaving the sequence returned by GetDocumentFields, so that
                // the next code moves into the same index.
                while (count > index)
                {
                    replaced = false;

                    fieldCode = fieldCodes.ElementAt(index);  //the underlying docX equiv of the placeholder 'Act.Contact.FirstName'

                    Logging.WriteLine("Merging from Field Codes: " + fieldCode.InnerText);

                    if (mm.ExtractActField(fieldCode.InnerText, out recordType, out fieldName)
                        && mm.processFIELD(recordType, fieldName, ocm, out replacementValue))
                    {
                        wordDoc.ReplaceMergeField(fieldCode, replacementValue);

                        Logging.Write("Merging in document field code: " + replacementValue);

                        replaced = true;
                    }

                    if (!replaced)
                        index++;

                    // Re-counting after each step follows the changed document. Example: with 3
                    // codes where the first is replaced, the count drops to 2 and index 0 now
                    // holds the former second code.
                    count = fieldCodes != null ? fieldCodes.Count() : 0;
                }
            }

            simpleFields = wordDoc.GetDocumentSimpleFields();

            foreach (SimpleField simpleField in simpleFields.ToList())
            {
                Logging.Write("Simple Fields: " + simpleField.InnerText);

                if (mm.ExtractActField(simpleField.Instruction, out recordType, out fieldName)
                    && mm.processFIELD(recordType, fieldName, ocm, out replacementValue))
                {
                    wordDoc.ReplaceMergeField(simpleField, replacementValue);

                    Logging.Write("Merging in simple field: " + replacementValue);
                }

                Logging.WriteLine();
            }
        }

        /// <summary>
        /// Mirror of MergeHeaderFields for footer parts. The same snapshot rule applies to both
        /// kinds of field.
        /// </summary>
        private void MergeFooterFields(ref IxviVex.OpenXML.WordXML wordDoc, MergingRecords ocm)
        {
            string recordType, fieldName;
            string replacementValue;

            //footers
            IEnumerable<DocumentFormat.OpenXml.Packaging.FooterPart> footers = wordDoc.GetFooterParts();

            foreach (DocumentFormat.OpenXml.Packaging.FooterPart footer in footers)
            {
                IEnumerable<FieldCode> fieldCodes = footer.RootElement.Descendants<FieldCode>();
                IEnumerable<SimpleField> simpleFields;

                foreach (FieldCode fieldCode in fieldCodes.ToList())  //the underlying docX equiv of the placeholder 'Act.Contact.FirstName'
                {
                    Logging.Write("Documents Fields: " + fieldCode.InnerText);

                    if (mm.ExtractActField(fieldCode.InnerText, out recordType, out fieldName)
                        && mm.processFIELD(recordType, fieldName, ocm, out replacementValue))
                    {
                        wordDoc.ReplaceMergeField(fieldCode, replacementValue);

                        Logging.Write("Footers Merge Field: " + replacementValue);
                    }

                    Logging.WriteLine();
                }

                simpleFields = footer.RootElement.Descendants<SimpleField>();

                foreach (SimpleField simpleField in simpleFields.ToList())
                {
                    Logging.Write("Simple Fields: " + simpleField.InnerText);

                    if (mm.ExtractActField(simpleField.Instruction, out recordType, out fieldName)
                        && mm.processFIELD(recordType, fieldName, ocm, out replacementValue))
                    {
                        wordDoc.ReplaceMergeField(simpleField, replacementValue);

                        Logging.Write("Footers Simple Field: " + replacementValue);
                    }

                    Logging.WriteLine();
                }
            }
        }

        /*
         * handles the merging of tables
         *      a table whose first row holds merge fields of a list record type and whose second row is empty
         *      is filled with one row per record of that list
         */
        private void MergeTables(ref IxviVex.OpenXML.WordXML wordDoc, MergingRecords ocm)
        {
            IEnumerable<Table> tables;

            // doMerge runs this before the body pass, so the header row's fields are still field
            // codes when they are read here.
            tables = wordDoc.GetDocumentTables();

            if (tables == null || tables.Count() == 0)
                return;

            else
            using (var enumerator = tables.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DocumentFormat.OpenXml.Wordprocessing.Table table = enumerator.Current;

                    IEnumerable<TableRow> rows = table.Descendants<TableRow>();

                    // A table needs at least two rows, because the second row is the one that
                    // receives data.
                    if (rows != null && rows.Count() > 1)
                    {
                        //get the list of column fields as per the first table row
                        List<string> columnFields;
                        int columnCount;

                        columnFields = new List<string>();
                        columnCount = 0;

                        //record type of the first merge field in the row
                        string maxColumnField = null;

                        string recordType;
                        string fieldName;

                        // Each cell of the first row is judged by its first field code. The first
                        // recognised field's record type becomes the table's type. Cells of that
                        // type add their field name, and cells of another type or with no field
                        // code add null. The list index is later used as the column index.
                        // Example: Product.Name, plain text, Product.Price give Name, null, Price
                        // with columnCount 2.
                        IEnumerable<TableCell> col_cells = rows.ElementAt(0).Descendants<TableCell>();

                        foreach (TableCell col in col_cells)
                        {
                            IEnumerable<FieldCode> colFieldCodes = col.Descendants<FieldCode>();

                            if (colFieldCodes != null && colFieldCodes.Count() > 0)
                            {
                                if (mm.ExtractActField(colFieldCodes.ElementAt(0).InnerText, out recordType, out fieldName))
                                {
                                    if (string.IsNullOrWhiteSpace(maxColumnField))
                                        maxColumnField = recordType;

                                    if (maxColumnField == recordType)
                                    {
                                        columnFields.Add(fieldName);
                                        columnCount++;
                                    }
                                    else
                                        columnFields.Add(null);
                                }
                            }
                            else
                                columnFields.Add(null);
                        }

                        // A table is filled only when it has a record type, at least one matching
                        // column and an empty second row. Otherwise it is left untouched here.
                        if (!string.IsNullOrWhiteSpace(maxColumnField) 
                            && columnCount > 0 
                            && wordDoc.IsTableRowEmpty(rows.ElementAt(1)) )
                        {
                            // Only opportunity-product spellings fill rows. Any other type is
                            // skipped by continue, and its fields are left for the body pass.
                            switch (maxColumnField.ToUpper())
                            {
                                case "OPPORTUNITYPRODUCT":
                                case "OPPORTUNITYPRODUCTS":
                                case "OPPORTUNITY PRODUCT":
                                case "OPPORTUNITY PRODUCTS":
                                case "PRODUCTS":
                                case "PRODUCT":
                                    MergeOpportunityProductsTable(ocm, wordDoc, table, columnFields);
                                    break;
                                default:
                                    continue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the table from the set's opportunityProducts, one product per row starting at row
        /// 1. Each named column gets that product's field as text from getProductField_String. A
        /// cell that throws is left as it is, and the other cells continue. With no products no
        /// rows are added, but the header's merge fields are still cleared.
        /// </summary>
        private void MergeOpportunityProductsTable(MergingRecords ocm, WordXML wordDoc, Table table, List<string> columnFields)
        {
            CustomEntityList<Act.Framework.Opportunities.OpportunityProduct> products = ocm.opportunityProducts;

            //add rows
            if (products != null && products.Count > 0)
            {
                // The template's second row is the first data row, so only Count - 1 copies of it
                // are appended. For example, 3 products append 2 rows and fill rows 1 to 3; row 0
                // stays the header.
                wordDoc.AppendTableRows(table, products.Count - 1, 1);

                int row = 1;

                // Products are written in the list's order, so row n holds the nth product.
                foreach (Act.Framework.Opportunities.OpportunityProduct product in products)
                {
                    for (int col = 0; col < columnFields.Count; col++)
                    {
                        if (!string.IsNullOrWhiteSpace(columnFields[col]))
                        {
                            try
                            {
                                string val = actUI.Opportunities.getProductField_String(product, columnFields[col], false);

                                wordDoc.InsertText(table, row, col, val, false, false, null);
                            }
                            catch { }
                        }
                    }

                    row++;
                }
            }

            RemoveTableHeaderMergeFields(wordDoc, table);
        }

        /// <summary>
        /// Blanks each field code in the first row, so the header keeps its plain text but shows no
        /// unmerged Act! field. Any error ends the clearing without a message.
        /// </summary>
        private void RemoveTableHeaderMergeFields(WordXML wordDoc, Table table)
        {
            try
            {
                TableRow headerRow = table.Descendants<TableRow>().ElementAt<TableRow>(0);
                IEnumerable<TableCell> headerCells = headerRow.Descendants<TableCell>();

                foreach (TableCell hc in headerCells)
                {
                    IEnumerable<FieldCode> hcfcs = hc.Descendants<FieldCode>();

                    if (hcfcs != null && hcfcs.Count() > 0)
                    {
                        foreach (FieldCode hcfc in hcfcs)
                        {
                            wordDoc.ReplaceMergeField(hcfc, "");
                        }
                    }
                }
            }
            catch { }
        }

        #endregion


        /// <summary>
        /// Collects recipients by reading the preset's To and CC field names from the primary
        /// record as text. A field that throws on lookup is skipped, and blank values are dropped.
        /// Duplicates are kept here; NewEmailMessage removes them. Without a primary record both
        /// arrays are empty.
        /// </summary>
        private void GetEmailAddresses(MergingRecords ocm, MergePreset preset, out string[] to, out string[] cc)
        {
            List<String> toList = new List<string>();
            List<String> ccList = new List<string>();
            string result;
            MutableEntity record = ocm.PrimaryEntity;

            if (record != null)
            {
                if (preset.ToEmailFields != null && preset.ToEmailFields.Count > 0)
                {
                    foreach (string field in preset.ToEmailFields)
                    {
                        try
                        {
                            result = actUI.MutableEntities.getField_String(record, field, null, "");
                        }
                        catch
                        {
                            continue;
                        }

                        if (!string.IsNullOrWhiteSpace(result))
                            toList.Add(result);
                    }
                }

                if (preset.CCEmailFields != null && preset.CCEmailFields.Count > 0)
                {
                    foreach (string field in preset.CCEmailFields)
                    {
                        try
                        {
                            result = actUI.MutableEntities.getField_String(record, field, null, "");
                        }
                        catch
                        {
                            continue;
                        }

                        if (!string.IsNullOrWhiteSpace(result))
                            ccList.Add(result);
                    }
                }
            }

            to = toList.ToArray();
            cc = ccList.ToArray();

        }

        /// <summary>
        /// Replaces the three fixed tokens, then lets TextMerge fill record fields from the set.
        /// Example: subject "EMAIL_TEMPLATE on MERGE_DATE" with template Offer.docx becomes "Offer
        /// on " followed by today as dd-MM-yyyy. The worker passes an empty string, so
        /// MERGED_DOCUMENTNAMES becomes empty.
        /// </summary>
        private string MergeEmailSubject(string subjectTemplate, string emailTemplateName, MergingRecords ocm, string MERGED_DOCUMENTNAMES)
        {
            string emailTemplateName_NoExtension;
            string rawSubjectOutput;

            emailTemplateName_NoExtension = Path.GetFileNameWithoutExtension(emailTemplateName);

            rawSubjectOutput =
                                subjectTemplate.Replace(
                                    "EMAIL_TEMPLATE",
                                    emailTemplateName_NoExtension
                                    )
                                .Replace(
                                    "MERGE_DATE",
                                    DateTime.Now.ToString("dd-MM-yyyy")
                                    )
                                .Replace(
                                    "MERGED_DOCUMENTNAMES",
                                    MERGED_DOCUMENTNAMES
                                );

            // The set's own contact, company, group, opportunity and myRecord supply the record
            // fields, so each set gets its own subject.
            return textMerge.MergeText(rawSubjectOutput, ocm.contact, ocm.company, ocm.group, ocm.opportunity, null, null, ocm.myRecord);
        }

        /// <summary>
        /// Creates an Outlook mail item through COM with the given subject, recipients, body file
        /// and attachments. When sendImmediately is false, the message is shown to the user and
        /// left open. Otherwise it is sent without being displayed.
        /// </summary>
        private void NewEmailMessage(string toString = "", string[] toEmails = null, string[] toNames = null, string ccString = "", string[] ccEmails = null, string[] ccNames = null, string bccString = "", string[] bccEmails = null, string[] bccNames = null, string subject = null, string wordBody = null, string[] attachments = null, bool sendImmediately = false)
        {
            Microsoft.Office.Interop.Outlook.Application outlook;
            Microsoft.Office.Interop.Outlook.MailItem mail;

            List<string> recipients;

            string to;
            string cc;
            string bcc;

            // Open the app
            outlook = new Microsoft.Office.Interop.Outlook.Application();

            mail = (Microsoft.Office.Interop.Outlook.MailItem)outlook.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);

            //open in order to render contents
            if (!sendImmediately)
                ((Microsoft.Office.Interop.Outlook._MailItem)mail).Display(false);

            mail.Subject = subject;

            // The merged body file is inserted at the start of the message through the inspector's
            // Word editor, so the message keeps its Word formatting.
            if (!string.IsNullOrWhiteSpace(wordBody) && File.Exists(wordBody))
            {
                Microsoft.Office.Interop.Outlook.Inspector inspector = mail.GetInspector;

                Microsoft.Office.Interop.Word.Document doc = (Microsoft.Office.Interop.Word.Document)inspector.WordEditor;
                object tmpObj = doc.Content.Start;

                Microsoft.Office.Interop.Word.Range tmpRange = doc.Range(ref tmpObj, ref tmpObj);

                tmpRange.InsertFile(
                    wordBody, Type.Missing, Type.Missing, Type.Missing, false
                );
            }

            recipients = new List<string>();

            to = toString;
            cc = ccString;
            bcc = bccString;

            // An address goes only to the first of To, CC and BCC where it appears, and each entry
            // gets a trailing semicolon. Example: To [a] and CC [a, b] give To "a;" and CC "b;".
            // Addresses in the bccString text are not checked.
            if (toEmails != null)
            {
                foreach (string email in toEmails)
                    if (!recipients.Contains(email))
                    {
                        to = to + email + ";";
                        recipients.Add(email);
                    }
            }
            if (ccEmails != null)
            {
                foreach (string email in ccEmails)
                    if (!recipients.Contains(email))
                    {
                        cc = cc + email + ";";
                        recipients.Add(email);
                    }
            }

            if (bccEmails != null)
            {
                foreach (string email in bccEmails)
                    if (!recipients.Contains(email))
                    {
                        bcc = bcc + email + ";";
                        recipients.Add(email);
                    }
            }

            // Blank lists leave the item's own To, CC and BCC fields untouched.
            if (!string.IsNullOrWhiteSpace(to))
                mail.To = to;

            if (!string.IsNullOrWhiteSpace(cc))
                mail.CC = cc;

            if (!string.IsNullOrWhiteSpace(bcc))
                mail.BCC = bcc;

            if (attachments != null && attachments.Length > 0)
            {
                foreach (string file in attachments)
                {
                    mail.Attachments.Add(file, Type.Missing, Type.Missing, Type.Missing);
                }
            }

            // Sending happens after the recipients and attachments are set.
            if (sendImmediately == true)
                mail.Send();
        }

        /// <summary>
        /// Opens Word on a new document, with the Act! template folder as both the open folder and
        /// the user-templates folder and DOCX as the default save format. It then minimises Act!,
        /// maximises Word and shows frmInsertDocVariable as a non-modal window. The method returns
        /// while both stay open.
        /// </summary>
        public void NewTemplate()
        {

            WordPIA word = null;
            frmInsertDocVariable dlg;

            word = new WordPIA("", true, true, false);

            word.wordApp.ChangeFileOpenDirectory(this.actUI.templatepath);
            word.wordApp.DefaultSaveFormat = "DOCX";

            if (word == null)
                return;

            word.SetVisible(true);
            word.wordApp.Options.DefaultFilePath[Microsoft.Office.Interop.Word.WdDefaultFilePath.wdUserTemplatesPath] = this.actUI.templatepath;

            actUI.actapp.WindowState = FormWindowState.Minimized;

            dlg = new frmInsertDocVariable(actUI, word, true, true, true, true, false, false);
            dlg.Show();

            dlg.Focus();
            word.wordApp.WindowState = Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateMaximize;

            try
            {
                Marshal.ReleaseComObject(word.wordApp.WindowState);
            }
            catch { }

            try
            {
                Marshal.ReleaseComObject(word.wordApp.Options);
            }
            catch { }
        }

        /// <summary>
        /// Lets the user pick an existing .docx from the Act! template folder and opens it in a
        /// visible Word window beside a non-modal frmInsertDocVariable. Cancelling the picker
        /// returns before Act! is minimised.
        /// </summary>
        public void EditTemplate()
        {
            WordPIA word = null;

            OpenFileDialog dlg;

            dlg = new OpenFileDialog();

            dlg.InitialDirectory = this.actUI.templatepath;
            dlg.Filter = "Word Template (*.docx)|*.docx";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                word = new WordPIA(dlg.FileName, true, true, false);
                word.SetVisible(true);
            }

            if (word == null)
                return;

            actUI.actapp.WindowState = FormWindowState.Minimized;

            frmInsertDocVariable dlg2;

            dlg2 = new frmInsertDocVariable(actUI, word, true, true, true, true, false, false);
            dlg2.Show();

            word.wordApp.WindowState = Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateMaximize;
        }

        #region Menu Control Functions

        //close, reopen, show prompts for mail merge

        public void MangeMenuPresets()
        {
            try
            {
                // Makes sure the Menu Items folder exists before the dialog opens. Any exception
                // here or from the dialog is shown in a message box.
                string menu_base = GetSettingsMenuItemsFolder();

                ManageMenuForm dlg = new ManageMenuForm(this);
                dlg.ShowDialog();

                // Menus are rebuilt only when the dialog reports changes. Old items are removed
                // before the new ones are added.
                if (dlg.hasChanges == true)
                {
                    RemoveSettingsTemplateMenus();
                    AddPresetsToMenus();
                }
            }
            catch( Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "One Click Merge Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the wizard on a new MergePreset with true as its last argument. Confirming only
        /// copies the edited preset into mergeSettings: no merge runs and the menus are not rebuilt
        /// here.
        /// </summary>
        public void NewMenuPreset()
        {
            MergeWizard mergeWizard;

            System.Windows.Forms.Integration.WindowsFormsHost.EnableWindowsFormsInterop();

            mergeWizard = new MergeWizard(new MergePreset(), GetDefaultApplicationState(), this, true);

            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(mergeWizard);

            if (mergeWizard.ShowDialog() != true)
                return;
            else
                mergeSettings = mergeWizard.mergeSettings;
        }

        /// <summary>
        /// Opens the wizard on the preset loaded from the given file. A load failure propagates to
        /// the caller. Confirming only replaces mergeSettings.
        /// </summary>
        public void EditMenuPreset(string fileName)
        {
            MergeWizard mergeWizard;

            System.Windows.Forms.Integration.WindowsFormsHost.EnableWindowsFormsInterop();

            mergeWizard = new MergeWizard(
                MergePreset.load(fileName),
                GetDefaultApplicationState(),
                this,
                true
                );

            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(mergeWizard);

            if (mergeWizard.ShowDialog() == true)
            {
                mergeSettings = mergeWizard.mergeSettings;
            }
        }

        /// <summary>
        /// Starts new URN lists, then adds the Menu Items folder's presets under Act!'s Write menu,
        /// with line set for the first item created. RemoveSettingsTemplateMenus must run before
        /// this, because the old URNs are dropped here.
        /// </summary>
        public void AddPresetsToMenus()
        {
            presetURNs = new List<string>();
            menus = new List<string>();

            string menu_base_folder = GetSettingsMenuItemsFolder();

            if ( Directory.Exists(menu_base_folder) )
            {
                addtemplatestomenu(menu_base_folder, ActUI.URN_WriteMenu, line: true);
            }
        }


        #endregion


        //return the folder holding the menu preset files, creating it if needed
        public string GetSettingsMenuItemsFolder()
        {
            // The loop creates the folder when it is missing and checks again, returning only once
            // it exists. A failing CreateDirectory throws out of the method.
            string menu_base;

            string retVal;

            for (; ; )

            {
                if (string.IsNullOrWhiteSpace(menuBaseFolder))
                    menu_base = Path.Combine(actUI.templatepath, "Menu Items");
                else
                    menu_base = Path.Combine(menuBaseFolder, "Menu Items");

                if (!Directory.Exists(menu_base))
                {
                    Directory.CreateDirectory(menu_base);
                    continue;
                }

                retVal = menu_base;
                break;
            }

            return retVal;
        }

        //return the folder holding backups of converted templates, creating it if needed
        public string GetConversionBackupFolder()
        {
            // Same create-then-check loop as GetSettingsMenuItemsFolder, for the backup folder
            // used by BackupTemplate.
            string backup_base;

            string retVal;

            for (; ; )

            {
                if (string.IsNullOrWhiteSpace(menuBaseFolder))
                    backup_base = Path.Combine(actUI.templatepath, "Converted Invalid Templates");
                else
                    backup_base = Path.Combine(menuBaseFolder, "Converted Invalid Templates");

                if (!Directory.Exists(backup_base))
                {
                    Directory.CreateDirectory(backup_base);
                    continue;
                }

                retVal = backup_base;
                break;
            }

            return retVal;
        }

        //adds a submenu for each non-empty subfolder and a menu item for each preset file
        private void addtemplatestomenu(string folder, string baseurn, bool line)
        {
            // Adds one level of the preset folder tree to the menu and recurses into subfolders.
            // Subfolders come first as submenus, then the preset files in this folder as items.
            // The line flag is passed only to the first item created at this level, and only at
            // the top level.
            string menu_url;

            DirectoryInfo di = new DirectoryInfo(folder);

            // Presets are files matching menuFileExtenstion, *.QUOTES or *.@@@ in this folder
            // only. Deeper levels are reached by the recursion below.
            IEnumerable<FileInfo> files = di.EnumerateFiles(menuFileExtenstion, SearchOption.TopDirectoryOnly).Union(di.EnumerateFiles("*.QUOTES", SearchOption.TopDirectoryOnly)).Union(di.EnumerateFiles("*.@@@", SearchOption.TopDirectoryOnly));

            DirectoryInfo[] subfolders = di.GetDirectories("*", SearchOption.TopDirectoryOnly);

            if (subfolders != null && subfolders.Length > 0)
                foreach (DirectoryInfo subfolder in subfolders)
                {
                    FileInfo[] subfolderFiles = subfolder.GetFiles();
                    DirectoryInfo[] folders = subfolder.GetDirectories();

                    // A subfolder with no files and no subfolders gets no submenu. A subfolder
                    // holding only non-preset files still gets one.
                    if ((subfolderFiles == null || subfolderFiles.Length == 0) && (folders == null || folders.Length == 0))
                        continue;

                    string menu_base = subfolder.Name;

                    //Set menu url, correct menu parent name to reflect the folder it resides in
                    menu_url = baseurn + subfolder.Name.Replace("MENU_SUBITEM.", "").Replace("MENU_ITEM.", "");

                    // The submenu URN is the base URN plus the folder name without its
                    // MENU_SUBITEM. or MENU_ITEM. prefix. It gets no click handler.
                    actUI.CreateMenuItem(menu_url, menu_base, menu_base, null, line, null, true, -1);

                    line = false;

                    // Children use the submenu URN plus an underscore as their base, so items in
                    // different folders get different URNs.
                    addtemplatestomenu(subfolder.FullName, menu_url + "_", false);

                    presetURNs.Add(menu_url);
                }

            foreach (FileInfo file in files)
            {
                // Example: MENU_ITEM.Quote.ocm under the Write menu gets the URN of the Write menu
                // followed by Quote.ocm, and the caption MENU_ITEM.Quote.
                menu_url = baseurn + file.Name.Replace("MENU_ITEM.", "").Replace(".CUSTOMERQUOTATION", "");

                // The item is given the preset's full path and mnuMergeFromPreset as its handler.
                // That handler reads the preset path back from the clicked item's ToolTip.
                actUI.CreateMenuItem(menu_url, Path.GetFileNameWithoutExtension(file.Name), file.FullName, mnuMergeFromPreset, line, null, true, -1);

                line = false;

                // Each URN is recorded so RemoveSettingsTemplateMenus can remove the item later.
                presetURNs.Add(menu_url);
            }
        }

        //perform a merge when the menu item is clicked
        public void mnuMergeFromPreset(string urn)
        {
            string filename;

            try
            {
                // The handler gets the URN of the clicked item and looks that item up to find its
                // preset path. A missing file shows an error and returns. Any exception, including
                // one thrown by the merge itself, is shown in a message box.
                Act.UI.Core.CommandBarControl selectedMenuItem = actUI.GetMenuItem(urn);

                filename = selectedMenuItem.ToolTip;

                if (!File.Exists(filename))
                {
                    System.Windows.MessageBox.Show(
                        string.Format("Error loading the specified merge preset: {0}", filename),
                        "Load Preset Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );

                    return;
                }

                MergePreset preset = MergePreset.load(filename);

                // The loaded preset goes straight to MergeDocument, so its own prompt setting
                // decides whether the wizard is shown.
                MergeDocument(preset);
            }
            catch (Exception ex)
            {               
                    System.Windows.MessageBox.Show(
                        ex.Message,
                        "Load Preset Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );     
                
            }
        }

        /// <summary>
        /// Removes each recorded preset URN from the menus. It then removes the items in menus from
        /// the parent menu found through GetParentURN, and falls back to the Write menu when that
        /// lookup throws. Failures in the fallback are ignored.
        /// </summary>
        public void RemoveSettingsTemplateMenus()
        {
            if (presetURNs != null && presetURNs.Count > 0)
                foreach (string urn in presetURNs)
                {
                    actUI.RemoveMenuItem(urn, null);
                }

            if (menus != null && menus.Count > 0)
            {
                foreach (string urn in menus)
                {
                    // The item is first looked up among the Write menu's subitems. An item not
                    // found there is left alone.
                    Act.UI.Core.CommandBarControl menuItem = actUI.GetMenuItem(urn, actUI.actapp.Explorer.CommandBarCollection["MENU_COMMAND_BAR"].ControlCollection[ActUI.URN_WriteMenu].SubItems);

                    if (menuItem != null)
                    {
                        try
                        {
                            Act.UI.Core.CommandBarControl parentMenu = actUI.GetMenuItem(urn, actUI.actapp.Explorer.CommandBarCollection["MENU_COMMAND_BAR"].ControlCollection[actUI.GetParentURN(menuItem.Command)].SubItems);

                            parentMenu.RemoveSubItem(menuItem);
                        }
                        catch
                        {
                            try
                            {
                                Act.UI.Core.CommandBarControl parentMenu = actUI.actapp.Explorer.CommandBarCollection["MENU_COMMAND_BAR"].ControlCollection[ActUI.URN_WriteMenu];

                                parentMenu.RemoveSubItem(menuItem);
                            }
                            catch { }
                        }
                    }
                }
            }
        }
    }
}
