/*
 * Extracts a product's zip archives by starting one 7-Zip process for each ZipContainer and
 * waiting for them all. UnZipFiles first records an installing status line, then launches every
 * extraction without waiting, then polls until the exit handlers have marked each container
 * Completed. Each handler finds its container by ZipName and sets Error when 7-Zip exits with a
 * nonzero code. Any Error makes UnZipFiles return false; otherwise it marks the log step done and
 * advances GlobalProperties.CurrentStep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRo.Containers;
using QuasaRo.MiscOps;
using QuasaRo.Global;
using QuasaRo.Operations;

using System.Diagnostics;
using System.Threading;



namespace QuasaRo.Installation
{   
    static class UnZip
    {
        /// <summary>
        /// The exit and error handlers run on thread-pool threads, so their log lines are added
        /// one at a time.
        /// </summary>
        private static readonly object logLock = new object();

        /// <summary>
        /// This method Unzips the Files
        /// </summary>
        /// <param name="prd">Product whose files are unzipped</param>
        /// Returns true if the process was a success.
        internal static Boolean UnZipFiles(ProductContainers prd, ref Dictionary<String, String> updatestatus, String sevenZipExe, Boolean autooverwrite = false)
        {
            GlobalProperties.UpdateMessenger(prd, SafeOps.GetDictionaryValues("umUnzipping"));


            #region Update status

            // The status key is "Inst" plus the product name. An existing entry is left as it is,
            // so a repeated run keeps its earlier text.
            if (!updatestatus.ContainsKey("Inst" + prd.PrdName))
            {
                updatestatus.Add("Inst" + prd.PrdName, String.Format(SafeOps.GetDictionaryValues("usKeyInstalling"), prd.PrdName));
            }
            LogContainer lc = new LogContainer()
            {
                Done = false,
                name = "Inst" + prd.PrdName,
                updatestatus = updatestatus
            };
            LogUpdater.Update(lc);

            #endregion

            //extract if the product exists
            foreach (ZipContainer zc in prd.ZipContainers)
            {
                InstallMessage.InstallLog+= Environment.NewLine + String.Format(SafeOps.GetDictionaryValues("iLogUnzippingTo"), zc.XPath); 


                // Run7Zip returns as soon as the process starts, so all archives extract at the
                // same time.
                Run7Zip(zc.ZipName, zc.XPath, sevenZipExe, prd.ZipContainers, autooverwrite);
            }


            // With an empty ZipContainers list, All is true at once and no wait happens. Otherwise
            // the calling thread blocks, rechecking every 3 seconds until every container has been
            // marked by an exit handler.
            while (!prd.ZipContainers.All(c => c.Completed == true))
            {
                Thread.Sleep(3000);
            }

            // Completed alone doesn't mean success, because failed runs are also marked Completed,
            // with Error set.
            if (prd.ZipContainers.Any(c => c.Error == true))
            {
                return false;
            }

            // On failure these two steps are skipped, so lc.Done stays false and CurrentStep is
            // not advanced.
            lc.Done = true;
            GlobalProperties.CurrentStep++;



            return true;
        }

        public static void Run7Zip(String zpfl, String outloc, String sevenZipExe, List<ZipContainer> cntrs, Boolean autooverwrite = false)
        {
            LogUpdater.UpdateLogFile(String.Format(SafeOps.GetDictionaryValues("logUnzippingTo"), outloc));

            Process sevenZip = new Process();
            sevenZip.EnableRaisingEvents = true;
            sevenZip.Exited += new EventHandler((sender, e) => process_Exited(sender, e, zpfl, cntrs));
            // ErrorDataReceived only fires if stderr is redirected and read, which this start info
            // does not set up; a failed run is told by its exit code in process_Exited.
            sevenZip.ErrorDataReceived += new DataReceivedEventHandler((sender, e) => process_ErrorDataReceived(sender, e, zpfl, cntrs));


            ProcessStartInfo sevenZipInfo = new ProcessStartInfo();
            if (!GlobalProperties.DisplayUnzipping)
            {
                sevenZipInfo.CreateNoWindow = true;
                sevenZipInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }

            sevenZipInfo.FileName = sevenZipExe;
            // The command is "x" (extract with full paths) on the quoted archive, with -o naming
            // the quoted output folder. Adding -aoa makes 7-Zip overwrite existing files without
            // prompting.
            sevenZipInfo.Arguments = "x \"" + zpfl + "\" -o\"" + outloc+"\"";
            if (autooverwrite)
            {
                sevenZipInfo.Arguments += " -aoa";
            }
            sevenZip.StartInfo = sevenZipInfo;
            sevenZip.Start();

        }

        private static void process_Exited(object sender, EventArgs e, String zpnm, List<ZipContainer> ctrs)
        {
            // Disposing the Process frees it once the exit code has been read, and the error path
            // runs before disposal.
            using (Process sevenZip = (Process)sender)
            {
                // 7-Zip exits with a nonzero code when it could not extract the archive.
                if (sevenZip.ExitCode != 0)
                {
                    process_ErrorDataReceived(sender, e, zpnm, ctrs);
                    return;
                }
            }
            // Containers are matched by their full ZipName path, and only the first match is
            // updated.
            ctrs.Where(c => c.ZipName == zpnm).FirstOrDefault().Completed = true;

            DirectoryOperations.RemoveReadOnly(ctrs.Where(c => c.ZipName == zpnm).FirstOrDefault().XPath);

            lock (logLock)
            {
                InstallMessage.InstallLog += Environment.NewLine + String.Format(SafeOps.GetDictionaryValues("iLogUnzippedTo"), ctrs.Where(c => c.ZipName == zpnm).FirstOrDefault().XPath);
            }
        }

        private static void process_ErrorDataReceived(object sender, EventArgs e, String zpnm, List<ZipContainer> ctrs)
        {
            // Completed is set along with Error so the polling loop in UnZipFiles can finish and
            // then report failure.
            ctrs.Where(c => c.ZipName == zpnm).FirstOrDefault().Completed = true;
            ctrs.Where(c => c.ZipName == zpnm).FirstOrDefault().Error = true;

            lock (logLock)
            {
                InstallMessage.InstallLog += Environment.NewLine + String.Format(SafeOps.GetDictionaryValues("iLogErrUnzippingTo"), ctrs.Where(c => c.ZipName == zpnm).FirstOrDefault().XPath);
            }
        }


        


    }
}
