/*
 * Wraps a Word instance driven through COM interop so a caller can open or create one document,
 * write formatted text, breaks and tables at the active window's selection, read the text back,
 * and save or close it. Each constructor, and NewWordApplication, attaches to a running Word or
 * starts a new one, and the wordApp field then carries that instance to every other method. The
 * doc field is set by the first constructor or by Open; Close and CloseAs release it. The writing
 * methods read the active window's selection anew on each call, so the document being written is
 * whichever one Word shows in its active window.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Word;
using System.Data;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace IxviVex
{
    public class WordPIA
    {
        /// <summary>
        /// Both TypeMissing and missing hold Type.Missing; they are passed by ref to Word calls to
        /// leave optional arguments unset.
        /// </summary>
        public object TypeMissing;
        public Microsoft.Office.Interop.Word._Application wordApp;
        public Microsoft.Office.Interop.Word._Document doc;
        /// <summary>
        /// Set when a document is opened or added, but the writing methods look up
        /// wordApp.ActiveWindow.Selection themselves rather than reading this field.
        /// </summary>
        public Selection currentSelection;
        public WordPIA(string filename, bool visible = true, bool editTemplate = false, bool readOnly = false)
        {
            TypeMissing = System.Type.Missing;
            missing = System.Type.Missing;
            NewWordApplication();
            if (!visible)
            {
                try
                {
                    wordApp.Visible = false;
                    wordApp.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;
                }
                catch { }
            }
            Microsoft.Office.Interop.Word.Documents wordDocs;
            wordDocs = wordApp.Documents;
            bool openExisting;
            // An existing file is opened when its lowercased name ends with
            // MicrosoftWordDocFileSuffix or MicrosoftWordOtherDocFileSuffix, or when editTemplate
            // is true; any other name, including null or empty, creates a new document.
            if (string.IsNullOrEmpty(filename)) openExisting = false;
            else openExisting = !(!filename.ToLower().EndsWith(Constants.MicrosoftWordDocFileSuffix) && !editTemplate) || filename.ToLower().EndsWith(Constants.MicrosoftWordOtherDocFileSuffix);
            if (openExisting)
            {
                object isVisible = false;
                // The second positional argument of Documents.Open is ConfirmConversions, so false
                // goes there; the third sets read-only.
                doc = wordDocs.Open(filename, isVisible, readOnly);
            }
            else
            {
                Object Template = editTemplate;
                Object NewTemplate = Microsoft.Office.Interop.Word.WdNewDocumentType.wdNewBlankDocument;
                // Documents.Add takes the template first, so filename is used as the template the
                // new document is based on, editTemplate becomes the NewTemplate flag, and the
                // type is a blank document.
                doc = wordDocs.Add(filename, Template, NewTemplate, visible);
            }
            currentSelection = doc.ActiveWindow.Selection;
            // Releases the Documents wrapper repeatedly until its reference count reaches zero;
            // any failure is ignored.
            try { while (Marshal.ReleaseComObject(wordDocs) > 0); } catch { }
            try { while (Marshal.ReleaseComObject(wordApp.Documents) > 0); } catch { }
        }

        /// <summary>
        /// Starts Word, or attaches to a running one, with no document open.
        /// </summary>
        public WordPIA(bool visible, bool newApplication)
        {
            TypeMissing = System.Type.Missing;
            missing = System.Type.Missing;
            NewWordApplication(newApplication);
            if (!visible)
            {
                // Hiding is best effort: an exception while hiding leaves Word as it was and the
                // object still usable.
                try { SetAsBackgroundProcess(); } catch { }
            }
        }

        public void SetAsBackgroundProcess()
        {
            if (wordApp != null)
            {
                wordApp.Visible = false;
                wordApp.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;
            }
        }
        public void SetAsUIProcess()
        {
            if (wordApp != null)
            {
                wordApp.Visible = true;
                wordApp.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsAll;
            }
        }
        public void SetVisible(bool isVisible = true)
        {
            if (isVisible) SetAsUIProcess();
            else SetAsBackgroundProcess();
            try { Marshal.ReleaseComObject(wordApp.Visible); } catch { }
            try { Marshal.ReleaseComObject(wordApp.DisplayAlerts); } catch { }
        }
        /// <summary>
        /// By default this attaches to a running Word through its ProgID; if none is running,
        /// GetActiveObject throws and the catch starts a fresh instance from the CLSID. With
        /// newApplication true a new instance is created directly, and a failure there makes the
        /// catch attempt the same creation once more.
        /// </summary>
        public void NewWordApplication(bool newApplication = false)
        {
            try
            {
                if (newApplication == false)
                {
                    wordApp = (Microsoft.Office.Interop.Word.Application)Marshal.GetActiveObject("Word.Application");
                }
                else
                {
                    Type wordType = Marshal.GetTypeFromCLSID(new Guid(Constants.MicrosoftWordApplicationGUID));
                    wordApp = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(wordType);
                }
            }
            catch
            {
                Type wordType = Marshal.GetTypeFromCLSID(new Guid(Constants.MicrosoftWordApplicationGUID));
                wordApp = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(wordType);
            }            
        }
        public void Open(string filename, bool visible = true, bool editTemplate = false, bool readOnly = false, bool retry = true)
        {
            try
            {
                SetVisible(isVisible: visible);
                Object NewTemplate = Microsoft.Office.Interop.Word.WdNewDocumentType.wdNewBlankDocument;
                // Unlike the constructor, no suffix is checked here: editTemplate false always
                // adds a new document using filename as its template, and editTemplate true always
                // opens filename as an existing file.
                if (editTemplate == false)
                {
                    Object Template = editTemplate;
                    doc = wordApp.Documents.Add(filename, Template, NewTemplate, visible);
                }
                else
                {
                    object isVisible = false;
                    doc = wordApp.Documents.Open(filename, isVisible, readOnly);
                }
                currentSelection = doc.ActiveWindow.Selection;
            }
            catch
            {
                // On a first failure the method reattaches to Word, forces it visible with all
                // alerts, and tries once more with the same arguments; a second failure is thrown.
                if (!retry) throw;
                NewWordApplication(newApplication: false);
                wordApp.Visible = true;
                wordApp.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsAll;
                Open(filename, visible, editTemplate, readOnly, false);
            }
        }
        public void Close(bool save = true, bool quit = true)
        {
            // With no Word instance nothing happens, even when doc is still set.
            if (wordApp == null) return;
            // The document is closed whether or not quit is true; save decides whether Word saves
            // its changes first.
            if (doc != null)
            {
                object saveDoc = save;
                if (doc != null) doc.Close(ref saveDoc, ref missing, ref missing);
                doc = null;
            }
            if(quit == true)
            {
                // Word quits without saving only when no documents remain open; otherwise it is
                // made visible with all alerts and left running for the user. In both cases this
                // object drops its reference to Word.
                if((wordApp.Documents == null || wordApp.Documents.Count == 0))
                {
                    object saveChanges = WdSaveOptions.wdDoNotSaveChanges;
                    object originalFormat = Type.Missing;
                    wordApp.Application.Quit(ref saveChanges, ref originalFormat, ref TypeMissing);
                }
                else SetVisible(true);
                wordApp = null;
            }            
        }
        public string CloseAs(string newFilename, bool quit = true)
        {
            // The template suffix checks are case sensitive, the document and PDF ones are not; any
            // other suffix keeps the default wdFormatDocument format.
            bool trueWordDocument = newFilename.EndsWith(".docx", StringComparison.OrdinalIgnoreCase);
            bool trueWordTemplate = newFilename.EndsWith(".dotx");
            bool crapWordTemplate = newFilename.EndsWith(".caddot");
            bool crapPDF = newFilename.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);
            var newDocFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatDocument;
            // Replace removes every occurrence of the suffix, not just the trailing one:
            // "plan.caddot" becomes "plan" saved as a template, while "report.docx" keeps its name
            // and is saved as an XML document.
            if (crapWordTemplate == true)
            {
                newDocFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatTemplate;
                newFilename = newFilename.Replace(".caddot", "");
            }
            else
            {
                if (trueWordTemplate == true)
                {
                    newDocFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatTemplate;
                    newFilename = newFilename.Replace(".dotx", "");
                }
                else
                {
                    if (trueWordDocument == true)
                    {
                        newDocFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXMLDocument;
                    }
                    else
                    {
                        if (crapPDF == true)
                        {
                            newDocFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatPDF;
                        }
                    }
                }
            }
            doc.SaveAs2(newFilename, newDocFormat);
            // The document was just written by SaveAs2, so it is closed without a second save; the
            // returned name is the possibly stripped one that was passed to SaveAs2.
            Close(false, quit: quit);
            return newFilename;
        }
        public string readDocument()
        {
            Microsoft.Office.Interop.Word.Window win = wordApp.ActiveWindow;
            Microsoft.Office.Interop.Word.Selection sel = win.Selection;
            // WholeStory leaves the active window's selection covering the whole main story after
            // this method returns, so a later write starts from that selection rather than from
            // the earlier insertion point.
            sel.WholeStory();
            string returnValue = sel.Text;
            try { while (Marshal.ReleaseComObject(sel) > 0); } catch { }
            try { while (Marshal.ReleaseComObject(win) > 0); } catch { }
            try { while (Marshal.ReleaseComObject(wordApp.ActiveWindow.Selection) > 0); } catch { }
            try { while (Marshal.ReleaseComObject(wordApp.ActiveWindow) > 0); } catch { }
            return returnValue;
        }
        public void writeToDocument(string text)
        { writeToDocument(text, false, false, false, false); }
        public void writeToDocument(string text, bool overwrite)
        {  writeToDocument(text, overwrite, false, false, false); }
        public void writeToDocument(string text, bool overwrite, bool bold)
        {  writeToDocument(text, overwrite, bold, false, false); }
        public void writeToDocument(string text, bool overwrite, bool bold, bool underline)
        { writeToDocument(text, overwrite, bold, underline, false); }
        public void writeToDocument(string text, bool overwrite, bool bold, bool underline, bool italic)
        {
            Selection sel;
            sel = wordApp.ActiveWindow.Selection;
            if (overwrite == true)
            {
                // Selecting the whole story first lets the typed text take the place of the
                // existing content.
                sel.WholeStory();
            }
            if (bold == true)
            {
                // Formatting is set on the selection before typing so the typed text carries it.
                sel.Font.Bold = 1;
            }
            if (underline == true)
            {
                sel.Font.Underline = Microsoft.Office.Interop.Word.WdUnderline.wdUnderlineSingle;
            }
            if (italic == true)
            {
                sel.Font.Italic = 1;
            }
            sel.TypeText(text);
            // Bold, underline and italic are switched off after every call, whatever they were
            // before, so text typed next starts unformatted.
            sel.Font.Bold = 0;
            sel.Font.Underline = Microsoft.Office.Interop.Word.WdUnderline.wdUnderlineNone;
            sel.Font.Italic = 0;
            sel.Select();
        }
        public void writeEndOfLine()
        {
            Selection sel;
            sel = wordApp.ActiveWindow.Selection;
            sel.TypeParagraph();
            sel.Select();
        }
        /// <summary>
        /// Two paragraph marks end the current paragraph and leave one empty paragraph after it.
        /// </summary>
        public void writeParagraph()
        {
            Selection sel;
            sel = wordApp.ActiveWindow.Selection;
            sel.TypeParagraph();
            sel.TypeParagraph();
            sel.Select();
        }
        public void writePageBreak()
        {
            Selection sel;
            sel = wordApp.ActiveWindow.Selection;
            object Type = Microsoft.Office.Interop.Word.WdBreakType.wdPageBreak;
            sel.InsertBreak(ref Type);
            sel.Select();
        }
        public Microsoft.Office.Interop.Word.Table writeTable(Int32 rows, Int32 cols, Microsoft.Office.Interop.Word.Range rng)
        {
            object DEFAULT_TABLE_BEHAVIOR = Microsoft.Office.Interop.Word.WdDefaultTableBehavior.wdWord9TableBehavior;
            object AUTO_FIT_BEHAVIOR = Microsoft.Office.Interop.Word.WdAutoFitBehavior.wdAutoFitContent;
            Table responseTable;
            // The table takes the place of rng's content, gets Word 9 default table behaviour and
            // sizes its columns to their content; the caller receives the Table to fill its cells.
            responseTable = rng.Tables.Add(rng, rows, cols, ref DEFAULT_TABLE_BEHAVIOR, ref AUTO_FIT_BEHAVIOR);
            return responseTable;
        }
        public void copyAllTextToClipboard()
        {
            // Selecting the document content makes it the application's selection, which the next
            // line copies to the clipboard; this depends on doc being the document in Word's
            // active window.
            doc.Content.Select();
            wordApp.Selection.Copy();
        }
        public object GetEndOfRange(Range dataRange)
        {
            // Start and end are equal, so the result is an empty range just before the last
            // character of dataRange; for a range ending at 120 it spans 119 to 119. It is
            // returned as object, so callers have to cast it back to Range.
            Object start = dataRange.End - 1;
            Object end = dataRange.End - 1;
            Microsoft.Office.Interop.Word.Range rng = doc.Range(ref start, ref end);
            return rng;
        }
        public object missing;
    }
}
