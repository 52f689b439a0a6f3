/*
 * Starts an external program described by an ExeLaunchDetail, joining its base folder and relative
 * exe path with a backslash into one full path. A failure while starting is caught and written to
 * the log buffer instead of propagating to the caller.
 */
using QuasaRo.Models;
using System;
using System.Diagnostics;
using System.IO;

namespace QuasaRo.Operations
{


    public class LaunchOperations
    {

        #region Launch Operation
        internal static void LaunchApplication(ExeLaunchDetail exeDetail)
        {
            try
            {

                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                // The working directory is the exe's own folder, so relative paths the started
                // program opens resolve beside it.
                processStartInfo.WorkingDirectory = Path.GetDirectoryName($"{exeDetail.BaseFolder}\\{exeDetail.ExePath}");
                processStartInfo.FileName = $"{exeDetail.BaseFolder}\\{exeDetail.ExePath}";
                Process process = new Process();
                process.StartInfo = processStartInfo;
                process.Start();
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("LaunchApplication:" + ex.Message);
            }

        }

        #endregion


    }
}
