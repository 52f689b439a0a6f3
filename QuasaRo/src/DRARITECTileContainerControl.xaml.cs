/*
 * Builds one card per group in GlobalProperties.ListOfGroups, fills each card with product tiles
 * chosen by the current installation mode, and wires the card's button to run a group-wide install
 * or uninstall by clicking every tile's own button. GlobalProperties.InstallationType is read both
 * while the cards are built and again whenever a button is clicked. Tiles report back through
 * ResetTileCard, which sets the group button's visibility and raises ResetSelectionPage. In Repair
 * mode, building the cards also starts repairing every installed tile at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuasaRo.Models;
using QuasaRo.Operations;
using QuasaRo.Global;
using QuasaRo.Controls;
using QuasaRo.Enums;

namespace QuasaRo
{
    public partial class DRARITECTileContainerControl : UserControl
    {
        
        /// <summary>
        /// Uses the nested EventHandler delegate declared at the bottom of this class, not
        /// System.EventHandler.
        /// </summary>
        public event EventHandler ResetSelectionPage;
        
        public DRARITECTileContainerControl()
        {
            InitializeComponent();
            // Cards are built only here, so later changes to the global group list do not appear
            // in the control.
            AddCards(GlobalProperties.ListOfGroups);
        }

        private void AddCards(IEnumerable<GroupDetail> lstOfGroups)
        {

            foreach (var group in lstOfGroups)
            {
                
                DRARITECTileCard _tileCard = new DRARITECTileCard();
                // Half the holder width minus 5, e.g. a holder Width of 800 gives cards 395 wide.
                _tileCard.Width = ((CardHolder.Width / 2) - 5);
                _tileCard.CardTitle.Text = group.GrpName;
                // The card's Name holds the group name, and TControl_ResetTileCard and
                // InstallUnInstallAllDemos find cards by matching on it.
                _tileCard.Name = group.GrpName;
                // Repair mode never shows the group button, and neither does a group whose type is
                // None.
                if (group.GrpTypeEnum == GroupTypeEnum.None || GlobalProperties.InstallationType == InstallationTypeEnum.Repair)
                {
                    _tileCard.InstallBtn.Visibility = Visibility.Hidden;
                }
                else
                {
                    _tileCard.tbInstall.Text = group.GrpText;
                }

                // The mode is read when the button is clicked, so Repair, or any other mode, falls
                // to default and does nothing.
                _tileCard.InstallBtn.Click += (sender, e) =>
                {
                    switch (GlobalProperties.InstallationType)
                    {
                        case InstallationTypeEnum.Install:
                            InstallAllProductByGroup(sender, _tileCard, group);
                            break;
                        case InstallationTypeEnum.UnInstall:
                            UnInstallAllProductByGroup(sender, _tileCard, group);
                            break;
                        default:
                            break;
                    }
                    
                };



                // The match ignores case; if no resource matches, resaurce is null and the path
                // building below throws, which nothing in AddCards catches.
                var resaurce = (from res in GlobalProperties.CommonResaurceDetail where res.ResaurceName.ToLower() == @group.GrpImg.ToLower() select res).FirstOrDefault();

                // destPath is BaseFldr\Val\ResaurceBaseFldr\ResaurceName and resaurceURL is
                // ResaurcePath\ResaurceBaseFldr\ResaurceName; GetAnImg receives both.
                string destPath = resaurce.BaseFldr + @"\" + resaurce.Val + @"\" + resaurce.ResaurceBaseFldr + @"\" + resaurce.ResaurceName;
                string resaurceURL = resaurce.ResaurcePath + @"\" + resaurce.ResaurceBaseFldr + @"\" + resaurce.ResaurceName;
                _tileCard.CardImage.Source = WebOperations.GetAnImg(resaurceURL, destPath);
                
                // The card is added to the holder before its tiles are filled in.
                CardHolder.Children.Add(_tileCard);

                IEnumerable<ProductDetail> allProListByCategory;
                switch (GlobalProperties.InstallationType)
                {
                    case InstallationTypeEnum.Install:
                        allProListByCategory = from p in GlobalProperties.ListOfProducts where p.GrpName == @group.GrpName select p;
                        AddTilesbyCategory(allProListByCategory, _tileCard);
                        break;
                    case InstallationTypeEnum.Repair:
                        // Repair and UnInstall list only products already marked installed, while
                        // Install lists every product in the group.
                        allProListByCategory = (from p in GlobalProperties.ListOfProducts where p.GrpName == @group.GrpName && p.IsAlreadyInstalles == true select p);
                        AddTilesbyCategory(allProListByCategory, _tileCard);
                        // Runs during construction, so opening the control in Repair mode starts
                        // the repairs.
                        RepairAllInstalledProductByGroup(_tileCard, group);
                        break;
                    case InstallationTypeEnum.UnInstall:
                        // Uninstall restyles the button and widens the second grid column to 110
                        // and the button to 95.
                        _tileCard.btnImg.Style = Application.Current.Resources["UnInstallBtnStyle"] as Style;
                        _tileCard.gridCardPanel.ColumnDefinitions[1].Width = new GridLength(110);
                        _tileCard.InstallBtn.Width = 95;
                        allProListByCategory = (from p in GlobalProperties.ListOfProducts where p.GrpName == @group.GrpName && p.IsAlreadyInstalles == true select p);
                        AddTilesbyCategory(allProListByCategory, _tileCard);
                        break;
                    default:
                        break;
                }
            }
           
        }

        #region "Button Events"
        /// <summary>
        /// Unlike install, this skips the network and space checks and clicks every tile, whatever
        /// its TileType.
        /// </summary>
        private void UnInstallAllProductByGroup(object sender, DRARITECTileCard _tileCard, GroupDetail group)
        {
            (sender as Button).Visibility = Visibility.Hidden;
            OnResetSelectionPage(this, new EventArgs());
            // The type check skips the category TextBlocks mixed into MainPanel, and copying into
            // a list means the clicks run after enumeration of Children is finished.
            List<DRARITECTileControl> tileControls = new List<DRARITECTileControl>();
            foreach (UIElement element in _tileCard.MainPanel.Children)
            {
                if (element is DRARITECTileControl)
                {
                    tileControls.Add(element as DRARITECTileControl);
                }
            }
            foreach (var item in tileControls)
            {
                item.btnClick(item.btnInstall, null);
            }
        }
        private void InstallAllProductByGroup(object sender, DRARITECTileCard _tileCard, GroupDetail group)
        {
            // When offline the method returns without any message.
            if (ProductSelectionPage.IsNetConnected())
            {
                float requiredSpaceInMB = (GlobalProperties.AlreadyInstalledVer == new Version("0.0.0.0")) ? 1920 : 0;

                List<DRARITECTileControl> tileControls = new List<DRARITECTileControl>();
                foreach (UIElement element in _tileCard.MainPanel.Children)
                {
                    if (element is DRARITECTileControl)
                    {
                        tileControls.Add(element as DRARITECTileControl);
                    }
                }
                foreach (var item in tileControls.Where((t) => t.TileType != TileTypeEnum.Open))
                {
                    requiredSpaceInMB += item.TileSize;
                }
                if (!MachineOperations.CheckIfSpaceAvailable(requiredSpaceInMB))
                {
                    DRARITECMessageBox msgbx = new DRARITECMessageBox("", StringOperations.GetDictionaryValues("HDSpaceUnavailable") + " (" + requiredSpaceInMB / 1000.0F + " MBs)", MessageBoxButton.OK);
                    msgbx.ShowDialog();
                    return;
                }
                // The shared GroupDetail's type becomes None only after the space check passes; a
                // failed check leaves the group and button unchanged.
                group.GrpTypeEnum = GroupTypeEnum.None;
                (sender as Button).Visibility = Visibility.Hidden;
                OnResetSelectionPage(this, new EventArgs());
                // Open tiles are skipped here too, matching the space total above.
                foreach (var item in tileControls.Where((t) => t.TileType != TileTypeEnum.Open))
                {
                    item.btnClick(item.btnInstall, null);
                }
            }
            
        }

        /// <summary>
        /// Has no network or space check; each non-Open tile switches to its progress bar before
        /// its button is clicked.
        /// </summary>
        private void RepairAllInstalledProductByGroup(DRARITECTileCard _tileCard, GroupDetail group)
        {
            List<DRARITECTileControl> tileControls = new List<DRARITECTileControl>();
            foreach (UIElement element in _tileCard.MainPanel.Children)
            {
                if (element is DRARITECTileControl)
                {
                    tileControls.Add(element as DRARITECTileControl);
                }
            }
            foreach (var item in tileControls.Where((t) => t.TileType != TileTypeEnum.Open))
            {
                item.btnInstall.Visibility = Visibility.Hidden;
                item.progressBar.Visibility = Visibility.Visible;
                item.btnClick(item.btnInstall, null);
            }
        }


        #endregion
        
        /// <summary>
        /// Category headers appear only when more than one category is present; e.g. categories A
        /// and B give header A, A's tiles, header B, B's tiles, while a single category gives tiles
        /// with no header.
        /// </summary>
        private void AddTilesbyCategory(IEnumerable<ProductDetail> allProducts, DRARITECTileCard tileCard)
        {
            var lstProCategory = from p in allProducts group p by p.CatName;
            if (lstProCategory.Count() > 1)
            {
                foreach (var pro in lstProCategory)
                {
                    tileCard.MainPanel.Children.Add(new TextBlock { Text = pro.Key, Style = (Style)Application.Current.Resources["TextBlockCategoryStyle"] });
                    AddTile(pro, tileCard);
                }
            }
            else
            {
                AddTile(allProducts, tileCard);
            }
        }
        /// <summary>
        /// An error on one tile is logged and the loop continues, but a failed resource lookup
        /// throws outside the inner try, so the outer catch logs it and the remaining products get
        /// no tiles.
        /// </summary>
        private void AddTile(IEnumerable<ProductDetail> lstOfProduct, DRARITECTileCard tileCard)
        {
            try
            {
                string destPath;
                string resaurceURL;
                foreach (var prodDetail in lstOfProduct)
                {
                    var resaurce = (from res in GlobalProperties.CommonResaurceDetail where res.ResaurceName.ToLower() == prodDetail.SampleImg.ToLower() select res).FirstOrDefault();

                    destPath = resaurce.BaseFldr + @"\" + resaurce.Val + @"\" + resaurce.ResaurceBaseFldr + @"\" + resaurce.ResaurceName;
                    resaurceURL = resaurce.ResaurcePath + @"\" + resaurce.ResaurceBaseFldr + @"\" + resaurce.ResaurceName;

                    try
                    {
                        DRARITECTileControl tileControl = new DRARITECTileControl(prodDetail.Name, prodDetail.Title, prodDetail.IsAlreadyInstalles, prodDetail.IsOlderVer, prodDetail.Blurb, WebOperations.GetAnImg(resaurceURL, destPath), prodDetail.ThemeClrCode, prodDetail.SizeInMB);
                        // Each tile's state changes come back through TControl_ResetTileCard.
                        tileControl.ResetTileCard += new DRARITECTileControl.GroupEventHandler(TControl_ResetTileCard);
                        tileCard.MainPanel.Children.Add(tileControl);
                    }
                    catch(Exception exTile)
                    {
                        LogUpdater.UpdateLogFile("AddTile:" + prodDetail.Name + exTile.Message, "");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("AddTile:" + ex.Message, "");
            }
        }


        private void TControl_ResetTileCard(object sender, GroupEventArgs e)
        {
            // First throws if no card has the event's group name.
            Button btnInstall = (from t in CardHolder.Children.Cast<DRARITECTileCard>().Where((t) => t.Name == e.Group.GrpName) select t).First().InstallBtn;
            // Counts the group's tiles whose TileType is None.
            int notOpenCount = (from t in (ProductSelectionPage.FindVisualChildren<DRARITECTileControl>((from t in CardHolder.Children.Cast<DRARITECTileCard>().Where((t) => t.Name == e.Group.GrpName) select t).First())).Where((t) => t.TileType == TileTypeEnum.None) select t).Count();
            switch (GlobalProperties.InstallationType)
            {
                case InstallationTypeEnum.UnInstall:
                    // In UnInstall mode the group button shows again only once no None tiles
                    // remain; every other mode hides it.
                    if (notOpenCount == 0)
                    {
                        btnInstall.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnInstall.Visibility = Visibility.Hidden;
                    }
                    break;
                default:
                    btnInstall.Visibility = Visibility.Hidden;
                    break;
            }
            // Every tile reset is passed on to the page listeners.
            OnResetSelectionPage(this, new EventArgs());
        }
        public void OnResetSelectionPage(object s, EventArgs e)
        {
            // The null check skips raising the event when nothing has subscribed.
            if (ResetSelectionPage != null)
            {
                ResetSelectionPage(s, e);
            }
        }
        /// <summary>
        /// Applies the group action card by card, passing the card's button as sender so it is
        /// hidden just as on a click; each group runs its own network and space check, and Repair
        /// mode does nothing.
        /// </summary>
        public void InstallUnInstallAllDemos()
        {
            switch (GlobalProperties.InstallationType)
            {
                case InstallationTypeEnum.Install:
                    foreach (DRARITECTileCard tileCard in CardHolder.Children.Cast<DRARITECTileCard>())
                    {
                        // FirstOrDefault gives null if no group has the card's name.
                        InstallAllProductByGroup(tileCard.InstallBtn, tileCard, ((from g in GlobalProperties.ListOfGroups where g.GrpName == tileCard.Name select g).FirstOrDefault()));
                    }
                    break;
                case InstallationTypeEnum.UnInstall:
                    foreach (DRARITECTileCard tileCard in CardHolder.Children.Cast<DRARITECTileCard>())
                    {
                        UnInstallAllProductByGroup(tileCard.InstallBtn, tileCard, ((from g in GlobalProperties.ListOfGroups where g.GrpName == tileCard.Name select g).FirstOrDefault()));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Declared inside the class, this delegate hides System.EventHandler everywhere in the
        /// class.
        /// </summary>
        public delegate void EventHandler(object s, EventArgs e);
    
    }
}
