using QuasaRo.Global;
using QuasaRo.Models;
using System;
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

        /// <summary>
        /// Fills GlobalProperties.LocalServer from the product server: the catalogue and, in
        /// Resources, the shared files. Files already there are kept unless replace is set. A
        /// failure is logged, and the copy is left as it is.
        /// </summary>
        internal static void SetupLocalResource(bool replace)
        {
            try
            {
                WebOperations webOperations = new WebOperations();
                webOperations.DownloadFile(GlobalProperties.BaseUrl, GlobalProperties.LocalServer, "Products.xml", false, replace);
                foreach (CommonResaurcesDetail resaurce in GlobalProperties.CommonResaurceDetail)
                    webOperations.DownloadFile(resaurce.ResaurcePath + "\\" + resaurce.ResaurceBaseFldr, GlobalProperties.LocalServer + "\\Resources", resaurce.ResaurceName, false, replace);
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("SetupLocalResource:" + ex.Message, "");
            }
        }

        /// <summary>
        /// Deletes the copy of the Internet Explorer interop, Interop.SHDocVw.dll, that
        /// EmbeddedAssembly leaves in the temp folder when it can't load the interop from memory.
        /// </summary>
        internal static void DelteIEDll()
        {
            DeleteFile(Path.Combine(Path.GetTempPath(), "Interop.SHDocVw.dll"));
        }
    }
}
