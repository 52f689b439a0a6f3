/*
 * Tests that the installer reads its catalogue into product, registry, resource and shortcut
 * details. The first test writes registry versions for two products and switches to a
 * comma-decimal culture around GetAllProducts. It then checks each product's install flags and the
 * paths built from its element. The second test checks the values read from the base entry, one
 * product entry, the common resources and the shortcut.
 */
using QuasaRo.Enums;
using QuasaRo.Global;
using QuasaRo.Models;
using QuasaRo.Operations;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace QuasaRo.Tests
{
    public class CatalogueTests : InstallerFixture
    {
        /// <summary>
        /// Turns every backslash into a slash, so paths joined here with "\" compare equal to paths
        /// built elsewhere with either separator: "a\b/c" becomes "a/b/c".
        /// </summary>
        private static string Unified(string path)
        {
            return path.Replace(@"\", "/");
        }

        [Fact]
        public void GetAllProductsTellsInstalledOlderHiddenAndMissingProductsFromTheirEntries()
        {
            WriteInstalledVersion("QuasaRo LineChart", "1.0.0.0");
            WriteInstalledVersion("QuasaRo PieChart", "0.9.0.0");
            // A size with a dot decimal reads the same where the decimal separator is a comma.
            XmlOperations.GetAllElementByName("Product").Single(p => p.Attribute("name").Value == "LineChart").SetAttributeValue("Size", "2048.5");
            // The culture is restored in finally, so a failing read does not leave later tests
            // running under de-DE.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            List<ProductDetail> products;
            try
            {
                // ToList runs the whole read inside the try; a lazy sequence would be parsed after
                // the culture had been put back.
                products = ManageProducts.GetAllProducts().ToList();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // The order follows the catalogue, and GridExport appears only in the hidden list.
            Assert.Equal(new[] { "LineChart", "PieChart", "DataGrid" }, products.Select(p => p.Name));
            Assert.Equal("GridExport", Assert.Single(GlobalProperties.HiddenProdList).Name);
            ProductDetail current = products[0], older = products[1], missing = products[2];
            Assert.True(current.IsAlreadyInstalles && !current.IsOlderVer && !current.IsUnInstall);
            Assert.True(older.IsAlreadyInstalles && older.IsOlderVer && !older.IsUnInstall);
            Assert.True(!missing.IsAlreadyInstalles && !missing.IsOlderVer && missing.IsUnInstall);

            Assert.Equal("Charts", current.GrpName);
            Assert.Equal("Lines", current.CatName);
            // Under de-DE a culture-dependent parse of "2048.5" would not give 2048.5, so this
            // passes only if the size is read with a culture that does not change.
            Assert.Equal(2048.5F, current.SizeInMB);
            Assert.Equal("Plots values over time as connected lines.", current.Blurb);
            Assert.Equal(GlobalProperties.ProgramFilePath, current.ExtractionInfo.BaseFolder);
            Assert.Equal(@"QuasaRo Samples\Charts", current.ExtractionInfo.Val);
            Assert.Equal("LineChart", current.ExtractionInfo.FolderName);
            // The URL carries the test server's port because the fixture rewrote the catalogue.
            Assert.Equal(ServerUrl + "/products/LineChart.zip", current.ExtractionInfo.EctractVal);
            Assert.Equal(@"QuasaRo Samples\Charts\LineChart\readme.txt", current.ExeLaunchInfo.ExePath);
            // Only the prefix is checked, because the rest of NewVal is not fixed by this test.
            Assert.StartsWith(@"QuasaRo Samples\Charts\", current.DetetableDirsDetail.NewVal);
        }

        [Fact]
        public void CatalogueEntriesResourcesAndShortcutComeFromTheirElements()
        {
            RegistryDetail baseEntry = GlobalProperties.BaseRegistryDetail;
            Assert.Equal("QuasaRo Samples", baseEntry.CtrlPnlEntry);
            Assert.Equal("1.0.0.0", baseEntry.DispVersion);
            // The folder that the finish page deletes is the one the installed copy runs from.
            Assert.Equal(Unified(GlobalProperties.PkCache), Unified(baseEntry.ExeUninstallPath.BaseFolder + @"\" + baseEntry.ExeUninstallPath.ExePath.Substring(0, baseEntry.ExeUninstallPath.ExePath.LastIndexOf(@"\"))));
            Assert.Equal(GlobalProperties.MyProgramDataPath + @"\QuasaRo\FennoNia.ico", baseEntry.DispIcon);

            RegistryDetail product = ManageRegistry.GetRegistryDetail(XmlOperations.GetAllElementByName("Product").First(), false);
            Assert.Equal("QuasaRo LineChart", product.CtrlPnlEntry);
            Assert.Equal("Line Chart", product.DispName);
            // A product entry takes its publisher and modify command from the base entry.
            Assert.Equal(baseEntry.Publisher, product.Publisher);
            Assert.Equal(baseEntry.ExeModifiedPath.ExePath, product.ExeModifiedPath.ExePath);

            CommonResaurcesDetail image = GlobalProperties.CommonResaurceDetail.First();
            Assert.Equal(6, GlobalProperties.CommonResaurceDetail.Count);
            // Of the six resources, the first is Charts.png, read from the server root into a
            // Resources folder under ProgramData.
            Assert.Equal(new[] { ServerUrl, GlobalProperties.MyProgramDataPath, @"QuasaRo\Resources", "Charts.png", "images" },
                new[] { image.ResaurcePath, image.BaseFldr, image.Val, image.ResaurceName, image.ResaurceBaseFldr });

            ShortCutsDetail shortcut = GlobalProperties.ShortCutDetail;
            Assert.Equal("QuasaRo Samples", shortcut.LongName);
            Assert.Equal(GlobalProperties.C1ShortCutPath, shortcut.LocDir);
            Assert.Equal(Unified(GlobalProperties.PkCache), Unified(shortcut.BaseFldr + @"\" + shortcut.Dir));
            Assert.Equal("QuasaRo.exe", shortcut.Val);
        }
    }
}
