/*
 * A serializable holder for one folder path. The constructor sets it, the property can change it
 * later, and the path is never checked.
 */
using System;

namespace ZALRIVIO.Utilities
{
    [Serializable]
    public class FolderEntity
    {
        public string FolderPath { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderEntity"/> class.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        public FolderEntity(string folderPath)
        {
            this.FolderPath = folderPath;
        }
    }

}
