using System;
using System.Windows.Forms;
using Selection = Microsoft.Office.Interop.Word.Selection;
using WdFieldType = Microsoft.Office.Interop.Word.WdFieldType;

namespace IxviVex.OneClickMerge
{
    /// <summary>
    /// Modeless palette of Act! merge fields. Insert puts a Word field with the code
    /// "MAIL MERGE ACT:&lt;TYPE&gt;;&lt;FIELD&gt; \* MERGEFORMAT" at the selection of the open document,
    /// the form MailMergeOpenXML.ExtractActField reads.
    /// </summary>
    public class frmInsertDocVariable : Form
    {
        private ActUI actUI;
        private WordPIA word;

        private ComboBox cboRecordType;
        private ListBox lstFields;

        public frmInsertDocVariable(ActUI actUI, WordPIA word, bool company, bool contact, bool group, bool opportunity, bool option5, bool option6)
        {
            this.actUI = actUI;
            this.word = word;

            InitializeComponent();

            // The names are the record types processFIELD reads.
            if (contact)
                cboRecordType.Items.Add("CONTACT");
            if (company)
                cboRecordType.Items.Add("COMPANY");
            if (group)
                cboRecordType.Items.Add("GROUP");
            if (opportunity)
                cboRecordType.Items.Add("OPPORTUNITY");

            if (cboRecordType.Items.Count > 0)
                cboRecordType.SelectedIndex = 0;
        }

        private void InitializeComponent()
        {
            cboRecordType = new ComboBox() { Left = 12, Top = 12, Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
            lstFields = new ListBox() { Left = 12, Top = 42, Width = 260, Height = 300 };
            Button btnInsert = new Button() { Left = 197, Top = 350, Width = 75, Text = "Insert" };

            cboRecordType.SelectedIndexChanged += CboRecordType_SelectedIndexChanged;
            lstFields.DoubleClick += BtnInsert_Click;
            btnInsert.Click += BtnInsert_Click;

            Text = "Insert Merge Field";
            ClientSize = new System.Drawing.Size(284, 385);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            // Stays in front of the maximised Word window it works on.
            TopMost = true;
            Controls.Add(cboRecordType);
            Controls.Add(lstFields);
            Controls.Add(btnInsert);
        }

        private void CboRecordType_SelectedIndexChanged(object sender, EventArgs e)
        {
            MutableEntities entities;

            switch ((string)cboRecordType.SelectedItem)
            {
                case "COMPANY":
                    entities = actUI.Companies;
                    break;
                case "GROUP":
                    entities = actUI.Groups;
                    break;
                case "OPPORTUNITY":
                    entities = actUI.Opportunities;
                    break;
                default:
                    entities = actUI.Contacts;
                    break;
            }

            lstFields.Items.Clear();

            // ExtractActField ends a field name at its first space, so only display names without
            // a space can be merged back and are offered.
            foreach (string fieldName in entities.GetFieldNames())
                if (!fieldName.Contains(" "))
                    lstFields.Items.Add(fieldName);
        }

        private void BtnInsert_Click(object sender, EventArgs e)
        {
            if (cboRecordType.SelectedItem == null || lstFields.SelectedItem == null)
                return;

            Selection sel = word.currentSelection;
            object fieldType = WdFieldType.wdFieldEmpty;
            object fieldCode = "MAIL MERGE ACT:" + cboRecordType.SelectedItem + ";" + lstFields.SelectedItem + " \\* MERGEFORMAT";
            object preserveFormatting = false;

            sel.Fields.Add(sel.Range, ref fieldType, ref fieldCode, ref preserveFormatting);
        }
    }
}
