/*
 * Builds one launch tile for an installed product. The constructor fills the tile's text and
 * properties and loads a tooltip preview image. Clicking Launch looks the product up in
 * GlobalProperties.ListOfProducts by MyName and starts it through LaunchOperations. The preview is
 * read from a copy in the hidden temp directory when one can be made, otherwise straight from the
 * local server's Resources folder.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

using System.Windows.Shapes;

using QuasaRo.MiscOps;
using QuasaRo.Check;
using QuasaRo.Global;
using QuasaRo.Containers;
using QuasaRo.Installation;
using QuasaRo.Operations;

namespace QuasaRo.Controls
{
    /// <summary>
    /// This class is used to create a launch item on the Installer
    /// </summary>
    public partial class DRARITECLaunchTile : UserControl
    {
        #region private variables

        #endregion

        #region Public Variables

        /// <summary>
        /// Group decides which card of DRARITECTileLaunchContainer this tile goes into, and it must
        /// equal that card's title text.
        /// </summary>
        public string Group { get; set; }
        public string GroupImg { get; set; }
        public string SampleImg { get; set; }
        public string MyName {get;set;}

        #endregion

        #region Events

        public DRARITECLaunchTile(String title, String group, String grpImg,String name, String smpImg, String blurb)
        {
            InitializeComponent();

            this.Launch.Source = (ImageSource)System.Windows.Application.Current.Resources["Play16"];
            this.Group = group;
            this.GroupImg = grpImg;
            this.SampleImg = smpImg;

            String resLoc = System.IO.Path.Combine(GlobalProperties.LocalServer, "Resources\\" + this.SampleImg);

            String resTloc = System.IO.Path.Combine(GlobalProperties.TempDirLcation, this.SampleImg);
            try
            {
                if (!Directory.Exists(GlobalProperties.TempDirLcation))
                {
                    DirectoryInfo dinfo = Directory.CreateDirectory(GlobalProperties.TempDirLcation);
                    dinfo.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }

                // File.Copy does not overwrite. If the temp copy already exists, or either
                // location can't be reached, the catch makes the tooltip read the image from the
                // server path instead.
                File.Copy(resLoc, resTloc);
            }
            catch (Exception)
            {
                resTloc = resLoc;
            }



            BitmapImage bmpimg = new BitmapImage();
            bmpimg.BeginInit();
            bmpimg.UriSource = new Uri(resTloc, UriKind.Absolute);
            bmpimg.EndInit();

            this.ToolTipImage.Source = bmpimg;

            this.ToolTipHeader.Text = blurb;

            this.MyName = name;
            this.TileText.Text = title;
            
        }

        /// <summary>
        /// This is used to launch application associated with this tile
        /// </summary>
        private void LaunchApp(object sender, RoutedEventArgs e)
        {
            // First throws if no product in ListOfProducts has a Name equal to MyName, so MyName
            // must hold the product's Name, not the displayed title.
            LaunchOperations.LaunchApplication(GlobalProperties.ListOfProducts.First(p => p.Name == this.MyName).ExeLaunchInfo);
        }

        #endregion
    }
    
}
