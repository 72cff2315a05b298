using System.IO;
using System.Windows;
using System.Windows.Forms;
using ZALRIVIO.CustomEntities;

namespace ZALRIVIO
{
    /// <summary>
    /// Asks where the changed pictures are saved and which of them.
    /// </summary>
    public partial class ReplaceOriginalWindow : Window
    {
        /// <summary>
        /// Gets whether the originals are overwritten or the pictures go to another folder.
        /// </summary>
        public ImageSaveSelectionOption FolderOption { get; protected set; }

        /// <summary>
        /// Gets the folder to save in when FolderOption is SaveToDiffFolder.
        /// </summary>
        public string SaveInFolderPath { get; protected set; }

        /// <summary>
        /// Gets which pictures are saved.
        /// </summary>
        public ImageSaveOptions SaveOption { get; protected set; }

        public ReplaceOriginalWindow()
        {
            InitializeComponent();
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

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(dialog.SelectedPath))
                {
                    _uiSelectedFolderPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void _uiOkButton_Click(object sender, RoutedEventArgs e)
        {
            FolderOption = _uiSaveToDiffFolder.IsChecked == true ? ImageSaveSelectionOption.SaveToDiffFolder : ImageSaveSelectionOption.Overwrite;
            SaveInFolderPath = _uiSelectedFolderPath.Text.Trim();

            // Saving to another folder needs a folder; without one a red asterisk appears and the
            // dialog stays open.
            if (FolderOption == ImageSaveSelectionOption.SaveToDiffFolder && string.IsNullOrEmpty(SaveInFolderPath))
            {
                _uiError.Text = "*";
                _uiError.Visibility = Visibility.Visible;
                return;
            }

            if (_uiSelectedModifiedPictures.IsChecked == true)
            {
                SaveOption = ImageSaveOptions.SelectedModifiedPictures;
            }
            else if (_uiAllPictures.IsChecked == true)
            {
                SaveOption = ImageSaveOptions.AllPictures;
            }
            else
            {
                SaveOption = ImageSaveOptions.AllModifiedPictures;
            }

            DialogResult = true;
            Close();
        }

        private void _uiCancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
