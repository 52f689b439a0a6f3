/*
 * Final page that resizes the host window to 700 by 450 and, on click, schedules removal of the
 * exePath folder before the application exits.
 */
using QuasaRo.Operations;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace QuasaRo
{
	/// <summary>
	/// Interaction logic for FinishPage.xaml
	/// </summary>
	public partial class FinishPage : Page
	{
		string _exePath = "";

		public FinishPage(string exePath)
		{
			this.InitializeComponent();
			this.btnStartInstall.Content = StringOperations.GetDictionaryValues("FinishbtnStr");
			_exePath = exePath;

			// Each sizing step has its own empty catch, so a failure in one still lets the other
			// run.
			try
			{
				Application.Current.MainWindow.Height = 450;
				Application.Current.MainWindow.Width = 700;
			}
			catch
			{
			}

			try
			{
				this.WindowHeight = 450;
				this.WindowWidth = 700;
			}
			catch
			{
			}
		}

		private void btnFinishDownload_Click(object sender, RoutedEventArgs e)
		{
			// The hidden cmd waits five seconds and then quietly removes the folder with
			// everything in it, which gives this process time to shut down first.
			Process.Start(new ProcessStartInfo()
			{
				Arguments = "/C timeout /T 5 & rd /s /q \"" + _exePath + "\"",
				WindowStyle = ProcessWindowStyle.Hidden,
				CreateNoWindow = true,
				FileName = "cmd.exe"
			});

			Application.Current.Shutdown(0);
		}
	}
}
