using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using Act.Framework.MutableEntities;

namespace IxviVex.OneClickMerge {
	/// <summary>
	/// Holds one set of merge settings; every nullable option starts as null, and save and load
	/// read and write it with XmlSerializer.
	/// </summary>
	public class MergePreset : IDisposable {
		public MergePreset() {
		}
		private bool? _mergeRecord;
		private bool? _mergeLookup;
		private bool? _mergeSelection;
		private bool? _mergeToEmail;
		private bool? _mergeToDocument;
		private List<string> _ToEmailFields;
		private List<object> _ToEmailFieldDescriptors;
		private List<string> _CCEmailFields;
		private List<object> _CCEmailFieldDescriptors;
		private string _emailSubject;
		private string _emailTemplate;
		private string _attachmentTemplate;
		private string _bcc;
		private bool? _pdfAttachment;
		private bool? _wordAttachment;
		private bool? _pdfDocument;
		private bool? _wordDocument;
		private string _documentTemplate;
		/// <summary>
		/// This placeholder replaces the local templates folder prefix in the saved file, so the
		/// preset can move between machines.
		/// </summary>
		const string templateFolderTag = "{TEMPLATESFOLDER}";
		private string _taxType;
		private decimal? _taxRate;
		private bool? _openDocuments;
		private bool? _addToDocumentLibrary;
		private string _saveAsFilenameTemplate;
		private bool? _SendImmediately;
		private bool? _attachSelectedDocuments;
		private bool? _singleDocument;
		private bool? _singleAttachment;
		private bool? _promptBeforeMerge;
		private List<string> _AttachmentFiles;
		private string _FileName;
		/// <summary>
		/// Whether to schedule an activity
		/// </summary>
		private bool _ScheduleActivity;
		/// <summary>
		/// The type of activity
		/// </summary>
		private string _ActivityType;
		/// <summary>
		/// The Table name that the activity will regard
		/// </summary>
		private string _ActivityRegarding;
		/// <summary>
		/// A math expression that defines how many additional days before the activity should be started
		/// </summary>
		private string _ActivityOffset;
		/// <summary>
		/// A math expression that defines how many days the activity should run for
		/// </summary>
		private string _ActivityDuration;
		/// <summary>
		/// A math expression that defines when the alarm should sound
		/// </summary>
		private string _ActivityAlarm;
		/// <summary>
		/// A simple string that defines the Priority of the calculated activity
		/// </summary>
		private string _ActivityPriority;
		/// <summary>
		/// A simple string that defines the Location of the calculated activity
		/// </summary>
		private string _ActivityLocation;
		/// <summary>
		/// A simple string that defines the ScheduledFor of the calculated activity
		/// </summary>
		private string _ActivityScheduledFor;
		[DataMember()]	public bool? mergeRecord	{
			get { return this._mergeRecord; }
			set { this._mergeRecord = value; }
		}
		[DataMember()]		public bool? mergeLookup		{
			get { return this._mergeLookup; }
			set { this._mergeLookup = value; }
		}
		[DataMember()]		public bool? mergeSelection		{
			get { return this._mergeSelection; }
			set { this._mergeSelection = value; }
		}
		[DataMember()]		public bool? mergeToEmail		{
			get { return this._mergeToEmail; }
			set { this._mergeToEmail = value; }
		}
		[DataMember()]		public bool? mergeToDocument		{
			get { return this._mergeToDocument; }
			set { this._mergeToDocument = value; }
		}
		/// <summary>
		/// These field names are the persisted form of the To recipients. The descriptor lists are
		/// the ones GetToFields and GetCCFields read.
		/// </summary>
		[DataMember()]		public List<string> ToEmailFields		{
			get { return this._ToEmailFields; }
			set { this._ToEmailFields = value; }
		}
		/// <summary>
		/// GetToFields uses only the MutableEntityFieldDescriptor and RelatedContactField items in
		/// this list.
		/// </summary>
		[IgnoreDataMember(), XmlIgnore()]		public List<object> ToEmailFieldDescriptors		{
			get { return this._ToEmailFieldDescriptors; }
			set { this._ToEmailFieldDescriptors = value; }
		}
		[DataMember()]		public List<string> CCEmailFields		{
			get { return this._CCEmailFields; }
			set { this._CCEmailFields = value; }
		}
		[IgnoreDataMember(), XmlIgnore()]		public List<object> CCEmailFieldDescriptors		{
			get { return this._CCEmailFieldDescriptors; }
			set { this._CCEmailFieldDescriptors = value; }
		}
		[DataMember()]		public string emailSubject		{
			get { return this._emailSubject; }
			set { this._emailSubject = value; }
		}
		[DataMember()]		public string emailTemplate		{
			get { return this._emailTemplate; }
			set { this._emailTemplate = value; }
		}
		[DataMember()]		public string attachmentTemplate		{
			get { return this._attachmentTemplate; }
			set { this._attachmentTemplate = value; }
		}
		[DataMember()]		public string bcc		{
			get { return this._bcc; }
			set { this._bcc = value; }
		}
		[DataMember()]		public bool? pdfAttachment		{
			get { return this._pdfAttachment; }
			set { this._pdfAttachment = value; }
		}
		[DataMember()]		public bool? wordAttachment		{
			get { return this._wordAttachment; }
			set { this._wordAttachment = value; }
		}
		[DataMember()]		public bool? pdfDocument		{
			get { return this._pdfDocument; }
			set { this._pdfDocument = value; }
		}
		[DataMember()]		public bool? wordDocument		{
			get { return this._wordDocument; }
			set { this._wordDocument = value; }
		}
		[DataMember()]		public string documentTemplate		{
			get { return this._documentTemplate; }
			set { this._documentTemplate = value; }
		}
		[DataMember()]		public string taxType		{
			get { return this._taxType; }
			set { this._taxType = value; }
		}
		/// <summary>
		/// This is null when no rate has been chosen. Both save branches write it together with
		/// taxType.
		/// </summary>
		[DataMember()]		public decimal? taxRate		{
			get { return this._taxRate; }
			set { this._taxRate = value; }
		}
		[DataMember()]		public bool? openDocuments		{
			get { return this._openDocuments; }
			set { this._openDocuments = value; }
		}
		[DataMember()]		public bool? addToDocumentLibrary		{
			get { return this._addToDocumentLibrary; }
			set { this._addToDocumentLibrary = value; }
		}
		[DataMember()]		public string saveAsFilenameTemplate		{
			get { return this._saveAsFilenameTemplate; }
			set { this._saveAsFilenameTemplate = value; }
		}
		[DataMember()]		public bool? SendImmediately		{
			get { return this._SendImmediately; }
			set { this._SendImmediately = value; }
		}
		[DataMember()]		public bool? attachSelectedDocuments		{
			get { return this._attachSelectedDocuments; }
			set { this._attachSelectedDocuments = value; }
		}
		/// <summary>
		/// A flag to say whether all documents to be merged into a single attachment (even when there are multiple main table records)
		/// </summary>
		[DataMember()]		public bool? singleDocument		{
			get { return this._singleDocument; }
			set { this._singleDocument = value; }
		}
		[DataMember()]		public bool? singleAttachment		{
			get { return this._singleAttachment; }
			set { this._singleAttachment = value; }
		}
		[DataMember()]		public bool? promptBeforeMerge		{
			get { return this._promptBeforeMerge; }
			set { this._promptBeforeMerge = value; }
		}
		/// <summary>
		/// any fixed attachments to accompany the document (for example, T&amp;Cs etc.)
		/// </summary>
		[DataMember()]		public List<string> AdditionalAttachments		{
			// The backing field has a different name from the property, and the property name is
			// the one that appears in the saved XML.
			get { return this._AttachmentFiles; }
			set { this._AttachmentFiles = value; }
		}
		/// <summary>
		/// The path and filename of the settings file
		/// </summary>
		[IgnoreDataMember(), XmlIgnore()]	public string FileName	{
			get { return this._FileName; }
			set { this._FileName = value; }
		}
		/// <summary>
		/// Whether to schedule an activity
		/// </summary>
		[DataMember()]		public bool ScheduleActivity		{
			get { return this._ScheduleActivity; }
			set { this._ScheduleActivity = value; }
		}
		/// <summary>
		/// The type of activity
		/// </summary>
		[DataMember()]		public string ActivityType		{
			get { return this._ActivityType; }
			set { this._ActivityType = value; }
		}
		/// <summary>
		/// The Table name that the activity will regard
		/// </summary>
		[DataMember()]		public string ActivityRegarding		{
			get { return this._ActivityRegarding; }
			set { this._ActivityRegarding = value; }
		}
		/// <summary>
		/// A math expression that defines how many additional days before the activity should be started
		/// </summary>
		[DataMember()]		public string ActivityOffset		{
			get { return this._ActivityOffset; }
			set { this._ActivityOffset = value; }
		}
		/// <summary>
		/// A math expression that defines how many days the activity should run for
		/// </summary>
		[DataMember()]		public string ActivityDuration		{
			get { return this._ActivityDuration; }
			set { this._ActivityDuration = value; }
		}
		/// <summary>
		/// A math expression that defines when the alarm should sound
		/// </summary>
		[DataMember()]		public string ActivityAlarm		{
			get { return this._ActivityAlarm; }
			set { this._ActivityAlarm = value; }
		}
		/// <summary>
		/// A simple string that defines the Priority of the calculated activity
		/// </summary>
		[DataMember()]		public string ActivityPriority		{
			get { return this._ActivityPriority; }
			set { this._ActivityPriority = value; }
		}
		/// <summary>
		/// A simple string that defines the Location of the calculated activity
		/// </summary>
		[DataMember()]		public string ActivityLocation		{
			get { return this._ActivityLocation; }
			set { this._ActivityLocation = value; }
		}
		/// <summary>
		/// A simple string that defines the ScheduledFor of the calculated activity
		/// </summary>
		[DataMember()]		public string ActivityScheduledFor		{
			get { return this._ActivityScheduledFor; }
			set { this._ActivityScheduledFor = value; }
		}

		/// <summary>
		/// Builds the attachment markers for all the additional attachments
		/// </summary>
		public string SaveAdditionalAttachments() {
			var sb = new StringBuilder();

			if (AdditionalAttachments != null) {
				if (AdditionalAttachments.Count > 0) {
					foreach (string f in AdditionalAttachments) {
						// Each path is inserted exactly as stored between the opening and closing
						// markers, with no escaping. A path that contains the marker text is not
						// distinguished from a real marker.
						sb.AppendFormat(":-1.5280+Attach:{0}:-1.5280-Attach:\n", f);
					}
				}
			}



			return sb.ToString();
		}
		public string GetCCFields() {
			if (CCEmailFieldDescriptors != null) {
				var ccEmailFieldNames = new StringBuilder();
				foreach (var obj in CCEmailFieldDescriptors) {
					if (obj is MutableEntityFieldDescriptor) {
						// A plain field is written as "Table.Column". For example,
						// "Contact.EMAIL," is added here.
						ccEmailFieldNames.Append((obj as MutableEntityFieldDescriptor).TableName + "." + (obj as MutableEntityFieldDescriptor).ColumnName + ",");
					} else if (obj is RelatedContactField) {
						// A related-contact field gets its relationship as a prefix, for example
						// "Manager.Contact.EMAIL,". Descriptors of any other type are skipped
						// without notice.
						ccEmailFieldNames.AppendFormat("{0}.{1}.{2},", (obj as RelatedContactField).Relationship, (obj as RelatedContactField).FieldDescriptor.TableName, (obj as RelatedContactField).FieldDescriptor.ColumnName);
					}
				}
				// Every entry ends with a comma, so the trailing one is trimmed.
				// "Contact.EMAIL,Manager.Contact.EMAIL," becomes
				// "Contact.EMAIL,Manager.Contact.EMAIL".
				return ccEmailFieldNames.ToString().TrimEnd(',');
			}
			return null;
		}
		public string GetToFields() {

			if (ToEmailFieldDescriptors != null) {
				var emailFieldNames = new StringBuilder();
				foreach (var obj in ToEmailFieldDescriptors) {
					if (obj is MutableEntityFieldDescriptor) {
						emailFieldNames.Append(((MutableEntityFieldDescriptor)obj).TableName + "." + ((MutableEntityFieldDescriptor)obj).ColumnName + ",");
					} else if (obj is RelatedContactField) {
						emailFieldNames.AppendFormat("{0}.{1}.{2},", ((RelatedContactField)obj).Relationship, ((RelatedContactField)obj).FieldDescriptor.TableName, ((RelatedContactField)obj).FieldDescriptor.ColumnName);
					}
				}
				return emailFieldNames.ToString().TrimEnd(',');
			}
			return null;
		}

		public static MergePreset load(string filename) {
			try {
				if (File.Exists(filename)) {
					var serializer = new XmlSerializer(typeof(MergePreset));
					using (Stream reader = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
						// The template fields must be localised after deserialising, because the
						// file stores them in placeholder form.
						var mp = (MergePreset)serializer.Deserialize(reader);
						// FileName is ignored for serialisation, so it is restored here from the
						// path that was actually read.
						mp.FileName = filename;
						mp.LocaliseTemplateNames();
						return mp;
					}
				}
			} catch (Exception fe) {
				// The failure is only written to standard error. The caller cannot tell a failed
				// load from a missing file.
				Console.Error.WriteLine("Failed to load " + filename + ": " + fe.Message);
			}
			return new MergePreset();
		}

		/// <summary>
		/// Save the preset values
		/// </summary>
		public void save( string filename = null, bool saveAllSettings = false) {
			try
			{			
				// When no path is given, the settings go to MailMerge.previousSettingsFilename.
				filename = filename ?? MailMerge.previousSettingsFilename;
				// This rewrites the template fields on this instance itself, not on a copy, so
				// after a save they keep the placeholder form until LocaliseTemplateNames runs
				// again.
				NormaliseTemplateNames();
				var serializer = new XmlSerializer(typeof(MergePreset));
				using (var writer = new StreamWriter(filename, false))
				{
					if (saveAllSettings)
					{
						serializer.Serialize(writer, this);
					}
					else
					{
						// Comparing with true treats null as false. If both targets are true, the
						// document branch wins and the email settings are not written.
						if (this.mergeToDocument == true)
						{
							// Only the document-related settings are copied, so every other
							// property is written in its default state.
							var p = new MergePreset
							{
								addToDocumentLibrary = this.addToDocumentLibrary,
								documentTemplate = this.documentTemplate,
								mergeLookup = this.mergeLookup,
								mergeRecord = this.mergeRecord,
								mergeSelection = this.mergeSelection,
								mergeToDocument = this.mergeToDocument,
								openDocuments = this.openDocuments,
								pdfDocument = this.pdfDocument,
								promptBeforeMerge = this.promptBeforeMerge,
								saveAsFilenameTemplate = this.saveAsFilenameTemplate,
								singleDocument = this.singleDocument,
								taxRate = this.taxRate,
								taxType = this.taxType,
								wordDocument = this.wordDocument
							};
							serializer.Serialize(writer, p);
						}
						else
						{
							if (this.mergeToEmail == true)
							{
								// Only the email-related settings are copied. The list properties
								// are shared references, not copies of the lists.
								var p = new MergePreset
								{
									addToDocumentLibrary = this.addToDocumentLibrary,
									attachmentTemplate = this.attachmentTemplate,
									AdditionalAttachments = this.AdditionalAttachments,
									attachSelectedDocuments = this.attachSelectedDocuments,
									bcc = this.bcc,
									CCEmailFields = this.CCEmailFields,
									emailSubject = this.emailSubject,
									emailTemplate = this.emailTemplate,
									mergeLookup = this.mergeLookup,
									mergeRecord = this.mergeRecord,
									mergeSelection = this.mergeSelection,
									mergeToEmail = this.mergeToEmail,
									pdfAttachment = this.pdfAttachment,
									promptBeforeMerge = this.promptBeforeMerge,
									saveAsFilenameTemplate = this.saveAsFilenameTemplate,
									SendImmediately = this.SendImmediately,
									singleAttachment = this.singleAttachment,
									taxRate = this.taxRate,
									taxType = this.taxType,
									ToEmailFields = this.ToEmailFields,
									wordAttachment = this.wordAttachment
								};
								serializer.Serialize(writer, p);
							}
							else
							{
								// With neither target chosen, every setting is written.
								serializer.Serialize(writer, this);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A save failure is written to standard error and passed on to the caller.
				Console.Error.WriteLine($"Failed to save mail merge settings to '{filename}'.\n\n{ex.Message}");
				throw;
			}
		}

		/// <summary>
		/// remove any embedded values that will be localised
		/// </summary>
		private void NormaliseTemplateNames() {
			// If templatepath is null, StartsWith throws. Inside save that exception is caught by
			// the handler below and nothing more is written.
			string replacer = ActLibrary.instance.templatepath;
			// StartsWith only decides whether a field is touched, but Replace then swaps every
			// occurrence of the path. For example, if templatepath is "C:\T", then "C:\T\a.adt"
			// becomes "{TEMPLATESFOLDER}\a.adt".
			if (!string.IsNullOrWhiteSpace(attachmentTemplate)) if (attachmentTemplate.StartsWith(replacer)) attachmentTemplate = attachmentTemplate.Replace(replacer, templateFolderTag);
			if(!string.IsNullOrWhiteSpace(emailTemplate)) if (emailTemplate.StartsWith(replacer)) emailTemplate = emailTemplate.Replace(replacer, templateFolderTag);
			if (!string.IsNullOrWhiteSpace(documentTemplate)) if ( documentTemplate.StartsWith(replacer)) documentTemplate = documentTemplate.Replace(replacer, templateFolderTag);
		}

		/// <summary>
		/// Replace any embedded paths that are for templates
		/// </summary>
		public void LocaliseTemplateNames() {
			// This is the reverse of NormaliseTemplateNames, and it must use the same templatepath
			// so that a saved placeholder expands back to a full path on this machine.
			string replacer = ActLibrary.instance.templatepath;
			// Only values that begin with the placeholder are expanded. Absolute paths outside the
			// templates folder pass through unchanged.
			if (!string.IsNullOrWhiteSpace(documentTemplate)) if (documentTemplate.StartsWith(templateFolderTag)) documentTemplate = documentTemplate.Replace(templateFolderTag, replacer);
			if(!string.IsNullOrWhiteSpace(emailTemplate)) if (emailTemplate.StartsWith(templateFolderTag)) emailTemplate = emailTemplate.Replace(templateFolderTag, replacer);
			if(!string.IsNullOrWhiteSpace(attachmentTemplate)) if(attachmentTemplate.StartsWith(templateFolderTag)) attachmentTemplate = attachmentTemplate.Replace(templateFolderTag, replacer);
		}

		/// <summary>
		/// Dispose method should perform no function
		/// </summary>
		public void Dispose() {
		}
	}
}
