/*
 * Builds one titled check-box list for each requested record type from the linked MergingRecords
 * and stacks the lists down the form. On OK it turns the ticks back into Act! lists in
 * mergeRecords. Each list keeps the records it shows in a List<MutableEntity> in its Tag, in the
 * same order as its items, so a ticked index leads straight to a record and its ID. Those IDs are
 * looked up again through actUI.actfwk, so mergeRecords holds newly fetched lists rather than the
 * linked ones. mergeRecords is set only by OK; after Cancel it stays null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Shared.Collections;

namespace IxviVex.OneClickMerge
{
    /// <summary>
    /// Lists the linked records of each requested type with check boxes. OK leaves the ticked
    /// records in mergeRecords as Act! lists; a type with nothing ticked (or not offered) stays null.
    /// </summary>
    public class frmRecordSelect2 : Form
    {
        private ActUI actUI;
        /// <summary>
        /// Only its PrimaryEntity is carried into mergeRecords; the lists come from the ticks.
        /// </summary>
        private MergingRecords linked;

        private CheckedListBox lstCompanies;
        private CheckedListBox lstContacts;
        private CheckedListBox lstGroups;
        private CheckedListBox lstOpportunities;

        public MergingRecords mergeRecords { get; private set; }

        public frmRecordSelect2(ActUI actUI, bool company, bool contact, bool group, bool opportunity, MergingRecords linkedRecords)
        {
            // Running vertical position: AddList places the next label here and moves it down, and
            // the buttons and the client height follow the last list.
            int top = 12;

            this.actUI = actUI;
            linked = linkedRecords;

            // A null linkedRecords still shows the requested list, just empty.
            if (company)
                lstCompanies = AddList("Companies", linkedRecords?.companyList, ref top);
            if (contact)
                lstContacts = AddList("Contacts", linkedRecords?.contactList, ref top);
            if (group)
                lstGroups = AddList("Groups", linkedRecords?.groupList, ref top);
            if (opportunity)
                lstOpportunities = AddList("Opportunities", linkedRecords?.opportunityList, ref top);

            // The button's DialogResult closes the dialog only after its Click handlers have run,
            // so BtnOK_Click has filled mergeRecords before ShowDialog returns OK.
            Button btnOK = new Button() { Left = 216, Top = top, Width = 75, Text = "OK", DialogResult = DialogResult.OK };
            Button btnCancel = new Button() { Left = 297, Top = top, Width = 75, Text = "Cancel", DialogResult = DialogResult.Cancel };
            btnOK.Click += BtnOK_Click;

            Text = "Select Records to Merge";
            // With all four lists, top is 12 + 4 × 130 = 532, so the buttons sit at 532 and the
            // client area is 567 high; with none it is 12 and 47.
            ClientSize = new System.Drawing.Size(384, top + 35);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
        }

        private CheckedListBox AddList(string title, DataList records, ref int top)
        {
            List<MutableEntity> entries = new List<MutableEntity>();
            // Tag holds entries, which is filled in step with Items so that an index means the
            // same record in both.
            CheckedListBox lst = new CheckedListBox() { Left = 12, Top = top + 20, Width = 360, Height = 100, CheckOnClick = true, Tag = entries };

            if (records != null)
                foreach (MutableEntity record in records)
                {
                    entries.Add(record);
                    lst.Items.Add(GetRecordText(record));
                }

            Controls.Add(new Label() { Left = 12, Top = top, Width = 360, Text = title });
            Controls.Add(lst);
            // 130 = 20 for the label above the list, 100 for the list and 10 of gap.
            top += 130;

            return lst;
        }

        private string GetRecordText(MutableEntity record)
        {
            if (record is Contact)
                return ((Contact)record).FullName;
            if (record is Company)
                return ((Company)record).Name;
            if (record is Group)
                return ((Group)record).Name;
            if (record is Opportunity)
                return ((Opportunity)record).Name;
            // A record of any other type is listed as a blank line but can still be ticked.
            return "";
        }

        // The IDs of the ticked records, or null when the list is not shown or nothing is ticked.
        private Guid[] GetTickedIDs(CheckedListBox lst)
        {
            if (lst == null || lst.CheckedIndices.Count == 0)
                return null;

            List<Guid> ids = new List<Guid>();
            // CheckedIndices comes in ascending index order, so the IDs follow the order in which
            // the records were listed.
            foreach (int index in lst.CheckedIndices)
                ids.Add(((List<MutableEntity>)lst.Tag)[index].ID);

            return ids.ToArray();
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            Guid[] ids;

            // A null linked gives a MergingRecords built with a null primary entity.
            mergeRecords = new MergingRecords(linked?.PrimaryEntity);

            if ((ids = GetTickedIDs(lstCompanies)) != null)
                mergeRecords.companyList = (CompanyList) actUI.actfwk.Companies.GetCompaniesByID(null, ids);
            if ((ids = GetTickedIDs(lstContacts)) != null)
                mergeRecords.contactList = (ContactList) actUI.actfwk.Contacts.GetContactsByID(sortCriteria: null, ids: ids);
            if ((ids = GetTickedIDs(lstGroups)) != null)
                mergeRecords.groupList = (GroupList) actUI.actfwk.Groups.GetGroupsByID(null, ids);
            if ((ids = GetTickedIDs(lstOpportunities)) != null)
                mergeRecords.opportunityList = actUI.actfwk.Opportunities.GetOpportunitiesByID(sortCriteria: null, ids: ids);
        }
    }
}
