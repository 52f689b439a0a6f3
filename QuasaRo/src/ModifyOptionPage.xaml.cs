/*
 * Drives a page offering uninstall, repair, cancel and minimize actions. Uninstall and repair
 * first record the chosen InstallationType in GlobalProperties. When ListOfGroups is not empty,
 * each then goes on to ProductSelectionPage; repair also requires that the host named by the
 * "CheckSite" dictionary entry answers. Cancel goes to ExitPage.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuasaRo.Global;
using QuasaRo.Operations;
using QuasaRo.Enums;

namespace QuasaRo
{
    /// <summary>
    /// Interaction logic for ModifyOptionPage.xaml
    /// </summary>
    public partial class ModifyOptionPage : Page
    {
        public ModifyOptionPage()
        {
            InitializeComponent();
            // The main window and this page's own window size are set in separate try blocks, so
            // if one fails it is logged and the other is still attempted.
            try
            {
                Application.Current.MainWindow.Height = 500;
                Application.Current.MainWindow.Width = 700;
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("ModifyOptionPage:" + ex.Message, "");
            }

            try
            {
                this.WindowHeight = 500;
                this.WindowWidth = 700;
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("ModifyOptionPage:" + ex.Message, "");
            }
        }

        private void Uninstall_Click(object sender, RoutedEventArgs e)
        {
            // InstallationType is set before the group check, so it stays UnInstall even when no
            // groups exist and no navigation happens.
            GlobalProperties.InstallationType = InstallationTypeEnum.UnInstall;
            if (GlobalProperties.ListOfGroups.Count() > 0)
            {
                DRARITECMessageBox messageBox = new DRARITECMessageBox(StringOperations.GetDictionaryValues("UninstallHeader"), StringOperations.GetDictionaryValues("UninstallDescription"), MessageBoxButton.YesNo, "", "");
                bool? dlgResult = messageBox.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit true goes on, while No or
                // closing the dialog leaves the user on this page.
                if (dlgResult == true)
                {
                    LogUpdater.UpdateLogFile("iLogUnInstallingProd", "");
                    ProductSelectionPage productSelectionPage = new ProductSelectionPage();
                    NavigationService.Navigate(productSelectionPage);
                }
            }
            else
            {
                // With no groups there is nothing to uninstall; this message reuses the
                // "RepairBodyStr" body text under an uninstall heading.
                DRARITECMessageBox messageBox = new DRARITECMessageBox(StringOperations.GetDictionaryValues("UnInstallHeadingStr"), StringOperations.GetDictionaryValues("RepairBodyStr"), MessageBoxButton.OK, "", "");
                messageBox.ShowDialog();
            }
        }

        private void Repair_Click(object sender, RoutedEventArgs e)
        {
            // InstallationType is set to Repair even when the checks below stop the flow.
            GlobalProperties.InstallationType = InstallationTypeEnum.Repair;
            if (GlobalProperties.ListOfGroups.Count() < 1)
            {
                DRARITECMessageBox messageBox = new DRARITECMessageBox(StringOperations.GetDictionaryValues("RepairHeadingStr"), StringOperations.GetDictionaryValues("RepairBodyStr"), MessageBoxButton.OK, "", "");
                messageBox.ShowDialog();
            }
            else
            {
                // If the check site does not answer, an error box is shown and the method returns
                // before logging or navigating.
                if (!WebOperations.IsHostnameAlive(StringOperations.GetDictionaryValues("CheckSite")))
                {
                    DRARITECMessageBox messageBox = new DRARITECMessageBox("", StringOperations.GetDictionaryValues("ErrorConecting"), MessageBoxButton.OK, "", "");
                    messageBox.ShowDialog();
                    return;
                }
                LogUpdater.UpdateLogFile("iLogRepairingProd", "");
                ProductSelectionPage productSelectionPage = new ProductSelectionPage();
                NavigationService.Navigate(productSelectionPage);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ExitPage exitPage = new ExitPage();
            NavigationService.Navigate(exitPage);
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            // Only the main window is minimized; the page keeps its state.
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }
    }
}
