using QuasaRo.Enums;
using QuasaRo.Global;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace QuasaRo
{
    public partial class App : Application
    {
        /// <summary>
        /// The run that the older version's progress and launch pages read.
        /// </summary>
        public ProductDetailUpdate ProductDetail { get; set; } = new ProductDetailUpdate();

        /// <summary>
        /// The copy that the first install leaves in the package cache is the exe alone, so the
        /// assemblies it references are embedded in it and resolved from there.
        /// </summary>
        public App()
        {
            EmbeddedAssembly.Load("QuasaRo.ThreadManager.dll", "ThreadManager.dll");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => EmbeddedAssembly.Get(args.Name);
        }

        /// <summary>
        /// The first page is shown once the settings are loaded, from the dispatcher's queue, so
        /// that a shutdown asked for while loading (no server and nothing installed) comes first.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            GlobalProperties.InitializeAllProp();
            Dispatcher.BeginInvoke(new Action(ShowFirstPage));
        }

        /// <summary>
        /// The copy in the package cache offers repair and uninstall; any other copy installs.
        /// </summary>
        private void ShowFirstPage()
        {
            NavigationWindow window = new NavigationWindow() { ShowsNavigationUI = false };
            window.Show();
            if (GlobalProperties.IsInstalledExeRunning)
            {
                GlobalProperties.InstallationType = InstallationTypeEnum.Modify;
                window.Navigate(new ModifyOptionPage());
            }
            else
            {
                window.Navigate(new ProductSelectionPage());
            }
        }
    }
}
