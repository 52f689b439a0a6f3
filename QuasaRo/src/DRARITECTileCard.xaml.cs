using System.Windows.Controls;

namespace QuasaRo.Controls
{
    /// <summary>
    /// A group's card: its title, image and group button above its products' tiles and category
    /// headers, which DRARITECTileContainerControl adds to MainPanel.
    /// </summary>
    public partial class DRARITECTileCard : UserControl
    {
        public DRARITECTileCard()
        {
            InitializeComponent();
        }
    }
}
