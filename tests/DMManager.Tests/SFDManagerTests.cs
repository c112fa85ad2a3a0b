/*
 * Checks the staging drive manager against real files in a temporary folder. Each test builds
 * rules the way the calling program does, with firmware files and scanner config XML written
 * beside them. It then calls SaveSFDPackage or IsSDFFolderExist and inspects the return code, the
 * staging folder and the .STGDAT and .STGCFG files written there. The .STGDAT files are compared
 * byte for byte with the firmware, and the .STGCFG files are read back as staging-config XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using NGSFDManager;
using NGSolutionGlobals;
using Xunit;

namespace DMManager.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary folder, which
    /// Dispose deletes with everything the manager wrote.
    /// </summary>
    public class SFDManagerTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("sfd").FullName;
        private readonly Dictionary<int, string> noDefaults = new Dictionary<int, string>();

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        //a rule as the calling program builds it, with its firmware file written to the temporary folder
        private SMSRule Rule(int id, string firmware, string configFile, params string[] models)
        {
            ScannerPlugInVersion plugin = new ScannerPlugInVersion { Firmware = firmware };
            plugin.Models.AddRange(models);
            // The firmware file is named after the firmware and holds known text, so a staged copy
            // can be compared byte for byte.
            plugin.FilePaths[GlobalEnumerations.ScannerPluginFileTypes.firmwarefile] = Path.Combine(folder, firmware + ".dat");
            File.WriteAllText(plugin.FilePaths[GlobalEnumerations.ScannerPluginFileTypes.firmwarefile], "firmware of " + firmware);
            return new SMSRule
            {
                Id = id,
                Plugin = plugin,
                EnableFirmwareDownload = true,
                EnableConfigureScanner = configFile != null,
                ConfigFileSource = configFile
            };
        }

        private string Config(string name, string body)
        {
            string path = Path.Combine(folder, name + ".xml");
            File.WriteAllText(path, "<scanner-config>" + body + "</scanner-config>");
            return path;
        }

        /// <summary>
        /// Builds the staging folder path the tests expect for a platform, under the drive folder
        /// in the target.
        /// </summary>
        private string Staging(string platform)
        {
            return Path.Combine(folder, "Motorola_Flash_Drive", "Staging_Files-M" + platform);
        }

        /// <summary>
        /// Checks the staging config's metadata: models, a serial number of GENERIC, firmware and
        /// config name. It also checks that attrib_list holds exactly the attributes taken from the
        /// source config.
        /// </summary>
        private static void AssertStagingConfig(string path, string models, string firmware, string configName, string attributes)
        {
            XmlDocument config = new XmlDocument();
            config.Load(path);
            Assert.Equal(models, config.SelectSingleNode("/staging-config/metadata/models").InnerText);
            Assert.Equal("GENERIC", config.SelectSingleNode("/staging-config/metadata/serial-number").InnerText);
            Assert.Equal(firmware, config.SelectSingleNode("/staging-config/metadata/firmware").InnerText);
            Assert.Equal(configName, config.SelectSingleNode("/staging-config/metadata/config-name").InnerText);
            Assert.Equal(attributes, config.SelectSingleNode("/staging-config/attrib_list").InnerXml);
        }

        [Fact]
        public void SaveWritesFirmwareAndStagingConfigOfEachPlugin()
        {
            SMSPackage package = new SMSPackage();
            package.Rules.Add(Rule(1, "PAAFNS00-001-R00", Config("retail",
                "<config-name>Retail</config-name><attrib_list><attribute><id>1</id></attribute></attrib_list>"), "DS4308", "DS4308P"));
            package.Rules.Add(Rule(2, "CAABLS00-002-R01", Config("office",
                "<config-name>Office</config-name><attrib_list><attribute><id>2</id></attribute></attrib_list>"), "LI4278"));

            // Both rules take their config from ConfigFileSource, so the empty defaults play no
            // part.
            Assert.Equal(GlobalEnumerations.IOReturnCodes.NoError, SFDManager.GetManager().SaveSFDPackage(package, folder, noDefaults));

            Assert.Equal(folder, package.Filename);
            // Both rules land in one folder named from the first rule's firmware: PAAFNS00-001-R00
            // gives AAFNS00, and file names swap the leading letter for M, so CAABLS00 becomes
            // MAABLS00.
            string staging = Staging("AAFNS00");
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "PAAFNS00-001-R00.dat")), File.ReadAllBytes(Path.Combine(staging, "MAAFNS00.STGDAT")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "CAABLS00-002-R01.dat")), File.ReadAllBytes(Path.Combine(staging, "MAABLS00.STGDAT")));
            // The two models are expected joined with no separator.
            AssertStagingConfig(Path.Combine(staging, "MAAFNS00.STGCFG"), "DS4308DS4308P", "PAAFNS00-001-R00", "Retail", "<attribute><id>1</id></attribute>");
            AssertStagingConfig(Path.Combine(staging, "MAABLS00.STGCFG"), "LI4278", "CAABLS00-002-R01", "Office", "<attribute><id>2</id></attribute>");
        }

        [Fact]
        public void SaveTakesDefaultConfigSkipsRulesWithoutConfigAndNamesShortFirmware()
        {
            SMSPackage package = new SMSPackage();
            package.Rules.Add(Rule(7, "PAAFNS00-001-R00", null));
            package.Rules.Add(Rule(8, "CAABLS00-002-R01", ""));
            package.Rules.Add(Rule(9, "NBRPUAAC", null));
            Dictionary<int, string> defaults = new Dictionary<int, string>
            {
                { 7, Config("default", "<config-name>Default</config-name><attrib_list/>") }
            };
            Directory.CreateDirectory(Staging("AAFNS00"));
            // The stale file checks that saving clears what the staging folder held before.
            File.WriteAllText(Path.Combine(Staging("AAFNS00"), "old.STGDAT"), "stale");

            // Rule 7 has no config file but takes the default under its id 7.
            Assert.Equal(GlobalEnumerations.IOReturnCodes.NoError, SFDManager.GetManager().SaveSFDPackage(package, folder, defaults));

            string[] written = Directory.GetFiles(Staging("AAFNS00"));
            Array.Sort(written);
            // The old file is gone. Rule 8, with an empty config path, writes nothing, not even
            // its firmware. Rule 9 has no config and no default, so it gets only its firmware,
            // under the name MNBRPU.
            Assert.Equal(new[] { "MAAFNS00.STGCFG", "MAAFNS00.STGDAT", "MNBRPU.STGDAT" }, Array.ConvertAll(written, Path.GetFileName));
            // Rule 7 has no models, so the models element is expected empty.
            AssertStagingConfig(Path.Combine(Staging("AAFNS00"), "MAAFNS00.STGCFG"), "", "PAAFNS00-001-R00", "Default", "");
        }

        [Fact]
        public void SaveReportsMissingFolderEmptyPackageAndBrokenConfig()
        {
            SMSPackage package = new SMSPackage();
            Assert.Equal(GlobalEnumerations.IOReturnCodes.PathNotValidError,
                SFDManager.GetManager().SaveSFDPackage(package, Path.Combine(folder, "missing"), noDefaults));
            Assert.Equal(GlobalEnumerations.IOReturnCodes.NoError, SFDManager.GetManager().SaveSFDPackage(package, folder, noDefaults));
            // An empty package still reports success but creates no drive folder.
            Assert.False(Directory.Exists(Path.Combine(folder, "Motorola_Flash_Drive")));

            package.Rules.Add(Rule(1, "PAAFNS00-001-R00", Config("broken", "<attrib_list/>")));
            // The config has no config-name, so the save is expected to fail with
            // DirectoryCreationError.
            Assert.Equal(GlobalEnumerations.IOReturnCodes.DirectoryCreationError, SFDManager.GetManager().SaveSFDPackage(package, folder, noDefaults));

            //no platform in a first firmware without a dash, nor in a first rule without a plug-in
            package.Rules.Insert(0, Rule(2, "NBRPUAAC", null));
            // The first rule alone decides the platform, so a dash-less first firmware fails the
            // save even though the broken rule behind it is unchanged.
            Assert.Equal(GlobalEnumerations.IOReturnCodes.DirectoryCreationError, SFDManager.GetManager().SaveSFDPackage(package, folder, noDefaults));
            package.Rules[0].Plugin = null;
            Assert.Equal(GlobalEnumerations.IOReturnCodes.DirectoryCreationError, SFDManager.GetManager().SaveSFDPackage(package, folder, noDefaults));
        }

        [Fact]
        public void IsSDFFolderExistTellsWhetherTheStagingFolderIsThere()
        {
            SMSPackage package = new SMSPackage();
            package.Rules.Add(Rule(1, "PAAFNS00-001-R00", null));
            Assert.Equal(GlobalEnumerations.IOReturnCodes.PathNotValidError,
                SFDManager.GetManager().IsSDFFolderExist(package, Path.Combine(folder, "missing")));
            // An incomplete package is reported as corrupt before the folder is looked at.
            Assert.Equal(GlobalEnumerations.IOReturnCodes.SFDFolderCorruptError, SFDManager.GetManager().IsSDFFolderExist(package, folder));

            package.IsStagingPackageComplete = true;
            // The package is complete and nothing is staged yet, so NoError is expected. The
            // unchecked save then creates the staging folder, which the next check reports as
            // existing.
            Assert.Equal(GlobalEnumerations.IOReturnCodes.NoError, SFDManager.GetManager().IsSDFFolderExist(package, folder));
            SFDManager.GetManager().SaveSFDPackage(package, folder, noDefaults);
            Assert.Equal(GlobalEnumerations.IOReturnCodes.PathAlreadyExistsError, SFDManager.GetManager().IsSDFFolderExist(package, folder));

            package.Rules.Insert(0, Rule(2, "NBRPUAAC", null));
            // With no platform in the first rule, the check reports corruption instead of the
            // existing folder.
            Assert.Equal(GlobalEnumerations.IOReturnCodes.SFDFolderCorruptError, SFDManager.GetManager().IsSDFFolderExist(package, folder));
            package.Rules[0].Plugin = null;
            Assert.Equal(GlobalEnumerations.IOReturnCodes.SFDFolderCorruptError, SFDManager.GetManager().IsSDFFolderExist(package, folder));
        }
    }
}
