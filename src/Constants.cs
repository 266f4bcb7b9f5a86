namespace IxviVex
{
    /// <summary>
    /// Word's document suffixes and the class id of Word.Application.
    /// </summary>
    public static class Constants
    {
        public const string MicrosoftWordDocFileSuffix = ".docx";
        public const string MicrosoftWordOtherDocFileSuffix = ".doc";
        public const string MicrosoftWordApplicationGUID = "000209FF-0000-0000-C000-000000000046";
    }
}
