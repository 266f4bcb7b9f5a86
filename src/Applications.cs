namespace IxviVex
{
    /// <summary>
    /// Provides functionality to launch external applications, open web pages, or show files using default system applications.
    /// </summary>
    public static class Applications
    {
        /// <summary>
        /// Opens the specified URL in the default web browser.
        /// </summary>
        /// <param name="_Url">
        /// The URL to be opened in the default browser.
        /// </param>
        public static void OpenWebPage_InDefaultBrowser(string _Url)
        {
            // On .NET Framework, Process.Start with a single string uses shell execution, so the
            // system's registered handler for the address scheme opens it.
            System.Diagnostics.Process.Start(_Url);
        }


        /// <summary>
        /// Open / Show File By Default Handling Application
        /// </summary>
        /// <param name="_Filename">Filename</param>
        public static void OpenFile_WithDefaultApplication(string _Filename)
        {
            // The lowercase copy makes the prefix check case-insensitive, so "FILE:" also matches.
            // The prefix and the slashes after it are cut, so "file:C:\a", "file://C:/a" and
            // "file:///C:/a" all open the same path. A null filename throws here.
            if (_Filename.ToLower().StartsWith("file:"))
            {
                _Filename = _Filename.Substring(5).TrimStart('/');
            }

            System.Diagnostics.Process.Start(_Filename);
        }
    }
}
