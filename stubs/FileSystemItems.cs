// Stand-in for the host framework's file-system item types (CDT.FileSystemItems).
// The host program is not available; only the members the plug-in uses are here.
using System;
using System.Collections.Generic;

namespace CDT.FileSystemItems
{
    /// <summary>Partition types: the MBR partition type bytes, and the framework's own values beside them.</summary>
    public enum FileSystemType : byte
    {
        BadType = 0x00,
        msDataFAT16 = 0x04,
        Extended = 0x05,
        msDataFAT16B = 0x06,
        msDataNTFS = 0x07,
        msDataFAT32 = 0x0B,
        msDataFAT32_LBA = 0x0C,
        msDataFAT16xInt13 = 0x0E,
        ExtendedXInt13 = 0x0F,
        msDataexFAT = 0xF7
    }

    public enum SysFolderType { Normal, Folder, Actual }

    public class PartitionId
    {
        public PartitionId() { }
        /// <summary>A partition's reader is named by the partition's offset within its image.</summary>
        public PartitionId(string storageReaderId, string partitionIdOrOffset)
        {
            PartitionIdOrOffset = long.Parse(partitionIdOrOffset);
            ReaderId = partitionIdOrOffset;
        }
        public long PartitionIdOrOffset { get; set; }
        public string ReaderId { get; set; }
    }

    public class PartitionInfo
    {
        public PartitionId PartitionID { get; set; } = new PartitionId();
        public FileSystemType FileSystemType { get; set; }
        public long Offset { get; set; }
        public long OffsetInSectors { get; set; }
        public long TotalSpace { get; set; }
        public long FreeSpace { get; set; }
        public long BytesPerCluster { get; set; }
        public long BytesPerSectors { get; set; }
        public long SectorsPerCluster { get; set; }
        public byte[] BootSector { get; set; }
        public string PartitionLabel { get; set; }
        public string PartitionLabelWMI { get; set; }
        public string PartitionLetter { get; set; }
        public string DeviceID { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceMediaType { get; set; }
        public long DeviceSize { get; set; }
    }

    public class FolderID
    {
        public FolderID() { }
        public FolderID(string readerId, string partitionIdOrOffset, string folderNodeNumber)
        {
            PartitionID = new PartitionId { ReaderId = readerId, PartitionIdOrOffset = long.Parse(partitionIdOrOffset) };
            FolderNodeNumber = long.Parse(folderNodeNumber);
        }
        /// <summary>The reader of the folder's partition.</summary>
        public string ReaderID { get { return PartitionID?.ReaderId; } }
        public PartitionId PartitionID { get; set; }
        public long FolderNodeNumber { get; set; }
    }

    public class FileID
    {
        public long FileNodeNumber { get; set; }
        public FolderID ParentFolderID { get; set; }
    }

    /// <summary>One run of a file's clusters.</summary>
    public class DataRunAttribute
    {
        public enum Operation { Absolute, TwosComplement }
        public long Index { get; set; }
        public long LogicalVCNOffsetInCluster { get; set; }
        public long VCNOffset { get; set; }
        public long LogicalClusterLength { get; set; }
        public long ClusterLength { get; set; }
        public long PreviousIndex { get; set; }
        public long NextIndex { get; set; }
        public Operation OffsetRealtiveToPreviousOperation { get; set; }
        public List<DataRunAttribute> DataRuns { get; set; }
    }

    public class SysFile
    {
        public FileID FileID { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string FolderPath { get; set; }
        public string SavedFilePath { get; set; }
        public long ActualSize { get; set; }
        public long SizeOnDisk { get; set; }
        public int Attributes { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime LastAccess { get; set; }
        public bool Deleted { get; set; }
        public bool IsDataResident { get; set; }
        public object VMReaderStream { get; set; }
        public object ReaderStream { get; set; }
        public List<string> FilePath { get; set; }

        /// <summary>A copy with ids of its own.</summary>
        public SysFile Clone()
        {
            SysFile copy = (SysFile)MemberwiseClone();
            if (FileID != null)
                copy.FileID = new FileID { FileNodeNumber = FileID.FileNodeNumber, ParentFolderID = CloneFolderID(FileID.ParentFolderID) };
            return copy;
        }

        internal static FolderID CloneFolderID(FolderID id)
        {
            if (id == null)
                return null;
            return new FolderID
            {
                FolderNodeNumber = id.FolderNodeNumber,
                PartitionID = id.PartitionID == null ? null : new PartitionId { PartitionIdOrOffset = id.PartitionID.PartitionIdOrOffset, ReaderId = id.PartitionID.ReaderId }
            };
        }
    }

    public class SysFolder
    {
        public FolderID FolderID { get; set; }
        public long ParentFolderID { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string FolderPath { get; set; }
        public int Attributes { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime LastAccess { get; set; }
        public bool Deleted { get; set; }
        public bool ContainItems { get; set; }
        public SysFolderType FolderType { get; set; }
        public Dictionary<long, string> PathSequence { get; set; }

        /// <summary>A copy with ids of its own.</summary>
        public SysFolder Clone()
        {
            SysFolder copy = (SysFolder)MemberwiseClone();
            copy.FolderID = SysFile.CloneFolderID(FolderID);
            return copy;
        }
    }

    public delegate void FileFound(SysFile file);
    public delegate void FolderFound(SysFolder folder);
    public delegate void PartitionFound(PartitionInfo partition);
    public delegate void UpdateProgress(int percent);
}
