using System.IO;

namespace QuasaRo.Operations
{
    public class FileOperations
    {
        public static bool IsFileAvailable(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// A file that does not exist is ignored.
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        /// <summary>
        /// Creates an empty file, replacing any file of that name; with createFolder its folder is
        /// created first when missing.
        /// </summary>
        public static void CreateFile(string filePath, bool createFolder)
        {
            if (createFolder)
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.Create(filePath).Close();
        }
    }
}
