/*
 * Checks a remote manifest for a newer product version and shows update prompts. The constructor
 * downloads the manifest over HTTP and deserializes it. It keeps the manifest in UpdateManifest
 * only when the manifest's version is above the running one, so a non-null UpdateManifest means an
 * update is offered. A download or deserialization failure ends as a null manifest rather than an
 * exception.
 */
using System;
using System.Net;
using System.Windows.Forms;
using ZALRIVIO.SerializationExtensions;
using System.IO;
using System.Text;
namespace ZALRIVIO.AutoUpdate
{
    public class ProductUpdate
    {
        public ProductUpdateManifest UpdateManifest { get; protected set; }
        
        private Version _currentVersionNumber = new Version(1, 0, 0, 0);
        /// <summary>
        /// This stays empty, and UpdateManifest stays null, when the constructor gets a null or
        /// empty URL.
        /// </summary>
        private string _productUpdateManifestUrl = string.Empty;

        public ProductUpdate(string productUpdateManifestUrl, Version currentVersionNumber) {

            if (!string.IsNullOrEmpty(productUpdateManifestUrl))
            {
                _productUpdateManifestUrl = productUpdateManifestUrl;
                _currentVersionNumber = currentVersionNumber;

                this.UpdateManifest = this.GetProductUpdateManifest();
                if (this.UpdateManifest != null) 
                {
                    Version productVersion = new Version(this.UpdateManifest.Version);
                    if (currentVersionNumber.CompareTo(productVersion) >= 0) {
                        this.UpdateManifest = null;
                    }
                }
            }        
        }

        private ProductUpdateManifest GetProductUpdateManifest()
        {
            try
            {
                Uri productUri = new Uri(this._productUpdateManifestUrl);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(productUri);
                webRequest.Method = "GET";
                // Sixty seconds, in milliseconds. A timeout throws, and the catch below turns it
                // into null like any other failure.
                webRequest.Timeout = 60000;

                string serializedText;
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                using (StreamReader productUpdateFile = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    serializedText = productUpdateFile.ReadToEnd();
                }

                if (!string.IsNullOrEmpty(serializedText))
                {
                    return SerializationHelper.DeserializeObject<ProductUpdateManifest>(serializedText, new Type[] { typeof(ProductUpdateManifest) });
                }
                else
                {
                    return null;
                }
            }
            catch 
            {
                return null;
            }
        }

        ///Displays the upgrade message
        public DialogResult DisplayUpgradeMessage(string msg, MessageBoxButtons messageBoxButtons) {

            return MessageBox.Show(msg, "ZALRIVIO", messageBoxButtons);            
        }
    }
}
