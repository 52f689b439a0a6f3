using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using System.Windows;
using System.Windows.Controls;

using QuasaRo.Containers;
using QuasaRo.Controls;
using QuasaRo.Global;
using QuasaRo.Models;
using QuasaRo.Operations;

using QuasaRo.MiscOps;


namespace QuasaRo
{
    /// <summary>
    /// Final Page that displays
    /// Launch buttons for the products
    /// </summary>
    public partial class LaunchPage : Page
    {
        #region fields

        #region private fields

        /// <summary>
        /// \List of DRARITECLaunchTile to fill in
        /// the container.
        /// </summary>
        List<DRARITECLaunchTile> Tiles = new List<DRARITECLaunchTile>();

        /// <summary>
        /// Product details of the application
        /// </summary>
        private ProductDetailUpdate _appProd;

        /// <summary>
        /// Installed Studio Products
        /// </summary>
        private List<GCInstalledProducts> GCSWs = new List<GCInstalledProducts>();

        #endregion

        #endregion

        #region constructor

        /// <summary>
        /// Constructor - 
        /// resizes the wizard to suit the full need
        /// initializes the page items
        /// loads the launch tiles into the product container
        /// removes the given directory and reports the installed products
        /// </summary>
        public LaunchPage(string dir)
        {
            // Runs first so the named elements, including ProductTileContainer, exist before
            // LoadTiles uses them.
            InitializeComponent();

            // Failures to resize the main window are ignored so the page still loads.
            try
            {
                Application.Current.MainWindow.Height = 570d;
                Application.Current.MainWindow.Width = 900d;   
            }
            catch { }

            try
            {
                // Sizing the hosting window from the page can fail depending on the host, and that
                // failure is ignored too.
                WindowHeight = 570d;
                WindowWidth = 900d;
            }
            catch { }

            _appProd = (Application.Current as App).ProductDetail;

            // Not inside a try, so an error while building tiles escapes the constructor.
            LoadTiles();

            // The deletion and SendInfo share one try, so a deletion failure also skips the report.
            // Errors from either are swallowed.
            try
            {
                DirectoryOperations.DeleteFolderRecursive(dir, true);
                // The installed products are listed again here rather than reusing the list LoadTiles
                // read.
                ServerOps.SendInfo(GlobalProperties.ListOfProducts.Where(p => p.IsAlreadyInstalles).ToList(), true);
            }
            catch { }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Loads and bind the tiles
        /// </summary>
        private void LoadTiles()
        {
            // One tile per installed product. An empty list leaves the container with no tiles.
            foreach (ProductDetail launchInfo in GlobalProperties.ListOfProducts.Where(p => p.IsAlreadyInstalles))
            {
                DRARITECLaunchTile tile = new DRARITECLaunchTile(launchInfo.Title, launchInfo.GrpName, launchInfo.GrpImg, launchInfo.Name, launchInfo.SampleImg, launchInfo.Blurb);
                Tiles.Add(tile);
            }
            // The container gets the finished list in a single assignment.
            ProductTileContainer.Tiles = Tiles;
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Launches the Exit Page
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ExitPage myExit = new ExitPage();
            this.NavigationService.Navigate(myExit);   
        }

        /// <summary>
        /// Shuts down the application when the main application 
        /// is launched
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Runs before Shutdown so the cleanup happens while the application is still running.
            FileOperations.DelteIEDll();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Minimizes the application window
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }


        #endregion
    }
}
