/*
 * Holds the settings for a one-click mail merge as a bindable model. These cover which records to
 * merge, whether output goes to a document or an email, template paths, output formats, tax values
 * and recipient fields. Each public property setter stores its value and raises PropertyChanged
 * only when the value really changes, so bound views refresh once per real edit. Load builds a
 * model from a saved MergePreset and ticks recipient fields by display name, and ToMergePreset
 * goes the other way, saving the ticked fields as display names. ValidateSettings checks the
 * current choices and returns the problems as text, which is empty when there are none.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.IO;
using System.ComponentModel;
using Act.Framework;
using Act.Framework.MutableEntities;
using Act.Framework.ComponentModel;

namespace IxviVex.OneClickMerge
{
    public class MergeViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Recipient choices for the To line. Each item pairs a field descriptor with its tick
        /// state, and only ticked items reach SelectedToEmail and saved presets.
        /// </summary>
        public ObservableCollection<CheckedListItem> toEmailFields { get; set; } = new ObservableCollection<CheckedListItem>();
        public ObservableCollection<CheckedListItem> ccEmailFields { get; set; } = new ObservableCollection<CheckedListItem>();
        /// <summary>
        /// Neither Load nor ToMergePreset copies this collection, so its contents do not survive a
        /// round trip through a preset.
        /// </summary>
        public ObservableCollection<string> AdditionalAttachments { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Not part of MergePreset, so it is neither loaded from nor saved to a preset.
        /// </summary>
        protected bool isEditMode = false;
        public bool IsEditMode
        {
            get { return isEditMode; }
            set
            {
                // Ensure no redundant property change notifications
                if (isEditMode != value)
                {
                    isEditMode = value;
                    NotifyPropertyChanged("IsEditMode");
                }
            }
        }

        /// <summary>
        /// Null counts the same as false in ValidateSettings, because that method only tests for ==
        /// true.
        /// </summary>
        protected bool? mergeToEmail = false;
        public bool? MergeToEmail
        {
            get { return mergeToEmail; }
            set
            {
                if (mergeToEmail != value)
                {
                    mergeToEmail = value;
                    NotifyPropertyChanged("MergeToEmail");
                }
            }
        }

        /// <summary>
        /// Because this lowercase member is a public settable property, writing it directly changes
        /// MergeToDocument without raising PropertyChanged. The same holds for each lowercase bool?
        /// auto-property in this class.
        /// </summary>
        public bool? mergeToDocument { get; set; } = true; // lowercase variable names are to make things easy with Newtonsoft mappings
        public bool? MergeToDocument
        {
            get { return mergeToDocument; }
            set
            {
                if (mergeToDocument != value)
                {
                    mergeToDocument = value;
                    NotifyPropertyChanged("MergeToDocument");
                }
            }
        }

        public bool? mergeRecord { get; set; } = true;
        public bool? MergeRecord
        {
            get { return mergeRecord; }
            set
            {
                if (mergeRecord != value)
                {
                    mergeRecord = value;
                    NotifyPropertyChanged("MergeRecord");
                }
            }
        }

        public bool? mergeLookup { get; set; } = false;
        public bool? MergeLookup
        {
            get { return mergeLookup; }
            set
            {
                if (mergeLookup != value)
                {
                    mergeLookup = value;
                    NotifyPropertyChanged("MergeLookup");
                }
            }
        }

        public bool? mergeSelection { get; set; } = false;
        public bool? MergeSelection
        {
            get { return mergeSelection; }
            set
            {
                if (mergeSelection != value)
                {
                    mergeSelection = value;
                    NotifyPropertyChanged("MergeSelection");
                }
            }
        }


        protected string emailSubject;
        public string EmailSubject
        {
            get { return emailSubject; }
            set
            {
                // String == is ordinal and case-sensitive, so changing only the letter case still
                // counts as a change and raises a notification.
                if (emailSubject == value) return;

                emailSubject = value;
                NotifyPropertyChanged("EmailSubject");
            }
        }

        protected string emailTemplate;
        public string EmailTemplate
        {
            get { return emailTemplate; }
            set
            {
                if (emailTemplate == value) return;

                emailTemplate = value;
                NotifyPropertyChanged("EmailTemplate");
            }
        }

        protected string attachmentTemplate;
        public string AttachmentTemplate
        {
            get { return attachmentTemplate; }
            set
            {
                if (attachmentTemplate == value) return;

                attachmentTemplate = value;
                NotifyPropertyChanged("AttachmentTemplate");
            }
        }

        /// <summary>
        /// Holds the preset's file name. Load writes the field directly rather than going through
        /// this setter.
        /// </summary>
        protected string loadedPreset;
        public string LoadedPreset
        {
            get { return loadedPreset; }
            set
            {
                if (loadedPreset == value) return;

                loadedPreset = value;
                NotifyPropertyChanged("LoadedPreset");
            }
        }


        protected string bcc;
        public string Bcc
        {
            get { return bcc; }
            set
            {
                if (bcc == value) return;

                bcc = value;
                NotifyPropertyChanged("Bcc");
            }
        }

        public bool? pdfAttachment { get; set; } = true;
        public bool? PdfAttachment
        {
            get { return pdfAttachment; }
            set
            {
                if (pdfAttachment != value)
                {
                    pdfAttachment = value;
                    NotifyPropertyChanged("PdfAttachment");
                }
            }
        }

        public bool? wordAttachment { get; set; } = false;
        public bool? WordAttachment
        {
            get { return wordAttachment; }
            set
            {
                if (wordAttachment != value)
                {
                    wordAttachment = value;
                    NotifyPropertyChanged("WordAttachment");
                }
            }
        }

        public bool? pdfDocument { get; set; } = false;
        public bool? PdfDocument
        {
            get { return pdfDocument; }
            set
            {
                if (pdfDocument != value)
                {
                    pdfDocument = value;
                    NotifyPropertyChanged("PdfDocument");
                }
            }
        }

        public bool? wordDocument { get; set; } = true;
        public bool? WordDocument
        {
            get { return wordDocument; }
            set
            {
                if (wordDocument != value)
                {
                    wordDocument = value;
                    NotifyPropertyChanged("WordDocument");
                }
            }
        }

        protected string documentTemplate;
        public string DocumentTemplate
        {
            get { return documentTemplate; }
            set
            {
                if (documentTemplate == value) return;

                documentTemplate = value;
                NotifyPropertyChanged("DocumentTemplate");
            }
        }

        protected string taxType = "Sales";
        public string TaxType
        {
            get { return taxType; }
            set
            {
                if (taxType == value) return;

                taxType = value;
                NotifyPropertyChanged("TaxType");
            }
        }

        /// <summary>
        /// A new model starts at 10. Load replaces it with whatever the preset holds.
        /// </summary>
        protected decimal? taxRate = 10;
        public decimal? TaxRate
        {
            get { return taxRate; }
            set
            {
                if (taxRate != value)
                {
                    taxRate = value;
                    NotifyPropertyChanged("TaxRate");
                }
            }
        }

        protected string saveAsFilenameTemplate;
        public string SaveAsFilenameTemplate
        {
            get { return saveAsFilenameTemplate; }
            set
            {
                if (saveAsFilenameTemplate == value) return;

                saveAsFilenameTemplate = value;
                NotifyPropertyChanged("SaveAsFilenameTemplate");
            }
        }

        public bool? openDocuments { get; set; } = true;
        public bool? OpenDocuments
        {
            get { return openDocuments; }
            set
            {
                if (openDocuments != value)
                {
                    openDocuments = value;
                    NotifyPropertyChanged("OpenDocuments");
                }
            }
        }

        public bool? addToDocumentLibrary { get; set; } = true;
        public bool? AddToDocumentLibrary
        {
            get { return addToDocumentLibrary; }
            set
            {
                if (addToDocumentLibrary != value)
                {
                    addToDocumentLibrary = value;
                    NotifyPropertyChanged("AddToDocumentLibrary");
                }
            }
        }

        /// <summary>
        /// Has no initializer, so a new model starts with null here rather than false.
        /// </summary>
        public bool? sendImmediately { get; set; }
        public bool? SendImmediately
        {
            get { return sendImmediately; }
            set
            {
                if (sendImmediately != value)
                {
                    sendImmediately = value;
                    NotifyPropertyChanged("SendImmediately");
                }
            }
        }

        public bool? attachSelectedDocuments { get; set; } = false;
        public bool? AttachSelectedDocuments
        {
            get { return attachSelectedDocuments; }
            set
            {
                if (attachSelectedDocuments != value)
                {
                    attachSelectedDocuments = value;
                    NotifyPropertyChanged("AttachSelectedDocuments");
                }
            }
        }

        public bool? singleDocument { get; set; } = false;
        public bool? SingleDocument
        {
            get { return singleDocument; }
            set
            {
                if (singleDocument != value)
                {
                    singleDocument = value;
                    NotifyPropertyChanged("SingleDocument");
                }
            }
        }

        public bool? singleAttachment { get; set; } = false;
        public bool? SingleAttachment
        {
            get { return singleAttachment; }
            set
            {
                if (singleAttachment != value)
                {
                    singleAttachment = value;
                    NotifyPropertyChanged("SingleAttachment");
                }
            }
        }

        public bool? promptBeforeMerge { get; set; } = true;
        public bool? PromptBeforeMerge
        {
            get { return promptBeforeMerge; }
            set
            {
                if (promptBeforeMerge != value)
                {
                    promptBeforeMerge = value;
                    NotifyPropertyChanged("PromptBeforeMerge");
                }
            }
        }


        /// <summary>
        /// Leaves both recipient lists empty and every setting at its initializer default.
        /// </summary>
        public MergeViewModel()
        {
        }

        /// <summary>
        /// Default settings, with every email field listed unticked in both the To and CC lists.
        /// </summary>
        public MergeViewModel(MutableEntityFieldDescriptor[] emailFields)
        {
            // A null array leaves both lists empty. Each field gets a separate item in each list,
            // sharing only the descriptor as value, so ticking a field for To does not tick it for
            // CC.
            if (emailFields != null)
                foreach (var field in emailFields)
                {
                    toEmailFields.Add(new CheckedListItem() { text = field.DisplayName, Selected = false, value = field });
                    ccEmailFields.Add(new CheckedListItem() { text = field.DisplayName, Selected = false, value = field });
                }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The string passed must match the property name exactly for bound views to refresh.
        /// Nothing is raised when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Converts an already created preset into a settings merge model
        /// </summary>
        public static MergeViewModel Load(MergePreset mp, MutableEntityFieldDescriptor[] emailFields)
        {
            // Assigning through the property setters raises no events here, because no handler can
            // be attached while the initializer runs. Both recipient lists start empty before the
            // loop below fills them.
            var returnVal = new MergeViewModel()
            {
                AddToDocumentLibrary = mp.addToDocumentLibrary,
                AttachmentTemplate = mp.attachmentTemplate,
                AttachSelectedDocuments = mp.attachSelectedDocuments,
                Bcc = mp.bcc,
                DocumentTemplate = mp.documentTemplate, 
                EmailSubject = mp.emailSubject,
                EmailTemplate = mp.emailTemplate,
                MergeLookup = mp.mergeLookup,
                MergeRecord = mp.mergeRecord,
                MergeSelection = mp.mergeSelection,
                MergeToDocument = mp.mergeToDocument,
                MergeToEmail = mp.mergeToEmail,
                OpenDocuments = mp.openDocuments,
                PdfAttachment = mp.pdfAttachment,
                PdfDocument = mp.pdfDocument,
                PromptBeforeMerge = mp.promptBeforeMerge,
                SaveAsFilenameTemplate = mp.saveAsFilenameTemplate,
                SendImmediately = mp.SendImmediately,
                SingleAttachment = mp.singleAttachment,
                SingleDocument = mp.singleDocument,
                TaxRate = mp.taxRate,
                TaxType = mp.taxType,
                WordAttachment = mp.wordAttachment,
                WordDocument = mp.wordDocument,
                loadedPreset = mp.FileName,  
                toEmailFields = new System.Collections.ObjectModel.ObservableCollection<CheckedListItem>(),
                ccEmailFields = new System.Collections.ObjectModel.ObservableCollection<CheckedListItem>(),
            };

            // Re-merge the email fields
            if (emailFields != null && emailFields.Length > 0)
                foreach (var field in emailFields)
                {
                    // Fields are matched to the preset by display name. For example, with preset
                    // To names ["Email", "Old Field"] and fields Email and Personal E-mail, Email
                    // is ticked and Personal E-mail is not. "Old Field" has no matching field, so
                    // it is dropped from the model.
                    returnVal.toEmailFields.Add(new CheckedListItem()
                    {
                        text = field.DisplayName,
                        Selected = mp.ToEmailFields.Contains(field.DisplayName),
                        value = field
                    });
                    returnVal.ccEmailFields.Add(new CheckedListItem()
                    {
                        text = field.DisplayName,
                        Selected = mp.CCEmailFields.Contains(field.DisplayName),
                        value = field
                    });
                }

            return returnVal;
        }

        public List<CheckedListItem> SelectedToEmail
        {
            // Filters on each read and returns a new list, so adding to or removing from the
            // result does not change toEmailFields.
            get { return toEmailFields.Where(item => (item.Selected == true)).ToList(); }
        }

        public List<CheckedListItem> SelectedCCEmail
        {
            get { return ccEmailFields.Where(item => (item.Selected == true)).ToList(); }
        }

        public int SelectedToEmailCount
        {
            // Re-runs the filter every time it is read.
            get { return SelectedToEmail.Count; }
        }

        public int SelectedCCEmailCount
        {
            get { return SelectedCCEmail.Count; }
        }

        /// <summary>
        /// Copies each setting that Load reads back into a new preset. LoadedPreset, IsEditMode and
        /// AdditionalAttachments are not carried across.
        /// </summary>
        public MergePreset ToMergePreset()
        {
            var returnVal = new MergePreset()
            {
                addToDocumentLibrary = AddToDocumentLibrary,
                attachmentTemplate = AttachmentTemplate,
                attachSelectedDocuments = AttachSelectedDocuments,
                bcc = Bcc,
                documentTemplate = DocumentTemplate,
                emailSubject = EmailSubject,
                emailTemplate = EmailTemplate,
                mergeLookup = MergeLookup,
                mergeRecord = MergeRecord,
                mergeSelection = MergeSelection,
                mergeToDocument = MergeToDocument,
                mergeToEmail = MergeToEmail,
                openDocuments = OpenDocuments,
                pdfAttachment = PdfAttachment,
                pdfDocument = PdfDocument,
                promptBeforeMerge = PromptBeforeMerge,
                saveAsFilenameTemplate = SaveAsFilenameTemplate,
                SendImmediately = SendImmediately,
                singleAttachment = SingleAttachment,
                singleDocument = SingleDocument,
                taxRate = TaxRate,
                taxType = TaxType,
                wordAttachment = WordAttachment,
                wordDocument = WordDocument,
           };

            // Recipients are stored by display text, the same key Load matches on. A field whose
            // display name changes between saving and loading comes back unticked.
            returnVal.ToEmailFields = new List<string>();
            foreach(CheckedListItem envelopeSrc in this.SelectedToEmail)
                returnVal.ToEmailFields.Add(envelopeSrc.text);

            returnVal.CCEmailFields = new List<string>();
            foreach (CheckedListItem envelopeSrc in this.SelectedCCEmail)
                returnVal.CCEmailFields.Add(envelopeSrc.text);

            return returnVal;
        }

        /// <summary>
        /// Returns one line per problem, each ended by AppendLine's newline, and an empty string
        /// means the settings passed. The email branch wins when both MergeToEmail and
        /// MergeToDocument are true, so the document settings are not checked in that case.
        /// </summary>
        public string ValidateSettings()
        {
            var returnVal = new StringBuilder();

            if (MergeToEmail == true)
            {
                // The message appears only when both templates are blank. One filled template is
                // enough to move on to the format checks.
                if (string.IsNullOrWhiteSpace(AttachmentTemplate) && string.IsNullOrWhiteSpace(EmailTemplate))
                    returnVal.AppendLine("Please select an email template for attachment renderer to attach to an email.");
                else
                {
                    // A format message needs all three conditions: a non-blank path, no file at
                    // that path, and no ".htm" in the text. An existing file passes whatever its
                    // extension, and a missing "report.html" also passes because it contains
                    // ".htm". Contains is case-sensitive, so a missing "REPORT.HTML" is reported.
                    if (!string.IsNullOrWhiteSpace(EmailTemplate) && !File.Exists(EmailTemplate))
                        if (!EmailTemplate.Contains(".htm"))
                            returnVal.AppendLine("Email template must be a html file.");

                    // The same rule applies with ".cshtml". For example, a missing "invoice.txt"
                    // gives the message, while a missing "invoice.cshtml" does not.
                    if (!string.IsNullOrWhiteSpace(AttachmentTemplate) && !File.Exists(AttachmentTemplate))
                        if (!AttachmentTemplate.Contains(".cshtml"))
                            returnVal.AppendLine("Attachment template must be a cshtml file.");
                }

                // Recipient fields are optional when Bcc holds text. The message is added only
                // when there is no To field, no CC field and Bcc is blank.
                if (SelectedToEmailCount == 0 && SelectedCCEmailCount == 0)
                    if (string.IsNullOrWhiteSpace(Bcc))
                        returnVal.AppendLine("Please select at least one To or CC email address field for this template.");
            }
            else if (MergeToDocument == true)
            {
                // Reads the backing field, which holds the same value as DocumentTemplate. A blank
                // path stops at the first message. Otherwise a missing path passes if it contains
                // ".docx" (case-sensitive), and an existing file passes whatever its extension.
                if (string.IsNullOrWhiteSpace(documentTemplate))
                    returnVal.AppendLine("Document template is blank");

                else if (!File.Exists(documentTemplate) && !documentTemplate.Contains(".docx"))
                    returnVal.AppendLine("Document template is not a valid document file.");
            }

            // Also empty when neither MergeToEmail nor MergeToDocument is true, since neither
            // branch runs then.
            return returnVal.ToString();
        }
    }
}
