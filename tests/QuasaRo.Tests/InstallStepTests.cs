/*
 * Runs the install, backup, revert and uninstall calls against the fixture's server and folders,
 * in the order the tiles call them. Each call gets steps.Add as its progress callback, so the
 * tests can check the values it reports. The tests also check the files, folders and registry
 * entry that the calls leave behind. One test blocks the backup with a file and checks that the
 * job pauses on the shared data until the file is gone and DoNotRun is cleared.
 */
using QuasaRo.Global;
using QuasaRo.Models;
using QuasaRo.Operations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ThreadManager;
using Xunit;

namespace QuasaRo.Tests
{
    /// <summary>
    /// The steps of the tiles' jobs, called in the order the tiles call them.
    /// </summary>
    public class InstallStepTests : InstallerFixture
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this list starts empty every time.
        /// </summary>
        private readonly List<float> steps = new List<float>();

        private ProductDetail DataGrid()
        {
            // The tests use DataGrid because the fixture leaves it without a registry entry.
            return GlobalProperties.ListOfProducts.Single(p => p.Name == "DataGrid");
        }

        private string ProductFolder(ProductDetail product)
        {
            // This is the installed folder of the product; NewVal under the same base is its
            // backup.
            return product.DetetableDirsDetail.BaseFolder + @"\" + product.DetetableDirsDetail.Val;
        }

        private RegistryDetail Entry(ProductDetail product)
        {
            // Single throws if the catalogue has no element with this name, or more than one.
            return ManageRegistry.GetRegistryDetail(XmlOperations.GetAllElementByName("Product").Single(p => p.Attribute("name").Value == product.Name), false);
        }

        private ThreadSharedData JobData(ProductDetail product)
        {
            // Shaped like the parameter of the tiles' jobs: a null tile and the product.
            return new ThreadSharedData() { ParameterObject = new { TileObj = (object)null, productDetail = product } };
        }

        private void Install(ProductDetail product)
        {
            // The install steps run in the order the tiles use: download, extract, delete the
            // zips, delete the temporary folder, then write the entry.
            ManageProducts.downloadProducts(product, steps.Add);
            ManageProducts.XtractZips(product, steps.Add);
            ManageProducts.RemoveZipsOfProduct(product, steps.Add);
            ManageProducts.RemoveProductTempFolder(product, steps.Add);
            ManageRegistry.AddRegistryEntry(Entry(product));
        }

        [Fact]
        public void InstallDownloadsExtractsAndRegistersTheProduct()
        {
            ProductDetail product = DataGrid();
            // Checks first that the server answers, so a failed download points at the setup.
            Assert.True(WebOperations.IsHostnameAlive(ServerUrl + "/"));

            Install(product);

            // The first recorded value is skipped; the remaining values must be exactly 3 and then
            // 4.
            Assert.Equal(new[] { 3F, 4F }, steps.Skip(1));
            Assert.True(product.IsDownloaded);
            Assert.Equal("DataGrid sample of the product server stand-in.\r\n", File.ReadAllText(product.ExeLaunchInfo.BaseFolder + @"\" + product.ExeLaunchInfo.ExePath));
            Assert.False(File.Exists(GlobalProperties.LocalTempDirForZipFiles + @"\DataGrid.zip"));
            // Rereading the catalogue sees the new registry entry, so DataGrid now counts as
            // installed and current.
            ProductDetail reread = ManageProducts.GetAllProducts().Single(p => p.Name == "DataGrid");
            Assert.True(reread.IsAlreadyInstalles && !reread.IsOlderVer && !reread.IsUnInstall);
        }

        [Fact]
        public void BackupSetsTheInstalledCopyAsideAndRevertBringsItBack()
        {
            ProductDetail product = DataGrid();
            Directory.CreateDirectory(ProductFolder(product));
            File.WriteAllText(ProductFolder(product) + @"\old.txt", "old");
            string backup = product.DetetableDirsDetail.BaseFolder + @"\" + product.DetetableDirsDetail.NewVal;
            // A backup left by an earlier run is replaced.
            Directory.CreateDirectory(backup + @"\stale");

            // Running on a task with a five-second Wait turns a hang into a test failure instead
            // of a blocked run.
            Task move = Task.Run(() => ManageProducts.MoveProductsDataToTempFolder(JobData(product), steps.Add));
            Assert.True(move.Wait(5000));
            Assert.False(Directory.Exists(ProductFolder(product)));
            Assert.Equal("old", File.ReadAllText(backup + @"\old.txt"));
            Assert.False(Directory.Exists(backup + @"\stale"));

            ManageProducts.RevertProductsData(product, steps.Add);
            Assert.Equal("old", File.ReadAllText(ProductFolder(product) + @"\old.txt"));
            Assert.False(Directory.Exists(backup));
            // Only steps[1] and steps[3] are checked, and both must be 2.
            Assert.Equal(new[] { 2F, 2F }, new[] { steps[1], steps[3] });
        }

        [Fact]
        public async Task BackupOfFilesInUseWaitsUntilTheUserHasClosedThem()
        {
            ProductDetail product = DataGrid();
            Directory.CreateDirectory(ProductFolder(product));
            File.WriteAllText(ProductFolder(product) + @"\old.txt", "old");
            // A file in the way makes the move fail, as files in use do on Windows.
            string backup = product.DetetableDirsDetail.BaseFolder + @"\" + product.DetetableDirsDetail.NewVal;
            // A file at the backup path makes the directory move fail.
            File.WriteAllText(backup, "busy");
            ThreadSharedData data = JobData(product);

            Task job = Task.Run(() => ManageProducts.MoveProductsDataToTempFolder(data, steps.Add));
            // Waits up to five seconds for the job to report the failure.
            Assert.True(SpinWaitUntil(() => data.ThreadException != null));
            Assert.True(data.DoNotRun);
            Assert.Equal("Some files are in use", data.ThreadException.Message);
            Assert.Equal(ThreadActions.Suspend, data.ThreadException.ActionToTake);
            // The job must still be running after 300 ms: it waits instead of ending.
            Assert.NotSame(job, await Task.WhenAny(job, Task.Delay(300)));

            File.Delete(backup);
            // The job may resume only once the blocking file is gone and DoNotRun is cleared.
            data.DoNotRun = false;
            Assert.Same(job, await Task.WhenAny(job, Task.Delay(5000)));
            Assert.Equal("old", File.ReadAllText(backup + @"\old.txt"));
        }

        [Fact]
        public void UninstallRemovesTheFilesTheirEmptyFoldersAndTheEntry()
        {
            ProductDetail product = DataGrid();
            Install(product);
            // A sibling folder under ProgramFiles must survive, so removal stops at the product's
            // own folders.
            string otherProgram = Directory.CreateDirectory(Path.Combine(GlobalProperties.ProgramFilePath, "Other")).FullName;

            ManageProducts.MoveProductsDataToTempFolder(JobData(product), steps.Add);
            ManageProducts.RemoveProducts(product, steps.Add);
            ManageRegistry.RemoveRegistryEntry(Entry(product));

            Assert.False(Directory.Exists(GlobalProperties.ProgramFilePath + @"\QuasaRo Samples"));
            Assert.True(Directory.Exists(otherProgram));
            Assert.Equal(new Version("0.0.0.0"), ManageRegistry.GetProductOlderVersion(Entry(product), true));
        }

        private static bool SpinWaitUntil(Func<bool> done)
        {
            // SpinUntil returns false if the condition is still false after 5000 ms.
            return System.Threading.SpinWait.SpinUntil(done, 5000);
        }
    }
}
