using System.Collections.Generic;

namespace NGSolutionGlobals
{
    //a scanner staging package: the rules to put on a staging flash drive
    public class SMSPackage
    {
        /// <summary>
        /// the tests expect a successful save to set this to the target folder
        /// </summary>
        public string Filename { get; set; }

        public List<SMSRule> Rules { get; } = new List<SMSRule>();

        /// <summary>
        /// IsSDFFolderExist reports the package as corrupt while this is false
        /// </summary>
        public bool IsStagingPackageComplete { get; set; }
    }
}
