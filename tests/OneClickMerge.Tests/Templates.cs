/*
 * Creates and reads .docx files with the Open XML SDK for the merge tests. P splits a line of text
 * into plain runs and field elements. Save wraps the given body elements, plus an optional header
 * and footer, into a new document. Read returns every paragraph's text, so a merged file can be
 * compared as plain lines.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OneClickMerge.Tests
{
    /// <summary>
    /// Builds small .docx merge templates and reads merged files back. In P's text "{CODE}" is a
    /// complex field (begin, code, separate, result, end runs) and "&lt;CODE&gt;" a simple field; a CODE
    /// like "CONTACT;City" becomes "MAIL MERGE ACT:CONTACT;City \* MERGEFORMAT", any other is kept.
    /// </summary>
    static class Templates
    {
        /// <summary>
        /// A code that has no ';', or that already contains ':', is written unchanged. For example,
        /// "DATE" stays "DATE".
        /// </summary>
        static string Code(string c) => c.Contains(";") && !c.Contains(":") ? "MAIL MERGE ACT:" + c + @" \* MERGEFORMAT" : c;

        /// <summary>
        /// Preserve keeps leading and trailing spaces, such as the space in "For " just before a
        /// field.
        /// </summary>
        static Run T(string text) => new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve });

        public static Paragraph P(string text)
        {
            var p = new Paragraph();
            // The pattern matches a braced code, an angle-bracketed code, or a stretch of text
            // without '{' or '<'. An unclosed '{' or '<' matches none of these and is skipped, so
            // "a{b" gives the runs "a" and "b".
            foreach (Match m in Regex.Matches(text, @"\{([^}]*)\}|<([^>]*)>|[^{<]+"))
            {
                // This is only the placeholder result shown before merging: "«field»" for Act
                // codes and "1" for others.
                string shown = m.Value.Contains(";") ? "«field»" : "1";
                // A complex field takes five runs in this order: begin, code, separate, result,
                // end.
                if (m.Groups[1].Success)
                    p.Append(new Run(new FieldChar { FieldCharType = FieldCharValues.Begin }),
                        new Run(new FieldCode(Code(m.Groups[1].Value)) { Space = SpaceProcessingModeValues.Preserve }),
                        new Run(new FieldChar { FieldCharType = FieldCharValues.Separate }),
                        T(shown),
                        new Run(new FieldChar { FieldCharType = FieldCharValues.End }));
                else if (m.Groups[2].Success)
                    p.Append(new SimpleField(T(shown)) { Instruction = Code(m.Groups[2].Value) });
                else
                    p.Append(T(m.Value));
            }
            return p;
        }

        /// <summary>A table; each row is its cells' texts joined by '|'.</summary>
        public static Table Table(params string[] rows) =>
            new Table(rows.Select(r => new TableRow(r.Split('|').Select(c => new TableCell(P(c))))));

        /// <summary>
        /// Returns the path, so a caller can create and use a template in one expression.
        /// </summary>
        public static string Save(string path, Paragraph header, Paragraph footer, params OpenXmlElement[] body)
        {
            using (var d = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = d.AddMainDocumentPart();
                main.AddNewPart<DocumentSettingsPart>().Settings = new Settings();
                // The section properties are added after the body elements, because they must be
                // the body's last child.
                var sect = new SectionProperties();
                if (header != null)
                {
                    var h = main.AddNewPart<HeaderPart>();
                    h.Header = new Header(header);
                    // The reference points to the header part through its relationship id in the
                    // main part.
                    sect.Append(new HeaderReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(h) });
                }
                if (footer != null)
                {
                    var f = main.AddNewPart<FooterPart>();
                    f.Footer = new Footer(footer);
                    sect.Append(new FooterReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(f) });
                }
                main.Document = new Document(new Body(body.Concat(new[] { sect })));
            }
            return path;
        }

        /// <summary>The texts of the body's, headers' and footers' paragraphs (field codes included), one a line.</summary>
        public static string Read(string path) => Read(File.ReadAllBytes(path));

        /// <summary>
        /// The bytes are opened read-only from a memory stream, so no file stays locked while
        /// reading.
        /// </summary>
        public static string Read(byte[] content)
        {
            using (var d = WordprocessingDocument.Open(new MemoryStream(content), false))
            {
                var main = d.MainDocumentPart;
                // Paragraphs come from the body first, then the headers, then the footers.
                var roots = new OpenXmlElement[] { main.Document }.Concat(main.HeaderParts.Select(h => (OpenXmlElement)h.Header))
                    .Concat(main.FooterParts.Select(f => (OpenXmlElement)f.Footer));
                // InnerText joins all text descendants, field codes included. A field that was not
                // merged therefore shows its code followed by its placeholder.
                return string.Join("\n", roots.SelectMany(r => r.Descendants<Paragraph>()).Select(p => p.InnerText));
            }
        }
    }
}
