using System;

namespace Globals
{
    /// <summary>
    /// These names build both the registry key and the log folder path, so changing them moves
    /// where settings are read and logs are written.
    /// </summary>
    public static class ApplicationGlobals
    {
        /// <summary>
        /// The product name
        /// 
        /// </summary>
        static public String getProductName()
        {
            return "UC7";
        }

        /// <summary>
        /// The company name
        /// 
        /// </summary>
        static public String getCompanyName()
        {
            return "CydeLin";
        }

        /// <summary>
        /// The major version
        /// 
        /// </summary>
        static public String getVersionMajor()
        {
            return "22";
        }

        /// <summary>
        /// The minor version
        /// 
        /// </summary>
        static public String getVersionMinor()
        {
            return "0";
        }
    }
}
