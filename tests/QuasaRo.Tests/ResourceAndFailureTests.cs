/*
 * Runs against InstallerFixture, whose ServerFolder and ServerUrl serve the images, product zips
 * and catalogue read here. The first test checks when common resources are copied, replaced and
 * deleted under ProgramData, depending on AlreadyInstalledVer. The second checks that a failed
 * download or extraction throws without reporting progress steps 3 or 4, and that an unreachable
 * host yields false or null. The third checks that the older XmlOps reader loads the server
 * catalogue once the cached ProductXml is cleared, and throws when the XML is malformed or cannot
 * be fetched.
 */
using QuasaRo.Global;
using QuasaRo.MiscOps;
using QuasaRo.Models;
using QuasaRo.Operations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace QuasaRo.Tests
{
    public class ResourceAndFailureTests : InstallerFixture
    {
        [Fact]
        public void CommonResourcesAreRefreshedOnlyForANewerInstallerAndDeletedWithTheirFolders()
        {
            string images = GlobalProperties.MyProgramDataPath + @"\QuasaRo\Resources\images";
            // A sibling folder beside QuasaRo shows that deletion later removes only the QuasaRo
            // tree.
            string otherProgram = Directory.CreateDirectory(Path.Combine(GlobalProperties.MyProgramDataPath, "Other")).FullName;
            Directory.CreateDirectory(images);
            // The marker text "kept" shows whether a later refresh overwrote this existing image.
            File.WriteAllText(images + @"\Charts.png", "kept");
            GlobalProperties.AlreadyInstalledVer = new Version("1.0.0.0");

            ManageResaurces.GetAllResaurces();
            Assert.Equal("kept", File.ReadAllText(images + @"\Charts.png"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(ServerFolder, "images", "PieChart.png")), File.ReadAllBytes(images + @"\PieChart.png"));

            GlobalProperties.AlreadyInstalledVer = new Version("0.9.0.0");
            ManageResaurces.GetAllResaurces();
            Assert.Equal(File.ReadAllBytes(Path.Combine(ServerFolder, "images", "Charts.png")), File.ReadAllBytes(images + @"\Charts.png"));

            ManageResaurces.DeleteAllCommonResaurces();
            Assert.False(Directory.Exists(GlobalProperties.MyProgramDataPath + @"\QuasaRo"));
            Assert.True(Directory.Exists(otherProgram));
        }

        [Fact]
        public void FailedStepsThrowWithoutReportingTheirStep()
        {
            var steps = new List<float>();
            ProductDetail product = GlobalProperties.ListOfProducts.Single(p => p.Name == "DataGrid");
            string zip = GlobalProperties.LocalTempDirForZipFiles + @"\DataGrid.zip";

            // A URL to a file the server lacks makes the download fail.
            product.ExtractionInfo.EctractVal = ServerUrl + "/products/DataGrid.zip.missing";
            Assert.ThrowsAny<Exception>(() => ManageProducts.downloadProducts(product, steps.Add));
            Assert.False(product.IsDownloaded);

            product.ExtractionInfo.EctractVal = ServerUrl + "/products/DataGrid.zip";
            // Plain text under the zip's local name makes extraction fail on the archive format,
            // not on a missing file.
            File.WriteAllText(zip, "not a zip");
            Assert.ThrowsAny<Exception>(() => ManageProducts.XtractZips(product, steps.Add));

            // Steps 3 and 4 are the progress values the two failed calls must never have reported.
            Assert.DoesNotContain(3F, steps);
            Assert.DoesNotContain(4F, steps);
            // Port 1 on loopback stands in for an unreachable host, so the check returns false
            // instead of throwing.
            Assert.False(WebOperations.IsHostnameAlive("http://127.0.0.1:1/"));
            GlobalProperties.ProductXmlPath = "http://127.0.0.1:1/Products.xml";
            // With the catalogue URL unreachable, this reader returns null rather than throwing.
            Assert.Null(XmlOperations.GetProductXml());
        }

        [Fact]
        public void OlderPagesReadTheCatalogueFromTheServerAndFailWhenItCannotBeRead()
        {
            // The fixture's catalogue is saved here so it can be put back at the end.
            XDocument catalogue = GlobalProperties.ProductXml;
            GlobalProperties.ProductXml = null;
            // Clearing the cache forces a read from the server, whose root element is Products.
            Assert.Equal("Products", XmlOps.GetProductXml().Root.Name.LocalName);

            string broken = Directory.CreateDirectory(Path.Combine(ServerFolder, "broken")).FullName;
            try
            {
                // An element that is never closed makes parsing throw XmlException.
                File.WriteAllText(Path.Combine(broken, "Products.xml"), "<Products>");
                GlobalProperties.BaseUrl = ServerUrl + "/broken";
                // The cache is cleared again so the broken file is actually fetched.
                GlobalProperties.ProductXml = null;
                Assert.Throws<XmlException>(() => XmlOps.GetProductXml());
            }
            finally
            {
                // Removing the folder keeps the served tree unchanged for other tests.
                Directory.Delete(broken, true);
            }

            // Offline, the local copy is read; there is none here.
            GlobalProperties.BaseUrl = "http://127.0.0.1:1";
            // ThrowsAny also accepts types derived from IOException, such as a missing-file error.
            Assert.ThrowsAny<IOException>(() => XmlOps.GetProductXml());
            GlobalProperties.ProductXml = catalogue;
        }
    }
}
