// Plain stand-in of the forecasting platform.
using System.IO.Compression;

namespace OndeoSystems.Influx
{
    /// <summary>Zip archive helpers.</summary>
    public static class ZipHelper
    {
        /// <summary>Extracts the archive into the folder, overwriting files; returns one message per extracted file.</summary>
        public static List<string> UnZipFile(string zipFilePath, string targetDirectory)
        {
            using var archive = ZipFile.OpenRead(zipFilePath);
            archive.ExtractToDirectory(targetDirectory, overwriteFiles: true);
            return archive.Entries.Where(e => e.Name.Length > 0).Select(e => $"Extracted {e.FullName}").ToList();
        }

        /// <summary>Writes the folder's content to the archive, replacing an existing archive.</summary>
        public static void ZipDirectory(string zipFilePath, string sourceDirectory)
        {
            File.Delete(zipFilePath);
            ZipFile.CreateFromDirectory(sourceDirectory, zipFilePath);
        }
    }
}
