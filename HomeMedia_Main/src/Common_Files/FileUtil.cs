using System.Collections.Specialized;
using System.IO;

namespace HomeMedia_Main.Common_Files
{
    public static class FileUtil
    {
        /// <summary>
        /// Appends the full paths of the files in folder and all its subfolders that match
        /// searchPattern, in path order.
        /// </summary>
        public static void AddFilesTo(string folder, string searchPattern, ref StringCollection files)
        {
            var found = Directory.GetFiles(folder, searchPattern, SearchOption.AllDirectories);
            System.Array.Sort(found, System.StringComparer.OrdinalIgnoreCase);
            files.AddRange(found);
        }

        /// <summary>
        /// Deletes a temporary file; true when it is gone.
        /// </summary>
        public static bool DeleteTempFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    File.Delete(path);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
