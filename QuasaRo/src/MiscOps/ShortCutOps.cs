/*
 * Creates and deletes Windows .lnk shortcuts described by the product XML. CreateShortCuts walks a
 * product's ShortCut elements, filters them by condition and passes each to CreateOneShortCut.
 * That method turns the base tokens of target, location, working directory, arguments and icon
 * into paths, then calls CreateShortcut, which writes the file through a late-bound COM object.
 * CreateGlobalShortCuts and DeleteGlobalShortCuts act on the Common/ShortCuts section; the delete
 * method recomputes each shortcut's location to remove it. Progress goes through the shared status
 * dictionary, a LogContainer and GlobalProperties.CurrentStep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using QuasaRo.Check;
using QuasaRo.Containers;
using QuasaRo.Global;
using QuasaRo.Operations;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace QuasaRo.MiscOps
{
    public static class ShortCutOps
    {
        /// <summary>
        /// The status entry is added only once per product name, so repeated calls don't fail on a
        /// duplicate key. shrtc is marked done and CurrentStep is incremented only after every
        /// shortcut is written; an exception propagates before either happens. Every path that
        /// returns gives true.
        /// </summary>
        public static bool CreateShortCuts(ProductContainers prdct, string iconpath, ref Dictionary<string, string> updatestatus)
        {
            GlobalProperties.UpdateMessenger(prdct, SafeOps.GetDictionaryValues("umCreatingShortcuts"), false);
            VSVersions vsvers = new VSVersions();


            if (!updatestatus.ContainsKey("Sht" + prdct.PrdName))
            {
                updatestatus.Add("Sht" + prdct.PrdName, string.Format(SafeOps.GetDictionaryValues("usCreatingShortcutsFor"), prdct.PrdName));
            }
            LogContainer shrtc = new LogContainer() { Done = false, name = "Sht" + prdct.PrdName, updatestatus = updatestatus };
            LogUpdater.Update(shrtc);
            InstallationMessages.InstallationCurrentMessage = string.Format(SafeOps.GetDictionaryValues("iCCreatingShortcutsFor"), prdct.PrdName);




            foreach (XElement shtct in XmlOps.GetProductNode(prdct.PrdName).Descendants("ShortCut"))
            {
                // Only a ShortCut with exactly one Condition element is gated by that element;
                // with none or several, it goes straight to CreateOneShortCut. The highest version
                // from VSVersions is passed on for VSVersion arguments.
                if (shtct.Descendants("Condition") != null && shtct.Descendants("Condition").Count() == 1)
                {
                    if (CheckConditions.Check(shtct.Descendants("Condition").FirstOrDefault().Value))
                    {
                        CreateOneShortCut(shtct, iconpath, vsvers.HghstVSVersion);
                    }
                }
                else
                {
                    CreateOneShortCut(shtct, iconpath, vsvers.HghstVSVersion);
                }
            }



            shrtc.Done = true;
            GlobalProperties.CurrentStep++;
            return true;
        }
        private static void CreateOneShortCut(XElement shtct, string iconpath, string vsver)
        {
            bool condition = true;
            // XML element names are case-sensitive, so this lowercase "condition" check is
            // separate from the "Condition" check in CreateShortCuts. When several match, the
            // first one's value decides.
            if (shtct.Descendants("condition") != null && shtct.Descendants("condition").Count() > 0)
            {
                condition = CheckConditions.Check(shtct.Descendants("condition").FirstOrDefault().Value);
            }
            if (condition == true)
            {
                string icon = "";
                string shname = shtct.Attribute("LongName").Value;
                XElement target = shtct.Descendants("Target").FirstOrDefault();
                string workingdir = "";
                string arguments = "";
                // Each base token maps to a known folder, and an unknown token maps to "", which
                // leaves dir as a relative path. For example, base "PgmFls", dir "App\Bin" and
                // value "demo.exe" give "<program files>\App\Bin\demo.exe".
                string targetpath = Path.Combine(target.Attribute("base").Value == "ComnFls" ? Misc.GetCommonFilesPath() :
                    target.Attribute("base").Value == "PgmFls" ? Misc.GetPgmFiles() :
                    target.Attribute("base").Value == "MyDocuments" ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) :
                    target.Attribute("base").Value == "Help20" ? Misc.GetHelpViewer20Path() :
                    target.Attribute("base").Value == "PgmDt" ? Misc.GetProgramDataPath() :
                    target.Attribute("base").Value == "C1ShortCutsMenu" ? Misc.GetC1ShortCutMenuPath() : "", target.Attribute("dir").Value);
                targetpath = Path.Combine(targetpath, target.Value);

                XElement location = shtct.Descendants("Location").FirstOrDefault();
                string c1ShortCuts = Misc.GetC1ShortCutMenuPath();
                // Only the shortcut-menu and desktop bases are recognised here. Location is
                // required, like Target above, because their attributes are read without null
                // checks.
                string shtlocation = (location.Attribute("base").Value == "C1ShortCutsMenu" ? c1ShortCuts :
                    location.Attribute("base").Value == "DeskTop" ? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) : "");
                shtlocation = Path.Combine(shtlocation, location.Attribute("dir").Value);


                if (shtct.Descendants("WorkingDirectory").Any())
                {
                    XElement wrkingdir = shtct.Descendants("WorkingDirectory").FirstOrDefault();
                    workingdir = Path.Combine(wrkingdir.Attribute("base").Value == "MyDocuments" ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) :
                    wrkingdir.Attribute("base").Value == "PgmFls" ? Misc.GetPgmFiles() : ""
                    , wrkingdir.Attribute("dir").Value);
                }
                if (shtct.Descendants("arg").Any())
                {
                    string args = "";
                    // Every arg adds a leading space, and typed args add a second space plus
                    // quotes, so one PathCombine arg yields '  "C:\...\file"' and the final string
                    // starts with spaces. A VSVersion arg is dropped when vsver is empty, and an
                    // unrecognised type adds only the space.
                    foreach (XElement item in shtct.Descendants("arg"))
                    {
                        args += " ";
                        if (item.Attribute("type") == null)
                        {
                            args += item.Value;
                        }
                        else
                        {
                            if (item.Attribute("type").Value == "PathCombine")
                            {
                                string argd = Path.Combine(item.Attribute("base").Value == "MyDocuments" ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) :
                                     "", item.Attribute("dir").Value);
                                argd = Path.Combine(argd, item.Value);

                                args += " \"" + argd + "\"";
                            }
                            if (item.Attribute("type").Value == "none")
                            {
                                args += " \"" + item.Value + "\"";
                            }
                            if (item.Attribute("type").Value == "VSVersion" && string.IsNullOrEmpty(vsver) == false)
                            {
                                args += " \"" + vsver + "\"";
                            }
                        }
                    }
                    arguments = args;
                }
                if (shtct.Descendants("icon").Any())
                {
                    icon = shtct.Descendants("icon").FirstOrDefault().Value;
                    // Path.Combine returns icon unchanged when it is already rooted, so an
                    // absolute icon path ignores iconpath.
                    icon = Path.Combine(iconpath, icon);
                }

                CreateShortcut(shname, shtlocation, targetpath, arguments, workingdir, icon);
            }
        }


        /// <summary>
        /// Deletes any existing .lnk first, ignoring failures. It then creates a COM object from
        /// the CLSID and drives it by late binding: CreateShortcut returns a shortcut object whose
        /// properties are set before Save writes the file.
        /// </summary>
        public static void CreateShortcut(string shortcutName, string shortcutPath, string targetFileLocation, string args, string wrkdr, string icon)
        {
            InstallMessage.InstallLog += Environment.NewLine + SafeOps.GetDictionaryValues("iLogCreatingShortcut") + Path.Combine(shortcutPath, shortcutName + ".lnk");
            if (Directory.Exists(shortcutPath) == false)
            {
                Directory.CreateDirectory(shortcutPath);
            }
            if (File.Exists(Path.Combine(shortcutPath, shortcutName + ".lnk")))
            {
                try
                {
                    File.Delete(Path.Combine(shortcutPath, shortcutName + ".lnk"));

                }
                catch
                {
                }
            }

            Type t = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
            Object shell = Activator.CreateInstance(t);
            try
            {
                var shortcut = t.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { System.IO.Path.Combine(shortcutPath, shortcutName + ".lnk") });
                try
                {

                    t.InvokeMember("TargetPath", BindingFlags.SetProperty, null, shortcut, new object[] { targetFileLocation });
                    // A relative working directory, such as one built from an unrecognised base,
                    // is left unset.
                    if (string.IsNullOrEmpty(wrkdr) == false && Path.IsPathRooted(wrkdr))
                    {
                        t.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, shortcut, new object[] { wrkdr });
                    }
                    if (string.IsNullOrEmpty(args) == false)
                    {
                        t.InvokeMember("Arguments", BindingFlags.SetProperty, null, shortcut, new object[] { args });
                    }
                    if (string.IsNullOrEmpty(icon) == false)
                    {
                        t.InvokeMember("IconLocation", BindingFlags.SetProperty, null, shortcut, new object[] { icon });
                    }
                    t.InvokeMember("Save", BindingFlags.InvokeMethod, null, shortcut, null);
                    InstallMessage.InstallLog += Environment.NewLine + SafeOps.GetDictionaryValues("iLogCreatedShortcut") + Path.Combine(shortcutPath, shortcutName + ".lnk");

                }
                catch
                {
                    // A failure while setting a property or saving is logged, not thrown. A
                    // failure in CreateShortcut itself propagates after the outer finally releases
                    // the shell object.
                    InstallMessage.InstallLog += Environment.NewLine + SafeOps.GetDictionaryValues("iLogNotCreateShortcut") + Path.Combine(shortcutPath, shortcutName + ".lnk");
                }
                finally
                {
                    // Both COM objects are released in finally blocks, so their references are
                    // freed whether or not saving succeeded.
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shortcut);
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
            }
        }
        public static void CreateGlobalShortCuts()
        {
            // Global shortcuts take their icons from a folder under common files and get an empty
            // VS version, so VSVersion arguments are left out. Only CreateOneShortCut's lowercase
            // condition check applies to them.
            XElement com = XmlOps.GetProductXml().Root.Descendants("Common").FirstOrDefault().Descendants("ShortCuts").FirstOrDefault();
            string iconpath = Path.Combine(Misc.GetCommonFilesPath(), "VelteNor Icons");
            foreach (XElement shtct in com.Descendants("ShortCut"))
            {
                CreateOneShortCut(shtct, iconpath, "");
            }
            GlobalProperties.CurrentStep++;
        }
        public static void DeleteGlobalShortCuts()
        {
            // Deletion recomputes only the location and file name and checks no conditions.
            // File.Delete does not throw for a missing file, and other failures are ignored so the
            // remaining shortcuts are still tried.
            XElement com = XmlOps.GetProductXml().Root.Descendants("Common").FirstOrDefault().Descendants("ShortCuts").FirstOrDefault();

            foreach (XElement shtct in com.Descendants("ShortCut"))
            {
                string shname = shtct.Attribute("LongName").Value + ".lnk";
                XElement location = shtct.Descendants("Location").FirstOrDefault();
                string targetpath = Path.Combine(
                    location.Attribute("base").Value == "C1ShortCutsMenu" ? Misc.GetC1ShortCutMenuPath() :
                location.Attribute("base").Value == "DeskTop" ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : "", location.Attribute("dir").Value);
                targetpath = Path.Combine(targetpath, shname);
                try
                {
                    File.Delete(targetpath);
                }
                catch (Exception)
                {
                }
            }

        }

    }
}
