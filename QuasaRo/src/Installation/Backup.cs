/*
 * Backs up a product's folders by moving each directory listed under `DeleteableDir` in the
 * product XML to its alternate name, and later deletes those moved copies. `BackUpFolders` is the
 * entry point for the move, and its outcome decides the product's `ToBeInstalled` flag.
 * `RenameFolders` can also run in reverse to move the folders back. The `DeleteBackUpDirs`
 * overloads remove the `newval` paths, which are where the forward move leaves the folders. Each
 * step records progress in the caller's `updatestatus` dictionary under a per-product key.
 */
using QuasaRo.Check;
using QuasaRo.Containers;
using QuasaRo.MiscOps;
using QuasaRo.Operations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace QuasaRo.Installation
{
    public static class Backup
    {
        public static void BackUpFolders(ProductContainers prdcntr, ref Dictionary<string, string> updatestatus)
        {
            // Posts the progress message before any entry is added or any folder is moved.
            Global.GlobalProperties.UpdateMessenger(prdcntr, MiscOps.SafeOps.GetDictionaryValues("umBackingUpDir"), false);
            // The key is added only once per product, so calling this again for the same product
            // keeps the first status text instead of throwing on a duplicate key.
            if (!updatestatus.ContainsKey("BackUp" + prdcntr.PrdName))
            {
                updatestatus.Add("BackUp" + prdcntr.PrdName, string.Format(MiscOps.SafeOps.GetDictionaryValues("usBackingUpDirFor"), prdcntr.PrdName));
            }
            LogContainer lc = new LogContainer() { Done = false, name = "BackUp" + prdcntr.PrdName, updatestatus = updatestatus };
            LogUpdater.Update(lc);
            // A failed move in RenameFolders marks the product as not to be installed.
            prdcntr.ToBeInstalled = RenameFolders(prdcntr);
            lc.Done = true;
        }
        /// <summary>
        /// Picks the product's own node, or the shared Common node when `common` is set, and walks
        /// its `DeleteableDir` entries in document order. Each entry has a decoded `base` root with
        /// `val` and `newval` names under it. A forward run moves `base\val` to `base\newval`, and
        /// `revert` moves `base\newval` back to `base\val`. For example, with `val` "A" and
        /// `newval` "B", the forward run moves `root\A` to `root\B`. Every attempt is appended to
        /// the install log along with its outcome.
        /// </summary>
        public static bool RenameFolders(ProductContainers prdcntr, bool common = false, bool revert = false)
        {
            bool ToBeInstalled = true;
            XElement node = null;
            if (!common)
            {
                node = XmlOps.GetProductNode(prdcntr.PrdName);
            }
            else
            {
                node = XmlOps.GetCommonNode();
            }
            // When there are no `DeleteableDir` entries, nothing is moved and the result stays
            // true.
            if (node.Descendants("DeleteableDir") != null && node.Descendants("DeleteableDir").Count() > 0)
            {
                foreach (XElement elem in node.Descendants("DeleteableDir"))
                {
                    string val = Path.Combine(QuasaRo.Check.Misc.GetDecodedBase(elem.Attribute("base").Value), elem.Attribute("val").Value);
                    string newval = Path.Combine(Check.Misc.GetDecodedBase(elem.Attribute("base").Value), elem.Attribute("newval").Value);
                    bool status = false;
                    if (!revert)
                    {
                       status = Rename(val, newval);
                       InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + string.Format(SafeOps.GetDictionaryValues("iLogRenamingX2Y"), val, newval, status.ToString());
                    }
                    else
                    {
                        status = Rename(newval, val);
                        InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + string.Format(SafeOps.GetDictionaryValues("iLogRenamingX2Y"), newval, val, status.ToString());
                    }
                    // Stops at the first failed move and returns false. Folders moved before it
                    // stay at their new location, and later entries are not tried.
                    if (status == false)
                    {
                        ToBeInstalled = false;
                        break;
                    }
                }
            }
            return ToBeInstalled;
        }

        /// <summary>
        /// Moves the folder, as DirectoryOperations does; false, logged there, when it can't.
        /// </summary>
        private static bool Rename(string from, string to)
        {
            try
            {
                DirectoryOperations.MoveFolder(from, to);
                return true;
            }
            catch (Exception)
            {
                // Any exception from the move becomes false, so RenameFolders can stop the loop
                // instead of unwinding.
                return false;
            }
        }

        /// <summary>
        /// Deletes the backup folders for each product in the list. Only products that have
        /// `DeleteableDir` entries get an `XBckUp` status entry and a log update. This overload has
        /// no try/catch, so an exception from a lookup or a delete leaves the method and skips the
        /// remaining products.
        /// </summary>
        internal static void DeleteBackUpDirs(List<ProductContainers> cntrs, ref Dictionary<string, string> updatestatus)
        {
            foreach (ProductContainers cntr in cntrs)
            {
                XElement node = XmlOps.GetProductNode(cntr.PrdName);
                if (node.Descendants("DeleteableDir") != null && node.Descendants("DeleteableDir").Count() > 0)
                {
                    if (!updatestatus.ContainsKey("XBckUp" + cntr.PrdName))
                    {
                        updatestatus.Add("XBckUp" + cntr.PrdName, string.Format(MiscOps.SafeOps.GetDictionaryValues("usDelBackUpDirFor"), cntr.PrdName));
                    }
                    LogContainer lc = new LogContainer() { Done = false, name = "XBckUp" + cntr.PrdName, updatestatus = updatestatus };
                    LogUpdater.Update(lc);
                    foreach (XElement elem in node.Descendants("DeleteableDir"))
                    {
                        // Deletes the `newval` path, which is the destination of the forward move
                        // in RenameFolders.
                        DirectoryOperations.DeleteFolderRecursive(Path.Combine(QuasaRo.Check.Misc.GetDecodedBase(elem.Attribute("base").Value), elem.Attribute("newval").Value), true);
                    }
                    lc.Done = true;
                }
            }
        }

        /// <summary>
        /// Deletes the backup folders of one product, wrapped in messenger updates. Any exception
        /// is written to the log file rather than thrown. When that happens, the closing message is
        /// skipped and `lc.Done` may remain false. The closing message is still posted when the
        /// product has no `DeleteableDir` entries.
        /// </summary>
        internal static void DeleteBackUpDirs(ProductContainers cntr, ref Dictionary<string, string> updatestatus)
        {
            Global.GlobalProperties.UpdateMessenger(cntr, MiscOps.SafeOps.GetDictionaryValues("umDelBackUpDir"), false);
            try
            {
                XElement node = XmlOps.GetProductNode(cntr.PrdName);
                if (node.Descendants("DeleteableDir") != null && node.Descendants("DeleteableDir").Count() > 0)
                {
                    if (!updatestatus.ContainsKey("XBckUp" + cntr.PrdName))
                    {
                        updatestatus.Add("XBckUp" + cntr.PrdName, string.Format(MiscOps.SafeOps.GetDictionaryValues("usDelBackUpDirFor"), cntr.PrdName));
                    }
                    LogContainer lc = new LogContainer() { Done = false, name = "XBckUp" + cntr.PrdName, updatestatus = updatestatus };
                    LogUpdater.Update(lc);
                    foreach (XElement elem in node.Descendants("DeleteableDir"))
                    {
                        DirectoryOperations.DeleteFolderRecursive(Path.Combine(QuasaRo.Check.Misc.GetDecodedBase(elem.Attribute("base").Value), elem.Attribute("newval").Value), true);
                    }
                    lc.Done = true;
                }
                Global.GlobalProperties.UpdateMessenger(cntr, MiscOps.SafeOps.GetDictionaryValues("umDeletedBackUpDir"), false);
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile(MiscOps.SafeOps.GetDictionaryValues("logError") + ex.Message);
            }
        }
    }
}
