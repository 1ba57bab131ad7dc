/*
 * Shows a modal message box: the static Show creates a window, fills its message and button text,
 * then blocks in ShowDialog until the window closes.
 */
using System.Windows.Input;

namespace Alsazo.AlroLin.PowerPoint.Views
{
    /// <summary>
    /// Interaction logic for AlroLinMessageBox.xaml
    /// </summary>
    public partial class AlroLinMessageBox
    {
        public AlroLinMessageBox()
        {
            InitializeComponent();
        }
        
        public static void Show(string messageText, string buttonText)
        {
            var alroLinMessageBox = new AlroLinMessageBox();
            alroLinMessageBox.SetMessageText(messageText);
            alroLinMessageBox.SetButtonText(buttonText);
            alroLinMessageBox.ShowDialog();
        }

        /// <summary>
        /// Releasing the left mouse button over the confirm border closes the window, which lets
        /// the ShowDialog call in Show return.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void SetMessageText(string messageText)
        {
            message.Text = messageText;
        }

        private void SetButtonText(string buttonText)
        {
            btnConfirm.Text = buttonText;
        }
    }
}
