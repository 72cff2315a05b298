/*
 * Modal two-page wizard: the first page picks an existing folder and the second chooses whether to
 * fix all items or only selected ones. On page one, Next checks the folder, switches pages and
 * then becomes Finish, which records FixOption and closes with DialogResult true. Cancel closes
 * with false and sets IsCancelled. The caller reads DirectoryFullPath, FixOption, IsCancelled and
 * IsHideWizard after the window closes, and ResetWizard returns it to page one with a new path.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Markup;
using ZALRIVIO.CustomEntities;
using DialogResult = System.Windows.Forms.DialogResult;


namespace ZALRIVIO.Wizard
{
    /// <summary>
    /// Interaction logic for WizardControl.xaml
    /// </summary>
    public partial class WizardControl : Window
    {
        public string DirectoryFullPath { get; protected set; }
        /// <summary>
        /// DefaultValue does not assign the property, so FixOption keeps the enum's default value
        /// until Finish sets it.
        /// </summary>
        [DefaultValue( WizardFixOption.FixAll )]
        public WizardFixOption FixOption { get; protected set; }
        public bool IsCancelled { get; protected set; }
        public bool IsHideWizard { get; protected set; }

        public WizardControl()
        {
            InitializeComponent();

            // Reuses the Back handler to show page one, so every entry point starts from the same
            // layout.
            _uiBackButton_Click(this, null);
        }

        public WizardControl(string directoryPath)
        {
            InitializeComponent();

            DirectoryFullPath = _uiSelectedFolderPath.Text = directoryPath;

            _uiBackButton_Click(this, null);
        }

        public void ResetWizard(string directoryPath)
        {
            // Only the path and the page are reset; FixOption, IsCancelled and IsHideWizard keep
            // their earlier values.
            DirectoryFullPath = _uiSelectedFolderPath.Text = directoryPath;

            _uiBackButton_Click(this, null);
        }

        private void _uiBrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Select a folder";
                dialog.ShowNewFolderButton = true;

                if (!string.IsNullOrEmpty(_uiSelectedFolderPath.Text) && Directory.Exists(_uiSelectedFolderPath.Text))
                {
                    dialog.SelectedPath = _uiSelectedFolderPath.Text;
                }

                // DialogResult here is the WinForms enum from the using alias, not the Window
                // property set in the Next and Cancel handlers.
                DialogResult result = dialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(dialog.SelectedPath))
                {
                    DirectoryFullPath = _uiSelectedFolderPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void _uiBackButton_Click(object sender, RoutedEventArgs e)
        {
            _uiFirstPageGrid.Visibility = Visibility.Visible;
            _uiSecondPageGrid.Visibility = Visibility.Collapsed;

            // The visible page sits in grid row 1 and the hidden one in row 2; the Next handler
            // swaps them.
            _uiFirstPageGrid.SetValue(Grid.RowProperty, 1);
            _uiSecondPageGrid.SetValue(Grid.RowProperty, 2);

            _uiNextButton.Content = "Next";
            _uiNextButton.ToolTip = "Next";

            _uiBackButton.Visibility = Visibility.Collapsed;
        }

        private void _uiNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (_uiSecondPageGrid.Visibility == Visibility.Visible)
            {
                IsCancelled = false;
                // IsChecked is a nullable bool, so both checked and indeterminate pick FixAll;
                // only an explicit false picks FixSelected.
                FixOption = _uiFixAll.IsChecked != false ? WizardFixOption.FixAll : WizardFixOption.FixSelected;
                // Setting Window.DialogResult is only allowed when the window was opened with
                // ShowDialog; otherwise it throws.
                DialogResult = true;
                Close();
            }
            else
            {
                // An empty path or a folder that does not exist keeps page one open and shows the
                // error marker instead.
                if (!string.IsNullOrEmpty(_uiSelectedFolderPath.Text) && Directory.Exists(_uiSelectedFolderPath.Text))
                {
                    DirectoryFullPath = _uiSelectedFolderPath.Text;
                    _uiFirstPageGrid.Visibility = Visibility.Collapsed;
                    _uiSecondPageGrid.Visibility = Visibility.Visible;

                    _uiFirstPageGrid.SetValue(Grid.RowProperty, 2);
                    _uiSecondPageGrid.SetValue(Grid.RowProperty, 1);

                    _uiNextButton.Content = "Finish";
                    _uiNextButton.ToolTip = "Finish";

                    _uiBackButton.Visibility = Visibility.Visible;
                }
                else
                {
                    _uiError.Text = "*";
                    _uiError.Visibility = Visibility.Visible;
                }
            }
        }

        private void _uiCancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = true;
            DialogResult = false;
            Close();
        }

        private void _uiDontShowWizard_Checked(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) state counts as not hiding the wizard.
            if (_uiDontShowWizard.IsChecked != null && _uiDontShowWizard.IsChecked.Value)
            {
                IsHideWizard = true;
            }
            else
            {
                IsHideWizard = false;
            }
        }
    }
}
