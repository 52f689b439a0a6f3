using QuasaRo.Global;
using System.Collections.Generic;

namespace QuasaRo
{
    /// <summary>
    /// What the older version's progress and launch pages work on: the product tiles of the run
    /// and the kind of run.
    /// </summary>
    public class ProductDetailUpdate
    {
        public List<DRARITECTileControl> ProductTiles { get; set; } = new List<DRARITECTileControl>();

        /// <summary>
        /// GlobalProperties.InstallationType, whose enum lists the same kinds in the same order.
        /// </summary>
        public InstallationType TypeOfInstall => (InstallationType)GlobalProperties.InstallationType;
    }
}
