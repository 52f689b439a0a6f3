using QuasaRo.Global;
using System;
using System.IO;
using System.Threading;
using ThreadManager;

namespace QuasaRo.Operations
{
    /// <summary>
    /// Collects log text in memory and writes it to disk on a worker thread run by the thread
    /// manager.
    /// </summary>
    public class LogUpdater
    {
        #region Public Methods and Operators
        static string LogMsg = "";

        public static CustomThreadManager thManagerWriteLog = new CustomThreadManager();

        /// <summary>
        ///  Create Log File and write Log Text
        /// </summary>
        public static void CreateLogFile(string location, bool replace = false)
        {
            // With replace set, an existing file is deleted and recreated. Otherwise an existing
            // file is kept and only a missing one is created.
            if (replace && FileOperations.IsFileAvailable(location) == true)
            {
                FileOperations.DeleteFile(location);
                FileOperations.CreateFile(location, true);
            }
            else if (FileOperations.IsFileAvailable(location) == false)
            {
                FileOperations.CreateFile(location, true);
            }

            //write text in Log File
            System.Threading.ThreadPriority threadPriority = System.Threading.ThreadPriority.Normal;

            // The writer thread is given GlobalProperties.LogLocation as its target path, not the
            // location argument.
            var threadData = new ThreadSharedData() { ParameterObject = GlobalProperties.LogLocation, ThreadName = "LogFile" };

            // Allowing one thread at a time keeps writes to the file from overlapping.
            thManagerWriteLog.MaxThreadsToRun = 1;
            thManagerWriteLog.AddThread(WriteTextInLogFile, threadData, 2, threadPriority, true, threadData.ThreadName);
        }

        private static void WriteTextInLogFile(ThreadSharedData sharedData)
        {
            // Writes the whole buffer each time, replacing the file's contents. Splitting on '\n'
            // leaves the '\r' of each NewLine at the end of every line.
            File.WriteAllLines(sharedData.ParameterObject.ToString(), LogMsg.Split('\n'));
        }

        /// <summary>
        /// Update LogFile Text
        /// </summary>
        public static void UpdateLogFile(string key, string msg = "")
        {


            // Every entry starts with a new line, so the buffer begins with an empty line. The key
            // is looked up as dictionary text, and the message follows "->".
            LogMsg = String.Concat(LogMsg, Environment.NewLine, StringOperations.GetDictionaryValues(key), "->", msg);
        }

        /// <summary>
        /// Delete LogFile
        /// </summary>
        public static void DeleteLogFile(string location)
        {

            if (File.Exists(location))
            {
                System.IO.File.Delete(location);
            }

        }


        #endregion

    }
}
