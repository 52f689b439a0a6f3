using Microsoft.Win32;
using QuasaRo.Containers;
using QuasaRo.Global;
using QuasaRo.MiscOps;
using QuasaRo.Models;
using System;
using System.Linq;
using System.Xml.Linq;

namespace QuasaRo.Operations
{
    /// <summary>
    /// The Control Panel entries, under the machine's Windows uninstall key: one for the installer
    /// itself (the base entry) and one for each installed product.
    /// </summary>
    public class ManageRegistry
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// The entry that the catalogue describes. The base entry is read from the Key children of
        /// BaseControlPanelEntry; a product's entry takes its name, title and version from the
        /// Product and the rest from the base entry, since the installer modifies and removes it.
        /// </summary>
        public static RegistryDetail GetRegistryDetail(XElement element, bool isBase)
        {
            XElement baseEntry = isBase ? element : XmlOperations.GetAllElementByName("BaseControlPanelEntry").FirstOrDefault();
            return new RegistryDetail()
            {
                CtrlPnlEntry = XmlOperations.GetAnAttrValue(element, isBase ? "name" : "ControlPanelEntry"),
                DispName = isBase ? GetKeyValue(baseEntry, "DisplayName") : XmlOperations.GetAnAttrValue(element, "displnm"),
                DispVersion = isBase ? GetKeyValue(baseEntry, "DisplayVersion") : XmlOperations.GetAnAttrValue(element, "version"),
                Publisher = GetKeyValue(baseEntry, "Publisher"),
                DispIcon = GetKeyPath(baseEntry, "DisplayIcon"),
                ExeModifiedPath = GetKeyLaunchDetail(baseEntry, "ModifyPath"),
                ExeUninstallPath = GetKeyLaunchDetail(baseEntry, "UninstallString"),
                UrlAboutInfo = GetKeyValue(baseEntry, "URLInfoAbout"),
                UrlUpdateInfo = GetKeyValue(baseEntry, "URLUpdateInfo"),
                Version = Convert.ToInt32(GetKeyValue(baseEntry, "Version")),
                VerMajor = Convert.ToInt32(GetKeyValue(baseEntry, "VersionMajor")),
                VerMinor = Convert.ToInt32(GetKeyValue(baseEntry, "VersionMinor")),
                WindowsInstaller = Convert.ToInt32(GetKeyValue(baseEntry, "WindowsInstaller"))
            };
        }

        private static XElement GetKey(XElement entry, string name)
        {
            return XmlOperations.GetChildElementsByName(entry, "Key").FirstOrDefault(k => XmlOperations.GetAnAttrValue(k, "name") == name);
        }

        private static string GetKeyValue(XElement entry, string name)
        {
            return XmlOperations.GetAnAttrValue(GetKey(entry, name), "value");
        }

        private static ExeLaunchDetail GetKeyLaunchDetail(XElement entry, string name)
        {
            return new ExeLaunchDetail()
            {
                BaseFolder = MachineOperations.GetDecodedBase(XmlOperations.GetAnAttrValue(GetKey(entry, name), "base")),
                ExePath = GetKeyValue(entry, name)
            };
        }

        private static string GetKeyPath(XElement entry, string name)
        {
            ExeLaunchDetail path = GetKeyLaunchDetail(entry, name);
            return path.BaseFolder + "\\" + path.ExePath;
        }

        /// <summary>
        /// The version installed under the entry, 0.0.0.0 when there is none. isProduct tells a
        /// product's entry from the base entry; both are read the same way.
        /// </summary>
        public static Version GetProductOlderVersion(RegistryDetail registryDetail, bool isProduct)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + registryDetail.CtrlPnlEntry, false))
            {
                object version = key?.GetValue("DisplayVersion");
                return version == null ? new Version("0.0.0.0") : new Version(version.ToString());
            }
        }

        /// <summary>
        /// Writes the entry, replacing the values of an older one.
        /// </summary>
        public static void AddRegistryEntry(RegistryDetail registryDetail)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey + registryDetail.CtrlPnlEntry))
            {
                key.SetValue("DisplayName", registryDetail.DispName);
                key.SetValue("DisplayVersion", registryDetail.DispVersion);
                key.SetValue("Publisher", registryDetail.Publisher);
                key.SetValue("DisplayIcon", registryDetail.DispIcon);
                key.SetValue("ModifyPath", "\"" + registryDetail.ExeModifiedPath.BaseFolder + "\\" + registryDetail.ExeModifiedPath.ExePath + "\"");
                key.SetValue("UninstallString", "\"" + registryDetail.ExeUninstallPath.BaseFolder + "\\" + registryDetail.ExeUninstallPath.ExePath + "\"");
                key.SetValue("URLInfoAbout", registryDetail.UrlAboutInfo);
                key.SetValue("URLUpdateInfo", registryDetail.UrlUpdateInfo);
                key.SetValue("Version", registryDetail.Version, RegistryValueKind.DWord);
                key.SetValue("VersionMajor", registryDetail.VerMajor, RegistryValueKind.DWord);
                key.SetValue("VersionMinor", registryDetail.VerMinor, RegistryValueKind.DWord);
                key.SetValue("WindowsInstaller", registryDetail.WindowsInstaller, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// An entry that is not there is ignored.
        /// </summary>
        public static void RemoveRegistryEntry(RegistryDetail registryDetail)
        {
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + registryDetail.CtrlPnlEntry, false);
        }

        /// <summary>
        /// The size that the base entry shows in Programs and Features, 0 when it shows none. It is
        /// kept in GlobalProperties.TotalMBS, which UpdateControlPanelEntry writes back.
        /// </summary>
        public static long GetControlMBS()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + GlobalProperties.BaseRegistryDetail.CtrlPnlEntry, false))
            {
                return GlobalProperties.TotalMBS = Convert.ToInt64(key?.GetValue("EstimatedSize") ?? 0);
            }
        }

        public static void UpdateControlPanelEntry()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey + GlobalProperties.BaseRegistryDetail.CtrlPnlEntry))
            {
                key.SetValue("EstimatedSize", (int)GlobalProperties.TotalMBS, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// The product's own key, SOFTWARE\Publisher\name of its entry, with its name and version.
        /// </summary>
        public static void CreateProductRegistry(ProductContainers product)
        {
            RegistryDetail registryDetail = GetRegistryDetail(XmlOps.GetProductNode(product.PrdName), false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\" + registryDetail.Publisher + "\\" + registryDetail.CtrlPnlEntry))
            {
                key.SetValue("DisplayName", registryDetail.DispName);
                key.SetValue("Version", registryDetail.DispVersion);
            }
        }

        /// <summary>
        /// A key that is not there is ignored.
        /// </summary>
        public static void RemoveProductRegistry(ProductContainers product)
        {
            RegistryDetail registryDetail = GetRegistryDetail(XmlOps.GetProductNode(product.PrdName), false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\" + registryDetail.Publisher + "\\" + registryDetail.CtrlPnlEntry, false);
        }
    }
}
