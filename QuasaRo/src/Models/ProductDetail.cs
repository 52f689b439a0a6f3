/*
 * Holds one installable product's catalogue data and run state as plain get-set properties with no
 * checks, so any value, null included, is stored as given. GlobalProperties.ListOfProducts keeps
 * the loaded set of these.
 */
using QuasaRo.Enums;

namespace QuasaRo.Models
{
    public class ProductDetail
    {
        private string name;
        private string title;
        private string dispName;
        private string grpName;
        private string grpImg;
        private string sampleImg;
        private string version;
        private string ctrlPnlEntry;
        private string prodName;
        private string themeClrCode;
        private string dispVersion;
        /// <summary>
        /// The size is a float, so fractional megabyte sizes such as 12.5 are kept as they are.
        /// </summary>
        private float sizeInMB;
        private string progressPnl;
        private string blurb;
        /// <summary>
        /// The nested details for deletable folders, exe launch and extraction are separate
        /// objects, each null until assigned.
        /// </summary>
        private DetetableDirDetail detetableDirDetail;
        private ExeLaunchDetail exeLaunchDetail;
        private ExtractionDetail extractionDetail;
        private RegistryDetail registryDetail;
        /// <summary>
        /// The run-state flags start false, as bool fields do, until the loading or install code
        /// sets them.
        /// </summary>
        private bool isAlreadyInstalled;
        private bool isOlderVer;
        private TileTypeEnum tileType;
        private bool isDownloaded;
        private bool isUnInstall;
        private bool isHide;
        private string catName;
        /// <summary>
        /// Name, DispName, ProdName and Title are independent strings; nothing here keeps them in
        /// step.
        /// </summary>
        public string Name { get => name; set => name = value; }
        public string Title { get => title; set => title = value; }
        public string DispName { get => dispName; set => dispName = value; }
        public string GrpName { get => grpName; set => grpName = value; }
        public string CatName { get => catName; set => catName = value; }
        public string GrpImg { get => grpImg; set => grpImg = value; }
        public string SampleImg { get => sampleImg; set => sampleImg = value; }
        public string Version { get => version; set => version = value; }
        public string CtrlPnlEntry { get => ctrlPnlEntry; set => ctrlPnlEntry = value; }
        public string ProdName { get => prodName; set => prodName = value; }
        public string ThemeClrCode { get => themeClrCode; set => themeClrCode = value; }
        public string DispVersion { get => dispVersion; set => dispVersion = value; }
        public float SizeInMB { get => sizeInMB; set => sizeInMB = value; }
        public string Blurb { get => blurb; set => blurb = value; }
        public string ProgressPnl { get => progressPnl; set => progressPnl = value; }
        public DetetableDirDetail DetetableDirsDetail { get => detetableDirDetail; set => detetableDirDetail = value; }
        public ExeLaunchDetail ExeLaunchInfo { get => exeLaunchDetail; set => exeLaunchDetail = value; }
        public ExtractionDetail ExtractionInfo { get => extractionDetail; set => extractionDetail = value; }
        public bool IsAlreadyInstalles { get => isAlreadyInstalled; set => isAlreadyInstalled = value; }
        public bool IsOlderVer { get => isOlderVer; set => isOlderVer = value; }
        public bool IsDownloaded { get => isDownloaded; set => isDownloaded = value; }
        public bool IsUnInstall { get => isUnInstall; set => isUnInstall = value; }
        public bool IsHide { get => isHide; set => isHide = value; }
    }
}
