using System.IO;

namespace BrinoLia.UI.Tools
{
    public static class DirectoryHelperFunctions
    {
        /// <summary>
        /// Creates a new, empty folder under the system's temporary path and returns it.
        /// </summary>
        public static string GetTemporaryDirectory()
        {
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }
    }
}
