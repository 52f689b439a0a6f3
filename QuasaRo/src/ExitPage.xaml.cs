using QuasaRo.Operations;
using System.Windows;
using System.Windows.Controls;

namespace QuasaRo
{
    /// <summary>
    /// Asks whether to leave the installer: yes shuts it down, no goes back to the page before.
    /// </summary>
    public partial class ExitPage : Page
    {
        public ExitPage()
        {
            InitializeComponent();
            tbQuestion.Text = StringOperations.GetDictionaryValues("ExitQuestion");
            btnYes.Content = StringOperations.GetDictionaryValues("YesbtnStr");
            btnNo.Content = StringOperations.GetDictionaryValues("NobtnStr");
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
