/*
 * Starts one HTTP server per test process on a free loopback port, serving files from the "server"
 * folder next to the test binaries. Each test instance builds its folders under a new temporary
 * root and copies the catalogue there with the port filled in. It then loads that copy and clears
 * GlobalProperties' cached lists and entries. The catalogue's uninstall keys under HKLM are
 * removed when a test starts and again in Dispose, and Dispose also deletes the root.
 */
using Microsoft.Win32;
using QuasaRo.Enums;
using QuasaRo.Global;
using QuasaRo.Operations;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// GlobalProperties is one set of statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuasaRo.Tests
{
    /// <summary>
    /// Serves the product server stand-in (stubs/server) on a free port of 127.0.0.1 and points
    /// GlobalProperties' folders and settings at a new temporary folder, with the stand-in's
    /// catalogue addressed to that port. The catalogue's registry entries are removed afterwards.
    /// </summary>
    public abstract class InstallerFixture : IDisposable
    {
        protected static readonly string ServerFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server");
        /// <summary>
        /// A static initializer runs once per process, so every test shares this server for the
        /// whole run.
        /// </summary>
        protected static readonly string ServerUrl = StartServer();
        /// <summary>
        /// The Guid gives each test instance its own root, so leftovers from other runs do not
        /// collide.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "QuasaRoTests-" + Guid.NewGuid());
        /// <summary>
        /// Writing and deleting under this HKLM key needs administrator rights.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        protected InstallerFixture()
        {
            GlobalProperties.MachineType = MachineTypeEnum.WinX64;
            GlobalProperties.ProgramFilePath = Folder("ProgramFiles");
            GlobalProperties.MyProgramDataPath = Folder("ProgramData");
            GlobalProperties.MyDocumentPath = Folder("Documents");
            GlobalProperties.CommonFilePath = Folder("CommonFiles");
            GlobalProperties.C1ShortCutPath = Folder("StartMenu");
            GlobalProperties.TempDirLcation = Folder("Temp");
            GlobalProperties.LocalTempDirForZipFiles = Folder("Temp/zips");
            GlobalProperties.BaseUrl = ServerUrl;
            GlobalProperties.ProductXmlPath = Path.Combine(Root, "Products.xml");
            // The port is written into the copy before it is loaded, so every URL in the catalogue
            // points at this run's server.
            File.WriteAllText(GlobalProperties.ProductXmlPath, File.ReadAllText(Path.Combine(ServerFolder, "Products.xml")).Replace("http://127.0.0.1:8000", ServerUrl));
            GlobalProperties.ProductXml = XmlOperations.GetProductXml();
            GlobalProperties.InstallationType = InstallationTypeEnum.Install;
            // These are set to null so that no values from an earlier test remain.
            GlobalProperties.ListOfProducts = null;
            GlobalProperties.CommonResaurceDetail = null;
            GlobalProperties.BaseRegistryDetail = null;
            GlobalProperties.AlreadyInstalledVer = null;
            // Removing entries here as well clears keys left behind by a run that never reached
            // Dispose.
            RemoveEntries();
        }

        public void Dispose()
        {
            RemoveEntries();
            Directory.Delete(Root, true);
        }

        private string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
        }

        private static void RemoveEntries()
        {
            // The list comes from the loaded catalogue plus the base entry. Passing false means a
            // missing key raises no exception.
            foreach (var entry in XmlOperations.GetAllElementByName("Product").Select(p => p.Attribute("ControlPanelEntry").Value).Concat(new[] { "QuasaRo Samples" }))
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + entry, false);
        }

        protected static void WriteInstalledVersion(string entry, string version)
        {
            // CreateSubKey opens the key or creates it; using closes it after the value is set.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey + entry))
                key.SetValue("DisplayVersion", version);
        }

        private static string StartServer()
        {
            // Binding to port 0 makes the system pick a free port; the probe is stopped so
            // HttpListener can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    // GetContext blocks until a request arrives, and requests are answered one at
                    // a time.
                    HttpListenerContext context = listener.GetContext();
                    string file = Path.Combine(ServerFolder, context.Request.Url.AbsolutePath.TrimStart('/'));
                    if (File.Exists(file))
                    {
                        byte[] body = File.ReadAllBytes(file);
                        context.Response.ContentLength64 = body.Length;
                        // A HEAD request gets the length but no body.
                        if (context.Request.HttpMethod != "HEAD")
                            context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else if (!Directory.Exists(file))
                    {
                        // A path naming an existing directory gets an empty default response; any
                        // other missing path gets 404.
                        context.Response.StatusCode = 404;
                    }
                    // Close sends the response and frees the context before the next request.
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return "http://127.0.0.1:" + port;
        }
    }
}
