/*
 * Reads product entries from the loaded XML into ProductDetail objects, marks each as installed,
 * outdated or absent by comparing registry versions, and then runs the file steps of an install,
 * repair or uninstall for one product at a time. GetAllProducts builds the visible list and stores
 * hidden entries in GlobalProperties.HiddenProdList. GetTileGroups reads
 * GlobalProperties.ListOfProducts and picks one tile action per group from
 * GlobalProperties.InstallationType. The remaining methods rebuild their paths from the same
 * per-product detail: they download a zip into GlobalProperties.LocalTempDirForZipFiles, extract
 * it, move the deletable folder to a GUID-named sibling and back, and delete product folders, zips
 * and that sibling. They report progress through the float callback; most log and rethrow
 * failures, while the move step suspends its thread and retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRo.Models;
using QuasaRo.Enums;
using QuasaRo.Global;

namespace QuasaRo.Operations
{
    public class ManageProducts
    {
        public static int counter = 1;
        
        public static IEnumerable<ProductDetail> GetAllProducts()
        {
            List<ProductDetail> products = new List<ProductDetail>();
            var pdts = XmlOperations.GetAllElementByName("Product");
            foreach (var pdt in pdts)
            {
                // Only the first DeletableDirs element and its first DeleteableDir child are read,
                // so any further entries in the XML have no effect.
                var dirs = XmlOperations.GetChildElementsByName(pdt, "DeletableDirs").FirstOrDefault();
                var dir = XmlOperations.GetChildElementsByName(dirs, "DeleteableDir").FirstOrDefault();

                var deletbleDir = XmlOperations.GetAnAttrValue(dir, "val");
                // NewVal swaps the last backslash segment of Val for a fresh GUID, e.g.
                // "App\\Data" becomes "App\\<guid>"; MoveProductsDataToTempFolder moves data
                // there, and each call of this method yields a new GUID. Val must contain a
                // backslash, since LastIndexOf returning -1 makes Substring throw.
                var deletDetail = new DetetableDirDetail()
                {
                    BaseFolder = MachineOperations.GetDecodedBase(XmlOperations.GetAnAttrValue(dir, "base")),
                    Val = deletbleDir,
                    NewVal = deletbleDir.Substring(0, deletbleDir.LastIndexOf("\\")) + "\\" + Guid.NewGuid().ToString()
                };

                // The dirs and dir variables are reused for the extraction folder, but the
                // extraction and launch details keep the base folder decoded from the
                // DeleteableDir element above.
                dirs = XmlOperations.GetChildElementsByName(pdt, "Dirs").FirstOrDefault();
                dir = XmlOperations.GetChildElementsByName(dirs, "Dir").FirstOrDefault();

                var xcDetail = new ExtractionDetail()
                {
                    BaseFolder = deletDetail.BaseFolder,
                    Val = XmlOperations.GetAnAttrValue(dir, "val"),
                    FolderName = XmlOperations.GetAttributeValueFromFirstChild(dir, "Dir", "name"),
                    EctractVal = XmlOperations.GetAttributeValueFromFirstChild(dir, "extract", "value"),
                };

                var exeDetail = new ExeLaunchDetail()
                {
                    BaseFolder = deletDetail.BaseFolder,
                    ExePath = XmlOperations.GetAttributeValueFromFirstChild(pdt, "Launch", "val")
                };

                RegistryDetail registryDetail = ManageRegistry.GetRegistryDetail(pdt, false);

                Version prodOlderVersion = ManageRegistry.GetProductOlderVersion(registryDetail, true);


                products.Add(new ProductDetail()
                {
                    Name = XmlOperations.GetAnAttrValue(pdt, "name"),
                    Title = XmlOperations.GetAnAttrValue(pdt, "title"),
                    DispName = XmlOperations.GetAnAttrValue(pdt, "displnm"),
                    GrpName = XmlOperations.GetAnAttrValue(pdt, "grpnm"),
                    CatName = XmlOperations.GetAnAttrValue(pdt, "catnm"),
                    GrpImg = XmlOperations.GetAnAttrValue(pdt, "grpimg"),
                    SampleImg = XmlOperations.GetAnAttrValue(pdt, "smpimg"),
                    Version = XmlOperations.GetAnAttrValue(pdt, "version"),
                    CtrlPnlEntry = XmlOperations.GetAnAttrValue(pdt, "ControlPanelEntry"),
                    ThemeClrCode = XmlOperations.GetAnAttrValue(pdt, "ThemeColor"),
                    DispVersion = XmlOperations.GetAnAttrValue(pdt, "Version"),
                    SizeInMB = float.Parse(XmlOperations.GetAnAttrValue(pdt, "Size"), System.Globalization.CultureInfo.InvariantCulture),
                    ProgressPnl = XmlOperations.GetAnAttrValue(pdt, "ProgressPanel"),
                    Blurb = XmlOperations.GetXElementValue(XmlOperations.GetChildElementsByName(pdt, "Blurb").FirstOrDefault()),
                    DetetableDirsDetail = deletDetail,
                    ExeLaunchInfo = exeDetail,
                    ExtractionInfo = xcDetail,
                    IsAlreadyInstalles = prodOlderVersion != (new Version("0.0.0.0")),
                    IsOlderVer = (new Version(registryDetail.DispVersion) > prodOlderVersion) && prodOlderVersion != (new Version("0.0.0.0")),
                    IsDownloaded = false,
                    IsUnInstall = prodOlderVersion == (new Version("0.0.0.0")),
                    IsHide = !(string.IsNullOrEmpty(XmlOperations.GetAnAttrValue(pdt, "isHide")) || XmlOperations.GetAnAttrValue(pdt, "isHide").ToLower() == "false")
                });
            }
            // Each call replaces the global hidden list, and the returned list holds only visible
            // products.
            GlobalProperties.HiddenProdList = products.Where(p => p.IsHide).ToList();
            products = products.Where(p => !p.IsHide).ToList();
            return products;
        }

        public static IEnumerable<GroupDetail> GetTileGroups()
        {
            List<GroupDetail> lstGrpDetail = new List<GroupDetail>();

            // Distinct compares the anonymous objects by all four fields, so products of one group
            // that share image and state collapse into one entry; the counts below therefore count
            // distinct state combinations, e.g. three uninstalled products of group G with the
            // same image give needInstallCnt 1.
            var groupInfo = GlobalProperties.ListOfProducts.Select(p => new { p.GrpName, p.GrpImg, p.IsAlreadyInstalles, p.IsOlderVer }).Distinct();

            foreach (var grpName in groupInfo.Select(p => p.GrpName).Distinct())
            {
                // IsOlderVer is only true for installed products, so needOpenCnt counts every
                // installed combination including outdated ones and is never below needUpdateCnt.
                var needUpdateCnt = groupInfo.Where(p => p.GrpName == grpName && p.IsAlreadyInstalles && p.IsOlderVer).Count();
                var needOpenCnt = groupInfo.Where(p => p.GrpName == grpName && p.IsAlreadyInstalles).Count();
                var needInstallCnt = groupInfo.Where(p => p.GrpName == grpName && !p.IsAlreadyInstalles && !p.IsOlderVer).Count();

                // First cannot fail here because grpName was taken from the same sequence.
                var grpImg = groupInfo.Where(p => p.GrpName == grpName).Select(p => p.GrpImg).First();

                // Only the uninstall helper can return null, which leaves the group out; an
                // InstallationType outside the three cases adds no tile for any group.
                switch (GlobalProperties.InstallationType)
                {
                    case InstallationTypeEnum.Install:
                        var r = AddGroupDetailForInstallation(grpName, grpImg, needUpdateCnt, needOpenCnt, needInstallCnt);
                        if (r != null) { lstGrpDetail.Add(r); }
                        break;
                    case InstallationTypeEnum.Repair:
                        var r1 = AddGroupDetailForRepair(grpName, grpImg, needUpdateCnt, needOpenCnt, needInstallCnt);
                        if (r1 != null) { lstGrpDetail.Add(r1); }
                        break;
                    case InstallationTypeEnum.UnInstall:
                        var r2 = AddGroupDetailForUnInstallation(grpName, grpImg, needUpdateCnt, needOpenCnt, needInstallCnt);
                        if (r2 != null) { lstGrpDetail.Add(r2); }
                        break;
                    default:
                        break;
                }
            }
            return lstGrpDetail;
        }

        /// <summary>
        /// A group gets an Uninstall tile only if at least one of its combinations is installed;
        /// otherwise null is returned and the group is dropped.
        /// </summary>
        private static GroupDetail AddGroupDetailForUnInstallation(string grpName, string grpImg, int needUpdateCnt, int needOpenCnt, int needInstallCnt)
        {
            GroupDetail groupDetail = null;

            if (needUpdateCnt > 0 || needOpenCnt > 0)
            {
                groupDetail = new GroupDetail
                {
                    GrpName = grpName,
                    GrpImg = grpImg,
                    GrpTypeEnum = GroupTypeEnum.Uninstall,
                    GrpText = StringOperations.GetDictionaryValues("UninstallAllStr")
                };
            }
            return groupDetail;
        }

        /// <summary>
        /// Because needUpdateCnt &gt; 0 implies needOpenCnt &gt; 0, this yields None in two cases:
        /// nothing to install and nothing outdated (e.g. 0,2,0), or installed and uninstalled
        /// products mixed (e.g. 0,1,1).
        /// </summary>
        private static GroupDetail AddGroupDetailForInstallation(string grpName, string grpImg, int needUpdateCnt, int needOpenCnt, int needInstallCnt)
        {
            if ((needUpdateCnt > 0 && needOpenCnt > 0 && needInstallCnt > 0) ||
                (needUpdateCnt == 0 && needInstallCnt == 0) ||
                (needOpenCnt > 0 && needInstallCnt > 0) ||
                (needUpdateCnt > 0 && needInstallCnt > 0))
            {
                return new GroupDetail
                {
                    GrpName = grpName,
                    GrpImg = grpImg,
                    GrpTypeEnum = GroupTypeEnum.None,
                    GrpText = ""
                };
            }

            // Reached either with only uninstalled combinations or with all installed and one or
            // more outdated; the latter, e.g. counts 1,1,0, gets Update.
            if (needUpdateCnt > 0 && needInstallCnt == 0)
            {
                return new GroupDetail
                {
                    GrpName = grpName,
                    GrpImg = grpImg,
                    GrpTypeEnum = GroupTypeEnum.Update,
                    GrpText = StringOperations.GetDictionaryValues("UpdateAllStr")
                };
            }

            // Only left case: something to install and nothing installed, e.g. counts 0,0,2.
            return new GroupDetail
            {
                GrpName = grpName,
                GrpImg = grpImg,
                GrpTypeEnum = GroupTypeEnum.Install,
                GrpText = StringOperations.GetDictionaryValues("InstallAllStr")
            };
        }

        /// <summary>
        /// A group with any installed combination gets a Repair tile; otherwise a None tile is
        /// still returned, so the group is still listed.
        /// </summary>
        private static GroupDetail AddGroupDetailForRepair(string grpName, string grpImg, int needUpdateCnt, int needOpenCnt, int needInstallCnt)
        {
            if (needOpenCnt > 0 || needUpdateCnt > 0)
            {
                return new GroupDetail
                {
                    GrpName = grpName,
                    GrpImg = grpImg,
                    GrpTypeEnum = GroupTypeEnum.Repair,
                    GrpText = StringOperations.GetDictionaryValues("Repair")
                };
            }

            return new GroupDetail
            {
                GrpName = grpName,
                GrpImg = grpImg,
                GrpTypeEnum = GroupTypeEnum.None,
                GrpText = ""
            };
        }

        public static void downloadProducts(ProductDetail productDetail, Action<float> progress)
        {
            Random rn = new Random();
            // Two NextDouble calls give a random first progress value in [0, 2), always below the
            // 3 reported after the download step.
            progress.Invoke((float)(rn.NextDouble() + rn.NextDouble()));
            WebOperations webOperations = new WebOperations();
            try
            {
                string downloadPath = GlobalProperties.LocalTempDirForZipFiles;
                var filePath = productDetail.ExtractionInfo.EctractVal;
                // The download is skipped only when the base application is not newer than the
                // installed one, the product is installed and current, and the mode is not Repair;
                // progress 3 and IsDownloaded true follow even then.
                if (GlobalProperties.AlreadyInstalledVer < new Version(GlobalProperties.BaseRegistryDetail.DispVersion) 
                    || productDetail.IsOlderVer
                    || !productDetail.IsAlreadyInstalles
                    || GlobalProperties.InstallationType == InstallationTypeEnum.Repair)
                {
                    // The local name is the URL part after the last "/", e.g. ".../pkgs/a.zip" is
                    // saved as "a.zip" in the temp dir; XtractZips and RemoveZipsOfProduct rebuild
                    // the same name.
                    webOperations.DownloadFile(filePath, downloadPath + "\\" + filePath.Substring(filePath.LastIndexOf("/") + 1), "", false, true);
                }
                progress.Invoke(3F);

                productDetail.IsDownloaded = true;
            }
            catch (Exception ex)
            {
                // IsDownloaded is reset to false before the exception goes back to the caller.
                LogUpdater.UpdateLogFile("downloadProducts:" + ex.Message, "");
                productDetail.IsDownloaded = false;

                throw ex;
            }
        }

        public static void XtractZips(ProductDetail productDetail, Action<float> progress)
        {
            try
            {
                string zipLocalPath = GlobalProperties.LocalTempDirForZipFiles;
                var zipPath = productDetail.ExtractionInfo.EctractVal;
                //Create product destination folder
                DirectoryOperations.CreateFolder(productDetail.ExtractionInfo.BaseFolder + "\\" + productDetail.ExtractionInfo.Val + "\\" + productDetail.ExtractionInfo.FolderName, false);

                if (UnZippingOperations.UnZipFile(zipLocalPath + "\\" + zipPath.Substring(zipPath.LastIndexOf("/") + 1),
                                                  productDetail.ExtractionInfo.BaseFolder + "\\" + productDetail.ExtractionInfo.Val + "\\" + productDetail.ExtractionInfo.FolderName))
                {
                    // Progress 4 is reported only when UnZipFile returns true; a false result
                    // reports nothing and raises nothing here.
                    progress.Invoke(4F);
                }
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("XtractZips:" + ex.Message, "");
                throw ex;
            }
        }

        public static void RemoveProducts(ProductDetail productDetail, Action<float> progress)
        {
            try
            {
                var deleteDir = productDetail.DetetableDirsDetail.Val;
                progress.Invoke(3F);

                // Val minus its last segment is removed, e.g. Val "App\\Data" passes
                // BaseFolder\App, before the GUID sibling is cleaned up by
                // RemoveProductTempFolder.
                DirectoryOperations.DeleteFoldersWithParent(productDetail.DetetableDirsDetail.BaseFolder + "\\" + (deleteDir.Substring(0, deleteDir.LastIndexOf("\\"))));

                RemoveProductTempFolder(productDetail, progress);
                progress.Invoke(4F);
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("RemoveProducts:" + ex.Message, "");
                throw ex;
            }
        }

        public static void MoveProductsDataToTempFolder(ThreadManager.ThreadSharedData p, Action<float> progress)
        {
            var obj = p.ParameterObject;
            // ParameterObject must have a public property named exactly productDetail, e.g. an
            // anonymous new { productDetail = pd }; otherwise GetProperty returns null and this
            // line throws outside the try block.
            ProductDetail productDetail = (ProductDetail)obj.GetType().GetProperty("productDetail").GetValue(obj, null);
            Random rn = new Random();
            progress.Invoke((float)(rn.NextDouble() + rn.NextDouble()));
            try
            {
                var deleteDir = productDetail.DetetableDirsDetail.Val;
                var newDir = productDetail.DetetableDirsDetail.NewVal;
                // Moves BaseFolder\Val to the GUID sibling BaseFolder\NewVal; RevertProductsData
                // moves it back along the same two paths.
                DirectoryOperations.MoveFolder(productDetail.DetetableDirsDetail.BaseFolder + "\\" + deleteDir,
                                               (productDetail.DetetableDirsDetail.BaseFolder + "\\" + newDir), true);
                progress.Invoke(2F);
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("MoveProductsDataToTempFolder:" + ex.Message, "");
                // On failure the thread is flagged DoNotRun and handed a Suspend exception; this
                // method then polls every 100 ms until DoNotRun is cleared from outside and calls
                // itself again, so it repeats for as long as the move keeps failing.
                p.DoNotRun = true;
                p.ThreadException = new ThreadManager.ThreadException("Some files are in use")
                {
                    ActionToTake = ThreadManager.ThreadActions.Suspend
                };
                while (p.DoNotRun) { System.Threading.Thread.Sleep(100); }
                MoveProductsDataToTempFolder(p, progress);
            }
        }

        public static void RevertProductsData(ProductDetail productDetail, Action<float> progress)
        {
            Random rn = new Random();
            progress.Invoke((float)(rn.NextDouble() + rn.NextDouble()));
            try
            {
                var deleteDir = productDetail.DetetableDirsDetail.Val;
                var newDir = productDetail.DetetableDirsDetail.NewVal;
                // Reverses the move made in MoveProductsDataToTempFolder, so it needs the same
                // NewVal that was used there.
                DirectoryOperations.MoveFolder(productDetail.DetetableDirsDetail.BaseFolder + "\\" + newDir,
                                               productDetail.DetetableDirsDetail.BaseFolder + "\\" + deleteDir, false);
                progress.Invoke(2F);
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("RevertProductsData:" + ex.Message, "");
                throw ex;
            }
        }

        internal static void RemoveZipsOfProduct(ProductDetail productDetail, Action<float> progress)
        {
            try
            {
                string zipLocalPath = GlobalProperties.LocalTempDirForZipFiles;
                var zipPath = productDetail.ExtractionInfo.EctractVal;

                // Deletes the zip saved by downloadProducts, then passes the whole temp zip folder
                // to DeleteFoldersWithParent.
                FileOperations.DeleteFile(zipLocalPath + "\\" + zipPath.Substring(zipPath.LastIndexOf("/") + 1));
                DirectoryOperations.DeleteFoldersWithParent(zipLocalPath);
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("RemoveZipsOfProduct:" + ex.Message, "");
                throw ex;
            }
        }

        internal static void RemoveProductTempFolder(ProductDetail productDetail, Action<float> progress)
        {
            try
            {
                var newDir = productDetail.DetetableDirsDetail.NewVal;
                // Deletes the GUID folder, then passes its parent, e.g. NewVal "App\\<guid>" gives
                // BaseFolder\App.
                DirectoryOperations.DeleteFolderRecursive(productDetail.DetetableDirsDetail.BaseFolder + "\\" + newDir, true);
                DirectoryOperations.DeleteFoldersWithParent(productDetail.DetetableDirsDetail.BaseFolder + "\\" + (newDir.Substring(0, newDir.LastIndexOf("\\"))));
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("RemoveProductTempFolder:" + ex.Message, "");
                throw ex;
            }
        }
    }
}
