/*
 * Fans each log message out to a main log file, a separate error file, two in-memory buffers and
 * the console, all held in static state shared by every caller. SetFilename builds the main and
 * error paths and the wildcard templates used for cleanup. StartLogging resets both buffers and
 * opens the main writer. Filename must already be set unless StartLogging is given a name.
 * EndLogging closes both writers and can prune old files that match the templates. The error file
 * is opened only when WriteError first runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace IxviVex
{
    public static class Logging
    {
        #region Fields

        /// <summary>
        /// Main log writer, opened by StartLogging and closed and nulled by EndLogging; while it is
        /// null, writes skip the file.
        /// </summary>
        static StreamWriter wtr;
        /// <summary>
        /// Error file writer, opened on demand by WriteError and closed by EndLogging, so the next
        /// error after that truncates the file again.
        /// </summary>
        static StreamWriter wtrError;

        #endregion

        #region Properties

        public static string Filename { get; private set; }
        private static string FilenameTemplate { get; set; }
        private static string ErrorFilename{ get; set; }
        private static string ErrorFilenameTemplate { get; set; }
        public static bool WriteToConsole { get; set; } = false;
        public static bool? DefaultIncludeTimestamp { get; set; } = true;

        public static bool storeCurrentLog { get; set; } = true;
        public static bool storeErrorLog { get; set; } = true;
        public static StringBuilder CurrentLog { get; set; }
        public static StringBuilder ErrorLog { get; set; }
        public static string ErrorAsHTML
        {
            get
            {
                // TrimEnd drops the trailing line break so the list gets no empty last item; for
                // example "a\nb\n" becomes "<ul><li>a</li><li>b</li></ul>".
                return ErrorLog?.Length > 0
                    ? "<ul><li>" + ErrorLog.ToString().TrimEnd().Replace("\n", "</li><li>") + "</li></ul>"
                    : "";
            }
        }
        /// <summary>
        /// Looks only at the buffer, so this stays false when storeErrorLog is off even after
        /// errors were written.
        /// </summary>
        public static bool hasErrors => ErrorLog != null && ErrorLog.Length > 0;

        public static bool? isNewFile { get; set; } = null;
        public static bool isLogging { get; set; } = false;

        #endregion

        #region Methods

        public static void SetFilename(string filename, bool DailyLogFiles = false, bool addTimestamp = true)
        {
            string extension = Path.GetExtension(filename);
            string justFileName = Path.GetFileNameWithoutExtension(filename);
            string directory = Path.GetDirectoryName(Path.GetFullPath(filename));

            var dirInfo = new DirectoryInfo(directory);
            if (!dirInfo.Exists)
                Directory.CreateDirectory(directory);

            // With DailyLogFiles the suffix changes once a day, so later runs that day share one
            // file; otherwise the suffix changes every second.
            string timestamp = addTimestamp
                ? DailyLogFiles 
                    ? "_" + DateTime.Now.ToString("yyyy-MM-dd")                       
                    : $"_{DateTime.Now.ToString("yyyyMMdd-HHmmss")}"
                : string.Empty;

            // For "logs/app.txt" the templates are "app*.txt" and "app*Error.txt"; the first also
            // matches error files, so the main cleanup pass can remove them too.
            FilenameTemplate = $"{justFileName}*{extension}";
            Filename = $"{directory}\\{justFileName}{timestamp}{extension}";
            ErrorFilenameTemplate = $"{justFileName}*Error{extension}";
            ErrorFilename = $"{directory}\\{justFileName}{timestamp}Error{extension}";

            Console.WriteLine("Log file: " + Filename);
        }

        public static void StartLogging(string fileName = null, bool OverwriteFile = false)
        {           
            if (!string.IsNullOrWhiteSpace(fileName))
                SetFilename(fileName, addTimestamp: true);

            CurrentLog = new StringBuilder();
            ErrorLog = new StringBuilder();

            FileInfo fileInfo = new FileInfo(Filename);
            string filePath = fileInfo.DirectoryName;
            if (!Directory.Exists(filePath))
                Directory.CreateDirectory(filePath);

            // Stays false whenever the file is appended to, even if it did not exist before.
            isNewFile = !File.Exists(Filename) && OverwriteFile;

            // The second argument is append, so an existing file is kept and extended unless
            // OverwriteFile is set.
            wtr = new StreamWriter(Filename, !OverwriteFile);
            wtr.AutoFlush = true;
            isLogging = true;
        }

        public static void EndLogging(int? CleanUpOlderThan = null)
        {
            if (wtr != null)
            {
                wtr.Close();
                wtr = null;
            }
            if (wtrError != null)
            {
                wtrError.Close();
                wtrError = null;
            }
            // Cleanup runs after the writers are closed, so the current files are no longer held
            // open when deletion is tried.
            if(CleanUpOlderThan != null)
                CleanupLogFiles(CleanUpOlderThan.Value);
            isLogging = false;
        }

        /// <summary>
        /// Removes files from log directory with template, <see cref="FilenameTemplate"/>
        /// </summary>
        /// <param name="OlderThanDays">
        /// Remove files older than <paramref name="OlderThanDays"/>
        /// </param>
        public static void CleanupLogFiles(int OlderThanDays)
        {
            RemoveLogFiles(Filename, FilenameTemplate, OlderThanDays);
            RemoveLogFiles(ErrorFilename, ErrorFilenameTemplate, OlderThanDays);
        }

        private static void RemoveLogFiles(string currentLogFilename, string logFileNameTemplate, int OlderThanDays)
        {
            // The templates are set only by SetFilename, so cleanup does nothing until a filename
            // has been set.
            if (string.IsNullOrWhiteSpace(logFileNameTemplate)) return;

            FileInfo info = new FileInfo(currentLogFilename);
            string mainPath = info.DirectoryName;

            DirectoryInfo dInfo = new DirectoryInfo(mainPath);
            var files = dInfo.GetFiles(logFileNameTemplate, SearchOption.TopDirectoryOnly);

            DateTime dateNow = DateTime.UtcNow;
            // The cutoff is measured in UTC against CreationTimeUtc; with OlderThanDays 7, files
            // created more than seven days ago are removed, and 0 targets every matching file
            // created before now.
            DateTime dateDeleteOlderThan = dateNow.AddDays(-1 * OlderThanDays);

            foreach (FileInfo file in files)
            {
                if (file.CreationTimeUtc < dateDeleteOlderThan)
                    // Delete file
                    try {
                        // A failed delete, such as on a file still in use, is ignored so the loop
                        // goes on to the remaining files.
                        file.Delete();
                    }catch { }
            }
        }

        #region Write

        private static string formatText(string text, bool? timestamped)
        {
            // An explicit true or false wins; null falls back to DefaultIncludeTimestamp, and a
            // null default means no timestamp.
            if (timestamped == true || (timestamped == null && DefaultIncludeTimestamp == true))
            {
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - ";
                return timestamp + text;
            }
            else
                return text;
        }

        public static void WriteError(string text, bool? timestamped = null)
        {
            // Opened without append, so the first error after the writer is created overwrites any
            // earlier error file.
            if (wtrError == null && !string.IsNullOrWhiteSpace(ErrorFilename))
            {
                wtrError = new StreamWriter(ErrorFilename, false);
                wtrError.AutoFlush = true;
            }

            string s = formatText(text, timestamped);
            if (storeErrorLog && ErrorLog != null)
                ErrorLog.AppendLine(s);
            // The console gets the raw text with an "ERROR: " prefix and no timestamp.
            if (WriteToConsole)
                Console.Out.WriteLine("ERROR: " + text);
            if (wtrError != null)
                wtrError.WriteLine(s);
        }

        /// <summary>
        /// Writes without a line break; the file and the buffer get the formatted text, while the
        /// console gets the raw text.
        /// </summary>
        public static void Write(string text, bool? timestamped = null, bool? isError = false)
        {
            string s = formatText(text, timestamped);

            if (wtr != null)
                wtr.Write(s);
            if (storeCurrentLog && CurrentLog != null)
                CurrentLog.Append(s);
            // WriteError is passed the raw text and formats it again, so its timestamp is taken
            // separately from the one above.
            if (isError == true)
                WriteError(text, timestamped);
            if (WriteToConsole)
                Console.Out.Write(text);
        }

        public static void WriteLine(string text, bool? timestamped = null, bool includeInCurrentLog = true, bool? isError = false)
        {
            string s = formatText(text, timestamped);

            if (wtr != null)
                wtr.WriteLine(s);
            // includeInCurrentLog only keeps the line out of the buffer; the file and the console
            // still receive it.
            if (storeCurrentLog && CurrentLog != null && includeInCurrentLog)
                CurrentLog.AppendLine(s);
            if (isError == true)
                WriteError(text, timestamped);
            if (WriteToConsole)
                Console.Out.WriteLine(text);
        }

        public static void WriteLine()
        {
            WriteLine("", timestamped: false, includeInCurrentLog: true);
        }

        /// <summary>
        /// The message goes to the error buffer but not to the error file, and this overload never
        /// opens that file.
        /// </summary>
        public static void WriteLine(Exception ex, bool timestamped = true)
        {
            string s = formatText(InnerExceptionMessage(ex), timestamped);
            if (wtr != null)
                wtr.WriteLine(s);
            if(storeCurrentLog && CurrentLog != null)
                CurrentLog.AppendLine(s);
            if(storeErrorLog && ErrorLog != null)
                ErrorLog.AppendLine(s);
            if (WriteToConsole)
                Console.Out.WriteLine(InnerExceptionMessage(ex));
        }

        public static void Successful() => WriteLine("Successful!", false, true, false);
        public static void Failed() => WriteLine("Failed!", false, true, false);


        /// <summary>
        /// Returns the outer message, then the chain from InnerExceptionRecursive. For example, "x"
        /// wrapping an exception "y" that wraps an ArgumentException "z" gives the lines "x", "y"
        /// and "---&gt; System.ArgumentException: z", followed by blank lines.
        /// </summary>
        public static string InnerExceptionMessage(Exception ex)
        {
            StringBuilder sb = new StringBuilder();

            if (ex != null)
            {
                if (!string.IsNullOrWhiteSpace(ex.Message))
                    sb.AppendLine(ex.Message);
                if (ex.InnerException != null)
                {
                    string innerException = InnerExceptionRecursive(ex.InnerException);
                    if (!string.IsNullOrWhiteSpace(innerException))
                        sb.AppendLine(innerException);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each deeper level is prefixed with the full type name of that inner exception. The type
        /// of the exception first passed in is not printed, only its message.
        /// </summary>
        private static string InnerExceptionRecursive(Exception ex)
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(ex.Message))
                sb.AppendLine(ex.Message);
            if (ex != null && ex.InnerException != null)
            {
                string innerException = InnerExceptionRecursive(ex.InnerException);
                if (!string.IsNullOrWhiteSpace(innerException))
                    sb.AppendLine("---> " + ex.InnerException.GetType().ToString() + ": " + innerException);
            }

            return sb.ToString();
        }

        #endregion
        #endregion
    }
}
