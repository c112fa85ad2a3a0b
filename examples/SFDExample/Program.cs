/*
 * Turns the command line into a staging package and hands it to the staging drive manager. The
 * first argument is the target folder, and each following group of four (firmware, comma-separated
 * models, firmware file, config file or a dash) makes one rule. The folder check and the save are
 * printed, then every file under the drive folder is listed with its size.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NGSFDManager;
using NGSolutionGlobals;

namespace SFDExample
{
    //does the calling program's part: builds a staging package from the arguments and saves it to a folder
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Needs the folder plus whole groups of four: 5 or 9 arguments pass, while 6 fails
            // because the 5 after the folder do not divide by 4.
            if (args.Length < 5 || (args.Length - 1) % 4 != 0)
            {
                Console.WriteLine("usage: SFDExample <target-folder> (<firmware> <models> <firmware-file> <config-file or ->)...");
                return 1;
            }

            //one rule per group of four arguments
            SMSPackage package = new SMSPackage();
            for (int i = 1; i < args.Length; i += 4)
            {
                ScannerPlugInVersion plugin = new ScannerPlugInVersion();
                plugin.Firmware = args[i];
                plugin.Models.AddRange(args[i + 1].Split(','));
                plugin.FilePaths[GlobalEnumerations.ScannerPluginFileTypes.firmwarefile] = args[i + 2];

                SMSRule rule = new SMSRule();
                // Ids run 0, 1, 2 in argument order, since each is the rule count before the rule
                // is added.
                rule.Id = package.Rules.Count;
                rule.Plugin = plugin;
                rule.EnableFirmwareDownload = true;
                // A dash means no config file, and ConfigFileSource then stays null.
                rule.EnableConfigureScanner = args[i + 3] != "-";
                if (rule.EnableConfigureScanner)
                    rule.ConfigFileSource = args[i + 3];
                package.Rules.Add(rule);
            }
            package.IsStagingPackageComplete = true;

            string folder = args[0];
            Console.WriteLine("IsSDFFolderExist: " + SFDManager.GetManager().IsSDFFolderExist(package, folder));
            // The empty dictionary gives no rule a default config file.
            Console.WriteLine("SaveSFDPackage: " + SFDManager.GetManager().SaveSFDPackage(package, folder, new Dictionary<int, string>()));

            string drive = Path.Combine(folder, "Motorola_Flash_Drive");
            if (Directory.Exists(drive))
            {
                // Paths are printed relative to the target folder, with sizes in bytes.
                foreach (string file in Directory.GetFiles(drive, "*", SearchOption.AllDirectories))
                    Console.WriteLine(Path.GetRelativePath(folder, file) + " " + new FileInfo(file).Length);
            }
            // Returns 0 whatever the two manager calls reported.
            return 0;
        }
    }
}
