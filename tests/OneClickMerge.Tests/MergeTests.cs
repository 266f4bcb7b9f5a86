/*
 * Runs the add-on's merge end to end over an ActSession. Data fills contacts, companies and
 * opportunities through the add-on's own setters, GetRecordCombinations turns a selection into
 * record sets, and RunWorker drives the private background merge with a MergePreset. Document
 * merges are checked through the histories attached to the contact. E-mail merges are checked
 * through the messages Outlook's Application collects in SentItems or DisplayedItems. Those lists
 * are static, so RunEmail clears them before each e-mail merge, and the assembly runs tests one at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using IxviVex.OneClickMerge;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;
using static OneClickMerge.Tests.Templates;

namespace OneClickMerge.Tests
{
    /// <summary>Records for the merge tests, filled through the add-on's own field setters.</summary>
    static class Data
    {
        /// <summary>
        /// Takes field names and values as alternating pairs, sets each through setField and saves
        /// once with Update; an odd count fails on the missing value.
        /// </summary>
        public static T Set<T>(ActSession s, T rec, params object[] fieldsAndValues) where T : MutableEntity
        {
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
                s.UI.MutableEntities.setField(rec, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
            rec.Update();
            return rec;
        }

        public static Contact Contact(ActSession s, string name, string city, string email)
        {
            // FullName is set directly on the contact rather than through setField; City and
            // E-mail follow, and then the record is saved.
            Contact c = s.Fw.Contacts.CreateContact();
            c.FullName = name;
            return Set(s, c, "City", city, "E-mail", email);
        }

        public static Company Company(ActSession s, string name) => Set(s, s.Fw.Companies.CreateCompany(), "Name", name);

        /// <summary>
        /// An opportunity with freight and product lines given as (name, quantity, price); its name is also
        /// its Source, which a field code can name (a code's field name ends at the first space).
        /// </summary>
        public static Opportunity Opportunity(ActSession s, string name, decimal freight, params (string, decimal, decimal)[] products)
        {
            // amt_freight is the currency user field that ActSession adds before logon; the
            // product lines are added only after the opportunity has been saved.
            Opportunity o = Set(s, s.Fw.Opportunities.CreateOpportunity(), "Opportunity Name", name, "Source", name, "amt_freight", freight);
            // For ("Widget", 2, 10), the price 10 is passed before the quantity 2 in
            // new_OpportunityProduct's argument order.
            foreach (var (n, q, p) in products)
                s.UI.Opportunities.new_OpportunityProduct(n, 1m, p, q, o);
            return o;
        }

        /// <summary>Calls a private instance method (the add-on's WPF-free steps) by name and argument types.</summary>
        public static T Call<T>(object target, string method, params object[] args) =>
            (T)target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);
    }

    public class MergeTests
    {
        /// <summary>
        /// Runs the private MergeWorker_DoWork as MergeDocument's ProgressForm does (a BackgroundWorker
        /// reporting progress, the record sets as argument) and returns the summary; fails after 60 s.
        /// </summary>
        internal static string RunWorker(MailMerge merge, MergePreset preset, List<MergingRecords> sets)
        {
            // The preset goes on the MailMerge before the worker starts, so the run uses it.
            merge.mergeSettings = preset;
            var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // Binding the private handler by reflection lets the test run the merge without its
            // progress form.
            worker.DoWork += (DoWorkEventHandler)Delegate.CreateDelegate(typeof(DoWorkEventHandler), merge,
                typeof(MailMerge).GetMethod("MergeWorker_DoWork", BindingFlags.Instance | BindingFlags.NonPublic));
            RunWorkerCompletedEventArgs done = null;
            var finished = new ManualResetEventSlim();
            worker.RunWorkerCompleted += (o, e) => { done = e; finished.Set(); };
            // RunWorkerAsync captures the current context for its completion callback, so the
            // context is cleared only around that call and restored in finally, even if the start
            // throws.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null); // completion on the thread pool, not the test's context
            try { worker.RunWorkerAsync(sets); }
            finally { SynchronizationContext.SetSynchronizationContext(context); }
            // Blocks until the completion handler signals; a merge that never completes fails here
            // after 60 s instead of hanging the test run.
            Assert.True(finished.Wait(60000), "the merge did not finish within 60 s");
            // Error is checked first because reading Result after a failed run throws instead of
            // returning the summary.
            Assert.Null(done.Error);
            return (string)done.Result;
        }

        /// <summary>
        /// Fields appear in both {…} and &lt;…&gt; forms. The first test's expected text places the
        /// first two paragraphs' merged lines after the body and the table.
        /// </summary>
        static string DocumentTemplate(ActSession s) => Save(Path.Combine(s.Folder, "Letter.docx"),
            P("To {CONTACT;Contact} at <COMPANY;Name> on {DATE}"),
            P("{CONTACT;City} page {PAGE} of <NUMPAGES>"),
            P("Dear {CONTACT;Contact}, your offer {OPPORTUNITY;Source} from {COMPANY;Name}."),
            P("Deliver to <CONTACT;City> by post on <DATE>."),
            Table("{PRODUCT;Name}|{PRODUCT;Quantity}", "|"));

        /// <summary>
        /// A contact with a company and two opportunities selected gives two record sets; each becomes a
        /// library document on the contact holding the set's values, products and the text around the fields.
        /// </summary>
        [Fact]
        public void MergeToDocuments_AttachesMergedDocumentToEachPrimaryRecord()
        {
            using (var s = new ActSession())
            {
                Contact ann = Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test");
                Company acme = Data.Company(s, "Acme");
                Opportunity big = Data.Opportunity(s, "Big", 10m, ("Widget", 2m, 10m), ("Gadget", 3m, 5m), ("Sprocket", 1m, 1m));
                Opportunity small = Data.Opportunity(s, "Small", 0m, ("Bolt", 7m, 1m));
                var selected = new MergingRecords(ann)
                {
                    companyList = s.Fw.Companies.GetCompanyAsCompanyList(acme),
                    opportunityList = s.Fw.Opportunities.GetOpportunitiesByID(null, big.ID, small.ID)
                };
                // One contact, one company and two opportunities give one record set per
                // opportunity, so two sets and two documents.
                var sets = Data.Call<List<MergingRecords>>(s.Merge, "GetRecordCombinations", ann, selected);
                var preset = new MergePreset { mergeToDocument = true, mergeRecord = true, documentTemplate = DocumentTemplate(s), pdfDocument = false, openDocuments = false, promptBeforeMerge = false };

                string summary = RunWorker(s.Merge, preset, sets);

                Assert.Equal("Completed merge, producing 2 documents from 2 record sets.", summary);
                // Each merged document is read back from a history attachment and the texts are
                // sorted, so Big's ("…offer Big…") comes before Small's.
                var docs = s.Fw.Histories.GetHistories(null, ann, null, false).Cast<Act.Framework.Histories.History>()
                    .Select(h => Read(h.AttachmentFileName)).OrderBy(t => t).ToList();
                Assert.Equal(2, docs.Count);
                // Big's three products appear as alternating name and quantity lines taken from
                // the table's field row.
                Assert.Equal(string.Join("\n", "Dear Ann Smith, your offer Big from Acme.", "Deliver to Leeds by post on 1.",
                    "", "", "Widget", "2", "Gadget", "3", "Sprocket", "1", "To Ann Smith at Acme on DATE1", "Leeds page PAGE1 of 1"), docs[0]);
                Assert.Contains("Dear Ann Smith, your offer Small from Acme.\n", docs[1]);
                Assert.Contains("Bolt\n7\n", docs[1]);
                // No field code of the form FieldCodeTests parses is left in either document.
                Assert.DoesNotContain("MAIL MERGE", docs[0] + docs[1]);
            }
        }

        [Fact]
        public void MergeToDocuments_MissingTemplate_CountsEverySetAsError()
        {
            using (var s = new ActSession())
            {
                Contact ann = Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test");
                // The template path points at a file that is never created.
                var preset = new MergePreset { mergeToDocument = true, documentTemplate = Path.Combine(s.Folder, "none.docx"), pdfDocument = false, openDocuments = false };

                // Two sets for the same contact, each of which fails on the missing template.
                string summary = RunWorker(s.Merge, preset, new List<MergingRecords> { new MergingRecords(ann), new MergingRecords(ann) });

                // The failures are counted on a second summary line, and no history is attached to
                // the contact.
                Assert.Equal("Completed merge, producing 0 documents from 2 record sets.\r\n2 errors occurred during the merge.", summary);
                Assert.Empty(s.Fw.Histories.GetHistories(null, ann, null, false).Cast<object>());
            }
        }
    
        static string RunEmail(ActSession s, MergePreset preset, List<MergingRecords> sets)
        {
            // Messages from earlier tests stay in these static lists, so both are emptied first.
            Outlook.Application.SentItems.Clear();
            Outlook.Application.DisplayedItems.Clear();
            return RunWorker(s.Merge, preset, sets);
        }

        [Fact]
        public void MergeToEmail_SendsMessageWithMergedSubjectAddressesBodyAndAttachment()
        {
            using (var s = new ActSession())
            {
                Contact ann = Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test");
                Company acme = Data.Company(s, "Acme");
                // Selecting a company with the contact gives a single record set.
                var sets = Data.Call<List<MergingRecords>>(s.Merge, "GetRecordCombinations", ann, new MergingRecords(ann) { companyList = s.Fw.Companies.GetCompanyAsCompanyList(acme) });
                // SendImmediately puts the message in SentItems; without it the message is only
                // displayed, as the attachment-only test expects.
                var preset = new MergePreset
                {
                    mergeToEmail = true, mergeRecord = true, pdfAttachment = false, SendImmediately = true,
                    emailTemplate = Save(Path.Combine(s.Folder, "Mail.docx"), null, null, P("Hello {CONTACT;Contact}, see attached.")),
                    attachmentTemplate = Save(Path.Combine(s.Folder, "Quote.docx"), null, null, P("Quote for {COMPANY;Name} in {CONTACT;City}")),
                    saveAsFilenameTemplate = "#mergeFileName [Company.Name]",
                    ToEmailFields = new List<string> { "E-mail" }, CCEmailFields = new List<string> { "E-mail" }, bcc = "office@example.test",
                    emailSubject = "EMAIL_TEMPLATE for [Contact.Contact] of [Company.Name], MERGE_DATE"
                };

                string summary = RunEmail(s, preset, sets);

                Assert.Equal("Completed merge, producing 1 email from 1 record sets.", summary);
                Outlook.MailItem mail = Assert.Single(Outlook.Application.SentItems);
                // EMAIL_TEMPLATE becomes the e-mail template's file name without extension,
                // "Mail". The bracketed fields become record values, and MERGE_DATE becomes
                // today's date as dd-MM-yyyy.
                Assert.Equal("Mail for Ann Smith of Acme, " + DateTime.Now.ToString("dd-MM-yyyy"), mail.Subject);
                // To ends with a semicolon after the address, CC stays null even though the preset
                // names the E-mail field for it, and BCC is the fixed address.
                Assert.Equal(new[] { "ann@example.test;", null, "office@example.test" }, new[] { mail.To, mail.CC, mail.BCC });
                Assert.Equal(new[] { Path.GetTempPath() + "aeak" }, mail.BodyFiles);
                // #mergeFileName followed by [Company.Name] gives the attachment its "Quote Acme"
                // base name in the temp folder.
                Assert.Equal(new[] { Path.GetTempPath() + "Quote Acmeak" }, mail.Attachments);
                // The merged files are compared through the bytes captured when they were added,
                // because the merge has already deleted the files, as the next assertion checks.
                Assert.Equal(new[] { "Hello Ann Smith, see attached.", "Quote for Acme in Leeds" }, mail.BodyContents.Concat(mail.Attachments.Contents).Select(Read));
                Assert.False(File.Exists(mail.BodyFiles[0]) || File.Exists(mail.Attachments[0]));
            }
        }

        /// <summary>Without a body template the merged attachment's temporary file is removed too.</summary>
        [Fact]
        public void MergeToEmail_AttachmentOnly_RemovesTemporaryAttachment()
        {
            using (var s = new ActSession())
            {
                Contact ann = Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test");
                var preset = new MergePreset
                {
                    mergeToEmail = true, pdfAttachment = false, SendImmediately = false, emailSubject = "Quote",
                    attachmentTemplate = Save(Path.Combine(s.Folder, "Quote.docx"), null, null, P("Quote for {CONTACT;Contact}"))
                };

                // With no body template and SendImmediately false, the message must only be
                // displayed.
                string summary = RunEmail(s, preset, new List<MergingRecords> { new MergingRecords(ann) });

                Assert.Equal("Completed merge, producing 1 email from 1 record sets.", summary);
                Outlook.MailItem mail = Assert.Single(Outlook.Application.DisplayedItems);
                // Without a body template nothing is inserted into the body.
                Assert.Empty(mail.BodyFiles);
                Assert.Equal("Quote for Ann Smith", Read(Assert.Single(mail.Attachments.Contents)));
                // The temporary merged attachment is gone once the message has been built.
                Assert.False(File.Exists(Assert.Single(mail.Attachments)));
            }
        }
    }
}
