using CDT.FileSystemItems;

namespace PrinoVex.VHDXStorage.Core.NTFSStructure
{
    /// <summary>
    /// Contains all infomation related to NTFS Partitions
    /// </summary>
    public class NTFSMetaData
    {
        /// <summary>
        /// Partition whose MFT is described by the offset and size below.
        /// </summary>
        public PartitionInfo PartitionInfoInstance { get; set; }
        public long StartMFTOffset { get; set; }
        public long SizeOfMFT { get; set; }
    }
}
