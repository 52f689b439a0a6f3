using QuasaRo.Enums;
using QuasaRo.Global;
using QuasaRo.Models;
using QuasaRo.Operations;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ThreadManager;

namespace QuasaRo
{
    /// <summary>
    /// A product's tile. Its button does the job that GlobalProperties.InstallationType and TileType
    /// call for: install, update, repair, remove or open the product. The work runs as jobs of
    /// ProductSelectionPage's managers, which report back through ResetTooltip and
    /// OnThreadException on the UI thread; the jobs themselves touch no control.
    /// </summary>
    public partial class DRARITECTileControl : UserControl
    {
        public delegate void GroupEventHandler(object sender, GroupEventArgs e);

        /// <summary>
        /// Raised when a job of the tile is done, with the group of its product.
        /// </summary>
        public event GroupEventHandler ResetTileCard;

        /// <summary>
        /// Guards the job counts and the work that the first install or last uninstall does for
        /// all products.
        /// </summary>
        private static readonly object jobLock = new object();
        internal readonly ProductDetail productDetail;
        private TileTypeEnum typeBeforeJob;

        public TileTypeEnum TileType { get; set; }
        public float TileSize { get; set; }

        /// <summary>
        /// The older version's selection, which this tile does not show: the box is checked when
        /// the product is chosen for a run of ProgressPage, and enabled while the tile's job would
        /// install, update or repair it. ProgressName is its panel there.
        /// </summary>
        internal readonly CheckBox cbSelect = new CheckBox();
        public bool Selected { get => cbSelect.IsChecked == true; set => cbSelect.IsChecked = value; }
        public string ProgressName => productDetail.ProgressPnl;

        public DRARITECTileControl(string name, string title, bool isAlreadyInstalled, bool isOlderVer, string blurb, ImageSource image, string themeColour, float sizeInMB)
        {
            InitializeComponent();
            productDetail = GlobalProperties.ListOfProducts.First(p => p.Name == name);
            tbTitle.Text = title;
            tbBlurb.Text = blurb;
            imgProduct.Source = image;
            tileBorder.Background = (Brush)new BrushConverter().ConvertFromString(themeColour);
            TileSize = sizeInMB;
            switch (GlobalProperties.InstallationType)
            {
                case InstallationTypeEnum.Repair:
                    TileType = TileTypeEnum.Repair;
                    break;
                case InstallationTypeEnum.UnInstall:
                    TileType = TileTypeEnum.UnInstall;
                    break;
                default:
                    TileType = !isAlreadyInstalled ? TileTypeEnum.None : (isOlderVer ? TileTypeEnum.Update : TileTypeEnum.Open);
                    break;
            }
            ShowTileType();
        }

        /// <summary>
        /// A click with nothing to do, such as on a tile whose job is running, does nothing.
        /// </summary>
        public void btnClick(object sender, RoutedEventArgs e)
        {
            if (TileType == TileTypeEnum.Open)
            {
                LaunchOperations.LaunchApplication(productDetail.ExeLaunchInfo);
            }
            else if (TileType == TileTypeEnum.UnInstall)
            {
                lock (jobLock) GlobalProperties.UnInstallationCnt++;
                StartJob(ProductSelectionPage.thManager, RemoveProduct);
            }
            else if (TileType == TileTypeEnum.Update || TileType == TileTypeEnum.Repair
                || (TileType == TileTypeEnum.None && GlobalProperties.InstallationType == InstallationTypeEnum.Install))
            {
                lock (jobLock) GlobalProperties.InstallationCnt++;
                StartJob(ProductSelectionPage.thManager, DownloadProduct);
            }
        }

        /// <summary>
        /// Queues a job whose ParameterObject names the tile and its product, as the page and
        /// ManageProducts read them.
        /// </summary>
        private void StartJob(CustomThreadManager manager, Action<ThreadSharedData> job)
        {
            if (TileType != TileTypeEnum.InProgress)
            {
                typeBeforeJob = TileType;
                TileType = TileTypeEnum.InProgress;
                ShowTileType();
            }
            ThreadSharedData data = new ThreadSharedData()
            {
                ParameterObject = new { TileObj = this, productDetail },
                ThreadName = productDetail.Name + ManageProducts.counter++
            };
            manager.AddThread(job, data, 0, ThreadPriority.Normal, false, data.ThreadName);
        }

        /// <summary>
        /// The first job of an install, update or repair: the installed copy is set aside and the
        /// archive downloaded. Its last step, 3, queues the extraction.
        /// </summary>
        private void DownloadProduct(ThreadSharedData data)
        {
            Action<float> progress = step => data.Progress = step;
            try
            {
                if (productDetail.IsAlreadyInstalles)
                    ManageProducts.MoveProductsDataToTempFolder(data, progress);
                ManageProducts.downloadProducts(productDetail, progress);
            }
            catch
            {
                lock (jobLock) GlobalProperties.InstallationCnt--;
                RevertInstall(progress);
                throw;
            }
        }

        /// <summary>
        /// The second job of an install, update or repair, on the extraction manager: the archive
        /// is extracted, the downloaded and set-aside files removed and the product registered.
        /// The first install on the machine also sets up what the installed program needs.
        /// </summary>
        private void ExtractProduct(ThreadSharedData data)
        {
            Action<float> progress = step => data.Progress = step;
            try
            {
                try
                {
                    ManageProducts.XtractZips(productDetail, progress);
                    ManageProducts.RemoveZipsOfProduct(productDetail, progress);
                    ManageProducts.RemoveProductTempFolder(productDetail, progress);
                }
                catch
                {
                    RevertInstall(progress);
                    throw;
                }
                lock (jobLock) SetUpInstaller();
                ManageRegistry.AddRegistryEntry(GetRegistryDetail());
                productDetail.IsAlreadyInstalles = true;
                productDetail.IsOlderVer = false;
                productDetail.IsUnInstall = false;
            }
            finally
            {
                lock (jobLock) GlobalProperties.InstallationCnt--;
            }
            progress(5F);
        }

        private void SetUpInstaller()
        {
            if (!GlobalProperties.IsResaucesDownloaded)
            {
                ManageResaurces.GetAllResaurces();
                GlobalProperties.IsResaucesDownloaded = true;
            }
            if (!GlobalProperties.IsBaseRegistryEntryAdded && GlobalProperties.AlreadyInstalledVer < new Version(GlobalProperties.BaseRegistryDetail.DispVersion))
            {
                ManageRegistry.AddRegistryEntry(GlobalProperties.BaseRegistryDetail);
                ManageShortCuts.SaveUniversalIcon();
                ManageShortCuts.CreateShortCut(GlobalProperties.ShortCutDetail);
                // The entry's modify and uninstall paths start this copy.
                if (!GlobalProperties.IsInstalledExeRunning)
                {
                    string exePath = DirectoryOperations.GetExePath();
                    DirectoryOperations.CreateFolder(GlobalProperties.PkCache, false);
                    File.Copy(exePath, GlobalProperties.PkCache + "\\" + Path.GetFileName(exePath), true);
                }
                GlobalProperties.IsBaseRegistryEntryAdded = true;
            }
        }

        /// <summary>
        /// Whatever a failed step left in the product's folder goes, and the set-aside copy, if
        /// any, comes back.
        /// </summary>
        private void RevertInstall(Action<float> progress)
        {
            DirectoryOperations.DeleteFolderRecursive(productDetail.DetetableDirsDetail.BaseFolder + "\\" + productDetail.DetetableDirsDetail.Val, true);
            ManageProducts.RevertProductsData(productDetail, progress);
        }

        /// <summary>
        /// The uninstall job. After the last product the shortcut, the common files and the base
        /// entry go too; the page then removes the icon and the installer.
        /// </summary>
        private void RemoveProduct(ThreadSharedData data)
        {
            Action<float> progress = step => data.Progress = step;
            try
            {
                ManageProducts.MoveProductsDataToTempFolder(data, progress);
                ManageProducts.RemoveProducts(productDetail, progress);
                ManageRegistry.RemoveRegistryEntry(GetRegistryDetail());
                lock (jobLock)
                {
                    productDetail.IsAlreadyInstalles = false;
                    productDetail.IsUnInstall = true;
                    if (GlobalProperties.ListOfProducts.All(p => p.IsUnInstall))
                    {
                        ManageShortCuts.DeleteShortCut(GlobalProperties.ShortCutDetail);
                        ManageResaurces.DeleteAllCommonResaurces();
                        GlobalProperties.IsResaucesDeleted = true;
                        ManageRegistry.RemoveRegistryEntry(GlobalProperties.BaseRegistryDetail);
                    }
                }
            }
            finally
            {
                lock (jobLock) GlobalProperties.UnInstallationCnt--;
            }
            progress(5F);
        }

        private RegistryDetail GetRegistryDetail()
        {
            return ManageRegistry.GetRegistryDetail(XmlOperations.GetAllElementByName("Product").First(p => XmlOperations.GetAnAttrValue(p, "name") == productDetail.Name), false);
        }

        /// <summary>
        /// Shows a job's step, 0 to 5. Step 3 of an install is the end of its download; step 5 is
        /// the end of the tile's work.
        /// </summary>
        public void ResetTooltip(int step)
        {
            bool unInstall = GlobalProperties.InstallationType == InstallationTypeEnum.UnInstall;
            progressBar.Value = step;
            ToolTip = StringOperations.GetDictionaryValues((unInstall ? "UnInstallStep" : "InstallStep") + step);
            if (step == 3 && !unInstall)
            {
                StartJob(ProductSelectionPage.thManagerExtract, ExtractProduct);
            }
            else if (step == 5)
            {
                TileType = unInstall ? TileTypeEnum.None : TileTypeEnum.Open;
                ShowTileType();
                ResetTileCard?.Invoke(this, new GroupEventArgs() { Group = GlobalProperties.ListOfGroups.First(g => g.GrpName == productDetail.GrpName) });
            }
        }

        /// <summary>
        /// Files in use hold the job until the user has closed them; any other error is shown and
        /// the tile gets its button back.
        /// </summary>
        public void OnThreadException(CustomThread sender, ThreadEventArgs e)
        {
            ThreadException exception = e.Value as ThreadException;
            if (exception == null)
                return;
            if (exception.ActionToTake == ThreadActions.Suspend)
            {
                new DRARITECMessageBox(productDetail.Title, StringOperations.GetDictionaryValues("FilesInUse"), MessageBoxButton.OK).ShowDialog();
                sender.SharedData.DoNotRun = false;
                return;
            }
            new DRARITECMessageBox(productDetail.Title, exception.Message, MessageBoxButton.OK).ShowDialog();
            TileType = typeBeforeJob;
            ShowTileType();
        }

        /// <summary>
        /// The button shows the tile's job; while a job runs, or once the product is removed, the
        /// progress bar shows instead.
        /// </summary>
        private void ShowTileType()
        {
            btnInstall.Content = StringOperations.GetDictionaryValues("Tile" + TileType);
            bool showButton = TileType != TileTypeEnum.InProgress
                && !(TileType == TileTypeEnum.None && GlobalProperties.InstallationType == InstallationTypeEnum.UnInstall);
            btnInstall.Visibility = showButton ? Visibility.Visible : Visibility.Hidden;
            progressBar.Visibility = showButton ? Visibility.Hidden : Visibility.Visible;
            cbSelect.IsEnabled = TileType == TileTypeEnum.None || TileType == TileTypeEnum.Update || TileType == TileTypeEnum.Repair;
        }
    }
}
