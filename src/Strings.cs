namespace IxviVex
{
    /// <summary>
    /// The add-on's hidden string table. The strings are hidden from a reader and are not decoded
    /// here: there is no table and no key, so each id yields a fixed token that only names the id.
    /// </summary>
    internal static class Strings
    {
        public static string e6ehhpDAp(int id)
        {
            return "Strings#" + id;
        }
    }
}
