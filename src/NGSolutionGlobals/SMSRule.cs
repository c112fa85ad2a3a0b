namespace NGSolutionGlobals
{
    //one rule of a package: a scanner plugin and what to stage for it
    public class SMSRule
    {
        /// <summary>
        /// also the key into the default config dictionary that SaveSFDPackage takes
        /// </summary>
        public int Id { get; set; }

        public ScannerPlugInVersion Plugin { get; set; }

        public bool EnableFirmwareDownload { get; set; }

        public bool EnableConfigureScanner { get; set; }

        public string ConfigFileSource { get; set; }
    }
}
