using System.Collections.Generic;
using ZALRIVIO.Utilities;

namespace ZALRIVIO.Schema
{
    /// <summary>
    /// The window settings kept between runs. A flag left null was not stored, and the window
    /// takes its default for it.
    /// </summary>
    public class ZALRIVIOConfigSchemaEntity
    {
        /// <summary>
        /// Gets or sets whether the context help is shown.
        /// </summary>
        public bool? IsContextHelpShown { get; set; }

        /// <summary>
        /// Gets or sets whether the folder pane is expanded.
        /// </summary>
        public bool? IsFolderPaneExpanded { get; set; }

        /// <summary>
        /// Gets or sets whether the EXIF property pane is expanded.
        /// </summary>
        public bool? IsExifPropertyPaneExpanded { get; set; }

        /// <summary>
        /// Gets or sets whether the photo collection pane is expanded.
        /// </summary>
        public bool? IsPhotoCollectionPaneExpanded { get; set; }

        /// <summary>
        /// Gets or sets whether side by side mode is selected rather than single mode.
        /// </summary>
        public bool? IsSideBySideModeSelected { get; set; }

        /// <summary>
        /// Gets or sets whether the start wizard is shown.
        /// </summary>
        public bool? IsShowWizard { get; set; }

        /// <summary>
        /// Gets or sets the open folders, in the order they are reopened.
        /// </summary>
        public List<FolderEntity> Folders { get; set; }
    }
}
