/*
 * Describes one control panel registry entry: display fields, publisher links, launch details for
 * modify and uninstall, and numeric version parts, all plain settable properties.
 */
using QuasaRo.Operations;


namespace QuasaRo.Models
{
    public class RegistryDetail
    {

        private string ctrlPnlEntry;
        private string dispName;
        private string dispVersion;
        private ExeLaunchDetail exeModifiedPath;
        private string publisher;
        private ExeLaunchDetail exeUninstallPath;
        private string urlAboutInfo;
        private string urlUpdateInfo;
        /// <summary>
        /// The version parts are ints defaulting to 0, so an unset part reads as zero rather than
        /// null.
        /// </summary>
        private int version;
        private int verMajor;
        private int verMinor;
        private int windowsInstaller;
        private string dispIcon;

        public string CtrlPnlEntry { get => ctrlPnlEntry; set => ctrlPnlEntry = value; }
        public string DispName { get => dispName; set => dispName = value; }
        public string DispVersion { get => dispVersion; set => dispVersion = value; }
        /// <summary>
        /// The modify and uninstall commands are ExeLaunchDetail objects rather than strings, and
        /// both are null until assigned.
        /// </summary>
        public ExeLaunchDetail ExeModifiedPath { get => exeModifiedPath; set => exeModifiedPath = value; }
        public string Publisher { get => publisher; set => publisher = value; }
        public ExeLaunchDetail ExeUninstallPath { get => exeUninstallPath; set => exeUninstallPath = value; }
        public string UrlAboutInfo { get => urlAboutInfo; set => urlAboutInfo = value; }
        public string UrlUpdateInfo { get => urlUpdateInfo; set => urlUpdateInfo = value; }
        public int Version { get => version; set => version = value; }
        public int VerMajor { get => verMajor; set => verMajor = value; }
        public int VerMinor { get => verMinor; set => verMinor = value; }
        public int WindowsInstaller { get => windowsInstaller; set => windowsInstaller = value; }
        public string DispIcon { get => dispIcon; set => dispIcon = value; }
    }
}
