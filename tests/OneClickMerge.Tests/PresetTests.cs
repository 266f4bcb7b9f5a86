/*
 * Tests that merge presets survive a save and load through MergeViewModel and MergePreset. The
 * view model is built from the session's e-mail field descriptors, which become its selectable To
 * and CC lists. ToMergePreset then turns the wizard state into a preset that is saved as .ocm and
 * read back. The tests cover an e-mail preset whose template path is stored relative to the
 * templates folder, and a document preset that drops its e-mail settings. They also cover an
 * all-settings save with field objects in the descriptor lists, equality of related-contact
 * fields, and the validation messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxviVex.OneClickMerge;
using Xunit;

namespace OneClickMerge.Tests
{
    public class PresetTests
    {
        // the e-mail fields the merge wizard offers as To and CC choices
        static Act.Framework.MutableEntities.MutableEntityFieldDescriptor[] EmailFields(ActSession s)
        {
            // These descriptors are what the view model turns into toEmailFields and ccEmailFields
            // entries, matched later by their text.
            return s.Merge.GetDefaultApplicationState().emailFields;
        }

        [Fact]
        public void EmailPreset_SavedAndLoaded_KeepsSettingsTicksAndTemplateUnderTemplatesFolder()
        {
            using (var s = new ActSession())
            {
                var fields = EmailFields(s);
                // templatepath is joined directly to the file name, so it must end with a
                // separator. On save this prefix becomes {TEMPLATESFOLDER}, and on load it expands
                // back to the full path.
                string template = s.UI.templatepath + "offer.htm";
                var vm = new MergeViewModel(fields)
                {
                    MergeToEmail = true, MergeToDocument = false, MergeLookup = true, EmailTemplate = template,
                    EmailSubject = "Offer for [Contact.Company]", Bcc = "office@example.com", SendImmediately = true,
                    PdfAttachment = false, WordAttachment = true, TaxType = "VAT", TaxRate = 7.5m
                };
                // First throws if the session offers no field with this text. The test therefore
                // relies on "E-mail" and "Personal E-mail" being among the fields.
                vm.toEmailFields.First(f => f.text == "E-mail").Selected = true;
                vm.ccEmailFields.First(f => f.text == "Personal E-mail").Selected = true;
                string file = Path.Combine(s.Merge.GetSettingsMenuItemsFolder(), "Offer.ocm");

                // An empty string means no problem was found; ValidateSettings reports problems as
                // message text.
                Assert.Equal("", vm.ValidateSettings());
                vm.ToMergePreset().save(file);
                Assert.Contains("<emailTemplate>{TEMPLATESFOLDER}offer.htm</emailTemplate>", File.ReadAllText(file));
                // Load takes the preset and the same field list, so the saved To and CC names can
                // be matched back to selectable fields.
                var back = MergeViewModel.Load(MergePreset.load(file), fields);

                // The expected values line up one to one with the properties listed after them.
                // LoadedPreset must equal the file the preset was read from.
                Assert.Equal(new object[] { true, true, template, "Offer for [Contact.Company]", "office@example.com", true, false, true, "VAT", 7.5m, file },
                    new object[] { back.MergeToEmail, back.MergeLookup, back.EmailTemplate, back.EmailSubject, back.Bcc,
                        back.SendImmediately, back.PdfAttachment, back.WordAttachment, back.TaxType, back.TaxRate, back.LoadedPreset });
                Assert.Equal(new[] { "E-mail" }, back.SelectedToEmail.Select(f => f.text));
                Assert.Equal(new[] { "Personal E-mail" }, back.SelectedCCEmail.Select(f => f.text));
            }
        }

        [Fact]
        public void DocumentPreset_StoresNoEmailSettings()
        {
            using (var s = new ActSession())
            {
                var fields = EmailFields(s);
                string template = s.UI.templatepath + "Quotes\\quote.docx";
                // MergeToEmail is never set, but Bcc, a subject and a To field are. The checks
                // below show that none of these are written for a document-only preset.
                var vm = new MergeViewModel(fields) { DocumentTemplate = template, PdfDocument = true, Bcc = "office@example.com", EmailSubject = "x" };
                vm.toEmailFields[0].Selected = true;
                string file = Path.Combine(s.Merge.GetSettingsMenuItemsFolder(), "Quote.ocm");

                // This uses the plain save, unlike the two-argument save in the next test.
                vm.ToMergePreset().save(file);
                var mp = MergePreset.load(file);

                Assert.Equal(template, mp.documentTemplate);
                Assert.Equal(true, mp.pdfDocument);
                Assert.Null(mp.bcc);
                Assert.Null(mp.emailSubject);
                // The To list comes back empty rather than null.
                Assert.Empty(mp.ToEmailFields);
            }
        }

        /// <summary>
        /// Saving all settings while the descriptor lists hold field objects writes a preset that loads
        /// back; a save that cannot write reaches the caller (the wizard's message, the migration's error list).
        /// </summary>
        [Fact]
        public void AllSettingsSave_WithFieldDescriptors_LoadsBack_FailureReachesCaller()
        {
            using (var s = new ActSession())
            {
                var email = EmailFields(s)[0];
                // The descriptor list mixes a plain field descriptor with a RelatedContactField
                // that wraps the same descriptor.
                var preset = new MergePreset
                {
                    mergeToEmail = true, bcc = "office@example.com", ToEmailFields = new List<string> { "E-mail" },
                    ToEmailFieldDescriptors = new List<object> { email, new RelatedContactField { Label = "Manager", Relationship = "Manager", FieldDescriptor = email } }
                };
                string file = Path.Combine(s.Merge.GetSettingsMenuItemsFolder(), "All.ocm");

                preset.save(file, true);
                var back = MergePreset.load(file);

                Assert.Equal(new object[] { true, "office@example.com", "E-mail" }, new object[] { back.mergeToEmail, back.bcc, back.ToEmailFields.Single() });
                // The "missing" folder is never created, so the write must fail. ThrowsAny accepts
                // any exception type.
                Assert.ThrowsAny<Exception>(() => preset.save(Path.Combine(s.Folder, "missing", "All.ocm"), true));
            }
        }

        /// <summary>Related-contact fields with equal labels are one entry in a set or a distinct list.</summary>
        [Fact]
        public void RelatedContactField_EqualLabels_SameEntry()
        {
            // The second field has no Relationship. The two still count as one, so neither
            // equality nor hashing depends on Relationship.
            var fields = new[] { new RelatedContactField { Label = "Manager", Relationship = "Manager" }, new RelatedContactField { Label = "Manager" } };

            // HashSet relies on GetHashCode and Equals, and Distinct uses the default equality
            // comparer, so both must agree on these two fields.
            Assert.Single(new HashSet<RelatedContactField>(fields));
            Assert.Single(fields.Distinct());
        }

        [Fact]
        public void ValidateSettings_ReportsBlankDocumentTemplateAndEmailWithoutRecipient()
        {
            // A template name made of a single space counts as blank.
            var doc = new MergeViewModel() { DocumentTemplate = " " };
            var mail = new MergeViewModel() { MergeToEmail = true, EmailTemplate = "mail.htm" };
            // A Bcc address alone is enough recipient for an e-mail merge: no To or CC field is
            // selected here.
            var bccOnly = new MergeViewModel() { MergeToEmail = true, EmailTemplate = "mail.htm", Bcc = "office@example.com" };

            // The messages are compared after Trim, so ValidateSettings may wrap them in
            // whitespace or line breaks.
            Assert.Equal("Document template is blank", doc.ValidateSettings().Trim());
            Assert.Equal("Please select at least one To or CC email address field for this template.", mail.ValidateSettings().Trim());
            Assert.Equal("", bccOnly.ValidateSettings());
        }
    }
}
