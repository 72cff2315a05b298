/*
 * Persists the tool's interface state in two stores. Three expander flags and a list of folder
 * paths are written to an XML document whose attribute values are each encrypted and whose whole
 * text is encrypted again. That document is saved under a fixed name in a folder beneath the
 * user's local application data. ReadConfigurationFile strips both layers and passes the parsed
 * document to ReadConfigurationFolderNodes. A schema entity is stored separately with
 * DataContractSerializer in a machine-scoped isolated storage file, and reading it falls back to a
 * fresh default entity. Apart from the constructor, every member is static, and the write path
 * creates the folder itself, so no instance is needed.
 */
#region using ...

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using ZALRIVIO.Utilities;
using ZALRIVIO.CustomEntities;
using ZALRIVIO.Licence;
using ZALRIVIO.Schema;

#endregion

namespace ZALRIVIO
{
    public class ConfigurationToSave
    {
        /// <summary>
        /// File name for the encrypted XML settings inside _directoryPathToStore; reader and writer
        /// both combine it with that folder, so renaming it orphans existing saved settings.
        /// </summary>
        const string configurationFileName = "ZALRIVIO.dll";

        /// <summary>
        /// Only ensures the storage folder exists; the static read and write methods do not depend
        /// on an instance being created first.
        /// </summary>
        public ConfigurationToSave()
        {
            if (!Directory.Exists(_directoryPathToStore))
            {
                Directory.CreateDirectory(_directoryPathToStore);
            }
        }

        #region Reading Configuration File

        public static void ReadConfigurationFile(
            out bool isFolderExpanded,
            out bool isPropertyExpanded,
            out bool isDirectoryExpanded,
            out List<FolderEntity> folders
        )
        {
            // Defaults mean a missing file yields all three sections expanded and an empty folder
            // list rather than unassigned out values.
            isFolderExpanded = isPropertyExpanded = isDirectoryExpanded = true;

            folders = new List<FolderEntity>();

            string filePath = string.Empty;

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading cannot fetch external DTDs or entities referenced by the
            // document.
            xmlDoc.XmlResolver = null;
            
            // When the file is absent, nothing is read and the defaults above are returned, so the
            // first run needs no file.
            if (File.Exists(Path.Combine(_directoryPathToStore, configurationFileName)))
            {
                using (TextReader txtRdr = File.OpenText(Path.Combine(_directoryPathToStore, configurationFileName)))
                {
                    // The file holds the whole XML as one encrypted string, written by
                    // WriteConfigurationFile, so it must be decrypted before parsing; LoadXml
                    // throws XmlException on malformed text and nothing here catches it.
                    xmlDoc.LoadXml(CryptographyUtility.Decrypt(txtRdr.ReadToEnd()));
                }

                if (xmlDoc != null)
                {
                    ReadConfigurationFolderNodes(
                        xmlDoc, out isFolderExpanded, out isPropertyExpanded, out isDirectoryExpanded, out folders);
                }
            }
        }

        private static void ReadConfigurationFolderNodes(
            XmlDocument xmlDoc,
            out bool isFolderExpanded,
             out bool isPropertyExpanded,
             out bool isDirectoryExpanded,
             out List<FolderEntity> folders)
        {
            // Reset again so any expander node that is missing, duplicated or lacks IsExpanded
            // leaves its flag true.
            isFolderExpanded = isPropertyExpanded = isDirectoryExpanded = true;

            folders = new List<FolderEntity>();

            XmlNodeList selectedNodes = null;
            string encStr = string.Empty, isExpandedStr = string.Empty;

            selectedNodes = xmlDoc.SelectNodes("/ZALRIVIO/FolderExpander");
            // Only exactly one matching node counts; two FolderExpander elements are ignored and
            // the flag stays true.
            if (selectedNodes != null &&
                selectedNodes.Count == 1 && selectedNodes[0].Attributes.GetNamedItem("IsExpanded") != null)
            {
                isExpandedStr = CryptographyUtility.Decrypt(selectedNodes[0].Attributes.GetNamedItem("IsExpanded").Value);
                // The writer stores Encrypt("1") or Encrypt("0"), so a decrypted "0" means
                // collapsed; any other value, including an empty string, keeps the section
                // expanded.
                if (string.Compare(isExpandedStr, "0", true) == 0)
                {
                    isFolderExpanded = false;
                }
            }

            selectedNodes = xmlDoc.SelectNodes("/ZALRIVIO/PropertyExpander");
            if (selectedNodes != null &&
                selectedNodes.Count == 1 && selectedNodes[0].Attributes.GetNamedItem("IsExpanded") != null)
            {
                isExpandedStr = CryptographyUtility.Decrypt(selectedNodes[0].Attributes.GetNamedItem("IsExpanded").Value);
                if (string.Compare(isExpandedStr, "0", true) == 0)
                {
                    isPropertyExpanded = false;
                }
            }

            selectedNodes = xmlDoc.SelectNodes("/ZALRIVIO/DirectoryExpander");
            if (selectedNodes != null &&
                selectedNodes.Count == 1 && selectedNodes[0].Attributes.GetNamedItem("IsExpanded") != null)
            {
                isExpandedStr = CryptographyUtility.Decrypt(selectedNodes[0].Attributes.GetNamedItem("IsExpanded").Value);
                if (string.Compare(isExpandedStr, "0", true) == 0)
                {
                    isDirectoryExpanded = false;
                }
            }

            // Each Folder element with a Path attribute becomes one FolderEntity, added in
            // document order; elements without Path are skipped entirely.
            selectedNodes = xmlDoc.SelectNodes("/ZALRIVIO/Folders/Folder");
            if (selectedNodes != null && selectedNodes.Count > 0)
            {
                string folderPath = string.Empty;
                bool isFolderSelected = false;
                FolderEntity folderEntity;

                foreach (XmlElement folderNode in selectedNodes)
                {
                    if (folderNode.Attributes["Path"] != null)
                    {
                        // Path values are individually encrypted on top of the whole-file
                        // encryption, so each one needs its own Decrypt call.
                        folderPath = CryptographyUtility.Decrypt(folderNode.Attributes.GetNamedItem("Path").Value);

                        isFolderSelected = false;

                        if (folderNode.Attributes.GetNamedItem("IsSelected") != null)
                        {
                            encStr = folderNode.Attributes.GetNamedItem("IsSelected").Value;
                            CryptographyUtility.Decrypt(encStr);
                        }

                        folderEntity = new FolderEntity(folderPath);
                        folders.Add(folderEntity);

                        if (folderNode.ChildNodes != null && folderNode.ChildNodes.Count > 0)
                        {
                            // Only elements that actually have children are handed to
                            // ReadFolderNodes, which walks one level of those children.
                            ReadFolderNodes(folderNode, folderEntity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visits each direct child of the given folder node and decrypts the Path and IsSelected
        /// attributes of those that carry a Path.
        /// </summary>
        private static void ReadFolderNodes(XmlNode parentFolderNode, FolderEntity parentFolderEntity)
        {
            string folderPath = string.Empty;
            bool isFolderSelected = false;
            string encStr = string.Empty;

            foreach (XmlNode childNodes in parentFolderNode.ChildNodes)
            {
                if (childNodes.Attributes["Path"] != null)
                {
                    folderPath = CryptographyUtility.Decrypt(childNodes.Attributes.GetNamedItem("Path").Value);

                    isFolderSelected = false;

                    if (childNodes.Attributes.GetNamedItem("IsSelected") != null)
                    {
                        encStr = childNodes.Attributes.GetNamedItem("IsSelected").Value;
                        CryptographyUtility.Decrypt(encStr);
                    }

                    new FolderEntity(folderPath);
                }
            }
        }

        #endregion

        #region Writing Configuration File

        public static void WriteConfigurationFile(
            bool isFolderExpanded,
            bool isPropertyExpanded,
            bool isDirectoryExpanded,
            List<FolderEntity> folders)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // The root is never appended to xmlDoc; only its OuterXml is used below, so the
            // document serves purely as an element factory.
            XmlElement root = xmlDoc.CreateElement("ZALRIVIO");

            XmlElement folderExpanderNode = xmlDoc.CreateElement("FolderExpander");
            // Booleans are stored as "1" or "0" before encryption, which is the form
            // ReadConfigurationFolderNodes compares against.
            folderExpanderNode.SetAttribute("IsExpanded", CryptographyUtility.Encrypt(isFolderExpanded ? "1" : "0"));
            root.AppendChild(folderExpanderNode);

            folderExpanderNode = xmlDoc.CreateElement("PropertyExpander");
            folderExpanderNode.SetAttribute("IsExpanded", CryptographyUtility.Encrypt(isPropertyExpanded ? "1" : "0"));
            root.AppendChild(folderExpanderNode);

            folderExpanderNode = xmlDoc.CreateElement("DirectoryExpander");
            folderExpanderNode.SetAttribute("IsExpanded", CryptographyUtility.Encrypt(isDirectoryExpanded ? "1" : "0"));
            root.AppendChild(folderExpanderNode);

            // The Folders element is always written, even when the list is null or empty, so the
            // reader finds no Folder children and returns an empty list.
            XmlElement folderNode = xmlDoc.CreateElement("Folders");
            root.AppendChild(folderNode);

            if (folders != null && folders.Count > 0)
            {
                XmlElement folderChildNode = null;

                foreach (FolderEntity currentFolder in folders)
                {
                    folderChildNode = xmlDoc.CreateElement("Folder");
                    // Only the top-level path of each entity is written, one flat Folder element
                    // per list item.
                    folderChildNode.SetAttribute("Path", CryptographyUtility.Encrypt(currentFolder.FolderPath));
                    
                    folderNode.AppendChild(folderChildNode);
                }
            }

            // Re-checked here because the static writer can run without the constructor ever being
            // called.
            if (!Directory.Exists(_directoryPathToStore))
            {
                Directory.CreateDirectory(_directoryPathToStore);
            }

            // CreateText overwrites any existing file, so each save fully replaces the previous
            // settings.
            using (TextWriter tw = File.CreateText(Path.Combine(_directoryPathToStore, configurationFileName)))
            {
                // The outer layer of encryption wraps the complete XML text, mirroring the single
                // Decrypt call in ReadConfigurationFile.
                tw.Write(CryptographyUtility.Encrypt(root.OuterXml));
            }
        }

        private static void ConfigureFoldersToWrite(XmlElement parentXmlElement, FolderEntity parentFolderEntity, XmlDocument xmlDoc)
        {
        }

        /// <summary>
        /// This method stores the ZALRIVIOConfigSchemaEntity to IsolatedStorage
        /// </summary>
        public static void WriteConfigurationToIsolatedStorage(ZALRIVIOConfigSchemaEntity zalrivioConfigSchemaEntity)
        {
            // A null entity writes nothing, leaving any previously saved file untouched.
            if (zalrivioConfigSchemaEntity != null)
            {
                // Must match the name used in ReadConfigurationFileFromIsolatedStorage, or saved
                // settings are never found.
                String configFileName = "ZALRIVIOConfigSetting.zap";
                // Assembly plus Machine scope gives one store per assembly identity, shared by all
                // users of the machine. The store is disposed with the stream.
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(
                    IsolatedStorageScope.Assembly | IsolatedStorageScope.Machine, null, null))
                using (Stream stream = new IsolatedStorageFileStream(configFileName, FileMode.Create, isoStore))
                {
                    // Serializes the entity as XML; FileMode.Create above truncates an older,
                    // longer file so no stale bytes remain.
                    DataContractSerializer serializer = new DataContractSerializer(typeof(ZALRIVIOConfigSchemaEntity));
                    serializer.WriteObject(stream, zalrivioConfigSchemaEntity);
                }
            }
        }

        /// <summary>
        /// This method reads the configuration file from isolated storage and returns the ZALRIVIOConfigSchemaEntity.
        /// </summary>
        public static ZALRIVIOConfigSchemaEntity ReadConfigurationFileFromIsolatedStorage()
        {
            // Returned as is when no saved file exists or when the stored data cannot be
            // deserialized.
            ZALRIVIOConfigSchemaEntity configurationEntity = new ZALRIVIOConfigSchemaEntity();

            String configFileName = "ZALRIVIOConfigSetting.zap";
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(
                    IsolatedStorageScope.Assembly | IsolatedStorageScope.Machine, null, null))
            {
                // GetFileNames treats the name as a search pattern; an exact name returns one
                // entry when the file exists and none otherwise.
                String[] fileNames = isoStore.GetFileNames(configFileName);

                if (fileNames.Length > 0)
                {
                    using (Stream stream = new IsolatedStorageFileStream(configFileName, FileMode.Open, isoStore))
                    {
                        if (stream != null)
                        {
                            DataContractSerializer serializer = new DataContractSerializer(typeof(ZALRIVIOConfigSchemaEntity));
                            try
                            {
                                // A SerializationException or XmlException, for example from a
                                // truncated or outdated file, is swallowed, so the default entity
                                // from the start of the method is returned instead.
                                configurationEntity = (ZALRIVIOConfigSchemaEntity)serializer.ReadObject(stream);
                            }
                            catch (SerializationException)
                            {
                            }
                            catch (XmlException)
                            {
                            }
                        }
                    }
                }
            }

            return configurationEntity;
        }

        #endregion

        #region Variables

        /// <summary>
        /// Resolved once when the class is first used, for example to LocalApplicationData combined
        /// with "ZALRIVIO"; both the XML settings read and write paths and the constructor use it.
        /// </summary>
        static string _directoryPathToStore = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZALRIVIO");

        #endregion
    }
}
