/*
 * Groups launch tiles into one card per group, the same way the progress container does: assigning
 * Tiles creates any missing cards, then puts each tile into the card whose title matches its
 * Group. Unlike the progress container, card images always load from the web server's Resources
 * folder, with no local fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

using System.Windows.Threading;


using QuasaRo.MiscOps;
using QuasaRo.Check;
using QuasaRo.Global;
using QuasaRo.Containers;
using QuasaRo.Installation;

namespace QuasaRo.Controls
{
    /// <summary>
    /// This is a class that defines the container for the Launch Tiles.
    /// </summary>
    public partial class DRARITECTileLaunchContainer : UserControl
    {

        #region Private Variables

        private List<DRARITECTileCard> _draritecTileCards = new List<DRARITECTileCard>();
        /// <summary>
        /// Holds the group names already given a card, kept for the life of the control so repeated
        /// assignments reuse existing cards.
        /// </summary>
        private List<string> _cardList = new List<string>();

        #endregion

        #region Public Variables
        public List<DRARITECLaunchTile> Tiles
        {
            get { return this._draritecLaunchTiles; }
            set
            {
                if (value != null)
                {
                    this._draritecLaunchTiles = value;
                    // Cards must exist before tiles are added, since AddTile only searches cards
                    // already in _draritecTileCards.
                    AddCards(this._draritecLaunchTiles);
                    foreach (DRARITECLaunchTile dlt in _draritecLaunchTiles)
                    {
                        AddTile(dlt);
                    }
                }

            }
        }
        private List<DRARITECLaunchTile> _draritecLaunchTiles;
        #endregion

        #region Events

        public DRARITECTileLaunchContainer()
        {
            InitializeComponent();
            this._draritecLaunchTiles = new List<DRARITECLaunchTile>();
        }

        private void AddTile(DRARITECLaunchTile newTile)
        {
            try
            {
                // A tile whose Group matches no card title causes a null reference that the empty
                // catch swallows, so the tile is left out.
                _draritecTileCards.Where(card => card.CardTitle.Text == newTile.Group).FirstOrDefault().MainPanel.Children.Add(newTile);
            }
            catch (Exception)
            {

            }

        }

        private void AddCards(List<DRARITECLaunchTile> draritecLaunchTiles)
        {
            foreach (DRARITECLaunchTile dlt in draritecLaunchTiles)
            {
                if (!this._cardList.Contains(dlt.Group))
                {
                    this._cardList.Add(dlt.Group);
                    DRARITECTileCard draritecCard = new DRARITECTileCard();
                    draritecCard.Width = this.CardScroller.Width / 2 - 5;
                    draritecCard.CardTitle.Text = dlt.Group;
                    // BaseUrl plus "/Resources/" plus the image name must form an absolute URI, or
                    // the Uri constructor throws here.
                    Uri ur = new Uri(GlobalProperties.BaseUrl + "/Resources/" + dlt.GroupImg, UriKind.Absolute);
                    draritecCard.CardImage.Source = new BitmapImage(ur);

                    this.CardHolder.Children.Add(draritecCard);
                    this._draritecTileCards.Add(draritecCard);

                }
            }
        }

        #endregion
    }


}
