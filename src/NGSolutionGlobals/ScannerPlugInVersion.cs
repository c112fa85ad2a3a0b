using System.Collections.Generic;

namespace NGSolutionGlobals
{
    //a scanner plugin: its firmware name, the models it serves and its files
    public class ScannerPlugInVersion
    {
        /// <summary>
        /// the tests expect "PAAFNS00-001-R00" to be staged as MAAFNS00 under
        /// Staging_Files-MAAFNS00
        /// </summary>
        public string Firmware { get; set; }

        public List<string> Models { get; } = new List<string>();

        public Dictionary<GlobalEnumerations.ScannerPluginFileTypes, string> FilePaths { get; } =
            new Dictionary<GlobalEnumerations.ScannerPluginFileTypes, string>();
    }
}
