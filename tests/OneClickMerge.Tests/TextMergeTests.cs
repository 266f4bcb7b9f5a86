/*
 * Tests MailMerge.textMerge.MergeText, which replaces bracketed record tags in a line of text. The
 * tests cover formats, case keywords, tags whose fields are empty, tags it does not know and the
 * today keyword.
 */
using System;
using IxviVex.OneClickMerge;
using Xunit;

namespace OneClickMerge.Tests
{
    public class TextMergeTests
    {
        [Fact]
        public void MergeText_FillsRecordTagsWithFormatsCaseKeywordsAndDropsEmptyOnes()
        {
            using (var s = new ActSession())
            {
                // Only First Name and City are set, so the Title, Company and Memo tags below have
                // nothing to fill.
                var c = s.Fw.Contacts.CreateContact();
                s.UI.MutableEntities.setField(c, "First Name", "Ann");
                s.UI.MutableEntities.setField(c, "City", "Springfield");
                c.Update();
                // The "rm.Contact" tag is expected to give the current user's contact name.
                string rm = s.Fw.CurrentUser.Contact.FullName;

                // as MailMerge merges the e-mail subject and the save-as file name
                string merged = MailMerge.textMerge.MergeText(
                    "[Contact.First Name#]/[CONTACT.City:UPPERCASE]/[contact.City:lowercase]/[Contact.Create Date:yyyy]/"
                    + "[Contact.Create Date#:yyyy]/[Contact.Title]/[Company.Name]/[rm.Contact]/[Memo.Text]",
                    c, null, null, null, null, null, null);

                // This guards against the name being empty, which would let the tag's check pass
                // even if the tag were dropped.
                Assert.False(string.IsNullOrWhiteSpace(rm));
                // Tag names ignore case: CONTACT and contact both work. UPPERCASE and lowercase
                // change the City value. With '#', the Create Date ignores the ":yyyy" format and
                // comes out in "g" form. Empty fields leave nothing, which gives "///".
                Assert.Equal("Ann/SPRINGFIELD/springfield/" + c.CreateDate.ToString("yyyy") + "/"
                    + c.CreateDate.ToString("g") + "///" + rm + "/", merged);
            }
        }

        [Fact]
        public void MergeText_KeepsUnknownTagsAndFillsDateKeywords()
        {
            using (var s = new ActSession())
            {
                // The expected date is taken at the start of the test, so a run that crosses
                // midnight could mismatch.
                string day = DateTime.Now.ToString("M/dd/yyyy");
                string merged = MailMerge.textMerge.MergeText("a [not a tag] [Today] [today] [mytoday] [] [.x] [b[c] [open");

                // Traced: "[not a tag]", "[Today]" and "[.x]" are kept, while "[today]" and
                // "[mytoday]" become the date. "[]" vanishes and leaves two spaces. In "[b[c]" the
                // inner bracket is dropped, and the unclosed "[open" is removed.
                Assert.Equal("a [not a tag] [Today] " + day + " " + day + "  [.x] [bc] ", merged);
            }
        }
    }
}
