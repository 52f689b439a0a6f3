/*
 * Reads the product catalogue XML, caching it in `GlobalProperties.ProductXml` after the first
 * load, and answers lookups on it. Most lookups find a `Product` element by its `displnm`
 * attribute, or go through the `Common` node or the `BaseControlPanelEntry` keys. Directory
 * elements are turned into real paths by climbing to the nearest ancestor with a `base` attribute
 * and mapping that token to a system folder. Size attributes feed the running megabyte totals kept
 * in `GlobalProperties`. An embedded resource supplies a separate shared document.
 */
using QuasaRo;
using QuasaRo.Check;
using QuasaRo.Containers;
using QuasaRo.Enums;
using QuasaRo.Global;
using QuasaRo.MiscOps;
using QuasaRo.Operations;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace QuasaRo.MiscOps
{
    static class XmlOps
    {
        /// <summary>
        /// Builds a full path by recursing up the tree. Each step without a `base` attribute
        /// prepends its `name` attribute to `rtpth`. The first ancestor that has `base` maps the
        /// token to a root folder and joins it with its `val`. For example, a `&lt;Dir
        /// base="PgmFls" val="App"&gt;&lt;Sub name="bin"&gt;&lt;F name="x.dll"/&gt;` chain, started
        /// at `F` with an empty `rtpth`, yields "x.dll", then "bin\x.dll", then `&lt;program
        /// files&gt;\App\bin\x.dll`. Some ancestor must carry `base`. The method returns that base
        /// element.
        /// </summary>
        internal static XElement GetRoot(XElement elem, ref string rtpth, VSVersions vsversion)
        {
            XElement retelem = elem;
            if (retelem.Attribute("base") == null)
            {
                if (retelem.Attribute("name") != null)
                {
                    rtpth = Path.Combine(retelem.Attribute("name").Value, rtpth);
                }
                retelem = GetRoot(retelem.Parent, ref rtpth,vsversion);
            }
            else
            {
                // An unrecognised `base` token falls through to the raw `val`, which is then used
                // as the root path on its own.
                string path = ((retelem.Attribute("base").Value == "MyDocuments") ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "PgmFls") ? Path.Combine(Misc.GetPgmFiles(), retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "VS2K12IDE") ? Path.Combine(vsversion.ISVS2K12, retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "VS2K13IDE") ? Path.Combine(vsversion.ISVS2K13, retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "VS2K10IDE") ? Path.Combine(vsversion.ISVS2K10, retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "WinV81Extensions") ? Path.Combine(Misc.GetWin81XtensionsPath(), retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "PhnV81Extensions") ? Path.Combine(Misc.GetPhn81XtensionsPath(), retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "PgmData") ? Path.Combine(Misc.GetProgramDataPath(), retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "WinFolder") ? Path.Combine(Misc.GetWinDirPath(), retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "System32") ? Path.Combine(Misc.GetSysFolder(), retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "VS2K5IDE") ? Path.Combine(vsversion.ISVS2K5, retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "VS2K8IDE") ? Path.Combine(vsversion.ISVS2K8, retelem.Attribute("val").Value) : (retelem.Attribute("base").Value == "C1ShortCutsMenu")?Path.Combine(Misc.GetC1ShortCutMenuPath(), retelem.Attribute("val").Value) : retelem.Attribute("val").Value);
                rtpth = Path.Combine(path, rtpth);
                return retelem;
            }
            return retelem;
        }

        /// <summary>
        /// Adds the plain `Size` of every product whose tile is Open, plus ten times the `Size` of
        /// each product in `prds`. For example, one open tile of size 50 and one listed product of
        /// size 20 give 50 + 200 = 250. A missing node or a non-numeric size throws.
        /// </summary>
        internal static long GetTotalMbsDeposited(List<ProductContainers> prds)
        {
            long totalmbs = 0;
            foreach (DRARITECTileControl tile in ((App)Application.Current).ProductDetail.ProductTiles)
            {
                if (tile.TileType == TileTypeEnum.Open)
                {
                    string prdsize = GetProductNode(tile.productDetail.DispName).Attribute("Size").Value;
                    totalmbs += long.Parse(prdsize);
                }
            }
            foreach (ProductContainers prd in prds)
            {
                string prdsize = GetProductNode(prd.PrdName).Attribute("Size").Value;
                totalmbs += long.Parse(prdsize)*10;
            }
            return totalmbs;
        }

        /// <summary>
        /// Returns the nearest element, starting at `elem` itself, that has a `base` attribute. It
        /// climbs the same way as GetRoot but builds no path.
        /// </summary>
        internal static XElement GetBase(XElement elem)
        {
            XElement retelem = elem;
            if (retelem.Attribute("base") == null)
            {
                retelem = GetBase(retelem.Parent);
            }
            else
            {
                return retelem;
            }
            return retelem;
        }

        internal static XElement GetCommonNode()
        {
            // Returns null when the catalogue has no `Common` element.
            return GetProductXml().Root.Descendants("Common").FirstOrDefault();
        }

        /// <summary>
        /// Returns null when the embedded resource is not found. The `using` statement wraps the
        /// whole `if`, so the stream is disposed after loading.
        /// </summary>
        internal static XDocument GetSharedDoc()
        {
            XDocument pdcxml = null;
            using (Stream strm = Assembly.GetExecutingAssembly().GetManifestResourceStream("QuasaRo.ASPWijmoSharedDB.xml"))
            if (strm != null)
            {
                using (StreamReader reader = new StreamReader(strm))
                    pdcxml = XDocument.Load(reader);
            }
            return pdcxml;
        }

        internal static XDocument GetProductXml()
        {
            string localServer = Path.Combine(GlobalProperties.LocalServer, "Products.xml");
            // Loads the catalogue only while the cache is empty, so later calls reuse the same
            // document. A failed parse leaves the cache null, and the next call tries again.
            if (GlobalProperties.ProductXml == null)
            {
                // The remote copy is preferred whenever the host answers. Otherwise the copy in
                // the local server folder is read.
                if (WebOperations.IsHostnameAlive(GlobalProperties.BaseUrl + "/Products.xml"))
                {
                    try
                    {
                        LogUpdater.UpdateLogFile(string.Format(SafeOps.GetDictionaryValues("logReadingPxFrom"), GlobalProperties.BaseUrl));
                    }
                    catch 
                    {                    
                    }
                    string text = WebClientEx.SendRequest(new Uri(GlobalProperties.BaseUrl + "/Products.xml").ToString(), new string[0]);
                 
                    try
                    {
                        // Strips a leading UTF-8 byte-order-mark character from the downloaded
                        // text before it is parsed.
                        string textToRemove = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetPreamble());
                        if (text.StartsWith(textToRemove, StringComparison.Ordinal))
                        {
                            text = text.Remove(0, textToRemove.Length);
                        }
                        GlobalProperties.ProductXml = XDocument.Parse(text);
                    }
                    catch(Exception ex)
                    {
                        LogUpdater.UpdateLogFile("GetProductXml:" + ex.Message, "");
                        // The error is logged and then rethrown, so callers still see the failure.
                        throw;
                    }
                }
                else
                {
                    try
                    {
                        try
                        {
                            LogUpdater.UpdateLogFile(string.Format(SafeOps.GetDictionaryValues("logReadingPxFrom"), localServer));
                        }
                        catch 
                        {                         
                        }
                        GlobalProperties.ProductXml = XDocument.Parse(File.ReadAllText(localServer));
                    }
                    catch (Exception ex)
                    {
                        LogUpdater.UpdateLogFile("GetProductXml:" + ex.Message, "");
                        throw;
                    }
                }
            }
            return GlobalProperties.ProductXml;
        }

        /// <summary>
        /// Returns the first `Product` whose `displnm` equals `dname`, or null when none matches.
        /// Every `Product` element must have a `displnm` attribute for the filter to run.
        /// </summary>
        internal static XElement GetProductNode(string dname)
        {
            Debug.Assert(dname != null);
            XDocument myxmldoc = GetProductXml();
            // The `Where` result is never null, so the check that decides the outcome is `Count()
            // > 0`.
            if (myxmldoc.Root.Descendants("Product").Where(p => p.Attribute("displnm").Value == dname) != null
                && myxmldoc.Root.Descendants("Product").Where(p => p.Attribute("displnm").Value == dname).Count() > 0)
            {
                return myxmldoc.Root.Descendants("Product").Where(p => p.Attribute("displnm").Value == dname).FirstOrDefault();
            }
            return null;
        }

        internal static string GetTitle(string dname)
        {
            return GetProductNode(dname).Attribute("title").Value;
        }

        /// <summary>
        /// Moves `GlobalProperties.TotalMBS` by ten times each product's size. The amount is
        /// subtracted by default and added when `installation` is true, so for a size of 150 the
        /// total changes by 1500.
        /// </summary>
        internal static void UpdateTotalMBS(List<ProductContainers> prds, bool installation = false)
        {
            foreach (ProductContainers prd in prds)
            {
                string prdsize = GetProductNode(prd.PrdName).Attribute("Size").Value;
                if (!installation)
                {
                    GlobalProperties.TotalMBS -= (long.Parse(prdsize) * 10);
                }
                else
                {
                    GlobalProperties.TotalMBS += (long.Parse(prdsize) * 10);
                }
            }
        }

        internal static string GetDisplayVersion()
        {
            // Takes the `DisplayVersion` key of the first `BaseControlPanelEntry` and puts a fixed
            // label before it. A missing entry or key throws a NullReferenceException.
            string version = GetProductXml().Root.Descendants("BaseControlPanelEntry").FirstOrDefault().Descendants("Key").Where(k => k.Attribute("name").Value == "DisplayVersion").FirstOrDefault().Attribute("value").Value;
            version = "VelteNor Studio Version " + version;
            return version;

        }

        internal static string GetLaunchableExe(string displnm) 
        {
            // Uses the first `Launch` child of the matching product and resolves its `base` and
            // `val` the same way as the backup folders.
            XElement launchNode = GetProductXml().Root.Descendants("Product").Where(elem => elem.Attribute("displnm").Value == displnm).FirstOrDefault().Elements("Launch").FirstOrDefault();
            return Path.Combine(Misc.GetDecodedBase(launchNode.Attribute("base").Value), launchNode.Attribute("val").Value);
        }

        internal static string GetProductColor(string displnm)
        {
            return GetProductXml().Root.Descendants("Product").Where(elem => elem.Attribute("displnm").Value == displnm).FirstOrDefault().Attribute("ThemeColor").Value;

        }

        internal static string GetLocalResourceLocation()
        {
            // The `ResourcePath` key's `value` is relative to the program data folder.
            string loc = GetResourcePath().Attribute("value").Value;
            return Path.Combine(Misc.GetProgramDataPath(), loc);
        }

        internal static List<XElement> GetResourceFiles()
        {
            // Returns the `file` elements nested under the `ResourcePath` key, in document order.
            return GetResourcePath().Descendants("file").ToList<XElement>();
        }

        internal static XElement GetResourcePath()
        {
            return GetCommonNode().Descendants("Key").Where(elem => elem.Attribute("name").Value == "ResourcePath").FirstOrDefault();
        }

        internal static string GetExplorerVersion()
        {
            // Reads the `Version` key, which is separate from `DisplayVersion`. Because `First()`
            // is used, a missing entry or key throws InvalidOperationException instead of yielding
            // null.
            return GetProductXml().Descendants("BaseControlPanelEntry").First().Descendants("Key").Where(key => key.Attribute("name").Value == "Version").First().Attribute("value").Value;
        }
    }
}
