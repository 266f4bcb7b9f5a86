namespace IxviVex
{

    /// <summary>
    /// Base64 operations
    /// </summary>
    public static class Base64
    {

        /// <summary>
        /// Encode the text as base64
        /// </summary>
        public static string Encode(string Text)
        {
            // Characters outside ASCII become '?', so decoding won't return the original text.
            // Null throws ArgumentNullException.
            var utf8ByteArray = System.Text.Encoding.ASCII.GetBytes(Text);
            return System.Convert.ToBase64String(utf8ByteArray);
        }

        /// <summary>
        /// Decode the base64 text
        /// </summary>
        public static string Decode(string Base64Text)
        {
            // Malformed base64 throws FormatException. Bytes above 0x7F decode as '?'.
            var bytes = System.Convert.FromBase64String(Base64Text);
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

    }
}
