using System;
using System.Runtime.InteropServices;

namespace PrinoVex.VHDXStorage.Core
{
    /*
     * Enum for Virtual hard disk type
     */
    public enum VHDXTypeEnum
    {
        /// <summary>
        /// Members take 0 to 3 in declaration order with None last; reordering changes their
        /// values.
        /// </summary>
        Fixed,
        Dynamic,
        Differencing,
        None,
    }

    /*
     * Directory entry attribute bits
     */
    public enum AttributeBitEnum
    {
        /// <summary>
        /// No [Flags] attribute, so combined values print as plain numbers.
        /// </summary>
        ReadOnly = 1,
        Hidden = 2,
        System = 4,
        VolumeLabel = 8,
        Subdirectory = 16,
        Archive = 32,
        Device = 64,
        Reserved = 128,
        /// <summary>
        /// 15 is ReadOnly, Hidden, System and VolumeLabel together (1+2+4+8); a single-bit test for
        /// ReadOnly also matches 15, so long-name entries are told apart by the whole value.
        /// </summary>
        LongFileName = 15,
    }

    /*
     * Block Allocation Table entry
     */
    public struct BATEntry
    {
        /// <summary>
        /// A byte followed by two 8-byte fields pads to 24 bytes in memory, so this struct cannot
        /// be copied straight from raw entry bytes.
        /// </summary>
        public byte State;
        public UInt64 Reserved;
        public Int64 FileOffsetInMB;
    }

    /*
     * VHDX File Type Identifier
     */
    [StructLayout(LayoutKind.Explicit)]
    public struct FileIdentifier
    {
        /// <summary>
        /// Creator is an array reference, not inline bytes, so only Signature maps onto raw data
        /// and the creator bytes must be copied into the array separately.
        /// </summary>
        [FieldOffset(0)]
        public UInt64 Signature;

        [FieldOffset(8)]
        public Byte[] Creator;
    }

    /// <summary>
    /// 4 + 2 + 2 + 8 = 16 bytes. Data4 packs the last eight bytes into one integer, so its value
    /// depends on the byte order used to read it.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct GUID
    {
        [FieldOffset(0)]
        public UInt32 Data1;

        [FieldOffset(4)]
        public UInt16 Data2;

        [FieldOffset(6)]
        public UInt16 Data3;

        [FieldOffset(8)]
        public UInt64 Data4;
    }

    /*
     * Metadata table entry
     */
    [StructLayout(LayoutKind.Explicit)]
    public struct MetaDataTableEntry
    {
        /// <summary>
        /// A 16-byte GUID then four 32-bit words: 32 bytes per entry.
        /// </summary>
        [FieldOffset(0)]
        public GUID ItemId;

        [FieldOffset(16)]
        public UInt32 Offset;

        [FieldOffset(20)]
        public UInt32 Length;

        /// <summary>
        /// IsUser, IsVirtualDisk, IsRequired and Reserved all read the same 32-bit word at offset
        /// 24; writing one changes the others, and single flags need bit masks.
        /// </summary>
        [FieldOffset(24)]
        public UInt32 IsUser;

        [FieldOffset(24)]
        public UInt32 IsVirtualDisk;

        [FieldOffset(24)]
        public UInt32 IsRequired;

        [FieldOffset(24)]
        public UInt32 Reserved;

        [FieldOffset(28)]
        public UInt32 Reserved2;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct Page83_DataStructure
    {
        [FieldOffset(0)]
        public GUID Page83Data;
    }

    /*
     * Parent locator header
     */
    [StructLayout(LayoutKind.Explicit)]
    public struct ParentLocatorHeaderStructure
    {
        /// <summary>
        /// 16 + 2 + 2 = 20 bytes.
        /// </summary>
        [FieldOffset(0)]
        public GUID LocatorType;

        [FieldOffset(16)]
        public UInt16 Reserved;

        [FieldOffset(18)]
        public UInt16 KeyValueCount;
    }

    /*
     * Region table entry
     */
    [StructLayout(LayoutKind.Explicit)]
    public struct RegionTableEntry
    {
        /// <summary>
        /// 32 bytes per entry, so entry n of table 1 sits at 196624 + 32 * n; n = 2 gives 196688.
        /// </summary>
        [FieldOffset(0)]
        public GUID guid;

        [FieldOffset(16)]
        public UInt64 fileOffset;

        [FieldOffset(24)]
        public UInt32 Length;

        /// <summary>
        /// Required and Reserved alias the same word at offset 28.
        /// </summary>
        [FieldOffset(28)]
        public UInt32 Required;

        [FieldOffset(28)]
        public UInt32 Reserved;
    }

    /*
     * Below are different formats defined in FAT File system
     */

    #region FAT16File System Specific Structures
    namespace FAT16Structure
    {
        /*
        * FAT16 --> Describes the Boot Sector
        * Structure defined is of 512 bytes
        */
        public struct BootSectorOrVBR
        {
            /// <summary>
            /// No explicit layout and an array field, so this struct cannot be overlaid on a raw
            /// 512-byte sector.
            /// </summary>
            public UInt32 JumpInstruction;
            public UInt64 OEMName;
            public UInt16 BytesPerLogicalSector;
            public byte LogicalSectorsPerCluster;
            public UInt16 CountOfReservedLogicalSectors;
            public byte NumberOfCopiesOfFileAllocationTables;
            /// <summary>
            /// Fixed root directory size; at 32 bytes per entry, 512 entries take 16384 bytes.
            /// </summary>
            public UInt16 MaximumRootEntries;
            /// <summary>
            /// Zero when the count exceeds 16 bits; NumberOfSectorsInPartition then holds it.
            /// </summary>
            public UInt16 TotalSector16;
            public byte MediaDescriptor;
            public UInt16 SectorsPerFAT;
            public UInt16 SectorsPerTrack;
            public UInt16 NumberOfHeads;
            public UInt32 NumberOfHiddenSectorsInPartition;
            public UInt32 NumberOfSectorsInPartition;
            public byte DriveNumber;
            public byte Reserved1;
            public byte BootSignature;
            public UInt32 VolumeSerialNumber;
            public Byte[] VolumeLabel;
            public UInt64 FileSystemType;
        }
    }
    #endregion

    #region FAT32 FileSystem Specific Structures
    namespace FAT32Structure
    {
        /*
         * FAT32 --> Describes the Boot Sector
         */
        public struct BootSectorOrVBR
        {
            /// <summary>
            /// No explicit layout and array fields, so this struct cannot be overlaid on a raw
            /// sector.
            /// </summary>
            public UInt32 JumpInstruction;
            public UInt64 OEMName;
            public UInt16 BytesPerLogicalSector;
            public byte LogicalSectorsPerCluster;
            public UInt16 CountOfReservedLogicalSectors;
            public byte NumberOfCopiesOfFileAllocationTables;
            /// <summary>
            /// Zero on FAT32, whose root directory is a cluster chain starting at
            /// StartClusterNumberOfRootDirectory.
            /// </summary>
            public UInt16 MaximumRootEntries;
            public UInt16 Unused;
            public byte MediaDescriptor;
            /// <summary>
            /// Zero on FAT32; the FAT size is in NumberOfSectorsPerFAT.
            /// </summary>
            public UInt16 SectorsPerFAT;
            public UInt16 SectorsPerTrack;
            public UInt16 NumberOfHeads;
            public UInt32 NumberOfHiddenSectorsInPartition;
            public UInt32 NumberOfSectorsInPartition;
            public UInt32 NumberOfSectorsPerFAT;
            public UInt16 Flags;
            public UInt16 VersionOfFAT32Drive;
            public UInt32 StartClusterNumberOfRootDirectory;
            public UInt16 FileInformationSectorNumber;
            public UInt16 BackupBootSectorNumber;
            public Byte[] Reserved;
            public byte LogicalDriveNumberOfPartition;
            public byte Unused1;
            public byte ExtendedSignature;
            public UInt32 SerialNumberOfPartition;
            public Byte[] VolumeNameOfPartition;
            public UInt64 FATName;
            public Byte[] ExecutableCode;
            public UInt16 BootRecordSignature;
        }

        /*
         * FAT32 extensions for File System Information Sector
         */
        public struct FileSystemInformationSectorStructure
        {
            public UInt32 FirstSignature;
            /*
             * 480 bytes
             */
            public Byte[] Unknown1;
            public UInt32 SignatureOfFSInfoSector;
            public UInt32 NumberOfFreeClusters;
            public UInt32 MostRecentlyAllocatedClusterNumber;
            public Byte[] Reserved;
            public UInt16 Unknown2;
            public UInt16 BootRecordSignature;
        }

        /*
        * FAT32 extension Directory Entry
        * */

        [StructLayout(LayoutKind.Explicit, Size = 32)]
        public struct DirectoryEntryStructure
        {
            /// <summary>
            /// ShortFileName (8 bytes) and ShortFileExtension (3 bytes) form the 11-byte 8.3 name;
            /// the fixed buffer needs an unsafe build.
            /// </summary>
            [FieldOffset(0)]
            public UInt64 ShortFileName;

            [FieldOffset(8)]
            public unsafe fixed byte ShortFileExtension[3];

            /// <summary>
            /// 0x0F here marks a long-file-name entry, the value of AttributeBitEnum.LongFileName.
            /// </summary>
            [FieldOffset(11)]
            public byte FileAttributes;

            [FieldOffset(12)]
            public byte Reserved;

            [FieldOffset(13)]
            public byte Unknown2;

            [FieldOffset(14)]
            public UInt16 CreateTime;
            [FieldOffset(16)]
            public UInt16 CreateDate;

            [FieldOffset(18)]
            public UInt16 LastAccessDate;

            /// <summary>
            /// The start cluster is (FirstClusterHigh &lt;&lt; 16) | Location; 0x0001 and 0x0002
            /// give 65538. FAT16 leaves the high word zero.
            /// </summary>
            [FieldOffset(20)]
            public UInt16 FirstClusterHigh;

            [FieldOffset(22)]
            public UInt16 ModifyTime;

            [FieldOffset(24)]
            public UInt16 ModifyDate;

            [FieldOffset(26)]
            public UInt16 Location;

            /// <summary>
            /// 32 bits cap a file at 4294967295 bytes.
            /// </summary>
            [FieldOffset(28)]
            public UInt32 FileSizeInBytes;
        }


        /*
         * FAT32 extensions for Long File Name(LFN) directory entry 
         */
        public struct LongFileNameStructure
        {
            /// <summary>
            /// Each entry carries 13 UTF-16 characters in 26 bytes: 5 + 6 + 2 characters in 10 + 12
            /// + 4 bytes.
            /// </summary>
            public byte SequenceNumber;
            //Only first 10 bytes are for 5 unicode characters
            public Byte[] NameCharacters1;
            public byte Attributes;
            public byte Type;
            public byte CheckSumOfDOSFileName;
            //Next 12 bytes for 6 unicode characters
            public Byte[] NameCharacters2;
            /// <summary>
            /// Zero in long-name entries.
            /// </summary>
            public UInt16 FirstCluster;
            //Next 4 bytes for 2 unicode characters
            public Byte[] NameCharacters3;
        }

        /*
         * Media descriptor values
         */
        public enum MediaDescriptorEnum
        {
            DRDOS1 = 0xE5,
            Tandy2000 = 0xED,
            DRDOS2 = 0xEE,
            DRDOS3 = 0xEF,
            Tapes = 0xF0,
            AltosMSDOS2_11_1 = 0xF4,
            AltosMSDOS2_11_2 = 0xF5,
            AltosMSDOS2_11_3 = 0xF8,
            AltosMSDOS2_11_4 = 0xF9,
            TandyMSDOS = 0xFA,
            MediaDescriptor1 = 0xFB,
            MediaDescriptor2 = 0xFC,
            MediaDescriptor3 = 0xFD,
            MediaDescriptor4 = 0xFE,
            MediaDescriptor5 = 0xFF
        }

    }//End of namespace FAT32Structure
    #endregion

    #region GPT File System Specific Structures
    namespace GPT
    {
        /*
         * GPT Header GUID Partition Table
         */
        [Flags]
        public enum PartitionAttributeBitEnum : ulong
        {
            PlatformRequired = (ulong)0x1L,// 0,
            EFIFirmware = (ulong)0x2L,// 1,
            LegacyBIOSBootable = (ulong)0x4L,// 2,
            ReservedForFutureUse = (ulong)0x0000FFFFFFFFFFF8L,// 3-47
            /// <summary>
            /// Bits 60 to 63 lie inside this mask, so testing against it also matches ReadOnly,
            /// ShadowCopyOfAnotherPartition, Hidden and NoDriveLetterOrDoNotMount.
            /// </summary>
            UsedByIndividualPartitionType = (ulong)0xFFFF000000000000L,// 48-63,
            ReadOnly = (ulong)0x1000000000000000L,// 60,
            ShadowCopyOfAnotherPartition = (ulong)0x2000000000000000L,// 61,
            Hidden = (ulong)0x4000000000000000L,// 62
            NoDriveLetterOrDoNotMount = (ulong)0x8000000000000000L// 63
        }

        /*
         * GPT HEADER
         */
        public struct GPTHeaderStructure
        {
            public Int64 Signature;//Should contain value equal to 'EFI PART'
            public Int32 Revision;
            public Int32 HeaderSize;
            public Int32 CRC32zlibOfHeader;
            public Int32 Reserved1;
            public Int64 CurrentLBA;
            public Int64 BackupLBA;
            public Int64 FirstUsableLBAforPartitions;
            public Int64 LastUsableLBAforPartitions;
            //GUID is 16 bytes long
            public Byte[] DiskGUID;
            /// <summary>
            /// Entry i lies at this LBA times the sector size plus i * SizeOfSinglePartitionEntry;
            /// LBA 2, 512-byte sectors and 128-byte entries put entry 3 at 1024 + 384 = 1408.
            /// </summary>
            public Int64 StartingLBAofArrayOfPartitions;
            public Int64 NumberOfPartitions;
            public Int32 SizeOfSinglePartitionEntry;
            public Int32 CRC32zlibOfPartitions;
            public Byte[] Reserved2;
        }

        /*
         * GPT Partition Entry
         */
        public struct GPTPartitionEntryStructure
        {
            //16 bytes GUID
            public Byte[] PartitionTypeGUID;
            //16 bytes GUID
            public Byte[] UniquePartitionGUID;
            /// <summary>
            /// LastLBA is inclusive: 2048 to 4095 is 2048 sectors, 1048576 bytes at 512 per sector.
            /// </summary>
            public Int64 FirstLBA;
            public Int64 LastLBA;
            public Int64 AttributeFlags;
            //36 Unicode Characters
            public Byte[] PartitionName;
        }

    }//End of namespace GPT

    #endregion

    #region NTFS File System Specific Structures
    namespace NTFS
    {

        /*
         * NTFS Specific Structures
        */
        /*
         * NTFS file attrbute header common to all
         * MFT file attribute headers
         */

        public enum AttributeHeaderFormCode
        {
            Resident = 0x00,
            NonResident = 0x01
        }
        [Flags]
        public enum AttributeHeaderFlagsEnum : int
        {
            /// <summary>
            /// A mask over the whole low byte, not one bit; test it with AND. It overlaps neither
            /// Sparse nor Encrypted.
            /// </summary>
            Compressed = 0x00FF,
            Sparse = 0x8000,
            Encrypted = 0x4000
        }

        /*
         * Resident form of File attribute
         */
        [StructLayout(LayoutKind.Explicit, Size = 24)]
        public struct ResidentAttributeStructure
        {
            /// <summary>
            /// 4+4+1+1+2+2+2+4+2+2 = 24 bytes; the value starts ContentOffset bytes from the
            /// attribute start and runs ContentLength bytes.
            /// </summary>
            [FieldOffset(0)]
            public UInt32 TypeID;

            [FieldOffset(4)]
            public UInt32 AttributeLength;

            [FieldOffset(8)]
            public byte FormCode;

            [FieldOffset(9)]
            public byte NameLength;

            [FieldOffset(10)]
            public UInt16 NameOffset;

            [FieldOffset(12)]
            public UInt16 Flags;

            [FieldOffset(14)]
            public UInt16 AttributeID;

            [FieldOffset(16)]
            public UInt32 ContentLength;

            [FieldOffset(20)]
            public UInt16 ContentOffset;

            [FieldOffset(22)]
            public UInt16 Unused;
        }

        /*
         * Non Resident form of File attribute
         */
        public struct NonResidentAttributeStructure
        {
            /// <summary>
            /// Sequential layout with an array field, so it cannot be overlaid on raw bytes; the
            /// run list starts RunListOffset bytes from the attribute start.
            /// </summary>
            public UInt32 TypeID;
            public UInt32 AttributeLength;
            public byte FormCode;
            public byte NameLength;
            public UInt16 NameOffset;
            public UInt16 Flags;
            public UInt16 AttributeID;
            /// <summary>
            /// StartVCN and EndVCN are inclusive: 0 to 15 covers 16 clusters.
            /// </summary>
            public UInt64 StartVCN;
            public UInt64 EndVCN;
            public UInt16 RunListOffset;
            public UInt16 CompressionUnitSize;
            public UInt32 UchPadding;
            public UInt64 AllocSize;
            public UInt64 RealSize;
            public UInt64 StreamSize;
            public Byte[] DataRunList;
        }

        /*
         * NTFS gives pre-defined attributes which can be titled as metadata
         * * That is all the information about its file system is stored as
         * * attribute.
         */
        public enum AttributesTypeEnum
        {
            Unused = 0x00,
            StandardInformation = 0x10,
            AttributeList = 0x20,
            FileName = 0x30,
            ObjectID = 0x40,
            SecurityDescriptor = 0x50,
            VolumeName = 0x60,
            VolumeInformation = 0x70,
            Data = 0x80,
            IndexRoot = 0x90,
            IndexAllocation = 0xA0,
            Bitmap = 0xB0,
            ReparsePoint = 0xC0,
            EAInformation = 0xD0,
            EA = 0xE0,
            PropertySet = 0xF0,
            LoggedUtilityStream = 0x100
        }//End of pre-defined attributes


        /*
         * NTFS Boot Sector Structure
         */
        public struct PartitionBootSectorStructure
        {
            public UInt32 JMPInstruction;
            public UInt64 OEMID;

            public UInt16 BytesPerSector;
            /*
         * Bytes to Sector and Sector to Cluster Calculation
         * * Sector = 0x200 (i.e 512 decimal can also use sectorlength could be fetched above)
         * * Cluster=0x200 * 0x08 = 4096 
         * * Total Sectors=Total Clusters* 8
         * * So to get start of File System you need to multiply the start Cluster number by Sectors Per Cluster
         */
            public byte SectorsPerCluster;

            public UInt16 ReservedSectorsUnused;

            public UInt32 Unused1;

            public UInt16 UnusedByNTFS;

            public byte MediaDescriptor;
            //Always 0
            public UInt16 Unused2;
            //Sectors per track
            public UInt16 SectorPerTrack;

            public UInt16 NumberOfHeads;

            public UInt32 HiddenSectors;

            public UInt32 Unused3;

            public UInt32 Unused4;

            public UInt64 TotalSectors;
            //MFT cluster Value needs to be multiplied by SectorsPerCluster
            //to get the cluster Number of MFT starting
            public UInt64 MFTClusterNumber;
            //This is for backup
            public UInt64 MFTMirrClusterNumber;

            /// <summary>
            /// Read as a signed byte, a negative value gives a record size of 2^-value bytes, so
            /// 0xF6 (-10) gives 1024, the MFTRecordSize; positive values count clusters.
            /// </summary>
            public byte ClusterPerFileRecordSegment;
            //Not used in NT
            public UInt32 Unused5;

            public byte ClustersPerIndexBuffer;
            //Not used in NT
            public UInt32 Unused6;

            public UInt64 VolumeSerialNumber;
            //Not used in NT
            public UInt32 CheckSumUnused;

            public Byte[] BootstrapCode;

            public UInt16 EndOfSectorMarker;



        }

        /*
         * The MFT File Record	
         */

        [Flags]
        public enum MFTFileRecordFlagsEnum : int
        {
            /// <summary>
            /// A deleted record has InUse clear; IsDirectory can still be set.
            /// </summary>
            InUse = 0x01,
            IsDirectory = 0x02,
            Unknown1 = 0x4,
            Unknown2 = 0x8
        }
        /// <summary>
        /// RecordData is an array reference, not the record body. Before attributes are parsed, the
        /// last two bytes of each 512-byte sector must be restored from the update sequence array;
        /// a 1024-byte record has SizeInWordsOfUpdateSequenceNumber 3, one check value plus one per
        /// sector.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 64)]
        public struct MFTFileRecord
        {
            /*Offset 0*/
            [FieldOffset(0)]
            public UInt32 MagicNumber;
            /*Offset 4*/
            [FieldOffset(4)]
            public UInt16 OffsetToUpdateSequenceNumber;
            /*Offset 6*/
            [FieldOffset(6)]
            public UInt16 SizeInWordsOfUpdateSequenceNumber;
            /*Offset 8*/
            [FieldOffset(8)]
            public UInt64 LogFileSequenceNumber;
            /*Offset 16*/
            [FieldOffset(16)]
            public UInt16 SequenceNumber;
            /*Offset 18*/
            [FieldOffset(18)]
            public UInt16 HardLinkCount;
            /*Offset 20*/
            [FieldOffset(20)]
            public UInt16 OffsetToFirstAttribute;
            /*Offset 22*/
            [FieldOffset(22)]
            public UInt16 Flags;//InUse=1
            /*Offset 24*/
            [FieldOffset(24)]
            public UInt32 RealSizeOfFILERecord;
            /*Offset 28*/
            [FieldOffset(28)]
            public UInt32 AllocatedSizeOfFILERecord;
            /*Offset 32*/
            [FieldOffset(32)]
            public UInt64 FileReferenceToBaseFILERecord;
            /*Offset 40*/
            [FieldOffset(40)]
            public UInt16 NextAttributeId;
            /*Offset 42*/
            [FieldOffset(42)]
            public UInt16 Alignto4ByteBoundary;
            /*Offset 44*/
            [FieldOffset(44)]
            public UInt32 NumberOfthisMFTRecord;
            /*Offset 48*/
            [FieldOffset(48)]
            public Byte[] RecordData;
        }

        /*
         * NTFS Standard Information Attribute
         */
        [Flags]
        public enum StandardOrFileNameAttributeFlagsEnum : int
        {
            ReadOnly = 0x1,
            Hidden = 0x2,
            System = 0x4,
            Value0x08 = 0x8,
            Value0x0010 = 0x10,
            Archive = 0x20,
            Device = 0x40,
            Normal = 0x80,
            Temporary = 0x0100,
            SparseFile = 0x0200,
            ReparsePoint = 0x0400,
            Compressed = 0x0800,
            Offline = 0x1000,
            NotIndexed = 0x2000,
            Encrypted = 0x4000,
            Value0x8000 = 0x8000,
            /// <summary>
            /// The directory bit used in the file-name attribute; Value0x0010 holds the Windows
            /// directory attribute bit.
            /// </summary>
            Directory = 0x10000000,
            IndexView = 0x20000000
        }

        [Flags]
        public enum VolumeFlags : int
        {
            Dirty = 0x0001,
            ResizeLogFile = 0x0002,
            UpgradeOnMount = 0x0004,
            MountedOnNT4 = 0x0008,
            DeleteUSNunderway = 0x0010,
            RepairObjectIds = 0x0020,
            ModifiedbyChkDSK = 0x8000
        }

        [StructLayout(LayoutKind.Explicit, Size = 48)]
        public struct StandardInformationAttributeStructure
        {
            /// <summary>
            /// FILETIME values: 100-nanosecond ticks, as read by DateTime.FromFileTimeUtc.
            /// </summary>
            [FieldOffset(0)]
            public UInt64 DateCreated;

            [FieldOffset(8)]
            public UInt64 DateModified;

            [FieldOffset(16)]
            public UInt64 DateMFTRecordModified;

            [FieldOffset(24)]
            public UInt64 DateAccessed;

            [FieldOffset(32)]
            public UInt32 Flags;

            [FieldOffset(36)]
            public UInt32 MaxVersions;

            [FieldOffset(40)]
            public UInt32 VersionNumber;

            [FieldOffset(44)]
            public UInt32 ClassID;

            [FieldOffset(48)]
            public UInt32 OwnerID;

            [FieldOffset(52)]
            public UInt32 SecurityID;

            [FieldOffset(56)]
            public UInt64 QuotaCharged;

            [FieldOffset(64)]
            public UInt64 UpdateSequenceNumber;
        }

        /*
         *  File Name Attribute Structure
         */
        public struct FileNameAttributeStructure
        {
            /// <summary>
            /// Low 48 bits are the parent's MFT record number and high 16 bits its sequence number;
            /// 0x0005000000000005 gives record 5, sequence 5.
            /// </summary>
            public UInt64 ParentDirectory;
            public UInt64 DateCreated;
            public UInt64 DateModified;
            //MFT refers to master file table
            public UInt64 DateMFTModified;
            public UInt64 DateAccessed;
            public UInt64 LogicalFileSize;
            public UInt64 SizeOnDisk;
            public UInt32 Flags;
            public UInt32 ReparseValue;
            /// <summary>
            /// Counted in UTF-16 characters, so Name spans 2 * NameLength bytes; 12 characters take
            /// 24 bytes.
            /// </summary>
            public byte NameLength;
            public byte NameType;
            public Byte[] Name;
        }


        /* 
         * NTFS Volume Information Attribute Structure
         */
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        public struct VolumeInformationAttributeStructure
        {
            [FieldOffset(0)]
            public UInt64 Unknown1;

            [FieldOffset(8)]
            public byte MajorVersionNumber;

            [FieldOffset(9)]
            public byte MinorVersionNumber;

            /// <summary>
            /// Bits as in VolumeFlags; Dirty (0x0001) set means the volume was not cleanly
            /// unmounted.
            /// </summary>
            [FieldOffset(10)]
            public UInt16 Flags;

            [FieldOffset(12)]
            public UInt32 Unknown2;
        }

    }//End of NTFS Namespace

    namespace NTFSStructure
    {
        /// <summary>
        /// 64 bytes: the last field starts at 56 and spans 8.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 64)]
        public struct DataAttributeStructure
        {
            [FieldOffset(0)]
            public UInt32 TypeIdentifier;

            [FieldOffset(4)]
            public UInt32 AttributeLength;

            [FieldOffset(8)]
            public byte FormCode;

            [FieldOffset(9)]
            public byte NameLength;

            [FieldOffset(10)]
            public UInt16 NameOffset;

            [FieldOffset(12)]
            public UInt16 Flags;//0x00FF- compressed, 0x8000-sparse, 0x4000-encrypted

            [FieldOffset(14)]
            public UInt16 AttributeIdentifier;

            [FieldOffset(16)]
            public UInt64 StartVirtualClusterNumber;

            [FieldOffset(24)]
            public UInt64 EndingVirtualClusterNumber;

            [FieldOffset(32)]
            public UInt16 RunlistOffset;

            [FieldOffset(34)]
            public UInt16 CompressionUnitSize;//0x4 if compressed otherwise zero

            [FieldOffset(36)]
            public UInt32 Unknown1;

            [FieldOffset(40)]
            public UInt64 SizeOfAttributeContent;

            [FieldOffset(48)]
            public UInt64 SizeOnDiskAttributeContent;

            [FieldOffset(56)]
            public UInt64 InitializedSizeOfAttributeContent;

        }

        /*
         * Storage type of a file name
         */
        internal enum FileNameStorageTypeEnum
        {
            /// <summary>
            /// NameType values other than 1 and 2 have no member here.
            /// </summary>
            UnicodeName = 1,
            DOSOldName = 2
        }

    }
    #endregion

    #region exFAT File System Specific Structures
    namespace exFATStructure
    {
        //http://ptgmedia.pearsoncmg.com/imprint_downloads/informit/promotions/bovee-ch10.pdf?os=mac&t=1
        /*
         * exFAT File System - Boot Record Structure
         */
        public struct VolumeBootRecord
        {
            /// <summary>
            /// No explicit layout and array fields, so this struct cannot be overlaid on the raw
            /// boot sector.
            /// </summary>
            public UInt32 JumpBoot;
            public UInt64 FileSystemName;
            /*
             * 53 bytes
             * Should be all Zero's
             * */
            public Byte[] MustBeZero;
            /*
             * Address where partition starts
             * */
            public UInt64 PartitionOffset;
            /*
             * Contains total sector size
             * Cluster Size=Sectors * 2^BytesPerSectorsShiftField.
             * */
            public UInt64 VolumeLength;
            /*
             * The FAT will contain all the entries of all the clusters
             * for achiving that should have at least as much entries/records
             * as there are clusters in the exFAT volume
             * u_32/4 = clusters
             * To calculate number of clusters or sectors for FAT it should be aligned 
             * for speacific multiples mentioned in struct below.
             * */
            public UInt32 FATOffset;
            /// <summary>
            /// FATOffset, FATLength and ClusterHeapOffset count sectors; shift left by
            /// BytesPerSectorShift for bytes, e.g. 2048 &lt;&lt; 9 = 1048576.
            /// </summary>
            public UInt32 FATLength;


            /*
             * 0 - fixed disk
             * 1 - Removable monunted on device loaded as fixed disk eg: SD Cards
             * 2 - Removal device
             * 3 - Actual Removable Media like CD,DVD's.
             * 
             * The Volume Duplicated shows if the exFAT is duplicated or not
             * Will have 2 FAT on in all the cases means 0 and 1
             * */
            /* The Data Represents the First sector of the Data Region
             * * Data region consists of fields SectorsPerCluster*d_32*/
            /*
            * This region consists of sectors that serve as clusters
            * During first format of the volume all blocks in the region need to be set to zero
            * the length of the region is variable
            * Minimum supported length of cluster heap is 64 * 1024 clusters.
            *      // 2^BytesPerSectorShift ≤ OffsetofFirstCluster – BytesPerSectorShift * (FatOffset + FatLength * NumberOfFats) * */
            public UInt32 ClusterHeapOffset;
            /*
             * Volume length represents the sector size so this represents Total clustersizes
             * Also by default the 4 bytes in the fat at postion 2 represents  the 
             * Bitmap Entry
             * All the 4 byte entries after this defines the starting clusters of the  
             * root directory,Upcase table etc on.
             * */
            public UInt32 ClusterCount;
            /// <summary>
            /// Cluster numbers start at 2: cluster N begins at ClusterHeapOffset + ((N - 2)
            /// &lt;&lt; SectorsPerClusterShift) sectors; heap 2048, shift 3 and N = 5 give 2072.
            /// </summary>
            public UInt32 RootDirectoryFirstCluster;
            /*
             * (UInt32)DateTime.Now.Ticks This is used to assign this value
             * */
            public UInt32 VolumeSerialNumber;

            //HighByte - Major revision number,LowByte - Minor revision number
            public UInt16 FileSystemRevision;
            /*
             * *To count the sectors from the start of diask to this sector use 2^BytesPerSectorShift
             * *To Calculate cluster total clustercount = SectorCount/2^SectorsPerClusterShift
             * *To calculate BytesPerCluster =2^(BytesPerSectorShift+SectorsPerClusterShift)
             * */
            public UInt16 VolumeFlags;
            /*
             * 9-512,10-1024,11-2048,12-4096 But in our case it is going to have 10
             * */
            public byte BytesPerSectorShift;

            //3 = 8 SectorsPerCluster
            public byte SectorsPerClusterShift;
            //0 = 1,all other values reserved
            public byte NumberOfFATS;

            public byte DriveSelect;
            //The actual Percentage of Cluster Heap in total Volume
            public byte PercentageInUse;
            /*
            7 bytes(52 hex)
            Should be Zero
            while using checkdsk utilities this bytes are used to store
             * boot record copies*/
            public UInt64 Reserved;
            /*Boot code Byte[] is for bullet proof the code,
             * customer want to make the device bootable they can make changes over here. 
             * */
            public Byte[] BootCode;
            /*
             * This is the 2 byte portion of the 512 bytes.
             * */
            public UInt16 BootSignature;
            /*
             * This case will be valid only if the sector size is greater than 512,in that case the
             * remaining (SectorSize - 510h) zero`s will accumulate in this field.
             * */
            public Byte[] Excess;
        }

        [Flags]
        public enum VolumeFlagsEnum : ushort
        {
            /// <summary>
            /// ActiveFAT selects the second FAT and bitmap, which exist only when NumberOfFATS is
            /// 2.
            /// </summary>
            ActiveFAT = 0x1,
            VolumeDirty = 0x2,
            MediaFailure = 0x4,
            ClearToZero = 0x8,
            Reserved = 0xFFF0
        }

        /// <summary>
        /// Bit 0x80 marks an entry in use; clearing it gives the deleted forms: 0x85 to 0x05, 0xC0
        /// to 0x40, 0xC1 to 0x41, 0x83 to 0x03.
        /// </summary>
        [Flags]
        public enum EntryTypeEnum : int
        {
            None = 0X00,
            VolumeLabelDirectory = 0x83,
            NoVolumeLabel = 0x03,
            AllocationBitmapDirectory = 0x81,
            UPCaseTableDirectory = 0x82,
            VolumeGUIDDirectory = 0xA0,
            TexFATPaddingDirectory = 0xA1,
            WindowsCEAccessControlTableDirectory = 0xE2,
            FileDirectory = 0x85,
            DeletedORRenamedFileDirectory = 0x05,
            StreamExtensionDirectory = 0xC0,
            DeletedStreamExtensionDirectory = 0x40,
            FileNameExtensionDirectory = 0xC1,
            DeletedFileNameExtensionDirectory = 0x41
        }

        /// <summary>
        /// The bitmap holds one bit per cluster from cluster 2, so 100000 clusters need 12500
        /// bytes.
        /// </summary>
        public struct AllocationBitMapDirectoryEntryStructure
        {
            public byte EntryType;//81h=unUsed 01h=Used      
            /*
             * 0 - first allocation bitmap in the fat ...
             * 1 - Second allocation directory(Should be only in this case when volume dupicated flag is TRUE)
             * */
            public byte BitMapFlags;
            //18 bytes should be zero
            public Byte[] Reserved;
            //2 - these two will be set based on the results of
            public UInt32 ClusterAddressOfFirstDataBlock;
            //3 - first step as this directory entry comes after formating a new volume.
            public UInt32 LengthOfTheData;
        }

        /// <summary>
        /// Same bit values as the FAT attributes in AttributeBitEnum.
        /// </summary>
        [Flags]
        public enum FileAttributesMaskEnum : ushort
        {
            Archive = 0x20,
            Directory = 0x10,
            System = 0x04,
            Hidden = 0x02,
            ReadOnly = 0x01
        }
        public struct FileDirectoryEntryStructure
        {
            public byte EntryType;//85h
            /// <summary>
            /// Counts the entries after this one; a 20-character name needs one stream entry and
            /// two name entries, so 3, and the whole set spans 4 * 32 = 128 bytes.
            /// </summary>
            public byte SecondaryCount;
            public UInt16 SetChecksum;
            /*
            * Attributes /Metadata
            * Bit 0	Read Only    
            * Bit 1	Hidden	
            * Bit 2	System
            * Bit 3	Reserved (0x08)
            * Bit 4	Directory
            * Bit 5	Archive
            * Bit 6-15	Reserved	(0x040-0x8000	)
            * */
            public UInt16 FileAttributes;
            //Should be zero
            public UInt16 Reserved1;
            /*
             * Timestamps
             * */
            /*
            * Field	Bit Range
            * Seconds	0-4 (multiply by 2 for the correct value) 
            * Minutes	5-10	
            * Hours	11-15
            * Day	16-20
            * Month	21-24
            * Year	25-31
            * */
            /*
             * These are Date Time stamps for Seconds etc . . .
             * */
            public UInt32 Create;
            public UInt32 LastModified;
            public UInt32 LastAccessed;

            /// <summary>
            /// Adds 0 to 199 units of 10 ms to the two-second timestamp; 150 adds 1.5 s.
            /// </summary>
            public byte Create10ms;
            public byte LastModified10ms;

            public byte CreateTZOffset;
            public byte LastModifiedTZOffset;
            public byte LastAccessedTZOffset;
            /*
             * 7 bytes - Should be all Zero's.
             * */
            //TZOffset Values are all UTC Values
            //For UTC 3:30 : +3(for 00:00) and +30 for  ex: +8h =(2^6+2^7)=192
            //It should be 2^7 + 2^6 + 2^4 + 2 which will be 210.
            //timestamp=start of counting(1st Jan 1980) + timestamp * 10^(-7) - tz_offset

            [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst=7)]
            public byte[] Reserved2;
        }

        /*
        * The below six entries should be placed one after the other in the after the fileDirectoryEntry.
        * without any null or reserved characters in between.
        * */

        /*
        * Entry No         Entry Type	
        * fileDirectoryEntry	85h
        * Stream Extension Directory Entry	c0h
        * File Name Extension Directory Entry	C1h
        * Vendor Extension Directory Entry	E0h
        * Vendor Allocation Directory Entry	E1h
        * Windows CE Access Control Table Directory Entry	E2h
        */

        /*
        * Requirements of exFAT
        * Primary file directory - entry type-85h 
        * Followed by sub directory entries 
        * in the order Steam extension,File Name,Vendor and Access Control Table(.ctl file)
        * * 
        * File Name Extension Directory Entry - type C1h must be placed after the particular stream extenstion directory 
        * and all the 
        * Sub Directory Entries - no null records permitted
        * No. of sub entries field - includes all sub directory entries with tye C0h(Stream) and C1h(File name)
        * (ASCII or Unicode or both)
        * If the entry type is 85h 
        * And the secondary count is 18(decimal) 
        * And the followed by c0h,c1h...C1h(15 entries) followed by sub directory entry types E0h and E2h respectively
        * then the file name field will have zero`s.
        * If entryType - 84h and subCount 13(decimal) and .CTL file => then have to show the meaning of the directory entry.(ctl)
        * 
        * EntryType - 83h - Volume Label Directory
        * 	• Original Volume Label Directory Entry (Unicode)
        */
        public struct FileNameExtensionDirectoryEntryStructure
        {
            /// <summary>
            /// 15 characters per entry, so a name of N characters takes ceil(N / 15) entries; 20
            /// characters take 2.
            /// </summary>
            public byte EntryType;
            public byte GeneralSecondaryFlags;//1
            public Byte[] FileName;//30 bytes(15 charcters)
        }

        public struct StreamExtensionDirectoryEntryStructure
        {
            public byte EntryType; //c0h
            public byte GeneralSecondaryFlags;//1
            //X: X+7 = reserved
            //If NoFatChain is equal to 1 then the file is a contigous file
            public byte Reserved1;//0
            /// <summary>
            /// Counted in characters; 20 characters span two name entries.
            /// </summary>
            public byte NameLength;//15 - length  no of blocks to read to get file name directory
            public UInt16 NameHash;
            public UInt16 Reserved2;
            //Value should be always equal or greater than data length 
            //If greater and if there are extra blocks in data length block they will be ignored.
            //If there is a size mismatch then FAT tail is ignored , means a lost cluster also ignored.
            public UInt64 ValidDataLength;
            public UInt32 Reserved3;
            /// <summary>
            /// Zero for an empty file. A contiguous file occupies ceil(DataLength / cluster size)
            /// clusters from here; 10000 bytes in 4096-byte clusters take 3.
            /// </summary>
            public UInt32 FirstCluster;//beginning of the file either contigous or non-contigous file
            public UInt64 DataLength;
        }

        public struct UpCaseTableDirectoryEntryStructure
        {
            public byte EntryType;
        }

        /*
         * Directory entry for Volume Label
        * Should be the first entry type after the Allocation bitmap and UPCase type of directory entries
        * */
        public struct VolumeLabelDirectoryEntryStructure
        {
            public byte EntryType;//83h
            /// <summary>
            /// Up to 11 characters, so at most 22 bytes of VolumeLabel are used.
            /// </summary>
            public byte CharacterCount;//Characters in volume label-0-11
            public byte[] VolumeLabel;//1-22
            public byte[] Reserved;//23-31
        }
    }
    #endregion
}
