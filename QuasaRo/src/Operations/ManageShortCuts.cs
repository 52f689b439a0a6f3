/*
 * Reads the shortcut settings from the XML, creates or deletes a .lnk file through the Windows
 * Script Host COM object, and writes or removes an embedded icon at
 * GlobalProperties.BaseRegistryDetail.DispIcon. CreateShortCut turns ShortCutsDetail into a target
 * path BaseFldr\Dir\Val and a folder BaseLoc\LocDir and passes them to CreateShortcut.
 * DeleteShortCut rebuilds the same folder and LongName.lnk name, so both depend on the same
 * detail.
 */
using System;
using System.Linq;
using QuasaRo.Models;
using System.Xml.Linq;
using QuasaRo.Global;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace QuasaRo.Operations
{
    public class ManageShortCuts
    {
        public static ShortCutsDetail GetShortCutDetail()
        {
            // Only the first ShortCut element and its first arg child are used; the bases and
            // LocDir pass through GetDecodedBase, while Dir and the target value do not.
            XElement shrtCutElement = XmlOperations.GetAllElementByName("ShortCut").FirstOrDefault();
            XElement args = XmlOperations.GetChildElementsByName(shrtCutElement, "arg").FirstOrDefault();

            return new ShortCutsDetail()
            {
                LongName = XmlOperations.GetAnAttrValue(shrtCutElement, "LongName"),
                BaseFldr = MachineOperations.GetDecodedBase(XmlOperations.GetAttributeValueFromFirstChild(shrtCutElement, "Target", "base")),
                Dir = XmlOperations.GetAttributeValueFromFirstChild(shrtCutElement, "Target", "dir"),
                Val = XmlOperations.GetXElementValue(XmlOperations.GetChildElementsByName(shrtCutElement, "Target").FirstOrDefault()),
                BaseLoc = MachineOperations.GetDecodedBase(XmlOperations.GetAttributeValueFromFirstChild(shrtCutElement, "Location", "base")),
                LocDir = MachineOperations.GetDecodedBase(XmlOperations.GetAttributeValueFromFirstChild(shrtCutElement, "Location", "dir")),
                Arguments = XmlOperations.GetXElementValue(args)

            };
        }

        public static void CreateShortCut(ShortCutsDetail shortcut)
        {
            string shortCutName = shortcut.LongName;
            string args = "";
            var targetPath = Path.Combine(shortcut.BaseFldr, shortcut.Dir);
            // Spaces are stripped only from the target file name, e.g. "My App.exe" becomes
            // "MyApp.exe"; the folder parts keep theirs.
            targetPath = Path.Combine(targetPath, shortcut.Val.Replace(" ", ""));
            var shortCutPath = shortcut.BaseLoc;
            shortCutPath = Path.Combine(shortCutPath, shortcut.LocDir);
            if (!string.IsNullOrEmpty(shortcut.Arguments))
            {
                // Arguments get a leading space, so "-x" is passed as " -x"; empty arguments leave
                // args empty and no Arguments property is set.
                args = " " + shortcut.Arguments;
            }

            CreateShortcut(shortCutName, shortCutPath, targetPath, args);
        }

        public static void CreateShortcut(string shortcutName, string shortcutPath, string targetFileLocation, string args)
        {
            DirectoryOperations.CreateFolder(shortcutPath, false);

            // An existing shortcut is deleted first; a failed delete is only logged and creation
            // goes on.
            if (FileOperations.IsFileAvailable(Path.Combine(shortcutPath, shortcutName + ".lnk")))
            {
                try
                {
                    FileOperations.DeleteFile(Path.Combine(shortcutPath, shortcutName + ".lnk"));
                }
                catch (Exception ex)
                {
                    LogUpdater.UpdateLogFile("CreateShortcut:" + ex.Message, "");
                }
            }
            //create the dll type for the shortcut default on the system
            Type t = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")); //Windows Script Host Shell Object
            object shell = Activator.CreateInstance(t);
            try
            {
                //create the shortcut and assign a path
                var lnk = t.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { Path.Combine(shortcutPath, shortcutName + ".lnk") });
                try
                {
                    //set the target of the shortcut
                    t.InvokeMember("TargetPath", BindingFlags.SetProperty, null, lnk, new object[] { targetFileLocation });
                    if (!string.IsNullOrEmpty(args))
                    {
                        t.InvokeMember("Arguments", BindingFlags.SetProperty, null, lnk, new object[] { args });
                    }
                    //save it
                    t.InvokeMember("Save", BindingFlags.InvokeMethod, null, lnk, null);
                }
                catch (Exception ex)
                {
                    LogUpdater.UpdateLogFile("CreateShortcut:" + ex.Message, "");
                    throw ex;
                }
                finally
                {
                    // The inner finally releases the shortcut object and the outer one the shell,
                    // so both COM references are freed even when Save throws.
                    Marshal.FinalReleaseComObject(lnk);
                }
            }
            finally
            {
                Marshal.FinalReleaseComObject(shell);
            }
        }
        public static void DeleteShortCut(ShortCutsDetail shortcut)
        {
            // The path built here matches the one CreateShortCut uses, so a shortcut made by it is
            // found; delete failures are logged, not rethrown.
            string shortCutName = shortcut.LongName + ".lnk";
            var shortCutPath = shortcut.BaseLoc;
            shortCutPath = Path.Combine(shortCutPath, shortcut.LocDir);
            shortCutPath = Path.Combine(shortCutPath, shortCutName);
            try
            {
                FileOperations.DeleteFile(shortCutPath);
                DirectoryOperations.DeleteFoldersWithParent(new FileInfo(shortCutPath).Directory.FullName);
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("DeleteShortCut:" + ex.Message, "");
            }
        }

        internal static void SaveUniversalIcon()
        {
            try
            {
                // The icon's folder is created first, because FileStream does not create missing
                // directories.
                DirectoryOperations.CreateFolder(System.IO.Path.GetDirectoryName(GlobalProperties.BaseRegistryDetail.DispIcon), false);

                // FileMode.CreateNew throws when the icon already exists, and the empty catch
                // swallows that, so an existing icon is left as is; a missing resource stream is
                // swallowed the same way.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("QuasaRo.Resource.FennoNia.ico"))
                using (FileStream fileStream = new FileStream(GlobalProperties.BaseRegistryDetail.DispIcon, FileMode.CreateNew))
                {
                    for (int i = 0; i < stream.Length; i++)
                        fileStream.WriteByte((byte)stream.ReadByte());
                }
            }
            catch { }
        }

        internal static void RemoveUniversalIcon()
        {
            try
            {
                // The whole folder holding DispIcon is deleted, not only the icon, and any error
                // is ignored.
                DirectoryOperations.DeleteFolderRecursive(System.IO.Path.GetDirectoryName(GlobalProperties.BaseRegistryDetail.DispIcon), true);
            }
            catch { }
        }
    }
}
