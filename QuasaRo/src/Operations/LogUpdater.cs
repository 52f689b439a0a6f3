using QuasaRo.Containers;
using QuasaRo.Global;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        static readonly List<LogContainer> Steps = new List<LogContainer>();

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
            // The writer thread is given GlobalProperties.LogLocation as its target path, not the
            // location argument.
            var threadData = new ThreadSharedData() { ParameterObject = GlobalProperties.LogLocation, ThreadName = "LogFile" };

            // Allowing one thread at a time keeps writes to the file from overlapping.
            thManagerWriteLog.MaxThreadsToRun = 1;
            thManagerWriteLog.AddThread(WriteTextInLogFile, threadData, 2, System.Threading.ThreadPriority.Normal, true, threadData.ThreadName);
        }

        private static void WriteTextInLogFile(ThreadSharedData sharedData)
        {
            // Writes the whole buffer each time, replacing the file's contents. Splitting on '\n'
            // leaves the '\r' of each NewLine at the end of every line. The steps' status lines
            // follow, with "..." while a step runs.
            lock (Steps)
                File.WriteAllLines(sharedData.ParameterObject.ToString(), LogMsg.Split('\n').Concat(Steps.Select(s => s.name + "->" + s.updatestatus[s.name] + (s.Done ? "" : "..."))));
        }

        /// <summary>
        /// Writes the log file now, as its job does on each run.
        /// </summary>
        public static void WriteLog()
        {
            WriteTextInLogFile(new ThreadSharedData() { ParameterObject = GlobalProperties.LogLocation });
        }

        /// <summary>
        /// Adds a step to the end of the log, where its status line stays.
        /// </summary>
        public static void Update(LogContainer lc)
        {
            lock (Steps)
                Steps.Add(lc);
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
