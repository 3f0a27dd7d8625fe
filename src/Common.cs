using System;

namespace PrinoVex.VHDXStorage
{
    /// <summary>
    /// Class for declaring constant variables
    /// </summary>
    public static class Common
    {
        public const int MetaDataHeaderSize = 32;
        public const int BootSectorSize = 512;
        public const int DiskSectorSize = 512;
        public const string DefaultAllocationSize = "DefaultAllocationSize";
        /// <summary>
        /// Signatures are held as integers: this one and the metadata one span 8 bytes, the region
        /// table one 4, so each must be read at its own width and byte order.
        /// </summary>
        public const UInt64 FileIdentifierSignature = 0x656C696678646876;
        public const UInt32 RegionTableHeaderSignature = 0x69676572;
        public const UInt64 MetaDataRegionHeaderSignature = 0x617461646174656D;

        /// <summary>
        /// Path Separator in NTFS
        /// </summary>
        public const char PathSeparatorCharacter = '\\';
        /// <summary>
        ///  Null terminating character
        /// </summary>
        public const char NullTerminatedCharacter = '\0';
        /// <summary>
        /// Path Separator in NTFS
        /// </summary>
        public const string PathSeparator = "\\";
        public const string TempStorageFolderName = "Temp";

        /// <summary>
        /// Root folder path that has all unformatted Partitions as subfolders
        /// </summary>
        public const string RootFolderPath = "\\Root-Folder";
        /// <summary>
        /// Root folder name that has all unformatted Partitions as subfolders
        /// </summary>
        public const string RootFolderName = "Partition";
        /// <summary>
        /// Orphan Folder path of plugin, Orphan will have all faulty partitions
        /// </summary>
        public const string OrphanFolderPath = "\\Root-Folder\\Orphan-Folder";
        /// <summary>
        /// Orphan Folder name of plugin, Orphan will have all faulty partitions
        /// </summary>
        public const string OrphanFolderName = "Orphan-Folder";
        /// <summary>
        /// The Lost-Partition folder path, It will have all files/folders whose parent is not known
        /// </summary>
        public const string LostPartitionFolderPath = "\\";
        /// <summary>
        /// The Lost-Partition folder name, It will have all files/folders whose parent is not known
        /// </summary>
        public const string LostPartitionFolderName = "Lost-Partition";
        /// <summary>
        /// Lost-Partition folder will maintain DIR folder to hide all infolder files/folder
        /// </summary>
        public const string GenericParentFolderPath = "\\Lost-Partition\\DIR";
        /// <summary>
        ///  Lost-Partition folder will maintain DIR folder to hide all infolder files/folder
        /// </summary>
        public const string GenericParentFolderName = "DIR";

        /// <summary>
        /// Raw Files parent folder path in tool
        /// </summary>
        public const string RawFilesParentFolderPath = "\\Raw Files";
        /// <summary>
        /// Raw Files parent folder name in tool
        /// </summary>
        public const string RawFilesParentFolderName = "Raw Files";
        /// <summary>
        /// The Raw File parent Folder ID
        /// </summary>
        public const long RawFilesParentFolderID = -2;

        /// <summary>
        /// Size of MFT Record
        /// </summary>
        public const short MFTRecordSize = 1024;
        public const uint MFTFILEIdentifier = 0x454C4946;
        public const string MFTFileName = "$MFT";

        /// <summary>
        /// Default Buffer Size
        /// </summary>
        public const Int32 DefaultBufferSize = 32 * 1024 * 1024;
        /// <summary>
        /// Buffer size
        /// </summary>
        public const Int32 BufferSize = 512 * 1024;
        /// <summary>
        /// Partition entry offset  from boot record
        /// </summary>
        public const Int32 PartitionEntrySizeInBootRecord = 16;
        /// <summary>
        /// The Block size with which the internal stream performs read-write operations
        /// </summary>
        public const int BlockSize = 32 * 1024 * 1024;

        /// <summary>
        /// 134217728 bytes, still below int.MaxValue.
        /// </summary>
        public const int ExportBufferSize = 128 * 1024 * 1024;

        /// <summary>
        /// NTFS deleted folder path in Partition part
        /// </summary>
        public const string DeletedFolderPathSubString = "Partition\\$RECYCLE.BIN\\";
        /// <summary>
        /// The text in parentheses here and below equals the file system labels further down;
        /// FAT_Label is "FAT16", not "FAT".
        /// </summary>
        public const string DeletedFolderPathSubString_FAT16 = "Partition(FAT16)\\$RECYCLE.BIN\\";
        public const string DeletedFolderPathSubString_FAT32 = "Partition(FAT32)\\$RECYCLE.BIN\\";
        public const string DeletedFolderPathSubString_EXFAT = "Partition(exFAT)\\$RECYCLE.BIN\\";
        public const string DeletedFolderPathSubString_NTFS = "Partition(NTFS)\\$RECYCLE.BIN\\";
        /// <summary>
        /// RecycleBinName has a dot and RecycledBinFATFolderName does not, so each matches a
        /// different folder name.
        /// </summary>
        public const string RecycleBinName = "$RECYCLE.BIN";
        public const string RecycledBinFATFolderName = "$RECYCLEBIN";

        #region File System Types in Words
        /// <summary>
        /// These labels also appear inside the recycle-bin path strings above; renaming one means
        /// updating both.
        /// </summary>
        public const string NTFS_Label = "NTFS";
        public const string FAT32_Label = "FAT32";
        public const string FAT_Label = "FAT16";
        public const string exFAT_Label = "exFAT";
        #endregion File System Types in Words
        #region Device Media Types
        public const string RemovableMediumTypeLabel = "Removable Media";
        #endregion Device Media Types
        #region Root Partition labels
        public const string RootDirectoryName_GR = "Existing Partition";
        public const string OrphanDirectoryName_GR = "Other Lost Files";
        #endregion Root Partition labels
        #region Declaration of no of Bytes
        public const int CreatorLength = 256;
        #endregion
        #region Vhdx Header related constants
        /// <summary>
        /// 1048576 is 16 blocks of 64 KiB: file identifier, two headers, two region tables and 11
        /// reserved blocks.
        /// </summary>
        public const int HeaderTotalSize = 1024 * 1024;
        public const int HeaderFileIdentifier = 64 * 1024;
        public const int HeaderSize = 64 * 1024;
        public const int HeaderRegionTableSize = 64 * 1024;
        public const int HeaderReservedSize = 11 * 64 * 1024;

        /// <summary>
        /// Each region starts where the previous 64 KiB block ends: 0, 65536, 131072, 196608,
        /// 262144.
        /// </summary>
        public const int StartOffsetOfFileIdentifier = 0;
        public const int StartOffsetOfHeader1 = HeaderFileIdentifier;
        public const int StartOffsetOfHeader2 = StartOffsetOfHeader1 + HeaderSize;
        public const int StartOffsetOfRegionTable1 = StartOffsetOfHeader2 + HeaderSize;
        public const int StartOffsetOfRegionTable2 = StartOffsetOfRegionTable1 + HeaderRegionTableSize;

        /// <summary>
        /// Entries follow a 16-byte table header, so the first entry is at 196624 in table 1 and
        /// 262160 in table 2.
        /// </summary>
        public const int StartOffsetOfRegionTable1Entries = StartOffsetOfRegionTable1 + 16;
        public const int StartOffsetOfRegionTable2Entries = StartOffsetOfRegionTable2 + 16;
        #endregion Vhdx Header related constants

        #region WMI related constants
        public const string DiskTypeInWMI = "MediaType";
        public const string DeviceIDWMI = "DeviceID";
        public const string SSD_Label = "Solid State Drive";
        #endregion WMI related constants

        #region errorcodes
        internal static int NullPartitionErrorCode = 100;
        internal static int HeaderSignatureNotFound = 101;
        internal static int InconsistentMetaData = 102;
        internal static int FileInUse = 103;
        #endregion errorcodes

        #region errorMessages
        internal static string HeaderNotFoundExceptionMessage = "The VHDX Header was not found";
        internal static string FileInUseMessage = "The VHDX file is being accessed. Close the file and try again.";
        internal static string InconsistentMetaDataMessage = "The metadata is possibly altered.";
        internal static string NullPartitionErrorCodeMessage = "No Partitions were found on the file";
        #endregion errorMessages

        #region Logging
        private static int Count = 0;
        #endregion
        #region Default Partition label
        /// <summary>
        /// String that indicates Volume label if volume Label is empty
        /// </summary>
        public static string DefaultPartitionLabel = "Device";
        #endregion

        #region OOXML Settings file
        public static string OOXMLContentTypeName = "[Content_Types].xml";
        public static string OOXMLOverrideAttributeName = "Override";
        public static string OOXMLPartNameAttribute = "PartName";

        /// <summary>
        /// Matched against the top-level folder in override part names, such as
        /// "/word/document.xml".
        /// </summary>
        public static string XLSXIdentifierInOOXML = "xl";
        public static string DOCXIdentifierInOOXML = "word";
        public static string PPTXIdentifierInOOXML = "ppt";
        #endregion

        #region MetaData Guids
        //Objects of guid struct have null values in their data part. So we need to convert the byte 
        //array to arrays of type int. So ulong[] is being used for declaring the guids.
        public static ulong[] BlockAllocationTableRegion = { 0x2DC27766, 0xF623, 0x4200,
                                     0x084AFD9B5E11649D};
        /// <summary>
        /// Widths match the GUID struct fields: 32, 16, 16 and 64 bits, the last packing eight
        /// bytes into one ulong.
        /// </summary>
        public static ulong[] MetaDataRegion = { 0x8B7CA206, 0x4790, 0x4B9A, 0x6E880F055F57FEB8 };
        public static ulong[] FileParametersMetaData = {0xCAA16737, 0xFA36, 0x4D43, 
                                                            0x6BE744AAF033B6B3};
        public static ulong[] VirtualDiskSizeMetaData = { 0x2FA54224, 0xCD1B, 0x4876, 
                                                            0xB8F43BD8BE5D11B2 };
        public static ulong[] Page83DataMetaData = {0xBECA12AB,0xB2E6,0x4523,0x46C700E009C3EF93};
        public static ulong[] LogicalSectorSizeMetaData = { 0x8141bf1d, 0xa96f, 0x4709,
                                                              0x5FABFAA833F247BA };
        public static ulong[] PhysicalSectorSizeMetaData = { 0xcda348c7, 0x445d, 0x4471, 
                                                               0x56C5515288E9C99C };
        public static ulong[] ParentLocatorMetaData = { 0xa8d35f2d, 0xb30b, 0x454d, 
                                                          0x0CAB3448D8D3F7AB };
        #endregion

    }
}
