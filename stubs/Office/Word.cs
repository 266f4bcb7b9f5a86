// Office interop stand-in (not Microsoft's): the Word part. It holds only the types and members the
// add-on calls (WordPIA, MailMerge, frmInsertDocVariable and Outlook's message editor) and keeps each
// document as plain text in memory: the selection types text into it, ranges read and replace it,
// fields and tables are listed, and InsertFile keeps the inserted file's path and content. Nothing
// else is read from or written to disk and no Word program is started.
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel { wdAlertsNone, wdAlertsAll }
    public enum WdNewDocumentType { wdNewBlankDocument }
    public enum WdSaveOptions { wdDoNotSaveChanges }
    public enum WdSaveFormat { wdFormatDocument, wdFormatTemplate, wdFormatPDF, wdFormatXMLTemplate, wdFormatXMLDocument }
    public enum WdUnderline { wdUnderlineNone, wdUnderlineSingle }
    public enum WdBreakType { wdPageBreak }
    public enum WdDefaultTableBehavior { wdWord9TableBehavior }
    public enum WdAutoFitBehavior { wdAutoFitContent }
    public enum WdDefaultFilePath { wdUserTemplatesPath }
    public enum WdWindowState { wdWindowStateNormal, wdWindowStateMaximize }
    public enum WdFieldType { wdFieldEmpty }

    public interface _Application
    {
        bool Visible { get; set; }
        WdAlertLevel DisplayAlerts { get; set; }
        WdWindowState WindowState { get; set; }
        string DefaultSaveFormat { get; set; }
        Documents Documents { get; }
        Application Application { get; }
        Window ActiveWindow { get; }
        Selection Selection { get; }
        Options Options { get; }
        void ChangeFileOpenDirectory(string path);
        void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument);
    }

    public class Application : _Application
    {
        /// <summary>Text last copied from a selection (kept here instead of the system clipboard).</summary>
        public static string Clipboard;
        public Application() { Documents = new Documents(this); }
        public bool Visible { get; set; }
        public WdAlertLevel DisplayAlerts { get; set; }
        public WdWindowState WindowState { get; set; }
        public string DefaultSaveFormat { get; set; }
        public string FileOpenDirectory { get; private set; }
        public Documents Documents { get; }
        Application _Application.Application { get { return this; } }
        public Window ActiveWindow { get { return Documents.Active?.ActiveWindow; } }
        public Selection Selection { get { return ActiveWindow?.Selection; } }
        public Options Options { get; } = new Options();
        public bool HasQuit { get; private set; }
        public void ChangeFileOpenDirectory(string path) { FileOpenDirectory = path; }
        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            Documents.Items.Clear();
            HasQuit = true;
        }
    }

    public class Options
    {
        public Dictionary<WdDefaultFilePath, string> DefaultFilePath { get; } = new Dictionary<WdDefaultFilePath, string>();
    }

    public class Documents
    {
        readonly Application app;
        internal readonly List<Document> Items = new List<Document>();
        internal Documents(Application app) { this.app = app; }
        internal Document Active { get { return Items.Count == 0 ? null : Items[Items.Count - 1]; } }
        public int Count { get { return Items.Count; } }

        /// <summary>A new empty document; the arguments are kept as given.</summary>
        public Document Add(object template, object newTemplate, object documentType, object visible)
        {
            var doc = new Document(app) { Template = template as string };
            Items.Add(doc);
            return doc;
        }

        /// <summary>Opens a document named after the file, with no text (the file is not read).</summary>
        public Document Open(object fileName, object visible, object readOnly)
        {
            var doc = new Document(app) { FullName = fileName as string, ReadOnly = readOnly is bool b && b };
            Items.Add(doc);
            return doc;
        }
    }

    public interface _Document
    {
        Window ActiveWindow { get; }
        Range Content { get; }
        Range Range(ref object start, ref object end);
        void SaveAs2(object fileName, object fileFormat);
        void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument);
    }

    public class Document : _Document
    {
        readonly Application app;
        internal readonly StringBuilder text = new StringBuilder();
        internal Document(Application app) { this.app = app; ActiveWindow = new Window(this); }
        public string FullName { get; internal set; }
        public string Template { get; internal set; }
        public bool ReadOnly { get; internal set; }
        /// <summary>The format given to the last SaveAs2, null before any.</summary>
        public WdSaveFormat? SavedFormat { get; private set; }
        public bool Closed { get; private set; }
        public string Text { get { return text.ToString(); } }
        /// <summary>Paths of the files inserted through Range.InsertFile, in order.</summary>
        public List<string> InsertedFiles { get; } = new List<string>();
        /// <summary>The content of each inserted file, as it was when inserted.</summary>
        public List<byte[]> InsertedContents { get; } = new List<byte[]>();
        public Fields Fields { get; } = new Fields();
        public Tables Tables { get; } = new Tables();
        public Window ActiveWindow { get; }
        public Range Content { get { return new Range(this, 0, text.Length); } }

        public Range Range(ref object start, ref object end)
        {
            return new Range(this, Convert.ToInt32(start), Convert.ToInt32(end));
        }

        public void SaveAs2(object fileName, object fileFormat)
        {
            FullName = fileName as string;
            SavedFormat = fileFormat is WdSaveFormat f ? f : WdSaveFormat.wdFormatDocument;
        }

        public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            Closed = true;
            app?.Documents.Items.Remove(this);
        }

        internal void Replace(int start, int end, string value)
        {
            start = Math.Max(0, Math.Min(start, text.Length));
            end = Math.Max(start, Math.Min(end, text.Length));
            text.Remove(start, end - start).Insert(start, value ?? "");
        }
    }

    public class Window
    {
        internal Window(Document doc) { Selection = new Selection(doc); }
        public Selection Selection { get; }
    }

    public class Font
    {
        public int Bold { get; set; }
        public int Italic { get; set; }
        public WdUnderline Underline { get; set; }
    }

    public class Range
    {
        readonly Document doc;
        internal Range(Document doc, int start, int end) { this.doc = doc; Start = start; End = end; }
        public int Start { get; set; }
        public int End { get; set; }
        public Tables Tables { get { return doc.Tables; } }

        public string Text
        {
            get { var s = Math.Max(0, Math.Min(Start, doc.text.Length)); return doc.text.ToString(s, Math.Max(s, Math.Min(End, doc.text.Length)) - s); }
            set { doc.Replace(Start, End, value); End = Start + (value ?? "").Length; }
        }

        public void Select()
        {
            doc.ActiveWindow.Selection.Start = Start;
            doc.ActiveWindow.Selection.End = End;
        }

        /// <summary>Lists the file's path in the document; its contents are not read.</summary>
        public void InsertFile(string fileName, object arg2, object arg3, object arg4, object arg5)
        {
            doc.InsertedFiles.Add(fileName);
            doc.InsertedContents.Add(System.IO.File.ReadAllBytes(fileName));
        }
    }

    public class Selection
    {
        readonly Document doc;
        internal Selection(Document doc) { this.doc = doc; }
        public int Start { get; set; }
        public int End { get; set; }
        public Font Font { get; } = new Font();
        public Fields Fields { get { return doc.Fields; } }
        public Range Range { get { return new Range(doc, Start, End); } }
        public string Text { get { return Range.Text; } }

        public void WholeStory() { Start = 0; End = doc.text.Length; }

        /// <summary>Replaces the selected text and leaves the insertion point after it.</summary>
        public void TypeText(string text)
        {
            doc.Replace(Start, End, text);
            Start = End = Math.Min(Start, doc.text.Length) + (text ?? "").Length;
        }

        public void TypeParagraph() { TypeText("\r"); }
        public void InsertBreak(ref object type) { TypeText("\f"); }
        public void Select() { }
        public void Copy() { Application.Clipboard = Text; }
    }

    public class Field
    {
        public string Code { get; internal set; }
        public WdFieldType Type { get; internal set; }
    }

    /// <summary>The fields added to a document, in order.</summary>
    public class Fields : List<Field>
    {
        /// <summary>Lists a field with the given code; the range's text is left as it is.</summary>
        public Field Add(Range range, ref object type, ref object text, ref object preserveFormatting)
        {
            var field = new Field { Code = text as string, Type = type is WdFieldType t ? t : WdFieldType.wdFieldEmpty };
            Add(field);
            return field;
        }
    }

    public class Table
    {
        public int Rows { get; internal set; }
        public int Columns { get; internal set; }
    }

    /// <summary>The tables added to a document, in order.</summary>
    public class Tables : List<Table>
    {
        public Table Add(Range range, int rows, int columns, ref object defaultTableBehavior, ref object autoFitBehavior)
        {
            var table = new Table { Rows = rows, Columns = columns };
            Add(table);
            return table;
        }
    }
}
