/*
 * Groups install-progress tiles into one card per group. Assigning Tiles first makes a card for
 * each group name not seen before, then adds each tile to the panel of the card whose title equals
 * the tile's Group. Card images come from the web server when its product list answers, otherwise
 * from the local server's Resources folder. Cards and the list of used group names persist across
 * assignments, so a later assignment reuses existing cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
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
    /// Interaction logic for DRARITECProgressTileContainer.xaml
    /// </summary>
    public partial class DRARITECProgressTileContainer : UserControl
    {
        #region private Variables

        /// <summary>
        /// Holds the group names that already have a card. It is checked before a card is made, so
        /// each group gets only one card.
        /// </summary>
        private List<String> _cardList = new List<String>();
        private List<DRARITECTileCard> _draritecTileCards = new List<DRARITECTileCard>();

        #endregion

        #region Public Variables

        public List<DRARITECProgressTile> Tiles
        {
            get { return this._draritecProgressTiles; }
            set
            {
                // A null assignment is ignored and leaves the current tiles and cards in place.
                if (value != null)
                {
                    this._draritecProgressTiles = value;
                    AddCards(this._draritecProgressTiles);
                    foreach (DRARITECProgressTile dpt in _draritecProgressTiles)
                    {
                        this.AddTile(dpt);
                    }
                }

            }
        }
        private List<DRARITECProgressTile> _draritecProgressTiles;

        #endregion

        #region Events

        public DRARITECProgressTileContainer()
        {
            InitializeComponent();
            this._draritecProgressTiles = new List<DRARITECProgressTile>();
        }

        private void AddTile(DRARITECProgressTile newTile)
        {
            try
            {
                // If no card has this group as its title, FirstOrDefault yields null. The
                // resulting exception is swallowed and the tile is simply not shown.
                _draritecTileCards.Where(card => card.CardTitle.Text == newTile.Group).FirstOrDefault().MainPanel.Children.Add(newTile);
            }
            catch (Exception)
            { 
                
            }

        }

        private void AddCards(List<DRARITECProgressTile> draritecProgressTiles)
        {
            foreach (DRARITECProgressTile dpt in draritecProgressTiles)
            {
                if (!this._cardList.Contains(dpt.Group))
                {
                    this._cardList.Add(dpt.Group);
                    DRARITECTileCard draritecCard = new DRARITECTileCard();
                    // Each card is half the scroller's width less 5, so a CardScroller of width
                    // 600 gives cards 295 wide.
                    draritecCard.Width = this.CardScroller.Width / 2 - 5;
                    draritecCard.CardTitle.Text = dpt.Group;
                    // The reachability check runs once for each new card, against the product list
                    // URL rather than the image itself.
                    if (WebOperations.IsHostnameAlive(GlobalProperties.BaseUrl + "/Products.xml"))
                    {
                        Uri ur = new Uri(GlobalProperties.BaseUrl + "/Resources/" + dpt.GroupImg, UriKind.Absolute);

                        draritecCard.CardImage.Source = new BitmapImage(ur);
                    }
                    else
                    {
                        //If internet is not reachable, check for the file locally.
                        BitmapImage bmpimg = new BitmapImage();
                        bmpimg.BeginInit();
                        String loc = System.IO.Path.Combine(GlobalProperties.LocalServer, "Resources");
                        bmpimg.UriSource = new Uri(System.IO.Path.Combine(loc, dpt.GroupImg));
                        bmpimg.EndInit();
                        draritecCard.CardImage.Source = bmpimg;
                    }
                    
                    this.CardHolder.Children.Add(draritecCard);
                    this._draritecTileCards.Add(draritecCard);

                }
            }
        }

        #endregion
    }
}
