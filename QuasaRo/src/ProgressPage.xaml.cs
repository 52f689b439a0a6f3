/*
 * Drives an install, repair, uninstall or modify run behind a WPF progress page. The constructor
 * sizes the window and picks the visible panels, and the Loaded handler builds one progress tile
 * per product and starts worker_DoWork on its own thread, once per page instance. The worker picks
 * the product tiles on the UI thread, then RunInstallation or RunUninstallation turns them into
 * ProductContainers and GlobalProperties.Messenger entries and starts one CustomThread per
 * product. An UpdateProgress thread copies messenger state into the tiles every 500 ms while the
 * shared running flag is set. Modify runs an uninstall phase for deselected installed products
 * before an install phase for newly selected ones, and ProcessCompleted navigates to the next
 * page.
 */
using QuasaRo.Containers;
using QuasaRo.Controls;
using QuasaRo.Enums;
using QuasaRo.Global;
using QuasaRo.Installation;
using QuasaRo.MiscOps;
using QuasaRo.Operations;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Text;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Management;
using System.Reflection;
using ThreadManager;

namespace QuasaRo
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : Page
    {
        /// <summary>
        /// Set when the worker thread is started and never cleared here; the Loaded handler returns
        /// early once it is set, so a page instance starts at most one worker.
        /// </summary>
        bool inProgress = false;        
        /// <summary>
        /// Tiles of the current phase, filled by the worker on the UI thread; Modify replaces the
        /// list between its uninstall and install phases, and GetProductsToUse builds the
        /// containers from it.
        /// </summary>
        List<DRARITECTileControl> prdcts;
        ProductDetailUpdate appProd;
        List<XDocument> existingproductdocs;
        string _xtractdir = "";
        /// <summary>
        /// Threads of the current phase, one per product; the run methods poll their ManagedThread
        /// state to know when every product is done.
        /// </summary>
        private List<CustomThread> _prdthrds;
        /// <summary>
        /// Per-product work items shared with the product threads, which set ErrorInstalled and
        /// InstallComplete on them; the run methods read those flags afterwards to decide the
        /// registry, shortcut and completion steps.
        /// </summary>
        private List<ProductContainers> _prdcontainers;
        private CustomThread currentth;
        /// <summary>
        /// noOfThreads goes up as each StartTask thread begins and feeds thread names;
        /// NoOfThreadsOnWork goes up at the same point and down when the work function returns.
        /// </summary>
        private int noOfThreads;
        private int NoOfThreadsOnWork;
        /// <summary>
        /// Keeps UpdateProgress looping; both run methods set it before starting the progress
        /// thread and clear it at their end, and ProcessCompleted clears it too.
        /// </summary>
        bool running = true;
        /// <summary>
        /// One progress tile per product shown on the page, built in the Loaded handler and matched
        /// to messengers through ProgressName.
        /// </summary>
        List<DRARITECProgressTile> Tiles = new List<DRARITECProgressTile>();
        /// <summary>
        /// Gets one line per product started by either run method.
        /// </summary>
        string updatestring = "";
        private StringBuilder _log;
        /// <summary>
        /// Set by every uninstall product thread; ProcessCompleted uses it to choose between the
        /// launch page and the finish page.
        /// </summary>
        private bool foruninstall;
        /// <summary>
        /// Passed by ref through extraction, product installation and backup cleanup, so these
        /// steps share one set of status entries.
        /// </summary>
        Dictionary<string, string> updatestatus = new Dictionary<string, string>();
        List<bool> uninstallflag = new List<bool>();
        /// <summary>
        /// Base text of UninstallStatus, saved before the dots animation in UpdateProgress changes
        /// it; the animation returns to it after three dots.
        /// </summary>
        string uninstallstatustext = "";
        public StringBuilder Log
        {
            get { return _log; }
            set { _log = value; }
        }
        /// <summary>
        /// Sizes the window and chooses the visible panels from GlobalProperties.InstallationType,
        /// which is a separate value from appProd.TypeOfInstall that later picks the operation in
        /// worker_DoWork.
        /// </summary>
        public ProgressPage()
        {
            InitializeComponent();

            // Hidden by default; only the uninstall branch below, taken when no installed copy is
            // running, shows it at once.
            UninstallStatus.Visibility = Visibility.Collapsed;

            if (GlobalProperties.InstallationType == InstallationTypeEnum.UnInstall)
            {
                // When the installed copy is running, an uninstall-type launch is presented as a
                // modification in the 900 by 570 window with the cards hidden; otherwise the page
                // becomes a 700 by 500 status text view.
                if (GlobalProperties.IsInstalledExeRunning)
                {
                    InstallHead.Text = SafeOps.GetDictionaryValues("ModifyingHeading");
                    try
                    {
                        // The main window size and the page's WindowHeight and WindowWidth are set
                        // in separate try blocks, so a failure in one does not skip the other;
                        // every branch repeats this pattern.
                        Application.Current.MainWindow.Height = 570;
                        Application.Current.MainWindow.Width = 900;
                    }
                    catch { }

                    try
                    {
                        WindowHeight = 570;
                        WindowWidth = 900;
                    }
                    catch { }
                    
                    uninstallstatustext = UninstallStatus.Text;
                    UninstallStatus.Visibility = Visibility.Collapsed;
                    CardContainer.Visibility = Visibility.Collapsed;
                }
                else
                {
                    SafeOps.SafeCloseUninstall();
                    FileOperations.SetupLocalResource(false);
                    
                    uninstallstatustext = UninstallStatus.Text;
                    UninstallStatus.Visibility = Visibility.Visible;
                    CardContainer.Visibility = Visibility.Collapsed;
                    Head.Visibility = Visibility.Collapsed;
                    InstallHead.Text = "";

                    try
                    {
                        Application.Current.MainWindow.Height = 500;
                        Application.Current.MainWindow.Width = 700;
                    }
                    catch { }

                    try
                    {
                        WindowHeight = 500;
                        WindowWidth = 700;
                    }
                    catch { }
                }
                // The sub heading is hidden in both uninstall layouts.
                InstallSubHead.Visibility = Visibility.Collapsed;
            }
            else
            {
                try
                {
                    Application.Current.MainWindow.Height = 570;
                    Application.Current.MainWindow.Width = 900;
                }
                catch { }

                try
                {
                    WindowHeight = 570;
                    WindowWidth = 900;
                }
                catch { }
            }            
            prdcts = new List<DRARITECTileControl>();
            existingproductdocs = new List<XDocument>();
            // All product tiles and the operation type come from the application-wide
            // ProductDetail instance.
            appProd = ((App)System.Windows.Application.Current).ProductDetail;
            _prdcontainers = new List<ProductContainers>();
            _prdthrds = new List<CustomThread>();            
            // No product work starts during construction; the run waits for the Loaded event.
            this.Loaded += new RoutedEventHandler(ProgressPage_Loaded);            
            Log = new StringBuilder();
        }

        private void HideProgress(List<ProductContainers> prds = null)
        {
            if (prds == null)
            {
                Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                {
                }));
            }

        }
        /// <summary>
        /// Builds the progress tiles, creates the temporary extraction directory and starts
        /// worker_DoWork on a plain Thread, so the long-running work does not hold the UI
        /// dispatcher.
        /// </summary>
        void ProgressPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again when the page is shown again; the run under way keeps its tiles
            // and its temp directory.
            if (inProgress)
            {
                return;
            }
            // When the installed copy is running, any selected tile counts; otherwise a tile also
            // needs an enabled checkbox. In both cases tiles already marked installed get no
            // progress tile, so a run with only installed products ends up with zero tiles.
            if (GlobalProperties.IsInstalledExeRunning)
            {
                foreach(DRARITECTileControl tl in appProd.ProductTiles.Where(tl => tl.Selected).ToList())
                {
                    if (!tl.productDetail.IsAlreadyInstalles)
                    {
                        DRARITECProgressTile tile = new DRARITECProgressTile(tl.productDetail.GrpName, tl.productDetail.GrpImg, tl.tbTitle.Text, tl.ProgressName);
                        Tiles.Add(tile);
                    }
                }
            }
            else
            {
                foreach (DRARITECTileControl tl in appProd.ProductTiles.Where(tl => tl.Selected && tl.cbSelect.IsEnabled).ToList())
                {
                    if (!tl.productDetail.IsAlreadyInstalles)
                    {
                        {
                            DRARITECProgressTile tile = new DRARITECProgressTile(tl.productDetail.GrpName, tl.productDetail.GrpImg, tl.tbTitle.Text, tl.ProgressName);
                            Tiles.Add(tile);
                        }
                    }
                }
            }
            ProductTileContainer.Tiles = Tiles;
            
            // With no tiles there are no cards to show, so the status text view appears instead
            // and its base text is saved for the dots animation.
            if (Tiles.Count == 0)
            {
                uninstallstatustext = UninstallStatus.Text;
                UninstallStatus.Visibility = Visibility.Visible;
                CardContainer.Visibility = Visibility.Collapsed;
            }
            // The product threads and the next page share this directory; it exists before the
            // worker starts and is handed on to LaunchPage or FinishPage.
            _xtractdir = DirectoryOperations.CreateTempDirectory();

            try
            {
                // Checked again inside the try; together with the early return above, a repeated
                // Loaded event never starts a second worker.
                if (!inProgress)
                {
                    inProgress = true;
                    Thread t = new Thread(new ThreadStart(worker_DoWork));
                    t.Start();
                }
            }
            catch (Exception ex)
            {
                // A failure to start the thread is logged and still ends the run through
                // ProcessCompleted, which navigates away.
                InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogC1Failed") + Environment.NewLine + ex.Message;
                ProcessCompleted(SafeOps.GetDictionaryValues("C1FailedX"), false);
            }

            
        }
        /// <summary>
        /// Runs on the worker thread. Each case first reads the tiles through Dispatcher.Invoke,
        /// because the tile controls belong to the UI dispatcher, then calls a run method that
        /// blocks until every product thread has ended.
        /// </summary>
        void worker_DoWork()
        {
            try
            {
                switch (appProd.TypeOfInstall)
                {
                    case InstallationType.Install:
                        Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                        {
                            // Install takes selected tiles with an enabled checkbox; Repair below
                            // uses the same filter but reports failures with its own message key
                            // and a true flag.
                            this.prdcts = appProd.ProductTiles.Where(tl => tl.Selected && tl.cbSelect.IsEnabled).ToList();
                        }));
                        GetInstallationSteps();
                        try
                        {
                            RunInstallation();
                            
                        }
                        catch (Exception ex)
                        {
                            // Each phase appends its error to the install log and ends the run
                            // through ProcessCompleted; the outer catch handles anything thrown
                            // outside these blocks.
                            InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogC1Failed") + Environment.NewLine + ex.Message;
                            ProcessCompleted(SafeOps.GetDictionaryValues("C1FailedX"), false);
                        }
                        break;
                    case InstallationType.Repair:
                        Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                        {
                            this.prdcts = appProd.ProductTiles.Where(tl => tl.Selected && tl.cbSelect.IsEnabled).ToList();
                        }));
                        try
                        {
                            RunInstallation();
                            
                        }
                        catch (Exception ex)
                        {
                            InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogC1Failed") + Environment.NewLine + ex.Message;
                            ProcessCompleted(SafeOps.GetDictionaryValues("C1FailedRepX"), true);
                        }
                        break;
                    case InstallationType.Uninstall:
                        Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                        {
                            // Uninstall acts on every tile already marked installed, whatever its
                            // selection.
                            this.prdcts = appProd.ProductTiles.Where(tl => tl.productDetail.IsAlreadyInstalles).ToList();
                        }));
                        try
                        {
                            RunUninstallation();
                            
                        }
                        catch (Exception ex)
                        {
                            InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogC1Failed") + Environment.NewLine + ex.Message;
                            ProcessCompleted(SafeOps.GetDictionaryValues("C1FailedUnX"), true);
                        }
                        break;
                    case InstallationType.Modify:
                        // First phase of Modify: installed tiles (TileType UnInstall) that are
                        // left unselected are removed. remprdcnt is written inside the Invoke,
                        // which returns only after the lambda has run, so the count is already set
                        // when it is read next.
                        int remprdcnt = 0;
                        Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                        {
                            this.prdcts = appProd.ProductTiles.Where(tl => tl.TileType == TileTypeEnum.UnInstall && !tl.Selected).ToList();
                            remprdcnt = this.prdcts.Count();
                        }));
                        if (remprdcnt > 0)
                            {
                                try
                                {
                                    // With modification true, RunUninstallation skips the global
                                    // removal steps and does not call ProcessCompleted, so the
                                    // install phase can follow.
                                    RunUninstallation(true);
                                }
                                catch (Exception ex)
                                {
                                    InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogC1Failed") + Environment.NewLine + ex.Message;
                                    ProcessCompleted(SafeOps.GetDictionaryValues("C1FailedModX"), false);
                                }

                            }
                        int inprdctcnt = 0;
                        Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                        {
                            // Second phase: selected tiles of type None or Update are installed;
                            // RunInstallation(true) passes the modification flag to resource
                            // extraction and ends the run with its own ProcessCompleted.
                            this.prdcts = appProd.ProductTiles.Where(tl => (tl.TileType == TileTypeEnum.None || tl.TileType == TileTypeEnum.Update) && tl.Selected).ToList();
                            inprdctcnt = this.prdcts.Count();
                        }));

                        if (inprdctcnt > 0)
                        {
                            try
                            {
                                RunInstallation(true);
                            }
                            catch (Exception ex)
                            {
                                InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogC1Failed") + Environment.NewLine + ex.Message;
                                ProcessCompleted(SafeOps.GetDictionaryValues("C1FailedModX"), false);
                            }

                        }
                        // These branches cover the mixes where the install phase did not run.
                        // When it ran, the completion comes from RunInstallation.
                        if (inprdctcnt + remprdcnt == 0)
                        {
                            // Example: nothing to remove and nothing selected gives 0 + 0 = 0, so
                            // the NoProducts message ends the run.
                            ProcessCompleted(SafeOps.GetDictionaryValues("NoProducts"), false);
                        }
                        // Example: two installed products deselected and none added give remprdcnt
                        // 2 and inprdctcnt 0, the uninstall-only mix.
                        if(remprdcnt > 0 && inprdctcnt == 0)
                        {
                            ProcessCompleted(SafeOps.GetDictionaryValues("UninstCompleteSuccess"), false);                            
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogC1Failed") + Environment.NewLine + ex.Message;
                ProcessCompleted(SafeOps.GetDictionaryValues("C1FailedX"), false);
            }

        }

        /// <summary>
        /// Progress loop run on its own CustomThread. Every 500 ms it hands one batch of updates to
        /// the UI thread, until running is cleared by a run method or by ProcessCompleted. An
        /// exception escaping a batch ends the loop and is logged.
        /// </summary>
        private void UpdateProgress(object obj)
        {
            try
            {
            while (running)
            {
                Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    // Each pass walks every messenger that GetProductsToUse registered, one per
                    // product in the current phase.
                    foreach (InstallationMessenger messenger in GlobalProperties.Messenger)
                    {
                        try
                        {
                            // When the installed copy is running, ModifyInstall picks the panel:
                            // RunInstallation sets it, so the cards show, and RunUninstallation
                            // clears it, so the status text shows.
                            if (GlobalProperties.IsInstalledExeRunning)
                            {
                                if (GlobalProperties.ModifyInstall)
                                {
                                    UninstallStatus.Visibility = Visibility.Collapsed;
                                    CardContainer.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    UninstallStatus.Visibility = Visibility.Visible;
                                    CardContainer.Visibility = Visibility.Collapsed;
                                }
                            }
                        // Dots animation: one dot is added per messenger per pass until the text
                        // holds three, then the saved base text returns. With one messenger,
                        // "Removing" becomes "Removing.", "Removing..", "Removing..." and then
                        // "Removing" again over four passes.
                        if (UninstallStatus.Text.Contains("..."))
                            {
                                UninstallStatus.Text = uninstallstatustext;
                            }
                            else
                            {
                                UninstallStatus.Text = UninstallStatus.Text + ".";
                            }
                            
                            // The product's XML node names the tile to update through its
                            // ProgressPanel attribute; if the attribute is absent, reading Value
                            // throws, the catch below swallows it and this messenger is skipped
                            // for the pass.
                            string progressPanel = MiscOps.XmlOps.GetProductNode(messenger.PName).Attribute("ProgressPanel").Value;

                            if (progressPanel != null && progressPanel.Count() > 0)
                            {
                                // Tiles are matched by the ProgressName each one received in the
                                // Loaded handler; only the first match is updated.
                                var tiles = Tiles.Where((tile) => { return tile.ProgressName == progressPanel; });
                                if (tiles != null && tiles.Count() > 0)
                                {
                                    {
                                        string text = tiles.FirstOrDefault().prodProgressText.Text;
                                        // A finished product shows its final message and a full
                                        // bar, taken from the bar's own Maximum.
                                        if (messenger.Done)
                                        {
                                            tiles.FirstOrDefault().prodProgressText.Text = messenger.Message;                                            
                                            try
                                            {
                                                double max = tiles.FirstOrDefault().innerGrid.Children.OfType<ProgressBar>().FirstOrDefault().Maximum;
                                                tiles.FirstOrDefault().innerGrid.Children.OfType<ProgressBar>().FirstOrDefault().Value = max;
                                            }
                                            catch { }
                                        }
                                        else
                                        {
                                            // A repeated message blinks: "Copying files" becomes
                                            // "Copying files..." on the next pass and goes back on
                                            // the pass after, because the dotted text contains a
                                            // period. A new message replaces the text at once.
                                            if (text.Contains(messenger.Message))
                                            {
                                                if (text.Contains("."))
                                                {
                                                    tiles.FirstOrDefault().prodProgressText.Text = messenger.Message;
                                                }
                                                else
                                                {
                                                    tiles.FirstOrDefault().prodProgressText.Text = messenger.Message + "...";
                                                }
                                            }
                                            else
                                            {
                                                tiles.FirstOrDefault().prodProgressText.Text = messenger.Message;
                                            }
                                            // The bar follows InstallationStep, which starts at 0
                                            // from GetProductsToUse.
                                            tiles.FirstOrDefault().innerGrid.Children.OfType<ProgressBar>().FirstOrDefault().Value = messenger.InstallationStep;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception) { }
                        // The log is written once per messenger on each pass, including passes
                        // where the tile update above failed.
                        LogUpdater.WriteLog();
                    }
                }));
                // The sleep runs on this thread, outside the Invoke, so the UI dispatcher is free
                // between passes.
                Thread.Sleep(500);
            }
        }
            catch (Exception ex)
            {
                InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogC1Failed") + Environment.NewLine + ex.Message;
            }
        }

        private void GetInstallationSteps()
        {
            Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
            {
            }));
        }

        /// <summary>
        /// Removes every product built from prdcts at once, one thread each, and waits for all of
        /// them. With modification false it also performs the global removal (cached files, base
        /// registry entry, shortcuts, root folders, universal icon) and ends the run; with true it
        /// leaves both to the Modify flow in worker_DoWork.
        /// </summary>
        private void RunUninstallation(bool modification = false)
        {
            // Cleared so UpdateProgress shows the status text rather than the cards while the
            // installed copy is running.
            GlobalProperties.ModifyInstall = false;
            LogUpdater.UpdateLogFile(SafeOps.GetDictionaryValues("logUninstallingExisting"));
            running = true;
            Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
            {
                // The cancel button stays disabled through an uninstall; only RunInstallation
                // turns it back on.
                btnCancel.IsEnabled = false;
            }));
            // The progress loop starts before GetProductsToUse refills the messenger list that the
            // loop reads.
            currentth = StartTask(new Action<object>(UpdateProgress), new object[1]);
            GetProductsToUse(true);            
            // Shared resources are extracted into the temporary directory first; if that reports
            // failure, no product is touched and the method ends without ProcessCompleted, only
            // stopping the progress loop.
            if (Xtraction.XtractCommonResources(_xtractdir, ref updatestatus, false))
            {
                DirectoryOperations.KillExplorerProcesses();
                _prdthrds = new List<CustomThread>();
                ManageRegistry.GetControlMBS();
                // Unlike installation, every uninstall thread starts at once without throttling.
                foreach (ProductContainers prd in _prdcontainers)
                {
                    prd.InstallComplete = false;
                    updatestring += Environment.NewLine + SafeOps.GetDictionaryValues("logUninstStart") + prd.PrdName;                    
                    _prdthrds.Add(StartTask(new Action<object>(UninstallProduct), new object[] { prd }));
                }
                // Polls every 5 seconds until all product threads have ended; ErrorInstalled holds
                // its final value only after this loop.
                while (_prdthrds.Any(t => t.ManagedThread.IsAlive))
                {
                    Thread.Sleep(5000);
                }
                // Only products removed without error are passed to UpdateTotalMBS, with false.
                if (_prdcontainers.Any(p => !p.ErrorInstalled))
                {
                    XmlOps.UpdateTotalMBS(_prdcontainers.Where(p => !p.ErrorInstalled).ToList(), false);
                }
                if(_prdcontainers.Any(p => p.ErrorInstalled) && !modification)
                {
                    InstallationMessages.InstallationCurrentMessage = SafeOps.GetDictionaryValues("iCNotUninstall");
                }
                // Any failure blocks the global removal. An empty container list passes this
                // check, because All is true on no elements, and so takes the full removal path.
                if (_prdcontainers.All(p => !p.ErrorInstalled) && !modification)
                {
                    RemoveExe();
                    ManageRegistry.RemoveRegistryEntry(GlobalProperties.BaseRegistryDetail);
                    ShortCutOps.DeleteGlobalShortCuts();
                    DirectoryOperations.DeleteC1RootFolders();
                    ManageShortCuts.RemoveUniversalIcon();
                    InstallationMessages.InstallationCurrentMessage = SafeOps.GetDictionaryValues("iCUninstCompleteSuccess");
                }
                if (!modification)
                {
                    ProcessCompleted(InstallationMessages.InstallationCurrentMessage, false);
                }
            }
            running = false;
        }

        /// <summary>
        /// Deletes every file in the package cache folder and its subfolders, skipping files that
        /// cannot be deleted; the folders themselves stay. Errors while listing the files are
        /// ignored as well.
        /// </summary>
        void RemoveExe()
        {
            string path = GlobalProperties.PkCache;
            {
                if (Directory.Exists(path))
                {
                    try
                    {
                        foreach (string file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch { }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }                
            }
        }

        /// <summary>
        /// Installs every product built from prdcts on separate threads, starting a new one only
        /// when at most one is in the Running state, then records the result: registry entry,
        /// control panel entry and cached executable for Install, updated totals and control panel
        /// entry for Modify, neither for Repair. Unless extraction fails it ends with
        /// ProcessCompleted, and an exception ends it with the InstallationFailed message.
        /// </summary>
        private void RunInstallation(bool modification = false)
        {
            // Set so UpdateProgress shows the cards while the installed copy is running.
            GlobalProperties.ModifyInstall = true;
            // Modify appends an empty string, so only Install and Repair write a heading line to
            // the log.
            InstallMessage.InstallLog = InstallMessage.InstallLog + (appProd.TypeOfInstall == InstallationType.Install ? Environment.NewLine + SafeOps.GetDictionaryValues("iLogInstallingProd") : appProd.TypeOfInstall == InstallationType.Repair ? Environment.NewLine + SafeOps.GetDictionaryValues("iLogRepairingProd") : "");
            
            running = true;
            Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
            {
                btnCancel.IsEnabled = false;
            }));

            // Occupied space is the drive's total size divided by 1000 minus the figure from
            // GetDriveFreeSize; the desired value adds a fixed 70000000 to it.
            InstallationMessages.TotalOccupiedSpace = new DriveInfo("C").TotalSize / 1000 - MachineOperations.GetDriveFreeSize("C:");
            InstallationMessages.DesiredOccupiedSpace = InstallationMessages.TotalOccupiedSpace + 70000000;

            currentth = StartTask(new Action<object>(UpdateProgress), new object[1]);
            GetProductsToUse(true);
            ManageShortCuts.SaveUniversalIcon();
            try
            {
                if (Xtraction.XtractCommonResources(_xtractdir, ref updatestatus, modification))
                {
                    // The step counter moves once after extraction and once more in CopyExe.
                    GlobalProperties.CurrentStep++;
                    foreach (ProductContainers prds in _prdcontainers)
                    {
                        // Every product gets a queued message before any product thread starts.
                        GlobalProperties.UpdateMessenger(prds, SafeOps.GetDictionaryValues("umKeyQueued"), false);
                    }
                    DirectoryOperations.KillExplorerProcesses();
                    _prdthrds = new List<CustomThread>();
                    foreach (ProductContainers prd in _prdcontainers)
                    {
                        prd.InstallComplete = false;
                        updatestring += Environment.NewLine + SafeOps.GetDictionaryValues("iLogInstallingProd") + prd.PrdName;
                        // After each start the loop pauses 5 seconds, then waits in 2 second steps
                        // while more than one product thread is in ThreadState.Running.
                        _prdthrds.Add(StartTask(new Action<object>(InstallProduct), new object[] { prd }));
                        Thread.Sleep(5000);
                        // Only threads exactly in Running count; one blocked in Sleep, Join or a
                        // wait is in WaitSleepJoin and is not counted. Example with three
                        // products: A starts, 5 seconds pass, one thread counts so B starts; after
                        // 5 more seconds, if A and B are both Running, C waits until one leaves
                        // that state.
                        while (_prdthrds.Where(t => t.ManagedThread.ThreadState == System.Threading.ThreadState.Running).Count() > 1)
                        {
                            Thread.Sleep(2000);
                        }
                    }
                    // Global shortcuts are created once the last product thread has started,
                    // before the threads have finished.
                    ShortCutOps.CreateGlobalShortCuts();
                                        
                    while (_prdthrds.Any(t => t.ManagedThread.IsAlive))
                    {
                        Thread.Sleep(5000);
                    }
                    // All on an empty list is true, so a run with no containers reports
                    // InstCompleteFailed.
                    if (_prdcontainers.All(p => p.ErrorInstalled))
                    {
                        ProcessCompleted(SafeOps.GetDictionaryValues("InstCompleteFailed"), true);
                    }
                    else
                    {
                        // From here on _prdcontainers holds only products installed without error,
                        // so the totals, registry update and log lines cover just those.
                        _prdcontainers = _prdcontainers.Where(p => !p.ErrorInstalled).ToList();
                        if (appProd.TypeOfInstall == InstallationType.Install)
                        {
                            GlobalProperties.TotalMBS = XmlOps.GetTotalMbsDeposited(_prdcontainers);
                            ManageRegistry.AddRegistryEntry(GlobalProperties.BaseRegistryDetail);
                            ManageRegistry.UpdateControlPanelEntry();
                            // CopyExe runs only for a fresh Install.
                            CopyExe();
                        }
                        if (appProd.TypeOfInstall == InstallationType.Modify)
                        {
                            XmlOps.UpdateTotalMBS(_prdcontainers, true);
                            ManageRegistry.UpdateControlPanelEntry();
                        }
                        foreach (ProductContainers prd in _prdcontainers)
                        {
                            InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogInstalledSuccess") + prd.PrdName;                            
                        }
                        ProcessCompleted(InstallationMessages.InstallationErrorMessage, true);
                    }
                }
                // Reached after completion and when extraction fails, but not after an exception.
                Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    btnCancel.IsEnabled = true;
                }));
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile(SafeOps.GetDictionaryValues("logC1Failed"));
                LogUpdater.UpdateLogFile(ex.Message);
                ProcessCompleted(SafeOps.GetDictionaryValues("InstallationFailed"), true);
            }
            running = false;
        }
        /// <summary>
        /// Thread body for one product removal: closes its executables and calls InstallAllProducts
        /// with false; on failure it calls Backup.RenameFolders and marks the container failed.
        /// Backups are deleted in both cases, and registry entries are removed only on success.
        /// </summary>
        private void UninstallProduct(object p)
        {
            foruninstall = true;
            ProductContainers prd = (ProductContainers)p;
            SafeOps.SafeClose(prd.ExesLocation);

            if (!InstallAllProducts.InstallProducts(prd, _xtractdir, ref updatestatus, false))
            {
                Backup.RenameFolders(prd, false, true);
                prd.ErrorInstalled = true;
            }
            
            Backup.DeleteBackUpDirs(prd, ref updatestatus);
            if (!prd.ErrorInstalled)
            {
                ManageRegistry.RemoveProductRegistry(prd);
                ManageRegistry.RemoveRegistryEntry(ManageRegistry.GetRegistryDetail(XmlOps.GetProductNode(prd.PrdName), false));
            }
        }
        /// <summary>
        /// Thread body for one product install. Its executables are closed and its deletable
        /// directories removed first, then InstallAllProducts runs with true; failure calls
        /// Backup.RenameFolders and marks the container failed. Backups are deleted either way, the
        /// messenger is marked done only on success, and InstallComplete is set in both cases.
        /// </summary>
        private void InstallProduct(object p)
        {
            ProductContainers prd = (ProductContainers)p;
            SafeOps.SafeClose(prd.ExesLocation);
            SafeOps.SafeRemove(prd.DirLocation);

            LogUpdater.UpdateLogFile(SafeOps.GetDictionaryValues("logInstallingProd") + prd.PrdName);
            if (!InstallAllProducts.InstallProducts(prd, _xtractdir, ref updatestatus, true))
            {
                Backup.RenameFolders(prd, false, true);
                prd.ErrorInstalled = true;
            }
            
            Backup.DeleteBackUpDirs(prd, ref updatestatus);
            if (!prd.ErrorInstalled)
            {
                // Done true makes UpdateProgress fill the tile's bar and show this message.
                GlobalProperties.UpdateMessenger(prd, SafeOps.GetDictionaryValues("umInstallationComplete"), true);                
            }
            prd.InstallComplete = true;
        }
        /// <summary>
        /// Queried once for every StartTask call.
        /// </summary>
        private int GetCPUS()
        {
            using (var mcs = new ManagementObjectSearcher("Select * from Win32_Processor"))
            using (var processors = mcs.Get())
            {
                // Adds up the logical processors of every Win32_Processor instance (one a
                // socket), which is the n used for the affinity mask.
                return processors.Cast<ManagementBaseObject>().Sum(p => Convert.ToInt32(p["NumberOfLogicalProcessors"]));
            }
        }
        /// <summary>
        /// Wraps a work function in a CustomThread and starts it, passing only the first element of
        /// prms. The counters change inside the new thread, so the name uses noOfThreads as it
        /// stands before that thread runs. On failure the error is shown in a dialog and rethrown
        /// to the caller's catch.
        /// </summary>
        private CustomThread StartTask(Action<object> functionName, object[] prms)
        {
            try
            {
                CustomThread thread = new CustomThread(new ThreadStart(() =>
                {
                    noOfThreads++;
                    NoOfThreadsOnWork++;                    
                    functionName(prms[0]);
                    NoOfThreadsOnWork--;
                }))
                {
                    // The mask has the low n bits set, where n is the number of logical
                    // processors. For example, 2 processors give 2^2 - 1 = 3, which is binary 11.
                    ProcessorAffinity = (int)Math.Pow(2, GetCPUS()) - 1,
                    ManagedThread = 
                    {
                        Name = "thread" + noOfThreads.ToString(),
                        Priority = ThreadPriority.Normal
                    }
                };                
                thread.Start();                
                // StartTime is stamped just after Start returns.
                thread.StartTime = DateTime.Now;
                return thread;
            }
            catch (Exception ex)
            {
                // StartTask runs on the worker thread, so the dialog is shown on the UI thread.
                Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    DRARITECMessageBox message = new DRARITECMessageBox(string.Empty, ex.Message, MessageBoxButton.OK);
                    message.ShowDialog();
                }));
                throw ex;
            }
        }

        /// <summary>
        /// Ends the run and navigates on the UI thread. The target depends on foruninstall and
        /// Tiles: a run with no uninstall thread, or one that still had progress tiles, goes to
        /// LaunchPage; an uninstall with no tiles goes to FinishPage. Both pages receive the
        /// temporary directory.
        /// </summary>
        private void ProcessCompleted(string msg = "",bool installation = true)
        {
            // The run is over, also when a step threw, so the progress loop ends.
            running = false;
            // Navigation has to run on the UI thread, so the calling worker hands it over with
            // Invoke and waits for it.
            Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
            {
                {
                    if (!foruninstall)
                    {
                    LaunchPage lp = new LaunchPage(_xtractdir);
                    this.NavigationService.Navigate(lp);
                    }
                    else if(Tiles.Count > 0)
                    {
                        LaunchPage lp = new LaunchPage(_xtractdir);
                        this.NavigationService.Navigate(lp);
                    }
                    else
                    {
                    FinishPage fp = new FinishPage(_xtractdir);                    
                    this.NavigationService.Navigate(fp);
                    }
                }
            }));
        }

        /// <summary>
        /// Copies the running assembly into the package cache under two file names, creating the
        /// folder if needed and overwriting existing copies; a failed copy throws to the catch in
        /// RunInstallation. RemoveExe later clears files from this same folder.
        /// </summary>
        private void CopyExe()
        {
            string path = GlobalProperties.PkCache;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string destination = Path.Combine(path, "DrariRel.exe");
            File.Copy(System.Reflection.Assembly.GetExecutingAssembly().Location, destination, true);
            destination = Path.Combine(path, "ZenleRen Demo Explorer.exe");
            File.Copy(System.Reflection.Assembly.GetExecutingAssembly().Location, destination, true);
            GlobalProperties.CurrentStep++;
        }

        void SaveLog()
        {
        }
        /// <summary>
        /// While a run is in progress, Forward and Refresh navigations are cancelled; Back and New
        /// navigations, including the ones ProcessCompleted makes, go through.
        /// </summary>
        void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (inProgress)
            {
                if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Forward
                    || e.NavigationMode == System.Windows.Navigation.NavigationMode.Refresh)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Navigates to the exit page; the run methods disable this button while products are being
        /// processed.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {            
            ExitPage exitPage = new ExitPage();
            this.NavigationService.Navigate(exitPage);
        }

        /// <summary>
        /// Rebuilds the per-product containers and messengers from prdcts. Both lists are cleared
        /// first, so each phase of a Modify run starts fresh; with install false only the clearing
        /// happens. Each messenger is keyed by the display name, which UpdateProgress uses to find
        /// the product's XML node.
        /// </summary>
        private void GetProductsToUse(bool install)
        {
            GlobalProperties.Messenger.Clear();
            InstallMessage.InstallLog = InstallMessage.InstallLog + Environment.NewLine + SafeOps.GetDictionaryValues("iLogGettingProds");
            _prdcontainers.Clear();
            Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
            {
            }));
            if (install)
            {
                foreach (var prd in prdcts)
                {
                    // Paths are joined with a backslash: base folder Base and exe path
                    // Tool\run.exe give Base\Tool\run.exe, and the deletable directory list holds
                    // one entry built the same way.
                    _prdcontainers.Add(new ProductContainers
                    {
                        PrdName = prd.productDetail.DispName,
                        InstallComplete = false,
                        UninstallString = prd.productDetail.CtrlPnlEntry,
                        ErrorInstalled = false,
                        ExesLocation = prd.productDetail.ExeLaunchInfo.BaseFolder + "\\" + prd.productDetail.ExeLaunchInfo.ExePath,
                        DirLocation = new List<string> { prd.productDetail.DetetableDirsDetail.BaseFolder + "\\" + prd.productDetail.DetetableDirsDetail.Val }
                        
                    });
                    // Each messenger starts at step 0 with an empty message.
                    GlobalProperties.Messenger.Add(new InstallationMessenger
                    {
                        InstallationStep = 0,
                        Message = "",
                        PName = prd.productDetail.DispName
                    });
                }
            }
        }

        /// <summary>
        /// Builds three equal star columns, one star-sized row per product, and for each product
        /// two text blocks and a progress bar named after its title with spaces and periods
        /// removed.
        /// </summary>
        private void CreateProgressGrid()
        {
            ColumnDefinition c1 = new ColumnDefinition();
            c1.Width = new GridLength(3, GridUnitType.Star);
            ColumnDefinition c2 = new ColumnDefinition();
            c2.Width = new GridLength(3, GridUnitType.Star);
            ColumnDefinition c3 = new ColumnDefinition();
            c3.Width = new GridLength(3, GridUnitType.Star);
            // Row weight is 10 divided by the product count in integer division: 3 products give 3
            // each, 11 or more give 0, and no products throw DivideByZeroException.
            int cnt = this.prdcts.Count;
            int size = 10 / cnt;
            foreach (DRARITECTileControl pd in this.prdcts)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = new GridLength(size, GridUnitType.Star);
            }
            int i = 0;
            foreach (DRARITECTileControl pd in this.prdcts)
            {
                // Example: a title of "Demo Suite 1.2" gives the names DemoSuite12dsptxt,
                // DemoSuite12pgstxt and DemoSuite12pgsbr.
                string nonspacestring = GetNonSpacedString(pd.tbTitle.Text);
                TextBlock tb = new TextBlock()
                {
                    Text = pd.tbTitle.Text,
                    Name = nonspacestring + "dsptxt"
                };
                Grid.SetColumn(tb, 0);
                Grid.SetRow(tb, i);
                TextBlock tb1 = new TextBlock()
                {
                    Text = pd.tbTitle.Text,
                    Name = nonspacestring + "pgstxt"
                };
                Grid.SetColumn(tb1, 1);
                Grid.SetRow(tb1, i);
                ProgressBar pb = new ProgressBar()
                {
                    Name = nonspacestring + "pgsbr"
                };
                Grid.SetColumn(pb, 2);
                Grid.SetRow(pb, i);
                i++;
            }
        }
        /// <summary>
        /// Removes periods first, then every run of whitespace, including tabs and line breaks.
        /// </summary>
        string GetNonSpacedString(string inp)
        {
                        inp = inp.Replace(".", "");
            return Regex.Replace(inp, @"\s+", "");
        }

        /// <summary>
        /// Minimizes the application's main window rather than a window looked up from this page.
        /// </summary>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            
        }
    }
}
