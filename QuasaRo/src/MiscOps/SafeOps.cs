/*
 * Ends processes and removes folders for the installer without letting any failure escape, and
 * maps resource keys to display strings. Each path is reduced to its file name without extension,
 * and every running process with that name is killed. Each kill, lookup and loop has its own
 * handler, so one failure skips only that item. SafeClose runs this once for one path. When an
 * installed executable is running or an uninstall is underway, it runs it again for that path plus
 * the executable in the package cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using QuasaRo.Check;
using QuasaRo.Global;
using QuasaRo.Containers;
using QuasaRo.Enums;
using QuasaRo.Operations;

namespace QuasaRo.MiscOps
{
    internal class SafeOps
    {
        internal static void SafeCloseUninstall()
        {
            try
            {
                // Everything is skipped when the current process runs from the cached explorer's
                // file name, because that name is added to the kill list below and the process
                // would otherwise end itself.
                if (Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName) != "C1Studio Demo Explorer")
                {
                    List<string> names = new List<string>();
                    // Each Launch element's val attribute is a path relative to the program files
                    // folder; for example, val "App\Demo.exe" gives "<program
                    // files>\App\Demo.exe".
                    var des = XmlOps.GetProductXml().Descendants("Launch");
                    foreach (var item in des)
                    {
                        names.Add(Path.Combine(Misc.GetPgmFiles(), item.Attribute("val").Value));
                    }
                    names.Add(Path.Combine(GlobalProperties.PkCache, "C1Studio Demo Explorer.exe"));
                    try
                    {
                        foreach (var item in names)
                        {
                            // The process name is the file name without its extension, so
                            // "My.Demo.exe" gives "My.Demo".
                            string processName = Path.GetFileNameWithoutExtension(item);
                            try
                            {
                                Process[] processesByName = Process.GetProcessesByName(processName);
                                foreach (var process in processesByName)
                                {
                                    try
                                    {
                                        // A failed kill, for example when the process has already
                                        // exited, is ignored, and Dispose still runs so the
                                        // process handle is released either way.
                                        process.Kill();
                                    }
                                    catch
                                    {
                                    }
                                    process.Dispose();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }


                }
            }
            catch
            {
            }
        }
        internal static void SafeClose(string filePath)
        {
            try
            {
                List<string> names = new List<string>();
                names.Add(filePath);
                try
                {
                    foreach (var item in names)
                    {
                        string processName = Path.GetFileNameWithoutExtension(item);
                        try
                        {
                            Process[] processesByName = Process.GetProcessesByName(processName);
                            foreach (var process in processesByName)
                            {
                                try
                                {
                                    process.Kill();
                                }
                                catch
                                {
                                }
                                process.Dispose();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
            // This second pass repeats filePath, so processes that survived or started after the
            // first pass are tried again, and it adds the cached executable to the list.
            if (GlobalProperties.IsInstalledExeRunning || GlobalProperties.InstallationType == InstallationTypeEnum.UnInstall)
            {
                try
                {

                    List<string> names = new List<string>();
                    names.Add(filePath);
                    names.Add(Path.Combine(GlobalProperties.PkCache, "C1Studio Demo Explorer.exe"));
                    try
                    {
                        foreach (var item in names)
                        {
                            string processName = Path.GetFileNameWithoutExtension(item);
                            try
                            {
                                Process[] processesByName = Process.GetProcessesByName(processName);
                                foreach (var process in processesByName)
                                {
                                    try
                                    {
                                        process.Kill();
                                    }
                                    catch
                                    {
                                    }
                                    process.Dispose();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Deletes each listed folder that exists, recursively. A failed deletion is swallowed so
        /// the remaining folders are still tried, and a null list is caught by the outer handler.
        /// </summary>
        internal static void SafeRemove(List<string> folders)
        {
            try
            {
                foreach (var item in folders)
                {
                    if (Directory.Exists(item))
                    {
                        try
                        {
                            DirectoryOperations.DeleteFolderRecursive(item, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Looks the key up in the WPF application resources. A missing key makes the indexer
        /// return null and ToString throw, as does a missing Application.Current, so the key itself
        /// is returned; for example, an undefined "umCreatingShortcuts" comes back as
        /// "umCreatingShortcuts".
        /// </summary>
        internal static string GetDictionaryValues(string key)
        {
            try
            {
                return Application.Current.Resources[key].ToString();
            }
            catch
            {
                return key;
            }
        }
    }
}
