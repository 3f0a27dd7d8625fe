using System;
using System.Configuration;

namespace PrinoVex.VHDXStorage
{
    internal static class ConfigurationSettings
    {
        /// <summary>
        /// Read once when the class is first used; a missing key gives an empty string, which
        /// matches no product check in SetupReaderForProduct and takes the fallback.
        /// </summary>
        public static string ProductName = ConfigurationManager.AppSettings.Get("Product") ?? string.Empty;
        /// <summary>
        /// 52428800 bytes.
        /// </summary>
        public static long MaxSizeForCarving = 50 * 1024 * 1024;
        public static int PrivateRegionStartOffset = 299;
        public static int PublicRegionStartOffset = 283;
        /// <summary>
        /// 3072 bytes.
        /// </summary>
        public static int PrivHeadOffset = 3 * 1024;
        public static int TOCBlockOffset = 315;
        public static int TOCRegion0Offset = 36;
        /// <summary>
        /// Equals TOCRegion0Offset plus TOCRegionSize: 36 + 34 = 70.
        /// </summary>
        public static int TOCRegion1Offset = 70;
        public static int TOCRegionSize = 34;
        public static int RegionStartLBAOffset = 10;
        public static int RegionSizeLBAOffset = 18;
        public static int SizeOfVBLKOffset = 8;
        public static int HeaderLengthOffset = 12;

        public static bool ToolIsHDDRecovery = false;
        public static bool ToolIsSSDRecovery = false;
        public static bool ToolIsPenDriveRecovery = false;


        /// <summary>
        /// To enable reading WMI for search name of Partition. False on default.
        /// </summary>
        public static bool IsWMIUseForPartitions = false;
        /// <summary>
        /// Gets support for GPT disks. True on default.
        /// </summary>
        public static bool IsGPTSupported = true;
        /// <summary>
        /// Gets support for FAT16 PAartitions. True on default.
        /// </summary>
        public static bool IsFAT16Supported = true;
        /// <summary>
        /// Gets whether the database mode is used. True on default.
        /// </summary>
        public static bool IsDataBaseMode = true;

        /// <summary>
        /// Gets support for ExFAT PAartitions. True on default.
        /// </summary>
        public static bool IsexFATSupported = true;
        /// <summary>
        /// Gets value to create report for NTFS on default.
        /// </summary>
        public static bool IsCSVReportGeneratedForNTFS = false;
        /// <summary>
        /// Gets To Generate Report for FAT32 once it is ready
        /// </summary>
        public static bool IsCSVReportGeneratedForFAT32 = false;
        /// <summary>
        /// Gets To Generate Report for FAT16 once it is ready
        /// </summary>
        public static bool IsCSVReportGeneratedForFAT16 = false;

        /// <summary>
        /// Gets To Generate Report for exFAT once it is ready
        /// </summary>
        public static bool IsCSVReportGeneratedForexFAT = false;

        /// <summary>
        /// Gets To generate Error report for failure files/folders
        /// </summary>
        public static bool IsErrorReportsGenerated = false;

        /// <summary>
        /// Gets To generate reports for Orphans
        /// </summary>
        public static bool IsReportGeneratedForOrphans = false;
        /// <summary>
        /// Gets To set the Folder/File identifiers with RecycledBin or RECYCLE.BIN
        /// </summary>
        public static bool IsRecycledBinFileNameShown = true;

        /// <summary>
        /// Gets set to whether to read Data attribute from the metadata. Else reads allway from the filetable
        /// and assignes objectkeys based 
        /// </summary>
        public static int ConsiderNTFSDataAttributeIndex = 1;

        #region ExFAT
        /// <summary>
        /// Gets the value that indicates wheter Root directory Start Cluster is set as Configuration settings.dll can also exist without this key
        /// </summary>
        public static bool IsExFATRootDirectoryStartClusterSet = false;
        /// <summary>
        /// Gets the value that indicates wheter Root directory Start Cluster is set as Configuration settings.dll can also exist without this key
        /// </summary>
        public static long ExFATRootDirectoryStartCluster = 2;
        #endregion

        /// <summary>
        /// 31457280 bytes; the product is computed in int and fits.
        /// </summary>
        public static long DefaultChunkSizeToWrite = (1024 * 1024 * 30);      

        #region AppConfigurationSettingsReceivers
        /// <summary>
        /// Checks run in order, so a name containing both "Hard Drive" and "SSD" counts as hard
        /// drive. Contains is ordinal and case-sensitive. "3" means no match yet sets the same
        /// flags as "0".
        /// </summary>
        public static string SetupReaderForProduct()
        {
            if (ProductName.Contains("Hard Drive"))
            {
                ToolIsHDDRecovery = true;
                ToolIsSSDRecovery = false;
                ToolIsPenDriveRecovery = false;
                return "0";
            }
            else if (ProductName.Contains("SSD"))
            {
                ToolIsHDDRecovery = false;
                ToolIsSSDRecovery = true;
                ToolIsPenDriveRecovery = false;
                return "1";
            }
            else if (ProductName.Contains("Pen"))
            {
                ToolIsHDDRecovery = false;
                ToolIsSSDRecovery = false;
                ToolIsPenDriveRecovery = true;
                return "2";
            }
            ToolIsHDDRecovery = true;
            ToolIsSSDRecovery = false;
            ToolIsPenDriveRecovery = false;
            return "3";
        }

        public static string GetDateTimeForReports()
        {
            try
            {
                // Colons become slashes, then every slash becomes a dash, e.g. "10:05:00" gives
                // "10-05-00"; the layout follows the current culture.
                return DateTime.Now.ToString().Replace(":", "/").Replace("/", "-");
            }
            catch (Exception)
            {

            }
            // Reached only when formatting throws.
            return string.Empty;
        }

        /// <summary>
        /// Reads a value from the application settings
        /// </summary>
        /// <param name="keyName">Key Value From App.Config</param>
        /// <returns>the value of the key, or null</returns>
        public static string GetSettingValue(string keyName)
        {
            // Stays null when there are no settings, the key is absent, or reading throws.
            string keyValue = null;
            try
            {
                if (System.Configuration.ConfigurationManager.AppSettings != null)
                {
                    if (System.Configuration.ConfigurationManager.AppSettings.Count > 0)
                    {
                        keyValue = System.Configuration.ConfigurationManager.AppSettings[keyName];
                    }
                }

            }
            catch (Exception)
            { }
            finally
            {

            }
            return keyValue;

        }

        /// <summary>
        /// Members take 0 to 7 in declaration order; reordering changes their numeric values.
        /// </summary>
        public enum ReportIndex
        {
            ScanFails,
            Files,
            Folders,
            DuplicateFiles,
            DuplicateFolders,
            PendingFiles,
            PendingFolders,
            Orphans
        }

        /// <summary>
        /// A missing key yields null, bool.Parse(null) throws, and each catch restores the default,
        /// so every key is optional. IsCSVReportGeneratedForexFAT, IsErrorReportsGenerated and the
        /// product flags are not read here.
        /// </summary>
        public static void InitializeSettings()
        {

            try
            {
                // bool.Parse accepts only "True" or "False", case-insensitive with surrounding
                // spaces; "1" or "yes" throw and fall back.
                IsWMIUseForPartitions = bool.Parse(GetSettingValue("IsWMIUseForPartitions"));
            }
            catch (Exception ex)
            {
                IsWMIUseForPartitions = false;
            }

            try
            {
                IsGPTSupported = bool.Parse(GetSettingValue("IsGPTSupported"));
            }
            catch (Exception ex)
            {
                IsGPTSupported = true;
            }

            #region CSVSettings
            try
            {
                IsCSVReportGeneratedForNTFS = bool.Parse(GetSettingValue("IsCSVReportGeneratedForNTFS"));
            }
            catch (Exception ex)
            {
                IsCSVReportGeneratedForNTFS = false;
            }
            try
            {
                IsCSVReportGeneratedForFAT32 = bool.Parse(GetSettingValue("IsCSVReportGeneratedForFAT32"));
            }
            catch (Exception ex)
            {
                IsCSVReportGeneratedForFAT32 = false;
            }
            try
            {
                IsCSVReportGeneratedForFAT16 = bool.Parse(GetSettingValue("IsCSVReportGeneratedForFAT16"));
            }
            catch (Exception ex)
            {
                IsCSVReportGeneratedForFAT16 = false;
            }
            try
            {
                IsReportGeneratedForOrphans = bool.Parse(GetSettingValue("IsReportGeneratedForOrphans"));
            }
            catch (Exception ex)
            {
                IsReportGeneratedForOrphans = false;
            }
            #endregion

            try
            {
                IsFAT16Supported = bool.Parse(GetSettingValue("IsFAT16Supported"));
            }
            catch (Exception ex)
            {
                IsFAT16Supported = true;
            }
            try
            {
                IsRecycledBinFileNameShown = bool.Parse(GetSettingValue("IsRecycledBinFileNameShown"));
            }
            catch (Exception ex)
            {
                IsRecycledBinFileNameShown = true;
            }
            try
            {
                IsDataBaseMode = bool.Parse(GetSettingValue("IsDataBaseMode"));
            }
            catch (Exception ex)
            {
                IsDataBaseMode = true;
            }
            
            try
            {
                IsexFATSupported = bool.Parse(GetSettingValue("IsexFATSupported"));
            }
            catch (Exception ex)
            {
                IsexFATSupported = true;
            }
            #region ExFatsSettings
            try
            {
                ExFATRootDirectoryStartCluster = long.Parse(GetSettingValue("ExFATRootDirectoryStartCluster"));
                // Set only after the parse succeeds; on failure the cluster value keeps what it
                // held before, 2 at start, and only the flag marks it unset.
                IsExFATRootDirectoryStartClusterSet = true;
            }
            catch (Exception ex)
            {
                IsExFATRootDirectoryStartClusterSet = false;
            }
            #endregion

            #region NTFS
            try
            {
                // Any non-integer value restores 1.
                ConsiderNTFSDataAttributeIndex = int.Parse(GetSettingValue("ConsiderNTFSDataAttributeIndex"));
            }
            catch (Exception ex)
            {
                ConsiderNTFSDataAttributeIndex = 1;
            }
            #endregion
        }
        #endregion
    }
}
