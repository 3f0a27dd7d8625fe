using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Data;
using PrinoVex.VHDXStorage.Core;
using CDT.Storage;
using PrinoVex.VHDXEngine.Core;
using CDT.FileSystemReader;
using CDT.FileSystemItems;
using System.Runtime.InteropServices;
using System.Diagnostics;
using PrinoVex.IO;
namespace PrinoVex.VHDXStorage
{
    /// <summary>
    /// Implements IStorageReader over one VHDX image and IDisposable for the image handle; one
    /// instance stands for one opened image, and its per-partition file-system readers are created
    /// while the constructor runs.
    /// </summary>
    public class VHDXReader : global::CDT.Storage.IStorageReader, IDisposable
    {
        #region
        /// <summary>
        /// Holds the parameters given to the constructor; FilePath reads and writes the image path
        /// through its FileSystemReaderParams.DriveFilePath, so that path must be set before the
        /// constructor calls Open.
        /// </summary>
        private StorageParams _objStorageParams = default(StorageParams);
        private Guid _readGuid;
        /// <summary>
        /// Raw reader over the VHDX file itself, created by Open; header, metadata and BAT reads
        /// use it with image file positions, while virtual-disk reads pass through
        /// GetDataBufferFromDiskOffset first. Dispose and the finalizer release it.
        /// </summary>
        public PrinoVex.IO.SysReader SysReaderInstance { get; private set; }
        /// <summary>
        /// Set as a side effect of GetFileParameters while the metadata is parsed; ReadBAT uses it
        /// to size the table, ReadPartitionTable reads partitions only for Fixed and Dynamic disks,
        /// and GetDataBufferFromDiskOffset picks its offset mapping from it.
        /// </summary>
        public VHDXTypeEnum CurrentVHDXType { get; private set; }
        /// <summary>
        /// Number of payload BAT entries between the extra interleaved entries, computed in
        /// ReadVHDXStructures and -1 until then; ReadBAT and GetBATIndex divide by it, so both need
        /// the metadata pass to have run first.
        /// </summary>
        int _chunkRatio = -1;
        /// <summary>
        /// Block size and flags from the file parameters metadata item; ReadBAT, GetBATIndex,
        /// ReadPartitionTable and GetDataBufferFromDiskOffset all read .Value, which throws
        /// InvalidOperationException when that item was never found.
        /// </summary>
        private System.Nullable<FileParametersStructure> _fileParameters = null;
        private System.Nullable<Page83_DataStructure> _page83Data = null;
        private System.Nullable<ParentLocatorHeaderStructure> _parentLocatorHeader = null;
        /// <summary>
        /// Parsed BAT including the interleaved entries; indexes into it come from GetBATIndex, and
        /// entry 0 is taken both as the block holding the partition table and, for fixed disks, as
        /// the start of a contiguous payload.
        /// </summary>
        private BATEntry[] _blockAllocationTable = null;
        /// <summary>
        /// Virtual disk size in bytes from the metadata; ReadBAT divides it by the block size to
        /// count payload blocks.
        /// </summary>
        private ulong _virtualDiskSize = 0;
        private UInt32 _virtualDiskLogicalSectorSize = 0;
        private UInt32 _virtualDiskPhysicalSectorSize = 0;
        /// <summary>
        /// Partitions found while constructing; the constructor throws when it stays null, so
        /// RaisePartitionEvents, FormattedScanAllPartitions and Scan can iterate it without a null
        /// check.
        /// </summary>
        private PartitionInfo[] _partitionTable = null;
        /// <summary>
        /// Set from the scan parameters in FormattedScanAllPartitions; when it is null or empty,
        /// GetTemporaryStoragePath falls back to a Temp folder beside the assembly.
        /// </summary>
        private string _tempStoragePath = null;
     
        private long _currentReadBytes = 0;
        public long CurrentReadBytes
        {
            get
            {
                return _currentReadBytes;
            }
        }
        /// <summary>
        /// Static, so one value is shared by every VHDXReader in the process; the Read overloads
        /// replace it with a new SysFile on a read at offset 0, and the ReadFrom helpers swap in
        /// the file being read, resetting NumberOfRunsRead, when its FileID is missing or names
        /// another node.
        /// </summary>
        public static SysFile m_objActiveTransferFile
               = new SysFile();
        public  UInt32 BlockSize
        {
            get
            {
                return _blockSize;
            }
        }
        /// <summary>
        /// Sizes the first scratch buffer in GetDataBufferFromDiskOffset; the dynamic path there
        /// allocates a fresh buffer for every chunk instead.
        /// </summary>
        private UInt32 _blockSize = 0;
        /// <summary>
        /// True only while Scan runs; IsFileDeleted and IsFolderDeleted hold back recycle-bin
        /// entries only while it is set, so outside a scan every found item passes straight through
        /// to subscribers.
        /// </summary>
        private bool _isScanningInProgress = false;
        /// <summary>
        /// Set during Scan; together with the database not existing beforehand it decides whether
        /// found items are inserted into the database, and it guards every use of
        /// _lstAllFolderContainsItem, which only Scan creates.
        /// </summary>
        public bool _scanningModeOn = false;
        /// <summary>
        /// Cooperative stop flag set by StopScan and checked by the database loops, the partition
        /// loop and the recycle-bin processing; Scan, GetFiles and GetFolderFiles clear it again
        /// before they start.
        /// </summary>
        private bool _isStopGetFolderObjects = false;
        /// <summary>
        /// Distinct folder node numbers that received at least one file during the current scan;
        /// UpdateDatabaseForFolderID writes them to the database and then clears the list.
        /// </summary>
        List<long> _lstAllFolderContainsItem = null;
        private List<long> m_ListNextPartitionOffset = null;
        /// <summary>
        /// Database access object assigned in Scan, so GetFile, GetFolderFiles in database mode and
        /// the found-item handlers that insert need Scan to have run first.
        /// </summary>
        public DAL.DataAccessLayerClass _DALInstance = null;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(VHDXReader));
        private Dictionary<long, SysFile> _allRecycleBinFiles = null;
        private HashSet<long> _allIFilesNodeNumbers = null;
        /// <summary>
        /// Byte offsets of every partition already listed; the MBR, GPT and lost-partition passes
        /// check and fill it so that one partition is never added twice. The MBR ReadPartitions
        /// creates it lazily.
        /// </summary>
        private HashSet<long> _partitionOffsets = null;
        private HashSet<long> _partitionExtendedOffsets = null;
        private HashSet<long> _allRNodeNumbers = null;
        /// <summary>
        /// Recycle-bin folders held back by IsFolderDeleted, keyed by folder node number, until
        /// ProcessingRecycledBinFolders moves them to the pending set.
        /// </summary>
        private Dictionary<long, SysFolder> _allRecycleBinFolders = null;
        #endregion
        /// <summary>
        /// Opens the image and parses it completely; on any exception the file handle is released
        /// and the exception rethrown, so an instance that was constructed always has a non-null
        /// partition table and its readers.
        /// </summary>
        public VHDXReader(StorageParams p_objStorageParams)
        {
            // Logging and the shared settings are loaded first because the parse below reads
            // ConfigurationSettings flags such as GPT and FAT16 support.
            log4net.Config.XmlConfigurator.Configure();
            ConfigurationSettings.InitializeSettings();
          
            _objStorageParams = p_objStorageParams;
            try
            {
                // A missing file or a failed open surfaces as NotImplementedException carrying the
                // path; the general catch below logs it, disposes and rethrows.
                if (!this.Open())
                {
                    throw new System.NotImplementedException(FilePath + " open error.");
                }
                this.RaisePercentageEvent(0);
             
             
                // ReaderID must exist before the partitions are read, because GetGPTEntries and
                // ReadPartialInformation copy it into each partition's PartitionId.
                ReaderID = Guid.NewGuid().ToString();
                // Read VHDX Structures
                bool bRes = this.ReadVHDXStructures(
                    out _fileParameters,
                    out _page83Data,
                    out _parentLocatorHeader,
                    out _virtualDiskSize,
                    out _virtualDiskLogicalSectorSize,
                    out _virtualDiskPhysicalSectorSize,
                    out _blockAllocationTable,
                    out _chunkRatio
                    );
                // Function that reads the partitions and MBR and GPT table information.
                this.ReadPartitions(out _partitionTable, this.SysReaderInstance);
            }
            catch (PossiblyCorruptFileException)
            {
                // PossiblyCorruptFileException comes from a missing header signature or an empty
                // partition table and is rethrown without logging.
                this.Dispose();
                throw;
            }
            catch (System.Exception ex)
            {
                // Any other exception, for example reading .Value of a missing metadata or BAT
                // region entry, is logged with its stack trace before disposal.
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);
                this.Dispose();
                throw;
            }
          
        }
        /// <summary>
        /// Fills the partition table and, through the out argument of ReadPartitionTable,
        /// _fileSystemReaders. A null table becomes a PossiblyCorruptFileException that makes the
        /// constructor fail; differencing disks always end that way because ReadPartitionTable
        /// reads only fixed and dynamic disks.
        /// </summary>
        private bool ReadPartitions(out PartitionInfo[] partitionTable, PrinoVex.IO.SysReader sysReaderInstance)
        {
            // Output
            bool resOutput = false;
            partitionTable = null;
            resOutput = this.ReadPartitionTable(out partitionTable, out _fileSystemReaders, sysReaderInstance);
            if (partitionTable == null)
                throw new PossiblyCorruptFileException(Common.NullPartitionErrorCodeMessage, Common.NullPartitionErrorCode);
            return resOutput;
        }
        /// <summary>
        /// Forwards values from 0 to 100 to eUpdatePercent and silently drops others, returning
        /// true in every case; for example 150 raises nothing and still returns true.
        /// </summary>
        public bool RaisePercentageEvent(int percentage)
        {
            bool resOutput = true;
            // Throw percentage completed event
            if (percentage >= 0 && percentage <= 100)
            {
                if (this.eUpdatePercent != null)
                    this.eUpdatePercent(percentage);
            }
            return resOutput;
        }
        /// <summary>
        /// Function that creates the temporary storage path in file system.
        /// </summary>
        /// <param name="temporaryStoragePath">Path to create temporary storage.</param>
        /// <returns>Returns if the Temporary Path has been created successfully or not.</returns>
        private bool CreateTemporaryStoragePath(string temporaryStoragePath)
        {
            // Output
            bool resOutput = false;
            // Returns true only when this call created the directory; an empty path or a directory
            // that already exists gives false, and FormattedScanAllPartitions ignores the result
            // either way.
            if (!string.IsNullOrEmpty(temporaryStoragePath))
            {
                if (!Directory.Exists(temporaryStoragePath))
                {
                    DirectoryInfo dirInfo = Directory.CreateDirectory(temporaryStoragePath);
                    if (dirInfo != null && dirInfo.Exists == true)
                    {
                        resOutput = true;
                    }
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Function that gets the Temporary Storage Path.
        /// </summary>
        /// <returns>Returns the temporary storage path.</returns>
        private string GetTemporaryStoragePath()
        {
            // if the _tempStoragePath is not filled then return the current excecuting assembaly path
            // combine it with Temp path.
            if (string.IsNullOrEmpty(_tempStoragePath))
            {
                string executingAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Cuts the assembly location at its last backslash and appends Temp, so an
                // assembly at X\bin\Reader.dll gives X\bin\Temp; a location with no backslash
                // makes Remove throw because LastIndexOf returns -1.
                String codeStorage = executingAssemblyPath.Remove(executingAssemblyPath.LastIndexOf("\\")) + "\\Temp";
                return codeStorage  ;
            }
            else
            {
                return _tempStoragePath;
            }
        }
        /// <summary>
        /// Returns false without throwing when FilePath is null or the file does not exist;
        /// otherwise creates SysReaderInstance and returns whatever its Open reports.
        /// </summary>
        private bool Open()
        {
            //Output
            bool resOutput = false;
            if (this.FilePath == null || !File.Exists(this.FilePath))
            {
                return resOutput;
            }
            this.SysReaderInstance = new PrinoVex.IO.SysReader(this.FilePath);
            resOutput = this.SysReaderInstance.Open();

            return resOutput;
        }
        /// Function that reads the VHDX Container
        private bool ReadVHDXStructures(
            out System.Nullable<FileParametersStructure> fileParameters,
            out System.Nullable<Page83_DataStructure> page83Data,
            out System.Nullable<ParentLocatorHeaderStructure> parentLocatorHeader,
            out ulong virtualDiskSize,
            out UInt32 virtualDiskLogicalSectorSize,
            out UInt32 virtualDiskPhysicalSectorSize,
            out BATEntry[] blockAllocationTable,
            out int chunkRatio)
        {
            // Output
            bool resOutput = false;
            //Local
            byte[] VHDXHeader = null;
            // Initialize outputs.
            fileParameters = new System.Nullable<FileParametersStructure>();
            page83Data = new System.Nullable<Page83_DataStructure>();
            parentLocatorHeader = new System.Nullable<ParentLocatorHeaderStructure>();
            virtualDiskSize = 0;
            virtualDiskLogicalSectorSize = 0;
            virtualDiskPhysicalSectorSize = 0;
            blockAllocationTable = null;
            chunkRatio = -1;
            // Get VHDX Header
            if (resOutput = this.ReadVHDXHeader(out VHDXHeader))
            {
                // Get Region Table Entries
                RegionTableEntry[] regionTableEntries = GetRegionTable1Entries(ref VHDXHeader);
                
                // Get meta data region entry
                System.Nullable<RegionTableEntry> metaDataRegionEntry = this.GetMetaDataRegionEntry(ref regionTableEntries);
                // Read metadata.
                if (resOutput = this.ReadMetaData(ref metaDataRegionEntry,out fileParameters, out page83Data, out parentLocatorHeader, out virtualDiskSize, out virtualDiskLogicalSectorSize, out virtualDiskPhysicalSectorSize))
                {
                    // The out values are copied into the fields at once because ReadBAT, which
                    // runs next, reads _virtualDiskSize, _fileParameters and _chunkRatio instead
                    // of its own arguments.
                    _fileParameters = fileParameters;
                    _page83Data = page83Data;
                    _parentLocatorHeader = parentLocatorHeader;
                    _virtualDiskSize = virtualDiskSize;
                    _virtualDiskLogicalSectorSize = virtualDiskLogicalSectorSize;
                    _virtualDiskPhysicalSectorSize = virtualDiskPhysicalSectorSize;
                    // The ratio is 2^23 times the logical sector size divided by the block size:
                    // with 512-byte sectors and 32 MB blocks, 8388608 * 512 / 33554432 = 128. A
                    // logical sector size of 0 gives a ratio of 0.
                    _chunkRatio = (int)((System.Math.Pow(2, 23) * _virtualDiskLogicalSectorSize) / _fileParameters.Value.BlockSize);
                }
                // Get BAT region entry
                System.Nullable<RegionTableEntry> batRegionEntry = this.GetBATRegionEntry(ref regionTableEntries);
                // Read bat.
                if (resOutput = this.ReadBAT(ref batRegionEntry, out blockAllocationTable))
                {
                    _blockAllocationTable = blockAllocationTable;
                }

                // After a header was found the method reports success whatever the BAT read
                // returned; a missing header never reaches here because ReadVHDXHeader throws
                // instead of returning false.
                resOutput = true;
            }
            return resOutput;
        }
        /// <summary>
        /// Reads the whole BAT region from the image file and decodes as many 8-byte entries as the
        /// disk geometry calls for. It depends on _virtualDiskSize, _fileParameters, _chunkRatio
        /// and CurrentVHDXType, all set by the metadata pass, so it must run after ReadMetaData.
        /// </summary>
        private bool ReadBAT(ref System.Nullable<RegionTableEntry> batRegionEntry, out BATEntry[] blockAllocationTable)
        {
            // Output
            bool resOutput = false;
            blockAllocationTable = null;
            byte[] BATData = null;
            // Read block
            this.SysReaderInstance.Read(out BATData, (long)batRegionEntry.Value.fileOffset, (int)batRegionEntry.Value.Length);
            if (BATData != null && BATData.Length > 0)
            {
                // In a fully allocated disk, the number of data blocks in the payload BAT is: ceiling(Virtual Disk Size / Block Size)
                System.UInt64 TotalBATEntries = ((_virtualDiskSize % _fileParameters.Value.BlockSize) == 0 ? _virtualDiskSize / _fileParameters.Value.BlockSize : (_virtualDiskSize / _fileParameters.Value.BlockSize) + 1);
                // Ceiling of payload blocks over the chunk ratio: for 32 blocks and a ratio of 128
                // it is (32 + 127) / 128 = 1 chunk.
                UInt64 batEntries = (TotalBATEntries + (UInt64)_chunkRatio - 1) / (UInt64)_chunkRatio;
                UInt64 ActualBATEntries = 0;
                // Calculate the number of entries contained in the payload BAT
                switch (CurrentVHDXType)
                {
                    case VHDXTypeEnum.Differencing:
                        // Differencing disks count a full chunk plus its extra entry for every
                        // chunk, so the example gives 1 * (128 + 1) = 129 entries.
                        ActualBATEntries = batEntries * (UInt64)(_chunkRatio + 1);
                        break;
                    case VHDXTypeEnum.Dynamic:
                        // Other disks get one extra entry after every chunkRatio payload entries:
                        // 32 + 31 / 128 = 32 entries for the example, and 300 blocks would give
                        // 300 + 299 / 128 = 302.
                        ActualBATEntries = TotalBATEntries + ((TotalBATEntries - 1) / (UInt64)_chunkRatio);
                        break;
                    default:
                        ActualBATEntries = TotalBATEntries + ((TotalBATEntries - 1) / (UInt64)_chunkRatio);
                        break;
                }
                // GetBATEntries reads 8 bytes per entry from BATData, so the region length read
                // above has to cover ActualBATEntries * 8 bytes.
                blockAllocationTable = GetBATEntries(ref BATData, (int)ActualBATEntries);
                if (blockAllocationTable != null && blockAllocationTable.Length > 0)
                    resOutput = true;
            }
            return resOutput;
        }
        /// <summary>
        /// Decodes totalBATEntries little-endian 64-bit entries from the start of BATData, one
        /// every 8 bytes; a null or empty buffer gives null.
        /// </summary>
        private BATEntry[] GetBATEntries(ref byte[] BATData, int totalBATEntries)
        {
            // Output
            BATEntry[] resOutput = null;
            int j = 0;
            if (BATData != null && BATData.Length > 0)
            {
                resOutput = new BATEntry[totalBATEntries];
                // Read each block and properties.
                for (int i = 0; i < totalBATEntries; i++)
                {
                    resOutput[i] = new BATEntry();
                    // State is held in the lowest 3 bits
                    byte maxBit = 7;
                    // An entry whose first byte is 6 has State 6, the value ReadPartitionTable
                    // requires for the first block.
                    resOutput[i].State = (byte)(BATData[j] & maxBit);
                    // Gets the 18 bits value
                    System.UInt64 maxReservedBit = 262143;
                    resOutput[i].Reserved = ((System.BitConverter.ToUInt64(BATData, j) & maxReservedBit));
                    maxReservedBit = 35184372088831;
                    // Reserved already holds the entry's own low bits, so clearing State and
                    // Reserved from the masked value zeroes those low bits and leaves the upper
                    // bits in place; the result is used unshifted as an image file position by
                    // ReadPartitionTable and GetDataBufferFromDiskOffset, which reads a result of
                    // 0 as a block of zeros.
                    resOutput[i].FileOffsetInMB = ((long)(System.BitConverter.ToUInt64(BATData, j) & maxReservedBit) & ~resOutput[i].State & ~(long)resOutput[i].Reserved);
                    // Increment by entry count
                    j = j + 8;
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Reads the metadata region named by the region table and walks its table entries,
        /// matching each item id against the known items; the first matching check decides how an
        /// entry is decoded, and a later entry with the same id overwrites the earlier value. Items
        /// never found leave their outputs null or 0.
        /// </summary>
        private bool ReadMetaData(ref System.Nullable<RegionTableEntry> metaDataRegionEntry,
            out System.Nullable<FileParametersStructure> fileParameters,
            out System.Nullable<Page83_DataStructure> page83Data,
            out System.Nullable<ParentLocatorHeaderStructure> parentLocatorHeader,
            out ulong virtualDiskSize,
            out UInt32 virtualDiskLogicalSectorSize,
            out UInt32 virtualDiskPhysicalSectorSize)
        {
            // Output
            bool resOutput = false;
            // Initialize outputs.
            fileParameters = null;
            virtualDiskSize = 0;
            page83Data = null;
            virtualDiskLogicalSectorSize = 0;
            virtualDiskPhysicalSectorSize = 0;
            parentLocatorHeader = null;
            byte[] metaData = null;
            // Read metadata.
            this.SysReaderInstance.Read(out metaData, (long)metaDataRegionEntry.Value.fileOffset, (int)metaDataRegionEntry.Value.Length);
            if (metaData != null && metaData.Length > 0)
            {
                MetaDataTableEntry[] metaDataTableEntries = GetMetaDataEntries(ref metaData);
                for (int i = 0; i < metaDataTableEntries.Length; i++)
                {
                    if (this.IsFileParametersFoundInMetaDataRegion(ref metaDataTableEntries[i]))
                        fileParameters = GetFileParameters(ref metaDataTableEntries[i], ref metaData);
                    else if (this.IsVirtualDiskSizeInMetaDataRegion(ref metaDataTableEntries[i]))
                        virtualDiskSize = this.GetVirtualDiskSize(ref metaDataTableEntries[i], ref metaData);
                    else if (this.IsPage83DataInMetaDataRegion(ref metaDataTableEntries[i]))
                        page83Data = this.GetPage83Data(ref metaDataTableEntries[i], ref metaData);
                    else if (this.IsVirtualDiskLogicalSectorSizeInMetaDataRegion(ref metaDataTableEntries[i]))
                        virtualDiskLogicalSectorSize = this.GetVirtualDiskLogicalSectorSize(ref metaDataTableEntries[i], ref metaData);
                    else if (this.IsVirtualDiskPhysicalSectorSizeInMetaDataRegion(ref metaDataTableEntries[i]))
                        virtualDiskPhysicalSectorSize = this.GetVirtualDiskPhysicalSectorSize(ref metaDataTableEntries[i], ref metaData);
                    else if (this.IsParentLocatorHeaderInMetaDataRegion(ref metaDataTableEntries[i]))
                        parentLocatorHeader = this.GetParentLocatorHeader(ref metaDataTableEntries[i], ref metaData);
                }

                // Success only means the region was read; no particular item is required, so
                // callers must cope with null file parameters.
                resOutput = true;
            }
            return resOutput;
        }

        /// <summary>
        /// Compares the item id with Common.ParentLocatorMetaData part by part; every
        /// Is...InMetaDataRegion check uses this same four-part comparison against its own
        /// constant.
        /// </summary>
        private bool IsParentLocatorHeaderInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool resOutput = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.ParentLocatorMetaData[0]
            && metaDataTableEntry.ItemId.Data2 == Common.ParentLocatorMetaData[1]
            && metaDataTableEntry.ItemId.Data3 == Common.ParentLocatorMetaData[2]
            && metaDataTableEntry.ItemId.Data4 == Common.ParentLocatorMetaData[3])
            {
                resOutput = true;
            }
            return resOutput;
        }

        /// <summary>
        /// Reads a 32-bit little-endian value at the item's offset, which is relative to the start
        /// of the metadata region buffer; an offset of 0, or one at or past the buffer end, yields
        /// 0 instead.
        /// </summary>
        private UInt32 GetVirtualDiskPhysicalSectorSize(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            UInt32 resOutput = 0;
            if (metaDataTableEntry.Offset > 0 && metaData.Length > 0 && metaDataTableEntry.Offset < (UInt32)metaData.Length)
            {
                int byteIndex = (int)metaDataTableEntry.Offset;
                resOutput = System.BitConverter.ToUInt32(metaData, byteIndex);
                return resOutput;
            }
            else
                return 0;
        }

        /// <summary>
        /// Compares the item id with Common.VirtualDiskSizeMetaData; a match routes the entry to
        /// GetVirtualDiskSize.
        /// </summary>
        private bool IsVirtualDiskSizeInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool resOutput = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.VirtualDiskSizeMetaData[0]
            && metaDataTableEntry.ItemId.Data2 == Common.VirtualDiskSizeMetaData[1]
            && metaDataTableEntry.ItemId.Data3 == Common.VirtualDiskSizeMetaData[2]
            && metaDataTableEntry.ItemId.Data4 == Common.VirtualDiskSizeMetaData[3])
            {
                resOutput = true;
            }
            return resOutput;
        }
        /// <summary>
        /// Same offset rule as the physical sector size; a 0 result here makes the chunk ratio in
        /// ReadVHDXStructures 0.
        /// </summary>
        private UInt32 GetVirtualDiskLogicalSectorSize(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            UInt32 resOutput = 0;
            if (metaDataTableEntry.Offset > 0 && metaData.Length > 0 && metaDataTableEntry.Offset < (UInt32)metaData.Length)
            {
                int byteIndex = (int)metaDataTableEntry.Offset;
                resOutput = System.BitConverter.ToUInt32(metaData, byteIndex);
                return resOutput;
            }
            else
                return 0;
        }
        /// <summary>
        /// Decodes the locator type id in 4, 2, 2 and 8 byte parts, then the 2-byte reserved and
        /// key-value count fields, 20 bytes from the item offset; an invalid offset gives an empty
        /// nullable.
        /// </summary>
        private ParentLocatorHeaderStructure? GetParentLocatorHeader(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            if (metaDataTableEntry.Offset > 0 && metaData.Length > 0 && metaDataTableEntry.Offset < (UInt32)metaData.Length)
            {
                int byteIndex = (int)metaDataTableEntry.Offset;
                ParentLocatorHeaderStructure resOutput = new ParentLocatorHeaderStructure();
                resOutput.LocatorType = new GUID();

                resOutput.LocatorType.Data1 = System.BitConverter.ToUInt32(metaData, byteIndex);
                byteIndex += 4;
                resOutput.LocatorType.Data2 = System.BitConverter.ToUInt16(metaData, byteIndex);
                byteIndex += 2;
                resOutput.LocatorType.Data3 = System.BitConverter.ToUInt16(metaData, byteIndex);
                byteIndex += 2;
                resOutput.LocatorType.Data4 = System.BitConverter.ToUInt64(metaData, byteIndex);
                byteIndex += 8;

                resOutput.Reserved = System.BitConverter.ToUInt16(metaData, byteIndex);
                byteIndex += 2;

                resOutput.KeyValueCount = System.BitConverter.ToUInt16(metaData, byteIndex);
                byteIndex += 2;
                return resOutput;
            }
            else
                return new System.Nullable<ParentLocatorHeaderStructure>();
        }
        /// <summary>
        /// Reads the 16-byte identifier at the item offset in the same 4-2-2-8 split used for every
        /// id in this class; an invalid offset gives an empty nullable.
        /// </summary>
        private Page83_DataStructure? GetPage83Data(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            if (metaDataTableEntry.Offset > 0 && metaData.Length > 0 && metaDataTableEntry.Offset < (UInt32)metaData.Length)
            {
                int byteIndex = (int)metaDataTableEntry.Offset;
                Page83_DataStructure resOutput = new Page83_DataStructure();
                resOutput.Page83Data = new GUID();

                resOutput.Page83Data.Data1 = System.BitConverter.ToUInt32(metaData, byteIndex);
                byteIndex += 4;
                resOutput.Page83Data.Data2 = System.BitConverter.ToUInt16(metaData, byteIndex);
                byteIndex += 2;
                resOutput.Page83Data.Data3 = System.BitConverter.ToUInt16(metaData, byteIndex);
                byteIndex += 2;
                resOutput.Page83Data.Data4 = System.BitConverter.ToUInt64(metaData, byteIndex);
                byteIndex += 8;
                return resOutput;
            }
            else
                return new System.Nullable<Page83_DataStructure>();
        }
        /// <summary>
        /// Returns the 64-bit size in bytes at the item offset, or 0 for an offset of 0 or one
        /// outside the buffer.
        /// </summary>
        private ulong GetVirtualDiskSize(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            if (metaDataTableEntry.Offset > 0 && metaData.Length > 0 && metaDataTableEntry.Offset < (UInt32)metaData.Length)
            {
                int byteIndex = (int)metaDataTableEntry.Offset;
                ulong resOutput = System.BitConverter.ToUInt64(metaData, byteIndex);
                byteIndex += 4;
                return resOutput;
            }
            else
                return 0;
        }
        /// <summary>
        /// Decodes the block size and the flag word and, as a side effect, sets CurrentVHDXType,
        /// which ReadBAT, ReadPartitionTable and every virtual-disk read depend on; an invalid
        /// offset leaves the type unchanged.
        /// </summary>
        private System.Nullable<FileParametersStructure> GetFileParameters(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            if (metaDataTableEntry.Offset > 0 && metaData.Length > 0 && metaDataTableEntry.Offset < (UInt32)metaData.Length)
            {
                int byteIndex = (int)metaDataTableEntry.Offset;
                FileParametersStructure resOutput = new FileParametersStructure();
                // Assign Structure elements.
                resOutput.BlockSize = System.BitConverter.ToUInt32(metaData, byteIndex);
                byteIndex += 4;
                // In decimal it is 1
                System.UInt32 maxFlagBit = 1;
                // LeaveBlocksAllocated keeps bit 0 and HasParent bit 1 of the same 32-bit word,
                // which is read again for each mask.
                resOutput.LeaveBlocksAllocated = (System.BitConverter.ToUInt32(metaData, byteIndex) & maxFlagBit);
                // In decimal it is 2 (0000 0000 0000 0000 0000 0000 0000 0010 = 2)
                maxFlagBit = 0x0002;
                resOutput.HasParent = (System.BitConverter.ToUInt32(metaData, byteIndex) & maxFlagBit);
                // Remaining bits are reserved values so for a mask calculate their value
                // In decimal it is 2147483647(0111 1111 1111 1111 1111 1111 1111 1111)
                maxFlagBit = 0x7FFFFFFF;
                resOutput.Reserved = ((System.BitConverter.ToUInt32(metaData, byteIndex) & maxFlagBit) & ~resOutput.LeaveBlocksAllocated & ~resOutput.HasParent);
                byteIndex += 4;
                // LeaveBlocksAllocated is tested first, so a flag word of 3 gives Fixed; HasParent
                // holds 2 when its bit is set, which the >= 1 test accepts; a word of 0 gives
                // Dynamic.
                if (resOutput.LeaveBlocksAllocated >= 1)
                    this.CurrentVHDXType = VHDXTypeEnum.Fixed;
                else if (resOutput.HasParent >= 1)
                    this.CurrentVHDXType = VHDXTypeEnum.Differencing;
                else
                    this.CurrentVHDXType = VHDXTypeEnum.Dynamic;
                return resOutput;
            }
            else
                return new System.Nullable<FileParametersStructure>();
        }

        /// <summary>
        /// Compares the item id with Common.PhysicalSectorSizeMetaData; a match routes the entry to
        /// GetVirtualDiskPhysicalSectorSize.
        /// </summary>
        private bool IsVirtualDiskPhysicalSectorSizeInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool resOutput = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.PhysicalSectorSizeMetaData[0]
            && metaDataTableEntry.ItemId.Data2 == Common.PhysicalSectorSizeMetaData[1]
            && metaDataTableEntry.ItemId.Data3 == Common.PhysicalSectorSizeMetaData[2]
            && metaDataTableEntry.ItemId.Data4 == Common.PhysicalSectorSizeMetaData[3])
            {
                resOutput = true;
            }
            return resOutput;
        }
        /// <summary>
        /// Compares the item id with Common.Page83DataMetaData; a match routes the entry to
        /// GetPage83Data.
        /// </summary>
        private bool IsPage83DataInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool resOutput = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.Page83DataMetaData[0]
            && metaDataTableEntry.ItemId.Data2 == Common.Page83DataMetaData[1]
            && metaDataTableEntry.ItemId.Data3 == Common.Page83DataMetaData[2]
            && metaDataTableEntry.ItemId.Data4 == Common.Page83DataMetaData[3])
            {
                resOutput = true;
            }
            return resOutput;
        }
        /// <summary>
        /// Compares the item id with Common.FileParametersMetaData; ReadMetaData tests this one
        /// first, so it wins over every other check.
        /// </summary>
        private bool IsFileParametersFoundInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool resOutput = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.FileParametersMetaData[0]
            && metaDataTableEntry.ItemId.Data2 == Common.FileParametersMetaData[1]
            && metaDataTableEntry.ItemId.Data3 == Common.FileParametersMetaData[2]
            && metaDataTableEntry.ItemId.Data4 == Common.FileParametersMetaData[3])
            {
                resOutput = true;
            }
            return resOutput;
        }
        /// <summary>
        /// Compares the item id with Common.LogicalSectorSizeMetaData; a match routes the entry to
        /// GetVirtualDiskLogicalSectorSize.
        /// </summary>
        private bool IsVirtualDiskLogicalSectorSizeInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool resOutput = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.LogicalSectorSizeMetaData[0]
            && metaDataTableEntry.ItemId.Data2 == Common.LogicalSectorSizeMetaData[1]
            && metaDataTableEntry.ItemId.Data3 == Common.LogicalSectorSizeMetaData[2]
            && metaDataTableEntry.ItemId.Data4 == Common.LogicalSectorSizeMetaData[3])
            {
                resOutput = true;
            }
            return resOutput;
        }
        /// <summary>
        /// Decodes the table entries that follow the metadata header; returns null when the header
        /// signature does not match or the entry count is 0.
        /// </summary>
        private MetaDataTableEntry[] GetMetaDataEntries(ref byte[] metaData)
        {
            MetaDataTableEntry[] resOutput = null;
            System.Nullable<MetaDataTableHeader> metaDataTableHeader = GetMetaDataTableHeader(ref metaData);
            if (metaDataTableHeader.HasValue)
            {
                if (metaDataTableHeader.Value.EntryCount > 0)
                {
                    // First initialize byte index
                    int byteIndex = Common.MetaDataHeaderSize;
                    // Allocate table entres
                    resOutput = new MetaDataTableEntry[metaDataTableHeader.Value.EntryCount];
                    // Read each table entry
                    for (int i = 0; i < metaDataTableHeader.Value.EntryCount; i++)
                    {
                        // Read id
                        resOutput[i] = new MetaDataTableEntry();
                        // Each entry is 32 bytes: a 16-byte item id, a 4-byte offset, a 4-byte
                        // length, 4 bytes of flags and 4 reserved bytes, so entry i starts at
                        // MetaDataHeaderSize + 32 * i.
                        resOutput[i].ItemId.Data1 = System.BitConverter.ToUInt32(metaData, byteIndex);
                        byteIndex += 4;
                        resOutput[i].ItemId.Data2 = System.BitConverter.ToUInt16(metaData, byteIndex);
                        byteIndex += 2;
                        resOutput[i].ItemId.Data3 = System.BitConverter.ToUInt16(metaData, byteIndex);
                        byteIndex += 2;
                        resOutput[i].ItemId.Data4 = System.BitConverter.ToUInt64(metaData, byteIndex);
                        byteIndex += 8;
                        // Read offset
                        resOutput[i].Offset = System.BitConverter.ToUInt32(metaData, byteIndex);
                        byteIndex += 4;
                        // Read Length
                        resOutput[i].Length = System.BitConverter.ToUInt32(metaData, byteIndex);
                        byteIndex += 4;
                        // Read FLags
                        resOutput[i].IsUser = (System.BitConverter.ToUInt32(metaData, byteIndex) & 0x00000001);
                        resOutput[i].IsVirtualDisk = (System.BitConverter.ToUInt32(metaData, byteIndex) & 0x00000002);
                        resOutput[i].IsRequired = (System.BitConverter.ToUInt32(metaData, byteIndex) & 0x00000004);
                        resOutput[i].Reserved = (System.BitConverter.ToUInt32(metaData, byteIndex) & 0x20000000);
                       
                        byteIndex += 4;

                        resOutput[i].Reserved2 = System.BitConverter.ToUInt32(metaData, byteIndex);
                        byteIndex += 4;
                    }
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Reads the 8-byte signature, 2 reserved bytes, the 2-byte entry count and five reserved
        /// 32-bit words, 32 bytes in all; a signature mismatch returns an empty nullable before
        /// anything else is read.
        /// </summary>
        private System.Nullable<MetaDataTableHeader> GetMetaDataTableHeader(ref byte[] metaData)
        {
            MetaDataTableHeader o_retHeader = new MetaDataTableHeader();
            int byteIndex = 0;
            o_retHeader.Signature = System.BitConverter.ToUInt64(metaData, byteIndex);
            // "metadata" signature
            if (o_retHeader.Signature != Common.MetaDataRegionHeaderSignature)
                return new System.Nullable<MetaDataTableHeader>();
            byteIndex += 8;

            o_retHeader.Reserved = System.BitConverter.ToUInt16(metaData, byteIndex);
            byteIndex += 2;

            o_retHeader.EntryCount = System.BitConverter.ToUInt16(metaData, byteIndex);
            byteIndex += 2;

            o_retHeader.Reserved2 = new UInt32[5];
            for (short index = 0; index < o_retHeader.Reserved2.Length; index++)
            {
                o_retHeader.Reserved2[index] = System.BitConverter.ToUInt32(metaData, byteIndex);
                byteIndex += 4;
            }
            return (System.Nullable<MetaDataTableHeader>)o_retHeader;
        }
        /// <summary>
        /// Function that returns the meta data entry of the region table entries.
        /// </summary>
        /// <param name="entries">Region table entries.</param>
        /// <returns>Returns the meta data entry from the region table entries.</returns>
        private System.Nullable<RegionTableEntry> GetMetaDataRegionEntry(ref RegionTableEntry[] entries)
        {
            // Output
            System.Nullable<RegionTableEntry> resOutput = new System.Nullable<RegionTableEntry>();
            // Every entry is scanned, so when two entries match the later one wins; with no match
            // the result stays empty and ReadMetaData throws on .Value.
            for (int i = 0; i < entries.Length; i++)
            {
                if (this.IsMetaDataRegion(ref entries[i]))
                    resOutput = entries[i];
            }
            return resOutput;
        }

        /// <summary>
        /// Function that returns the block allocation table entry of the region table entries.
        /// </summary>
        /// <param name="entries">Region table entries.</param>
        /// <returns>Returns the BAT entry from the region table entries.</returns>
        private System.Nullable<RegionTableEntry> GetBATRegionEntry(ref RegionTableEntry[] entries)
        {
            // Output
            System.Nullable<RegionTableEntry> resOutput = new System.Nullable<RegionTableEntry>();
            // As with the metadata entry, the last match wins; an empty result makes ReadBAT throw
            // on .Value, which the constructor logs and rethrows.
            for (int i = 0; i < entries.Length; i++)
            {
                if (this.IsBATRegion(ref entries[i]))
                    resOutput = entries[i];
            }
            return resOutput;
        }
        /// <summary>
        /// Compares the region id with Common.BlockAllocationTableRegion in the same four parts
        /// used for metadata item ids.
        /// </summary>
        private bool IsBATRegion(ref RegionTableEntry regionTableEntry)
        {
            bool resOutput = false;
            if (regionTableEntry.guid.Data1 == Common.BlockAllocationTableRegion[0]
            && regionTableEntry.guid.Data2 == Common.BlockAllocationTableRegion[1]
            && regionTableEntry.guid.Data3 == Common.BlockAllocationTableRegion[2]
            && regionTableEntry.guid.Data4 == Common.BlockAllocationTableRegion[3])
            {
                resOutput = true;
            }
            return resOutput;
        }
        private bool IsMetaDataRegion(ref RegionTableEntry regionTableEntry)
        {
            bool resOutput = false;
            // Any exception from the comparison is logged and treated as no match.
            try
            {
                if (regionTableEntry.guid.Data1 == Common.MetaDataRegion[0]
                && regionTableEntry.guid.Data2 == Common.MetaDataRegion[1]
                && regionTableEntry.guid.Data3 == Common.MetaDataRegion[2]
                && regionTableEntry.guid.Data4 == Common.MetaDataRegion[3])
                {
                    resOutput = true;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.StackTrace);
            }
            return resOutput;
        }

        /// <summary>
        /// Function that reads the header of VHDX on successful it returns the region table entries
        /// of the first region table.
        /// </summary>
        /// <param name="vhdxHeader">Vhdx buffer data.</param>
        /// <returns>Returns the collection of region table entries.</returns>
        private RegionTableEntry[] GetRegionTable1Entries(ref byte[] vhdxHeader)
        {
            // A header with a wrong signature yields null here; GetMetaDataRegionEntry reads the
            // array's Length, so a null result ends in an exception that the constructor catches.
            System.Nullable<RegionTableHeader> regionTableHeader = GetRegionTable1Header(ref vhdxHeader);
            if (regionTableHeader == null)
                return null;
            // Local 
            RegionTableEntry[] resOutput = null;
            UInt32 i = 0;
            // First initialize byte index
            if (regionTableHeader.Value.EntryCount >= 0)
            {
                resOutput = new RegionTableEntry[regionTableHeader.Value.EntryCount];
                // Entries follow the 16 byte header of region table 1
                int byteIndex = Common.StartOffsetOfRegionTable1Entries;
                while (i < regionTableHeader.Value.EntryCount)
                {
                    // Read id
                    resOutput[i] = new RegionTableEntry();
                    resOutput[i].guid = new GUID();
                    // Each region entry is 32 bytes: a 16-byte id, an 8-byte file offset, a 4-byte
                    // length and a 4-byte flag word; the file offset is an absolute position in
                    // the image file, used as-is by ReadMetaData and ReadBAT.
                    resOutput[i].guid.Data1 = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
                    byteIndex += 4;
                    resOutput[i].guid.Data2 = System.BitConverter.ToUInt16(vhdxHeader, byteIndex);
                    byteIndex += 2;
                    resOutput[i].guid.Data3 = System.BitConverter.ToUInt16(vhdxHeader, byteIndex);
                    byteIndex += 2;
                    resOutput[i].guid.Data4 = System.BitConverter.ToUInt64(vhdxHeader, byteIndex);
                    byteIndex += 8;
                    // Read file offset
                    resOutput[i].fileOffset = System.BitConverter.ToUInt64(vhdxHeader, byteIndex);
                    byteIndex += 8;
                    // Read Length
                    resOutput[i].Length = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
                    byteIndex += 4;
                    System.UInt32 maxFlagBit = 0x00000001;
                    System.UInt32 maxReservedBits = 0x0000001F;
                    // Read FLags; Reserved and Required share one field, so the flag bit is read last
                    resOutput[i].Reserved = System.BitConverter.ToUInt32(vhdxHeader, byteIndex) & maxReservedBits;
                    resOutput[i].Required = System.BitConverter.ToUInt32(vhdxHeader, byteIndex) & maxFlagBit;
                    byteIndex += 4;
                    i++;
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Function that reads the Region table 1 header.
        /// </summary>
        /// <param name="vhdxHeader">VHDX buffered object.</param>
        /// <returns>Returns the Nullable object of region table header.</returns>
        private System.Nullable<RegionTableHeader> GetRegionTable1Header(ref byte[] vhdxHeader)
        {
            // Reads the 16-byte header of signature, checksum, entry count and a reserved word;
            // only the signature decides whether a header is returned.
            RegionTableHeader regionTableHeader = new RegionTableHeader();
            // Region table 1 starts at 192 KB
            int byteIndex = Common.StartOffsetOfRegionTable1;
            regionTableHeader.Signature = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
            // "regi" signature
            if (regionTableHeader.Signature != Common.RegionTableHeaderSignature)
                return new System.Nullable<RegionTableHeader>();
            byteIndex += 4;
            regionTableHeader.Checksum = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
            byteIndex += 4;
            // Region table count
            regionTableHeader.EntryCount = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
            byteIndex += 4;
            regionTableHeader.Reserved = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
            return regionTableHeader;

        }
        /// <summary>
        /// Function that reads the header of VHDX on successful it returns the region table entries
        /// of the second region table.
        /// </summary>
        /// <param name="vhdxHeader">Vhdx buffer data.</param>
        /// <returns>Returns the collection of region table entries.</returns>
        private RegionTableEntry[] GetRegionTable2Entries(ref byte[] vhdxHeader)
        {
            // Output
            System.Nullable<RegionTableHeader> regionTableHeader = GetRegionTable2Header(ref vhdxHeader);
            // Same decoding as GetRegionTable1Entries, but for the second copy, located through
            // GetRegionTable2Header and Common.StartOffsetOfRegionTable2Entries.
            if (regionTableHeader == null)
                return null;
            // Local 
            RegionTableEntry[] resOutput = null;
            UInt32 i = 0;
            // First initialize byte index
            if (regionTableHeader.Value.EntryCount >= 0)
            {
                resOutput = new RegionTableEntry[regionTableHeader.Value.EntryCount];
                // Entries follow the 16 byte header of region table 2
                int byteIndex = Common.StartOffsetOfRegionTable2Entries;
                while (i < regionTableHeader.Value.EntryCount)
                {
                    // Read id
                    resOutput[i] = new RegionTableEntry();
                    resOutput[i].guid = new GUID();
                    resOutput[i].guid.Data1 = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
                    byteIndex += 4;
                    resOutput[i].guid.Data2 = System.BitConverter.ToUInt16(vhdxHeader, byteIndex);
                    byteIndex += 2;
                    resOutput[i].guid.Data3 = System.BitConverter.ToUInt16(vhdxHeader, byteIndex);
                    byteIndex += 2;
                    resOutput[i].guid.Data4 = System.BitConverter.ToUInt64(vhdxHeader, byteIndex);
                    byteIndex += 8;
                    // Read file offset
                    resOutput[i].fileOffset = System.BitConverter.ToUInt64(vhdxHeader, byteIndex);
                    byteIndex += 8;
                    // Read Length
                    resOutput[i].Length = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
                    byteIndex += 4;
                    System.UInt32 maxFlagBit = 0x00000001;
                    System.UInt32 maxReservedBits = 0x0000001F;
                    // Read FLags; Reserved and Required share one field, so the flag bit is read last
                    resOutput[i].Reserved = System.BitConverter.ToUInt32(vhdxHeader, byteIndex) & maxReservedBits;
                    resOutput[i].Required = System.BitConverter.ToUInt32(vhdxHeader, byteIndex) & maxFlagBit;
                    byteIndex += 4;
                    i++;
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Function that reads the Region table 2 header.
        /// </summary>
        /// <param name="vhdxHeader">VHDX buffered object.</param>
        /// <returns>Returns the Nullable object of region table header.</returns>
        private System.Nullable<RegionTableHeader> GetRegionTable2Header(ref byte[] vhdxHeader)
        {
            // Output
            RegionTableHeader regionTableHeader = new RegionTableHeader();
            // Region table 2 starts at 256 KB
            int byteIndex = Common.StartOffsetOfRegionTable2;
            // Both header readers index into the same buffer, so it must reach past the second
            // table; ReadVHDXHeader reads Common.HeaderTotalSize bytes for that.
            regionTableHeader.Signature = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
            // Check for the signature of the region table 
            if (regionTableHeader.Signature != Common.RegionTableHeaderSignature)
                return new System.Nullable<RegionTableHeader>();
            byteIndex += 4;
            regionTableHeader.Checksum = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
            byteIndex += 4;
            regionTableHeader.EntryCount = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
            byteIndex += 4;
            regionTableHeader.Reserved = System.BitConverter.ToUInt32(vhdxHeader, byteIndex);
            return regionTableHeader;
        }
        /// <summary>
        /// Function that reads the header section of VHDX on successful it returns the actual byte data.
        /// </summary>
        /// <param name="VHDXHeader">Header section byte data.</param>
        /// <returns>Returns true if the header section with a valid file identifier was read.</returns>
        private bool ReadVHDXHeader(out byte[] VHDXHeader)
        {
            // Initialize output
            VHDXHeader = null;
            bool resOutput = false;
            // The header section is 1 MB long
            this.SysReaderInstance.Read(out VHDXHeader, 0, Common.HeaderTotalSize);
            // A short read, including an image smaller than the header section, fails this length
            // check and ends in the exception below, so the method never returns false.
            if( VHDXHeader.Length == Common.HeaderTotalSize)
            { 
                if (this.IsFileIdentifierFound(ref VHDXHeader))
                {
                    // Get File Identifier
                    GetFileIdentifier(ref VHDXHeader);
                    resOutput = true;
                }
            }
            if( !resOutput)
                throw new PossiblyCorruptFileException(Common.HeaderNotFoundExceptionMessage, Common.HeaderSignatureNotFound);
            return resOutput;
        }
        /// <summary>
        /// Copies the 8-byte signature and the 512 bytes after it, so the buffer must hold at least
        /// 520 bytes.
        /// </summary>
        private System.Nullable<FileIdentifier> GetFileIdentifier(ref byte[] VHDXHeader)
        {
            if (VHDXHeader != null && VHDXHeader.Length > 0)
            {
                // Initialiize byte index
                int byteIndex = 0;
                FileIdentifier fileIdentifier = new FileIdentifier();
                fileIdentifier.Signature = System.BitConverter.ToUInt64(VHDXHeader, 0);
                // Add length
                byteIndex += 8;
                int creatorLength = 512;
                fileIdentifier.Creator = new byte[creatorLength];
                System.Array.Copy(VHDXHeader, byteIndex, fileIdentifier.Creator, 0, creatorLength);
                return fileIdentifier;
            }
            return new System.Nullable<FileIdentifier>();

        }
        /// <summary>
        /// Function that reads the File id stored in the data buffer byte array 
        /// and filters the memory based on File ID signature
        /// </summary>
        /// <param name="VHDXHeader">Byte data buffer of the VHDX data.</param>
        /// <returns>
        /// Returns true if the file id signature is found.
        /// </returns>
        private bool IsFileIdentifierFound(ref byte[] VHDXHeader)
        {
            bool resOutput = false;
            if (VHDXHeader != null && VHDXHeader.Length > 0)
            {
                // Reads the first 8 bytes as a little-endian 64-bit value and compares it with
                // Common.FileIdentifierSignature.
                UInt64 fileId = System.BitConverter.ToUInt64(VHDXHeader, 0);
                // "vhdxfile" signature
                if (fileId == Common.FileIdentifierSignature)
                {
                    resOutput = true;
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Reads the first payload block as the start of the virtual disk, parses the MBR or GPT in
        /// it, adds lost partitions found by probing, drops extended entries and creates a reader
        /// per remaining partition. Differencing disks, an empty BAT, a first block not fully
        /// present or a short read give false and a null table.
        /// </summary>
        private bool ReadPartitionTable(
            out PartitionInfo[] partitionTable,
            out Dictionary<string, IFileSystemReader> fileSystemReaders,
            PrinoVex.IO.SysReader sysReaderInstance)
        {
            bool resOutput = false;
            partitionTable = null;
            fileSystemReaders = null;
            if ((this.CurrentVHDXType == VHDXTypeEnum.Fixed) || (this.CurrentVHDXType == VHDXTypeEnum.Dynamic))
            {
                if (_blockAllocationTable != null && _blockAllocationTable.Length > 0)
                {
                    // 6 : payload block fully present
                    if(_blockAllocationTable[0].State == 6)
                    {
                        byte[] dataBuffer = null;
                        // The whole block is read because GetGPTEntries needs the GPT header and
                        // entry array, which lie beyond the first sector, in this same buffer.
                        resOutput = this.SysReaderInstance.Read(out dataBuffer, (long)_blockAllocationTable[0].FileOffsetInMB, (int)this._fileParameters.Value.BlockSize);
                        if (dataBuffer != null && dataBuffer.Length == (int)this._fileParameters.Value.BlockSize )
                        {
                            // Get the partition table
                            List<PartitionInfo> resultedPartitionTable = null;
                            // Index 0 and a null parent make ReadPartitions treat this buffer as
                            // the top-level MBR. The buffer goes by ref, and
                            // ReadExtendedPrimaryPartitions replaces it with each extended boot
                            // sector it reads, so afterwards it may no longer hold the first
                            // block.
                            resOutput = this.ReadPartitions(0, ref dataBuffer, out resultedPartitionTable, null, 0);
                            // Check if any unformatted and deleted paartitions present
                            this.ReadDeletedPartitions(sysReaderInstance, ref resultedPartitionTable, _blockAllocationTable[0].FileOffsetInMB);
                            // Remove any extended Primary partitions.
                            resultedPartitionTable = RemoveAllExtendedPartitionsIfAny(resultedPartitionTable);
                            // resOutput still comes from the MBR parse, so lost partitions alone
                            // do not produce a table when that parse returned false.
                            if (resOutput && resultedPartitionTable != null && resultedPartitionTable.Count > 0)
                            {
                                partitionTable = resultedPartitionTable.ToArray();
                                // ReadPartialInformation returns true whenever the table is
                                // non-empty, and that value becomes this method's result.
                                resOutput = this.ReadPartialInformation(ref partitionTable, out fileSystemReaders, SysReaderInstance);
                            }
                        }
                    }
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Function that reads the lost or Deleted Partitions.
        /// </summary>
        /// <param name="sysReaderInstance">SYS Reader.</param>
        /// <param name="partitionTable">Partition Table.</param>
        /// <param name="p_MBROffsetInVHDX">MBR Offset.</param>
        private void ReadDeletedPartitions(PrinoVex.IO.SysReader sysReaderInstance, ref List<PartitionInfo> partitionTable, long p_MBROffsetInVHDX)
        {
            // Probes for boot records at two fixed sector numbers; each probe runs independently,
            // and an exception in one is logged without stopping the other.
            List<long> listOfProbableSectorOffsets = new List<long>(2);
            listOfProbableSectorOffsets.Add(128);
            listOfProbableSectorOffsets.Add(2048);
            foreach (long startSector in listOfProbableSectorOffsets)
            {
                try
                {
                    this.CheckForDeletedPartitions(sysReaderInstance, startSector, ref partitionTable);
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Function that checks if anyu deleted partitions are present.
        /// </summary>
        /// <param name="sysReaderInstance">Disk handler.</param>
        /// <param name="nextProbablePartitionOffsetInSector">PossibleStart Offset.</param>
        /// <param name="partitionTable">Partiton TAble.</param>
        private void CheckForDeletedPartitions(PrinoVex.IO.SysReader sysReaderInstance,
            long nextProbablePartitionOffsetInSector, ref List<PartitionInfo> partitionTable)
        {
            // Looks for a file-system boot record at the given sector; an unrecognised one makes
            // it step forward 1 MB at a time, and a recognised one is recorded before the method
            // recurses from the sector just past its end. The chain stops at the first position
            // without a boot record or when a size reads as 0.
            long probableStartOffset;
            long diskSize = 0;
            bool isPartitionfound = false;
            // Offsets are bytes, sector number times Common.DiskSectorSize; the 1 MB steps are
            // added to this original start, so the n-th retry probes start + n MB.
            probableStartOffset = nextProbablePartitionOffsetInSector * Common.DiskSectorSize;
            // Get the Partition from offset.
            PartitionInfo partitionInfoObject = new PartitionInfo();
            do
            {
                byte[] dataBuffer = null;

                // IsFileSystemRecord fills dataBuffer only when it accepts the record, so the type
                // test below always sees the probed sector.
                if (this.IsFileSystemRecord(probableStartOffset, sysReaderInstance, ref dataBuffer))
                {
                    partitionInfoObject.FileSystemType = (FileSystemType)this.ObtainFileSystemTypeFromSignature(dataBuffer);
                    if (partitionInfoObject.FileSystemType == FileSystemType.BadType)
                    {
                        // Move forward in steps of 1 MB
                        diskSize += 1048576;
                        // continue in a do-while jumps to the condition, which is still true, so
                        // the loop probes the next megabyte; a position with no boot record at all
                        // leaves through the else branch.
                        probableStartOffset = nextProbablePartitionOffsetInSector * Common.DiskSectorSize + diskSize;
                        continue;
                    }
                    partitionInfoObject.BootSector = dataBuffer;
                    partitionInfoObject.OffsetInSectors = probableStartOffset / Common.DiskSectorSize;
                    partitionInfoObject.Offset = probableStartOffset;
                    // Size in bytes from the boot record; for example an NTFS record with 2097151
                    // at byte 40 gives (2097151 + 1) * 512 = 1073741824.
                    partitionInfoObject.TotalSpace = this.ObtainTotalSizeFromRecord(partitionInfoObject.BootSector, partitionInfoObject.FileSystemType);
                    if (partitionInfoObject.TotalSpace == 0)
                        return;
                    // Add to partition list
                    if (!this._partitionOffsets.Contains(partitionInfoObject.Offset))
                    {
                        // Set Volume Label
                        partitionInfoObject.PartitionLabelWMI = "Lost-Partition";
                        // Very Important to add this otherwise we can get duplicates.
                        this._partitionOffsets.Add(partitionInfoObject.Offset);
                        // Add partition Object
                        if (partitionTable == null)
                            partitionTable = new List<PartitionInfo>();
                        partitionTable.Add(partitionInfoObject);
                    }
                    // The next probe starts right after this partition: with a DiskSectorSize of
                    // 512, a partition at sector 2048 of 1073741824 bytes continues at 2048 +
                    // 2097152 = 2099200.
                    nextProbablePartitionOffsetInSector = partitionInfoObject.OffsetInSectors + partitionInfoObject.TotalSpace / Common.DiskSectorSize;
                    isPartitionfound = true;
                    break;
                }
                else
                    break;
            } while (!isPartitionfound);
            // One recursion level per partition found, so a long run of adjacent partitions
            // deepens the stack accordingly.
            if (isPartitionfound)
                this.CheckForDeletedPartitions(sysReaderInstance, nextProbablePartitionOffsetInSector, ref partitionTable);
        }

        /// <summary>
        /// Function that obtains the Size of the deleted Partition.
        /// </summary>
        /// <param name="p_byteDataBuffer">byte data.</param>
        /// <param name="p_objSystemType">File System Type.</param>
        /// <returns>Returns the total size of the data.</returns>
        private long ObtainTotalSizeFromRecord(byte[] p_byteDataBuffer, FileSystemType p_objSystemType)
        {
            // Reads the sector count from a boot record at a position that depends on the type and
            // multiplies it by a fixed 512, not by the record's own bytes per sector; any other
            // type, including BadType, and a null buffer give 0, which ends
            // CheckForDeletedPartitions.
            long plngTotalLogicalSectors = 0;
            // Temp variable to store Index
            int logicalSectorsIndex = 0;
            if (p_byteDataBuffer != null)
            {
                // NTFS
                if (p_objSystemType == FileSystemType.msDataNTFS)
                {
                    logicalSectorsIndex = 40;
                    plngTotalLogicalSectors = System.BitConverter.ToInt64(p_byteDataBuffer, logicalSectorsIndex);
                    plngTotalLogicalSectors = plngTotalLogicalSectors + 1;
                }
                else if (p_objSystemType == FileSystemType.msDataexFAT)
                {
                    logicalSectorsIndex = 72;
                    plngTotalLogicalSectors = System.BitConverter.ToInt64(p_byteDataBuffer, logicalSectorsIndex);
                }
                else if (p_objSystemType == FileSystemType.msDataFAT32)
                {
                    logicalSectorsIndex = 32;
                    plngTotalLogicalSectors = (long)(System.BitConverter.ToInt32(p_byteDataBuffer, logicalSectorsIndex));
                }
                else  if(p_objSystemType == FileSystemType.msDataFAT16)
                {
                    logicalSectorsIndex = 32;
                    // FAT16 keeps the 32-bit count at 32 unless it is 0, in which case the 16-bit
                    // count at 19 is used, as the comment below notes; e.g. 40000 at byte 19 gives
                    // 40000 * 512 = 20480000 bytes.
                    plngTotalLogicalSectors = (long)(System.BitConverter.ToInt32(p_byteDataBuffer, logicalSectorsIndex));
                    // A volume of fewer than 65536 sectors keeps its count in the 16-bit field at 19
                    if (plngTotalLogicalSectors == 0)
                        plngTotalLogicalSectors = System.BitConverter.ToUInt16(p_byteDataBuffer, 19);
                }
                plngTotalLogicalSectors = plngTotalLogicalSectors * (long)512;
            }
            return plngTotalLogicalSectors;
        }

        /// <summary>
        /// Checks NTFS, exFAT, FAT16 and then FAT32 and returns the first match as an int; with no
        /// match it returns 0, which the caller casts to FileSystemType and compares with BadType.
        /// </summary>
        private int ObtainFileSystemTypeFromSignature(byte[] p_byteDataBuffer)
        {
            // Output
            int resOutput = 0;
            if (this.IsNTFS(p_byteDataBuffer))
                resOutput = (int)FileSystemType.msDataNTFS;
            else if (this.IsexFAT(p_byteDataBuffer))
                resOutput = (int)FileSystemType.msDataexFAT;
            else if (IsFAT16SignatureFound(p_byteDataBuffer))
                resOutput = (int)FileSystemType.msDataFAT16;
            else if (IsFAT32SignatureFound(p_byteDataBuffer))
                resOutput = (int)FileSystemType.msDataFAT32;
            return resOutput;
        }
        /// <summary>
        /// Reads 512 bytes at a virtual-disk offset and accepts them when a known file-system
        /// signature is present or bytes 510 and 511 hold the boot signature; VolumeRecord is
        /// replaced only on acceptance. A negative offset, a null reader or a reader whose file
        /// name equals string.Empty gives false without reading.
        /// </summary>
        private bool IsFileSystemRecord(long startOffset, PrinoVex.IO.SysReader sysReaderInstance, ref byte[] VolumeRecord)
        {
            bool resOutput = false;

            if (startOffset >= 0 && sysReaderInstance != null && sysReaderInstance.GetFileName().Equals(string.Empty) == false )
            {
                byte[] record = new byte[512];// the attribute record
                resOutput = this.GetDataBufferFromDiskOffset(startOffset, out record, 512);
                if (resOutput && ((IsFAT16SignatureFound(record) || IsFAT32SignatureFound(record) || IsexFATSignatureFound(record) || this.IsNTFSSignatureFound(record))
                || (record[510] == 0x55  && record[511] == 0xaa )))
                {
                    VolumeRecord = record;
                    resOutput = true;
                }
                else
                    resOutput = false;
            }
            return resOutput;
        }

        /// <summary>
        /// Compares bytes 3 to 7 with fixed values; IsexFAT below performs the same comparison.
        /// </summary>
        internal bool IsexFATSignatureFound(byte[] dataBuffer)
        {
            bool resOutput = false;
            if (dataBuffer[3] == 0x45 && dataBuffer[4] == 0x58 && dataBuffer[5] == 0x46 && dataBuffer[6] == 0x41 && dataBuffer[7] == 0x54)
                resOutput = true;
            return resOutput;
        }
        /// <summary>
        /// Compares bytes 3 to 6 only, the same test IsNTFSSignatureFound makes.
        /// </summary>
        private bool IsNTFS(byte[] dataBuffer)
        {
            // 4E 54 46 53 20 20 20 20 
            if ((((dataBuffer[3] == 0x4E) && (dataBuffer[4] == 0x54)) && (dataBuffer[5] == 0x46)) && (dataBuffer[6] == 0x53))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Function checks for FAT16 signature found inside the data array passed as a parameter.
        /// </summary>
        /// <param name="dataBuffer">Byte buffer containing FAT16 signature to check.</param>
        /// <returns>Returns true if the signature is found.</returns>
        private bool IsFAT16SignatureFound(byte[] dataBuffer)
        {
            // Output
            bool isFoundSignature = false;
            // Check the values.
            if (dataBuffer[54] == 0x46 && dataBuffer[55] == 0x41 && dataBuffer[56] == 0x54 && dataBuffer[57] == 0x31 && dataBuffer[58] == 0x36)
            {
                isFoundSignature = true;
            }
            return isFoundSignature;
        }
        /// <summary>
        /// Same five-byte comparison as IsexFATSignatureFound; ReadPartialInformation uses this one
        /// to decide on an exFAT reader.
        /// </summary>
        private bool IsexFAT(byte[] dataBuffer)
        {
            if ((((dataBuffer[0x3] == 0x45) && (dataBuffer[0x4] == 0x58)) && (dataBuffer[0x5] == 0x46)) && ((dataBuffer[0x6] == 0x41) && (dataBuffer[0x7] == 0x54)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///  Function that removes any extended primary partition information from the partition table.
        /// </summary>
        /// <param name="partitionTable">Partition table created by this reader in the "old form".</param>
        /// <returns>Returns the same type of structure as it accepts with extended information removed if any.</returns>
        private List<PartitionInfo> RemoveAllExtendedPartitionsIfAny(List<PartitionInfo> partitionTable)
        {
            // If no partition table of Only Volume scan return null.
            if (partitionTable == null)
                return null;
            // An empty input list leaves resPartitionTable null, so both null and empty input
            // return null; otherwise a new list in the original order without the Extended and
            // ExtendedXInt13 entries is returned.
            List<PartitionInfo> resPartitionTable = null;
            if (partitionTable.Count > 0)
                resPartitionTable = new List<PartitionInfo>();
            for (int index = 0; index < partitionTable.Count; index++)
            {
                if (this.IsPartitionTypeExtended(partitionTable[index].FileSystemType))
                {
                    // Extended partitions are skipped
                }
                else
                    resPartitionTable.Add(partitionTable[index]);
            }
            return resPartitionTable;
        }


        /// <summary>
        /// Function that reads the partition entries of an MBR (or of an extended boot record)
        /// and then moves into the extended partitions found.
        /// </summary>
        /// <param name="index">Start index of the entries.</param>
        /// <param name="dataBuffer">Sector data.</param>
        /// <param name="partitionTable">Found partitions.</param>
        /// <param name="partitionInfo">Parent extended partition, null for the MBR.</param>
        /// <param name="nextPartitionDiskOffsetFromExtended">Next partition offset.</param>
        private bool ReadPartitions(int index, ref byte[] dataBuffer, out List<CDT.FileSystemItems.PartitionInfo> partitionTable, PartitionInfo partitionInfo, long nextPartitionDiskOffsetFromExtended)
        {
            // Just to make sure the list is present and we are not affecting the final partition outputS
            if (_partitionOffsets == null)
                _partitionOffsets = new HashSet<long>();
            // Parses the four 16-byte entries of a boot record, keeps entries whose type code is
            // accepted, hands a protective 0xEE entry over to GPT parsing, and finally descends
            // into extended partitions. When a parent extended partition is given, entry start
            // sectors are relative to it and are made absolute here.
            bool resOutput = true;
            
            // Level 0
            index += 450;
            // index + 450 is the type byte of the first entry of a standard MBR (entry start 446
            // plus 4), and each step of Common.PartitionEntrySizeInBootRecord moves to the next
            // entry's type byte; the loop stops before byte 512.
            partitionTable = null;
            // A buffer without the boot signature skips every entry and leaves partitionTable
            // null, but ReadExtendedPrimaryPartitions still runs and returns true for a null
            // table.
            if (this.IsBootSignatureFound(ref dataBuffer))
            {
                
                while (index < (long)dataBuffer.Length && index < 512)
                {
                    if (dataBuffer[index] != 0)
                    {
                        
                        long currentPartitionOffSet = 0;
                        long currentPartitionDiskOffSet = 0;
                        long partitionSize = 0;
                        int i = index;
                        PartitionInfo partitionInfoOutput = new PartitionInfo();
                        // The raw type byte is cast to FileSystemType, so a code becomes whichever
                        // enum member has that value.
                        partitionInfoOutput.FileSystemType = (CDT.FileSystemItems.FileSystemType)dataBuffer[i];
                        // Skip the and 3 bytes
                        i += 4;
                        // Get the offset of the start of partition in terms of sectors
                        currentPartitionDiskOffSet = System.BitConverter.ToUInt32(dataBuffer, i);
                        i += 4;
                        // For an entry inside an extended partition the relative start is added to
                        // the parent's OffsetInSectors: 63 under a parent at sector 10000 gives
                        // 10063, byte offset 10063 * 512 = 5152256.
                        currentPartitionDiskOffSet = currentPartitionDiskOffSet + (partitionInfo == null ? 0 : partitionInfo.OffsetInSectors);
                        // Get the bytes offset
                        currentPartitionOffSet = currentPartitionDiskOffSet * (long)512;
                        // Get the Total space occupied
                        partitionSize = (long)(System.BitConverter.ToUInt32(dataBuffer, i));
                        // Size is the 32-bit sector count at the entry's bytes 12 to 15 times 512.
                        partitionInfoOutput.TotalSpace = partitionSize * (long)512;
                        i += 4;
                        if (partitionTable == null)
                            partitionTable = new List<PartitionInfo>();
                        
                        // A start whose sector lacks the boot signature turns the entry into
                        // BadType and leaves Offset and OffsetInSectors at their defaults. The
                        // acceptance test below looks at the raw type byte, not FileSystemType, so
                        // such an entry is still added when its code is accepted.
                        if (this.IsValidPartitionOffset(currentPartitionOffSet, partitionInfoOutput))
                        {
                            partitionInfoOutput.Offset = currentPartitionOffSet;
                            partitionInfoOutput.OffsetInSectors = currentPartitionDiskOffSet;
                        }
                        else
                        { 
                            partitionInfoOutput.FileSystemType = FileSystemType.BadType;
                        }
                        // 0F Sysytem type always indicated as extended sector
                        if (partitionInfoOutput.FileSystemType == FileSystemType.ExtendedXInt13)
                        {
                            Extended13HBlock_OffsetInSector = partitionInfoOutput.OffsetInSectors;
                        }
                        // 0xEE marks a GPT protective entry: with GPT support on, the same buffer
                        // is parsed for GPT entries and the method returns at once, skipping the
                        // remaining entries and the extended pass; without support this disk
                        // yields no partitions here.
                        if (dataBuffer[index] == 0xEE)
                        {
                            if (ConfigurationSettings.IsGPTSupported)
                            {
                                // Get GPT entries
                                partitionTable = this.GetGPTEntries(dataBuffer);
                                return ((partitionTable != null) && (partitionTable.Count > 0)) ? true : false;
                            }
                            return false;
                        }
                        // Here we are looking for 06 entries 06 means FAT
                        // Not to be converted as enum because there are fat variants such as 6 01 , 6 04 , 6 06 , 6 11 , 6 19  etc
                        else if (((dataBuffer[index] == 0x06) && ConfigurationSettings.IsFAT16Supported) ||
                            ((dataBuffer[index] == 0x04) || (dataBuffer[index] == 0x07) || (dataBuffer[index] == 0x0F) || (dataBuffer[index] == 0x05) || (dataBuffer[index] == 0x0B) || (dataBuffer[index] == 0x0C) || (dataBuffer[index] == 0x0E)))
                        {
                            // Check for different entries encountered don;t rebuild or repeat the entries in output
                            if (_partitionOffsets.Contains(partitionInfoOutput.Offset))
                            {
                                // An offset already recorded ends the whole entry loop, not only
                                // this entry, so later entries in the same record are not
                                // examined.
                                break;
                            }
                            _partitionOffsets.Add(partitionInfoOutput.Offset);
                            // Add entry
                            partitionTable.Add(partitionInfoOutput);
                        }
                        else
                        {
                            Logger.Error("Unsupported File System Type ID : " + dataBuffer[index]);
                        }
                        resOutput = true;
                        nextPartitionDiskOffsetFromExtended = partitionInfoOutput.OffsetInSectors + partitionSize;
                    }
                    // Goto next
                    index += Common.PartitionEntrySizeInBootRecord;
                }
            }
            // Fianlly 
            resOutput = this.ReadExtendedPrimaryPartitions(ref dataBuffer, ref partitionTable);
            return resOutput;
        }
        /// <summary>
        /// Function that checks if the partition offset is a valid offset or a bad offset.
        /// </summary>
        /// <param name="startOffset">Offset to be verified.</param>
        /// <param name="currentPartitionInfo">Partition that receives the boot sector.</param>
        /// <returns>Returns true of it has a Boot signature check at the end.</returns>
        private bool IsValidPartitionOffset(long startOffset, PartitionInfo currentPartitionInfo)
        {
            // Output
            bool resOutput = false;
            // Reads Common.BootSectorSize bytes at the offset and returns only the boot-signature
            // result; a failed read leaves controlData null, which IsBootSignatureFound treats as
            // no signature.
            if (startOffset >= 0)
            {
                // Disk end Control byte
                byte[] controlData;
                resOutput = this.GetDataBufferFromDiskOffset(startOffset, out controlData, Common.BootSectorSize);
                resOutput = this.IsBootSignatureFound(ref controlData);
                // The sector is stored on the partition even when the check fails, and
                // ReadPartialInformation later reads signatures from it.
                currentPartitionInfo.BootSector = controlData;
            }
            return resOutput;
        }

        /// <summary>
        /// Function that reads the  GPT entriWes of the volume.
        /// </summary>
        /// <param name="dataBuffer">Data buffer.</param>
        /// <returns>Returns the partition table.</returns>
        private List<PartitionInfo> GetGPTEntries(byte[] dataBuffer)
        {
            // Output
            List<PartitionInfo> resOutput = null;
            // FULL GPT support shall get all the information from the Data set
            if (dataBuffer != null && dataBuffer.Length >= 17408)
            {
                // Get the GPT table
                if (this.IsGPTHeaderFound(dataBuffer))
                {
                    // Partition entries start at LBA 2
                    int startDataArrayIndex = 1024;
                    // 128 is the partition table entries
                    // Each entry contains 128 byte size
                    int totalTableEntriesCount = 128;
                    // Entries are read from byte 1024 until 128 have been taken or the first
                    // unused entry appears, so entries after an unused one are never seen; 1024 +
                    // 128 * 128 = 17408 is the minimum buffer length checked above.
                    int count = 0;
                    // All count must be less than total entries count
                    while (startDataArrayIndex < dataBuffer.Length && count < totalTableEntriesCount)
                    {
                        if (!this.IsValidGPTPartition(dataBuffer, startDataArrayIndex))
                        {
                            // No entry
                            break;
                        }
                        // Skip the partition type and unique partition GUIDs
                        startDataArrayIndex = startDataArrayIndex + 0x20;
                        // Each entry is 128 bytes: two 16-byte ids, first LBA, last LBA,
                        // attributes and a 72-byte UTF-16 name, so the index advances 32 + 8 + 8 +
                        // 8 + 72 = 128 per entry.
                        PartitionInfo partitionInfo = new PartitionInfo();
                        partitionInfo.OffsetInSectors = System.BitConverter.ToInt64(dataBuffer, startDataArrayIndex);
                        startDataArrayIndex += 8;
                        partitionInfo.Offset = (partitionInfo.OffsetInSectors * Common.DiskSectorSize);
                        partitionInfo.PartitionID = new PartitionId();
                        partitionInfo.PartitionID.ReaderId = this.ReaderID;
                        partitionInfo.PartitionID.PartitionIdOrOffset = partitionInfo.Offset;
                        // Find size of each partition and update in the partition size property : 
                        // Total size = (end 8 byte value - start 8 byte value ) * 512
                        partitionInfo.TotalSpace = ((System.BitConverter.ToInt64(dataBuffer, startDataArrayIndex) + 1) * Common.DiskSectorSize) - partitionInfo.Offset;
                        startDataArrayIndex += 8;
                        // Skip the 8 bytes of attributes.
                        startDataArrayIndex += 8;

                        byte[] volumeLabelData = new byte[0x48];
                        System.Array.Copy(dataBuffer, startDataArrayIndex, volumeLabelData, 0, volumeLabelData.Length);
                        partitionInfo.PartitionLabel = System.Text.Encoding.Unicode.GetString(volumeLabelData);
                        // Removing every NUL character also drops the padding after a short name.
                        partitionInfo.PartitionLabel = partitionInfo.PartitionLabel.Replace("\0", string.Empty);
                        // Initialize only reqquired
                        if (resOutput == null)
                            resOutput = new List<PartitionInfo>();
                        resOutput.Add(partitionInfo);
                        startDataArrayIndex += 0x48;
                        count++;
                    }
                }
            }
            if (resOutput != null && resOutput.Count > 0)
            {
                List<PartitionInfo> filteredOutput = new List<PartitionInfo>();
                for (int index = 0; index < resOutput.Count; index++)
                {
                    PartitionInfo partition = resOutput[index];
                    // The type comes from each partition's own boot sector, because the GPT type
                    // id is skipped above; only NTFS, FAT32, FAT16, FAT16B, exFAT and, with FAT16
                    // support on, FAT16xInt13 are kept, and their offsets are recorded in
                    // _partitionOffsets.
                    this.ReadBootSector(ref partition);
                    if (partition.FileSystemType == FileSystemType.msDataNTFS || partition.FileSystemType == FileSystemType.msDataFAT32 || partition.FileSystemType == FileSystemType.msDataFAT16B || partition.FileSystemType == FileSystemType.msDataFAT16
                        || (partition.FileSystemType == FileSystemType.msDataFAT16xInt13 && ConfigurationSettings.IsFAT16Supported) || partition.FileSystemType == FileSystemType.msDataexFAT )
                    {
                        filteredOutput.Add(partition);
                        _partitionOffsets.Add(partition.Offset);
                    }
                    else
                        Logger.Error("Unsupported FSType : " + partition.FileSystemType);
                }
                resOutput = filteredOutput;
            }
            return resOutput;
        }
        /// <summary>
        /// Function that reads the boot sector of the partition.
        /// </summary>
        /// <param name="partitionInfo">Partition Details.</param>
        /// <returns>Returns true if successfully read and filles the required fields.</returns>
        private bool ReadBootSector(ref CDT.FileSystemItems.PartitionInfo partitionInfo)
        {
            // Output
            bool resOutput = false;
            // Takes bytes per sector from the 16-bit field at 11 and sectors per cluster from byte
            // 13, so 512 and 8 give 4096 bytes per cluster. Type and boot sector change only when
            // a known signature is found; the return value reports the read alone.
            long offset = partitionInfo.Offset;
            byte[] bootSectorData = null;
            // try to read the boot sector.
            resOutput = this.GetDataBufferFromDiskOffset(offset, out bootSectorData, Common.BootSectorSize);
            if (resOutput && bootSectorData != null && bootSectorData.Length == Common.BootSectorSize)
            {
                partitionInfo.BytesPerSectors = (long)System.BitConverter.ToUInt16(bootSectorData, 11);
                partitionInfo.SectorsPerCluster = bootSectorData[13];
                partitionInfo.BytesPerCluster = partitionInfo.BytesPerSectors * partitionInfo.SectorsPerCluster;
                System.Nullable<FileSystemType> type = this.GetFileSystemType(bootSectorData);
                if (type.HasValue)
                {
                    partitionInfo.BootSector = bootSectorData;
                    partitionInfo.FileSystemType = type.Value;
                }
            }
            return resOutput;
        }

        /// <summary>
        /// Function that gets the partition file system.
        /// </summary>
        /// <param name="dataBuffer">Data buffer.</param>
        /// <returns>Returns the file system type present on partition.</returns>
        private System.Nullable<FileSystemType> GetFileSystemType(byte[] dataBuffer)
        {
            // Output
            System.Nullable<FileSystemType> resOutput = new System.Nullable<FileSystemType>();
            // This is in Sector 0 and 0 offset
            if (this.IsNTFSSignatureFound(dataBuffer))
                resOutput = new System.Nullable<FileSystemType>(FileSystemType.msDataNTFS);
            else if (this.IsFAT32SignatureFound(dataBuffer))
                resOutput = new System.Nullable<FileSystemType>(FileSystemType.msDataFAT32);
            else if (this.IsFAT16SignatureFound(dataBuffer))
                resOutput = new System.Nullable<FileSystemType>(FileSystemType.msDataFAT16);
            else if (this.IsexFATSignatureFound(dataBuffer))
                resOutput = new System.Nullable<FileSystemType>(FileSystemType.msDataexFAT);
            return resOutput;
        }
        /// <summary>
        /// Function that checks if the record passed as parameter conatins NTFS signature.
        /// </summary>
        /// <param name="dataBuffer">Byte data.</param>
        /// <returns>Returns True if the preset.</returns>
        private bool IsNTFSSignatureFound(byte[] dataBuffer)
        {
            // Indexes bytes 3 to 6 without a length check, so the buffer must hold at least 7
            // bytes and must not be null.
            bool resOutput = false;
            if (dataBuffer[3] == 0x4E && dataBuffer[4] == 0x54 && dataBuffer[5] == 0x46 && dataBuffer[6] == 0x53)
                resOutput = true;
            return resOutput;
        }
        /// <summary>
        /// Function that checks if the record passed as parameter conatins FAT32 signature.
        /// </summary>
        /// <param name="dataBuffer">Byte data.</param>
        /// <returns>Returns True if the preset.</returns>
        private bool IsFAT32SignatureFound(byte[] dataBuffer)
        {
            // Output
            bool resOutput = false;
            // Check the values.
            if (dataBuffer[82] == 0x46 && dataBuffer[83] == 0x41 && dataBuffer[84] == 0x54 && dataBuffer[85] == 0x33 && dataBuffer[86] == 0x32)
            {
                // The FAT32 test looks at bytes 82 to 86 and the FAT16 test at bytes 54 to 58, so
                // the buffer needs at least 87 bytes.
                resOutput = true;
            }
            return resOutput;
        }
        /// <summary>
        /// Function that checks GPT header or not
        /// </summary>
        /// <param name="dataBuffer">Data buffer from disk.</param>
        /// <returns>Returns True if GPT Data Structure is found in the input byte array.</returns>
        private bool IsGPTHeaderFound(byte[] dataBuffer)
        {
            // Output
            bool isHeaderFound = false;
            // Check every single byte to confirm correct signature.
            if (dataBuffer[0x200] == 0x45 && dataBuffer[0x201] == 0x46 && dataBuffer[0x202] == 0x49 && dataBuffer[0x203] == 0x20 && dataBuffer[0x204] == 0x50 && dataBuffer[0x205] == 0x41 && dataBuffer[0x206] == 0x52 && dataBuffer[0x207] == 0x54)
            {
                // Set true.
                isHeaderFound = true;
            }
            // The eight bytes tested start at 0x200, the second sector, so the header is only
            // found when the buffer begins at sector 0 of the disk.
            return isHeaderFound;
        }
        /// <summary>
        /// Function that checks if the partition found is valid or not
        /// </summary>
        /// <param name="dataBuffer">Data buffer.</param>
        /// <param name="startIndex">Start Index.</param>
        /// <returns>Returns true of the partition found is valid.</returns>
        private bool IsValidGPTPartition(byte[] dataBuffer, int startIndex)
        {
            // Output
            bool resOutput = true;
            // An all zero partition type GUID marks an unused entry.
            if (dataBuffer[startIndex] == 0 && dataBuffer[startIndex + 1] == 0 && dataBuffer[startIndex + 2] == 0
                && dataBuffer[startIndex + 3] == 0 && dataBuffer[startIndex + 4] == 0 && dataBuffer[startIndex + 5] == 0
                && dataBuffer[startIndex + 6] == 0 && dataBuffer[startIndex + 7] == 0 && dataBuffer[startIndex + 8] == 0
                && dataBuffer[startIndex + 9] == 0 && dataBuffer[startIndex + 10] == 0 && dataBuffer[startIndex + 11] == 0
                && dataBuffer[startIndex + 12] == 0 && dataBuffer[startIndex + 13] == 0 && dataBuffer[startIndex + 14] == 0
                && dataBuffer[startIndex + 15] == 0)
            {
                resOutput = false;
            }
            return resOutput;
        }


        /// <summary>
        /// Function that checks for extended primary partitions if any and 
        /// returns the general partition output.
        /// </summary>
        /// <param name="buffer">Buffer with MBR loaded.</param>
        /// <param name="partitionTable">Input reference of partition object.</param>
        /// <returns>Returns the everything combined into the partition argument as a return value.</returns>
        private bool ReadExtendedPrimaryPartitions(ref byte[] buffer, ref List<PartitionInfo> partitionTable)
        {
            // For each extended entry reads one sector at its offset and, when it carries the boot
            // signature, parses it as a boot record with that entry as parent, so its start
            // sectors become absolute. The nested ReadPartitions ends by calling this method again
            // on its own results, so chained extended records are followed recursively.
            bool resOutput = true;
            if (partitionTable == null || partitionTable.Count == 0)
                return resOutput;
            List<PartitionInfo> extendedPartitionTable = null;
            for (int index = 0; index < partitionTable.Count; index++)
            {
                if (this.IsPartitionTypeExtended(partitionTable[index].FileSystemType))
                {
                    // buffer is the caller's ref argument, so the caller's sector data is replaced
                    // here.
                    buffer = null;
                    // Start offset is indeed the exted offset. Different from extended offset in inner entries
                    resOutput = this.GetDataBufferFromDiskOffset(partitionTable[index].Offset, out buffer, Common.DiskSectorSize);
                    if (resOutput && this.IsBootSignatureFound(ref buffer))
                    {
                        resOutput = this.ReadPartitions(0, ref buffer, out extendedPartitionTable, partitionTable[index], 0);
                    }
                }
            }
            if (extendedPartitionTable != null && extendedPartitionTable.Count > 0)
            {
                while (extendedPartitionTable.Count > 0)
                {
                    // Entries are taken from the end, so found entries A, B, C are appended as C,
                    // B, A.
                    PartitionInfo partitionInfo = extendedPartitionTable[extendedPartitionTable.Count - 1];
                    partitionTable.Add(partitionInfo);
                    extendedPartitionTable.RemoveAt(extendedPartitionTable.Count - 1);
                }
            }
            return resOutput;
        }

        /// <summary>
        /// Function that checks of the partition is extended type partition.
        /// </summary>
        /// <param name="type">File System Type</param>
        /// <returns>Returns true if the File System is Extended type</returns>
        private bool IsPartitionTypeExtended(FileSystemType type)
        {
            // Output
            bool resOutput = false;
            if (type == FileSystemType.ExtendedXInt13 || type == FileSystemType.Extended)
                resOutput = true;
            return resOutput;
        }
        /// <summary>
        /// Function that gets read and gets the Parition table.
        /// </summary>
        /// <param name="dataBuffer">MBR data.</param>
        /// <param name="fileSystemReaders">File system readers.</param>
        /// <param name="sysReaderInstance">Reader of the image file.</param>
        /// <returns>Returns the partition table extracted from the VHDX entry.</returns>
        private PartitionInfo[] GetPartitionTable(ref byte[] dataBuffer, out Dictionary<string, IFileSystemReader> fileSystemReaders, PrinoVex.IO.SysReader sysReaderInstance)
        {
            // Output
            PartitionInfo[] resOutput = null;
            // Builds a table straight from the four MBR slots without boot-sector checks and
            // creates readers through ReadPartialInformation; it returns null when the boot
            // signature is missing, the first slot is a GPT protective entry, or every slot's type
            // byte is 0.
            fileSystemReaders = null;
            if (this.IsBootSignatureFound(ref dataBuffer))
            {
                // FULL GPT support shall get all the information from the Data set
                if (!this.IsGPTFound(ref dataBuffer))
                {
                    // Number of partitions found
                    short partitionCount = this.GetPartitionCount(ref dataBuffer);
                    if (partitionCount > 0)
                    {
                        resOutput = new PartitionInfo[partitionCount];
                        short countCheck = 0;
                        // Start reading the output 
                        int dataOffset = 446;
                        while (countCheck < partitionCount)
                        {
                            // Make sure the first entry is never null
                            resOutput[countCheck] = new PartitionInfo();
                            // this may be important when present or not present: it is indicative of active partition.
                            dataOffset = dataOffset + 1 + 3;
                            // dataOffset walks each 16-byte slot: 446 + 4 = 450 for the type byte,
                            // 450 + 4 = 454 for the start sector, 458 for the sector count, and
                            // 462, the next slot, after the count.
                            resOutput[countCheck].FileSystemType = (FileSystemType)dataBuffer[dataOffset];
                            dataOffset = dataOffset + 1 + 3;
                            resOutput[countCheck].OffsetInSectors = (long)(System.BitConverter.ToUInt32(dataBuffer, dataOffset));
                            dataOffset += 4;
                            resOutput[countCheck].Offset = resOutput[countCheck].OffsetInSectors * Common.DiskSectorSize;
                            resOutput[countCheck].TotalSpace = (long)(System.BitConverter.ToUInt32(dataBuffer, dataOffset) * 512);
                            dataOffset += 4;
                            countCheck++;
                        }
                        // Gets the principle output.
                        this.ReadPartialInformation(ref resOutput, out fileSystemReaders, SysReaderInstance);
                    }
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Gives each partition a PartitionId built from ReaderID and its offset, creates the
        /// reader matching its type, lets that reader fill in the partition, and stores it under
        /// PartitionID.ReaderId; Dictionary.Add throws if two partitions produce the same key.
        /// Extended entries get an id only; other non-extended entries without a matching type get
        /// no reader but still receive the file-name label.
        /// </summary>
        private bool ReadPartialInformation(ref PartitionInfo[] partitionTable, out Dictionary<string, IFileSystemReader> fileSystemReaders, PrinoVex.IO.SysReader sysReader)
        {
            // Output
            bool resOutput = true;
            fileSystemReaders = null;
            // Get the common items
            // check if partition table is Fat16 or NTFS
            if (null != partitionTable && partitionTable.Length > 0)
            {
                fileSystemReaders = new Dictionary<string, IFileSystemReader>();
                for (int count = 0; count < partitionTable.Length; count++)
                {
                    partitionTable[count].PartitionID = new PartitionId(this.ReaderID, partitionTable[count].Offset.ToString());
                    if (this.IsPartitionTypeExtended(partitionTable[count].FileSystemType))
                    {
                    }
                    else
                    { 
                        if (FileSystemType.msDataNTFS == partitionTable[count].FileSystemType || FileSystemType.msDataexFAT == partitionTable[count].FileSystemType)
                        {
                            // NTFS and exFAT types are confirmed from the boot sector: the NTFS
                            // signature is tried first, else the exFAT one, which also corrects
                            // the type; a sector with neither gets no reader.
                            if (resOutput &&  IsNTFSSignatureFound(partitionTable[count].BootSector))
                            {
                                // Create Reader
                                NTFSReader reader = new NTFSReader(this, partitionTable[count], sysReader);
                                // The reader fills the partition in place through ref, so the
                                // entry in the array is updated, not a copy.
                                reader.GetPartitionInformation(ref partitionTable[count]);
                                fileSystemReaders.Add(partitionTable[count].PartitionID.ReaderId, reader);
                            }
                            else if (resOutput && IsexFAT(partitionTable[count].BootSector))
                            {
                                partitionTable[count].FileSystemType = FileSystemType.msDataexFAT;
                                // Create Reader
                                exFATReader reader = new exFATReader(this, partitionTable[count], sysReader);
                                reader.GetPartitionInformation(ref partitionTable[count]);
                                // Add to dictionary
                                fileSystemReaders.Add(partitionTable[count].PartitionID.ReaderId, reader);
                            }
                        }
                        else if (FileSystemType.msDataFAT32 == partitionTable[count].FileSystemType || FileSystemType.msDataFAT32_LBA == partitionTable[count].FileSystemType)
                        {
                            // Create Reader
                            FAT32Reader reader = new FAT32Reader(this, partitionTable[count], sysReader);
                            reader.GetPartitionInformation(ref partitionTable[count]);
                            // Add to dictionary
                            fileSystemReaders.Add(partitionTable[count].PartitionID.ReaderId, reader);
                        }
                        else if ((FileSystemType.msDataFAT16 == partitionTable[count].FileSystemType) || (FileSystemType.msDataFAT16B == partitionTable[count].FileSystemType) || (FileSystemType.msDataFAT16xInt13 == partitionTable[count].FileSystemType))
                        {
                            // Create Reader
                            FAT16Reader reader = new FAT16Reader(this, partitionTable[count], sysReader);
                            reader.GetPartitionInformation(ref partitionTable[count]);
                            // Add to dictionary
                            fileSystemReaders.Add(partitionTable[count].PartitionID.ReaderId, reader);
                        }

                        // Use the image file name as partition label
                        try
                        {
                            // The label becomes the image file name after the last directory
                            // separator, replacing any GPT name; a path ending in
                            // Images\disk1.vhdx gives disk1.vhdx.
                            string tempPath = this.FilePath.Substring(this.FilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                            partitionTable[count].PartitionLabel = tempPath;
                        }
                        catch (System.Exception ex) 
                        {  Logger.Error(ex.Message);                        }
                    }
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Function that returns the partition count.
        /// </summary>
        /// <param name="buffer">Param1.</param>
        /// <returns>Returns partition count.</returns>
        private short GetPartitionCount(ref byte[] buffer)
        {
            // Output
            short count = 0;
            // Firsdt byte is always starting entry +
            // 16 bytes each increment( 0x10 to calculate so for the same as the above mentioned count )
            if (buffer != null && buffer.Length >= 512)
            {
                // Counts the non-zero type bytes at 450, 466, 482 and 498, the type positions of
                // the four slots; a null buffer or one under 512 bytes gives 0.
                if (buffer[450] != 0)
                    count++;
                if (buffer[466] != 0)
                    count++;
                if (buffer[482] != 0)
                    count++;
                if (buffer[498] != 0)
                    count++;
            }
            return count;
        }
        /// <summary>
        /// Function that checks for GPT Byte in the VHDX vlaue wrapped inside byte array.
        /// </summary>
        /// <param name="dataBuffer">Data buffer</param>
        /// <returns>Returns True if GPT Byte is found in the input Array, else returns false.</returns>
        private bool IsGPTFound(ref byte[] dataBuffer)
        {
            // Output
            bool isGPTFound = false;
            // Only the first slot's type byte is examined.
            if (dataBuffer != null && dataBuffer.Length >= 512)
            {
                // check the location and value where GPT sector is found
                if (dataBuffer[450] == 0xEE)
                {
                    // There are indications that there there is a GTP format now needs to be processed as such.
                    isGPTFound = true;
                }
            }
            return isGPTFound;
        }
        /// <summary>
        /// Raises ePartitionFound once per partition in table order; _partitionTable is non-null
        /// after construction, so no check is made.
        /// </summary>
        public void RaisePartitionEvents()
        {
            foreach (PartitionInfo partition in this._partitionTable)
            {
                    if (this.ePartitionFound != null)
                        this.ePartitionFound(partition);
            }
        }
        /// <summary>
        /// Function checks the data buffer for Boot Signature.
        /// </summary>
        /// <param name="dataBuffer">Byte array data buffer</param>
        /// <returns>Returns true if the input array contains Boot signature.</returns>
        public bool IsBootSignatureFound(ref byte[] dataBuffer)
        {
            // Output
            bool foundBootSignature = false;
            // Null buffers and buffers under 512 bytes give false; only bytes 510 and 511 are
            // tested, so a longer buffer is judged by its first sector.
            if (dataBuffer != null && dataBuffer.Length >= 512)
            {
                if (dataBuffer[511] == 0xAA && dataBuffer[510] == 0x55)
                    foundBootSignature = true;
            }
            return foundBootSignature;
        }

        /// <summary>
        /// Returns true when the table has at least one entry, whether or not anything is
        /// subscribed.
        /// </summary>
        private bool RaisePartitionFoundEvents(PartitionInfo[] partitionTable)
        {
            // Output
            bool resOutput = false;
            if (partitionTable != null)
            {
                for (int index = 0; index < partitionTable.Length; index++)
                {
                    if (this.ePartitionFound != null)
                        this.ePartitionFound(partitionTable[index]);
                    resOutput = true;
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Function that reads the data buffer of a file from VHDX.
        /// </summary>
        /// <param name="p_objFileID">Id of the file to be read.</param>
        /// <param name="p_btBuffer">Byte array buffer object.</param>
        /// <param name="p_lngOffset">Offset to start reading from</param>
        /// <param name="p_intSize">Size to be read starting from offset</param>
        /// <returns>Total size read else -1</returns>
        public int Read(FileID p_objFileID, out byte[] p_btBuffer, long p_lngOffset, int p_intSize)
        {
            // Dispatches to the reader of the partition owning the file, found by the parent
            // folder's PartitionID.ReaderId; an unknown key throws KeyNotFoundException, which is
            // logged and gives -1. p_lngOffset matters only when it is 0, and the count returned
            // is the length of the chunk the helper produced, not p_intSize.
            int intReturnValue = -1;
            p_btBuffer = null;
            // A read from the start begins the file anew
            if (p_lngOffset == 0)
                m_objActiveTransferFile = new SysFile();
            try
            {
                IFileSystemReader currentFileSystemReader = this._fileSystemReaders[p_objFileID.ParentFolderID.PartitionID.ReaderId];
                if (currentFileSystemReader is NTFSReader)
                {
                    intReturnValue = ReadFromNTFS(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
                }
                else if (currentFileSystemReader is FAT32Reader)
                {
                    intReturnValue = ReadFromFAT32(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
                }
                else if (currentFileSystemReader is FAT16Reader)
                {
                    intReturnValue = ReadFromFAT16(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
                }
                else if (currentFileSystemReader is exFATReader)
                {
                    intReturnValue = ReadFromexFAT(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
                }

            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
            return intReturnValue;
        }
        /// <summary>
        /// Function that reads the data buffer of a file from VHDX.
        /// </summary>
        /// <param name="p_objFileID">Id of the file to be read.</param>
        /// <param name="p_btBuffer">Byte array buffer object.</param>
        /// <param name="p_lngOffset">Offset to start reading from</param>
        /// <param name="p_intSize">Size to be read starting from offset</param>
        /// <param name="FilePath">Folder path of the file.</param>
        /// <returns>Total size read else -1</returns>
        public int Read(FileID p_objFileID, out byte[] p_btBuffer, long p_lngOffset, int p_intSize, string FilePath)
        {
            // Same dispatch as the overload above, but the helpers pass FilePath to GetFile, which
            // queries the database with the folder path and partition offset as well as the id.
            int intReturnValue = -1;
            p_btBuffer = null;
            // A read from the start begins the file anew
            if (p_lngOffset == 0)
                m_objActiveTransferFile = new SysFile();
            try
            {

                IFileSystemReader currentFileSystemReader = this._fileSystemReaders[p_objFileID.ParentFolderID.PartitionID.ReaderId];
              
                if (currentFileSystemReader is NTFSReader)
                {
                    intReturnValue = ReadFromNTFS(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
                else if (currentFileSystemReader is FAT32Reader)
                {
                    intReturnValue = ReadFromFAT32(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
                else if (currentFileSystemReader is FAT16Reader)
                {
                    intReturnValue = ReadFromFAT16(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
                else if (currentFileSystemReader is exFATReader)
                {
                    intReturnValue = ReadFromexFAT(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }

            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
            return intReturnValue;

        }

        /// <summary>
        /// Function that removes the sequence numbers from data buffer.
        /// </summary>
        /// <param name="dataBuffer">Data buffer.</param>
        private bool IsRemoveSequenceNumber(ref byte[] dataBuffer)
        {
            // Restores the last two bytes of the first 512-byte sector of an NTFS record from the
            // update sequence array, whose position is the 16-bit value at offset 4; with 48
            // there, bytes 50 and 51 are copied to 510 and 511. Only the first sector is restored,
            // and the method always returns true.
            bool resOutput = true;
            ushort UpdateSequenceCount = System.BitConverter.ToUInt16(dataBuffer, 4);//next 2
            dataBuffer[0x1fe] = dataBuffer[UpdateSequenceCount + 2];
            dataBuffer[0x1ff] = dataBuffer[UpdateSequenceCount + 3];
            return resOutput;
        }
        /// <summary>
        /// Loads the file's record through GetFile and points the shared SysFileIOMonitor at it. A
        /// resident file comes back whole in one call; a non-resident file comes back one chunk per
        /// call, with NumberOfRunsRead carried between calls as the position in its run list.
        /// </summary>
        private int ReadFromNTFS(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            //Local
            bool bretOutput = true;
            int intReturnValue = -1;
            p_btBuffer = null;
            try
            {
                NTFSReader fsReader = (currentFileSystemReader as NTFSReader);
                SysFileIOMonitor SysMonitor = SysFileIOMonitor.Instance();
                SysMonitor.CurrentSysFile = this.GetFile(p_objFileID);
                SysMonitor.StorageReaderInstance = this;
                // Resident data is stored inside the file record itself.
                if (SysMonitor.CurrentSysFile.IsDataResident)
                {
                    long actualSize = SysMonitor.CurrentSysFile.ActualSize;
                    // ReaderStream holds the disk offset of the file record and VMReaderStream the
                    // position of the data inside that record; both come from the database row.
                    long ReaderStreamOffSet = (long)SysMonitor.CurrentSysFile.ReaderStream;
                    // Read One MFT Record
                    bretOutput = GetDataBufferFromDiskOffset(ReaderStreamOffSet, out p_btBuffer, Common.MFTRecordSize);

                    // first remove  , Sequence Number
                    this.IsRemoveSequenceNumber(ref p_btBuffer);

                    // actualSize bytes are copied from that position, so a 100-byte resident file
                    // starting at 152 uses record bytes 152 to 251.
                    byte[] residentDataBuffer = new byte[actualSize];
                    System.Array.Copy(p_btBuffer, (long)SysMonitor.CurrentSysFile.VMReaderStream, residentDataBuffer, 0, actualSize);
                    p_btBuffer = residentDataBuffer;
                    intReturnValue = p_btBuffer.Length;
                }
                else
                {
                    // Replacing the active file when its FileID is missing or names another node
                    // restarts the run cursor at 0, so the monitor begins at the file's first run.
                    if (m_objActiveTransferFile != null)
                        if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != SysMonitor.CurrentSysFile.FileID.FileNodeNumber)
                        {
                            m_objActiveTransferFile = SysMonitor.CurrentSysFile;
                            this.NumberOfRunsRead = 0;
                        }
                    // The monitor advances NumberOfRunsRead through the ref argument, so calling
                    // again for the same file returns the next chunk.
                    bretOutput = SysMonitor.GetDataBufferFromNonResidentData(fsReader.CurrentSysStorageReaderInstance, SysMonitor.CurrentSysFile, out p_btBuffer, ref this.NumberOfRunsRead);
                    if (bretOutput)
                        intReturnValue = p_btBuffer.Length;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }


            return intReturnValue;
        }
        /// <summary>
        /// Same as the ReadFromNTFS above, except that the file is looked up together with its
        /// folder path.
        /// </summary>
        private int ReadFromNTFS(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            //Local
            bool bretOutput = true;
            int intReturnValue = -1;
            p_btBuffer = null;
            try
            {

                NTFSReader fsReader = (currentFileSystemReader as NTFSReader);
                SysFileIOMonitor SysMonitor = SysFileIOMonitor.Instance();
                SysMonitor.CurrentSysFile = this.GetFile(p_objFileID, FilePath);
                SysMonitor.StorageReaderInstance = this;
                // Resident data is stored inside the file record itself.
                if (SysMonitor.CurrentSysFile.IsDataResident)
                {
                    long actualSize = SysMonitor.CurrentSysFile.ActualSize;
                    long ReaderStreamOffSet = (long)SysMonitor.CurrentSysFile.ReaderStream;
                    // Read One MFT Record
                    // reinforce 1024 reading everytime we read a NTFS record
                    bretOutput = GetDataBufferFromDiskOffset(ReaderStreamOffSet, out p_btBuffer, Common.MFTRecordSize);


                    // first remove  , Sequence Number
                    this.IsRemoveSequenceNumber(ref p_btBuffer);

                    byte[] residentDataBuffer = new byte[actualSize];
                    System.Array.Copy(p_btBuffer, (long)SysMonitor.CurrentSysFile.VMReaderStream, residentDataBuffer, 0, actualSize);
                    p_btBuffer = residentDataBuffer;
                    intReturnValue = p_btBuffer.Length;

                }
                else
                {
                    if (m_objActiveTransferFile != null)
                        if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != SysMonitor.CurrentSysFile.FileID.FileNodeNumber)
                        {
                            m_objActiveTransferFile = SysMonitor.CurrentSysFile;
                            this.NumberOfRunsRead = 0;
                        }
                    bretOutput = SysMonitor.GetDataBufferFromNonResidentData(fsReader.CurrentSysStorageReaderInstance, SysMonitor.CurrentSysFile, out p_btBuffer, ref this.NumberOfRunsRead);
                    if (bretOutput)
                        intReturnValue = p_btBuffer.Length;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }


            return intReturnValue;
        }
        /// <summary>
        /// FAT32 files are always read as non-resident; a file flagged resident returns -1 with a
        /// null buffer. There is no try block, so exceptions reach the catch in Read.
        /// </summary>
        private int ReadFromFAT32(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            bool bretOutput = true;
            int intReturnValue = -1;
            p_btBuffer = null;

            FAT32Reader fsReader = (currentFileSystemReader as FAT32Reader);
            SysFileIOMonitor SysMonitor = SysFileIOMonitor.Instance();
            SysMonitor.CurrentSysFile = this.GetFile(p_objFileID);
            SysMonitor.StorageReaderInstance = this;

            if (!SysMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != SysMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = SysMonitor.CurrentSysFile;
                        this.NumberOfRunsRead = 0;
                    }
                bretOutput = SysMonitor.GetDataBufferFromNonResidentData(fsReader.CurrentSysStorageReaderInstance, SysMonitor.CurrentSysFile, out p_btBuffer, ref this.NumberOfRunsRead);
                if (bretOutput)
                    intReturnValue = p_btBuffer.Length;
            }
            return intReturnValue;
        }
        /// <summary>
        /// Same as the FAT32 helper above, with the file looked up together with its folder path.
        /// </summary>
        private int ReadFromFAT32(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            bool bretOutput = true;
            int intReturnValue = -1;
            p_btBuffer = null;

            FAT32Reader fsReader = (currentFileSystemReader as FAT32Reader);
            SysFileIOMonitor SysMonitor = SysFileIOMonitor.Instance();
            SysMonitor.CurrentSysFile = this.GetFile(p_objFileID, FilePath);
            SysMonitor.StorageReaderInstance = this;

            if (!SysMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != SysMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = SysMonitor.CurrentSysFile;
                        this.NumberOfRunsRead = 0;
                    }
                bretOutput = SysMonitor.GetDataBufferFromNonResidentData(fsReader.CurrentSysStorageReaderInstance, SysMonitor.CurrentSysFile, out p_btBuffer, ref this.NumberOfRunsRead);
                if (bretOutput)
                    intReturnValue = p_btBuffer.Length;

            }
            return intReturnValue;
        }
        /// <summary>
        /// exFAT counterpart of the FAT32 helper: non-resident chunks only, -1 for a file flagged
        /// resident, exceptions passed up to Read.
        /// </summary>
        private int ReadFromexFAT(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            bool bretOutput = true;
            int intReturnValue = -1;
            p_btBuffer = null;
            exFATReader fsReader = (currentFileSystemReader as exFATReader);
            SysFileIOMonitor SysMonitor = SysFileIOMonitor.Instance();
            SysMonitor.CurrentSysFile = this.GetFile(p_objFileID);
            SysMonitor.StorageReaderInstance = this;
            if (!SysMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != SysMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = SysMonitor.CurrentSysFile;
                        this.NumberOfRunsRead = 0;
                    }
                bretOutput = SysMonitor.GetDataBufferFromNonResidentData(fsReader.CurrentSysStorageReaderInstance, SysMonitor.CurrentSysFile, out p_btBuffer, ref this.NumberOfRunsRead);
                if (bretOutput)
                    intReturnValue = p_btBuffer.Length;
            }
            return intReturnValue;
        }
        /// <summary>
        /// Same as the exFAT helper above, with the file looked up together with its folder path.
        /// </summary>
        private int ReadFromexFAT(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            bool bretOutput = true;
            int intReturnValue = -1;
            p_btBuffer = null;
            exFATReader fsReader = (currentFileSystemReader as exFATReader);
            SysFileIOMonitor SysMonitor = SysFileIOMonitor.Instance();
            SysMonitor.CurrentSysFile = this.GetFile(p_objFileID, FilePath);
            SysMonitor.StorageReaderInstance = this;
            if (!SysMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != SysMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = SysMonitor.CurrentSysFile;
                        this.NumberOfRunsRead = 0;
                    }
                bretOutput = SysMonitor.GetDataBufferFromNonResidentData(fsReader.CurrentSysStorageReaderInstance, SysMonitor.CurrentSysFile, out p_btBuffer, ref this.NumberOfRunsRead);
                if (bretOutput)
                    intReturnValue = p_btBuffer.Length;

            }
            return intReturnValue;
        }
        /// <summary>
        /// FAT16 counterpart of the FAT32 helper: non-resident chunks only, -1 for a file flagged
        /// resident, exceptions passed up to Read.
        /// </summary>
        private int ReadFromFAT16(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            bool bretOutput = true;
            int intReturnValue = -1;
            p_btBuffer = null;
            FAT16Reader fsReader = (currentFileSystemReader as FAT16Reader);
            SysFileIOMonitor SysMonitor = SysFileIOMonitor.Instance();
            SysMonitor.CurrentSysFile = this.GetFile(p_objFileID);
            SysMonitor.StorageReaderInstance = this;
            if (!SysMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != SysMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = SysMonitor.CurrentSysFile;
                        this.NumberOfRunsRead = 0;
                    }
                bretOutput = SysMonitor.GetDataBufferFromNonResidentData(fsReader.CurrentSysStorageReaderInstance, SysMonitor.CurrentSysFile, out p_btBuffer, ref this.NumberOfRunsRead);
                if (bretOutput)
                    intReturnValue = p_btBuffer.Length;
            }
            return intReturnValue;
        }
        /// <summary>
        /// Same as the FAT16 helper above, with the file looked up together with its folder path.
        /// </summary>
        private int ReadFromFAT16(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            bool bretOutput = true;
            int intReturnValue = -1;
            p_btBuffer = null;
            FAT16Reader fsReader = (currentFileSystemReader as FAT16Reader);
            SysFileIOMonitor SysMonitor = SysFileIOMonitor.Instance();
            SysMonitor.CurrentSysFile = this.GetFile(p_objFileID, FilePath);
            SysMonitor.StorageReaderInstance = this;
            if (!SysMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != SysMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = SysMonitor.CurrentSysFile;
                        this.NumberOfRunsRead = 0;
                    }
                bretOutput = SysMonitor.GetDataBufferFromNonResidentData(fsReader.CurrentSysStorageReaderInstance, SysMonitor.CurrentSysFile, out p_btBuffer, ref this.NumberOfRunsRead);
                if (bretOutput)
                    intReturnValue = p_btBuffer.Length;

            }
            return intReturnValue;
        }

        /// <summary>
        /// Function that gets the index offset in the BAT array
        /// which sector to read
        /// </summary>
        /// <param name="diskOffset">Disk offset byte count.</param>
        /// <returns>Returns the convered value.</returns>
        public int GetBATIndex(long diskOffset)
        {
            // Output
            int resOutput = (int)(diskOffset / (long)this._fileParameters.Value.BlockSize);
            // Adds one for each full chunk before the block, skipping the extra entry that follows
            // every chunk: with 32 MB blocks and a ratio of 128, offset 100 MB is block 3 and
            // index 3, while block 200 maps to 200 + 200 / 128 = 201.
            resOutput = resOutput + (resOutput / _chunkRatio);
            return resOutput;
        }
        /// <summary>
        /// Function that gets the chunk ratio of the actual BAT entries collection
        /// </summary>
        /// <returns>Returns the private variable("_chunkRatio")</returns>
        public int GetChunkRatio()
        {
            return _chunkRatio;
        }

        /// <summary>
        /// Function that gets the data buffer from the Disk given, disk offset and size to read.
        /// </summary>
        /// <param name="diskOffset">Offset in Hard Disk to read</param>
        /// <param name="p_byteDataBuffer">Output byte array data object output.</param>
        /// <param name="size">Size to be read</param>
        /// <returns>Returns true if the value is successfully read.</returns>
        public bool GetDataBufferFromDiskOffset(long diskOffset, out byte[] p_byteDataBuffer, int size)
        {
            // Translates a virtual-disk byte range into image file reads. Dynamic disks are read
            // block by block through the BAT, with unallocated blocks read as zeros; fixed disks
            // are read in one piece from the first block's file position plus the offset; any
            // other type returns false with a null buffer.
            bool resOutput = false;
            long bufferToRead = -1;
            long bufferRead = 0;
            long bytesRead = 0;
            byte[] readDataBuffer = new byte[size];
            byte[] buffer = new byte[_blockSize];
            long totalSize = (long)size;
            int index = 0;
            int finalReadSize = size;
            p_byteDataBuffer = null;
            try
            {
                if (this.CurrentVHDXType == VHDXTypeEnum.Dynamic)
                {
                    // Do not get the whole block size as on blocksize read it contains all the streamed data and offset past data
                    while (bytesRead < size)
                    {
                        // Read no further than the end of the current payload block
                        finalReadSize = (int)System.Math.Min(size - bytesRead, (long)_fileParameters.Value.BlockSize - (diskOffset % (long)_fileParameters.Value.BlockSize));
                        buffer = new byte[finalReadSize];
                        // Each block is combination of multiple sectors and works out the total offset by multiplying
                        int bIndex = this.GetBATIndex(diskOffset);
                        // An index outside the BAT returns at once and the output buffer stays
                        // null.
                        if (bIndex > _blockAllocationTable.Length - 1 || bIndex < 0)
                            return resOutput;
                        BATEntry bat = _blockAllocationTable[bIndex];
                        if (bat.FileOffsetInMB == 0)
                        {
                            // All zeros
                            System.Array.Copy(buffer, 0, readDataBuffer, index, finalReadSize);
                            diskOffset += buffer.Length;
                            bytesRead += buffer.Length;
                            index += buffer.Length;
                            resOutput = true;
                        }
                        else
                        {
                            
                            int dOffset = (int)(diskOffset % (long)_fileParameters.Value.BlockSize);
                            // The file position is the block's BAT position plus the offset within
                            // the block, so 1000 bytes into a block stored at position P reads
                            // from P + 1000.
                            long diskOffsetActual = _blockAllocationTable[bIndex].FileOffsetInMB + (long)dOffset;
                            resOutput = this.SysReaderInstance.Read(out buffer, diskOffsetActual, finalReadSize);
                            // The offsets advance by the length actually returned, so a short read
                            // is continued on the next pass.
                            System.Array.Copy(buffer, 0, readDataBuffer, index, buffer.Length);
                            index += buffer.Length;
                            diskOffset += buffer.Length;
                            bytesRead += buffer.Length;
                        }
                    }
                    p_byteDataBuffer = readDataBuffer;
                }
                else if (this.CurrentVHDXType == VHDXTypeEnum.Fixed)
                {
                    // A fixed disk's payload is read as one contiguous run starting at the first
                    // BAT entry's file position.
                    resOutput = this.SysReaderInstance.Read(out p_byteDataBuffer, this._blockAllocationTable[0].FileOffsetInMB + diskOffset, size);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.StackTrace);
            }
            return resOutput;
        }
        /// <summary>
        /// Function that gets the file parametres.
        /// </summary>
        /// <returns>Returns the file Parameters.</returns>
        public FileParametersStructure? GetFileParameters()
        {
            return this._fileParameters;
        }
        /// <summary>
        /// Function that gets the block allocation table.
        /// </summary>
        /// <returns>Returns the block allocation table.</returns>
        public BATEntry[] GetBlockAllocationTable()
        {
            return this._blockAllocationTable;
        }
        /// <summary>
        /// Maps each row of the first table to a DataRunAttribute by column positions 0 to 7; a
        /// stop request ends the loop early, and any exception, such as a missing table, is logged
        /// and whatever was built so far is returned.
        /// </summary>
        private List<DataRunAttribute> getAllDataRunsAttributes(DataSet dt_AllDataRunAttributes)
        {
            List<DataRunAttribute> o_lstDataRunAttributes = new List<DataRunAttribute>();
            try
            {
                DataRunAttribute objDRA;
                foreach (DataRow dr in dt_AllDataRunAttributes.Tables[0].Rows)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    objDRA = new DataRunAttribute();
                    objDRA.Index = (long)dr[0];
                    objDRA.LogicalVCNOffsetInCluster = (long)dr[1];
                    objDRA.VCNOffset = (long)dr[2];
                    objDRA.LogicalClusterLength = (long)dr[3];
                    objDRA.ClusterLength = (long)dr[4];
                    objDRA.PreviousIndex = (long)dr[5];
                    objDRA.NextIndex = (long)dr[6];
                    objDRA.OffsetRealtiveToPreviousOperation = (DataRunAttribute.Operation)dr[7];
                    o_lstDataRunAttributes.Add(objDRA);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return o_lstDataRunAttributes;
        }
        /// <summary>
        /// Rebuilds a SysFile from the database rows for this id, folder path and partition offset;
        /// each row overwrites the previous one, so the last row wins, and no rows or an exception
        /// before the first row gives null, while a failure mid-row returns a partly filled file.
        /// </summary>
        private SysFile GetFile(FileID p_objFileID, string FolderPath)
        {
            SysFile o_objFile = null;
            try
            {
                if (p_objFileID != null)
                {
                    DataSet ds = _DALInstance.getFileFromDataBase(p_objFileID, FolderPath, p_objFileID.ParentFolderID.PartitionID.PartitionIdOrOffset.ToString());
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if (_isStopGetFolderObjects)
                        {
                            break;
                        }
                        if (o_objFile == null)
                            o_objFile = new SysFile();

                        // Columns 0 to 16 map to the SysFile fields in a fixed order and column 17
                        // is the key for the data-run query, so the query in the data access layer
                        // must return its columns in that order.
                        o_objFile.ActualSize = (long)dr[0];
                        o_objFile.Attributes = (int)dr[1];
                        o_objFile.Created = (DateTime)dr[2];
                        o_objFile.Deleted = (bool)dr[3];
                        o_objFile.FileID = new FileID();
                        o_objFile.FileID.FileNodeNumber = (long)dr[4];
                        o_objFile.FileID.ParentFolderID = new FolderID();
                        o_objFile.FileID.ParentFolderID.FolderNodeNumber = (long)dr[5];
                        o_objFile.FileID.ParentFolderID.PartitionID = new PartitionId();
                        o_objFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset = (long)dr[6];
                        o_objFile.FileID.ParentFolderID.PartitionID.ReaderId = (string)dr[7];
                        o_objFile.FolderPath = (string)dr[8];
                        o_objFile.IsDataResident = (bool)dr[9];
                        o_objFile.LastAccess = (DateTime)dr[10];
                        o_objFile.Modified = (DateTime)dr[11];
                        o_objFile.Name = (string)dr[12];
                        o_objFile.VMReaderStream = dr[13];
                        if (!o_objFile.IsDataResident)
                        {
                            DataSet ds_DataRegions = _DALInstance.getDataRunAttributesFromDataBase((string)dr[17]);
                            List<DataRunAttribute> lstDataRunAttributes = getAllDataRunsAttributes(ds_DataRegions);
                            // VMReaderStream keeps the raw column 13 value for resident files,
                            // used as the data position inside the record, and is replaced by the
                            // run list for non-resident files, which the I/O monitor then walks.
                            o_objFile.VMReaderStream = lstDataRunAttributes;
                        }
                        o_objFile.ShortName = (string)dr[14];
                        o_objFile.SizeOnDisk = (long)dr[15];
                        o_objFile.ReaderStream = dr[16];
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return o_objFile;
        }
        public string FilePath
        {
            get
            {
                // Reads and writes go through the stored StorageParams, so changing the path after
                // construction does not reopen the image.
                return this._objStorageParams.FileSystemReaderParams.DriveFilePath;
            }
            set
            {
                this._objStorageParams.FileSystemReaderParams.DriveFilePath = value;
            }
        }
        /// <summary>
        /// Function that gets the partition table.
        /// </summary>
        /// <returns>Returns the partition table.</returns>
        public PartitionInfo[] GetPartitions()
        {
            return this._partitionTable;
        }
        public SysFile FileToPreview
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public void GetAllFiles()
        {
            throw new System.NotImplementedException();
        }
        /// <summary>
        /// Function that gets the files of the given ids and folder paths.
        /// </summary>
        /// <param name="p_listFileIDsPath">File ids with their folder paths.</param>
        /// <returns>Returns the found files or null.</returns>
        public SysFile[] GetFiles(List<KeyValuePair<FileID, string>> p_listFileIDsPath)
        {
            // Clears the stop flag, then loads each file with its folder path; a stop request ends
            // the loop early. Null input, empty input and no files found all return null rather
            // than an empty array.
            _isStopGetFolderObjects = false;
            List<SysFile> fileList = null;
            if (p_listFileIDsPath != null && p_listFileIDsPath.Count > 0)
            {
                fileList = new List<SysFile>();
                
                SysFile sysFileReturn;
                foreach (KeyValuePair<FileID, string> fileIDPath in p_listFileIDsPath)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    sysFileReturn = this.GetFile(fileIDPath.Key, fileIDPath.Value);
                    if (sysFileReturn != null)
                        fileList.Add(sysFileReturn);
                }
                if (fileList != null && fileList.Count > 0)
                    return fileList.ToArray<SysFile>();
            }
            return null;
        }
        public SysFile[] GetFiles(FileID[] p_objFileIDs)
        {
            // Id-only counterpart of the overload above, with the same stop handling and the same
            // null result when nothing is found.
            _isStopGetFolderObjects = false;
            List<SysFile> fileList = null;
            if (p_objFileIDs != null && p_objFileIDs.Length > 0)
            {
                fileList = new List<SysFile>();
                SysFile sysFileReturn;
                foreach (FileID fileID in p_objFileIDs)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    sysFileReturn = this.GetFile(fileID);
                    if (sysFileReturn != null)
                        fileList.Add(sysFileReturn);
                }
                if (fileList != null && fileList.Count > 0)
                    return fileList.ToArray<SysFile>();
            }
            return null;
        }
        /// <summary>
        /// Same row mapping as the GetFile overload with a folder path, but the database is queried
        /// by the id alone.
        /// </summary>
        private SysFile GetFile(FileID p_objFileID)
        {
            SysFile o_objFile = null;
            DataSet ds_AllDataRunAttributes = null;
            try
            {
                if (p_objFileID != null)
                {
                    DataSet ds = _DALInstance.getFileFromDataBase(p_objFileID);
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if (_isStopGetFolderObjects)
                        {
                            break;
                        }
                        if (o_objFile == null)
                            o_objFile = new SysFile();

                        o_objFile.ActualSize = (long)dr[0];
                        o_objFile.Attributes = (int)dr[1];
                        o_objFile.Created = (DateTime)dr[2];
                        o_objFile.Deleted = (bool)dr[3];
                        o_objFile.FileID = new FileID();
                        o_objFile.FileID.FileNodeNumber = (long)dr[4];
                        o_objFile.FileID.ParentFolderID = new FolderID();
                        o_objFile.FileID.ParentFolderID.FolderNodeNumber = (long)dr[5];
                        o_objFile.FileID.ParentFolderID.PartitionID = new PartitionId();
                        o_objFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset = (long)dr[6];
                        o_objFile.FileID.ParentFolderID.PartitionID.ReaderId = (string)dr[7];
                        o_objFile.FolderPath = (string)dr[8];
                        o_objFile.IsDataResident = (bool)dr[9];
                        o_objFile.LastAccess = (DateTime)dr[10];
                        o_objFile.Modified = (DateTime)dr[11];
                        o_objFile.Name = (string)dr[12];
                        o_objFile.VMReaderStream = dr[13];
                        if (!o_objFile.IsDataResident)
                        {
                            ds_AllDataRunAttributes = _DALInstance.getDataRunAttributesFromDataBase((string)dr[17]);
                            List<DataRunAttribute> lstDataRunAttributes = getAllDataRunsAttributes(ds_AllDataRunAttributes);
                            o_objFile.VMReaderStream = lstDataRunAttributes;
                        }
                        o_objFile.ShortName = (string)dr[14];
                        o_objFile.SizeOnDisk = (long)dr[15];
                        o_objFile.ReaderStream = dr[16];
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return o_objFile;
        }

        /// <summary>
        /// Outside database mode asks the partition's reader for the folder contents when the
        /// reader ids match, compared case-insensitively; in database mode rebuilds each file row
        /// and passes it through FileSystemReader_eFileFoundEvent, so recycle-bin filtering and
        /// database inserts apply as for scanned files. It always returns true and only logs
        /// failures.
        /// </summary>
        public bool GetFolderFiles(FolderID p_objFolderID, string FolderPath)
        {
            // Output
            bool isOutput = true;
            _isStopGetFolderObjects = false;

            // Get the File System Reader
            IFileSystemReader currentFileSystemReader = null;
            try
            {
               

                if ((_fileSystemReaders != null) && (_fileSystemReaders.Count > 0))
                {
                    // Indexing throws KeyNotFoundException for an unknown reader id; the catch
                    // below logs it.
                    currentFileSystemReader = this._fileSystemReaders[p_objFolderID.PartitionID.ReaderId];
                    if (!ConfigurationSettings.IsDataBaseMode)
                    {
                        if (currentFileSystemReader != null && String.Compare(currentFileSystemReader.ReaderID, p_objFolderID.ReaderID, true) == 0)
                        {
                            currentFileSystemReader.GetFolderObjects(p_objFolderID);
                        }
                    }
                    else
                    {
                        DataSet ds = _DALInstance.getFolderFilesFromDataBase(p_objFolderID, FolderPath, p_objFolderID.PartitionID.PartitionIdOrOffset.ToString());
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            if (_isStopGetFolderObjects)
                            {
                                break;
                            }
                            DataSet ds_AllDataRunAttributes = null;
                            SysFile o_objFile = new SysFile();
                            o_objFile.ActualSize = (long)dr[0];
                            o_objFile.Attributes = (int)dr[1];
                            o_objFile.Created = (DateTime)dr[2];
                            o_objFile.Deleted = (bool)dr[3];
                            o_objFile.FileID = new FileID();
                            o_objFile.FileID.FileNodeNumber = (long)dr[4];
                            o_objFile.FileID.ParentFolderID = new FolderID();
                            o_objFile.FileID.ParentFolderID.FolderNodeNumber = (long)dr[5];
                            o_objFile.FileID.ParentFolderID.PartitionID = new PartitionId();
                            o_objFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset = (long)dr[6];
                            o_objFile.FileID.ParentFolderID.PartitionID.ReaderId = (string)dr[7];
                            o_objFile.FolderPath = (string)dr[8];
                            o_objFile.IsDataResident = (bool)dr[9];
                            o_objFile.LastAccess = (DateTime)dr[10];
                            o_objFile.Modified = (DateTime)dr[11];
                            o_objFile.Name = (string)dr[12];
                            o_objFile.VMReaderStream = dr[13];
                            if (!o_objFile.IsDataResident)
                            {
                                ds_AllDataRunAttributes = _DALInstance.getDataRunAttributesFromDataBase((string)dr[17]);
                                List<DataRunAttribute> lstDataRunAttributes = getAllDataRunsAttributes(ds_AllDataRunAttributes);
                                o_objFile.VMReaderStream = lstDataRunAttributes;
                            }
                            o_objFile.ShortName = (string)dr[14];
                            o_objFile.SizeOnDisk = (long)dr[15];
                            o_objFile.ReaderStream = dr[16];
                            // Going through the scan handler means nothing reaches subscribers
                            // when eFileFound is unset, and inserts happen only during a scan into
                            // a new database.
                            FileSystemReader_eFileFoundEvent(o_objFile);
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);
            }
            // CurrentPercentage is static, so this reset applies to every instance.
            CurrentPercentage = 0;
            return isOutput;
        }
        /// <summary>
        /// Function that raises the file found events for the files of a folder.
        /// </summary>
        /// <param name="p_objFolderID">Folder id.</param>
        /// <returns>Returns true.</returns>

        public bool GetFolderFiles(FolderID p_objFolderID)
        {
            // Output
            bool isOutput = true;
            // Get the File System Reader
            IFileSystemReader currentFileSystemReader = null;

            // Raises eFileFound for every SysFile the reader returns, ignoring folders and other
            // objects, and bypasses the recycle-bin and database handling of the scan handlers;
            // with no try block an unknown reader id throws to the caller.
            if ((this._fileSystemReaders != null) && (this._fileSystemReaders.Count > 0))
            {
                currentFileSystemReader = this._fileSystemReaders[p_objFolderID.PartitionID.ReaderId];
                if (currentFileSystemReader != null && String.Compare(currentFileSystemReader.ReaderID, p_objFolderID.ReaderID, true) == 0)
                {
                    // GetFolderObjects returns files and folders together; only the files are
                    // passed on below.
                    object[] objectsList = currentFileSystemReader.GetFolderObjects(p_objFolderID);
                    foreach (object obj in objectsList)
                    {
                        if (obj is SysFile)
                        {
                            if (this.eFileFound != null)
                                this.eFileFound(obj as SysFile);
                        }
                    }
                }
            }
            return isOutput;
        }
        public void GetRootDirectoryFiles()
        {
            throw new System.NotImplementedException();
        }
        public List<SysFolder> GetSubFolders(FolderID p_objFolderID)
        {
            throw new System.NotImplementedException();
        }
        public Int32 Read(out byte[] p_btBuffer, Int64 p_lngOffset, Int32 p_intSize)
        {
            throw new System.NotImplementedException();
        }

        private string _readerId;
        public string ReaderID { get => _readerId; set => _readerId = value; }

        /// <summary>
        /// Runs a formatted scan over every partition reader in turn, raising 0 and 100 around
        /// each; the handlers are added with += and no prior -=, so calling it twice without
        /// StopScan in between delivers each event twice. Returns false when there are no readers.
        /// </summary>
        public bool FormattedScanAllPartitions(FSReaderScanParams p_objScanParams)
        {
            // Output value
            bool resOutput = true;
            _stopWatch.Reset();
            _stopWatch.Start();
            if (p_objScanParams != null)
                this._tempStoragePath = p_objScanParams.TmpStoragePath;
            // Create Data Storage Path
            this.CreateTemporaryStoragePath(this.GetTemporaryStoragePath());

            // Update the partition percentages to 0 and raise parition events.
            this.RaisePartitionFoundEvents(_partitionTable);

            if (null != _fileSystemReaders && _fileSystemReaders.Count > 0)
            {
                for (int index = 0; index < _fileSystemReaders.Count; index++)
                {
                    // ElementAt walks the values each time, so readers are taken in the
                    // dictionary's enumeration order.
                    IFileSystemReader fileSystemReader = _fileSystemReaders.Values.ElementAt(index);
                    if (this.eUpdatePercent != null)
                        this.eUpdatePercent(0);
                    fileSystemReader.eFileFoundEvent += new DelFileFound(FileSystemReader_eFileFoundEvent);
                    fileSystemReader.eFolderFoundEvent += new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                    fileSystemReader.eUpdatePercent += new UpdatePercent(FileSystemReader_eUpdatePercent);
                    fileSystemReader.FormattedScan(p_objScanParams);
                    // Raise progressive events
                    if (this.eUpdatePercent != null)
                        this.eUpdatePercent(100);
                }
            }
            else
                resOutput = false;
            
            _stopWatch.Stop();
            // Elapsed time is logged through _logger at error level in whole seconds.
            _logger.Error(this.FilePath + " file scan in " + (_stopWatch.ElapsedMilliseconds / 1000) + " seconds...");
            return resOutput;
        }

        /// <summary>
        /// Resets the stop state, prepares the scan database, then scans each partition with its
        /// reader, or replays folders from an existing database, and runs the recycle-bin renaming
        /// and folder-item bookkeeping. Returns false when the database cannot be prepared;
        /// otherwise the result reflects the last partition handled, false when it had no reader.
        /// </summary>
        public bool Scan(FSReaderScanParams p_objScanParams)
        {
            Process.GetCurrentProcess().Refresh();
            // reset to false, if the last scan ended for any reason
            StopScan();

            // Output value
            bool resOutput = true;
            // SCAN STARTS HERE Only for newly found partitions.
            _scanningModeOn = true;
            _isScanningInProgress = true;
            CurrentPercentage = 0;
            // StopScan above set the stop flag and detached the handlers; the flag is cleared
            // again here or every loop would end at once.
            _isStopGetFolderObjects = false;
            _lstAllFolderContainsItem = new List<long>();

            _stopWatch.Reset();
            _stopWatch.Start();
           

            #region
            try
            {
                Logger.Error("InitProc");
                // _DALInstance is assigned here, so the database-backed methods depend on Scan;
                // m_isDataBaseExists then chooses between a fresh scan that inserts and a replay
                // of the stored database.
                _DALInstance = DAL.DataAccessLayerClass.Instance();
                _DALInstance.CreateDataBase(p_objScanParams.ScanType, ReaderID);
                Logger.Error("Test-1: Success");
                if (!_DALInstance.m_isDataBaseExists)
                {
                    // A new database receives the partition currently in the scan parameters
                    // before any partition is scanned.
                    _DALInstance.Insert(p_objScanParams.CurrentPartitionInfoToScan, null);
                    _DALInstance.commitTransaction();
                }
                Logger.Error("FinProc");

            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);


                return false;
            }
            #endregion
            #region Scanning STARTS
            foreach (PartitionInfo pInfoTemp in _partitionTable)
            {
                if (_isStopGetFolderObjects)
                    break;
                if (!p_objScanParams.isDeletedPartitionScan)
                {
                    // Partitions found by probing carry the Lost-Partition label set in
                    // CheckForDeletedPartitions and are scanned only in a deleted-partition scan.
                    if (pInfoTemp.PartitionLabelWMI != null && pInfoTemp.PartitionLabelWMI.Contains("Lost-Partition"))
                    {
                        continue;
                    }

                }
                // The scan parameters carry the partition to its reader, so they are overwritten
                // for each partition in turn.
                p_objScanParams.CurrentPartitionInfoToScan = pInfoTemp;

                // CurrentPartitionInfoToScan was just taken from the table, so this branch, which
                // scans every reader at once, runs only for a null table element.
                if (p_objScanParams.CurrentPartitionInfoToScan == null)
                {
                    // Update the partition percentages to 0 and raise parition events.
                    this.RaisePartitionFoundEvents(_partitionTable);

                    if (null != _fileSystemReaders && _fileSystemReaders.Count > 0)
                    {
                        for (int index = 0; index < _fileSystemReaders.Count; index++)
                        {
                            IFileSystemReader fileSystemReader = _fileSystemReaders.Values.ElementAt(index);

                            if (this.eUpdatePercent != null)
                            {
                                this.eUpdatePercent(0);
                                Logger.Error("UpdatePercent(0)");
                            }
                            fileSystemReader.eFileFoundEvent += new DelFileFound(FileSystemReader_eFileFoundEvent);
                            fileSystemReader.eFolderFoundEvent += new DelFolderFound(FileSystemReader_eFolderFoundEvent);

                            fileSystemReader.eUpdatePercent += new UpdatePercent(FileSystemReader_eUpdatePercent);
                            // Scanning with both Normal and Formatted package.
                            if (p_objScanParams.ScanType == ScanType.NormalScan)
                                fileSystemReader.NormalScan(p_objScanParams);
                            else if (p_objScanParams.ScanType == ScanType.FormattedScan)
                                fileSystemReader.FormattedScan(p_objScanParams);
                        }
                    }
                    else
                        resOutput = false;
                }
                else
                {
                    try
                    {
                        resOutput = false;
                        // Only a partition whose reader exists is scanned; otherwise resOutput
                        // stays false for it.
                        if (null != _fileSystemReaders && _fileSystemReaders.Count > 0 && null != p_objScanParams.CurrentPartitionInfoToScan.PartitionID && _fileSystemReaders.ContainsKey(p_objScanParams.CurrentPartitionInfoToScan.PartitionID.ReaderId))
                        {
                            resOutput = true;
                            IFileSystemReader fileSystemReader = _fileSystemReaders[p_objScanParams.CurrentPartitionInfoToScan.PartitionID.ReaderId];
                            if (this.eUpdatePercent != null)
                            {
                                this.eUpdatePercent(0);
                                Logger.Error("UpdatePercent(0)");
                            }
                            Logger.Error("Test-1");
                            // Removing each handler before adding it keeps repeated scans of the
                            // same reader from adding duplicate subscriptions.
                            fileSystemReader.eFileFoundEvent -= new DelFileFound(FileSystemReader_eFileFoundEvent);
                            fileSystemReader.eFolderFoundEvent -= new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                            fileSystemReader.eUpdatePercent -= new UpdatePercent(FileSystemReader_eUpdatePercent);
                            fileSystemReader.eFileFoundEvent += new DelFileFound(FileSystemReader_eFileFoundEvent);
                            fileSystemReader.eFolderFoundEvent += new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                            fileSystemReader.eUpdatePercent += new UpdatePercent(FileSystemReader_eUpdatePercent);

                            if (!_DALInstance.m_isDataBaseExists)
                            {
                                // The first-sweep flag lives on RawDataReader itself and is
                                // shared, so it is cleared before each fresh scan.
                                RawDataReader.m_IsFirstSweepThroughVolumeComplete = false;

                                if (p_objScanParams.ScanType == ScanType.NormalScan)
                                    fileSystemReader.NormalScan(p_objScanParams);
                                else if (p_objScanParams.ScanType == ScanType.FormattedScan)
                                {
                                    fileSystemReader.FormattedScan(p_objScanParams);

                                    // bool.Parse throws when the CrossFormatSupported setting is
                                    // missing, and the catch below logs it; when it is true, FAT
                                    // and exFAT partitions are also searched for NTFS data.
                                    if (bool.Parse(System.Configuration.ConfigurationManager.AppSettings["CrossFormatSupported"]))
                                        if (fileSystemReader is FAT16Reader || fileSystemReader is FAT32Reader || fileSystemReader is exFATReader)
                                            this.ProcessNTFSonFATPartitions(fileSystemReader);
                                }

                                // The processed offsets on RawDataReader are cleared after each
                                // partition so the next scan starts without them.
                                if (RawDataReader.m_ProcessedDiskOffsets != null)
                                    RawDataReader.m_ProcessedDiskOffsets.Clear();
                            }
                            else
                            {
                                // With an existing database nothing is scanned: folders are
                                // replayed, the recycle-bin processing and commits run here, and
                                // the break ends the partition loop after the first such
                                // partition, skipping the matching block after the if/else.
                                this.readFoldersFromDataBase();
                                Logger.Error("Test-5");
                                if (this.eUpdatePercent != null)
                                {
                                    this.eUpdatePercent(99);
                                    Logger.Error("UpdatePercent(99)");
                                }
                                _DALInstance.commitTransaction();
                                if (ConfigurationSettings.IsRecycledBinFileNameShown)
                                    this.ProcessIEntries();

                                _DALInstance.commitTransaction();
                                if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                                    UpdateDatabaseForFolderID();

                                if (this.eUpdatePercent != null)
                                {
                                    this.eUpdatePercent(100);
                                    Logger.Error("UpdatePercent(100)");
                                }
                                CurrentPercentage = 0;
                                _stopWatch.Stop();

                                break;
                            }
                        }

                    }
                    catch (System.Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
                Logger.Error("Test-5");
                if (this.eUpdatePercent != null)
                {
                    this.eUpdatePercent(99);
                    Logger.Error("UpdatePercent(99)");
                }
                _DALInstance.commitTransaction();
                if (ConfigurationSettings.IsRecycledBinFileNameShown)
                    this.ProcessIEntries();

                _DALInstance.commitTransaction();
                if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                    UpdateDatabaseForFolderID();

                if (this.eUpdatePercent != null)
                {
                    this.eUpdatePercent(100);
                    Logger.Error("UpdatePercent(100)");
                }
                CurrentPercentage = 0;
                _stopWatch.Stop();
            }
            #endregion
            #region Scanning END
            // Both flags are cleared after the loop, so later found events pass straight through
            // without hold-back or inserts.
            _isScanningInProgress = false;
            _scanningModeOn = false;

            return resOutput;
            #endregion
        }

        /// <summary>
        /// Function to retrieve the orignal FileName From matadata of $I file header.
        /// </summary>
        /// <param name="currentIFile">The $I file of a recycle bin entry.</param>
        /// <returns>Returns true if the original path was read.</returns>
        private bool GetOriginalFileNameFromIFileEntryFromDeletedFile(SysFile currentIFile)
        {
            //Output
            bool isSuccess = false;
            string FileOriginalPath = null;
            byte[] p_btBuffer = null;
            try
            {
                SysFileIOMonitor.Instance().Reset();
                if (!(currentIFile.ActualSize > 0))
                    return false;
                this.Read(currentIFile.FileID, out p_btBuffer, 0, 0, currentIFile.FolderPath);

                // The original path follows the 24 byte header of the $I file
                FileOriginalPath = System.Text.Encoding.Unicode.GetString(p_btBuffer, 0x18, p_btBuffer.Length - 0x18).TrimEnd('\0');
                if (String.IsNullOrEmpty(FileOriginalPath))
                    isSuccess = false;
                currentIFile.SavedFilePath = FileOriginalPath;
                isSuccess = true;
            }
            catch (System.Exception)
            {
                // Failures such as a null buffer or one shorter than 24 bytes are logged with an
                // empty message and give false.
                Logger.Error("");
            }
            return isSuccess;
        }

        /// <summary>
        /// Function that looks for NTFS data left on a FAT or exFAT partition and scans it.
        /// </summary>
        /// <param name="p_currentFileSystemReader">Reader of the FAT or exFAT partition.</param>
        /// <returns>Returns true if NTFS data was found.</returns>
        private bool ProcessNTFSonFATPartitions(IFileSystemReader p_currentFileSystemReader)
        {
            // Gets stray file offsets from a FAT16, FAT32 or exFAT reader, clones its partition
            // context and runs an NTFS reader from the first offset whose data parses as a named
            // NTFS file or folder at an accepted MFT offset. The NTFS reader is registered in
            // _fileSystemReaders under the partition offset written backwards; any other reader
            // type leaves resOutput false and nothing happens.
            Logger.Error("Test-5.I");
            bool resOutput = false;
            List<long> listStrayFileOffsets = null;
            VHDXReader worker = null;
            PartitionInfo localPartitionInfo = null;
            PrinoVex.IO.SysReader sysReader = null;
            if (p_currentFileSystemReader is FAT16Reader)
                resOutput = (p_currentFileSystemReader as FAT16Reader).ObtainStrayFileOffset(out listStrayFileOffsets);
            else if (p_currentFileSystemReader is FAT32Reader)
                resOutput = (p_currentFileSystemReader as FAT32Reader).ObtainStrayFileOffset(out listStrayFileOffsets);
            else if (p_currentFileSystemReader is exFATReader)
                resOutput = (p_currentFileSystemReader as exFATReader).ObtainStrayFileOffset(out listStrayFileOffsets);
            if (resOutput)
            {
                try
                {
                    // CloneReader supplies the VHDXReader, partition and file reader the NTFS
                    // reader works on.
                    if (p_currentFileSystemReader is FAT16Reader)
                        resOutput = (p_currentFileSystemReader as FAT16Reader).CloneReader(out worker, out localPartitionInfo, out sysReader);
                    else if (p_currentFileSystemReader is FAT32Reader)
                        resOutput = (p_currentFileSystemReader as FAT32Reader).CloneReader(out worker, out localPartitionInfo, out sysReader);
                    else if (p_currentFileSystemReader is exFATReader)
                        resOutput = (p_currentFileSystemReader as exFATReader).CloneReader(out worker, out localPartitionInfo, out sysReader);
                    if (resOutput)
                    {
                        NTFSReader NTFSReaderTemp = new NTFSReader(worker, localPartitionInfo, sysReader);
                        // offsetReaderID keeps the forward form so the id can be restored if the
                        // scan throws; an offset of 1048576 is 1048576 forward and 6758401
                        // reversed.
                        string offsetReaderID = NTFSReaderTemp.PartitionOffset.ToString();
                        char[] charArray = NTFSReaderTemp.PartitionOffset.ToString().ToCharArray();
                        Array.Reverse(charArray);
                        string ReaderID_reversed = new String(charArray);
                        NTFSReaderTemp.ReaderID = ReaderID_reversed;
                        // An entry already under the reversed id is replaced, so a second run over
                        // the same partition keeps only the newest NTFS reader.
                        if (!_fileSystemReaders.ContainsKey(ReaderID_reversed))
                        {
                            _fileSystemReaders.Add(ReaderID_reversed, NTFSReaderTemp);
                        }
                        else
                        {
                            _fileSystemReaders.Remove(ReaderID_reversed);
                            _fileSystemReaders.Add(ReaderID_reversed, NTFSReaderTemp);
                        }
                        // The -= before each += keeps this reader from holding the handlers twice.
                        NTFSReaderTemp.eFileFoundEvent -= new DelFileFound(FileSystemReader_eFileFoundEvent);
                        NTFSReaderTemp.eFolderFoundEvent -= new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                        NTFSReaderTemp.eUpdatePercent -= new UpdatePercent(FileSystemReader_eUpdatePercent);
                        NTFSReaderTemp.eFileFoundEvent += new DelFileFound(FileSystemReader_eFileFoundEvent);
                        NTFSReaderTemp.eFolderFoundEvent += new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                        NTFSReaderTemp.eUpdatePercent += new UpdatePercent(FileSystemReader_eUpdatePercent);
                        foreach (long diskOffset in listStrayFileOffsets)
                        {
                            try
                            {
                                object objData = null;
                                // A candidate counts only when ProcessStrayFiles yields a SysFile
                                // or SysFolder with a name and CheckForMFTOffset accepts it.
                                resOutput = NTFSReaderTemp.ProcessStrayFiles(diskOffset, out objData);
                                if (resOutput && objData != null)
                                {
                                    if ((objData is SysFile && (objData as SysFile).Name != null) || (objData is SysFolder && (objData as SysFolder).Name != null))
                                        resOutput = NTFSReaderTemp.CheckForMFTOffset(objData);
                                }
                                else
                                    resOutput = false;
                                if (resOutput)
                                {
                                    try
                                    {
                                        // The cluster size comes from the DefaultAllocationSize
                                        // setting instead of a boot sector; long.Parse throws when
                                        // it is missing, which the catch below handles like a
                                        // failed scan.
                                        NTFSReaderTemp.CurrentPartitionInfo.BytesPerCluster = long.Parse(System.Configuration.ConfigurationManager.AppSettings["DefaultAllocationSize"]);

                                        NTFSReaderTemp.StartScan(diskOffset);
                                    }
                                    catch (System.Exception exp)
                                    {
                                        NTFSReaderTemp.ReaderID = offsetReaderID;

                                        Logger.Error("Test-5Excep : " + exp.StackTrace);
                                    }
                                    // Only the first confirmed offset is scanned; the break ends
                                    // the offset loop whether StartScan succeeded or threw.
                                    break;
                                }
                            }
                            catch (System.Exception)
                            {

                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            return resOutput;
        }
        /// <summary>
        /// Static and shared by all instances; GetFolderFiles and Scan reset it to 0.
        /// </summary>
        private static int CurrentPercentage = 0;
        /// <summary>
        /// Writes one folder-item record per folder node that received a file during the scan, then
        /// a final record with -100, and clears the list in the finally block even when a stop
        /// request or an exception cut the loop short.
        /// </summary>
        internal void UpdateDatabaseForFolderID()
        {
            try
            {
                foreach (long LstAllFolderContainsItemId in _lstAllFolderContainsItem)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                   _DALInstance.InsertIntoFolderItem(LstAllFolderContainsItemId);
                }
                _DALInstance.InsertIntoFolderItem(-100);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                _lstAllFolderContainsItem.Clear();
            }



        }
        /// <summary>
        /// Function that raises the folder found events for the folders stored in the database.
        /// </summary>
        private void readFoldersFromDataBase()
        {
            // Replays the stored folders through FileSystemReader_eFolderFoundEvent, so they pass
            // through recycle-bin filtering and, for a new database, insertion, and reports
            // progress up to 95 percent. Columns 0 to 12 map to the SysFolder fields in a fixed
            // order.
            int progress = 0,rowProcessed=0;
            try
            {
                DataSet ds = _DALInstance.getAllFoldersFromDatabase();
                int totalrowCnt = ds.Tables[0].Rows.Count;
                SysFolder o_objFolder;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    rowProcessed++;
                    o_objFolder = new SysFolder();
                    o_objFolder.Attributes = (int)dr[0];
                    o_objFolder.Created = (DateTime)dr[1];
                    o_objFolder.Deleted = (bool)dr[2];
                    o_objFolder.FolderID = new FolderID();
                    o_objFolder.FolderID.FolderNodeNumber = (long)dr[3];
                    o_objFolder.ParentFolderID = (long)dr[4];
                    o_objFolder.FolderID.PartitionID = new PartitionId();
                    o_objFolder.FolderID.PartitionID.PartitionIdOrOffset = (long)dr[5];
                    o_objFolder.FolderID.PartitionID.ReaderId = (string)dr[6];
                    o_objFolder.FolderPath = (string)dr[7];
                    o_objFolder.LastAccess = (DateTime)dr[8];
                    o_objFolder.Modified = (DateTime)dr[9];
                    o_objFolder.Name = (string)dr[10];
                    o_objFolder.ShortName = (string)dr[11];
                    o_objFolder.ContainItems = (bool)dr[12];
                    FileSystemReader_eFolderFoundEvent(o_objFolder);
                    // progress keeps the last value computed so that each percentage is raised
                    // once.
                    progress = UpdateProgressPercent(totalrowCnt, progress,rowProcessed);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }
        /// <summary>
        /// Maps row p of n to p * 95 / n with integer division, so row 40 of 200 gives 19; the
        /// event fires only when that exceeds the previous value. A missing subscriber throws after
        /// the value is computed and is ignored, so the value is still returned.
        /// </summary>
        private int UpdateProgressPercent(int totalrowCnt,int previousPercentage,int p_CurrentRow)
        {
            // Output
            int outPut = 0;
            try
            {
                outPut = ((p_CurrentRow * 95) / totalrowCnt);
                if (outPut > previousPercentage)
                    this.eUpdatePercent(outPut);
            }
            catch (System.Exception)
            {

            }
            return outPut;
        }
        private bool ProcessIEntries()
        {
            //Output
            bool isOutPut = false;
            //Local
            Dictionary<long, long> listOfMappingINodeToRNodeNames = null;
            try
            {
                if (null != _allIFilesNodeNumbers)
                {
                    foreach (long iFileItemNodeNumber in _allIFilesNodeNumbers)
                    {
                        if (_isStopGetFolderObjects)
                        {
                            break;
                        }
                        if (null != _allRNodeNumbers)
                        {
                            foreach (long rFileItemNodeNumber in _allRNodeNumbers)
                            {
                                if (_isStopGetFolderObjects)
                                {
                                    break;
                                }
                                // A $R entry may be a folder or a file, so both dictionaries are
                                // tried, folders first.
                                if (null != _allRecycleBinFolders && _allRecycleBinFolders.ContainsKey(rFileItemNodeNumber) && _allRecycleBinFiles.ContainsKey(iFileItemNodeNumber) && this.IsEqual(_allRecycleBinFolders[rFileItemNodeNumber].Name, _allRecycleBinFiles[iFileItemNodeNumber].Name))
                                {
                                    if (listOfMappingINodeToRNodeNames == null)
                                        listOfMappingINodeToRNodeNames = new Dictionary<long, long>();
                                    listOfMappingINodeToRNodeNames.Add(iFileItemNodeNumber, rFileItemNodeNumber);
                                    isOutPut = true;
                                    break;
                                }
                                else if (null != _allRecycleBinFiles && _allRecycleBinFiles.ContainsKey(rFileItemNodeNumber) && _allRecycleBinFiles.ContainsKey(iFileItemNodeNumber) && this.IsEqual(_allRecycleBinFiles[rFileItemNodeNumber].Name, _allRecycleBinFiles[iFileItemNodeNumber].Name))
                                {
                                    if (listOfMappingINodeToRNodeNames == null)
                                        listOfMappingINodeToRNodeNames = new Dictionary<long, long>();
                                    listOfMappingINodeToRNodeNames.Add(iFileItemNodeNumber, rFileItemNodeNumber);
                                    isOutPut = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Called even when no pairs were found, because it also raises and stores every
                // held-back recycle-bin folder and file.
                isOutPut = this.ChangeINameWithRName(listOfMappingINodeToRNodeNames);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            finally
            {
                // Clearing here also covers a stop or an exception part way through; IsFileDeleted
                // and IsFolderDeleted recreate the collections lazily.
                if (_allIFilesNodeNumbers != null)
                    _allIFilesNodeNumbers.Clear();
                _allIFilesNodeNumbers = null;

                if (_allRNodeNumbers != null)
                    _allRNodeNumbers.Clear();
                _allRNodeNumbers = null;

                if (_allRecycleBinFiles != null)
                    _allRecycleBinFiles.Clear();
                _allRecycleBinFiles = null;

                if (_allRecycleBinFolders != null)
                    _allRecycleBinFolders.Clear();
                _allRecycleBinFolders = null;
            }

            return isOutPut;
        }
        /// <summary>
        /// Returns null instead of throwing for an empty, unknown or missing reader id, or when no
        /// readers exist.
        /// </summary>
        private IFileSystemReader GetFileSystemReaderFrom(string readerId)
        {
            // Get the File System Reader
            IFileSystemReader currentFileSystemReader = null;
            if (!string.IsNullOrEmpty(readerId) && null != _fileSystemReaders && _fileSystemReaders.Count > 0 && _fileSystemReaders.ContainsKey(readerId))
                currentFileSystemReader = _fileSystemReaders[readerId];
            return currentFileSystemReader;
        }
        /// <summary>
        /// Compares character by character from index 2, ignoring case, over the length of rName,
        /// so $RAB12CD.txt and $IAB12CD.txt match. A shorter iFileName throws, which the try in
        /// ProcessIEntries catches, and a stop request ends the loop with the result still true.
        /// </summary>
        private bool IsEqual(string rName, string iFileName)
        {
            // Output
            bool isOutPut = true;
            // Compare the names after the "$R" / "$I" prefix
            for (int index = 2; index < rName.Length; index++)
            {
                if (_isStopGetFolderObjects)
                {
                    break;
                }
                char r = rName[index];
                char i = iFileName[index];
                if (!string.Equals(r.ToString(), i.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    isOutPut = false;
                    break;
                }
            }
            return isOutPut;
        }
        /// <summary>
        /// Function that renames the $R entries with the original names stored in the matching $I files.
        /// </summary>
        /// <param name="mappingINodeToRNodeNames">Mapping of $I node numbers to $R node numbers.</param>
        private bool ChangeINameWithRName(Dictionary<long, long> mappingINodeToRNodeNames)
        {
            // Output
            bool isOutPut = false;
            // Local
            Dictionary<long, RecycledBinChangedFolderClass> changedFolders = null;
            try
            {
                if (null != mappingINodeToRNodeNames)
                {
                    foreach (long key in mappingINodeToRNodeNames.Keys)
                    {
                        if (_isStopGetFolderObjects)
                        {
                            break;
                        }
                        SysFile iFile = _allRecycleBinFiles[key];
                        isOutPut = this.GetOriginalFileNameFromIFileEntryFromDeletedFile(iFile);
                        if (isOutPut && !string.IsNullOrEmpty(iFile.SavedFilePath))
                        {
                            // Get the NAme
                            string[] split = iFile.SavedFilePath.Split('\\');
                            // A saved path needs at least one backslash, and its last segment
                            // becomes the new name, so a path ending in Docs\report.docx gives
                            // report.docx.
                            if (null != split && split.Length > 1)
                            {
                                string newName = split[split.Length - 1];
                                if (_allRecycleBinFolders != null && _allRecycleBinFolders.ContainsKey(mappingINodeToRNodeNames[key]))
                                {
                                    // The old name and path are kept so that the contents of this
                                    // folder, handled later, can have the old path replaced by the
                                    // new one.
                                    RecycledBinChangedFolderClass obj = new RecycledBinChangedFolderClass();
                                    obj.FolderNodeNumber = mappingINodeToRNodeNames[key];
                                    obj.OlderSysFolderName = _allRecycleBinFolders[mappingINodeToRNodeNames[key]].Name;
                                    obj.OlderSysFolderPath = _allRecycleBinFolders[mappingINodeToRNodeNames[key]].FolderPath;
                                    obj.ChangedSysFolderName = _allRecycleBinFolders[mappingINodeToRNodeNames[key]].Name = newName;
                                    // PathSequence is updated under the folder's own node number
                                    // so it agrees with the new name.
                                    _allRecycleBinFolders[mappingINodeToRNodeNames[key]].PathSequence[mappingINodeToRNodeNames[key]] = newName;
                                    // FolderPath ends with the folder's own name here: the part
                                    // after the final backslash is cut and replaced, so X\$RAB12CD
                                    // becomes X\report.docx.
                                    int removeIndex = _allRecycleBinFolders[mappingINodeToRNodeNames[key]].FolderPath.LastIndexOf("\\");
                                    if (removeIndex != -1)
                                    {
                                        // Now remove the name and assign the lastr index remover
                                        _allRecycleBinFolders[mappingINodeToRNodeNames[key]].FolderPath = _allRecycleBinFolders[mappingINodeToRNodeNames[key]].FolderPath.Remove(removeIndex + 1);
                                        // Keep the changed folder to update the paths of its content
                                        obj.ChangedSysFolderPath = _allRecycleBinFolders[mappingINodeToRNodeNames[key]].FolderPath += newName;

                                        if (null == changedFolders)
                                            changedFolders = new Dictionary<long, RecycledBinChangedFolderClass>();
                                        if (!changedFolders.ContainsKey(mappingINodeToRNodeNames[key]))
                                            changedFolders.Add(mappingINodeToRNodeNames[key], obj);
                                        isOutPut = true;

                                    }
                                }
                                else if (null != _allRecycleBinFiles && _allRecycleBinFiles.ContainsKey(mappingINodeToRNodeNames[key]))
                                {
                                    // A $R file gets the same last-segment replacement but no
                                    // changed-folder record, since it has no contents to re-path.
                                    _allRecycleBinFiles[mappingINodeToRNodeNames[key]].Name = newName;
                                    int removeIndex = _allRecycleBinFiles[mappingINodeToRNodeNames[key]].FolderPath.LastIndexOf("\\");
                                    if (removeIndex != -1)
                                    {
                                        // Now remove the name and assign the lastr index remover
                                        _allRecycleBinFiles[mappingINodeToRNodeNames[key]].FolderPath = _allRecycleBinFiles[mappingINodeToRNodeNames[key]].FolderPath.Remove(removeIndex + 1);
                                        _allRecycleBinFiles[mappingINodeToRNodeNames[key]].FolderPath += newName;

                                        isOutPut = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (null != mappingINodeToRNodeNames)
                {
                    // Remove the $I files
                    foreach (long key in mappingINodeToRNodeNames.Keys)
                    {
                        if (_isStopGetFolderObjects)
                        {
                            break;
                        }
                        if (null != _allRecycleBinFiles && _allRecycleBinFiles.ContainsKey(key))
                        {
                            SysFile currentSysFile = _allRecycleBinFiles[key];
                            // The reader is found through the parent folder's ReaderID; only NTFS,
                            // FAT32 and FAT16 readers receive a Remove call.
                            IFileSystemReader fileSystemReader = GetFileSystemReaderFrom(currentSysFile.FileID.ParentFolderID.ReaderID);
                            if (fileSystemReader is NTFSReader)
                                (fileSystemReader as NTFSReader).Remove(currentSysFile.FileID);
                            else if (fileSystemReader is FAT32Reader)
                                (fileSystemReader as FAT32Reader).Remove(currentSysFile.FileID);
                            else if (fileSystemReader is FAT16Reader)
                                (fileSystemReader as FAT16Reader).Remove(currentSysFile.FileID);
                            if (!_DALInstance.m_isDataBaseExists)
                            {
                                this._DALInstance.Delete(currentSysFile, null);
                            }
                            _allRecycleBinFiles.Remove(key);
                        }
                    }
                    mappingINodeToRNodeNames.Clear();
                }
                mappingINodeToRNodeNames = null;

                // First Process the Pending Folders Items
                isOutPut = this.ProcessingRecycledBinFolders(changedFolders);
                isOutPut = this.ProcessPendingRecycledbinFolders();

                // Do the same changed for files
                isOutPut = this.ProcessingRecycledBinFiles(changedFolders);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }


            return isOutPut;
        }

        /// <summary>
        /// Function that raises the folder found events for the pending recycle bin folders, parents first.
        /// </summary>
        /// <returns>Returns false.</returns>
        private bool ProcessPendingRecycledbinFolders()
        {
            // Output
            bool continueFlow = false;
            // Raises every pending folder so that each appears after its parent: it takes the last
            // pending folder and, when its parent has not been written, climbs to the topmost
            // ancestor still pending and raises that first. It calls eFolderFound directly,
            // bypassing IsFolderDeleted, so the folders are not captured again; it returns false
            // in every case.
            List<long> writtenFolders = new List<long>();
            try
            {
                // A null pending dictionary throws here inside the try.
                while (_allRecycleBinPendingFolders.Count > 0)
                {
                    // ElementAt(Count - 1) takes the last key in the dictionary's enumeration
                    // order.
                    long currentKey = _allRecycleBinPendingFolders.Keys.ElementAt<long>(_allRecycleBinPendingFolders.Count - 1);
                    SysFolder recentSysFolder = _allRecycleBinPendingFolders[currentKey];
                    // walk back
                    if (!writtenFolders.Contains(recentSysFolder.ParentFolderID))
                    {
                        // With pending folders 10 (parent 5) and 5 (parent 1), and 1 not pending,
                        // the walk from 10 stops at 5, which is raised first; the next pass finds
                        // 10's parent written and raises 10.
                        while (_allRecycleBinPendingFolders.ContainsKey(recentSysFolder.ParentFolderID))
                            recentSysFolder = _allRecycleBinPendingFolders[recentSysFolder.ParentFolderID];
                        // K Now we can for passthrough
                        writtenFolders.Add(recentSysFolder.FolderID.FolderNodeNumber);
                        if (this.eFolderFound != null)
                            eFolderFound(recentSysFolder);
                        // FLUSH ENTRIES
                        if (_scanningModeOn && !this._DALInstance.m_isDataBaseExists)
                            this._DALInstance.Insert(recentSysFolder, null);
                        // REMOVE
                        _allRecycleBinPendingFolders.Remove(recentSysFolder.FolderID.FolderNodeNumber);
                    }
                    else
                    {
                        // The parent was already raised, so this folder goes out directly.
                        writtenFolders.Add(recentSysFolder.FolderID.FolderNodeNumber);
                        if (this.eFolderFound != null)
                            eFolderFound(recentSysFolder);
                        // FLUSH ENTRIES
                        if (_scanningModeOn && !this._DALInstance.m_isDataBaseExists)
                            this._DALInstance.Insert(recentSysFolder, null);
                        // REMOVE
                        _allRecycleBinPendingFolders.Remove(recentSysFolder.FolderID.FolderNodeNumber);
                    }
                }
            }
            catch (System.Exception)
            {
                continueFlow = false;
            }
            return continueFlow;
        }
        /// <summary>
        /// Moves every held-back folder into _allRecycleBinPendingFolders, taking them from the end
        /// of the dictionary, after replacing in each path every old recycle-bin path that was
        /// renamed. Nothing is raised here, and _allRecycleBinFolders is released at the end.
        /// </summary>
        private bool ProcessingRecycledBinFolders(Dictionary<long, RecycledBinChangedFolderClass> changedFolderNameAndPath)
        {
            // Output
            bool isOutPut = true;
            if (null != _allRecycleBinFolders && _allRecycleBinFolders.Count > 0)
            {
                while (_allRecycleBinFolders.Count > 0)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    long key = _allRecycleBinFolders.Keys.ElementAt<long>(_allRecycleBinFolders.Keys.Count - 1);
                    SysFolder currentSysFolder = _allRecycleBinFolders[key];
                    if (null != changedFolderNameAndPath)
                    {
                        // Use this logic if any recored name is changed
                        foreach (long _key in changedFolderNameAndPath.Keys)
                        {
                            if (_isStopGetFolderObjects)
                            {
                                break;
                            }
                            // The replacement is textual: a path containing X\$RAB12CD has that
                            // part replaced by X\report.docx, and the folder's PathSequence entry
                            // for the renamed folder is updated when present.
                            if (currentSysFolder.FolderPath.Contains(changedFolderNameAndPath[_key].OlderSysFolderPath))
                            {
                                if (currentSysFolder.PathSequence.ContainsKey(_key))
                                    currentSysFolder.PathSequence[_key] = changedFolderNameAndPath[_key].ChangedSysFolderName;
                                currentSysFolder.FolderPath = currentSysFolder.FolderPath.Replace(changedFolderNameAndPath[_key].OlderSysFolderPath, changedFolderNameAndPath[_key].ChangedSysFolderPath);
                            }
                        }
                    }
                    if (_allRecycleBinPendingFolders == null)
                        _allRecycleBinPendingFolders = new Dictionary<long, SysFolder>();
                    // Dictionary.Add throws if a folder with the same node number is still pending
                    // from an earlier call.
                    _allRecycleBinPendingFolders.Add(currentSysFolder.FolderID.FolderNodeNumber, currentSysFolder);
                    _allRecycleBinFolders.Remove(key);
                }
            }
            // Set to null even when a stop request left folders behind, which drops them.
            _allRecycleBinFolders = null;
            return isOutPut;
        }

        /// <summary>
        /// Raises every held-back file, last key first, after rewriting paths under renamed
        /// folders, and for a new database records its parent folder and inserts it. It calls
        /// eFileFound directly, bypassing IsFileDeleted, so the files are not held back again;
        /// files left by a stop request are dropped with the dictionary.
        /// </summary>
        private bool ProcessingRecycledBinFiles(Dictionary<long, RecycledBinChangedFolderClass> changedFolderNameAndPath)
        {
            // Output
            bool isOutPut = true;

            if (null != _allRecycleBinFiles && _allRecycleBinFiles.Count > 0)
            {
                while (_allRecycleBinFiles.Count > 0)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    long key = _allRecycleBinFiles.Keys.ElementAt<long>(_allRecycleBinFiles.Keys.Count - 1);
                    SysFile currentSysFile = _allRecycleBinFiles[key];
                    if (null != changedFolderNameAndPath)
                    {
                        // Use this logic if any recored name is changed
                        foreach (long _key in changedFolderNameAndPath.Keys)
                        {
                            if (_isStopGetFolderObjects)
                            {
                                break;
                            }
                            if (currentSysFile.FolderPath.Contains(changedFolderNameAndPath[_key].OlderSysFolderPath))
                            {
                                currentSysFile.FolderPath = currentSysFile.FolderPath.Replace(changedFolderNameAndPath[_key].OlderSysFolderPath, changedFolderNameAndPath[_key].ChangedSysFolderPath);
                            }
                        }
                    }
                    if (this.eFileFound != null)
                        eFileFound(currentSysFile);

                    // FLUSH ENTRIES
                    if (_scanningModeOn && !this._DALInstance.m_isDataBaseExists)
                    {
                        // The parent folder is recorded for UpdateDatabaseForFolderID, as in the
                        // normal file handler.
                        if (!_lstAllFolderContainsItem.Contains(currentSysFile.FileID.ParentFolderID.FolderNodeNumber))
                            _lstAllFolderContainsItem.Add(currentSysFile.FileID.ParentFolderID.FolderNodeNumber);

                        this._DALInstance.Insert(currentSysFile, null);
                    }
                    // REMOVE
                    _allRecycleBinFiles.Remove(key);
                }
            }

            // INtermediate changed file determinant for single window operation needs to be cleared first
            if (null != changedFolderNameAndPath)
                changedFolderNameAndPath.Clear();
            changedFolderNameAndPath = null;
            _allRecycleBinFiles = null;
            return isOutPut;
        }

        /// <summary>
        /// Passes a reader's progress unchanged to this class's subscribers.
        /// </summary>
        private void FileSystemReader_eUpdatePercent(int Percent)
        {
            if (this.eUpdatePercent != null)
            {
                this.eUpdatePercent(Percent);
            }

        }

        /// <summary>
        /// Decides whether a found folder is held back: during a scan with recycle-bin name
        /// handling on, a folder whose path, after dropping its first two segments, contains a
        /// recycle-bin folder of a known partition type is stored and reported as deleted so the
        /// caller suppresses it; $R folders are also noted for pairing.
        /// </summary>
        private bool IsFolderDeleted(SysFolder folder)
        {
            // Output
            bool isDeleted = false;
            string FolderPath = folder.FolderPath;
            int index = 0;
            int count = 0;
            if (_isScanningInProgress)
            {
                while (count < 2)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    // Drops everything up to and including the first backslash, twice;
                    // A\B\Partition(NTFS)\$RECYCLE.BIN\x becomes Partition(NTFS)\$RECYCLE.BIN\x,
                    // and a path with no backslash stays whole because IndexOf returns -1 and
                    // Substring(0) keeps it.
                    index = FolderPath.IndexOf('\\');
                    FolderPath = FolderPath.Substring(index + 1);
                    count++;
                }
                // Both sides are lowered before Contains, so the match ignores case.
                if (ConfigurationSettings.IsRecycledBinFileNameShown)
                    if (null != folder && !string.IsNullOrEmpty(FolderPath) && (FolderPath.ToLower().Contains("Partition(FAT16)\\$RECYCLE.BIN\\".ToLower()) || FolderPath.ToLower().Contains("Partition(FAT32)\\$RECYCLE.BIN\\".ToLower()) || FolderPath.ToLower().Contains("Partition(exFAT)\\$RECYCLE.BIN\\".ToLower()) || FolderPath.ToLower().Contains("Partition(NTFS)\\$RECYCLE.BIN\\".ToLower())))
                    {
                        // Recycle bin folders are kept back and processed after the scan
                        if (null == _allRecycleBinFolders)
                            _allRecycleBinFolders = new Dictionary<long, SysFolder>();
                        // A folder already held back is not stored twice but is still reported as
                        // deleted.
                        if (!_allRecycleBinFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                            _allRecycleBinFolders.Add(folder.FolderID.FolderNodeNumber, folder);

                        // $R names need at least three characters; the second character may be
                        // either case.
                        if (folder.Name.Length > 2 && folder.Name[0] == '$' && (folder.Name[1] == 'R' || folder.Name[1] == 'r'))
                        {
                            if (null == _allRNodeNumbers)
                                _allRNodeNumbers = new HashSet<long>();
                            if (!_allRNodeNumbers.Contains(folder.FolderID.FolderNodeNumber))
                                _allRNodeNumbers.Add(folder.FolderID.FolderNodeNumber);
                        }
                        isDeleted = true;


                    }
            }

            return isDeleted;
        }
        /// <summary>
        /// Handler attached to every partition reader: with no eFolderFound subscriber the folder
        /// is dropped before any recycle-bin check; otherwise held-back folders wait for the
        /// recycle-bin processing and the rest are raised and, during a scan into a new database,
        /// inserted.
        /// </summary>
        public void FileSystemReader_eFolderFoundEvent(SysFolder objFolder)
        {
            if (eFolderFound != null)
            {
                if (!IsFolderDeleted(objFolder))
                {
                    this.eFolderFound(objFolder);
                    if (_scanningModeOn && !this._DALInstance.m_isDataBaseExists)
                        this._DALInstance.Insert(objFolder, null);
                }
            }
        }
        /// <summary>
        /// Same pattern for files; inserted files also record their parent folder for
        /// UpdateDatabaseForFolderID. _lstAllFolderContainsItem exists only after Scan, which is
        /// why its use is tied to _scanningModeOn.
        /// </summary>
        public void FileSystemReader_eFileFoundEvent(SysFile objFile)
        {
            if (eFileFound != null)
            {
                if (!IsFileDeleted(objFile))
                {
                    eFileFound(objFile);
                    if (_scanningModeOn && !this._DALInstance.m_isDataBaseExists)
                    {
                        if (!_lstAllFolderContainsItem.Contains(objFile.FileID.ParentFolderID.FolderNodeNumber))
                        {
                            _lstAllFolderContainsItem.Add(objFile.FileID.ParentFolderID.FolderNodeNumber);
                        }
                        this._DALInstance.Insert(objFile, null);
                    }
                }
            }
        }

        private bool IsFileDeleted(SysFile file)
        {
            // Output
            bool isDeleted = false;
            // local
            int index = 0;
            int count = 0;
            string FolderPath = file.FolderPath;
            if (_isScanningInProgress)
            {
                while (count < 2)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    index = FolderPath.IndexOf('\\');
                    FolderPath = FolderPath.Substring(index + 1);
                    count++;
                }
                if (ConfigurationSettings.IsRecycledBinFileNameShown)
                    if (null != file && !string.IsNullOrEmpty(FolderPath) && (FolderPath.ToLower().Contains("Partition(FAT16)\\$RECYCLE.BIN\\".ToLower()) || FolderPath.ToLower().Contains("Partition(FAT32)\\$RECYCLE.BIN\\".ToLower()) || FolderPath.ToLower().Contains("Partition(exFAT)\\$RECYCLE.BIN\\".ToLower()) || FolderPath.ToLower().Contains("Partition(NTFS)\\$RECYCLE.BIN\\".ToLower())))
                    {
                        if (null == _allRecycleBinFiles)
                            _allRecycleBinFiles = new Dictionary<long, SysFile>();
                        // A file already held back is not stored twice but is still reported as
                        // deleted.
                        if (!_allRecycleBinFiles.ContainsKey(file.FileID.FileNodeNumber))
                            _allRecycleBinFiles.Add(file.FileID.FileNodeNumber, file);
                        if (file.Name.Length > 2 && file.Name[0] == '$' && (file.Name[1] == 'I' || file.Name[1] == 'i'))
                        {
                            if (null == _allIFilesNodeNumbers)
                                _allIFilesNodeNumbers = new HashSet<long>();
                            if (!_allIFilesNodeNumbers.Contains(file.FileID.FileNodeNumber))
                                _allIFilesNodeNumbers.Add(file.FileID.FileNodeNumber);
                            // Needs _DALInstance, which Scan sets before any scan can reach here.
                            this._DALInstance.Insert(file, null);
                        }
                        else if (file.Name.Length > 2 && file.Name[0] == '$' && (file.Name[1] == 'R' || file.Name[1] == 'r'))
                        {
                            if (null == _allRNodeNumbers)
                                _allRNodeNumbers = new HashSet<long>();
                            if (!_allRNodeNumbers.Contains(file.FileID.FileNodeNumber))
                                _allRNodeNumbers.Add(file.FileID.FileNodeNumber);
                        }
                        isDeleted = true;
                    }
            }

            return isDeleted;
        }

        public void Search(SearchReaderParams p_objSearchParams)
        {
            throw new System.NotImplementedException();
        }

        public bool Serialize(string p_filePath)
        {
            throw new System.NotImplementedException();
        }
        /// <summary>
        /// Sets the stop flag, resets the shared I/O monitor, detaches this class's handlers from
        /// every reader and stops each one; Scan calls it first and then clears the flag itself.
        /// </summary>
        public void StopScan()
        {
            this._isStopGetFolderObjects = true;
            SysFileIOMonitor.Instance().Reset();

            if ((_fileSystemReaders != null) && (_fileSystemReaders.Count > 0))
            {
                foreach (string key in _fileSystemReaders.Keys)
                {
                    // Each -= removes one subscription, matching one += made by Scan or
                    // FormattedScanAllPartitions.
                    _fileSystemReaders[key].eFileFoundEvent -= new DelFileFound(FileSystemReader_eFileFoundEvent);
                    _fileSystemReaders[key].eFolderFoundEvent -= new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                    _fileSystemReaders[key].eUpdatePercent -= new UpdatePercent(FileSystemReader_eUpdatePercent);
                    _fileSystemReaders[key].StopScan();

                }
            }
        }
        /// <summary>
        /// Event Indicating file found.
        /// </summary>
        public event FileFound eFileFound = null;
        /// <summary>
        /// Event Indicating folder found.
        /// </summary>
        public event FolderFound eFolderFound = null;
        /// <summary>
        /// Event Indicating partition found.
        /// </summary>
        public event PartitionFound ePartitionFound = null;
        /// <summary>
        /// Event indicating update Progress percentage.
        /// </summary>
        public event UpdateProgress eUpdatePercent = null;
        #region VHDXReader Destructor
        /// <summary>
        /// Releases SysReaderInstance, as Dispose does, for an instance that was never disposed.
        /// </summary>
        ~VHDXReader()
        {
            if (this.SysReaderInstance != null)
                this.SysReaderInstance.Dispose();
        }
        public void Dispose()
        {
            if (this.SysReaderInstance != null)
                this.SysReaderInstance.Dispose();
        }
        #endregion

        
        /// <summary>
        /// Run cursor of the file being streamed, passed by ref to the I/O monitor and reset to 0
        /// whenever the active transfer file changes.
        /// </summary>
        private long NumberOfRunsRead = 0;
        /// <summary>
        /// Start sector of the last ExtendedXInt13 entry seen while reading boot records.
        /// </summary>
        private long Extended13HBlock_OffsetInSector = 0;
        /// <summary>
        /// Recycle-bin folders waiting to be raised parent-first by
        /// ProcessPendingRecycledbinFolders; ProcessingRecycledBinFolders fills it.
        /// </summary>
        private Dictionary<long, SysFolder> _allRecycleBinPendingFolders = null;
        /// <summary>
        /// Partition readers keyed by PartitionID.ReaderId, filled in the constructor through
        /// ReadPartialInformation, plus any NTFS reader that ProcessNTFSonFATPartitions adds under
        /// a reversed offset.
        /// </summary>
        private Dictionary<string, IFileSystemReader> _fileSystemReaders = null;
        /// <summary>
        /// One stopwatch shared by Scan and FormattedScanAllPartitions; each resets it on start.
        /// </summary>
        private Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// Uses the same logger name as Logger; this one reports scan timing.
        /// </summary>
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(VHDXReader));
    }
}
