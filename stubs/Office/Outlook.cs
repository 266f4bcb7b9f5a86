// Office interop stand-in (not Microsoft's): the Outlook part. It holds only the types and members the
// add-on calls to build an e-mail. A message keeps its To, CC, BCC, subject, the paths of its
// attachments and of the files inserted into its body (through the inspector's Word document), and,
// as Outlook holds them in the message, the content those files had when they were added.
// Display and Send send nothing: they add the message to Application.DisplayedItems or
// Application.SentItems, where a test reads it.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem }

    public class Application
    {
        /// <summary>Every message shown with Display, in order (the message object itself, so later changes show).</summary>
        public static readonly List<MailItem> DisplayedItems = new List<MailItem>();
        /// <summary>Every message passed to Send, in order.</summary>
        public static readonly List<MailItem> SentItems = new List<MailItem>();

        public object CreateItem(OlItemType itemType)
        {
            return new MailItem();
        }
    }

    public interface _MailItem
    {
        void Display(object modal);
    }

    public class MailItem : _MailItem
    {
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string Subject { get; set; }
        public Attachments Attachments { get; } = new Attachments();
        public Inspector GetInspector { get; } = new Inspector();
        /// <summary>Paths of the files inserted into the body through the inspector's Word document.</summary>
        public List<string> BodyFiles { get { return ((Word.Document)GetInspector.WordEditor).InsertedFiles; } }
        /// <summary>The content of each file inserted into the body.</summary>
        public List<byte[]> BodyContents { get { return ((Word.Document)GetInspector.WordEditor).InsertedContents; } }

        public void Display(object modal)
        {
            lock (Application.DisplayedItems) Application.DisplayedItems.Add(this);
        }

        public void Send()
        {
            lock (Application.SentItems) Application.SentItems.Add(this);
        }
    }

    public class Inspector
    {
        /// <summary>The message body's editor: a Word stand-in document.</summary>
        public object WordEditor { get; } = new Word.Document(null);
    }

    /// <summary>The attached files' paths, in order, and their content as it was when attached.</summary>
    public class Attachments : List<string>
    {
        public List<byte[]> Contents { get; } = new List<byte[]>();

        public void Add(object source, object type, object position, object displayName)
        {
            Add(Convert.ToString(source));
            Contents.Add(System.IO.File.ReadAllBytes(Convert.ToString(source)));
        }
    }
}
