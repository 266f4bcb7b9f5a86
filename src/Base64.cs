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
            // The text is encoded as UTF-8, so any character survives a round trip.
            // Null throws ArgumentNullException.
            var utf8ByteArray = System.Text.Encoding.UTF8.GetBytes(Text);
            return System.Convert.ToBase64String(utf8ByteArray);
        }

        /// <summary>
        /// Decode the base64 text
        /// </summary>
        public static string Decode(string Base64Text)
        {
            // Malformed base64 throws FormatException. The bytes are read as UTF-8.
            var bytes = System.Convert.FromBase64String(Base64Text);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

    }
}
