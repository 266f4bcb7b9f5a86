/*
 * Builds the set of records a merge works on from whatever the host application currently shows,
 * and prepares the folder that holds merge presets. The constructor must run first: it stores the
 * UI handle that every other call reads. It also sets the shared static preset folder path, which
 * each new instance overwrites. GetApplicationState maps a view name to the matching current
 * record and list, adding e-mail fields only for contacts.
 */
using System.IO;

using Act.Framework;
using Act.Framework.Messages;
using Act.Framework.Search;

using Act.UI;
using Act.Framework.Contacts;
using Act.Framework.Organizations;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.Lists;

namespace IxviVex.OneClickMerge
{
    public partial class applicationState
    {
        public applicationState(ActUI actUI)
        {
            al = actUI;
            SetSettingsTemplatesFolder();
        }

        /// <summary>
        /// The contact e-mail fields, offered as the To and CC choices of a merge.
        /// </summary>
        public Act.Framework.MutableEntities.MutableEntityFieldDescriptor[] GetEmailFields()
        {
            return al.Contacts.getFieldDescriptors(new Act.Framework.Database.FieldDataType[] { Act.Framework.Database.FieldDataType.Email });
        }

        public MergingRecords GetApplicationState(string viewName = null)
        {

            string tag = viewName;
            // A blank or null argument lets the view currently open in the application decide the
            // choice.
            if (string.IsNullOrWhiteSpace(viewName))
            {
                tag = ((IView)al.actapp.CurrentView).InterfaceDisplayName();
            }
            switch (tag)
            {
                 case "contactList":

                      return new MergingRecords(al.actapp.ApplicationState.CurrentContact)
                    { contactList = al.actapp.ApplicationState.CurrentContactList, emailFields = GetEmailFields() };

                case "companyList":
                       return new MergingRecords(al.actapp.ApplicationState.CurrentCompany) { companyList = al.actapp.ApplicationState.CurrentCompanyList };

                case "groupWindow":
                case "groupList":

                    return new MergingRecords(al.actapp.ApplicationState.CurrentGroup) { groupList = (al.actapp.ApplicationState.CurrentGroupList) };


                case "OpportunityAllList":
                case "groupOpportunityList":
                     return new MergingRecords(al.actapp.ApplicationState.CurrentOpportunity)
                    { opportunityList = al.actapp.ApplicationState.CurrentOpportunities};


            }

            // Any view name not matched above falls back to the contact record and list, the same
            // result as contactList.
            return new MergingRecords(al.actapp.ApplicationState.CurrentContact) { contactList = al.actapp.ApplicationState.CurrentContactList, emailFields = GetEmailFields() };
        }


        private void SetSettingsTemplatesFolder()
        {
            // The folder is a 1clickmerge subfolder of the template path, and CreateDirectory also
            // creates any missing parent folders.
            string TemplateFolder = al.templatepath + "\\1clickmerge\\";
            if (!Directory.Exists(TemplateFolder))
            {
                Directory.CreateDirectory(TemplateFolder);
            }
            DefaultPresetFolder = TemplateFolder;
        }


        static applicationState()
        {
            // Runs before any instance exists, so DefaultPresetFolder reads as empty rather than
            // null until a constructor sets it.
            DefaultPresetFolder = "";
        }

        public static string DefaultPresetFolder { get; set; }

        private ActUI al;
    }
}
