// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx
{
    /// <summary>Path and folder helpers.</summary>
    public static class PathHelper
    {
        private static readonly char[] InvalidFileNameChars =
            Path.GetInvalidFileNameChars().Union("<>:\"/\\|?*").ToArray();

        /// <summary>Replaces every character not allowed in a file name by '_'.</summary>
        public static string GetValidStringForFileName(string value) =>
            string.Concat(value.Select(c => InvalidFileNameChars.Contains(c) || char.IsControl(c) ? '_' : c));

        public static void CreateDirectoriesIfNotExists(string path) => Directory.CreateDirectory(path);

        /// <summary>Returns the path of <paramref name="toPath"/> relative to the folder <paramref name="fromPath"/>.</summary>
        public static string GetRelativePathTo(this string fromPath, string toPath) => Path.GetRelativePath(fromPath, toPath);

        /// <summary>Returns the names (not the paths) of the folders directly inside the folder.</summary>
        public static IEnumerable<string> GetSubDirectories(string directory) =>
            Directory.GetDirectories(directory).Select(d => Path.GetFileName(d));
    }
}
