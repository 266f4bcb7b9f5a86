using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace IxviVex
{
    /// <summary>
    /// Text, flag and time conversions shared by the helpers.
    /// </summary>
    public static class Converters
    {
        /// <summary>
        /// "true", "yes", "y", "t" and "1" (any case) are true; anything else, blank included, is false.
        /// </summary>
        public static bool StringToBoolean(string value)
        {
            return new[] { "true", "yes", "y", "t", "1" }.Contains((value ?? "").Trim().ToLower());
        }

        /// <summary>
        /// RTF and HTML text is converted as ActLibrary.PlainTextDetails detects it; other text is returned as it is.
        /// </summary>
        public static string ToPlainText(string formattedText)
        {
            ActLibrary.PlainTextDetails(formattedText, out string plainText, out _);
            return plainText;
        }

        public static string RTFToPlainText(string rtf)
        {
            using (System.Windows.Forms.RichTextBox rtb = new System.Windows.Forms.RichTextBox())
            {
                rtb.Rtf = rtf;
                return rtb.Text;
            }
        }

        /// <summary>
        /// Line and paragraph breaks become new lines, other tags are dropped and entities decoded.
        /// </summary>
        public static string HTMLToPlainText(string html)
        {
            string text = Regex.Replace(html, @"<br\s*/?>|</p>", Environment.NewLine, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<!DOCTYPE[^>]*>|<[^>]+>", "", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(text).Trim();
        }

        /// <summary>
        /// Converts the time into the given zone; a null zone leaves the time as it is.
        /// </summary>
        public static DateTime ChangeTimezone(DateTime time, TimeZoneInfo timezone)
        {
            return timezone == null ? time : TimeZoneInfo.ConvertTime(time, timezone);
        }

        /// <summary>
        /// The first letter of each word, for example "Eastern Standard Time" gives "EST".
        /// </summary>
        public static string ToInitials(string text)
        {
            return string.Concat((text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => w[0]));
        }
    }
}
