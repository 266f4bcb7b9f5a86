/*
 * Writes zip archives from a file list or a whole folder, returning the path given.
 */
using System.IO;
using System.IO.Compression;

namespace IxviVex
{
    public static class ZipFiles
    {
        public static string CreateZip(string zipFilename, string[] filesToAdd)
        {
            // Update mode appends to an existing archive or creates a new one.
            using (var archive = System.IO.Compression.ZipFile.Open(zipFilename, System.IO.Compression.ZipArchiveMode.Update))
            {
                foreach (var file in filesToAdd)
                {
                    // Folder paths are dropped, so same-named files become duplicate entries.
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }
            return zipFilename;
        }
        
        public static string CreateZipFromDirectory(string zipFilename, string sourceFolder)
        {
            // Throws if the zip already exists.
            System.IO.Compression.ZipFile.CreateFromDirectory(sourceFolder, zipFilename);
            return zipFilename;
        }
    }
}
