using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRo.Check;
using QuasaRo.Containers;
using QuasaRo.Global;
using QuasaRo.MiscOps;
using QuasaRo.Operations;
using System.IO;
using System.Xml.Linq;
using System.Windows;

namespace QuasaRo.Installation
{
    /// <summary>
    /// Runs the install steps for one product in a fixed order: back up, create roots, extract
    /// resources, clear old registry entries, unzip, create shortcuts, then write new registry
    /// entries.
    /// </summary>
    public static class InstallAllProducts
    {

        /// <summary>
        /// This method installs the product
        /// </summary>
        /// <param name="prdcn">Product to be installed</param>
        /// <returns> Returns if the product was installed </returns>
        public static bool InstallProducts(ProductContainers prdcn, String temploc, ref Dictionary<String, String> updatestatus, Boolean install = true)
        {
            #region Back up existing files.

            // The backup runs before the ToBeInstalled check, so it happens even for products that
            // are then rejected.
            Backup.BackUpFolders(prdcn, ref updatestatus);

            GlobalProperties.CurrentStep++;

            #endregion

            // A product not marked for install logs a key failure and returns false, even when
            // install is false.
            if (prdcn.ToBeInstalled)
            {
                LogUpdater.UpdateLogFile(String.Format(SafeOps.GetDictionaryValues("logBackUpDirFor"), prdcn.PrdName));

                // With install false, only the backup runs and the method returns true for a
                // product marked for install.
                if (install)
                {
                    LogUpdater.UpdateLogFile(String.Format(SafeOps.GetDictionaryValues("logRootDirFor"), prdcn.PrdName));

                    #region Create and get Roots
                    // Create the root directories for this product.
                    if (!prdcn.DirLocation.All(dir => DirectoryOperations.CreateFolder(dir)))
                    {
                        LogUpdater.UpdateLogFile(String.Format(SafeOps.GetDictionaryValues("logNotRootDirFor"), prdcn.PrdName));
                        return false;
                    }
                    #endregion

                    LogUpdater.UpdateLogFile(String.Format(SafeOps.GetDictionaryValues("logXtractResFor"), prdcn.PrdName));
                    // Perform the next operation if the current operation was successful
                    if (!Xtraction.ExtractResourcesForProduct(prdcn.PrdName, temploc, ref updatestatus))
                    {
                        // The step counter is advanced here only on extraction failure; on success
                        // it is advanced inside the unzip call.
                        GlobalProperties.CurrentStep++;
                        LogUpdater.UpdateLogFile(String.Format(SafeOps.GetDictionaryValues("logNotXtractResFor"), prdcn.PrdName));
                        return false;
                    }

                    #region Remove Registry
                    //Remove the existing installer registry
                    ManageRegistry.RemoveProductRegistry(prdcn);
                    // Old registry entries are removed before unzipping, so a failed unzip leaves
                    // the product with no registry entries at all.
                    ManageRegistry.RemoveRegistryEntry(ManageRegistry.GetRegistryDetail(XmlOps.GetProductNode(prdcn.PrdName), false));
                    #endregion

                    #region Unzipping

                    // Get the installation zips and try unzipping each one for this product
                    GetZipsToUnzip(prdcn, temploc, false);

                    // Perform the next operation if the current operation was successful
                    LogUpdater.UpdateLogFile(String.Format(SafeOps.GetDictionaryValues("logUnzipFileFor"), prdcn.PrdName));
                    // The bundled 7za.exe is expected in the same temp folder the archives were
                    // extracted to.
                    if (!UnZip.UnZipFiles(prdcn, ref updatestatus, Path.Combine(temploc, "7za.exe")))
                    {
                        LogUpdater.UpdateLogFile(String.Format(SafeOps.GetDictionaryValues("logNotUnzipFileFor"), prdcn.PrdName));
                        return false;
                    }

                    #endregion



                    #region Shortcuts
                    // Create the shortcut to the product if windows product
                    string shortcutIconPath = Path.Combine(Check.Misc.GetCommonFilesPath(), "VelteNor Icons");
                    // Shortcuts are the last step that can abort the install; registry creation
                    // after it is not checked.
                    if (!ShortCutOps.CreateShortCuts(prdcn, shortcutIconPath, ref updatestatus))
                    {
                        LogUpdater.UpdateLogFile(String.Format(SafeOps.GetDictionaryValues("logNotCreateShrtctFor"), prdcn.PrdName));
                        return false;
                    }

                    #endregion

                    #region Registry

                    // Create the registry to the product
                    ManageRegistry.CreateProductRegistry(prdcn);

                    // Create the uninstall registry for the product
                    ManageRegistry.AddRegistryEntry(ManageRegistry.GetRegistryDetail(XmlOps.GetProductNode(prdcn.PrdName), false));
 
                    #endregion



                }

            }
            else
            {
                LogUpdater.UpdateLogFile(String.Format(SafeOps.GetDictionaryValues("logBackUpDirFor"), prdcn.PrdName) + SafeOps.GetDictionaryValues("logKeyFailure"));
                return false;

            }

            return true;
        }



        /// <summary>
        /// This method gets the location to unzip for all the zip files
        /// </summary>
        /// <param name="prd">Product to be installed</param>
        /// <param name="extractDirectory">The directory that holds the zip files</param>
        private static void GetZipsToUnzip(ProductContainers prd, string extractDirectory, Boolean win = true)
        {
            // Builds the product's zip list from its extract nodes in the product XML and stores
            // it on the product.
            GlobalProperties.UpdateMessenger(prd, SafeOps.GetDictionaryValues("umListingResources"));

            InstallMessage.InstallLog += Environment.NewLine + String.Format(SafeOps.GetDictionaryValues("iLogGettingResources"), prd.PrdName);

            List<ZipContainer> zipContainers = new List<ZipContainer>();

            VSVersions vsVersion = new VSVersions();

            // Get the product
            XElement prdNode = XmlOps.GetProductNode(prd.PrdName);
            // A product with no extract nodes keeps whatever ZipContainers it already had, which
            // may be null.
            if (prdNode.Descendants("extract") != null && prdNode.Descendants("extract").Count() > 0)
            {
                foreach (XElement xem in prdNode.Descendants("extract"))
                {
                    // Get the zip file
                    if (xem.Attribute("value") != null)
                    {
                        String zpFile = "";
                        // get the XPath of the location
                        String zpDirXPath = "";

                        // With win false the value is read as a URI and only its file name is
                        // kept, so the archive must sit directly in extractDirectory.
                        if (win)
                        {
                            zpFile = xem.Attribute("value").Value;
                        }
                        else
                        {
                            Uri zpUri = new Uri(xem.Attribute("value").Value);
                            zpFile = Path.GetFileName(zpUri.LocalPath);
                        }

                        XmlOps.GetRoot(xem, ref zpDirXPath, vsVersion);

                        // Check if the Xpath is rooted. if it is rooted, make sure the directory is created before unzipping
                        if (Path.IsPathRooted(zpDirXPath))
                        {
                            if(!Directory.Exists(zpDirXPath))Directory.CreateDirectory(zpDirXPath);

                            zipContainers.Add(new ZipContainer()
                            {
                                Completed = false,
                                XPath = zpDirXPath,
                                ZipName = Path.Combine(extractDirectory, zpFile),
                                Error = false,
                            });
                        }
                    }

                }
                // The list is replaced rather than appended to, so calling this again discards
                // earlier entries.
                prd.ZipContainers = zipContainers;
            }

            InstallMessage.InstallLog += Environment.NewLine + String.Format(SafeOps.GetDictionaryValues("iLogGotResources"), prd.PrdName);
        }

      

    }
}
