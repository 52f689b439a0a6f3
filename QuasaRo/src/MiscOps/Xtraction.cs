/*
 * Copies bundled resources into a working folder, either from manifest resources embedded in the
 * running assembly or by downloading them from a URI. ExtractResourceByName does each copy and
 * reports success as a bool. XtractCommonResources uses it for two fixed embedded files and throws
 * on failure, while ExtractResourcesForProduct downloads every "extract" entry listed in the
 * product's XML node. Both callers track progress through a LogContainer named by a key in the
 * caller's updatestatus dictionary: the key is added once, Done starts false and is set true when
 * the work ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuasaRo.MiscOps;
using System.Windows.Threading;
using System.Reflection;
using System.Windows;
using QuasaRo.Global;
using QuasaRo.Containers;
using QuasaRo.Operations;
using QuasaRo;
using System.Xml.Linq;

namespace QuasaRo.MiscOps
{
    static class Xtraction
    {
        /// <summary>
        /// With win true, rnm names a manifest resource; with win false, rnm is a URI to download.
        /// An empty outrnm keeps the source name. Returns false when the resource or target folder
        /// is missing or the copy throws.
        /// </summary>
        internal static bool ExtractResourceByName(string dir, string rnm, string outrnm = "", bool win = true)
        {

            LogUpdater.UpdateLogFile(string.Format(SafeOps.GetDictionaryValues("logXtractingingX2Y"), rnm, dir));
               
            bool extractionResponse = true;
            if (win) //for windows resource 
            {
                Stream strm = Assembly.GetExecutingAssembly().GetManifestResourceStream(rnm);

                // With no outrnm, the full resource name, such as "QuasaRo._7zip.7za.exe", becomes
                // the file name.
                string outputfilename = string.IsNullOrEmpty(outrnm) ? Path.Combine(dir, rnm) : Path.Combine(dir, outrnm);
                if (strm != null)
                {
                    try
                    {
                        if (Directory.Exists(dir))
                        {
                            // A failed delete is ignored; FileMode.Create then truncates the file
                            // or throws into the outer catch, which logs and returns false.
                            if (File.Exists(outputfilename))
                            {
                                try
                                {
                                    File.Delete(outputfilename);
                                }
                                catch
                                {
                                }
                            }
                            using (FileStream fileStream = new FileStream(outputfilename, FileMode.Create))
                            {
                                int count = 0;
                                byte[] bigBuffer = new byte[8192];
                                // Copies in 8192-byte chunks, repeating only while a read fills
                                // the whole buffer: a 20000-byte resource reads 8192, 8192, then
                                // 3616, and the short third read ends the loop.
                                do
                                {
                                    count = strm.Read(bigBuffer, 0, bigBuffer.Length);
                                    if (count > 0)
                                    {
                                        fileStream.Write(bigBuffer, 0, count);
                                    }
                                } while (count == bigBuffer.Length);
                            }
                        }
                        else
                        {
                            // No folder to write to: nothing is extracted.
                            extractionResponse = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUpdater.UpdateLogFile(string.Format(SafeOps.GetDictionaryValues("logNotXtractingingX2Y"), rnm, dir));
                        LogUpdater.UpdateLogFile(ex.Message);
                        extractionResponse = false;
                    }
                }
                else
                {
                    // No such resource in the assembly: nothing is extracted.
                    extractionResponse = false;
                }
            }
            else
            {
                // The Uri is built outside the try, so a string that is not an absolute URI throws
                // to the caller instead of returning false.
                Uri resourceFileUri = new Uri(rnm);
                // The output name is the last segment of the URI's local path, so "/files/a.7z"
                // gives "a.7z".
                string filename = System.IO.Path.GetFileName(resourceFileUri.LocalPath);
                string outputfilename = string.IsNullOrEmpty(outrnm) ? Path.Combine(dir, filename) : Path.Combine(dir, outrnm);
                try
                {
                    // Only an exception marks failure here; otherwise extractionResponse stays
                    // true.
                    new WebOperations().DownloadFile(rnm, outputfilename, "", false, true);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return extractionResponse;
        }

        /// <summary>
        /// Returns true or throws; it never returns false.
        /// </summary>
        internal static bool XtractCommonResources(string temploc, ref Dictionary<string, string> updatestatus, bool modification = false)
        {
            // The key is added only on the first call, so later calls reuse the existing status
            // text.
            if (!updatestatus.ContainsKey("XCmnRsrc"))
            {
                updatestatus.Add("XCmnRsrc", SafeOps.GetDictionaryValues("usXtractingCommonResource"));
            }
            LogContainer lc = new LogContainer() { Done = false, name = "XCmnRsrc", updatestatus = updatestatus };
            LogUpdater.Update(lc);
            // The archiver is extracted before the icon archive, so a failure here throws before
            // the icons are attempted.
            if (!ExtractResourceByName(temploc, "QuasaRo._7zip.7za.exe", "7za.exe"))
            {
                throw new Exception(SafeOps.GetDictionaryValues("geNotXtractUnzipper"));
            }
            if (!ExtractResourceByName(temploc, "QuasaRo.Product.C1Icons.7z", "Icons.7z"))
            {
                throw new Exception(SafeOps.GetDictionaryValues("geNotXtractIcons"));
            }
            lc.Done = true;
            return true;
        }

        /// <summary>
        /// Stops at the first failing entry and returns false, leaving later entries undone;
        /// entries without a value attribute are skipped.
        /// </summary>
        internal static bool ExtractResourcesForProduct(string pname, string tmploc, ref Dictionary<string, string> updatestatus)
        {
            GlobalProperties.UpdateMessenger(new ProductContainers() { PrdName = pname }, SafeOps.GetDictionaryValues("umKeyDownloading"), false);
            if (!updatestatus.ContainsKey("Xtrct" + pname))
            {
                updatestatus.Add("Xtrct" + pname, SafeOps.GetDictionaryValues("usKeyDownloading") + pname);
            }
            LogContainer lc = new LogContainer() { Done = false, name = "Xtrct" + pname, updatestatus = updatestatus };
            LogUpdater.Update(lc);
            XElement node = XmlOps.GetProductNode(pname);
            foreach (XElement elem in node.Descendants("extract"))
            {
                if (elem.Attribute("value") != null)
                {
                    // Each attempt is appended to the shared install log before the download, so a
                    // failure adds a second line for the same resource.
                    InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogXtractingRes") + elem.Attribute("value").Value;
                    if (!ExtractResourceByName(tmploc, elem.Attribute("value").Value, "", false))
                    {
                        InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogNotXtractRes") + elem.Attribute("value").Value;
                        // Done is set on the failure path too, so the progress entry is closed
                        // either way.
                        lc.Done = true;
                        return false;
                    }
                }
            }
            lc.Done = true;
            return true;
        }
    }
}
