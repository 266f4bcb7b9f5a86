using System;
using System.IO;
using Act.Framework;
using Act.Framework.Database;
using Act.UI;
using IxviVex;
using IxviVex.OneClickMerge;

// the add-on keeps its library, text merge and Outlook's recorded messages in static members
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace OneClickMerge.Tests
{
    /// <summary>
    /// One logged-on Act! database in a temporary folder, with ActUI and MailMerge built over it as
    /// the add-on's logon builds them.
    /// </summary>
    public sealed class ActSession : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ocm-" + Guid.NewGuid().ToString("N"));
        public readonly ActApplication App = new ActApplication();
        public readonly ActUI UI;
        public readonly MailMerge Merge;

        public ActSession()
        {
            // the freight field is a user field; it is added before logon, as the merge engine reads it then
            App.ActFramework.Fields.Save(new FieldDescriptor("amt_freight", null, RecordType.Opportunities, FieldDataType.Currency));
            App.LogOn(Folder, "Tester");
            UI = new ActUI(App);
            Merge = new MailMerge(UI);
        }

        public ActFramework Fw => App.ActFramework;

        public void Dispose()
        {
            App.LogOff();
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
