/*
 * A WPF message dialog with a hyperlink whose text and target come from two dependency properties,
 * shown modally on top of the active PowerPoint window. Show finds the PowerPoint window handle
 * through OfficeWin32Window and makes it the dialog's owner before calling ShowDialog, and
 * clicking the link opens the URI outside PowerPoint.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Ninject;
using Alsazo.AlroLin.PowerPoint.Services;

namespace Alsazo.AlroLin.PowerPoint.Views
{
	/// <summary>
	/// Interaction logic for HyperlinkMessageBox.xaml
	/// </summary>
	public partial class HyperlinkMessageBox
	{
		public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(HyperlinkMessageBox),
                                        new UIPropertyMetadata(string.Empty));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty NavigateUriProperty =
            DependencyProperty.Register("NavigateUri", typeof(string), typeof(HyperlinkMessageBox),
                                        new UIPropertyMetadata(string.Empty));
        public string NavigateUri
        {
            get { return (string)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }

		public HyperlinkMessageBox()
		{
			this.InitializeComponent();
            // A placeholder that Show replaces, because its object initializer sets Message after
            // this constructor runs.
            this.Message = "The dialog message";
		}

        public static void Show(string title, string text, string uri)
        {
            var window = new HyperlinkMessageBox { Title = title, Message = text, NavigateUri = uri };

            //Get powerpoint window handle
            dynamic activeWindow = ThisAddIn.Services.Get<IPowerPoint>().Application.ActiveWindow;
            var owner = new OfficeWin32Window(activeWindow).Handle;
            var interopHelper = new System.Windows.Interop.WindowInteropHelper(window);
            // Setting Owner through WindowInteropHelper ties the WPF window to a native handle; if
            // FindWindow found no window, the handle is IntPtr.Zero and the dialog gets no owner.
            interopHelper.Owner = owner;
            window.ShowDialog();
        }


		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			Visibility = Visibility.Collapsed;
		}

		private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Starts the link's absolute URI with the shell's default handler and marks the event
			// handled, so WPF does not also try to navigate.
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}
	}
}
