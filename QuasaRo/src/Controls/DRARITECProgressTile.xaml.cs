/*
 * Builds a tile that shows one product's install progress under a group card. The constructor
 * stores the group, group image and names, shows the product name and an initial status line, and
 * recolours the tile's progress bar.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using QuasaRo.MiscOps;
using QuasaRo.Check;
using QuasaRo.Global;
using QuasaRo.Containers;
using QuasaRo.Installation;

namespace QuasaRo.Controls
{
    /// <summary>
    /// Interaction logic for DRARITECProgressTile.xaml
    /// </summary>
    public partial class DRARITECProgressTile : UserControl
    {

        #region Public Variables

        public string Group { get; set; }
        public string GroupImg { get; set; }
        public string MyName { get; set; }
        public string ProgressName { get; set; }
        #endregion

        #region Events

        /// <summary>
        /// This tile is used to display the progress bar
        /// </summary>
        /// <param name="group">The group that it belongs to</param>
        public DRARITECProgressTile(String group, String grpImg, String name, String prgNm)
        {
            InitializeComponent();
            this.Group = group;
            this.GroupImg = grpImg;
            this.MyName = name;
            this.prodName.Text = this.MyName;
            this.ProgressName = prgNm;
            // The localized prefix and the product name are joined with no separator, so any
            // spacing must be inside the dictionary string.
            this.prodProgressText.Text = SafeOps.GetDictionaryValues("ProgressTileInitStatus") + name;
            // Only the first ProgressBar that is a direct child of innerGrid is recoloured, with a
            // brush parsed from the hex string.
            this.innerGrid.Children.OfType<ProgressBar>().FirstOrDefault().Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#00c02a"));
        }

        #endregion
    }
}
