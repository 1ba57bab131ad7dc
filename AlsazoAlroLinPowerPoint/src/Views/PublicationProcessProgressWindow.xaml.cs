/*
 * Shows publication progress over the PowerPoint window through IPublicationProcessProgress.
 * Callers call Show first, then UpdateProgress any number of times, then Done with the published
 * code. Done swaps the progress bar for the code and a close button and returns a task that
 * completes once the user closes the window. The _closed flag and _closeTask source are shared by
 * the Closed handler, Done, Dispose and the close click. This keeps that task completing whichever
 * way or order the window is closed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Interop;
using Ninject;
using Vernacular;

using Alsazo.AlroLin.PowerPoint.Services;

namespace Alsazo.AlroLin.PowerPoint.Views
{
    /// <summary>
    /// Interaction logic for PublicationProcessProgressWindow.xaml
    /// </summary>
    public partial class PublicationProcessProgressWindow : IPublicationProcessProgress, IDisposable
    {
        /// <summary>
        /// Created by Done and completed when the window closes, by the close button or the title
        /// bar, so callers can await the user closing the window.
        /// </summary>
        private TaskCompletionSource<object> _closeTask;
        private bool _closed;
        
        public PublicationProcessProgressWindow()
        {
            InitializeComponent();
            // Runs on every close, including the title bar, so it marks the window closed and
            // completes any task from Done; TrySetResult does nothing if that task is already
            // complete.
            Closed += (sender, e) => { _closed = true; _closeTask?.TrySetResult(null); };
        }
        
        void IPublicationProcessProgress.Show()
        {
            Topmost = true;
            codeBox.Visibility = System.Windows.Visibility.Collapsed;
            message.Text = Catalog.GetString("Saving presentation...", "Message while showing the publication process progress window");
            close.Text = Catalog.GetString("Close", "Close the publication process progress window when done");

            // Setting the PowerPoint active window's handle as the WPF Owner keeps this window
            // tied to PowerPoint's window rather than standing alone.
            var application = ThisAddIn.Services.Get<IPowerPoint>().Application;
            var window = new OfficeWin32Window(application.ActiveWindow);
            var handle = window.Handle;
            var interopHelper = new WindowInteropHelper(this) { Owner = handle };

            Show();
        }
        
        Task IPublicationProcessProgress.Done(string code)
        {
            PercentageLabel.Visibility = System.Windows.Visibility.Collapsed;
            message.Text = string.Format(Catalog.GetString("Please forward this ID to your audience. With this ID your audience can download the presentation on Alrolin.com", "Message in the publication process progress window, when done"),
                PresentationDecorator.InfoSlideFirstIndex);
            
            codeBox.Visibility = System.Windows.Visibility.Visible;
            // For example, a code of "AB12" displays as "Alrolin ID: AB12", with the label text
            // translated.
            codeBox.Text = string.Format(Catalog.GetString("Alrolin ID") + ": {0}", code);
            
            
            progress.Visibility = System.Windows.Visibility.Collapsed;
            closeBorder.Visibility = System.Windows.Visibility.Visible;

            // A fresh source on every Done call, so the returned task belongs to this call; closing
            // the window completes it, and a window already closed completes it here.
            _closeTask = new TaskCompletionSource<object>();
            if (_closed) _closeTask.SetResult(null);

            return _closeTask.Task;
        }

        void IPublicationProcessProgress.UpdateProgress(int percentage = -1)
        {
            // The default of -1 switches to an indeterminate bar and hides the percentage label.
            if (percentage == -1)
            {
                PercentageLabel.Visibility = System.Windows.Visibility.Collapsed;
                progress.IsIndeterminate = true;
                return;
            }

            // Any other value outside 0 to 100 is ignored, so the bar keeps its previous state.
            if(percentage < 0 || percentage > 100)
                return;

            // For example, 42 gives a determinate bar at 42 out of 0 to 100, with the label shown.
            progress.IsIndeterminate = false;
            progress.Minimum = 0;
            progress.Maximum = 100;
            progress.Value = percentage;
            PercentageLabel.Visibility = System.Windows.Visibility.Visible;
        }
        
        void IDisposable.Dispose()
        {
            // Dispose after the user has already closed the window does nothing, because the
            // Closed handler has set the flag.
            if (_closed)
                return;

            Close();
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _closed = true;
            this.Close();
            // Close raises Closed, whose handler may already have completed the task; TrySetResult
            // then returns false instead of throwing.
            _closeTask.TrySetResult(null);
        }
    }
}
