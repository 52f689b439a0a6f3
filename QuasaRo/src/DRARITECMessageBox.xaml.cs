/*
 * Builds a custom dialog whose message text and button row are assembled in code, then reports the
 * user's choice through DialogResult and Result. The constructor fills the title and message,
 * appends optional bold and trailing text, and adds one, two or three styled buttons to ButtonGrid
 * according to the MessageBoxButton value. OK and Yes set DialogResult true. No and the two-button
 * Cancel set it false. The three-button Cancel also sets Result to Cancel, so callers read
 * DialogResult first and check Result only to tell No from Cancel.
 */
using QuasaRo.Operations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace QuasaRo
{
	/// <summary>
	/// DRARITECMessageBox.xaml 的交互逻辑
	/// </summary>
	public partial class DRARITECMessageBox : Window
	{
		public DRARITECMessageBox()
		{
		}

		/// <summary>
		/// The optional parts are skipped when null or empty and are joined to the first message
		/// with no separator, so callers supply their own spaces: for "Delete ", "file.txt", "?"
		/// the text reads "Delete file.txt?" with only "file.txt" in bold.
		/// </summary>
		public DRARITECMessageBox(string title, string messagefirst, MessageBoxButton button, string messagebold = "", string messageSecond = "")
		{
            InitializeComponent();
            this.Title = title;
            // Message is set before the inlines are appended, because assigning Text replaces
            // every existing inline and would drop the bold and second parts.
            this.Message = messagefirst;
            if (!string.IsNullOrEmpty(messagebold))
            {
                this.MessageBoxMessage.Inlines.Add(new Bold(new Run(messagebold)));
            }
            if (!string.IsNullOrEmpty(messageSecond))
            {
                this.MessageBoxMessage.Inlines.Add(messageSecond);
            }
            // Each case adds as many grid columns as it adds buttons and puts button i in column
            // i; every button shares the MsgBtnButtonStyle resource and takes its label from the
            // string dictionary.
            switch (button)
            {
                case MessageBoxButton.OK:
                    Button OKButton = new Button();
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    OKButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    OKButton.Click += new RoutedEventHandler(OKButton_Click);
                    OKButton.Content = StringOperations.GetDictionaryValues("OkbtnStr");
                    OKButton.Style = (System.Windows.Style)Application.Current.Resources["MsgBtnButtonStyle"];
                    Grid.SetColumn(OKButton, 0);
                    ButtonGrid.Children.Add(OKButton);
                    break;
                case MessageBoxButton.OKCancel:
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    Button OKButton1 = new Button();
                    // OK is right-aligned in the left column and Cancel is left-aligned in the
                    // right column, so the pair sits together at the centre of the row rather than
                    // at the outer edges.
                    OKButton1.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    OKButton1.Click += new RoutedEventHandler(OKButton_Click);
                    OKButton1.Content = StringOperations.GetDictionaryValues("OkbtnStr");
                    OKButton1.Style = (System.Windows.Style)Application.Current.Resources["MsgBtnButtonStyle"];
                    Grid.SetColumn(OKButton1, 0);
                    ButtonGrid.Children.Add(OKButton1);
                    Button CancelButton1 = new Button();
                    CancelButton1.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    CancelButton1.Content = StringOperations.GetDictionaryValues("CancelbtnStr");
                    CancelButton1.Style = (System.Windows.Style)Application.Current.Resources["MsgBtnButtonStyle"];
                    CancelButton1.Click += new RoutedEventHandler(CancelButton1_Click);
                    Grid.SetColumn(CancelButton1, 1);
                    ButtonGrid.Children.Add(CancelButton1);
                    break;
                // Yes reuses the OK handler, so it sets DialogResult true, and the pair is laid
                // out like the OK/Cancel pair.
                case MessageBoxButton.YesNo:
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    Button YesButton2 = new Button();
                    YesButton2.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    YesButton2.Click += new RoutedEventHandler(OKButton_Click);
                    YesButton2.Content = StringOperations.GetDictionaryValues("YesbtnStr");
                    YesButton2.Style = (System.Windows.Style)Application.Current.Resources["MsgBtnButtonStyle"];
                    Grid.SetColumn(YesButton2, 0);
                    ButtonGrid.Children.Add(YesButton2);
                    Button NoButton2 = new Button();
                    NoButton2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    NoButton2.Content = StringOperations.GetDictionaryValues("NobtnStr");
                    NoButton2.Style = (System.Windows.Style)Application.Current.Resources["MsgBtnButtonStyle"];
                    // No uses the Cancel handler and sets DialogResult false.
                    NoButton2.Click += new RoutedEventHandler(CancelButton1_Click);
                    Grid.SetColumn(NoButton2, 1);
                    ButtonGrid.Children.Add(NoButton2);
                    break;
                // With three equal columns each button is centred in its own column; only Cancel
                // here uses CancelButton2_Click, which lets the caller tell it from No.
                case MessageBoxButton.YesNoCancel:
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    Button YesButton1 = new Button();
                    YesButton1.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    YesButton1.Click += new RoutedEventHandler(OKButton_Click);
                    YesButton1.Content = StringOperations.GetDictionaryValues("YesbtnStr");
                    YesButton1.Style = (System.Windows.Style)Application.Current.Resources["MsgBtnButtonStyle"];
                    Grid.SetColumn(YesButton1, 0);
                    ButtonGrid.Children.Add(YesButton1);
                    Button NoButton1 = new Button();
                    NoButton1.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    NoButton1.Content = StringOperations.GetDictionaryValues("NobtnStr");
                    NoButton1.Style = (System.Windows.Style)Application.Current.Resources["MsgBtnButtonStyle"];
                    NoButton1.Click += new RoutedEventHandler(CancelButton1_Click);
                    Grid.SetColumn(NoButton1, 1);
                    ButtonGrid.Children.Add(NoButton1);
                    Button CancelButton2 = new Button();
                    CancelButton2.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    CancelButton2.Content = StringOperations.GetDictionaryValues("CancelbtnStr");
                    CancelButton2.Style = (System.Windows.Style)Application.Current.Resources["MsgBtnButtonStyle"];
                    CancelButton2.Click += new RoutedEventHandler(CancelButton2_Click);
                    Grid.SetColumn(CancelButton2, 2);
                    ButtonGrid.Children.Add(CancelButton2);
                    break;
                // Values other than the four handled cases add no columns and no buttons.
                default:
                    break;

            }
		}

		#region PrivateMethod

		/// <summary>
		/// Used by Cancel in the OK/Cancel layout and by No in both Yes/No layouts; it leaves
		/// Result at None.
		/// </summary>
		void CancelButton1_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// Cancel of a Yes/No/Cancel dialog: DialogResult is false, as for No, and Result tells
		/// the two apart.
		/// </summary>
		void CancelButton2_Click(object sender, RoutedEventArgs e)
		{
			this.Result = MessageBoxResult.Cancel;
			this.DialogResult = false;
		}

		void OKButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Setting DialogResult closes a window opened with ShowDialog; if the window was
				// not opened that way, WPF throws InvalidOperationException, which is logged here
				// and not passed on.
				this.DialogResult = true;
			}
			catch (Exception ex)
			{
				LogUpdater.UpdateLogFile("OKButton_Click:" + ex.Message, "");
			}
		}
		#endregion

		#region Property
		/// <summary>
		/// Cancel when the user picked Cancel in a Yes/No/Cancel dialog, otherwise None.
		/// </summary>
		public MessageBoxResult Result { get; private set; }

		/// <summary>
		/// 弹出窗体Title
		/// </summary>
		public new string Title
		{
			// The new modifier hides Window.Title, so the text goes to the MessageBoxTitle element
			// and the native window caption stays unchanged; code holding this dialog as a plain
			// Window reaches the base Title instead.
			get { return MessageBoxTitle.Text; }
			set { MessageBoxTitle.Text = value; }
		}

		/// <summary>
		/// 弹出窗体消息体
		/// </summary>
		public string Message
		{
			// Setting this replaces the message block's whole text, including any bold or second
			// part the constructor added.
			get { return MessageBoxMessage.Text; }
			set { MessageBoxMessage.Text = value; }
		}
		#endregion
	}
}
