using System;
using System.IO.Compression;

namespace QuasaRo.Operations
{
    public class UnZippingOperations
    {
        /// <summary>
        /// Extracts the archive into folder, which must hold none of its files yet. Returns true
        /// or throws.
        /// </summary>
        public static bool UnZipFile(string zipPath, string folder)
        {
            try
            {
                ZipFile.ExtractToDirectory(zipPath, folder);
                return true;
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("UnZipFile:" + ex.Message, "");
                throw ex;
            }
        }
    }
}
