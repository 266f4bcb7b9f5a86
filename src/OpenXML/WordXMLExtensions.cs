using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace IxviVex.OpenXML
{
	/// <summary>
	/// Field helpers over OpenXML documents and field codes
	/// </summary>
	static class WordXMLExtensions
	{
		/// <summary>
		/// Returns the MERGEFIELD field codes of the document's main body
		/// </summary>
		public static IEnumerable<FieldCode> GetMergeFields(this WordprocessingDocument doc)
		{
			return doc.MainDocumentPart.RootElement.Descendants<FieldCode>().Where(f => f.Text.TrimStart().StartsWith("MERGEFIELD"));
		}

		/// <summary>
		/// Replaces the whole compound field, from its begin to its end mark, with a run holding the text
		/// </summary>
		public static void ReplaceWithText(this FieldCode field, string text)
		{
			Run begin = (Run)field.Parent;
			while (!begin.Elements<FieldChar>().Any(c => c.FieldCharType == FieldCharValues.Begin))
				begin = begin.PreviousSibling<Run>();

			begin.InsertBeforeSelf(new Run(new Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }));

			Run run = begin;
			bool isEnd = false;
			while (!isEnd)
			{
				Run next = run.NextSibling<Run>();
				isEnd = run.Elements<FieldChar>().Any(c => c.FieldCharType == FieldCharValues.End);
				run.Remove();
				run = next;
			}
		}
	}
}
