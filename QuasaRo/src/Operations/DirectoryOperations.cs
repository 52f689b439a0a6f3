/*
 * Creates, deletes and moves folders and clears read-only flags on their files, logging each
 * failure through LogUpdater before passing the exception on. Failures to set attributes on single
 * files are only logged. MoveFolder uses RemoveReadOnly and DeleteFolderRecursive to clear out an
 * existing destination before moving. CreateTempDirectory uses CreateFolder under the global temp
 * location. Other helpers close matching shell windows and delete folders listed in the XML
 * catalogue.
 */
using QuasaRo.Global;
using QuasaRo.Models;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Xml.Linq;


namespace QuasaRo.Operations
{
    public class DirectoryOperations
    {
        /// <summary>
        /// Deletes dir only when it holds no files and no subfolders, then tries its parent the
        /// same way, so a chain of empty folders is removed bottom-up and stops at the first one
        /// that still holds something. For example, with a\b\c, where c is empty and b holds only
        /// c, c is deleted, then b, then a if nothing else is in it.
        /// </summary>
        private static void DeleteFolderIfEmpty(DirectoryInfo dir)
        {
            if (dir.GetFiles().Any() || dir.GetDirectories().Any())
                return;
            DirectoryInfo parent = dir.Parent;
            dir.Delete();
            DeleteFolderIfEmpty(parent);
        }

        public static void DeleteFoldersWithParent(string folderPath)
        {
            DeleteFolderIfEmpty(new DirectoryInfo(folderPath));
        }

        /// <summary>
        /// With replace set and the folder present, all its contents are wiped and it is recreated
        /// empty. Otherwise it is created only when missing, and existing contents stay. Failures
        /// are logged and rethrown, so the method returns true or throws and never returns false.
        /// </summary>
        public static bool CreateFolder(string folderPath, bool replace = false)
        {
            try
            {
                if (Directory.Exists(folderPath) & replace)
                {
                    Directory.Delete(folderPath, true);
                    Directory.CreateDirectory(folderPath);
                }
                else
                {
                    if (!Directory.Exists(folderPath))
                        Directory.CreateDirectory(folderPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("CreateFolder:" + ex.Message, "");
                throw ex;
            }
        }

        /// <summary>
        /// A missing folder is skipped silently. With recursive false, Directory.Delete throws for
        /// a non-empty folder, and that error is logged and rethrown.
        /// </summary>
        public static void DeleteFolderRecursive(string folderPath, bool recursive = false)
        {
            try
            {
                if (Directory.Exists(folderPath))
                {
                    Directory.Delete(folderPath, recursive);
                }
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("DeleteFolderRecursive:" + ex.Message, "");
                throw ex;
            }
        }



        internal static string CreateTempDirectory()
        {
            // Each call yields a new GUID-named folder under GlobalProperties.TempDirLcation and
            // returns its full path.
            string outputDir = Path.Combine(GlobalProperties.TempDirLcation, Guid.NewGuid().ToString());
            DirectoryOperations.CreateFolder(outputDir);
            return outputDir;
        }
        /// <summary>
        /// Clears ReadOnly on every file in dir and in all of its subfolders, but leaves folder
        /// attributes as they are. A file whose attributes cannot be set is logged and skipped. An
        /// error while listing is logged and rethrown as a new Exception that carries only the
        /// message.
        /// </summary>
        public static void RemoveReadOnly(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    foreach (string entry in Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories))
                    {
                        FileAttributes attributes = File.GetAttributes(entry);
                        if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            attributes = RemoveAttribute(attributes, FileAttributes.ReadOnly);
                            try
                            {
                                File.SetAttributes(entry, attributes);
                            }
                            catch (Exception ex)
                            {
                                LogUpdater.UpdateLogFile("RemoveReadOnly:" + ex.Message, "");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("RemoveReadOnly:" + ex.Message, "");
                throw new Exception(ex.Message);

            }

        }

        static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            // Bit mask. For example, ReadOnly|Archive with ReadOnly removed leaves Archive.
            return attributes & ~attributesToRemove;
        }

        internal static string GetExePath()
        {
            return Assembly.GetExecutingAssembly().Location;
        }

        internal static void KillExplorerProcesses()
        {
            // Walks the open shell windows. Only those hosted by explorer whose LocationURL
            // contains either of two fixed substrings are closed.
            foreach (SHDocVw.InternetExplorer explorer in new SHDocVw.ShellWindows())
            {
                if (Path.GetFileNameWithoutExtension(explorer.FullName).ToLower().Equals("explorer"))
                {
                    if (explorer.LocationURL.Contains("VelteNor") || explorer.LocationURL.Contains("C1"))
                        explorer.Quit();
                }
            }
        }

        /// <summary>
        /// Deletes the shared folders that the catalogue's Common section lists as DeleteableDir,
        /// with everything in them.
        /// </summary>
        internal static void DeleteC1RootFolders()
        {
            foreach (XElement dir in XmlOperations.GetAllElementByName("Common").Descendants("DeleteableDir"))
                DeleteFolderRecursive(Path.Combine(MachineOperations.GetDecodedBase(XmlOperations.GetAnAttrValue(dir, "base")), XmlOperations.GetAnAttrValue(dir, "val")), true);
        }

        internal static void MoveFolder(string srcFolder, string destFolder, bool replace = true)
        {
            try
            {
                if (Directory.Exists(srcFolder))
                {
                    // The source is moved, not copied, so it no longer exists afterwards. A
                    // missing or empty source leaves both folders untouched. With replace, a
                    // destination that exists already is deleted first.
                    if (Directory.GetDirectories(srcFolder).Count() > 0 || Directory.GetFiles(srcFolder).Count() > 0)
                    {
                        // The read-only flags are cleared first so that the recursive delete of
                        // the destination can remove read-only files.
                        RemoveReadOnly(destFolder);
                        if (replace)
                        {
                            DeleteFolderRecursive(destFolder, true);
                        }
                        // With replace false and a destination that already exists, Directory.Move
                        // throws. That error is logged and rethrown.
                        Directory.Move(srcFolder, destFolder);
                    }

                }

            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("MoveFolder:" + ex.Message, "");
                throw ex;
            }

        }


    }
}
