using System;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Run = DocumentFormat.OpenXml.Wordprocessing.Run;
using System.Linq;

namespace IxviVex.OpenXML
{
	/// <summary>
	/// Provides methods for interacting with Word documents
	/// </summary>
	class WordXML
	{
		/// <summary>
		/// The open Word document object
		/// </summary>
		private WordprocessingDocument doc = null;

		/// <summary>
		/// The Word document's body object - holds key content
		/// </summary>
		private Body docBody = null;

		/// <summary>
		/// A string that contains the name of the given Word document
		/// </summary>
		public string openFilename { get; set; }

		/// <summary>
		/// With a save-as name, creates that document from the template and opens it for editing;
		/// with null, opens the template itself. A file that is not a Word document throws.
		/// </summary>
		public WordXML(string templateFilename, string saveAsFilename)
		{
			openFilename = saveAsFilename == null ? templateFilename : NewDocumentFromTemplates(templateFilename, saveAsFilename);
			doc = Open(openFilename);
			docBody = doc.MainDocumentPart.Document.Body;
		}

		/// <summary>
		/// Opens a Word document with the given filename
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static WordprocessingDocument Open(string filename)
		{
			return WordprocessingDocument.Open(filename, true);
		}

		/// <summary>
		/// Closes the open Word document
		/// </summary>
		public void Close()
		{
			// The document must be open; after this, doc is null and further calls on this
			// instance that use it will throw.
			doc.Dispose();
			doc = null;
		}

		public void Save()
		{
			doc.Save();
		}

		/// <summary>
		/// Creates a new Word document from a given template
		/// </summary>
		/// <param name="templateFilename">Template path</param>
		/// <param name="documentFilename">Output document path</param>
		/// <returns></returns>
		public string NewDocumentFromTemplates(string templateFilename, string documentFilename)
		{
			Stream stream = null;
			WordprocessingDocument tempDoc = null;
			MainDocumentPart mainPart = null;
			MemoryStream templateCopy = null;

			// Open the source document as a stream. 
			using (stream = File.OpenRead(templateFilename))
			{
				// Copy the source stream to a memory stream. 
				templateCopy = new MemoryStream((int)stream.Length);
				CopyStream(stream, templateCopy);
				templateCopy.Seek(0, System.IO.SeekOrigin.Begin);
			}
			// The package is opened for editing over the memory copy, so the template file on disk
			// is never modified.
			tempDoc = WordprocessingDocument.Open(templateCopy, true);

			// Edits are flushed into templateCopy only when tempDoc is disposed, which is why the bytes
			// are written out after this block.
			using (tempDoc)
			{
				// A template package has a different content type from a document, so it is
				// switched here; otherwise the saved bytes would still be marked as a template.
				tempDoc.ChangeDocumentType(WordprocessingDocumentType.Document);

				mainPart = tempDoc.MainDocumentPart;
				// The settings part records the template as an external link. The path must be
				// absolute, because a relative path makes the Uri constructor throw. The template
				// must also already contain a settings part.
				mainPart.DocumentSettingsPart.AddExternalRelationship("http://schemas.openxmlformats.org/officeDocument/2006/relationships/attachedTemplate", new System.Uri(templateFilename, System.UriKind.Absolute));
				mainPart.Document.Save();
			}

			// Save the Wordprocessing document
			File.WriteAllBytes(documentFilename, templateCopy.ToArray());
			// The output path itself is returned, unchanged.
			return documentFilename;
		}

		/// <summary>
		/// Does a binary copy of a stream
		/// </summary>
		/// <param name="source">Source stream</param>
		/// <param name="target">Target stream</param>
		public static void CopyStream(Stream source, Stream target)
		{
			// A MemoryStream is written out whole with WriteTo, from its start, whatever its
			// current position.
			MemoryStream memoryStream = source as MemoryStream;
			if (memoryStream != null)
			{
				memoryStream.WriteTo(target);
				return;
			}
			// With a null source nothing is copied and no error is raised.
			if (source == null)
				return;

			// Other streams are copied in 2048-byte chunks until Read returns 0.
			byte[] buffer = new byte[2048];
			int len = buffer.Length;
			int count;
			while ((count = source.Read(buffer, 0, len)) != 0)
				target.Write(buffer, 0, count);
		}

		/// <summary>
		/// Appends text to the given paragraph
		/// </summary>
		/// <param name="text">Text to add</param>
		/// <param name="paragraph">Paragraph to add text to (in Run, creates new paragraph if not given)</param>
		/// <returns></returns>
		public Run AppendText(string text, Paragraph paragraph = null)
		{
			if (paragraph == null)
				paragraph = docBody.AppendChild(new Paragraph());

			Run run = paragraph.AppendChild(new Run());
			run.AppendChild(new Text(text));

			return run;
		}

		/// <summary>
		/// Returns all fields in the provided document
		/// </summary>
		/// <returns>FieldCodes found within document</returns>
		public IEnumerable<FieldCode> GetDocumentFields()
		{
			// This covers only the main body; fields in headers and footers live in the separate
			// header and footer parts. The result is a lazy query over the live tree, so take a
			// copy (for example with ToList) before replacing fields while looping.
			return doc.MainDocumentPart.RootElement.Descendants<FieldCode>();
		}

		/// <summary>
		/// Returns the list of merged fields included in a Word document
		/// </summary>
		/// <returns>FieldCodes (mergefields)</returns>
		public IEnumerable<FieldCode> GetMailMergeFields()
		{
			return doc.GetMergeFields();
		}

		/// <summary>
		/// Merges the given field code in the document open
		/// </summary>
		/// <param name="field">A field to merge</param>
		/// <param name="fieldValue">The value to merge the field with, replacing the existing text in the document</param>
		public void MergeField(FieldCode field, string fieldValue)
		{
			field.ReplaceWithText(fieldValue);
		}

		//- - - - - Simple Fields - - - - - // 

		/// <summary>
		/// Gets simple field codes within the body of the document
		/// </summary>
		/// <returns></returns>
		public IEnumerable<SimpleField> GetDocumentSimpleFields()
		{
			return doc.MainDocumentPart.RootElement.Descendants<SimpleField>();
		}

		/// <summary>
		/// Replaces the value of the given Simple Field with the provided feild value
		/// </summary>
		/// <param name="field"></param>
		/// <param name="fieldValue"></param>
		public void ReplaceMergeField(SimpleField field, string fieldValue)
		{
			// Get the paragraph that contains the SimpleField.
			Paragraph paragraph = field.Parent as Paragraph;

			// Only fields that sit directly in a paragraph are changed; a field nested inside
			// another element, such as a hyperlink, is left as is.
			if (paragraph == null)
				return;

			// Retrieve the run and text content of the field
			Run oldContent = field.GetFirstChild<Run>() ?? field.AppendChild(new Run());
			// Only the first text of the field's first run receives the value; any further runs
			// keep their old text. A field without a run or text gets one.
			Text resultValue = oldContent.GetFirstChild<Text>() ?? oldContent.AppendChild(new Text());
			resultValue.Text = fieldValue;
		}

		//- - - - - Compound Fields - - - - - // 

		/// <summary>
		/// Gets the document's header parts
		/// </summary>
		/// <returns></returns>
		public IEnumerable<DocumentFormat.OpenXml.Packaging.HeaderPart> GetHeaderParts()
		{
			return doc.MainDocumentPart.HeaderParts;

		}

		/// <summary>
		/// Gets the document's footer parts
		/// </summary>
		/// <returns></returns>
		public IEnumerable<DocumentFormat.OpenXml.Packaging.FooterPart> GetFooterParts()
		{
			return doc.MainDocumentPart.FooterParts;
		}


		//- - - - - Tables - - - - - // 
		/// <summary>
		/// Gets tables within the body of the document
		/// </summary>
		/// <returns></returns>
		public IEnumerable<Table> GetDocumentTables()
		{
			return doc.MainDocumentPart.RootElement.Descendants<Table>();
		}
		/// <summary>
		/// Get fields in given table
		/// </summary>
		/// <param name="table">The table to get fields from</param>
		/// <returns></returns>
		public IEnumerable<FieldCode> GetTableFields(Table table)
		{
			return table.Descendants<FieldCode>();
		}

		/// <summary>
		/// Gets Document variables within the given table
		/// </summary>
		/// <param name="table">The table to get document variables from</param>
		/// <returns></returns>
		public IEnumerable<DocumentVariable> GetTableDocumentVariable(Table table)
		{
			return table.Descendants<DocumentVariable>();
		}

		/// <summary>
		/// Checks a table row for empty content in all cells
		/// </summary>
		/// <param name="tableRow">Table Row to check for empty values</param>
		/// <returns>True if all cells are empty</returns>
		public bool IsTableRowEmpty(TableRow tableRow)
		{
			var cells = tableRow.Descendants<TableCell>();
			// A row with no cells counts as empty. Descendants also reaches cells of tables nested
			// in the row.
			bool hasCells = cells != null && cells.Count() > 0;

			if (hasCells)
			{
				foreach (var cell in cells)
				{
					// Whitespace-only text counts as empty.
					var hasText = !string.IsNullOrWhiteSpace(cell.InnerText);
					if (hasText)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Fill the document's table rows by adding additional rows from a given template
		/// </summary>
		/// <param name="table">The target table to add the rows to</param>
		/// <param name="rowsToAdd">The quantity of template rows to add</param>
		/// <param name="templateRowIndex">The template row to add</param>
		public void AppendTableRows(Table table, int rowsToAdd, int templateRowIndex = 0)
		{
			// The row index is 0-based; an index past the last row throws from ElementAt.
			TableRow rowTemplate = table.Elements<TableRow>().ElementAt(templateRowIndex);
			for (int c = 0; c < rowsToAdd; c++)
			{
				TableRow row = (TableRow)rowTemplate.CloneNode(true);
				// Each clone goes directly after the template row, so all new rows end up in one
				// block below it. For example, with template row 0 and rowsToAdd 3, rows 1 to 3
				// are copies and the old row 1 moves to 4.
				table.InsertAfter(row, rowTemplate);
			}
		}

		/// <summary>
		/// Removes a table row
		/// </summary>
		/// <param name="table">The table to remove the row from</param>
		/// <param name="rowIndex">The position of the row to remove</param>
		public void RemoveTableRow(Table table, int rowIndex)
		{
			TableRow rowTarget = table.Elements<TableRow>().ElementAt(rowIndex);
			if (rowTarget != null)
				table.RemoveChild(rowTarget);
		}

		/// <summary>
		/// Merges cells from left-to-right of any given table row
		/// </summary>
		/// <param name="table">The table to merge cells in</param>
		/// <param name="rowIdx">The index of the table row that contains cells to merge</param>
		/// <param name="startCellIdx">starting point index (0-indexed)</param>
		/// <param name="endCellIdx">ending point index (0-indexed)</param>
		public void MergeTableCells(Table table, int rowIdx, int startCellIdx, int endCellIdx)
		{
			// The range is inclusive and 0-based. If start is greater than end, nothing is
			// changed.
			TableRow row = table.Elements<TableRow>().ElementAt(rowIdx);
			int start = startCellIdx;

			// Between start and end cell inclusive, set horizontal merge settings
			while (start <= endCellIdx)
			{
				// The merge setting goes into the cell's own properties, which are added when it has none
				TableCell cell = row.Elements<TableCell>().ElementAt(start);
				TableCellProperties cellProperties = cell.TableCellProperties ?? (cell.TableCellProperties = new TableCellProperties());
				// For start 1 and end 3, cell 1 gets Restart and cells 2 and 3 get Continue, so
				// Word shows one cell spanning three.
				if (start == startCellIdx)
				{
					// Set start cell to restart horizontal merge
					cellProperties.HorizontalMerge = new HorizontalMerge() { Val = MergedCellValues.Restart };
				}
				else
				{
					// Set inner cells to continue with the horizontal merge
					cellProperties.HorizontalMerge = new HorizontalMerge() { Val = MergedCellValues.Continue };
				}

				start++;
			}
		}

		/// <summary>
		/// Inserts formatted text into a table cell 
		/// </summary>
		/// <param name="table">Table where text is inserted</param>
		/// <param name="rowIdx">Index of row where text is inserted; 1-indexed</param>
		/// <param name="cellIdx">Index of cell where text is inserted; 1-indexed</param>
		/// <param name="text">Text to insert</param>
		/// <param name="bold">flags text as bold</param>
		/// <param name="underline">flags text as underlined</param>
		/// <param name="alignment">justification for text (left, right, center, both)</param>
		public void InsertText(Table table, int rowIdx, int cellIdx, string text, bool bold = false, bool underline = false, JustificationValues? alignment = null)
		{
			// Find the cell indicated
			TableCell cell = table.Elements<TableRow>().ElementAt(rowIdx).Elements<TableCell>().ElementAt(cellIdx);

			// If the cell has no content, then inject paragraph content
			Paragraph paragraph = cell.Elements<Paragraph>().FirstOrDefault();
			if (paragraph == null)
			{
				paragraph = new Paragraph();
				cell.Append(paragraph);
			}

			// if alignment flag is set, use it
			if (alignment != null)
			{
				// The justification is set in the paragraph's properties, which are added when it has none
				ParagraphProperties property = paragraph.ParagraphProperties ?? (paragraph.ParagraphProperties = new ParagraphProperties());
				property.Justification = new Justification() { Val = alignment.Value };

			}
			//Check for an existent run in the paragraph returned
			var existentRun = paragraph.Elements<Run>().FirstOrDefault();
			if (existentRun == null)
			{
				existentRun = new Run();
				//Append a run to the current paragraph
				paragraph.Append(existentRun);
			}



			//Check if format is needed
			if (bold || underline)
			{
				// The formatting applies to the first run only, set in its properties, which are added
				// when it has none.
				var currentRunProperties = existentRun.RunProperties ?? (existentRun.RunProperties = new RunProperties());

				if (bold)
				{
					//Add Bold to the new run
					var bld = new Bold();
					bld.Val = OnOffValue.FromBoolean(true);

					currentRunProperties.Bold = bld;
				}

				if (underline)
				{
					//Add Underline to the new run
					var und = new Underline();
					und.Val = new EnumValue<UnderlineValues>(UnderlineValues.Single);

					currentRunProperties.Underline = und;
				}
			}

			//Check for an existent text
			var existentText = existentRun.Elements<Text>().FirstOrDefault();
			if (existentText == null)
			{
				existentText = new Text();
				//Append a text to the current run
				existentRun.Append(existentText);
			}

			// The text replaces the first text element's content rather than adding to it. Any
			// other runs in the paragraph keep their text.
			existentText.Text = text;
		}

		/// <summary>
		/// Nil leaves that side without a border. The colour is a six-digit RGB hex string. The
		/// cell range is inclusive and 0-based, like MergeTableCells.
		/// </summary>
		public void AddCellBorder(Table table, int rowIdx, int startCellIdx, int endCellIdx, BorderValues top = BorderValues.Nil, BorderValues bottom = BorderValues.Nil, BorderValues left = BorderValues.Nil, BorderValues right = BorderValues.Nil, BorderValues inside = BorderValues.Nil, string colour = "000000")
		{
			// Set it to final row
			TableRow row = table.Elements<TableRow>().ElementAt(rowIdx);
			int start = startCellIdx;

			while (start <= endCellIdx)
			{
				// Get the cell to format/alter
				TableCellBorders cellBorders =
						new TableCellBorders(
							new TopBorder() { Val = new EnumValue<BorderValues>(top),  Color = colour },
							new LeftBorder() { Val = new EnumValue<BorderValues>(left), Color = colour },
							new BottomBorder() { Val = new EnumValue<BorderValues>(bottom),  Color = colour },
							new RightBorder() { Val = new EnumValue<BorderValues>(right), Color = colour },
							new InsideVerticalBorder() { Val = new EnumValue<BorderValues>(inside), Color = colour }
			   );
				// Set the borders in the cell's properties, which are added when it has none
				TableCell cell = row.Elements<TableCell>().ElementAt(start);
				(cell.TableCellProperties ?? (cell.TableCellProperties = new TableCellProperties())).TableCellBorders = cellBorders;
				start += 1;

			}
		}

		/// <summary>
		/// Replaces the value of the given Compound Field with the provided feild value
		/// </summary>
		/// <param name="field"></param>
		/// <param name="fieldValue"></param>
		public void ReplaceMergeField(FieldCode field, string fieldValue)
		{
			// The expected run order is: field-begin run, this instruction run, separator run,
			// result run, then the run(s) up to the field-end marker.
			Run instructionRun = (Run)field.Parent;

			var beginRun = instructionRun.PreviousSibling<Run>();
			var separatorRun = instructionRun.NextSibling<Run>();

			var resultRun = separatorRun.NextSibling<Run>();
			Text resultText = resultRun.GetFirstChild<Text>();

			// The result run keeps its place and now holds the merged value.
			resultText.Text = fieldValue;
			instructionRun.Remove();
			// The instruction and begin runs are removed. The separator and result runs stay.
			beginRun.Remove();

			List<Run> runsToRemove = new List<Run>();
			Run nextRun = resultRun;
			var breakOut = false;

			try
			{
				// The loop collects the runs after the result up to and including the first one
				// holding an End field char, so text after the field stays. If the siblings run out
				// first, it stops at the null.
				while (!breakOut)
				{
					if (nextRun != null)
					{
						nextRun = nextRun.NextSibling<Run>();
						runsToRemove.Add(nextRun);

						if (nextRun != null)
						{
							var fieldChildren = nextRun.Elements();

							if (fieldChildren != null)
							{
								foreach (var fChild in fieldChildren)
								{
									var fieldChar = fChild as FieldChar;
									if (fieldChar != null && fieldChar.FieldCharType == FieldCharValues.End)
									{
										breakOut = true;
										break;
									}
								}
							}
						}
					}
					else
					{
						breakOut = true;
					}
				}
			}
			catch (Exception)
			{ }

			foreach (Run r in runsToRemove)
			{
				// The list can end with a null once the siblings are exhausted.
				if (r != null)
					r.Remove();
			}
		}

		#region "Merge Documents"

		/// <summary>
		/// Merges two Word files and saves the combined file to the provided destination
		/// </summary>
		/// <param name="mainFile">Main file to load (merges into)</param>
		/// <param name="addFilename">File to be merged</param>
		/// <param name="fileCount">The number of the current file (used to determine if a page break is needed)</param>
		/// <param name="deleteAfter">Deletes the merged file after being merged in if set true</param>
		public static void CombineDocuments(string mainFile, string addFilename, int fileCount, bool deleteAfter = false)
		{
			using (WordprocessingDocument myDoc = WordprocessingDocument.Open(mainFile, true))
			{
				try
				{
					MainDocumentPart mainPart = myDoc.MainDocumentPart;

					AlternativeFormatImportPart chunk = mainPart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.WordprocessingML);
					string relId = mainPart.GetIdOfPart(chunk);

					// The added file must exist; its whole content is copied into the package as
					// an altChunk, which Word converts into normal content when it opens the file.
					using (FileStream fileStream = File.Open(addFilename, FileMode.Open))
						chunk.FeedData(fileStream);

					AltChunk ac = new AltChunk();
					ac.Id = relId;

					// The page break goes before each added document, so the added file starts on
					// a new page.
					Paragraph p = new Paragraph(new Run(new Break() { Type = BreakValues.Page }));

					myDoc.MainDocumentPart.Document.Body.AppendChild(p);
					myDoc.MainDocumentPart.Document.Body.AppendChild(ac);
					myDoc.MainDocumentPart.Document.Save();

					// Close the handle explicitly.
					myDoc.Close();
				}
				catch (Exception em)
				{
					throw em;
				}
			}
			// Deletion happens after the package is disposed, so its handle no longer holds the
			// file. A failed delete is ignored and the file stays.
			if (deleteAfter)
			{
				try
				{
					File.Delete(addFilename);
				}
				catch
				{
				}
			}
		}

		public static void CombineDocuments(WordXML mainFile, string addFilename, int fileCount, bool deleteAfter = false)
		{
			try
			{
				// This works on the already open package; nothing is saved to disk here beyond the
				// part data, so the caller still has to save and close it.
				MainDocumentPart mainPart = mainFile.doc.MainDocumentPart;

				AlternativeFormatImportPart chunk = mainPart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.WordprocessingML);
				string relId = mainPart.GetIdOfPart(chunk);

				using (FileStream fileStream = File.Open(addFilename, FileMode.Open))
					chunk.FeedData(fileStream);

				AltChunk ac = new AltChunk();
				ac.Id = relId;

				// A paragraph carrying section properties ends a section. NextPage makes the added
				// document start a new section on a new page, which keeps its own page setup apart
				// from the preceding content.
				Paragraph p = new Paragraph();
				ParagraphProperties paragraphProps = new ParagraphProperties();
				SectionProperties sectionProperties = new SectionProperties();
				SectionType sectionType = new SectionType() { Val = SectionMarkValues.NextPage };
				sectionProperties.Append(sectionType);
				paragraphProps.Append(sectionProperties);
				p.Append(paragraphProps);

				mainPart.Document.Body.AppendChild(p);
				mainPart.Document.Body.AppendChild(ac);
				mainPart.Document.Save();
			}
			catch (Exception em)
			{
				throw em;
			}
			// A failed delete is ignored, so the added file may remain on disk.
			if (deleteAfter)
			{

				try
				{
					File.Delete(addFilename);
				}
				catch
				{
				}
			}
		}
		#endregion
	}
}
