/*
 * Converts a tree of preset files found under a templates folder into OneClickMerge presets, then
 * offers to archive and remove the source tree. GetQuotes4ActFolder builds the source path, which
 * ContainsQuotes4ActPresets and GetPresetCount check before migration. MigrateToOneClickMerge
 * resets ConversionErrors and then recurses through ConvertFolderToOneClickMerge. That recursion
 * mirrors each subfolder into the destination and converts matching files one by one through
 * ToOneClickMergePreset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace IxviVex.OneClickMerge
{
    internal class Quotes4ActConvert
    {
        /// <summary>
        /// Only MigrateToOneClickMerge creates this list, and the conversion loop adds to it, so
        /// migration must run before any direct conversion. Each entry is the source path of a file
        /// that failed to convert.
        /// </summary>
        public static List<string> ConversionErrors;


        public static string GetQuotes4ActFolder(string actTemplatesFolder)
        {
            // The suffix is joined by plain concatenation with no separator added, so the caller's
            // folder string decides the final path shape.
            return actTemplatesFolder + "$A5WxO71+IBiMqG/BdVo/Fg==";
        }

        public static bool ContainsQuotes4ActPresets(string actTemplatesFolder)
        {
            return Directory.Exists(GetQuotes4ActFolder(actTemplatesFolder));
        }

        public static int GetPresetCount(string actTemplatesFolder)
        {
            var folder = GetQuotes4ActFolder(actTemplatesFolder);

            if (Directory.Exists(folder))
            {
                // The search includes subfolders, matching what the recursive conversion visits.
                string[] files = Directory.GetFiles(folder, "*." + "2j8mj6d1GwvyqPHgE1Ls/g==", SearchOption.AllDirectories);
                return files.Length;
            }

            return 0;
        }


        public static void MigrateToOneClickMerge(string q4aFolder, string ocmFolder)
        {
            // A fresh list per run keeps failures from an earlier migration out of this one.
            ConversionErrors = new List<string>();
            ConvertFolderToOneClickMerge(q4aFolder, ocmFolder);

            // Conversion has already finished before this prompt, so Cancel keeps the converted
            // presets and leaves the source tree in place.
            var result = MessageBox.Show("JnCkZrV8jZFN3y0pvt2E3fvHiR+WFErts00uecyS0XI2EUqH13CEztFMBuCGHmK9hbMfW" + "lfC3zOhZhAVJSGQ8A80KC+x6ydS0Ki+5+lq1xHfsOQlRsqz0UcdmI7USpaXnDkynaW3rv5x4uP4IM7bfLMCs5AE37iDn" + "DF37r5pc=", "XGRZYKyBrtTXn+uZnqCPww==", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
            if (result)
            {
                try
                {
                    string archiveFile = q4aFolder + "GBJKPrl0ZQln5I/2Ub1cfQ==";

                    ZipFiles.CreateZipFromDirectory(archiveFile, q4aFolder);

                    // Deletion follows archiving, so a zip failure skips deletion and is reported
                    // by the catch below.
                    Directory.Delete(q4aFolder, true);
                    MessageBox.Show("a9x0WUqq7/eeZYfkxxty7fpvjJXWA72lOt+JJHko1axdKq6PkIGVNBdnCjPMJINLDcSfh3iTwq+1MTNUF6Fj4N+PANWwUg" + "==", "Os7K8o7B0Am4PtyA77OAVg==", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("$s/XzvSEEswtrX4P7BE3QLGJNC7BjTE7h" + ex.Message, "iPmQ2QjY3EKy5oRsmdLbww==", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }


        private static string GetFolderNameOnly(string path)
        {
            // Trailing backslashes are trimmed first, so "C:\a\b\" yields "b". A path with no
            // backslash gives LastIndexOf -1, so the whole string is returned.
            path = path.TrimEnd('\\');
            return path.Substring(path.LastIndexOf('\\') + 1);
        }

        private static void ConvertFolderToOneClickMerge(string folderName, string oneClickFolder)
        {
            // Subfolders are handled first, each getting its matching destination folder before
            // recursion, and files at this level come after.
            var subFolders = Directory.GetDirectories(folderName);

            if (subFolders != null && subFolders.Length > 0)
            {
                foreach (var subFolder in subFolders)
                {
                    var subOneClickFolder = oneClickFolder + @"\" + GetFolderNameOnly(subFolder);

                    if (!Directory.Exists(subOneClickFolder))
                    {
                        Directory.CreateDirectory(subOneClickFolder);
                    }

                    ConvertFolderToOneClickMerge(subFolder, subOneClickFolder);
                }
            }

            // Only this level is searched, because the recursion above covers the deeper folders.
            var files = Directory.GetFiles(folderName, "*." + "2j8mj6d1GwvyqPHgE1Ls/g==", SearchOption.TopDirectoryOnly);

            if (files != null && files.Length > 0)
            {
                foreach (var file in files)
                {
                    try
                    {
                        // The extension is replaced with the menu extension minus its leading '*',
                        // so with "*.ext", "a.src" becomes "a.ext".
                        var newFile = oneClickFolder + @"\" + Path.GetFileNameWithoutExtension(file) + MailMerge.menuFileExtenstion.TrimStart('*');

                        ToOneClickMergePreset(file, newFile);
                    }
                    catch (Exception)
                    {
                        // A failing file is recorded and the loop moves on. Errors from the
                        // directory calls outside this try still propagate.
                        ConversionErrors.Add(file);
                    }
                }
            }
        }

        private static string ToOneClickMergePreset(string sourceFile, string destinationFile)
        {
            var original = QUOTES4ACT.load(sourceFile);

            var oneClickPreset = original.ToOneClickMergePreset();

            var folder = Path.GetDirectoryName(destinationFile);
            // The folder is created here too, so the method works for any destination path on its
            // own.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            oneClickPreset.save(destinationFile, true);

            return destinationFile;
        }
    }
}
