// Stand-in for the CustomWindowDialog library's CustomMessageBox: each call shows a plain
// System.Windows.MessageBox, owned by the given window when there is one.
using System.Windows;

namespace CustomWindowDialog
{
    public static class CustomMessageBox
    {
        private const string Caption = "ZALRIVIO";

        public static void ShowError(Window owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Answers Yes or No.
        /// </summary>
        public static MessageBoxResult ShowWarning(Window owner, string message)
        {
            return Show(owner, message, MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Answers Yes, No or Cancel.
        /// </summary>
        public static MessageBoxResult ShowWarningCancel(Window owner, string message)
        {
            return Show(owner, message, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
        }

        private static MessageBoxResult Show(Window owner, string message, MessageBoxButton buttons, MessageBoxImage image)
        {
            if (owner != null)
            {
                return MessageBox.Show(owner, message, Caption, buttons, image);
            }
            return MessageBox.Show(message, Caption, buttons, image);
        }
    }
}
