/*
 * Tests that WordXML's table edits merge into the properties that cells, paragraphs and runs
 * already carry, instead of adding duplicate property elements. Edit saves a one-row table of
 * three formatted cells to a temporary file and passes the first table to an action. It then saves
 * and closes the document, reopens the file read-only, asserts that schema validation finds no
 * errors, and returns a detached copy. Each test inspects that copy.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using IxviVex.OpenXML;
using Xunit;

namespace OneClickMerge.Tests
{
    /// <summary>WordXML's table helpers on cells, paragraphs and runs that already carry properties.</summary>
    public class WordXmlTests
    {
        /// <summary>
        /// Saves a one-row table of three formatted cells, lets the action edit it through WordXML, and
        /// returns the saved table after checking that the document is still valid.
        /// </summary>
        static Table Edit(Action<WordXML, Table> action)
        {
            // A fresh Guid name keeps concurrent test runs apart, and the finally block deletes
            // the file even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            try
            {
                // Each cell starts with a width, vertical alignment, a KeepNext paragraph and an
                // italic run, so the tests can tell merged properties from replaced ones.
                Templates.Save(path, null, null, new Table(new TableProperties(), new TableGrid(new GridColumn(), new GridColumn(), new GridColumn()),
                    new TableRow(Enumerable.Range(0, 3).Select(i => new TableCell(
                    new TableCellProperties(new TableCellWidth { Width = "1000", Type = TableWidthUnitValues.Dxa }, new TableCellVerticalAlignment { Val = TableVerticalAlignmentValues.Center }),
                    new Paragraph(new ParagraphProperties(new KeepNext()),
                        new Run(new RunProperties(new Italic()), new Text("old " + i))))))));
                var doc = new WordXML(path, null);
                action(doc, doc.GetDocumentTables().First());
                doc.Save();
                doc.Close();
                using (var d = WordprocessingDocument.Open(path, false))
                {
                    // Projecting each error to its XPath and description makes a failing
                    // Assert.Empty show where the document broke.
                    Assert.Empty(new OpenXmlValidator().Validate(d).Select(e => e.Path.XPath + ": " + e.Description));
                    // The deep clone stays usable after the using block disposes the package.
                    return (Table)d.MainDocumentPart.Document.Body.GetFirstChild<Table>().CloneNode(true);
                }
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void InsertText_AlignedBoldUnderlined_SetsExistingParagraphAndRunProperties()
        {
            // The second cell, index 1, is the one the edit targets.
            var cell = Edit((w, t) => w.InsertText(t, 0, 1, "new", true, true, JustificationValues.Center)).Descendants<TableCell>().ElementAt(1);

            var p = cell.GetFirstChild<Paragraph>();
            // A single ParagraphProperties that still holds KeepNext shows that the justification
            // was added to the existing element.
            Assert.Single(p.Elements<ParagraphProperties>());
            Assert.Equal(JustificationValues.Center, p.ParagraphProperties.Justification.Val.Value);
            Assert.NotNull(p.ParagraphProperties.KeepNext);
            var run = p.GetFirstChild<Run>();
            // Bold and underline must join the original italic in the same RunProperties.
            Assert.Single(run.Elements<RunProperties>());
            Assert.NotNull(run.RunProperties.Bold);
            Assert.Equal(UnderlineValues.Single, run.RunProperties.Underline.Val.Value);
            Assert.NotNull(run.RunProperties.Italic);
            // The cell's text is exactly "new", so the old text was replaced rather than appended
            // to.
            Assert.Equal("new", cell.InnerText);
        }

        [Fact]
        public void MergeTableCellsAndAddCellBorder_SetExistingCellProperties()
        {
            var cells = Edit((w, t) =>
            {
                w.MergeTableCells(t, 0, 0, 1);
                w.AddCellBorder(t, 0, 1, 2, top: BorderValues.Single);
            }).Descendants<TableCell>().ToList();

            Assert.All(cells, c => Assert.Single(c.Elements<TableCellProperties>()));
            Assert.All(cells, c => Assert.NotNull(c.TableCellProperties.TableCellWidth));
            // The merge spans cells 0 and 1, giving Restart then Continue, and leaves cell 2
            // unmerged.
            Assert.Equal(new MergedCellValues?[] { MergedCellValues.Restart, MergedCellValues.Continue, null },
                cells.Select(c => c.TableCellProperties.HorizontalMerge?.Val?.Value));
            // The top border applies to cells 1 and 2 only, and cell 0 gets no TableCellBorders.
            Assert.Equal(new BorderValues?[] { null, BorderValues.Single, BorderValues.Single },
                cells.Select(c => c.TableCellProperties.TableCellBorders?.TopBorder.Val.Value));
        }
    }
}
