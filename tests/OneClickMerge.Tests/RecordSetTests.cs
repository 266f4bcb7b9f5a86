using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.MutableEntities;
using IxviVex.OneClickMerge;
using Xunit;

namespace OneClickMerge.Tests
{
    public class RecordSetTests
    {
        static string Names(List<MergingRecords> sets) => string.Join("; ", sets.Select(r => string.Join(",",
            new MutableEntity[] { r.PrimaryEntity, r.contact, r.company, r.group, r.opportunity }.Select(e =>
                e is Contact c ? c.FullName : e is Act.Framework.Companies.Company co ? co.Name : e is Act.Framework.Groups.Group g ? g.Name
                : e is Act.Framework.Opportunities.Opportunity o ? o.Name : "-"))));

        /// <summary>
        /// A primary record with selected lists: one record set per combination of the selected records (an
        /// opportunity's contacts with its companies too); an empty list counts as none selected.
        /// </summary>
        [Fact]
        public void GetRecordCombinations_PrimaryRecord_OneSetPerCombination()
        {
            using (var s = new ActSession())
            {
                Contact ann = Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test");
                var acme = Data.Company(s, "Acme");
                var g1 = Data.Set(s, s.Fw.Groups.CreateGroup(), "Name", "G1");
                var g2 = Data.Set(s, s.Fw.Groups.CreateGroup(), "Name", "G2");
                var o1 = Data.Opportunity(s, "O1", 0m);
                var o2 = Data.Opportunity(s, "O2", 0m);
                var lists = new MergingRecords(ann)
                {
                    companyList = s.Fw.Companies.GetCompanyAsCompanyList(acme),
                    groupList = s.Fw.Groups.GetGroupsByID(null, new[] { g1.ID, g2.ID }),
                    opportunityList = s.Fw.Opportunities.GetOpportunitiesByID(null, o1.ID, o2.ID)
                };

                var sets = Data.Call<List<MergingRecords>>(s.Merge, "GetRecordCombinations", ann, lists);
                var none = Data.Call<List<MergingRecords>>(s.Merge, "GetRecordCombinations", ann, new MergingRecords(ann));
                Func<Act.Framework.Companies.CompanyList, string> withAnn = companies => Names(Data.Call<List<MergingRecords>>(s.Merge, "GetRecordCombinations",
                    o1, new MergingRecords(o1) { contactList = s.Fw.Contacts.GetContactAsContactList(ann), companyList = companies }));

                Assert.Equal("Ann Smith,Ann Smith,Acme,G1,O1; Ann Smith,Ann Smith,Acme,G1,O2; Ann Smith,Ann Smith,Acme,G2,O1; Ann Smith,Ann Smith,Acme,G2,O2", Names(sets));
                Assert.Equal("Ann Smith,Ann Smith,-,-,-", Names(none));
                Assert.Equal("O1,Ann Smith,Acme,-,O1", withAnn(lists.companyList));
                Assert.Equal("O1,Ann Smith,-,-,O1", withAnn(s.Fw.Companies.GetCompaniesByID(null, new Guid[0])));
            }
        }

        /// <summary>
        /// A lookup: each listed record is its own primary; an opportunity is paired with its contact. (A
        /// contact linked to a company is not used: the company lookup sorts by a hidden field id and fails
        /// by design.)
        /// </summary>
        [Fact]
        public void GetRecordCombinations_Lookup_EachRecordItsOwnPrimary()
        {
            using (var s = new ActSession())
            {
                Contact ann = Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test");
                Contact bob = Data.Contact(s, "Bob Jones", "York", "bob@example.test");
                var deal = Data.Opportunity(s, "Deal", 0m);
                deal.SetContacts(s.Fw.Contacts.GetContactAsContactList(bob)); deal.Update();
                var lookup = new MergingRecords(ann)
                {
                    contactList = s.Fw.Contacts.GetContactsByID(null, ann.ID, bob.ID),
                    opportunityList = s.Fw.Opportunities.GetOpportunityAsOpportunityList(deal)
                };

                var sets = Data.Call<List<MergingRecords>>(s.Merge, "GetRecordCombinations", lookup);

                Assert.Equal("Ann Smith,Ann Smith,-,-,-; Bob Jones,Bob Jones,-,-,-; Deal,Bob Jones,-,-,Deal", Names(sets));
            }
        }

        /// <summary>
        /// The merged file's name: with no pattern a fixed name in the temp folder; a pattern's template-name
        /// tags and record tags are filled in; a name holding the external marker keeps its own folder
        /// (created) and is flagged as saved externally. The merge then writes the file there.
        /// </summary>
        [Theory]
        [InlineData(null, "{tmp}aeak", false)]
        [InlineData("#mergeFileName for [Contact.City] (Save as...)", "{tmp}Letter for Leeds (Letter)ak", false)]
        [InlineData("{dir}/Mail/#mergeFileName [Contact.City]", "{dir}/Mail/Letter Leedsak", true)]
        public void SetSaveAsFilename_NamesAndPlacesTheMergedFile(string pattern, string expected, bool external)
        {
            using (var s = new ActSession())
            {
                Func<string, string> paths = t => t?.Replace("{tmp}", Path.GetTempPath()).Replace("{dir}", s.Folder);
                string template = Templates.Save(Path.Combine(s.Folder, "Letter.docx"), null, null, Templates.P("For {CONTACT;Contact}"));
                var ocm = new MergingRecords(Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test"));
                s.Merge.mergeSettings = new MergePreset();

                string name = ocm.SetSaveAsFilename(template, paths(pattern));
                string merged = Data.Call<string>(s.Merge, "doMerge", ocm);

                Assert.Equal(new object[] { paths(expected), template, external }, new object[] { name, ocm.templateFilename, ocm.savedExternally });
                Assert.Equal(name, merged);
                Assert.Equal("For Ann Smith", Templates.Read(merged));
                File.Delete(merged);
            }
        }

        /// <summary>
        /// A pattern with the version tag: no tag while the untagged name is free, then the first free
        /// number in the same folder; each name is then taken by a merged file.
        /// </summary>
        [Fact]
        public void SetSaveAsFilename_VersionTag_NumbersWhenNameTaken()
        {
            using (var s = new ActSession())
            {
                var ocm = new MergingRecords(Data.Contact(s, "Ann Smith", "Leeds", "ann@example.test"));
                Func<string> next = () =>
                {
                    var run = System.Threading.Tasks.Task.Run(() => ocm.SetSaveAsFilename("Letter.docx", s.Folder + "/Mail/#mergeFileName #x%3"));
                    Assert.True(run.Wait(10000), "numbering does not end");
                    File.WriteAllText(run.Result, "");
                    return run.Result.Substring(s.Folder.Length);
                };

                Assert.Equal(new[] { "/Mail/Letter ak", "/Mail/Letter 1ak", "/Mail/Letter 2ak" }, new[] { next(), next(), next() });
            }
        }
    }
}
