/*
 * Checks how the Open XML merge reads a template's field code into a record type and field name,
 * and how it turns a record type and field name into text from a MergingRecords set. The first
 * test needs no session. The second test opens one logged-on session holding a contact, company,
 * group, opportunity with products and a second contact as "my record". It then runs every case
 * through processFIELD and compares the whole list at once, so a failure shows every value side by
 * side.
 */
using System.Linq;
using IxviVex.OneClickMerge;
using Xunit;

namespace OneClickMerge.Tests
{
    public class FieldCodeTests
    {
        /// <summary>The record type and field name a template's field code names, and whether it is a merge field.</summary>
        [Theory]
        [InlineData(@"MAIL MERGE ACT:CONTACT;City \* MERGEFORMAT", true, "CONTACT", "City")]
        [InlineData(@"MAIL MERGE CUSTOM:CUSTOM;mail_merge_tax_amount \* MERGEFORMAT", true, "CUSTOM", "mail_merge_tax_amount")]
        [InlineData("MAIL MERGE ACT:CONTACT;City", false, "CONTACT", null)]           // no space after the name
        [InlineData("MAIL MERGE ACT:MY RECORD;City x", false, "MY RECORD", null)]     // a space before the ';'
        [InlineData(@"MAIL MERGE ACT:CONTACT City \* MERGEFORMAT", false, null, null)] // no ';'
        [InlineData("MAIL MERGE CUSTOM:mail_merge_tax_amount x", false, null, null)]
        [InlineData(" PAGE ", false, null, null)]
        [InlineData(null, false, null, null)]
        public void ExtractActField_ReadsTypeAndName(string code, bool isMergeField, string type, string field)
        {
            // A null UI is passed because parsing a code needs no session. The expectations show
            // that the record type comes back even on a failed match, as long as the code has a
            // ';' after the colon. The field name is set only when the call returns true.
            bool found = new MailMergeOpenXML(null).ExtractActField(code, out string recordType, out string fieldName);

            // Comparing the three results as one array shows all of them in a single failure
            // message.
            Assert.Equal(new object[] { isMergeField, type, field }, new object[] { found, recordType, fieldName });
        }

        /// <summary>
        /// Each record type's value from the record set (case-insensitive, numbered variants too); a missing
        /// record, an unknown type or no type give ""; the CUSTOM aliases compute from the opportunity's
        /// products, freight and the tax rate (here 35.00 of products, 10.00 freight, 20 %).
        /// </summary>
        [Fact]
        public void ProcessField_ValuesFromRecordSetAndCustomAliases()
        {
            using (var s = new ActSession())
            {
                var ann = Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test");
                // Products come to 2 × 10 + 3 × 5 = 35, so with 10 freight the subtotal is 45 and
                // 20 % tax is 9, giving 54 with tax. Reading 45 as tax-inclusive gives 45 × 20 /
                // 120 = 7.5 included tax and 37.5 net.
                var ocm = new MergingRecords(ann)
                {
                    company = Data.Company(s, "Acme"),
                    group = Data.Set(s, s.Fw.Groups.CreateGroup(), "Name", "Team"),
                    opportunity = Data.Opportunity(s, "Big", 10m, ("Widget", 2m, 10m), ("Gadget", 3m, 5m)),
                    myRecord = Data.Contact(s, "Me Myself", "York", "me@example.test"),
                    tax_percent = 20m,
                    tax_type = "VAT"
                };
                // Holds only the contact and the tax rate, so the company and opportunity cases
                // expect "" and the tax amount expects null, as there is no opportunity to compute
                // from.
                var bare = new MergingRecords(ann) { tax_percent = 20m };
                var mm = new MailMergeOpenXML(s.UI);
                // Each tuple is the set, record type, field name and expected text. Type names in
                // any case and with a trailing digit (contact2, OPPORTUNITY2, CUSTOM3) expect the
                // same values as the plain names. Both sides format currency with C2 in the
                // current culture, so the test holds under any culture.
                var cases = new (MergingRecords ocm, string type, string field, string value)[]
                {
                    (ocm, "CONTACT", "City", "Leeds"), (ocm, "contact2", "E-mail", "ann@example.test"), (ocm, "COMPANY", "Name", "Acme"),
                    (ocm, "Group", "Name", "Team"), (ocm, "OPPORTUNITY2", "Source", "Big"), (ocm, "MYRECORD", "City", "York"),
                    (bare, "COMPANY", "Name", ""), (bare, "OPPORTUNITY", "Source", ""), (ocm, "PRODUCT", "Name", ""), (ocm, null, "City", ""), (ocm, "CONTACT", " ", ""),
                    (ocm, "CUSTOM", "mail_merge_opportunity_subtotal", 45m.ToString("C2")), (ocm, "CUSTOM", "mail_merge_total_freight", 10m.ToString("C2")),
                    (ocm, "CUSTOM", "mail_merge_tax_amount", 9m.ToString("C2")),
                    (ocm, "CUSTOM2", "mail_merge_total_with_tax", 54m.ToString("C2")),
                    (ocm, "CUSTOM", "mail_merge_included_tax", 7.5m.ToString("C2")),
                    (ocm, "CUSTOM3", "mail_merge_net_total", 37.5m.ToString("C2")),
                    (ocm, "CUSTOM", "mail_merge_tax_label", "VAT 20%"),
                    (ocm, "CUSTOM", "mail_merge_no_such_alias", null), (bare, "CUSTOM", "mail_merge_tax_amount", null),
                };

                // A false return would show as "(false)". No case expects it, so each call must
                // return true, and a null expectation means true with a null value.
                var values = cases.Select(c => mm.processFIELD(c.type, c.field, c.ocm, out string v) ? v : "(false)");

                Assert.Equal(cases.Select(c => c.value), values);
            }
        }
    }
}
