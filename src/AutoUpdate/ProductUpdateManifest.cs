/*
 * Shape for XmlSerializer: the root element is ProductUpdateManifest, and each string property
 * maps to a child element.
 */
using System;
using System.Xml.Serialization;

namespace ZALRIVIO.AutoUpdate
{
    [Serializable]
    [XmlRoot("ProductUpdateManifest")]
    public class ProductUpdateManifest
    {
        public string Version { get; set; }

        public string DownloadLink { get; set; }

        public string FileExtension { get; set; }
    }
}
