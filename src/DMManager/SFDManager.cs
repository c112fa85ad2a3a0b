using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System.Security;

using NGSolutionGlobals;

namespace NGSFDManager
{
    /// <summary>
    /// Builds the staging folder layout from a package: one folder per platform, holding a .STGDAT
    /// firmware copy and a .STGCFG staging config per plugin name.
    /// </summary>
    public class SFDManager
    {
        #region Singleton GetManager()
        private static SFDManager singleton;
        /// <summary>
        /// Created lazily on the first call; every later caller gets the same instance.
        /// </summary>
        public static SFDManager GetManager()
        {
            if (singleton == null)
            {
                singleton = new SFDManager();
            }
            return singleton;
        }
        #endregion
        #region IsValidSFDPackage
        //validates a SMSPackage based on a SMSPackage
        public bool IsValidSFDPackage(SMSPackage Package)
        {
            return true;
        }

        //validates a SMSPackage based on a filename
        public bool IsValidSFDPackage(string Filepath)
        {
            return true;
        }
        #endregion
        #region SaveSFDPackage
        //converts a given XML configuration file into a staging compliant file format
        //then copies it to the target folder
        public GlobalEnumerations.IOReturnCodes SaveSFDPackage(SMSPackage Package, string FolderPath, Dictionary<int, string> DefaultRuleDictionary)
        {
            if (Directory.Exists(FolderPath) == false)
                return GlobalEnumerations.IOReturnCodes.PathNotValidError;

            //folderpath gets saved to package.filename as a temporary save for project save
            Package.Filename = FolderPath;
            FolderPath += Path.DirectorySeparatorChar + "Motorola_Flash_Drive";

            // An empty rule list returns success without creating the subfolder.
            if (Package.Rules.Count == 0)
                return GlobalEnumerations.IOReturnCodes.NoError;
            try
            {
                //generate new folder location as FolderPath/Platform
                string strTargetPackageFolder =
                    "Staging_Files-M" + Package.Rules[0].Plugin.Firmware.Substring(1,
                    Package.Rules[0].Plugin.Firmware.IndexOf(@"-") - 1);

                FolderPath = FolderPath + Path.DirectorySeparatorChar + strTargetPackageFolder;

                //if the directory exists, just don't create a new one.. clean it first
                if (Directory.Exists(FolderPath))
                {
                    try
                    {
                        // The platform folder is wiped recursively so files from an earlier save
                        // never survive into this one.
                        Directory.Delete(FolderPath, true);
                    }
                    //if things go bad bail out
                    catch (Exception)
                    {
                        return GlobalEnumerations.IOReturnCodes.DirectoryCreationError;
                    }
                }

                Directory.CreateDirectory(FolderPath);

                //generate package for this given Rules with the corect Serial Block and Plugin name as well
                string strPlugin;
                foreach (SMSRule r in Package.Rules)
                {
                    // A rule is used only if it has a plugin and enables at least one action. When
                    // config is enabled, it also needs a non-empty source path.
                    if (!object.ReferenceEquals(r.Plugin, null) && (r.EnableFirmwareDownload || r.EnableConfigureScanner) && (!r.EnableConfigureScanner || !string.IsNullOrEmpty(r.ConfigFileSource)))
                    {
                        // Eight-character firmware uses its first five characters, e.g. "ABCDE123"
                        // gives "MABCDE". Other firmware uses the text between the first character
                        // and the hyphen, as for the folder name.
                        if (r.Plugin.Firmware.Length == 8)
                        {
                            strPlugin = "M"+ r.Plugin.Firmware.Substring(0, 5);
                        }
                        else
                        {
                            strPlugin = "M" + r.Plugin.Firmware.Substring(1,
                            r.Plugin.Firmware.IndexOf(@"-") - 1);
                        }

                        // A missing firmware file is skipped without an error code.
                        if (File.Exists(r.Plugin.FilePaths[GlobalEnumerations.ScannerPluginFileTypes.firmwarefile]))
                        {
                            // Rules sharing a plugin name share one file, and the first copy wins.
                            // File.Copy without overwrite would throw on the second.
                            if (!File.Exists(FolderPath + Path.DirectorySeparatorChar + strPlugin + ".STGDAT"))
                                File.Copy(r.Plugin.FilePaths[GlobalEnumerations.ScannerPluginFileTypes.firmwarefile], FolderPath + Path.DirectorySeparatorChar + strPlugin + ".STGDAT");
                        }

                        // If config is enabled but the source file is missing, control falls
                        // through to the default dictionary branch.
                        if (r.EnableConfigureScanner && File.Exists(r.ConfigFileSource))
                        {
                            // An existing .STGCFG counts as success, so the first rule's config
                            // wins. A failed conversion returns SFDFolderCorruptError and leaves
                            // the files already written in place.
                            if (File.Exists(FolderPath + Path.DirectorySeparatorChar + strPlugin + ".STGCFG") ||
                                ConvertConfigToStagingConfig(r.ConfigFileSource,
                                   FolderPath + Path.DirectorySeparatorChar + strPlugin + ".STGCFG",
                                   r.Plugin) == GlobalEnumerations.IOReturnCodes.NoError)
                                continue;
                            else
                                return GlobalEnumerations.IOReturnCodes.SFDFolderCorruptError;
                        }
                        //we've got a ini default staging configuration file that needs to be saved
                        //to mark this location against, let's look at the Dictionary created earlier
                        else if (DefaultRuleDictionary.ContainsKey(r.Id))
                        {
                            // A missing default file, or an existing target, is skipped silently.
                            if (File.Exists(DefaultRuleDictionary[r.Id]))
                            {
                                if (!File.Exists(FolderPath + Path.DirectorySeparatorChar + strPlugin + ".STGCFG"))
                                {
                                    if (ConvertConfigToStagingConfig(DefaultRuleDictionary[r.Id],
                                       FolderPath + Path.DirectorySeparatorChar + strPlugin + ".STGCFG",
                                       r.Plugin) == GlobalEnumerations.IOReturnCodes.NoError)
                                        continue;
                                    else
                                        return GlobalEnumerations.IOReturnCodes.SFDFolderCorruptError;
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception)
            {
                // Also catches exceptions thrown inside ConvertConfigToStagingConfig, such as bad
                // XML or a missing node, so all of these surface as DirectoryCreationError.
                return GlobalEnumerations.IOReturnCodes.DirectoryCreationError;
            }
            return GlobalEnumerations.IOReturnCodes.NoError;
        }

        //It will Check SFD folder exist or not and if the SFD folder is Corrupted (i.e. there are no sufficient files inside)
        public GlobalEnumerations.IOReturnCodes IsSDFFolderExist(SMSPackage Package, string FolderPath)
        {
            if (Directory.Exists(FolderPath) == false)
                return GlobalEnumerations.IOReturnCodes.PathNotValidError;

            //folderpath gets saved to package.filename as a temporary save for project save
            Package.Filename = FolderPath;

            FolderPath += Path.DirectorySeparatorChar + "Motorola_Flash_Drive";

            // IndexOf < 1 rejects a missing hyphen and a leading hyphen. Either would give
            // Substring a negative length below.
            if (Package.Rules.Count == 0 || Package.IsStagingPackageComplete == false ||
                object.ReferenceEquals(Package.Rules[0].Plugin, null) || Package.Rules[0].Plugin.Firmware.IndexOf(@"-") < 1)
                return GlobalEnumerations.IOReturnCodes.SFDFolderCorruptError;

            //generate new folder location as FolderPath/Platform
            string strTargetPackageFolder =
                "Staging_Files-M" + Package.Rules[0].Plugin.Firmware.Substring(1,
                Package.Rules[0].Plugin.Firmware.IndexOf(@"-") - 1);

            FolderPath = FolderPath + Path.DirectorySeparatorChar + strTargetPackageFolder;

            // Here an existing folder is the abnormal result, and NoError means nothing is staged
            // yet.
            if (Directory.Exists(FolderPath))
                return GlobalEnumerations.IOReturnCodes.PathAlreadyExistsError;

            return GlobalEnumerations.IOReturnCodes.NoError;
        }
        #endregion


        #region ConvertConfigToStagingConfig
        /// <summary>
        /// does the hard work converting a given configuration file to a stage compliant configuration file
        /// </summary>
        /// <param name="sourceConfigFile">location of configuration file on hard drive</param>
        /// <param name="targetStagingConfigFile">where will the staging configuration file be located on the hard drive</param>
        /// <param name="plugIn">the plugin applicable to the src/tgt configuration files</param>
        /// <returns>IOReturnCodes noerror on success</returns>
        private GlobalEnumerations.IOReturnCodes ConvertConfigToStagingConfig(string sourceConfigFile,
                                                                             string targetStagingConfigFile,
                                                                             ScannerPlugInVersion plugIn)
        {
            //open the configuration file as an XmlDocument
            //set the local variables for use later in the routine
            //create a new XmlDocument for the staging configuration file
            //create the XmlDeclaration for the new document
            //create the staging-config element (daddy)
            //append the XmlDeclaration to the staging confgiuration file
            //append the staging-config element
            XmlDocument sourceXmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities in the source file are not fetched.
            sourceXmlDoc.XmlResolver = null;
            XmlDocument targetXmlDoc = new XmlDocument();
            sourceXmlDoc.Load(sourceConfigFile);
            XmlDeclaration d = targetXmlDoc.CreateXmlDeclaration("1.0", null, null);
            targetXmlDoc.AppendChild(d);
            XmlElement stagingconfig = targetXmlDoc.CreateElement("staging-config");
            targetXmlDoc.AppendChild(stagingconfig);


            //create a metadata element to start the staging configuration portion of the file
            //append the metadata element under the root staging config element
            XmlElement metadata = targetXmlDoc.CreateElement("metadata");
            stagingconfig.AppendChild(metadata);

            //create a metadata element that holds the models attribute (that can have many models)
            //append the models element under the metadata element
            XmlElement models = targetXmlDoc.CreateElement("models");
            // One model element per entry, kept in plugin order.
            foreach (string m in plugIn.Models)
            {
                XmlElement model = targetXmlDoc.CreateElement("model");
                model.InnerText = m;
                models.AppendChild(model);
                model = null;
            }
            metadata.AppendChild(models);


            //create a metadata attribute that holds the serial number attribute
            //append the serial number element under the metadata element
            //the serial number is hard coded as GENERIC
            XmlElement serial = targetXmlDoc.CreateElement("serial-number");
            serial.InnerText = "GENERIC";
            metadata.AppendChild(serial);

            //create a metadata element that holds the firmware value for use by the staging application
            //append the firmware element under the metadata element
            XmlElement firmware = targetXmlDoc.CreateElement("firmware");
            firmware.InnerText = plugIn.Firmware;
            metadata.AppendChild(firmware);

            //create a metadata element that holds the config name value from the configuration file
            //append the config name element under the metadata element
            XmlElement cfgname = targetXmlDoc.CreateElement("config-name");
            // Takes the first config-name anywhere in the source. If there is none,
            // SelectSingleNode returns null and this line throws to the caller.
            cfgname.InnerText = sourceXmlDoc.SelectSingleNode("//config-name").InnerText;
            metadata.AppendChild(cfgname);

            //create an staging configuration attribute list that will contain all the attributes and states from the 
            //configuration file
            //get the inner xml from the configuration file and apply it to the staging configuration attribute list
            //append the staging configuration attribute list under the staging configuration parent
            XmlElement attributes = targetXmlDoc.CreateElement("attrib_list");



            // The source markup is copied verbatim as child XML, not as escaped text. A missing
            // attrib_list throws, as above.
            attributes.InnerXml = sourceXmlDoc.SelectSingleNode("//attrib_list").InnerXml;
            stagingconfig.AppendChild(attributes);

            //if the file exists at design time, delete it
            if (File.Exists(targetStagingConfigFile))
            {
                // Deleted so a failure while opening the writer leaves no stale file behind.
                File.Delete(targetStagingConfigFile);
            }

            //create an application textwriter that will write the file using a specified encoding
            //in this case Default (the system's ANSI code page)
            //apply an indented format
            //apply the stagingconfiguration document to the textwriter
            //close the textwriter
            //set the TextWriter to null
            //return that the conversion was successful
            XmlTextWriter w = new XmlTextWriter(targetStagingConfigFile, Encoding.Default);
            w.Formatting = Formatting.Indented;
            targetXmlDoc.Save(w);
            w.Flush();
            w.Close();
            w = null;

            return GlobalEnumerations.IOReturnCodes.NoError;
        }
        #endregion

        private string toXMLString(string source)
        {
            return SecurityElement.Escape(source);
        }
    }
}
