/*
 * Lets the user edit a merge preset through a MergeViewModel held in the window's DataContext. The
 * constructor builds that view model from the preset and the record set's email fields. Every
 * handler reads the view model back from DataContext rather than keeping a copy, because Load and
 * Clear replace it outright. Template pickers check the chosen file through the MailMerge object
 * before accepting it. Merge, Send and the save buttons all go through Save, which validates the
 * settings, converts them back to a MergePreset and writes it.
 */
using Act.Shared.Containers;
using Act.Shared.Licensing;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IxviVex.OneClickMerge {
    /// <summary>
    /// Interaction logic for MergeWizard.xaml
    /// </summary>
    public partial class MergeWizard : Window {
        /// <summary>
        /// Set to true by any successful Save, whether from Merge, Send, Save or Save As, and never
        /// cleared in this window, so a caller can check after the dialog closes whether settings
        /// were written.
        /// </summary>
        public bool newPresetsCreated {  get;  set; }

        /// <summary>
        /// Replaced by the view model's conversion on each successful Save, so after Merge or Send
        /// it holds the settings the user confirmed rather than the preset passed in.
        /// </summary>
        public MergePreset mergeSettings { get; set; }
        /// <summary>
        /// Taken from the record set at construction and reused by Clear, while Load reads the same
        /// fields from appState again.
        /// </summary>
        private Act.Framework.MutableEntities.MutableEntityFieldDescriptor[] emailFields { get; set; }

        public MergingRecords appState { get; set; }

        public MailMerge ocm { get; set; }

        /// <summary>
        /// The null lists are replaced on the caller's preset object itself, so the caller sees the
        /// empty lists too.
        /// </summary>
        public MergeWizard(MergePreset preset, MergingRecords records, MailMerge mailMerge, bool isEditMode) {
            InitializeComponent();

            // A new preset has no To or CC lists, which Load cannot read.
            if (preset.ToEmailFields == null) preset.ToEmailFields = new System.Collections.Generic.List<string>();
            if (preset.CCEmailFields == null) preset.CCEmailFields = new System.Collections.Generic.List<string>();

            mergeSettings = preset;
            appState = records;
            emailFields = records.emailFields;
            ocm = mailMerge;

            var vm = MergeViewModel.Load(preset, emailFields);
            vm.IsEditMode = isEditMode;
            this.DataContext = vm;

            // Editing a preset only saves it, so there is nothing to merge or send.
            if (isEditMode) {
                // Save, Save As, Load and Clear stay visible in edit mode.
                MergeButton.Visibility = Visibility.Collapsed;
                SendImmediatelyButton.Visibility = Visibility.Collapsed;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }

        private void MergeToEmailButton_Checked(object sender, RoutedEventArgs e) {
        }

        private void MergeToDocumentButton_Checked(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Document, email and attachment template pickers share one pattern: a file must pass
        /// VerifyTemplate before its path is stored in the view model.
        /// </summary>
        private void SelectDocumentTemplateButton_Click(object sender, RoutedEventArgs e) {
            var ofd = new OpenFileDialog();
            ofd.Filter = "docx (Word Templates)|*.docx";
            ofd.InitialDirectory = ActLibrary.instance.templatepath;
            if (ofd.ShowDialog() == true) {
                this.IsEnabled = false;
                // VerifyTemplate runs on a pool thread, but Result blocks the UI thread until it
                // returns; the window is disabled meanwhile and re-enabled at the end of the
                // handler, even when the picker was cancelled.
                var verified = Task.Run(() => { return ocm.VerifyTemplate(ofd.FileName); }).Result;
                // A template that fails the check clears the field instead of keeping the earlier
                // choice.
                if (!verified) {
                    ((MergeViewModel)this.DataContext).DocumentTemplate = "";
                }
                else {
                    ((MergeViewModel)this.DataContext).DocumentTemplate = ofd.FileName;
                    // Putting the caret at the end scrolls a long path so the file name stays in
                    // view.
                    DocumentTemplateTextBox.CaretIndex = DocumentTemplateTextBox.Text.Length;
                }
            }
            this.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern as the document picker, storing the result in EmailTemplate.
        /// </summary>
        private void SelectMessageTemplateButton_Click(object sender, RoutedEventArgs e) {
            var ofd = new OpenFileDialog();
            ofd.Filter = "docx (Word Templates)|*.docx";
            ofd.InitialDirectory = ActLibrary.instance.templatepath;
            if (ofd.ShowDialog() == true) {
                this.IsEnabled = false;
                var verified = Task.Run(() => { return ocm.VerifyTemplate(ofd.FileName); }).Result;
                if (!verified) {
                    ((MergeViewModel)this.DataContext).EmailTemplate = "";
                }
                else {
                    ((MergeViewModel)this.DataContext).EmailTemplate = ofd.FileName;
                    EmailTemplateTextBox.CaretIndex = EmailTemplateTextBox.Text.Length;
                }
            }
            this.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern again, storing the result in AttachmentTemplate.
        /// </summary>
        private void SelectAttachmentTemplateButton_Click(object sender, RoutedEventArgs e) {
            var ofd = new OpenFileDialog();
            ofd.Filter = "docx (Word Templates)|*.docx";
            ofd.InitialDirectory = ActLibrary.instance.templatepath;
            if (ofd.ShowDialog() == true) {
                this.IsEnabled = false;
                var verified = Task.Run(() => { return ocm.VerifyTemplate(ofd.FileName); }).Result;
                if (!verified) {
                    ((MergeViewModel)this.DataContext).AttachmentTemplate = "";
                }
                else {
                    ((MergeViewModel)this.DataContext).AttachmentTemplate = ofd.FileName;
                    AttachmentTemplateTextBox.CaretIndex = AttachmentTemplateTextBox.Text.Length;
                }
            }
            this.IsEnabled = true;
        }

        /// <summary>
        /// SendImmediately is set before Save so that ToMergePreset captures it. If validation or
        /// writing fails, the dialog stays open.
        /// </summary>
        private void MergeButton_Click(object sender, RoutedEventArgs e) {
            ((MergeViewModel)this.DataContext).SendImmediately = false;
            if (!Save(null, true)) return;
            this.DialogResult = true;
            this.Close();
        }

        private void SendImmediatelyButton_Click(object sender, RoutedEventArgs e) {
            ((MergeViewModel)this.DataContext).SendImmediately = true;
            // Sending saves the same way as Merge; only the SendImmediately flag differs.
            if (!Save(null, true)) return;
            DialogResult = true;
            this.Close();

        }

        /// <summary>
        /// With no preset file loaded or saved yet, Save falls through to Save As so that a file
        /// name is chosen.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(((MergeViewModel)this.DataContext).LoadedPreset)) {
                SaveAsButton_Click(sender, e);
                return;
            }
            Save(((MergeViewModel)this.DataContext).LoadedPreset);
        }

        private void SaveAsButton_Click(object sender, RoutedEventArgs e) {
            var dialog = new SaveFileDialog();
            dialog.Filter = "OCM Files (ocm: files)" + "|" + MailMerge.menuFileExtenstion;
            dialog.InitialDirectory = ActLibrary.instance.templatepath;
            if (dialog.ShowDialog() != true) return;
            if (!Save(dialog.FileName)) return;
            MessageBox.Show("Settings Saved", "Settings Information", MessageBoxButton.OK, MessageBoxImage.Information);
            ((MergeViewModel)this.DataContext).LoadedPreset = dialog.FileName;
        }

        /// <summary>
        /// Returns false without writing when ValidateSettings returns non-blank text, which is
        /// shown to the user. An exception from the conversion or the write is also shown and
        /// returns false.
        /// </summary>
        private bool Save(string filename, bool saveAllSettings = false) {
            bool result = false;
            MergeViewModel vm = (MergeViewModel)this.DataContext;
            string validate = vm.ValidateSettings();
            if (!string.IsNullOrWhiteSpace(validate)) {
                MessageBox.Show(validate ?? "", "Invalid Configuration", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            try {
                // mergeSettings is replaced before the write, so it already holds the new settings
                // even if save then throws.
                mergeSettings = vm.ToMergePreset();
                mergeSettings.save(filename, saveAllSettings);
                newPresetsCreated = true;
                result = true;
           
            } catch (Exception ex) {
                MessageBox.Show($"An error occurred while trying to save to the file:\n{Logging.InnerExceptionMessage(ex)}\nusing file settings {filename}", "Settings not Saved", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return result;
        }


        private void LoadButton_Click(object sender, RoutedEventArgs e) {
            var dialog = new OpenFileDialog();
            // Loading starts in the default preset folder, while the save dialogs start in the
            // template path.
            dialog.InitialDirectory = applicationState.DefaultPresetFolder;
            dialog.Filter = "OCM Files (" + "*" + MailMerge.menuFileExtenstion + "; **.json" + ")|" + "*" + MailMerge.menuFileExtenstion;
            if (dialog.ShowDialog() != true) return;

            try {
                var preset = MergePreset.load(dialog.FileName);
                // A loaded preset replaces the whole view model. If load throws, the current
                // settings stay as they were.
                this.DataContext = MergeViewModel.Load(preset, appState.emailFields);
                MessageBox.Show("Settings Loaded", "Settings Information", MessageBoxButton.OK, MessageBoxImage.Information);
            } catch(Exception ex) {
                System.Windows.MessageBox.Show($"Unable to load settings:\n{Logging.InnerExceptionMessage(ex)} loading file {dialog.FileName}", "Unable to Load Settings File", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e) {
            // Discards every current entry by building a fresh view model from the same email
            // fields.
            this.DataContext = new MergeViewModel(emailFields);
        }

    }
}
