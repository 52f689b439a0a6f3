/*
 * Holds the installer's process-wide state as static properties, most of which fill themselves on
 * first read by calling MachineOperations, XmlOperations, ManageRegistry, ManageProducts and
 * similar helpers, then keep the answer. InitializeAllProp fills the same values eagerly in a
 * fixed order, starting with the log file. Each of its assignments overwrites anything the getters
 * cached earlier. Setters let callers replace a cached value, and setting a string back to null or
 * empty makes its getter look it up again on the next read.
 */
using QuasaRo.Containers;
using QuasaRo.Enums;
using QuasaRo.Models;
using QuasaRo.Operations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace QuasaRo.Global
{
    static class GlobalProperties
    {

        private static string pkCache = "";
        /// <summary>
        /// Install is the mode until a caller assigns InstallationType.
        /// </summary>
        private static InstallationTypeEnum installationType = InstallationTypeEnum.Install;
        private static IEnumerable<ProductDetail> lstOfProduct;
        private static IEnumerable<GroupDetail> lstOfGroup;
        private static List<CommonResaurcesDetail> commonResaurcesDetail;
        private static RegistryDetail baseRegistryDetail;
        private static Version alreadyInstalledVer;
        private static ShortCutsDetail shortCutDetail;
        private static string productXmlPath;
        private static string tempDirLcation;
        private static List<FailCondition> failCondition;
        /// <summary>
        /// Only a true answer sticks here; see the IsNet35orAboveInstalled getter.
        /// </summary>
        private static bool isNet35orAboveInstalled;
        private static string myDocumentPath;
        private static string programFilePath;
        private static string commonFilePath;
        private static string c1ShortCutPath;
        private static string myProgramDataPath;
        private static string baseUrl;
        private static string localTempDirForZipFiles;
        
        public static int InstallationCnt { get; set; }

        public static int UnInstallationCnt { get; set; }

        public static string PkCache
        {
            get
            {
                // While pkCache is empty, the path is rebuilt on every read rather than stored. It
                // is MyProgramDataPath joined with the fixed Package Cache subfolder, so a
                // ProgramData of C:\ProgramData gives C:\ProgramData\Package Cache\ followed by
                // the braced folder name.
                if (string.IsNullOrEmpty(pkCache))
                    return Path.Combine(MyProgramDataPath, @"Package Cache\{44DBDCEC-1A5B-410B-8107-F3D55787504B}");
                return pkCache;

            }
        }
        /// <summary>
        /// InitializeAllProp sets this when the running exe sits in the PkCache folder; otherwise
        /// it stays false.
        /// </summary>
        public static bool IsInstalledExeRunning { get => isInstalledExeRunning; set => isInstalledExeRunning = value; }

        public static string TempDirLcation
        {
            get
            {
                // The path is looked up once and cached; assigning null or empty makes the next
                // read ask MachineOperations again.
                if (string.IsNullOrEmpty(tempDirLcation))
                    tempDirLcation = MachineOperations.GetTempDirLocation();
                return tempDirLcation;
            }
            set { tempDirLcation = value; }
        }
        public static string LocalTempDirForZipFiles
        {
            get
            {
                // The first read creates a new temporary directory and keeps its path, so later
                // reads share that one directory until a caller sets another.
                if (string.IsNullOrEmpty(localTempDirForZipFiles))
                    localTempDirForZipFiles = DirectoryOperations.CreateTempDirectory();
                return localTempDirForZipFiles;
            }
            set { localTempDirForZipFiles = value; }
        }

        public static string MyDocumentPath
        {
            get
            {
                if (string.IsNullOrEmpty(myDocumentPath))
                    myDocumentPath = MachineOperations.GetMyDocumentPath();
                return myDocumentPath;
            }
            set { myDocumentPath = value; }
        }

        public static string MyProgramDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(myProgramDataPath))
                    myProgramDataPath = MachineOperations.GetProgramDataPath();
                return myProgramDataPath;
            }
            set { myProgramDataPath = value; }
        }

        public static string ProgramFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(programFilePath))
                    programFilePath = MachineOperations.GetPgmFiles();
                return programFilePath;
            }
            set { programFilePath = value; }
        }

        public static string CommonFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(commonFilePath))
                    commonFilePath = MachineOperations.GetCommonFilesPath();
                return commonFilePath;
            }
            set { commonFilePath = value; }
        }
        public static string C1ShortCutPath
        {
            get
            {
                if (string.IsNullOrEmpty(c1ShortCutPath))
                    c1ShortCutPath = MachineOperations.GetC1ShortCutMenuPath();
                return c1ShortCutPath;
            }
            set { c1ShortCutPath = value; }
        }
        
        public static string ProductXmlPath {
            get
            {
                // The path comes from the string dictionary under the ProductsXml key the first
                // time it is read.
                if (string.IsNullOrEmpty(productXmlPath))
                    productXmlPath = StringOperations.GetDictionaryValues("ProductsXml");
                return productXmlPath;
            }
            set
            {
                productXmlPath = value;
            }
        }
        public static string LogLocation
        {
            get
            {
                if (string.IsNullOrEmpty(logLocation))
                {

                    // The log file lives under the user's documents folder, named by the
                    // LogFileName dictionary entry, so reading LogLocation also fills
                    // MyDocumentPath if it was empty.
                    logLocation = Path.Combine(MyDocumentPath, StringOperations.GetDictionaryValues("LogFileName"));
                    
                }
                return logLocation;
            }
            set
            {
                logLocation = value;
            }
        }
        /// <summary>
        /// There is no lazy lookup here: the document stays null until InitializeAllProp or another
        /// caller assigns it.
        /// </summary>
        public static XDocument ProductXml { get => productXml; set => productXml = value; }
        public static MachineTypeEnum MachineType {
            get
            {
                // Default is the not-yet-checked marker, so any other value returned by CheckIf64
                // is kept for later reads.
                if (machineType == MachineTypeEnum.Default)
                    machineType = MachineOperations.CheckIf64();
                return machineType;
            }
            set
            {
                machineType = value;
            }
        }
        public static bool IsNet35orAboveInstalled
        {
            get
            {
                // Only true is cached. While the check keeps returning false, every read calls
                // FrameWorkVersions again.
                if (!isNet35orAboveInstalled)
                    isNet35orAboveInstalled = FrameWorkVersions.IsNet35orAboveInstalled();
                return isNet35orAboveInstalled;
            }
            set { isNet35orAboveInstalled = value; }
        }
        public static int DownloadResaurceCompleteCnt { get => downloadResaurceCompleteCnt; set => downloadResaurceCompleteCnt = value; }
        
        public static List<CommonResaurcesDetail> CommonResaurceDetail {
            get
            {
                // An empty list counts as not loaded, so a catalogue with no common resources is
                // asked for again on every read.
                if (commonResaurcesDetail == null || commonResaurcesDetail.Count() == 0)
                    commonResaurcesDetail = ManageResaurces.GetAllCommonReaurcesDetail();
                return commonResaurcesDetail;
            }
            set
            {
                commonResaurcesDetail = value;
            }
        }

        public static RegistryDetail BaseRegistryDetail
        {
            get
            {
                // The detail is built from the first BaseControlPanelEntry element. FirstOrDefault
                // yields null when there is none, and that null is what GetRegistryDetail
                // receives.
                if (baseRegistryDetail == null)
                    baseRegistryDetail = ManageRegistry.GetRegistryDetail(XmlOperations.GetAllElementByName("BaseControlPanelEntry").FirstOrDefault(), true);
                return baseRegistryDetail;
            }
            set
            {
                baseRegistryDetail = value;
            }
        }
        
        public static Version AlreadyInstalledVer
        {
            
            get
            {

                if(alreadyInstalledVer == null)
                   alreadyInstalledVer = ManageRegistry.GetProductOlderVersion(BaseRegistryDetail, false);
                return alreadyInstalledVer;
            }
            set
            {
                alreadyInstalledVer = value;
            }
        }
        public static IEnumerable<ProductDetail> ListOfProducts
        {
            get
            {
                // Null means not loaded, so a caller can set this back to null to force a reload
                // from ManageProducts.
                if (lstOfProduct == null)
                    lstOfProduct = ManageProducts.GetAllProducts();
                return lstOfProduct;
            }
            set
            {
                lstOfProduct = value;
            }
        }

        /// <summary>
        /// A new type drops the group list, which is then made again for that type.
        /// </summary>
        public static InstallationTypeEnum InstallationType { get => installationType; set { installationType = value; lstOfGroup = null; } }

        public static IEnumerable<GroupDetail> ListOfGroups
        {
            get
            {
                // The groups are rebuilt from ManageProducts.GetTileGroups whenever the field is
                // null, which includes after every InstallationType change.
                if (lstOfGroup == null)
                    lstOfGroup = ManageProducts.GetTileGroups();
                return lstOfGroup;
            }
            set
            {
                lstOfGroup = value;
            }
        }

        public static string BaseUrl { get {
                // The URL is read from the string dictionary under the BaseUrl key on first use.
                if (string.IsNullOrEmpty(baseUrl))
                    baseUrl = StringOperations.GetDictionaryValues("BaseUrl");
                return baseUrl;
                } set => baseUrl = value; }
        public static string ProductName => productName;

      

        /// <summary>
        /// This always returns the one list created when the class is initialized, so callers add
        /// to it and read from it directly.
        /// </summary>
        public static List<string> ListOfDownloadedResaurces => lstOfDownloadedResaurces;
        public static ShortCutsDetail ShortCutDetail
        {
            get
            {
                // The detail is loaded from ManageShortCuts on first read and kept until a caller
                // replaces it.
                if (shortCutDetail == null)
                    shortCutDetail = ManageShortCuts.GetShortCutDetail();
                return shortCutDetail;
            }
            set
            {
                shortCutDetail = value;
            }
        }
        public static bool IsBaseRegistryEntryAdded { get; set; }
        /// <summary>
        /// These flags can only be set from inside this assembly; HiddenProdList has no lazy lookup
        /// and stays null until assigned.
        /// </summary>
        public static bool IsResaucesDownloaded { get; internal set; }
        public static bool IsResaucesDeleted { get; internal set; }
        public static List<ProductDetail> HiddenProdList { get; internal set; }

        /// <summary>
        /// The local copy of the product server beside the installed copy: the catalogue and, in
        /// Resources, its shared files, which the older version's pages read when the server
        /// can't be reached. FileOperations.SetupLocalResource fills it.
        /// </summary>
        public static string LocalServer => PkCache;

        /// <summary>
        /// The older version's progress page: a messenger for each product of the run, the steps
        /// done, whether a modify run is installing, the total size in the base entry and whether
        /// 7-Zip shows its window.
        /// </summary>
        internal static List<InstallationMessenger> Messenger { get; } = new List<InstallationMessenger>();
        public static int CurrentStep { get; set; }
        public static bool ModifyInstall { get; set; }
        public static long TotalMBS { get; set; }
        public static bool DisplayUnzipping { get; set; }

        /// <summary>
        /// Shows msg as the product's next step on the older version's progress page; done marks
        /// the product finished.
        /// </summary>
        public static void UpdateMessenger(ProductContainers product, string msg, bool done = false)
        {
            // Messengers are matched on product name, so every messenger sharing product.PrdName
            // is updated, and none changes when no name matches. Each call adds one step: three
            // calls move a messenger from step n to n + 3.
            foreach (InstallationMessenger messenger in Messenger.Where(m => m.PName == product.PrdName))
            {
                messenger.Message = msg;
                messenger.Done = done;
                messenger.InstallationStep++;
            }
        }

        /// <summary>
        /// Static field initializers run before the class is first used, so these defaults are in
        /// place even though they are declared below the properties that read them.
        /// </summary>
        private static XDocument productXml= null;
        private static MachineTypeEnum machineType = MachineTypeEnum.Default;
        private static string logLocation = "";
        private static int downloadResaurceCompleteCnt = 0;
        private static string productName = "";
        private static List<string> lstOfDownloadedResaurces = new List<string>();
        private static bool isInstalledExeRunning = false;

        /// <summary>
        /// Fills every cached value eagerly, one helper call per property, after opening the log.
        /// </summary>
        public static void InitializeAllProp()
        {
            try
            {
                // The log comes first because LogLocation resolves MyDocumentPath and the catch
                // below writes to this file.
                LogUpdater.CreateLogFile(LogLocation, true);
                var currDir = DirectoryOperations.GetExePath();
                // The exe path is cut back to its folder at the last backslash. A path with no
                // backslash makes Substring throw, which the catch logs and which ends
                // initialization.
                currDir = currDir.Substring(0, currDir.LastIndexOf(@"\"));
                // Trimmed, lower-case comparison keeps case or padding differences from hiding
                // that the exe runs from the package cache folder; reading PkCache here already
                // fills MyProgramDataPath through its getter.
                if(PkCache.Trim().ToLower() == currDir.Trim().ToLower())
                {
                    IsInstalledExeRunning = true;
                }
                ProductXml = XmlOperations.GetProductXml();
                // Each assignment below calls its helper directly, so values the getters cached
                // before this method ran are replaced by fresh ones.
                TempDirLcation = MachineOperations.GetTempDirLocation();
                MyDocumentPath = MachineOperations.GetMyDocumentPath();
                MyProgramDataPath = MachineOperations.GetProgramDataPath();
                ProgramFilePath = MachineOperations.GetPgmFiles();
                CommonFilePath = MachineOperations.GetCommonFilesPath();
                C1ShortCutPath = MachineOperations.GetC1ShortCutMenuPath();
                MachineType = MachineOperations.CheckIf64();
                IsNet35orAboveInstalled = FrameWorkVersions.IsNet35orAboveInstalled();
                CommonResaurceDetail = ManageResaurces.GetAllCommonReaurcesDetail();
                ManageResaurces.CheckAllResaurces();
                BaseRegistryDetail = ManageRegistry.GetRegistryDetail(XmlOperations.GetAllElementByName("BaseControlPanelEntry").FirstOrDefault(), true);
                // This step must follow BaseRegistryDetail, whose freshly assigned value it is
                // passed.
                AlreadyInstalledVer = ManageRegistry.GetProductOlderVersion(BaseRegistryDetail, false);
                ListOfProducts = ManageProducts.GetAllProducts();
                ListOfGroups = ManageProducts.GetTileGroups();
                // A new temporary directory is created each time this method runs, replacing any
                // path the getter had cached.
                LocalTempDirForZipFiles = DirectoryOperations.CreateTempDirectory();
                ShortCutDetail = ManageShortCuts.GetShortCutDetail();
            }
            catch(Exception ex)
            {
                // Any exception stops the sequence at the failing step and leaves the remaining
                // properties to their lazy getters. Only the message, without a stack trace,
                // reaches the log.
                LogUpdater.UpdateLogFile("InitializeAllProp:" + ex.Message, "");
            }


        }
    }
}
