using System.Windows;
using System.Windows.Controls;

namespace ZALRIVIO
{
    /// <summary>
    /// Interaction logic for ZALRIVIOSplashScreen.xaml
    /// </summary>
    public partial class ZALRIVIOSplashScreen : Window
    {
        /// <summary>
        /// InitializeComponent loads the XAML, which creates the _uiCompany and _uiCopyRight
        /// labels.
        /// </summary>
        public ZALRIVIOSplashScreen()
        {
            InitializeComponent();
        }
    }
}
