namespace NGSolutionGlobals
{
    public class GlobalEnumerations
    {
        //results of the staging flash drive file operations
        public enum IOReturnCodes
        {
            NoError,
            PathNotValidError,
            PathAlreadyExistsError,
            DirectoryCreationError,
            /// <summary>
            /// the tests expect this from IsSDFFolderExist for an incomplete package or one without
            /// a platform
            /// </summary>
            SFDFolderCorruptError
        }

        //the files a scanner plugin brings along
        public enum ScannerPluginFileTypes
        {
            firmwarefile
        }
    }
}
