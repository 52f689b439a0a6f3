/*
 * Sets up a WPF product-selection page according to the installation type and the group list in
 * GlobalProperties, then starts a bulk install or uninstall through ProductTileContainer. Two
 * static CustomThreadManager instances report progress and exceptions to this page. The page hands
 * each report to the tile stored in the job's parameter object and then decides whether Cancel may
 * be used. When an uninstall leaves no product installed, the page removes the shortcut and moves
 * to FinishPage. Helper methods search the visual tree upward and downward.
 */
using QuasaRo.Enums;
using QuasaRo.Global;
using QuasaRo.Operations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using ThreadManager;

namespace QuasaRo
{
    public partial class ProductSelectionPage : Page
    {
        /// <summary>
        /// Both managers are static, so every page instance shares them. Each constructor call adds
        /// the handlers below to them.
        /// </summary>
        public static CustomThreadManager thManager = new CustomThreadManager();
        public static CustomThreadManager thManagerExtract = new CustomThreadManager();
        public ProductSelectionPage()
        {
            InitializeComponent();
            thManager.ExceptionThrown += ThManager_ExceptionThrown;
            thManager.ProgressChanged += ThManager_ProgressChanged;
            thManagerExtract.ExceptionThrown += ThManager_ExceptionThrown;
            thManagerExtract.ProgressChanged += ThManager_ProgressChanged;

            // ResetPage runs once here and again whenever ProductTileContainer raises
            // ResetSelectionPage.
            ResetPage();
            ProductTileContainer.ResetSelectionPage += (s, e) => ResetPage();
            try
            {
                // If there is no main window, or it refuses the size, the error is logged and
                // construction continues.
                Application.Current.MainWindow.Height = 570;
                Application.Current.MainWindow.Width = 900;
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("ProductSelectionPage:" + ex.Message, "");
            }

            try
            {
                this.WindowHeight = 570;
                this.WindowWidth = 900;
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("ProductSelectionPage:" + ex.Message, "");
            }

            try
            {
                Application.Current.MainWindow.Height = 570;
                Application.Current.MainWindow.Width = 900;
                this.WindowHeight = 570;
                this.WindowWidth = 900;
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("ProductSelectionPage:" + ex.Message, "");
            }
        }

        private void ResetPage()
        {
            // The counts decide the layout. The install and uninstall layouts compare them with
            // the total number of groups.
            var UpdateGrpCnt = GlobalProperties.ListOfGroups.Where(g => g.GrpTypeEnum == GroupTypeEnum.Update).Count();
            var InstallGrpCnt = GlobalProperties.ListOfGroups.Where(g => g.GrpTypeEnum == GroupTypeEnum.Install).Count();
            var UnInstallGrpCnt = GlobalProperties.ListOfGroups.Where(g => g.GrpTypeEnum == GroupTypeEnum.Uninstall).Count();

            switch (GlobalProperties.InstallationType)
            {
                case InstallationTypeEnum.Install:
                    ResetPageForInstallation(UpdateGrpCnt, InstallGrpCnt);
                    break;
                case InstallationTypeEnum.Repair:
                    ResetPageForRepair();
                    break;
                case InstallationTypeEnum.UnInstall:
                    ResetPageForUnInstallation(UnInstallGrpCnt);
                    break;
                // Modify, like any unlisted type, leaves the page as the XAML defines it.
                case InstallationTypeEnum.Modify:
                    break;
                default:
                    break;
            }
        }

        private void ResetPageForUnInstallation(int UnInstallGrpCnt)
        {
            InstallBtn.Width = 150;
            // The bulk button appears only when every group is an uninstall group. For example, 3
            // of 3 shows it, while 2 of 3 collapses it and its row.
            if (UnInstallGrpCnt == GlobalProperties.ListOfGroups.Count())
            {
                InstallBtn.Visibility = Visibility.Visible;
                btnImg.Style = Application.Current.Resources["UnInstallDemosBtnStyle"] as Style;
                tbInstall.Text = StringOperations.GetDictionaryValues("UnInstallAllDemosStr");
            }
            else
            {
                InstallBtn.Visibility = Visibility.Collapsed;
                // Row 1 holds the bulk button and row 2 holds the update text. A height of 0
                // removes them from the layout.
                gridSelection.RowDefinitions[1].Height = new GridLength(0);
            }
            tbUpdate.Visibility = Visibility.Hidden;
            gridSelection.RowDefinitions[2].Height = new GridLength(0);
        }
        private void ResetPageForInstallation(int updateGrpCnt, int installGrpCnt)
        {
            // With an empty group list both counts equal 0 and match the total, so the update
            // branch is chosen.
            if (updateGrpCnt == GlobalProperties.ListOfGroups.Count())
            {
                InstallBtn.Visibility = Visibility.Visible;
                tbInstall.Text = StringOperations.GetDictionaryValues("UpdateAllDemosStr");
            }
            else if (installGrpCnt == GlobalProperties.ListOfGroups.Count())
            {
                InstallBtn.Visibility = Visibility.Visible;
                tbInstall.Text = StringOperations.GetDictionaryValues("InstallAllDemosStr");
            }
            else
            {
                // With mixed group types no bulk action is offered, and the launch-demo text is
                // shown instead.
                InstallBtn.Visibility = Visibility.Hidden;
                tbLaunchDemo.Visibility = Visibility.Visible;
            }

            // The update row is shown whenever at least one group is an update, whichever branch
            // ran above.
            if (updateGrpCnt > 0)
            {
                tbUpdate.Visibility = Visibility.Visible;
                gridSelection.RowDefinitions[2].Height = new GridLength(30);
            }
            else
            {
                tbUpdate.Visibility = Visibility.Hidden;
                gridSelection.RowDefinitions[2].Height = new GridLength(0);
            }

        }

        private void ResetPageForRepair()
        {
            InstallBtn.Visibility = Visibility.Hidden;
            tbUpdate.Visibility = Visibility.Hidden;
            gridSelection.RowDefinitions[2].Height = new GridLength(0);
            tbLaunchDemo.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Opens whatever the CheckSite dictionary entry holds. Setting Handled stops the event
        /// from being processed further.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            Process.Start(StringOperations.GetDictionaryValues("CheckSite"));
            e.Handled = true;
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Both managers are told to stop before the page leaves for ExitPage.
            thManagerExtract.StopAllThreads();
            thManager.StopAllThreads();
            ExitPage exitPage = new ExitPage();
            NavigationService.Navigate(exitPage);

        }

        private void InstallBtn_Click(object sender, RoutedEventArgs e)
        {

            switch (GlobalProperties.InstallationType)
            {
                case InstallationTypeEnum.Install:
                    List<DRARITECTileControl> tilesToInstall = new List<DRARITECTileControl>();
                    // Collects every tile on the page except those of type Open.
                    tilesToInstall.AddRange(FindVisualChildren<DRARITECTileControl>(this).Where(t => t.TileType != TileTypeEnum.Open));
                    float sizeReq;
                    sizeReq = GlobalProperties.AlreadyInstalledVer != new Version("0.0.0.0") ? 0 : 1920;
                    foreach (var item in tilesToInstall)
                    {
                        sizeReq += item.TileSize;
                    }
                    if (!MachineOperations.CheckIfSpaceAvailable(sizeReq))
                    {
                        DRARITECMessageBox msgBoxtoinstall = new DRARITECMessageBox("", StringOperations.GetDictionaryValues("HDSpaceUnavailable") + " (" + sizeReq / 1000 + " MBs)", MessageBoxButton.OK);
                        msgBoxtoinstall.ShowDialog();
                    }
                    else if (IsNetConnected())
                        ProductTileContainer.InstallUnInstallAllDemos();
                    break;
                case InstallationTypeEnum.UnInstall:
                    ProductTileContainer.InstallUnInstallAllDemos();
                    break;
            }

        }
        /// <summary>
        /// An unreachable host shows a message box and returns false. An exception is only logged
        /// and also returns false, with no message box.
        /// </summary>
        public static bool IsNetConnected()
        {
            try

            {
                if (!WebOperations.IsHostnameAlive(StringOperations.GetDictionaryValues("CheckSite")))
                {
                    DRARITECMessageBox messageBox = new DRARITECMessageBox("", StringOperations.GetDictionaryValues("ErrorConecting"), MessageBoxButton.OK);
                    messageBox.ShowDialog();
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("IsNetConnected:" + ex.Message, "");

                return false;
            }
        }
        private void ThManager_ProgressChanged(CustomThread sender, ThreadEventArgs e)
        {
            var args = sender.SharedData.ParameterObject;
            // The job's parameter object must expose a public TileObj property that holds a
            // DRARITECTileControl.
            var tileObj = (DRARITECTileControl)args.GetType().GetProperty("TileObj").GetValue(args, null);
            // The tile tooltip is updated with the progress value converted to int. The Cancel
            // state is then worked out again.
            tileObj.ResetTooltip(Convert.ToInt32(e.Value));
            UpdateCloseBtnStatus();
        }
        private void UpdateCloseBtnStatus()
        {
            // In uninstall mode with the counter at 0, Cancel is enabled. If no product is still
            // waiting to be uninstalled, the app also removes its own shortcut and moves to the
            // finish page first.
            if (GlobalProperties.UnInstallationCnt == 0 && GlobalProperties.InstallationType == InstallationTypeEnum.UnInstall)
            {
                if (GlobalProperties.ListOfProducts.Where(prod => !prod.IsUnInstall).Count() == 0)
                {
                    string productFolder = GlobalProperties.BaseRegistryDetail.ExeUninstallPath.ExePath;
                    // Takes ExePath up to its last backslash and prefixes BaseFolder and a
                    // backslash. For example, BaseFolder C:\P with ExePath App\run.exe gives
                    // C:\P\App. ExePath must contain a backslash.
                    productFolder = GlobalProperties.BaseRegistryDetail.ExeUninstallPath.BaseFolder + @"\" + productFolder.Substring(0, productFolder.LastIndexOf(@"\"));
                    LogUpdater.UpdateLogFile("iCRemovingSelf", "");
                    ManageShortCuts.RemoveUniversalIcon();
                    GotoFinishPage(productFolder);
                    LogUpdater.UpdateLogFile("iCRemovedSelf", "");
                }
                btnCancel.IsEnabled = true;
            }
            else if (GlobalProperties.InstallationCnt == 0)
            {
                btnCancel.IsEnabled = true;
            }
            else
                btnCancel.IsEnabled = false;
        }
        private void ThManager_ExceptionThrown(CustomThread sender, ThreadEventArgs e)
        {
            var args = sender.SharedData.ParameterObject;
            var tileObj = (DRARITECTileControl)args.GetType().GetProperty("TileObj").GetValue(args, null);
            // Exceptions go to the tile the same way as progress does, through the TileObj
            // property.
            tileObj.OnThreadException(sender, e);
        }
        private void GotoFinishPage(string exePath)
        {
            FinishPage finishPage = new FinishPage(exePath);
            var navWin = FindParent<NavigationWindow>(this);
            // The navigation is skipped when no NavigationWindow encloses this page.
            navWin?.NavigationService.Navigate(finishPage);
        }
        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T. It returns null after reaching the root without a match, and the child itself is
        /// never returned.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindParent<T>(parentObject);
        }
        /// <summary>
        /// Lazy depth-first pre-order search below depObj that excludes depObj itself. A match is
        /// returned and its own descendants are still searched, so nested matches are returned too.
        /// A null start yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
