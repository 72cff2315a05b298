using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace ZALRIVIO
{
    /// <summary>
    /// Interaction logic for ZalrivioProgress.xaml
    /// </summary>
    public partial class ZalrivioProgress : Window
    {
        public ZalrivioProgress()
        {
            InitializeComponent();
        }

        private delegate void ShowHideDelegate(Boolean show, String title);
        /// <summary>
        /// Exposed function to show the progress bar. It doesn't update.
        /// </summary>
        public void ShowProgressDialogCrossThread(String title)
        {
            // Invoke is synchronous, so the calling thread waits until the UI thread has applied
            // the change.
            Dispatcher.Invoke(new ShowHideDelegate(ShowHideFunction), DispatcherPriority.Input, true, title);
        }

        /// <summary>
        /// Exposed function to hide the progress bar.
        /// </summary>
        public void HideProgressDialogCrossThread()
        {
            // Hiding restores the default title from the XAML.
            Dispatcher.Invoke(new ShowHideDelegate(ShowHideFunction), DispatcherPriority.Input, false, "Status");
        }

        private delegate void UpdateStatusDelegate(String statusMsg);
        /// <summary>
        /// Exposed function to update on the progress bar.
        /// </summary>
        /// <param name="statusMsg">The status message to show.</param>
        public void UpdateStatusCrossThread(String statusMsg)
        {
            Dispatcher.Invoke(new UpdateStatusDelegate(UpdateStatusFunction), DispatcherPriority.Input, statusMsg);
        }

        // Takes in a boolean whether to show or hide, and displays it
        private void ShowHideFunction(Boolean show, String title)
        {
            Title = title;
            // Cleared on both show and hide, so a new show never starts with a stale message.
            StatusText.Text = String.Empty;
            Visibility = (show) ? Visibility.Visible : Visibility.Hidden;
        }

        // Function to update the status message
        private void UpdateStatusFunction(String statusMsg)
        {
            StatusText.Text = statusMsg;
        }

        // Cancel closing this window. You can only hide it.
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window alive, because a closed WPF window cannot be shown again
            // and later cross-thread calls would fail.
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }
    }
}
