/*
 * Checks that an old QUOTES4ACT settings file becomes a OneClickMerge preset. The first test
 * writes the legacy XML into the session folder and converts it in memory. It checks the flags and
 * the e-mail field lists. It then runs the converter's non-public one-file step through reflection
 * to write a .ocm file, and reloads that file with MergePreset.load. The second test checks that
 * QUOTES4ACT.load returns null, rather than throwing, for a file it cannot parse and for a path
 * that does not exist.
 */
using System.IO;
using System.Reflection;
using IxviVex.OneClickMerge;
using Xunit;

namespace OneClickMerge.Tests
{
    public class MigrationTests
    {
        /// <summary>
        /// The flags use mixed spellings. The expected array at the first assertion maps them: "no"
        /// and "false" give false, while "Yes", "1", "t" and "y" give true. TO_FIELDS and CC_FIELDS
        /// hold empty entries between semicolons that the conversion must drop.
        /// </summary>
        const string OldSettings = "<QUOTES4ACT><MERGE_DOCUMENT>no</MERGE_DOCUMENT><MERGE_EMAIL>Yes</MERGE_EMAIL>"
            + "<CURRENT_LOOKUP>1</CURRENT_LOOKUP><CURRENT_RECORD>false</CURRENT_RECORD><ATTACH_PDF>t</ATTACH_PDF>"
            + "<COMBINE_SELECTED>y</COMBINE_SELECTED><TO_FIELDS>E-mail;;Work E-mail;</TO_FIELDS><CC_FIELDS>;Home E-mail</CC_FIELDS>"
            + "<EMAIL_SUBJECT>Offer [Contact.Company]</EMAIL_SUBJECT><TAX_RATE>12.5</TAX_RATE><ACTIVITY>yes</ACTIVITY></QUOTES4ACT>";

        [Fact]
        public void OldSettingsFile_ConvertedAndSavedAsPreset_LoadsBack()
        {
            using (var s = new ActSession())
            {
                string old = Path.Combine(s.Folder, "Offer.q4a");
                // The preset goes under a "Migrated" subfolder of the settings menu folder, which
                // the test itself does not create.
                string dest = Path.Combine(s.Merge.GetSettingsMenuItemsFolder(), "Migrated", "Offer.ocm");
                File.WriteAllText(old, OldSettings);

                var converted = QUOTES4ACT.load(old).ToOneClickMergePreset();
                // COMBINE_SELECTED is the only combine flag in the old file. Both singleAttachment
                // and singleDocument are expected true, so one old flag sets both new ones.
                Assert.Equal(new bool?[] { false, true, true, false, true, true, true },
                    new[] { converted.mergeToDocument, converted.mergeToEmail, converted.mergeLookup, converted.mergeRecord,
                        converted.pdfAttachment, converted.singleAttachment, converted.singleDocument });
                // "E-mail;;Work E-mail;" yields two names. The empty entry and the trailing empty
                // entry are removed, and the order is kept.
                Assert.Equal(new[] { "E-mail", "Work E-mail" }, converted.ToEmailFields);
                Assert.Equal(new[] { "Home E-mail" }, converted.CCEmailFields);
                Assert.True(converted.ScheduleActivity);

                // the converter's own one-file step, as its folder walk calls it
                typeof(MailMerge).Assembly.GetType("IxviVex.OneClickMerge.Quotes4ActConvert")
                    .GetMethod("ToOneClickMergePreset", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { old, dest });
                // Reads the file written by the reflected step, so these checks cover what was
                // saved and not the in-memory conversion.
                var mp = MergePreset.load(dest);

                Assert.Equal(new[] { "E-mail", "Work E-mail" }, mp.ToEmailFields);
                Assert.Equal(new[] { "Home E-mail" }, mp.CCEmailFields);
                Assert.Equal(new bool?[] { false, true, true }, new[] { mp.mergeToDocument, mp.mergeToEmail, mp.mergeLookup });
                // The text "12.5" becomes the decimal 12.5m.
                Assert.Equal(12.5m, mp.taxRate);
                Assert.Equal("Offer [Contact.Company]", mp.emailSubject);
                // ACTIVITY "yes" comes through as an activity offset of "0".
                Assert.Equal("0", mp.ActivityOffset);
            }
        }

        [Fact]
        public void QuotesLoad_GivesNullForAMissingOrBrokenFile()
        {
            // GetTempFileName creates an empty file, which the next write overwrites. The finally
            // block deletes it.
            string bad = Path.GetTempFileName();
            try
            {
                // "ten" is not a number, so the tax rate cannot be read and the whole load yields
                // null.
                File.WriteAllText(bad, "<QUOTES4ACT><TAX_RATE>ten</TAX_RATE></QUOTES4ACT>");
                Assert.Null(QUOTES4ACT.load(bad));
                // The ".missing" path was never created, so this covers the file-not-found case.
                Assert.Null(QUOTES4ACT.load(bad + ".missing"));
            }
            finally { File.Delete(bad); }
        }
    }
}
