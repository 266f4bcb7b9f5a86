/*
 * Holds the state of one merge run around a single primary record that is a contact, company,
 * group or opportunity, plus optional lists of each kind. The constructor works out the record's
 * kind and sets one of four flags. PrimaryEntity, primaryRecordType and CurrentLookupCount all
 * read those flags in the same order, contact first. SetSaveAsFilename builds the output path from
 * a template name and a filename pattern, filling merge fields from the held records, so those
 * records should be set before it is called. It also creates the target directory and picks a
 * numbered name when a file with the base name already exists.
 */
using System;
using System.IO;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;

namespace IxviVex.OneClickMerge
{
	public class MergingRecords
	{

        /// <summary>
        /// Placeholder in a filename pattern that is replaced by a version number when one is
        /// needed, or simply removed.
        /// </summary>
        private string fileVersionTag = @"#x%3";
        /// <summary>
        /// Both this tag and the next one are replaced by the template's file name without its
        /// extension.
        /// </summary>
        private string templateFilenameTag = @"#mergeFileName";
        private string altTemplateFilenameTag = @"Save as...";

        public MergingRecords()
        {
        }

        /// <summary>
        /// A null record, or one of none of the four kinds, leaves every flag false, so
        /// PrimaryEntity returns null and CurrentLookupCount returns 0.
        /// </summary>
        public MergingRecords(MutableEntity primaryRecord)
        {
            if (primaryRecord == null)
            {
                return;
            }
            if (primaryRecord is Contact)
            {
                contact = (Contact)primaryRecord;
                isContactMerge = true;
            }
            else if (primaryRecord is Company)
            {
                company = (Company)primaryRecord;
                isCompanyMerge = true;
            }
            else if (primaryRecord is Group)
            {
                group = (Group)primaryRecord;
                isGroupMerge = true;
            }
            else if (primaryRecord is Opportunity)
            {
                opportunity = (Opportunity)primaryRecord;
                isOpportunityMerge = true;
            }
        }

        /// <summary>
        /// The flags are public and settable, so more than one can be true; the first match in the
        /// order contact, company, group, opportunity wins.
        /// </summary>
        public MutableEntity PrimaryEntity
        {
            get
            {
                if (isContactMerge) return contact;
                if (isCompanyMerge) return company;
                if (isGroupMerge) return group;
                if (isOpportunityMerge) return opportunity;
                return null;
            }
        }

        public Contact myRecord { get; set; }

        /// <summary>
        /// Type code switched on by CurrentLookupCount; empty when no flag is set.
        /// </summary>
        public string primaryRecordType
        {
            get
            {
                if (isContactMerge)
                    return "af";
                if (isCompanyMerge)
                    return "ag";
                if (isGroupMerge)
                    return "ah";
                if (isOpportunityMerge)
                    return "ai";
                return "";
            }
        }

        public bool isContactMerge { get; set; } = false;

        public bool isCompanyMerge { get; set; } = false;

        public bool isGroupMerge { get; set; } = false;

        public bool isOpportunityMerge { get; set; } = false;

        public Contact contact { get; set; }

        public ContactList contactList { get; set; }

        public Company company { get; set; }

        public CompanyList companyList { get; set; }

        public Group group { get; set; }

        public GroupList groupList { get; set; }

        public Opportunity opportunity { get; set; }

        public OpportunityList opportunityList { get; set; }

        /// <summary>
        /// Calls GetProducts on every read instead of keeping a list; null when no opportunity is
        /// held.
        /// </summary>
        public CustomEntityList<OpportunityProduct> opportunityProducts
        {
            get
            {
                if (opportunity != null)
                    return opportunity.GetProducts(null);
                return null;
            }
        }

        public MutableEntityFieldDescriptor[] emailFields { get; set; } = new MutableEntityFieldDescriptor[0];

        public OpportunityProduct firstProduct { get; set; }

        public string saveAsFilename { get; set; }

        public string templateFilename { get; set; }

        public bool savedExternally { get; set; } = false;

        /// <summary>
        /// Stores the template path in templateFilename. With a blank pattern the name comes from
        /// the "ae" format alone; otherwise both tags are swapped for the template's base name and
        /// merge fields are filled from the held records. Stores and returns the final path.
        /// </summary>
        public string SetSaveAsFilename(string template, string filenameTemplate)
        {
            templateFilename = template;
            string templateFilenameWithoutExtension = Path.GetFileNameWithoutExtension(templateFilename);
            if (string.IsNullOrWhiteSpace(filenameTemplate))
            {
                saveAsFilename = string.Format("ae", templateFilenameWithoutExtension, DateTime.Now);
            }
            else
            {
                saveAsFilename = filenameTemplate.Replace(templateFilenameTag, templateFilenameWithoutExtension).Replace(altTemplateFilenameTag, templateFilenameWithoutExtension);
                saveAsFilename = MailMerge.textMerge.MergeText(saveAsFilename, contact, company, group, opportunity, null, null, null, null, null);
            }

            // Names containing "ai" are kept as they are and marked as saved externally; all
            // others go through ActLibrary.getTempFileName.
            if (saveAsFilename.Contains("ai"))
            {
                savedExternally = true;
            }
            else
            {
                saveAsFilename = ActLibrary.getTempFileName(saveAsFilename);
            }

            // Creates the target directory before numbering, so the File.Exists checks below look
            // in a folder that exists.
            string path = Path.GetDirectoryName(saveAsFilename);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            if (saveAsFilename.Contains(fileVersionTag))
            {
                // Initial sequence to check for existence for numbering
                int fileVersion = 0;
                // Numbering starts only if the name with the tag removed already exists with
                // either the "aj" or the "ak" ending.
                bool fileExists = File.Exists(saveAsFilename.Replace(fileVersionTag, "") + "aj") || File.Exists(saveAsFilename.Replace(fileVersionTag, "") + "ak");
                // Example: for Quote followed by the tag, if Quoteak and Quote1aj exist but
                // neither Quote2aj nor Quote2ak does, the loop stops at Quote2.
                while (fileExists)
                {
                    fileVersion++;
                    string iterator = saveAsFilename.Replace(fileVersionTag, fileVersion.ToString());
                    if (!(File.Exists(iterator + "aj") || File.Exists(iterator + "ak")))
                    {
                        saveAsFilename = iterator;
                        fileExists = false;
                    }
                }
                // Removes the tag when no numbered name was needed; after the loop it is already
                // gone.
                saveAsFilename = saveAsFilename.Replace(fileVersionTag, "");
            }

            // Every returned name gets the "ak" ending, including one marked as saved externally.
            saveAsFilename += "ak";
            return saveAsFilename;
        }

        /// <summary>
        /// Default tax is 10 with type "p" until a caller sets these values.
        /// </summary>
        public decimal? tax_percent { get; set; } = 10M;

        public string tax_type { get; set; } = "p";

        /// <summary>
        /// Size of the list that matches the primary record type. Returns 0 when that list is null
        /// or no type is set; the other lists are ignored.
        /// </summary>
        public int CurrentLookupCount
        {
            get
            {
                int lookupCount;
                switch (primaryRecordType)
                {
                    case "af":
                        if (contactList != null)
                        {
                            lookupCount = contactList.Count;
                        }
                        else lookupCount = 0;
                        break;
                    case "ag":
                        if (companyList != null)
                        {
                            lookupCount = companyList.Count;
                        }
                        else lookupCount = 0;
                        break;
                    case "ah":
                        if (groupList != null)
                        {
                            lookupCount = groupList.Count;
                        }
                        else lookupCount = 0;
                        break;
                    case "ai":
                        if (opportunityList != null)
                        {
                            lookupCount = opportunityList.Count;
                        }
                        else lookupCount = 0;
                        break;
                    default:
                        lookupCount = 0;
                        break;
                }
                return lookupCount;
            }
        }
    }
}
