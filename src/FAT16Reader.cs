/*
 * Rebuilds the folder and file tree of a FAT16 partition from its boot sector, its FAT and its
 * directory entries, and reports each item through found-events and optional CSV reports.
 * NormalScan parses the fixed root directory region, queues each subdirectory with its first
 * cluster, then drains that queue, following FAT chains cluster by cluster. FormattedScan does the
 * same with folders keyed by disk offset, then sweeps every remaining cluster for directory-like
 * clusters, raw file signatures and a byte signature whose offsets it collects. Both scans share
 * _allFolders, the pending queues and _nodeIterator, which Reset clears first;
 * GetPartitionInformation must succeed before either scan, and StopScan sets a flag that each loop
 * polls.
 */
using log4net;
using PrinoVex.IO;
using PrinoVex.VHDXStorage.Core;
using PrinoVex.VHDXStorage.IO;
using CDT.FileSystemItems;
using CDT.FileSystemReader;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.VHDXStorage
{
    /// <summary>
    /// Implements IFileSystemReader for FAT16. Folders live in _allFolders as a map from node
    /// number to a child map, and each folder is also stored inside its own child map under its own
    /// number. Files sit in their parent's child map, and _allFiles holds every accepted file
    /// number for collision checks.
    /// </summary>
    public class FAT16Reader : IFileSystemReader
    {
        #region class Member declaration
        /// <summary>
        /// Node number of the synthetic Orphan-Folder. ReadPath and ReadPathFormattedScan start
        /// from the folder stored under this key when a parent is unknown, so it has to be
        /// registered before any nested item is pathed.
        /// </summary>
        public const long OrphanFolderNodeNumber = -1;

        /// <summary>
        /// Root node number in NormalScan. Items whose parent is this value are accepted at once by
        /// RaiseFolderFoundEvent and RaiseFileFoundEvent.
        /// </summary>
        public const long RootFolderNodeNumberInFAT16 = 0;

        /// <summary>
        /// IsClusterChainEnd treats these two values and anything above EndOfClusterChain3 as chain
        /// ends, so only clusters 2 through 0xFFEF are followed.
        /// </summary>
        public const ushort EndOfClusterChain1 = 0x0000;
        public const ushort EndOfClusterChain2 = 0x0001;
        public const ushort EndOfClusterChain3 = 0xFFEF;

        public const bool IsSystemFileShown = true;

        /// <summary>
        /// Disk reader behind every buffer read; it takes absolute disk offsets, which is why every
        /// computed offset starts from _currentPartitionInfo.Offset.
        /// </summary>
        private VHDXReader _storageReaderInstance = null;

        /// <summary>
        /// Partition geometry shared by every method: Offset, BytesPerSectors, BytesPerCluster and
        /// TotalSpace drive each offset and loop bound, and PartitionLabel heads every path that is
        /// built.
        /// </summary>
        private PartitionInfo _currentPartitionInfo = null;

        private SysReader _sysStorageReaderInstance = null;

        /// <summary>
        /// Parsed boot sector. It stays null until ReadBootSector succeeds, and the offset helpers
        /// read it through .Value, so GetPartitionInformation has to succeed before any scan.
        /// </summary>
        private Core.FAT16Structure.BootSectorOrVBR? _bootSector = null;

        /// <summary>
        /// Folder node number mapped to its children keyed by node number. A folder also sits in
        /// its own child map under its own number, which is how path walks fetch a folder object as
        /// _allFolders[n][n]; files go into their parent's map.
        /// </summary>
        private Dictionary<long, Dictionary<long, Object>> _allFolders = null;
        
        /// <summary>
        /// Files that arrived while their parent was unknown and whose node number was already in
        /// _allFiles.
        /// </summary>
        private Dictionary<long, SysFile> _allDuplicateFiles = null;

        /// <summary>
        /// Folders that arrived while their parent was unknown and whose node number was already a
        /// key in _allFolders.
        /// </summary>
        private Dictionary<long, SysFolder> _allDuplicateFolders = null;

        /// <summary>
        /// Folders waiting to have their directory clusters read, keyed by node number. Entries
        /// come from the pending-state helpers after a folder is accepted and from the folder
        /// events when a parent is unknown; the drain loops empty it while it keeps growing.
        /// </summary>
        private Dictionary<long, SysFolder> _allPendingFolders = null;

        /// <summary>
        /// First directory cluster of each pending folder, under the same key as
        /// _allPendingFolders.
        /// </summary>
        private Dictionary<long, uint> _allPendingFolderClusters = null;

        /// <summary>
        /// Files whose parent folder was not known when they were found.
        /// </summary>
        private Dictionary<long, SysFile> _allPendingFiles = null;

        /// <summary>
        /// Absolute offsets of clusters already read in a formatted scan, so the sweep in
        /// TraverseRemainingBlockInChunks and ReadLastChunk does not read them again;
        /// RawDataReader.GenerateFileFromRawData also receives it by ref.
        /// </summary>
        private HashSet<long> _allProcessedDiskOffsets = null;

        /// <summary>
        /// Every accepted file node number. AddFile and AddFileFormattedScan renumber a file whose
        /// number is already here.
        /// </summary>
        private HashSet<long> _allFiles = null;

        /// <summary>
        /// Folder node numbers whose directory cluster has been read, so a folder queued twice is
        /// read once. It is a List, so each Contains walks it.
        /// </summary>
        private List<long> _allProcessedFolderNodeNumbers = null;

        /// <summary>
        /// Absolute disk offsets where ExamineClusterForNTFSFiles found its five-byte signature;
        /// ObtainStrayFileOffset hands this list out.
        /// </summary>
        private List<long> m_lstStrayNTFSFiles = null;

        /// <summary>
        /// Paths of every folder and file added in a formatted scan. AddFolderFormattedScan and
        /// AddFileFormattedScan refuse an item whose computed path is already here.
        /// </summary>
        private List<string> RegisteredPath = null;

        /// <summary>
        /// One CSVWriter slot per ReportIndex name, indexed by casting the enum. Slots stay null
        /// unless CreateCSVReports fills them, so the report flags read later must match those the
        /// constructor saw.
        /// </summary>
        private CSVWriter[] _csvWriter = new CSVWriter[Enum.GetNames(typeof(ConfigurationSettings.ReportIndex)).Length];

        /// <summary>
        /// Cached first FAT copy, loaded once by GetFileAllocationTable; Reset does not clear it.
        /// </summary>
        private byte[] _fileAllocationTable = null;

        private int _count = 1;

        /// <summary>
        /// Counter behind generated NoName names. ValidateName pre-increments it, so the first
        /// generated name is NoName1.
        /// </summary>
        private int _noNameFileIterator = 0;

        /// <summary>
        /// Next node number for files and folders. It starts at 1 because 0 is the NormalScan root
        /// and -1 the orphan folder.
        /// </summary>
        private long _nodeIterator = 1;

        private long _currentReadBytes = 0;

        /// <summary>
        /// Disk offset of the root directory region in a formatted scan. It doubles as the root
        /// folder's node number, and -1 means it has not been set yet.
        /// </summary>
        private long _rootDirectoryOffsetFormattedScan = -1L;
        /// <summary>
        /// Node numbers for the DIRn folders made from directory-like clusters. It starts at 10000,
        /// and Reset does not set it back.
        /// </summary>
        public long GenericDirectoryIterator = 10000;
        /// <summary>
        /// Root node number that the formatted scan's generic and raw-files folders use as their
        /// parent; CreateRootFolder(long) sets it.
        /// </summary>
        public long RootFolderNodeNumberInFAT16FormattedScan = 0L;

        private long m_intRawFilesIterator = 0;
        /// <summary>
        /// Set by StopScan and polled by every long loop. It is volatile, so a flag set from
        /// another thread is seen by the scanning thread.
        /// </summary>
        private volatile bool _isStopScan = false;

        /// <summary>
        /// First data-run offset of each file found through a directory entry in a formatted scan.
        /// TraverseRemainingBlockInChunks skips clusters at these offsets.
        /// </summary>
        private List<long> m_listIgnoreOffsets = null;

        /// <summary>
        /// Guards creation of the single Raw Files folder; Reset sets it back to false.
        /// </summary>
        private bool m_boolIsRawFilesNodeCreated = false;

        /// <summary>
        /// Relative folder prefix for every CSV report file name.
        /// </summary>
        public static string AllCSVReportDirectoryPath = "Reports" + System.IO.Path.DirectorySeparatorChar;

        private static readonly ILog LoggerInstance = log4net.LogManager.GetLogger(typeof(FAT16Reader));

        /// <summary>
        /// Long-name text gathered so far, kept across a cluster boundary. ReadAllEntries uses the
        /// NormalScan field and ReadAllEntriesFormattedScan the other; each resumes from its field
        /// when called with isLongName true and clears it otherwise.
        /// </summary>
        private string
            _partialNameNormalScan = null,
            _partialName = null;
        #endregion

        #region Reader Abstract Members

        /// <summary>
        /// Returns the partition info the reader already holds, as set by the constructor,
        /// PartitionOffset or GetPartitionInformation.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public PartitionInfo GetPartitionInfo(byte[] p_btBootSector, long p_lngRelativeOffset)
        {
            return _currentPartitionInfo;
        }

        /// <summary>
        /// The setter creates a PartitionInfo when none is held yet. That lets the offset be set
        /// before GetPartitionInformation, which needs it to compute the root directory offset.
        /// </summary>
        public long PartitionOffset
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _currentPartitionInfo.Offset;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                if (_currentPartitionInfo == null)
                    _currentPartitionInfo = new PartitionInfo() { Offset = value };
                else
                    _currentPartitionInfo.Offset = value;
            }
        }

        /// <summary>
        /// Reads and writes through PartitionID, so _currentPartitionInfo and its PartitionID must
        /// be non-null. Every FolderID that the scans build takes this value.
        /// </summary>
        public string ReaderID
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _currentPartitionInfo.PartitionID.ReaderId;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                _currentPartitionInfo.PartitionID.ReaderId = value;
            }
        }

        public SysReader CurrentSysStorageReaderInstance
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _sysStorageReaderInstance;
            }
        }

        public PartitionInfo CurrentPartitionInfo
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _currentPartitionInfo;
            }
        }

        #region Events/Registration
        /// <summary>
        /// Raised only for items that are accepted into _allFolders, not for items parked as
        /// pending.
        /// </summary>
        public event DelFileFound eFileFoundEvent;

        public event DelFolderFound eFolderFoundEvent;

        public event DelGetActualOffset eGetActualOffset;

        public event DelGetBuffer eGetBufferEvent;

        /// <summary>
        /// Receives whole-number percentages from the NormalScan pending-folder drain and from the
        /// formatted sweep.
        /// </summary>
        public event UpdatePercent eUpdatePercent;
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Keeps the three readers. When either report flag is on, it opens the CSV writers at
        /// once, and the file names read PartitionLabel, so currentPartitionInfo must already carry
        /// its label.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FAT16Reader(VHDXReader storageReaderInstance, PartitionInfo currentPartitionInfo, SysReader sysStorageReaderInstance)
        {
            _storageReaderInstance = storageReaderInstance;

            _currentPartitionInfo = currentPartitionInfo;

            _sysStorageReaderInstance = sysStorageReaderInstance;

            if (ConfigurationSettings.IsErrorReportsGenerated || ConfigurationSettings.IsCSVReportGeneratedForFAT16) CreateCSVReports();
            _nodeIterator = 1;
        }
        #endregion//Constructor
        #region Destructor

        /// <summary>
        /// Clears the scan collections and counters when the reader is collected.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        ~FAT16Reader()
        {
            Reset();
        }
        #endregion Destructor

        #region Common Functions

        /// <summary>
        /// Parses the boot sector held in currentPartitionInfo, copies the geometry into it, and
        /// reads the first root-directory sector to pick up a volume label.
        /// GetRootDirectoryDiskOffset reads the _currentPartitionInfo field rather than the
        /// argument, so the field's Offset must already be the partition start. The argument is
        /// stored as _currentPartitionInfo at the end, even when parsing fails.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

       public bool GetPartitionInformation(ref PartitionInfo currentPartitionInfo)
        {
            bool isSucceeded = false;

            long rootDirectoryDiskOffset = -1;

            byte[] bootSector = currentPartitionInfo.BootSector;

            isSucceeded = ReadBootSector(ref bootSector, out _bootSector);

            if (isSucceeded)
            {
                // Offset 39 is where ReadBootSector reads VolumeSerialNumber, after
                // 3+8+2+1+2+1+2+2+1+2+2+2+4+4+1+1+1 bytes. The value is formatted as uppercase
                // hex.
                String partitionID = (BitConverter.ToUInt32(bootSector, 39)).ToString("X");

                // Left-pads the hex to 8 digits. For example, serial 0x1A2B3C gives "1A2B3C", so
                // two zeros are prepended to give "001A2B3C".
                if (partitionID.Length != 8)
                {
                    int lngthDiff = 8 - partitionID.Length;

                    for (int i = 0; i < lngthDiff; i++)
                        partitionID = "0" + partitionID;
                }

                currentPartitionInfo.PartitionID.ReaderId = partitionID;
                currentPartitionInfo.BytesPerSectors = _bootSector.Value.BytesPerLogicalSector;
                currentPartitionInfo.SectorsPerCluster = _bootSector.Value.LogicalSectorsPerCluster;
                // For example, 512 bytes per sector and 8 sectors per cluster give 4096, the step
                // that every cluster walk and cluster read uses.
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;

                GetRootDirectoryDiskOffset(out rootDirectoryDiskOffset);

                // Reuses bootSector as the output buffer. After this call it holds one sector of
                // the root directory, so index 11 is the first entry's attribute byte.
                isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryDiskOffset, out bootSector, Common.DiskSectorSize);

                currentPartitionInfo.PartitionLabel = String.Empty;
                // Only the first root entry is checked. If its attribute has the 0x08 volume-label
                // bit, its 11-byte name field, trimmed, is the label; otherwise the label stays
                // empty and every path starts with an empty label segment.
                byte att = bootSector[11];
                att &= (0x8);
                if (att == 0x8)
                {
                    currentPartitionInfo.PartitionLabel = System.Text.Encoding.ASCII.GetString(bootSector, 0, 11);
                    currentPartitionInfo.PartitionLabel = currentPartitionInfo.PartitionLabel.Trim();
                }
            }

            _currentPartitionInfo = currentPartitionInfo;

            return isSucceeded;
        }
        /// <summary>
        /// Fills the same fields by the same steps as the overload above.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public bool GetPartitionInformation(ref PartitionInfo currentPartitionInfo, System.Collections.Generic.Dictionary<String, System.Collections.Generic.Dictionary<String, String>> partitionDetails)
        {
            bool isSucceeded = false;

            String partitionID = String.Empty;

            long rootDirectoryDiskOffset = -1;

            byte[] bootSector = currentPartitionInfo.BootSector;

            isSucceeded = ReadBootSector(ref bootSector, out _bootSector);

            if (isSucceeded)
            {
                partitionID = (BitConverter.ToUInt32(bootSector, 39)).ToString("X");

                if (partitionID.Length != 8)
                {
                    int lngthDiff = 8 - partitionID.Length;

                    for (int i = 0; i < lngthDiff; i++)
                        partitionID = "0" + partitionID;
                }

                currentPartitionInfo.PartitionID.ReaderId = partitionID;
                currentPartitionInfo.PartitionID.ReaderId = partitionID;
                currentPartitionInfo.BytesPerSectors = _bootSector.Value.BytesPerLogicalSector;
                currentPartitionInfo.SectorsPerCluster = _bootSector.Value.LogicalSectorsPerCluster;
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;

                GetRootDirectoryDiskOffset(out rootDirectoryDiskOffset);

                isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryDiskOffset, out bootSector, Common.DiskSectorSize);

                currentPartitionInfo.PartitionLabel = String.Empty;
                byte att = bootSector[11];
                att &= (0x8);
                if (att == 0x8)
                {
                    currentPartitionInfo.PartitionLabel = System.Text.Encoding.ASCII.GetString(bootSector, 0, 11);
                    currentPartitionInfo.PartitionLabel = currentPartitionInfo.PartitionLabel.Trim();
                }
            }

            _currentPartitionInfo = currentPartitionInfo;

            return isSucceeded;
        }

        /// <summary>
        /// Looks the file up in its parent folder's child map. The indexer throws
        /// KeyNotFoundException when the parent node number was never registered, and a non-file
        /// stored under the key comes back as null through the as-cast.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SysFile GetFile(FileID fileID)
        {
            if (_allFolders[fileID.ParentFolderID.FolderNodeNumber] != null && _allFolders[fileID.ParentFolderID.FolderNodeNumber].ContainsKey(fileID.FileNodeNumber))
                return (_allFolders[fileID.ParentFolderID.FolderNodeNumber][fileID.FileNodeNumber] as SysFile);

            return null;
        }

        /// <summary>
        /// Drops the entry from its parent's child map only. _allFiles keeps the number, so a later
        /// file carrying it is still renumbered. It throws like GetFile when the parent is unknown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Remove(FileID fileID)
        {
            bool result = false;

            if (_allFolders[fileID.ParentFolderID.FolderNodeNumber] != null && _allFolders[fileID.ParentFolderID.FolderNodeNumber].ContainsKey(fileID.FileNodeNumber))
            {
                _allFolders[fileID.ParentFolderID.FolderNodeNumber].Remove(fileID.FileNodeNumber);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The order matters. Reset empties all state, then the root (node 0) and Orphan-Folder
        /// (node -1) are registered before any entry is read, so that path walks can find them.
        /// Then the root region is parsed and each queued subdirectory is read. The value returned
        /// is that of the pending-folder pass, because it overwrites the root read's result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool NormalScan(FSReaderScanParams p_objScanParams)
        {
            _isStopScan = false;

            bool isSucceeded = false;

            Reset();

            isSucceeded = CreateRootFolder();

            if (isSucceeded)
            {
                isSucceeded = CreateOrphanFolder();

                if (isSucceeded)
                {
                    isSucceeded = ReadRootDirectory();

                    isSucceeded = ProcessPendingFolders(_allPendingFolders, _allPendingFolderClusters);
                }
            }

            return isSucceeded;
        }
        /// <summary>
        /// The root region starts after the reserved sectors and all FAT copies. For example,
        /// offset 1048576, 4 reserved sectors, 2 FATs of 256 sectors and 512-byte sectors give
        /// 1048576 + (4 + 512) * 512 = 1312768. The method always returns true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool GetRootDirectoryDiskOffset(out long rootDirectoryOffset)
        {
            bool isSucceeded = true;

            rootDirectoryOffset = -1;

            rootDirectoryOffset = _currentPartitionInfo.Offset +
                          (_bootSector.Value.CountOfReservedLogicalSectors +
                          _bootSector.Value.NumberOfCopiesOfFileAllocationTables * _bootSector.Value.SectorsPerFAT
                          ) * _bootSector.Value.BytesPerLogicalSector;

            return isSucceeded;
        }
        /// <summary>
        /// Registers node 0 as its own parent, so RaiseFolderFoundEvent accepts it at once;
        /// AddFolder then renames it Partition(FAT16).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool CreateRootFolder()
        {
            bool isSucceeded = true;

            SysFolder folder = new SysFolder();

            folder.Name = "Partition";

            folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + folder.Name + "(FAT16)";

            folder.FolderType = SysFolderType.Normal;

            folder.FolderID = new FolderID(this.ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), RootFolderNodeNumberInFAT16.ToString());

            folder.FolderID.FolderNodeNumber = RootFolderNodeNumberInFAT16;

            folder.ParentFolderID = RootFolderNodeNumberInFAT16;

            RaiseFolderFoundEvent(folder);

            return isSucceeded;
        }
        /// <summary>
        /// Node -1 with the root as parent, so it is accepted and stored at _allFolders[-1][-1],
        /// the entry the path walks fall back to.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool CreateOrphanFolder()
        {
            bool isSucceeded = true;

            SysFolder folder = new SysFolder();

            folder.Name = "Orphan-Folder";

            folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + folder.Name;

            folder.FolderType = SysFolderType.Normal;

            folder.FolderID = new FolderID(this.ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), OrphanFolderNodeNumber.ToString());

            folder.FolderID.FolderNodeNumber = OrphanFolderNodeNumber;

            folder.ParentFolderID = RootFolderNodeNumberInFAT16;

            RaiseFolderFoundEvent(folder);

            return isSucceeded;
        }
        /// <summary>
        /// Accepts a folder when it is the root, a child of the root, or its parent is already in
        /// _allFolders; an accepted folder is pathed, stored and announced. Any other folder goes
        /// into _allPendingFolders without a cluster, and one whose node number is already a key is
        /// also recorded as a duplicate. When FAT16 CSV reports are on, a row is written for each
        /// outcome.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private void RaiseFolderFoundEvent(SysFolder folder)
        {
            bool bIsAddedCorrectly = false;
            bool bIsPending = false;
            bool bIsDuplicate = false;

            if (folder != null)
            {
                if (_allFolders == null)
                    _allFolders = new Dictionary<long, Dictionary<long, object>>();

                if (folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT16 ||
                    folder.ParentFolderID == RootFolderNodeNumberInFAT16 ||
                    _allFolders.ContainsKey(folder.ParentFolderID))
                {
                    AddFolder(folder, ref _allFolders);

                    if (eFolderFoundEvent != null)
                        eFolderFoundEvent(folder);

                    bIsAddedCorrectly = true;
                }
                else
                {
                    if (_allPendingFolders == null)
                        _allPendingFolders = new Dictionary<long, SysFolder>();

                    bIsPending = true;

                    if (!_allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        _allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    }
                    else
                        bIsPending = true;

                    if (_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        if (_allDuplicateFolders == null)
                            _allDuplicateFolders = new Dictionary<long, SysFolder>();

                        // Dictionary.Add throws if the same node number was already recorded as a
                        // duplicate.
                        _allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);

                        bIsDuplicate = true;
                    }
                }
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT16)
                {
                    if (bIsAddedCorrectly)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.Folders].AddRow(folder);
                    }
                    if (bIsDuplicate)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFolders].AddRow(folder);
                    }
                    if (bIsPending)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFolders].AddRow(folder);

                    }
                }
            }
        }
        /// <summary>
        /// Uses the same acceptance rule as for folders, keyed on the file's parent node. Children
        /// of the root and files whose parent is in _allFolders are added and announced; others are
        /// parked in _allPendingFiles. _allFolders is read without a null check, and NormalScan
        /// makes sure it exists by registering the root first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private void RaiseFileFoundEvent(SysFile file)
        {
            bool bIsAddedCorrectly = false;
            bool bIsPending = false;
            bool bIsDuplicate = false;

            if (file != null)
            {
                if (_allFiles == null)
                    _allFiles = new HashSet<long>();

                if (file.FileID.ParentFolderID.FolderNodeNumber == RootFolderNodeNumberInFAT16 ||
                    _allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    AddFile(file, ref _allFiles);

                    bIsAddedCorrectly = true;

                    if (eFileFoundEvent != null)
                        eFileFoundEvent(file);
                }
                else
                {
                    if (_allPendingFiles == null)
                        _allPendingFiles = new Dictionary<long, SysFile>();

                    bIsPending = true;

                    if (!_allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        _allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }

                    if (_allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        if (_allDuplicateFiles == null)
                            _allDuplicateFiles = new Dictionary<long, SysFile>();

                        _allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);

                        bIsDuplicate = true;
                    }
                }
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT16)
                {
                    if (bIsAddedCorrectly)
                    {

                        _csvWriter[(int)ConfigurationSettings.ReportIndex.Files].AddRow(file);
                    }
                    if (bIsDuplicate)
                    {

                        _csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFiles].AddRow(file);
                    }
                    if (bIsPending)
                    {

                        _csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFiles].AddRow(file);
                    }

                }

            }

        }

        /// <summary>
        /// Queues an accepted folder with its first directory cluster for ProcessPendingFolders.
        /// Both Add calls throw ArgumentException on a node number that is already queued.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool AddFolderToPendingState(SysFolder currentFolder, uint clusterNumber)
        {
            bool isSucceeded = true;

            if (_allPendingFolders == null)
                _allPendingFolders = new Dictionary<long, SysFolder>();

            _allPendingFolders.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder);

            if (_allPendingFolderClusters == null)
                _allPendingFolderClusters = new Dictionary<long, uint>();

            _allPendingFolderClusters.Add(currentFolder.FolderID.FolderNodeNumber, clusterNumber);

            return isSucceeded;
        }

        /// <summary>
        /// Builds FolderPath and PathSequence for a folder, or FolderPath and one FilePath entry
        /// for a file. It walks ParentFolderID links through _allFolders[n][n] until it reaches the
        /// root; when a link is missing, it reuses the last ancestor's stored FolderPath. It
        /// returns false for a folder directly under the root and for a file whose parent's parent
        /// is the root.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ReadPath(Object node)
        {
            bool isSucceeded = false;

            if (node is SysFolder)
            {
                SysFolder folder = node as SysFolder;

                if (folder.PathSequence == null)
                    folder.PathSequence = new Dictionary<long, string>();

                // Children of the root get a fixed path. The root is its own parent (node 0), so
                // it lands in this branch too.
                if (folder.ParentFolderID == RootFolderNodeNumberInFAT16)
                {
                    if (folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT16)
                    {
                        folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition(FAT16)";
                    }
                    else
                    {
                        folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\Partition(FAT16)\\" + folder.Name;
                    }
                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);
                    // Adds the root's name after the folder's own entry. For the root itself,
                    // ReadPath runs before AddFolder stores it, so the key is absent and no second
                    // Add happens.
                    if (_allFolders.ContainsKey(folder.ParentFolderID))
                    {
                        folder.PathSequence.Add(folder.ParentFolderID, (_allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder).Name);
                    }
                }
                else
                {
                    isSucceeded = true;

                    String subpath = String.Empty;

                    // Starts at the orphan folder, so a folder whose parent is unknown is placed
                    // beneath it; this requires _allFolders[-1] to exist.
                    SysFolder parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                    if (_allFolders.ContainsKey(folder.ParentFolderID))
                        parentFolder = _allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder;

                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);

                    // For example, take folder C with parent B, B's parent A, and A's parent the
                    // root. The first pass makes subpath \B, the second makes it \A\B, and the
                    // third finds the root and sets \<label>\Partition(FAT16)\A\B\C. PathSequence
                    // then holds C, B, A and the root, in that order.
                    while (isSucceeded)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }

                        if (parentFolder.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT16)
                        {
                            folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition(FAT16)" + subpath + "\\" + folder.Name;
                            folder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                            break;
                        }
                        else
                        {
                            subpath = "\\" + parentFolder.Name + subpath;
                            folder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);

                            if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                                parentFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                // When an ancestor's parent is not registered, the walk ends here
                                // and takes that ancestor's stored FolderPath as the prefix.
                                folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + parentFolder.FolderPath + "\\" + folder.Name;
                                folder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                                break;
                            }
                        }
                    }

                    isSucceeded = true;
                }
            }
            else if (node is SysFile)
            {
                SysFile file = node as SysFile;

                // A file's parent comes from FileID.ParentFolderID, and an unknown parent means
                // the orphan folder.
                SysFolder parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                if (_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    parentFolder = _allFolders[file.FileID.ParentFolderID.FolderNodeNumber][file.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                }

                // A file in the root gets \<label>\Partition(FAT16)\name, and a file in a child of
                // the root gets that child's name inserted. Deeper files walk up from the
                // grandparent, because parentFolder.Name is appended separately at the end.
                if (parentFolder.ParentFolderID == RootFolderNodeNumberInFAT16)
                {
                    if (parentFolder.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT16)
                    {
                        file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition(FAT16)" + "\\" + file.Name;
                    }
                    else
                    {
                        file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition(FAT16)" + "\\" + parentFolder.Name + "\\" + file.Name;
                    }
                }
                else
                {
                    isSucceeded = true;

                    String subpath = String.Empty;

                    SysFolder parentOfFilePathing = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                    if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                        parentOfFilePathing = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;

                    while (isSucceeded)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }

                        if (parentOfFilePathing.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT16)
                        {
                            file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition(FAT16)" + subpath + "\\" + parentFolder.Name + "\\" + file.Name;
                            break;
                        }
                        else
                        {
                            subpath = "\\" + parentOfFilePathing.Name + subpath;

                            if (_allFolders.ContainsKey(parentOfFilePathing.ParentFolderID))
                                parentOfFilePathing = _allFolders[parentOfFilePathing.ParentFolderID][parentOfFilePathing.ParentFolderID] as SysFolder;
                            else
                            {
                                file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + parentOfFilePathing.FolderPath + "\\" + file.Name;
                                break;
                            }
                        }
                    }

                    isSucceeded = true;
                }

                // For a file, FolderPath is the full path including its own name. Each call
                // appends it to FilePath, so the list grows if the same file is pathed again.
                if (file.FilePath == null)
                    file.FilePath = new List<string>();

                file.FilePath.Add(file.FolderPath);
            }

            return isSucceeded;
        }

        /// <summary>
        /// Stores a folder under its own node number. It is only called with ref _allFolders, so
        /// the field used below and the parameter are the same dictionary. ReadPath runs before any
        /// renumbering, so PathSequence keeps the number the folder arrived with.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool AddFolder(SysFolder folder, ref Dictionary<long, Dictionary<long, Object>> allFolders)
        {
            bool isSucceeded = false;

            if (folder != null)
            {
                if (allFolders == null)
                    allFolders = new Dictionary<long, Dictionary<long, object>>();

                //set name of folder if Root Directory
                if (folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT16)
                    folder.Name = "Partition(FAT16)";

                ReadPath(folder);

                // On a collision, a fresh number from _nodeIterator is written through
                // folderIdTemp and the key is tested again.
                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                { //duplicate Found: need to   remove circular reference


                    long nodeNo = _nodeIterator;
                    _nodeIterator++;

                    FolderID folderIdTemp = folder.FolderID;

                    folderIdTemp.FolderNodeNumber = nodeNo;
                }

                // After the loop the key is free, so a null slot is added and then replaced by a
                // new child map holding the folder itself.
                if (!_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    _allFolders.Add(folder.FolderID.FolderNodeNumber, null);

                if (allFolders[folder.FolderID.FolderNodeNumber] == null)
                    allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<long, object>();

                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);

                isSucceeded = true;
            }

            return isSucceeded;
        }
        /// <summary>
        /// Paths the file, renumbers it past any file number already taken, then stores it in its
        /// parent's child map, creating that map if the parent has none yet. Finally the number is
        /// recorded in _allFiles.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool AddFile(SysFile file, ref HashSet<long> allFiles)
        {
            bool isSucceeded = false;

            if (file != null)
            {
                if (allFiles == null)
                    allFiles = new HashSet<long>();

                if (file.FilePath == null)
                    file.FilePath = new List<string>();

                ReadPath(file);

                while (allFiles.Contains(file.FileID.FileNodeNumber))
                { //duplicate Found: need to   remove circular reference
                    long nodeNo = _nodeIterator;
                    _nodeIterator++;

                    FileID fileIdTemp = file.FileID;

                    fileIdTemp.FileNodeNumber = nodeNo;
                }

                if (!_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                    _allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, null);

                if (_allFolders[file.FileID.ParentFolderID.FolderNodeNumber] == null)
                    _allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<long, object>();

                _allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                _allFiles.Add(file.FileID.FileNodeNumber);

                isSucceeded = true;
            }

            return isSucceeded;
        }
        /// <summary>
        /// Reads 512 * 32 = 16384 bytes from the fixed root region, room for 512 entries of 32
        /// bytes, and parses them with the root (node 0) as parent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ReadRootDirectory()
        {
            bool isSucceeded = false;

            long rootDirectoryOffset = -1;

            isSucceeded = GetRootDirectoryDiskOffset(out rootDirectoryOffset);

            if (isSucceeded)
            {
                byte[] buffer = null;

                isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryOffset, out buffer, 512 * 32);

                if (isSucceeded)
                {
                    isSucceeded = ReadAllEntries(ref buffer, RootFolderNodeNumberInFAT16, 0, false, false, false); //the root region is no cluster chain: FAT entry 0, the media descriptor, ends it
                }
            }

            return isSucceeded;
        }
        /// <summary>
        /// Walks the 32-byte directory entries in one cluster-sized buffer. It skips dot entries
        /// and volume labels, collects long-name pieces, and hands each short entry to
        /// ReadDirectoryFromFATEntry or ReadFileFromFATEntry with the collected name. When the
        /// buffer is used up, it looks up the next cluster in the FAT and recurses into it with
        /// isOtherCluster true, carrying any unfinished long name; the recursive call's result is
        /// not used.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ReadAllEntries(ref byte[] buffer, long parentNodeNumber, uint currentClusterNumber, bool isDeleted, bool isOtherCluster, bool isLongName)
        {
            bool isSucceeded = true;

            if (buffer != null && buffer.Length > 0)
            {
                int startIndex = 0;

                String name = String.Empty;

                // Resuming after a cluster boundary keeps the long name built so far, while a
                // fresh buffer starts with none.
                if (isLongName)
                    name = _partialNameNormalScan;
                else
                    _partialNameNormalScan = String.Empty;

                while (((startIndex + 32) <= buffer.Length))
                {
                    if (_isStopScan)
                    {
                        break;
                    }

                    // On the first cluster of a subdirectory, a buffer with no dot byte at entry 0
                    // and none at the start of entry 1 is rejected before anything else is read.
                    // The root and follow-on clusters are exempt from this check.
                    if (!isOtherCluster && startIndex == 0 && parentNodeNumber != RootFolderNodeNumberInFAT16 && buffer[startIndex] != 0x2E && buffer[startIndex + 32] != 0x2E && buffer[(startIndex + 32) + 1] != 0x2E)
                    {
                        return false;
                    }

                    // Skips the "." and ".." pair, 64 bytes, so a folder does not list itself or
                    // its parent.
                    if (buffer[startIndex] == 0x2E && buffer[startIndex + 32] == 0x2E && buffer[(startIndex + 32) + 1] == 0x2E)
                    {
                        startIndex = startIndex + 64;
                        continue;
                    }

                    // startIndex now points at the attribute byte (offset 11), and each branch
                    // below moves it back before stepping to the next entry.
                    startIndex = startIndex + 11;

                    // A zero attribute byte ends this buffer. startIndex then stays below
                    // buffer.Length, so no next cluster is fetched.
                    if (buffer[startIndex] == 0x00)
                    {
                        break;
                    }

                    // Attribute 0x08 marks a volume label entry, which is skipped.
                    if (buffer[startIndex] == 0x08)
                    {
                        startIndex = startIndex - 11;
                        startIndex = startIndex + 0x20;
                    }
                    else if ((buffer[startIndex] & 0xF) == 0x0F)
                    {
                        // A low nibble of 0x0F marks a long-name entry. Its 13 UTF-16 characters
                        // sit at bytes 1-10, 14-25 and 28-31; Replace zeroes the 0xFFFF padding
                        // and the zeros are then dropped. The pieces are stored last piece first,
                        // so each one is prepended: "ument.txt" read before "My doc" gives "My
                        // document.txt".
                        startIndex = startIndex - 11;

                        String tempName = "";

                        if (name == null)
                            name = "";

                        byte[] nameCharacters = new byte[10];

                        System.Array.Copy(buffer, startIndex + 1, nameCharacters, 0, 10);
                        Replace(ref nameCharacters);
                        tempName = tempName + System.Text.UnicodeEncoding.Unicode.GetString(nameCharacters);
                        nameCharacters = null;

                        nameCharacters = new byte[12];

                        System.Array.Copy(buffer, startIndex + 14, nameCharacters, 0, 12);
                        Replace(ref nameCharacters);
                        tempName = tempName + System.Text.UnicodeEncoding.Unicode.GetString(nameCharacters);
                        nameCharacters = null;

                        nameCharacters = new byte[4];
                        System.Array.Copy(buffer, startIndex + 28, nameCharacters, 0, 4);
                        Replace(ref nameCharacters);
                        tempName = tempName + System.Text.UnicodeEncoding.Unicode.GetString(nameCharacters);
                        tempName = tempName.Replace("\0", string.Empty);
                        nameCharacters = null;

                        name = tempName + name;

                        // Saved so that a long name split across two clusters survives into the
                        // recursive call.
                        _partialNameNormalScan = name;

                        startIndex = startIndex + 32;

                        isLongName = true;

                        continue;
                    }
                    else if ((buffer[startIndex] & 0x10) == 0x10)
                    {
                        // Attribute bit 0x10 marks a subdirectory. The long-name state is cleared
                        // once the entry uses it, so the next entry starts fresh.
                        isSucceeded = ReadDirectoryFromFATEntry(startIndex, parentNodeNumber, buffer, isLongName, name, isDeleted);

                        isLongName = false;

                        name = null;

                        startIndex = startIndex - 11;

                        startIndex = startIndex + 32;
                    }
                    else
                    {
                        // Every other entry is treated as a file, including entries with the 0xE5
                        // deleted mark, which the entry readers flag as deleted.
                        isSucceeded = ReadFileFromFATEntry(startIndex, parentNodeNumber, buffer, isLongName, name, isDeleted);

                        isLongName = false;

                        name = null;

                        startIndex = startIndex - 11;

                        startIndex = startIndex + 32;
                    }
                }

                // The whole buffer was walked, so the directory may continue. The FAT gives the
                // next cluster, and an end marker or a failed lookup, which yields uint.MaxValue,
                // stops the chain. For example, cluster 5 whose FAT entry holds 9 leads to cluster
                // 9 being read, while an entry of 0xFFFF stops.
                if ((startIndex >= buffer.Length))
                {
                    uint nextClusterNumber = 0xFFFFFFF;

                    isSucceeded = ReadNextClusterFromFAT(currentClusterNumber, out nextClusterNumber);

                    if (!IsClusterChainEnd(nextClusterNumber))
                    {
                        long nextClusterDiskOffset = -1;

                        isSucceeded = GetDiskOffsetFrom(nextClusterNumber, out nextClusterDiskOffset);

                        if (isSucceeded)
                        {
                            // The ref buffer is replaced by the next cluster's bytes.
                            isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(nextClusterDiskOffset, out buffer, (int)_currentPartitionInfo.BytesPerCluster);

                            if (isSucceeded)
                                ReadAllEntries(ref buffer, parentNodeNumber, nextClusterNumber, isDeleted, true, isLongName);
                        }
                    }
                }
            }

            return isSucceeded;
        }
        /// <summary>
        /// Turns one 32-byte short entry into a SysFile: deletion flag, fresh node number, names,
        /// timestamps, first cluster, size and data runs, and then raises it. startIndex arrives at
        /// the attribute byte and is moved back 11 to the start of the entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ReadFileFromFATEntry(int startIndex, long parentNodeNumber, byte[] buffer, bool isLongName, String name, bool isDeleted)
        {
            bool isSucceeded = true;

            startIndex = startIndex - 11;

            SysFile file = new SysFile();

            // 0xE5 in the first name byte is the FAT deleted mark. Otherwise the file inherits the
            // deleted state of the folder being read, so every file under a deleted folder is
            // flagged.
            if (0xE5 == buffer[startIndex])
                file.Deleted = true;
            else
                file.Deleted = isDeleted;

            file.FileID = new FileID();

            file.FileID.FileNodeNumber = _nodeIterator;
            file.FileID.ParentFolderID = new FolderID(this.ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), parentNodeNumber.ToString());

            _nodeIterator++;

            // Without a long name, Name stays unset and ValidateName fills it from ShortName.
            if (isLongName)
                file.Name = name.Trim();

            // Name and extension come from the 8-byte and 3-byte fields with padding spaces
            // trimmed, so "README  " and "TXT" give README.TXT. A blank extension still leaves a
            // trailing dot, as in "MAKEFILE.".
            file.ShortName = System.Text.Encoding.ASCII.GetString(buffer, startIndex, 8).Trim() + "." + System.Text.Encoding.ASCII.GetString(buffer, startIndex + 8, 3).Trim();//8.3 notation

            ValidateName(file);//if no file name

            file.Attributes = buffer[startIndex + 11];

            // A FAT time packs hours in bits 11-15, minutes in bits 5-10 and seconds/2 in bits
            // 0-4, so 0x6A3C gives 13:17:56. A FAT date packs years since 1980 in bits 9-15, the
            // month in bits 5-8 and the day in bits 0-4. A zero or invalid field makes DateTime
            // throw; the catch logs it and leaves any later timestamps unset.
            ushort usTime = BitConverter.ToUInt16(buffer, startIndex + 14);
            ushort usDate = BitConverter.ToUInt16(buffer, startIndex + 16);
            try
            {
                file.Created = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, usTime >> 11, (usTime & 0x7E0) >> 5, (usTime & 0x1F) * 2);

                usDate = BitConverter.ToUInt16(buffer, startIndex + 18);
                file.LastAccess = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, 0, 0, 0);

                usTime = BitConverter.ToUInt16(buffer, startIndex + 22);
                usDate = BitConverter.ToUInt16(buffer, startIndex + 24);
                file.Modified = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, usTime >> 11, (usTime & 0x7E0) >> 5, (usTime & 0x1F) * 2);
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex);
            }

            // The first cluster is the high word (offset 20) shifted left 16 plus the low word
            // (offset 26). On FAT16 the high word is normally zero, so the result is the low word.
            uint clusterField = (uint)BitConverter.ToUInt16(buffer, startIndex + 20) << 16;
            clusterField += BitConverter.ToUInt16(buffer, startIndex + 26);

            // ReaderStream carries the start cluster into ConvertFAT16FileClustersChainToDataRuns.
            file.ReaderStream = clusterField;

            file.ActualSize = (long)BitConverter.ToUInt32(buffer, startIndex + 28);
            // Size on disk is set to the byte size, not rounded up to whole clusters.
            file.SizeOnDisk = (long)BitConverter.ToUInt32(buffer, startIndex + 28);
            file.IsDataResident = false;

            List<DataRunAttribute> dataRuns = null;

            isSucceeded = ConvertFAT16FileClustersChainToDataRuns(file, out dataRuns);

            file.VMReaderStream = dataRuns;

            if (IsShown(file))
                RaiseFileFoundEvent(file);

            return isSucceeded;
        }
        /// <summary>
        /// Builds a SysFolder from a short entry the same way files are built, then raises it and
        /// queues its first cluster for ProcessPendingFolders. Its FolderID is built from the
        /// partition Offset as a string and then given PartitionID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ReadDirectoryFromFATEntry(int startIndex, long parentNodeNumber, byte[] buffer, bool isLongName, String name, bool isDeleted)
        {
            bool isSucceeded = true;

            startIndex = startIndex - 11;

            SysFolder folder = new SysFolder();

            if (0xE5 == buffer[startIndex])
                folder.Deleted = true;
            else
                folder.Deleted = isDeleted;

            // The parent's node number is what RaiseFolderFoundEvent checks to decide between
            // storing and parking the folder.
            folder.ParentFolderID = parentNodeNumber;

            folder.FolderID = new FolderID(this.ReaderID, _currentPartitionInfo.Offset.ToString(), _nodeIterator.ToString());
            folder.FolderID.FolderNodeNumber = _nodeIterator;
            folder.FolderID.PartitionID = _currentPartitionInfo.PartitionID;
            _nodeIterator++;

            if (isLongName)
                folder.Name = name;

            // Directories keep the whole 11-byte name field as one trimmed string, without a dot.
            folder.ShortName = System.Text.Encoding.ASCII.GetString(buffer, startIndex, 11).Trim();

            ValidateName(folder);//if no file name

            folder.Attributes = buffer[startIndex + 11];

            ushort usTime = BitConverter.ToUInt16(buffer, startIndex + 14);
            ushort usDate = BitConverter.ToUInt16(buffer, startIndex + 16);
            try
            {
                folder.Created = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, usTime >> 11, (usTime & 0x7E0) >> 5, (usTime & 0x1F) * 2);

                usDate = BitConverter.ToUInt16(buffer, startIndex + 18);
                folder.LastAccess = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, 0, 0, 0);

                usTime = BitConverter.ToUInt16(buffer, startIndex + 22);
                usDate = BitConverter.ToUInt16(buffer, startIndex + 24);
                folder.Modified = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, usTime >> 11, (usTime & 0x7E0) >> 5, (usTime & 0x1F) * 2);
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex);
            }

            uint clusterField = (uint)BitConverter.ToUInt16(buffer, startIndex + 20) << 16;
            clusterField += BitConverter.ToUInt16(buffer, startIndex + 26);

            // A long name of $RECYCLEBIN, in any case, is shown as $RECYCLE.BIN.
            if (!String.IsNullOrEmpty(folder.Name) && String.Equals(folder.Name, "$RECYCLEBIN", StringComparison.InvariantCultureIgnoreCase))
            {
                folder.Name = "$RECYCLE.BIN";
            }
            // IsShown always returns true, so every folder is raised and queued.
            if (IsShown(folder))
            {
                RaiseFolderFoundEvent(folder);

                // Queued after it is raised, so the key is the node number the folder is stored
                // under and later passed as the parent for its entries.
                AddFolderToPendingState(folder, clusterField);
            }

            return isSucceeded;
        }
        /// <summary>
        /// Drains the pending queue. Each round takes the key enumerated last, removes that folder
        /// and its cluster, and reads the cluster through ReadAllEntries. That read can queue new
        /// subfolders into the same dictionaries, so the loop runs until the whole tree is read;
        /// _allProcessedFolderNodeNumbers keeps a folder from being read twice.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ProcessPendingFolders(Dictionary<long, SysFolder> pendingFolders, Dictionary<long, uint> pendingFoldersCluster)
        {

            bool isSucceeded = true;

            SysFolder folder = null;

            long currentNodeNumber = -1;
            uint currentClusterNumber = 0;
            int PassIteration = 1;
            int TotalIteration = 1;
            // TotalIteration is fixed from the starting count, while the queue grows as subfolders
            // appear. For example, 9 pending folders give 10, so the first round reports 20%; once
            // rounds pass 10 the percent goes above 100 and is not reported, and exactly 100 is
            // reported as 90.
            if (pendingFolders != null && pendingFolders.Count > 0)
                TotalIteration = pendingFolders.Count + 1;

            int percent = 0;
            while (pendingFolders != null && pendingFolders.Count > 0)
            {
                if (_isStopScan)
                {
                    break;
                }
                PassIteration++;
                percent = (int)((PassIteration * 100) / (double)TotalIteration);
                if (eUpdatePercent != null)
                {
                    if (percent >= 0 && percent <= 100)
                    {
                        if (percent == 100)
                            percent = 90;
                        eUpdatePercent(percent);
                    }
                }
                // ElementAt enumerates the keys on every round, so each pick costs time in
                // proportion to the queue length.
                currentNodeNumber = pendingFolders.Keys.ElementAt(pendingFolders.Keys.Count - 1);

                if (pendingFolders.ContainsKey(currentNodeNumber))
                {
                    folder = pendingFolders[currentNodeNumber];

                    isSucceeded = pendingFolders.Remove(folder.FolderID.FolderNodeNumber);
                }

                if (pendingFoldersCluster != null && pendingFoldersCluster.Count > 0 && pendingFoldersCluster.ContainsKey(currentNodeNumber))
                {
                    currentClusterNumber = pendingFoldersCluster[currentNodeNumber];

                    isSucceeded = pendingFoldersCluster.Remove(currentNodeNumber);
                }


                // A cluster outside 2 through 0xFFEF, such as a zero start cluster, leaves the
                // folder unread.
                if (!IsClusterChainEnd(currentClusterNumber))
                {
                    if (_allProcessedFolderNodeNumbers == null)
                        _allProcessedFolderNodeNumbers = new List<long>();

                    if (!_allProcessedFolderNodeNumbers.Contains(currentNodeNumber))
                    {
                        _allProcessedFolderNodeNumbers.Add(currentNodeNumber);

                        long diskOffset = -1;

                        isSucceeded = GetDiskOffsetFrom(currentClusterNumber, out diskOffset);

                        if (isSucceeded)
                        {
                            byte[] buffer = null;

                            isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out buffer, (int)_currentPartitionInfo.BytesPerCluster);

                            if (isSucceeded)
                            {
                                // The folder's deleted flag is passed down, so its children
                                // inherit it.
                                isSucceeded = ReadAllEntries(ref buffer, currentNodeNumber, currentClusterNumber, folder.Deleted, false, false);
                            }
                        }
                    }
                }
            }

            return isSucceeded;
        }
        /// <summary>
        /// Parses the root region with folders keyed by disk offset, drains the queued folders,
        /// clears the queues, and then sweeps every cluster from the root region to the partition
        /// end. RawDataReader.m_IsFirstSweepThroughVolumeComplete is set after the sweep, even when
        /// a stop ended it early.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public bool FormattedScan(FSReaderScanParams p_objScanParams)
        {
            _isStopScan = false;
            bool isSucceeded = false;
            Reset();
            isSucceeded = ReadRootDirectoryFormattedScan();
            if (isSucceeded)
            {
                isSucceeded = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);
                // The queues are cleared after the first drain, so anything left by a stop is not
                // carried into the sweep.
                if (_allPendingFolders != null)
                    _allPendingFolders.Clear();
                if (_allPendingFolderClusters != null)
                    _allPendingFolderClusters.Clear();


                isSucceeded = TraverseRemainingBlockInChunks();
                RawDataReader.m_IsFirstSweepThroughVolumeComplete = true;
            }
            return isSucceeded;
        }
        /// <summary>
        /// Root for the formatted scan. Its node number and parent are the root directory's disk
        /// offset, and RootFolderNodeNumberInFAT16FormattedScan is set so generic and raw-files
        /// folders can hang under it. _rootDirectoryOffsetFormattedScan must already hold the same
        /// offset for the event method to accept this folder.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool CreateRootFolder(long folderNodeNumber)
        {
            bool isSucceeded = true;

            SysFolder folder = new SysFolder();

            folder.Name = "Partition";

            folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + folder.Name + "(FAT16)";

            folder.FolderType = SysFolderType.Normal;

            folder.FolderID = new FolderID(this.ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), folderNodeNumber.ToString());

            folder.FolderID.FolderNodeNumber = folderNodeNumber;

            folder.ParentFolderID = folderNodeNumber;

            RootFolderNodeNumberInFAT16FormattedScan = folderNodeNumber;


            RaiseFolderFoundEventFormattedScan(folder);

            return isSucceeded;
        }
        /// <summary>
        /// Orphan-Folder for the formatted scan: node -1 under the given root offset.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool CreateOrphanFolder(long parentFolderNodeNumber)
        {
            bool isSucceeded = true;

            SysFolder folder = new SysFolder();

            folder.Name = "Orphan-Folder";

            folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + folder.Name;

            folder.FolderType = SysFolderType.Normal;

            folder.FolderID = new FolderID(this.ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), OrphanFolderNodeNumber.ToString());

            folder.FolderID.FolderNodeNumber = OrphanFolderNodeNumber;

            folder.ParentFolderID = parentFolderNodeNumber;

            RaiseFolderFoundEventFormattedScan(folder);

            return isSucceeded;
        }
        /// <summary>
        /// Create Generic Directory For Raw Data
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CreateGenericDirectory(out long p_longDirectoryNodeNumber)
        {

            // Creates a deleted DIRn folder under the formatted-scan root for a directory cluster
            // found by the sweep, and hands back its node number. The name uses the iterator
            // modulo 10000, so node 10000 is DIR0, 10002 is DIR2, and 20003 would again be DIR3.
            // The post-increment returns the number just used.
            p_longDirectoryNodeNumber = 0;
            bool isSucceeded = true;
            SysFolder folder = new SysFolder();
            folder.Deleted = true;
            folder.Name = "DIR" + (GenericDirectoryIterator % 10000);
            folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + folder.Name;
            folder.FolderType = SysFolderType.Normal;
            folder.FolderID = new FolderID(this.ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), GenericDirectoryIterator.ToString());
            folder.FolderID.FolderNodeNumber = GenericDirectoryIterator;
            folder.ParentFolderID = RootFolderNodeNumberInFAT16FormattedScan;
            RaiseFolderFoundEventFormattedScan(folder);
            p_longDirectoryNodeNumber = GenericDirectoryIterator++;
            return isSucceeded;
        }
        /// <summary>
        /// create raw files directory
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CreateRawFilesDirectory()
        {
            // Creates the single Raw Files folder under the formatted-scan root with
            // Common.RawFilesParentFolderID as its node number, and sets the flag so the sweep
            // creates it only once.
            bool isSucceeded = true;
            SysFolder folder = new SysFolder();
            folder.Deleted = true;
            folder.Name = "Raw Files";
            folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + folder.Name;
            folder.FolderType = SysFolderType.Normal;
            folder.FolderID = new FolderID(this.ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), Common.RawFilesParentFolderID.ToString());
            folder.FolderID.FolderNodeNumber = Common.RawFilesParentFolderID;
            folder.ParentFolderID = RootFolderNodeNumberInFAT16FormattedScan;// root folder                                     
            RaiseFolderFoundEventFormattedScan(folder);
            m_boolIsRawFilesNodeCreated = true;
            return isSucceeded;
        }
        /// <summary>
        /// create folder for extension type
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CreateExtensionFolder(int p_intFileTypeID, String p_strFileName)
        {

            // Creates the folder for one raw file type, named from the text after the last dot of
            // the file name in upper case: "clip.mp4" gives MP4, and a name with no dot gives the
            // whole name. Its node number is RawDataReader.InverseID of the type id, and its
            // parent is the Raw Files folder, which must be registered first. A null name throws
            // inside the try, and the method returns false.
            bool isSucceeded = false;
            try
            {
                SysFolder folder = new SysFolder();
                folder.Deleted = true;
                folder.Name = p_strFileName.Substring(p_strFileName.LastIndexOf(".") + 1).ToUpper();
                folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + folder.Name;
                folder.FolderType = SysFolderType.Normal;
                folder.FolderID = new FolderID(this.ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(),
                    RawDataReader.InverseID(p_intFileTypeID).ToString());
                folder.FolderID.FolderNodeNumber = RawDataReader.InverseID(p_intFileTypeID);
                folder.ParentFolderID = Common.RawFilesParentFolderID;//Raw File folder
                RaiseFolderFoundEventFormattedScan(folder);
                isSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex);
            }
            return isSucceeded;
        }
        /// <summary>
        /// assign parent folder to file
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AssignParentFolderToFile(int p_intFileTypeID, SysFile p_objFileFromRaw)
        {
            // Gives a raw file a fresh node number and places it in the folder for its type, using
            // the same InverseID number that CreateExtensionFolder used, then raises it.
            long f_longParentFolderID = -1;
            f_longParentFolderID = RawDataReader.InverseID(p_intFileTypeID);
            p_objFileFromRaw.Deleted = true;
            p_objFileFromRaw.FileID = new FileID();
            p_objFileFromRaw.FileID.FileNodeNumber = _nodeIterator;
            p_objFileFromRaw.FileID.ParentFolderID = new FolderID(this.ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), f_longParentFolderID.ToString());
            _nodeIterator++;
            if (IsShown(p_objFileFromRaw))
                RaiseFileFoundEventFormattedScan(p_objFileFromRaw);
        }

        /// <summary>
        /// Uses the same acceptance rule as RaiseFileFoundEvent, with the root being the disk
        /// offset held in _rootDirectoryOffsetFormattedScan.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RaiseFileFoundEventFormattedScan(SysFile file)
        {
            bool bIsAddedCorrectly = false;
            bool bIsPending = false;
            bool bIsDuplicate = false;

            if (file != null)
            {
                if (_allFiles == null)
                    _allFiles = new HashSet<long>();

                if (file.FileID.ParentFolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan ||
                    _allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    AddFileFormattedScan(file, ref _allFiles);

                    bIsAddedCorrectly = true;

                    if (eFileFoundEvent != null)
                        eFileFoundEvent(file);
                }
                else
                {
                    if (_allPendingFiles == null)
                        _allPendingFiles = new Dictionary<long, SysFile>();

                    bIsPending = true;

                    if (!_allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        _allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }

                    if (_allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        if (_allDuplicateFiles == null)
                            _allDuplicateFiles = new Dictionary<long, SysFile>();

                        _allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);

                        bIsDuplicate = true;
                    }
                }
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT16)
                {
                    if (bIsAddedCorrectly)
                    {

                        _csvWriter[(int)ConfigurationSettings.ReportIndex.Files].AddRow(file);
                    }
                    if (bIsDuplicate)
                    {

                        _csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFiles].AddRow(file);
                    }
                    if (bIsPending)
                    {

                        _csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFiles].AddRow(file);
                    }

                }
            }

        }

        /// <summary>
        /// Works like RaiseFolderFoundEvent with the formatted-scan root. The event and the Folders
        /// row follow the call to AddFolderFormattedScan whatever it returns, including false for a
        /// path that is already registered.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RaiseFolderFoundEventFormattedScan(SysFolder folder)
        {
            bool bIsAddedCorrectly = false;
            bool bIsPending = false;
            bool bIsDuplicate = false;

            if (folder != null)
            {
                if (_allFolders == null)
                    _allFolders = new Dictionary<long, Dictionary<long, object>>();

                if (folder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan ||
                    folder.ParentFolderID == _rootDirectoryOffsetFormattedScan ||
                    _allFolders.ContainsKey(folder.ParentFolderID))
                {
                    AddFolderFormattedScan(folder, ref _allFolders);

                    if (eFolderFoundEvent != null)
                        eFolderFoundEvent(folder);

                    bIsAddedCorrectly = true;
                }
                else
                {
                    if (_allPendingFolders == null)
                        _allPendingFolders = new Dictionary<long, SysFolder>();

                    bIsPending = true;

                    if (!_allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        _allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    }
                    else
                        bIsPending = true;

                    if (_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        if (_allDuplicateFolders == null)
                            _allDuplicateFolders = new Dictionary<long, SysFolder>();

                        _allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);

                        bIsDuplicate = true;
                    }
                }
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT16)
                {
                    if (bIsAddedCorrectly)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.Folders].AddRow(folder);
                    }
                    if (bIsDuplicate)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFolders].AddRow(folder);
                    }
                    if (bIsPending)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFolders].AddRow(folder);

                    }

                }
            }
        }

        /// <summary>
        /// Works like AddFolder, plus a path check. After pathing, a folder whose FolderPath is
        /// already in RegisteredPath is not stored and false is returned, so of two same-named
        /// entries in one folder only the first is kept. Accepted paths are registered, and the
        /// check is a linear scan of the list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool AddFolderFormattedScan(SysFolder folder, ref Dictionary<long, Dictionary<long, Object>> allFolders)
        {
            bool isSucceeded = false;

            if (folder != null)
            {
                if (allFolders == null)
                    allFolders = new Dictionary<long, Dictionary<long, object>>();

                //set name of folder if Root Directory
                if (folder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    folder.Name = "Partition(FAT16)";

                ReadPathFormattedScan(folder);

                //check path existing here
                if (RegisteredPath != null && RegisteredPath.Count > 0)
                {
                    foreach (String str in RegisteredPath)
                    {
                        if (string.Equals(str, folder.FolderPath))
                            return false;
                    }
                }

                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                { //duplicate Found: need to   remove circular reference

                    long nodeNo = _nodeIterator;
                    _nodeIterator++;

                    FolderID folderIdTemp = folder.FolderID;

                    folderIdTemp.FolderNodeNumber = nodeNo;
                }
                if (!_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    _allFolders.Add(folder.FolderID.FolderNodeNumber, null);

                if (allFolders[folder.FolderID.FolderNodeNumber] == null)
                    allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<long, object>();

                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);

                if (RegisteredPath == null)
                    RegisteredPath = new List<string>();

                if (RegisteredPath != null)
                    RegisteredPath.Add(folder.FolderPath);

                isSucceeded = true;
            }

            return isSucceeded;
        }
        /// <summary>
        /// Works like AddFile with the same RegisteredPath check. For a file, FolderPath is the
        /// full path including the name, so a second file of the same name in one folder is
        /// dropped.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool AddFileFormattedScan(SysFile file, ref HashSet<long> allFiles)
        {
            bool isSucceeded = false;

            if (file != null)
            {
                if (allFiles == null)
                    allFiles = new HashSet<long>();

                if (file.FilePath == null)
                    file.FilePath = new List<string>();

                ReadPathFormattedScan(file);

                //check path existing here
                if (RegisteredPath != null && RegisteredPath.Count > 0)
                {
                    foreach (String str in RegisteredPath)
                    {
                        if (string.Equals(str, file.FolderPath))
                            return false;
                    }
                }

                while (allFiles.Contains(file.FileID.FileNodeNumber))
                { //duplicate Found: need to   remove circular reference
                    long nodeNo = _nodeIterator;
                    _nodeIterator++;

                    FileID fileIdTemp = file.FileID;

                    fileIdTemp.FileNodeNumber = nodeNo;
                }

                if (!_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                    _allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, null);

                if (_allFolders[file.FileID.ParentFolderID.FolderNodeNumber] == null)
                    _allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<long, object>();

                _allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                _allFiles.Add(file.FileID.FileNodeNumber);


                if (RegisteredPath == null)
                    RegisteredPath = new List<string>();

                if (RegisteredPath != null)
                    RegisteredPath.Add(file.FolderPath);

                isSucceeded = true;
            }

            return isSucceeded;
        }
        /// <summary>
        /// Uses the same walk as ReadPath, with the formatted-scan root offset in place of node 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ReadPathFormattedScan(Object node)
        {
            bool isSucceeded = false;


            if (node is SysFolder)
            {
                SysFolder folder = node as SysFolder;

                if (folder.PathSequence == null)
                    folder.PathSequence = new Dictionary<long, string>();

                if (folder.ParentFolderID == _rootDirectoryOffsetFormattedScan)
                {
                    if (folder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    {
                        folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition(FAT16)";
                    }
                    else
                    {
                        folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\Partition(FAT16)\\" + folder.Name;
                    }
                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);
                    if (_allFolders.ContainsKey(folder.ParentFolderID))
                    {
                        folder.PathSequence.Add(folder.ParentFolderID, (_allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder).Name);
                    }
                }
                else
                {
                    isSucceeded = true;

                    String subpath = String.Empty;

                    SysFolder parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                    if (_allFolders.ContainsKey(folder.ParentFolderID))
                        parentFolder = _allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder;

                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);

                    while (isSucceeded)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }

                        if (parentFolder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                        {
                            folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition(FAT16)" + subpath + "\\" + folder.Name;
                            folder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                            break;
                        }
                        else
                        {
                            subpath = "\\" + parentFolder.Name + subpath;
                            folder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);

                            if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                                parentFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + parentFolder.FolderPath + "\\" + folder.Name;
                                folder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                                break;
                            }
                        }
                    }

                    isSucceeded = true;
                }
            }
            else if (node is SysFile)
            {
                SysFile file = node as SysFile;

                SysFolder parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                if (_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    parentFolder = _allFolders[file.FileID.ParentFolderID.FolderNodeNumber][file.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                }

                if (parentFolder.ParentFolderID == _rootDirectoryOffsetFormattedScan)
                {
                    if (parentFolder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    {
                        file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition(FAT16)" + "\\" + file.Name;
                    }
                    else
                    {
                        file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition(FAT16)" + "\\" + parentFolder.Name + "\\" + file.Name;
                    }
                }
                else
                {
                    isSucceeded = true;

                    String subpath = String.Empty;

                    SysFolder parentOfFilePathing = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                    if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                        parentOfFilePathing = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;

                    while (isSucceeded)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }

                        if (parentOfFilePathing.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                        {
                            file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition(FAT16)" + subpath + "\\" + parentFolder.Name + "\\" + file.Name;
                            break;
                        }
                        else
                        {
                            subpath = "\\" + parentOfFilePathing.Name + subpath;

                            if (_allFolders.ContainsKey(parentOfFilePathing.ParentFolderID))
                                parentOfFilePathing = _allFolders[parentOfFilePathing.ParentFolderID][parentOfFilePathing.ParentFolderID] as SysFolder;
                            else
                            {
                                file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + parentOfFilePathing.FolderPath + "\\" + file.Name;
                                break;
                            }
                        }
                    }

                    isSucceeded = true;
                }

                if (file.FilePath == null)
                    file.FilePath = new List<string>();

                file.FilePath.Add(file.FolderPath);
            }

            return isSucceeded;
        }
        /// <summary>
        /// Unlike AddFolderToPendingState, it skips keys that are already queued, so a folder
        /// parked by RaiseFolderFoundEventFormattedScan keeps its entry and only gains its cluster.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool AddFolderToPendingStateFormattedScan(SysFolder currentFolder, uint clusterNumber)
        {
            bool isSucceeded = true;

            if (_allPendingFolders == null)
                _allPendingFolders = new Dictionary<long, SysFolder>();

            if (!_allPendingFolders.ContainsKey(currentFolder.FolderID.FolderNodeNumber))
                _allPendingFolders.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder);

            if (_allPendingFolderClusters == null)
                _allPendingFolderClusters = new Dictionary<long, uint>();

            if (!_allPendingFolderClusters.ContainsKey(currentFolder.FolderID.FolderNodeNumber))
                _allPendingFolderClusters.Add(currentFolder.FolderID.FolderNodeNumber, clusterNumber);

            return isSucceeded;
        }
        /// <summary>
        /// Reads the 16384-byte root region, marks its offset processed, and makes that offset the
        /// root's node number before it creates the root and orphan folders.
        /// _rootDirectoryOffsetFormattedScan must be set before CreateRootFolder, because the event
        /// method compares node numbers with it. A failed read leaves buffer null, and
        /// ReadAllEntriesFormattedScan then reads nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ReadRootDirectoryFormattedScan()
        {
            bool isSucceeded = false;

            long rootDirectoryOffset = -1;

            isSucceeded = GetRootDirectoryDiskOffset(out rootDirectoryOffset);

            if (isSucceeded)
            {
                byte[] buffer = null;


                isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryOffset, out buffer, 512 * 32);

                if (_allProcessedDiskOffsets == null)
                    _allProcessedDiskOffsets = new HashSet<long>();

                if (!_allProcessedDiskOffsets.Contains(rootDirectoryOffset))
                    _allProcessedDiskOffsets.Add(rootDirectoryOffset);

                _rootDirectoryOffsetFormattedScan = rootDirectoryOffset;

                isSucceeded = CreateRootFolder(rootDirectoryOffset);

                if (isSucceeded)
                {
                    isSucceeded = CreateOrphanFolder(rootDirectoryOffset);

                    if (isSucceeded)
                    {
                        isSucceeded = ReadAllEntriesFormattedScan(ref buffer, rootDirectoryOffset, 0, false, false, false); //the root region is no cluster chain: FAT entry 0, the media descriptor, ends it
                    }
                }
            }

            return isSucceeded;
        }
        /// <summary>
        /// Drain for the formatted scan. Each round takes the key enumerated first, reads that
        /// folder's cluster and marks the offset processed, so the sweep skips it. It reports no
        /// progress, and it clears the cluster dictionary on exit.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ProcessPendingFoldersFormattedScan(Dictionary<long, SysFolder> pendingFolders, Dictionary<long, uint> pendingFoldersCluster)
        {
            bool isSucceeded = true;

            SysFolder folder = null;

            long currentNodeNumber = -1;
            uint currentClusterNumber = 0;

            int PassIteration = 1;

            int TotalIteration = 1;

            if (pendingFolders != null && pendingFolders.Count > 0)
                TotalIteration = pendingFolders.Count + 1;

            while (pendingFolders != null && pendingFolders.Count > 0)
            {

                if (_isStopScan)
                {
                    break;
                }

                PassIteration++;

                currentNodeNumber = pendingFolders.Keys.ElementAt(0);

                if (pendingFolders.ContainsKey(currentNodeNumber))
                {
                    folder = pendingFolders[currentNodeNumber];

                    isSucceeded = pendingFolders.Remove(folder.FolderID.FolderNodeNumber);
                }

                if (pendingFoldersCluster != null && pendingFoldersCluster.Count > 0 && pendingFoldersCluster.ContainsKey(currentNodeNumber))
                {
                    currentClusterNumber = pendingFoldersCluster[currentNodeNumber];

                    isSucceeded = pendingFoldersCluster.Remove(currentNodeNumber);
                }

                if (!IsClusterChainEnd(currentClusterNumber))
                {
                    if (_allProcessedFolderNodeNumbers == null)
                        _allProcessedFolderNodeNumbers = new List<long>();

                    if (!_allProcessedFolderNodeNumbers.Contains(currentNodeNumber))
                    {
                        _allProcessedFolderNodeNumbers.Add(currentNodeNumber);

                        long diskOffset = -1;

                        isSucceeded = GetDiskOffsetFrom(currentClusterNumber, out diskOffset);

                        if (isSucceeded)
                        {
                            byte[] buffer = null;

                            isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out buffer,
                                                                                            (int)(_currentPartitionInfo.BytesPerCluster));

                            // The offset is recorded even when the read fails, so the sweep does
                            // not retry that cluster.
                            if (_allProcessedDiskOffsets == null)
                                _allProcessedDiskOffsets = new HashSet<long>();

                            if (!_allProcessedDiskOffsets.Contains(diskOffset))
                                _allProcessedDiskOffsets.Add(diskOffset);

                            if (isSucceeded)
                            {
                                isSucceeded = ReadAllEntriesFormattedScan(ref buffer, currentNodeNumber, currentClusterNumber, folder.Deleted, false, false);
                            }
                        }
                    }
                }
            }

            if (pendingFoldersCluster != null)
                pendingFoldersCluster.Clear();

            return isSucceeded;
        }
        /// <summary>
        /// Uses the same entry walk as ReadAllEntries, with _partialName, the formatted-scan root,
        /// and _allProcessedDiskOffsets marked for every follow-on cluster. An exception from an
        /// entry reader ends this buffer and returns true, so one bad entry does not fail the scan,
        /// but the entries after it in that buffer are not read.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ReadAllEntriesFormattedScan(ref byte[] buffer, long parentNodeNumber, uint currentClusterNumber, bool isDeleted, bool isOtherCluster, bool isLongName)
        {
            bool isSucceeded = true;

            if (buffer != null && buffer.Length > 0)
            {
                int startIndex = 0;

                String name = String.Empty;

                if (isLongName)
                    name = _partialName;
                else
                    _partialName = String.Empty;

                while (((startIndex + 32) <= buffer.Length))
                {
                    if (_isStopScan)
                    {
                        break;
                    }

                    if (!isOtherCluster && startIndex == 0 && parentNodeNumber != _rootDirectoryOffsetFormattedScan && buffer[startIndex] != 0x2E && buffer[startIndex + 32] != 0x2E && buffer[(startIndex + 32) + 1] != 0x2E)
                    {
                        isSucceeded = false;
                        return isSucceeded;
                    }

                    if (buffer[startIndex] == (byte)0x2E && buffer[startIndex + 32] == (byte)0x2E && buffer[(startIndex + 32) + 1] == (byte)0x2E)
                    {
                        startIndex = startIndex + 64;
                        continue;
                    }

                    startIndex = startIndex + 11;

                    if (buffer[startIndex] == (byte)0x00)
                    {
                        break;
                    }

                    if (buffer[startIndex] == (byte)0x08)
                    {
                        startIndex = startIndex - 11;

                        startIndex = startIndex + 0x20;
                    }
                    else if ((buffer[startIndex] & (byte)0xF) == (byte)0x0F)
                    {
                        startIndex = startIndex - 11;

                        String tempName = "";

                        if (name == null)
                            name = "";

                        byte[] nameCharacters = new byte[10];

                        Array.Copy(buffer, startIndex + 1, nameCharacters, 0, 10);
                        Replace(ref nameCharacters);
                        tempName = tempName + System.Text.UnicodeEncoding.Unicode.GetString(nameCharacters);
                        nameCharacters = null;

                        nameCharacters = new byte[12];

                        Array.Copy(buffer, startIndex + 14, nameCharacters, 0, 12);
                        Replace(ref nameCharacters);
                        tempName = tempName + System.Text.UnicodeEncoding.Unicode.GetString(nameCharacters);
                        nameCharacters = null;

                        nameCharacters = new byte[4];
                        Array.Copy(buffer, startIndex + 28, nameCharacters, 0, 4);
                        Replace(ref nameCharacters);
                        tempName = tempName + System.Text.UnicodeEncoding.Unicode.GetString(nameCharacters);
                        tempName = tempName.Replace("\0", string.Empty);
                        nameCharacters = null;


                        name = tempName + name;

                        _partialName = name;

                        startIndex = startIndex + 32;

                        isLongName = true;

                        continue;
                    }
                    else if ((buffer[startIndex] & 0x10) == 0x10)
                    {
                        try
                        {
                            isSucceeded = ReadDirectoryFromFATEntryFormattedScan(startIndex, parentNodeNumber, buffer, isLongName, name, isDeleted);
                        }
                        catch (Exception)
                        {
                            return true;
                        }

                        isLongName = false;

                        name = null;

                        startIndex = startIndex - 11;

                        startIndex = startIndex + 32;
                    }
                    else
                    {
                        try
                        {
                            isSucceeded = ReadFileFromFATEntryFormattedScan(startIndex, parentNodeNumber, buffer, isLongName, name, isDeleted);
                        }
                        catch (Exception)
                        {
                            return true;
                        }

                        isLongName = false;

                        name = null;

                        startIndex = startIndex - 11;

                        startIndex = startIndex + 32;
                    }
                }

                if ((startIndex >= buffer.Length))
                {
                    uint nextClusterNumber = 0xFFFFFFF;

                    isSucceeded = ReadNextClusterFromFAT(currentClusterNumber, out nextClusterNumber);

                    if (!IsClusterChainEnd(nextClusterNumber))
                    {
                        long nextClusterDiskOffset = -1;

                        isSucceeded = GetDiskOffsetFrom(nextClusterNumber, out nextClusterDiskOffset);

                        if (isSucceeded)
                        {
                            isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(nextClusterDiskOffset, out buffer,
                                                                                            (int)(_currentPartitionInfo.BytesPerCluster));

                            // Follow-on clusters are marked processed, so the sweep does not treat
                            // them as new directory clusters.
                            if (_allProcessedDiskOffsets == null)
                                _allProcessedDiskOffsets = new HashSet<long>();

                            if (!_allProcessedDiskOffsets.Contains(nextClusterDiskOffset))
                                _allProcessedDiskOffsets.Add(nextClusterDiskOffset);

                            if (isSucceeded)
                                ReadAllEntriesFormattedScan(ref buffer, parentNodeNumber, nextClusterNumber, isDeleted, true, isLongName);
                        }
                    }
                }
            }

            return isSucceeded;
        }
        /// <summary>
        /// Works like ReadFileFromFATEntry, except that a timestamp failure goes to the ScanFails
        /// report instead of the log. The first data run's offset is also added to
        /// m_listIgnoreOffsets, so the sweep skips the file's first cluster.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ReadFileFromFATEntryFormattedScan(int startIndex, long parentNodeNumber, byte[] buffer, bool isLongName, String name, bool isDeleted)
        {
            bool isSucceeded = true;

            startIndex = startIndex - 11;

            SysFile file = new SysFile();

            if (0xE5 == buffer[startIndex])
                file.Deleted = true;
            else
                file.Deleted = isDeleted;

            file.FileID = new FileID();

            file.FileID.FileNodeNumber = _nodeIterator;
            file.FileID.ParentFolderID = new FolderID(this.ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), parentNodeNumber.ToString());

            _nodeIterator++;

            if (isLongName)
                file.Name = name.Trim();

            file.ShortName = System.Text.Encoding.ASCII.GetString(buffer, startIndex, 8).Trim() + "." + System.Text.Encoding.ASCII.GetString(buffer, startIndex + 8, 3).Trim();//8.3 notation

            ValidateName(file);//if no file name

            file.Attributes = buffer[startIndex + 11];

            try
            {
                ushort usTime = BitConverter.ToUInt16(buffer, startIndex + 14);
                ushort usDate = BitConverter.ToUInt16(buffer, startIndex + 16);
                file.Created = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, usTime >> 11, (usTime & 0x7E0) >> 5, (usTime & 0x1F) * 2);

                usDate = BitConverter.ToUInt16(buffer, startIndex + 18);
                file.LastAccess = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, 0, 0, 0);

                usTime = BitConverter.ToUInt16(buffer, startIndex + 22);
                usDate = BitConverter.ToUInt16(buffer, startIndex + 24);
                file.Modified = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, usTime >> 11, (usTime & 0x7E0) >> 5, (usTime & 0x1F) * 2);

            }
            catch (Exception e)
            {
                // When error reports are off, a timestamp failure is dropped without a record.
                if (ConfigurationSettings.IsErrorReportsGenerated)
                {
                    bool isAdded = true;

                    if (isAdded)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.ScanFails].AddRow(file, e.Message);
                    }
                }
            }

            uint clusterField = (uint)BitConverter.ToUInt16(buffer, startIndex + 20) << 16;
            clusterField += BitConverter.ToUInt16(buffer, startIndex + 26);

            file.ReaderStream = clusterField;

            file.ActualSize = (long)BitConverter.ToUInt32(buffer, startIndex + 28);
            file.SizeOnDisk = (long)BitConverter.ToUInt32(buffer, startIndex + 28);
            file.IsDataResident = false;


            List<DataRunAttribute> dataRuns = null;

            isSucceeded = ConvertFAT16FileClustersChainToDataRuns(file, out dataRuns);

            // Only the first run is recorded, because the loop breaks after one item. Zero-byte
            // files have no runs and add nothing.
            if (dataRuns != null && dataRuns.Count > 0)
            {
                foreach (DataRunAttribute dataRunFirst in dataRuns)
                {
                    if (m_listIgnoreOffsets == null)
                        m_listIgnoreOffsets = new List<long>();

                    if (!m_listIgnoreOffsets.Contains(dataRunFirst.VCNOffset))
                        m_listIgnoreOffsets.Add(dataRunFirst.VCNOffset);

                    break;
                }
            }

            file.VMReaderStream = dataRuns;

            if (IsShown(file))
                RaiseFileFoundEventFormattedScan(file);

            return isSucceeded;
        }
        /// <summary>
        /// Works like ReadDirectoryFromFATEntry, but the node number ends up as the disk offset of
        /// the folder's first cluster. The parentNodeNumber later passed for its entries is
        /// therefore that offset too.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ReadDirectoryFromFATEntryFormattedScan(int startIndex, long parentNodeNumber, byte[] buffer, bool isLongName, String name, bool isDeleted)
        {
            bool isSucceeded = true;

            startIndex = startIndex - 11;

            SysFolder folder = new SysFolder();

            if (0xE5 == buffer[startIndex])
                folder.Deleted = true;
            else
                folder.Deleted = isDeleted;

            folder.ParentFolderID = parentNodeNumber;

            folder.FolderID = new FolderID(this.ReaderID, _currentPartitionInfo.Offset.ToString(), _nodeIterator.ToString());
            folder.FolderID.FolderNodeNumber = _nodeIterator;
            folder.FolderID.PartitionID = _currentPartitionInfo.PartitionID;
            _nodeIterator++;

            if (isLongName)
                folder.Name = name;
            folder.ShortName = System.Text.Encoding.ASCII.GetString(buffer, startIndex, 11).Trim();
            ValidateName(folder);//if no file name

            folder.Attributes = buffer[startIndex + 11];

            try
            {
                ushort usTime = BitConverter.ToUInt16(buffer, startIndex + 14);
                ushort usDate = BitConverter.ToUInt16(buffer, startIndex + 16);
                folder.Created = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, usTime >> 11, (usTime & 0x7E0) >> 5, (usTime & 0x1F) * 2);

                usDate = BitConverter.ToUInt16(buffer, startIndex + 18);
                folder.LastAccess = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, 0, 0, 0);

                usTime = BitConverter.ToUInt16(buffer, startIndex + 22);
                usDate = BitConverter.ToUInt16(buffer, startIndex + 24);
                folder.Modified = new DateTime((usDate >> 9) + 1980, (usDate & 0x1E0) >> 5, usDate & 0x1F, usTime >> 11, (usTime & 0x7E0) >> 5, (usTime & 0x1F) * 2);
            }
            catch (Exception e)
            {
                if (ConfigurationSettings.IsErrorReportsGenerated)
                {
                    bool isAdded = true;

                    if (isAdded)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.ScanFails].AddRow(folder, e.Message);
                    }
                }
            }
            long clusterField = (uint)BitConverter.ToUInt16(buffer, startIndex + 20) << 16;
            clusterField += BitConverter.ToUInt16(buffer, startIndex + 26);

            long folderNodeNumber = -1;

            // For example, with the data region at D and 4096-byte clusters, start cluster 3 gives
            // node D + 4096. GetDiskOffsetFrom always returns true.
            isSucceeded = GetDiskOffsetFrom((uint)clusterField, out folderNodeNumber);

            folder.FolderID.FolderNodeNumber = folderNodeNumber;

            if (!String.IsNullOrEmpty(folder.Name) && String.Equals(folder.Name, "$RECYCLEBIN", StringComparison.InvariantCultureIgnoreCase))
            {
                folder.Name = "$RECYCLE.BIN";
            }
            if (IsShown(folder))
            {
                RaiseFolderFoundEventFormattedScan(folder);

                // Queued under the offset-based node number set above, which the drain passes as
                // the parent of the folder's entries.
                AddFolderToPendingStateFormattedScan(folder, (uint)clusterField);
            }

            return isSucceeded;
        }
        /// <summary>
        /// Sweeps the partition from the root region to one sector before its end, in reads of up
        /// to 512 * 65536 = 33554432 bytes, and examines each cluster-sized slice not yet
        /// processed. Each slice is scanned for the stray signature, then treated as a directory
        /// cluster if it opens with dot entries, or handed to RawDataReader if it matches a known
        /// file signature. Directories found this way queue their subfolders, and the queue is
        /// drained after the sweep.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TraverseRemainingBlockInChunks()
        {
            long rootDirectoryOffset;
            int iBytePosition = 0;
            int fileTypeID = 0;
            bool isSucceeded = false;
            long directoryNodeNo = 0;
            isSucceeded = GetRootDirectoryDiskOffset(out rootDirectoryOffset);
            long dataRegionOffset;
            GetDiskOffsetFrom(2, out dataRegionOffset);
            long currentOffset = rootDirectoryOffset;
            // The sweep stops one sector short of TotalSpace.
            long partitionEndOffset = _currentPartitionInfo.Offset + _currentPartitionInfo.TotalSpace - _currentPartitionInfo.BytesPerSectors;
            int percent = 0;

            if (eUpdatePercent != null)
                eUpdatePercent(percent);

            while (currentOffset < partitionEndOffset)
            {
                if (_isStopScan)
                {
                    break;
                }

                byte[] buffer = null;
                try
                {
                    // The last read is shortened to what remains. A null buffer or an exception
                    // skips the whole 32 MiB step, so nothing in that span is examined.
                    isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(currentOffset, out buffer, (int)Math.Min(512 * 65536, partitionEndOffset - currentOffset));
                    if (buffer == null)
                    {
                        currentOffset += (512 * 65536);
                        continue;
                    }
                    iBytePosition = 0;
                }
                catch (Exception)
                {
                    currentOffset += (512 * 65536);
                    continue;
                }

                // Bytes left after the last whole cluster in a chunk are not sliced.
                while ((iBytePosition + _currentPartitionInfo.BytesPerCluster) <= buffer.Length)
                {
                    //skip already processed iBytePosition
                    if (m_listIgnoreOffsets != null && m_listIgnoreOffsets.Count > 0)
                    {
                        // Clusters holding a file's first data run, taken from
                        // m_listIgnoreOffsets, are skipped and not marked processed.
                        if (m_listIgnoreOffsets.Contains(currentOffset +
                                iBytePosition))
                        {
                            iBytePosition += (int)_currentPartitionInfo.BytesPerCluster;
                            continue;
                        }
                    }
                    fileTypeID = -1;
                    byte[] clusterBuffer = (new byte[_currentPartitionInfo.BytesPerCluster]);
                    Array.Copy(buffer, iBytePosition, clusterBuffer, 0, _currentPartitionInfo.BytesPerCluster);

                    // _allProcessedDiskOffsets is non-null here, because
                    // ReadRootDirectoryFormattedScan creates it before the sweep can start.
                    if (!_allProcessedDiskOffsets.Contains(currentOffset + iBytePosition))
                    {
                        if (_allProcessedDiskOffsets == null)
                            _allProcessedDiskOffsets = new HashSet<long>();

                        if (!_allProcessedDiskOffsets.Contains(currentOffset + iBytePosition))
                            _allProcessedDiskOffsets.Add(currentOffset + iBytePosition);
                        else
                        {
                            break;
                        }

                        //NTFS Files checking here
                        isSucceeded = ExamineClusterForNTFSFiles(ref clusterBuffer, currentOffset + iBytePosition);

                        // A directory-like cluster gets a new DIRn folder for its entries, all
                        // flagged deleted. The cluster number used for chain following is derived
                        // from the offset, so a slice at data start + 8192 with 4096-byte clusters
                        // is cluster 8192 / 4096 + 2 = 4.
                        if (IsDirectoryClusterFound(ref clusterBuffer))
                        {
                            //look for file till next cluster
                            isSucceeded = CreateGenericDirectory(out directoryNodeNo);

                            if (isSucceeded)
                                isSucceeded = ReadAllEntriesFormattedScan(ref clusterBuffer, directoryNodeNo, (uint)((currentOffset + iBytePosition - dataRegionOffset) / _currentPartitionInfo.BytesPerCluster + 2), true, false, false);
                        }
                        else if (FileTypeSignatures.IsRawDataFound(ref clusterBuffer, out fileTypeID) && RawDataReader.CheckDuplication((currentOffset + iBytePosition)))
                        {
                            // Otherwise, a slice that matches a raw signature and that
                            // RawDataReader has not yet seen becomes a file. The Raw Files folder
                            // is made on first use, and the type's extension folder on that type's
                            // first file. fileTypeID is passed by ref to GenerateFileFromRawData
                            // before the folder is chosen from it.
                            SysFile fileFromRaw = null;
                            isSucceeded = RawDataReader.GenerateFileFromRawData(_storageReaderInstance, CurrentPartitionInfo.BytesPerCluster, currentOffset + iBytePosition, out fileFromRaw, ref fileTypeID, ref _allProcessedDiskOffsets);
                            if (isSucceeded)
                                if (!m_boolIsRawFilesNodeCreated)
                                    isSucceeded = CreateRawFilesDirectory();
                            if (isSucceeded)
                            {
                                if (!RawDataReader.CheckIfFolderForExtensionIsCreated(fileTypeID, ref _allFolders))
                                {
                                    if (CreateExtensionFolder(fileTypeID, fileFromRaw.Name))
                                        AssignParentFolderToFile(fileTypeID, fileFromRaw);
                                }
                                else
                                    AssignParentFolderToFile(fileTypeID, fileFromRaw);

                            }
                        }
                    }
                    iBytePosition += (int)_currentPartitionInfo.BytesPerCluster;
                }

                //total percent of Partition to be processed.
                if (eUpdatePercent != null)
                {
                    // Progress uses absolute offsets, so for a partition that starts at 1 GiB and
                    // is 1 GiB long, the sweep begins near 50%.
                    percent = (int)((currentOffset * 100) / (double)partitionEndOffset);
                    if (percent >= 0 && percent <= 100)
                    {
                        eUpdatePercent(percent);
                    }
                }

                // Advances by the actual buffer length, which is shorter than 32 MiB only on the
                // last read.
                currentOffset += buffer.Length;
            }



            // Handles the span after the chunk loop, then drains the directories queued during the
            // sweep and clears the queues.
            ReadLastChunk(partitionEndOffset, currentOffset);
            isSucceeded = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);
            if (_allPendingFolders != null)
                _allPendingFolders.Clear();
            if (_allPendingFolders != null)
                _allPendingFolderClusters.Clear();
            return isSucceeded;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ReadLastChunk(long p_longPartitionEndOffset, long p_longStartOffset)
        {
            // Reads the span from p_longStartOffset to p_longPartitionEndOffset as one buffer and
            // applies the chunk loop's per-cluster steps to it, without the ignore list or
            // raw-file detection. A read exception returns false, and progress is reported once at
            // the end.
            bool isSucceeded = false;
            byte[] buffer = null;

            int iBytePosition = 0;
            int percent = 0;
            long directoryNodeNo = 0;
            long dataRegionOffset;
            GetDiskOffsetFrom(2, out dataRegionOffset);

            try
            {
                isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(p_longStartOffset, out buffer, (int)(p_longPartitionEndOffset - p_longStartOffset));
            }
            catch (Exception)
            {
                return false;
            }

            while (buffer != null && (iBytePosition + _currentPartitionInfo.BytesPerCluster) <= buffer.Length)
            {
                byte[] clusterBuffer = (new byte[_currentPartitionInfo.BytesPerCluster]);
                Array.Copy(buffer, iBytePosition, clusterBuffer, 0, _currentPartitionInfo.BytesPerCluster);

                if (!_allProcessedDiskOffsets.Contains(p_longStartOffset + iBytePosition))
                {
                    if (_allProcessedDiskOffsets == null)
                        _allProcessedDiskOffsets = new HashSet<long>();

                    if (!_allProcessedDiskOffsets.Contains(p_longStartOffset + iBytePosition))
                        _allProcessedDiskOffsets.Add(p_longStartOffset + iBytePosition);
                    else
                    {
                        break;
                    }

                    //NTFS Files checking here
                    isSucceeded = ExamineClusterForNTFSFiles(ref clusterBuffer, p_longStartOffset + iBytePosition);

                    // The directory test result gates CreateGenericDirectory, and the value
                    // returned is that of the last step taken.
                    isSucceeded = IsDirectoryClusterFound(ref clusterBuffer);
                    if (isSucceeded)
                        isSucceeded = CreateGenericDirectory(out directoryNodeNo);
                    if (isSucceeded)
                    {
                        isSucceeded = ReadAllEntriesFormattedScan(ref clusterBuffer, directoryNodeNo, (uint)((p_longStartOffset + iBytePosition - dataRegionOffset) / _currentPartitionInfo.BytesPerCluster + 2), true, false, false);
                    }
                }
                iBytePosition += (int)_currentPartitionInfo.BytesPerCluster;
            }

            //total percent of Partition to be processed.
            if (eUpdatePercent != null)
            {
                percent = (int)((p_longStartOffset * 100) / (double)p_longPartitionEndOffset);
                if (percent >= 0 && percent <= 100)
                {
                    eUpdatePercent(percent);
                }
            }
            return isSucceeded;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ObtainStrayFileOffset(out List<long> p_lstStrayFilesOffset)
        {
            // Hands out the reader's own list of signature offsets when it holds at least one, and
            // returns false with null otherwise. Callers share the list itself.
            bool isSucceeded = false;
            p_lstStrayFilesOffset = null;
            if (m_lstStrayNTFSFiles != null && m_lstStrayNTFSFiles.Count > 0)
            {
                p_lstStrayFilesOffset = m_lstStrayNTFSFiles;
                isSucceeded = true;
            }
            return isSucceeded;
        }
        /// <summary>
        /// To check if NTFS Files exists
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool ExamineClusterForNTFSFiles(ref byte[] p_byteDataBuffer, long p_longOffset)
        {
            // Tests every byte position for a fixed five-byte signature and records each hit's
            // absolute offset (p_longOffset + index) once. The i < Length - 4 guard keeps i + 4
            // inside the buffer, so a 4096-byte slice tests positions 0 through 4091. It returns
            // true when it finds at least one hit, whatever the slice is later handled as.
            bool isPresent = false;
            if (p_byteDataBuffer != null && p_byteDataBuffer.Length >= 4)
            {
                for (int i = 0; i < p_byteDataBuffer.Length; i++)
                {
                    if (i < p_byteDataBuffer.Length - 4)
                        if (p_byteDataBuffer[i] == 0x46 && p_byteDataBuffer[i + 1] == 0x49 && p_byteDataBuffer[i + 2] == 0x4C && p_byteDataBuffer[i + 3] == 0x45 && p_byteDataBuffer[i + 4] == 0x30)
                        {
                            isPresent = true;
                            if (m_lstStrayNTFSFiles == null)
                                m_lstStrayNTFSFiles = new List<long>();

                            if (m_lstStrayNTFSFiles.Contains(p_longOffset + i) == false)
                            {
                                m_lstStrayNTFSFiles.Add(p_longOffset + i);
                            }
                        }
                }
            }
            return isPresent;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool CloneReader(out VHDXReader p_objStorageReader, out PartitionInfo p_objPartitionInfo, out SysReader p_objSysStorageReader)
        {
            // Returns the reader's own disk reader, partition info and SysReader references, so
            // another reader can work on the same disk.
            bool isSucceeded = false;
            p_objStorageReader = null;
            p_objPartitionInfo = null;
            p_objSysStorageReader = null;

            try
            {
                p_objStorageReader = _storageReaderInstance;
                p_objPartitionInfo = _currentPartitionInfo;
                p_objSysStorageReader = _sysStorageReaderInstance;
                isSucceeded = true;
            }
            catch (Exception)
            {
                throw;
            }
            return isSucceeded;
        }
        /// <summary>
        /// Get FileAllocationTable
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private byte[] GetFileAllocationTable()
        {

            // Loads the first FAT copy once. It starts after the reserved sectors and spans
            // SectorsPerFAT sectors: offset 1048576, 4 reserved sectors, 512-byte sectors and 256
            // sectors per FAT give offset 1050624 and 131072 bytes, or 65536 two-byte entries. The
            // cache survives Reset.
            bool isSucceeded = true;

            byte[] fileAllocationTable = null;

            if (_fileAllocationTable != null)
                fileAllocationTable = _fileAllocationTable;
            else
            {
                long fileAllocationTableOffset = _currentPartitionInfo.Offset +
                                _bootSector.Value.CountOfReservedLogicalSectors * _currentPartitionInfo.BytesPerSectors;

                isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(fileAllocationTableOffset, out _fileAllocationTable, _bootSector.Value.SectorsPerFAT * _bootSector.Value.BytesPerLogicalSector);

                if (isSucceeded)
                    fileAllocationTable = _fileAllocationTable;
            }

            return fileAllocationTable;
        }

        /// <summary>
        /// Create CSV Reports for fat16 reader
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CreateCSVReports()
        {

            // Opens the ScanFails writer when error reports are on, and one writer for each
            // ReportIndex value from 1 up to but not including Orphans when FAT16 CSV reports are
            // on; the other slots stay null. Each file name joins the report folder, a timestamp
            // from ConfigurationSettings, the partition label and the report name.
            bool isSucceeded = false;

            if (ConfigurationSettings.IsErrorReportsGenerated)
            {
                _csvWriter[(int)ConfigurationSettings.ReportIndex.ScanFails] = new CSVWriter(AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + CurrentPartitionInfo.PartitionLabel.ToString() + " - Scan Report(Failed Items).csv");
                _count++;
                isSucceeded = true;
            }
            if (ConfigurationSettings.IsCSVReportGeneratedForFAT16)
                for (int index = 1; index < (int)ConfigurationSettings.ReportIndex.Orphans; index++)
                    _csvWriter[index] = new CSVWriter(AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + CurrentPartitionInfo.PartitionLabel + " - Scan Report(" + (ConfigurationSettings.ReportIndex)index + ").csv");
            return isSucceeded;
        }

        #region Helper Functions
       /// <summary>
       /// Returns false only for cluster numbers 2 through 0xFFEF, which are followed. The values 0
       /// and 1, anything above 0xFFEF and uint.MaxValue from a failed FAT read all end the chain:
       /// 0x0005 continues, while 0xFFF8 and 0xFFFF stop.
       /// </summary>
       [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool IsClusterChainEnd(uint nextClusterNumber)
        {
            bool result = false;

            if ((nextClusterNumber != EndOfClusterChain1) &&
                (nextClusterNumber != EndOfClusterChain2) &&
                (nextClusterNumber >= 0x2 && nextClusterNumber <= EndOfClusterChain3))
                result = false;
            else
                result = true;

            return result;
        }
		/// <summary>
		/// Walks the buffer in 2-byte steps and turns each pair equal to find into replace, by
		/// default 0xFFFF into two zero bytes. That turns long-name padding into NUL characters,
		/// which the callers then remove. It returns true when at least one pair changed, and a
		/// trailing odd byte is not examined.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool Replace(ref byte[] buffer, byte find = 0xFF, byte replace = 0x00)
        {
            bool isSucceeded = false;

            if (buffer != null && buffer.Length > 0)
            {
                for (int i = 0; i + 1 < buffer.Length; i += 2)
                {
                    if (_isStopScan)
                    {
                        break;
                    }

                    if (buffer[i] == find && buffer[i + 1] == find)
                    {
                        buffer[i] = buffer[i + 1] = replace;
                        isSucceeded = true;
                    }
                }
            }

            return isSucceeded;
        }

        /// <summary>
        /// Fills an empty Name from ShortName, or, when that is empty too, sets both to NoName plus
        /// the next counter value. A file's short name always contains the dot the entry readers
        /// add, so a file with blank name fields gets "." rather than a NoName name. A directory
        /// whose 11-byte field is all spaces gets NoName1, NoName2 and so on.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ValidateName(Object fileSystemItem)
        {
            //if null or empty name, use the short 8.3 name
            if (fileSystemItem is SysFile)
            {
                if (String.IsNullOrEmpty((fileSystemItem as SysFile).Name))
                {
                    if (String.IsNullOrEmpty((fileSystemItem as SysFile).ShortName))
                    {
                        (fileSystemItem as SysFile).Name = (fileSystemItem as SysFile).ShortName = "NoName" + (++_noNameFileIterator);
                    }
                    else
                    {
                        (fileSystemItem as SysFile).Name = (fileSystemItem as SysFile).ShortName;
                    }
                }
            }

            //if null or empty name, use the short 8.3 name
            if (fileSystemItem is SysFolder)
            {
                if (String.IsNullOrEmpty((fileSystemItem as SysFolder).Name))
                {
                    if (String.IsNullOrEmpty((fileSystemItem as SysFolder).ShortName))
                    {
                        (fileSystemItem as SysFolder).Name = (fileSystemItem as SysFolder).ShortName = "NoName" + (++_noNameFileIterator);
                    }
                    else
                    {
                        (fileSystemItem as SysFolder).Name = (fileSystemItem as SysFolder).ShortName;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts every item; the entry readers and AssignParentFolderToFile call it before
        /// raising.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsShown(Object fileSystemItem)
        {
            bool isSucceeded = false;

            isSucceeded = true;

            return isSucceeded;
        }
        /// <summary>
        /// Maps a cluster number to an absolute offset: partition start, reserved sectors and all
        /// FAT copies, a fixed 512 * 32 = 16384-byte root region, then (cluster - 2) clusters. For
        /// example, offset 1048576, 4 reserved sectors, 2 FATs of 256 sectors, 512-byte sectors,
        /// 4096-byte clusters and cluster 5 give 1048576 + 264192 + 16384 + 12288 = 1341440.
        /// Cluster 2 is the data start, which the sweep uses as dataRegionOffset.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool GetDiskOffsetFrom(uint startClusterNumber, out long diskOffset)
        {

            bool isSucceeded = true;

            diskOffset = -1;

            long reservedSectorCount = _bootSector.Value.CountOfReservedLogicalSectors + _bootSector.Value.NumberOfCopiesOfFileAllocationTables * _bootSector.Value.SectorsPerFAT;
            long reservedBytesCount = reservedSectorCount * _currentPartitionInfo.BytesPerSectors;
            long dataSectionDiskOffset = (startClusterNumber - 2u) * _currentPartitionInfo.BytesPerCluster;

            diskOffset = (_currentPartitionInfo.Offset + reservedBytesCount + 512 * 32 + dataSectionDiskOffset);

            return isSucceeded;
        }
        /// <summary>
        /// Parses the BIOS parameter block field by field, but only when the disk reader finds the
        /// boot signature; otherwise it returns false and leaves bootSector null. The running
        /// startIndex puts bytes per sector at 11, sectors per cluster at 13, reserved sectors at
        /// 14, FAT count at 16, sectors per FAT at 22, serial at 39, label at 43 and type at 54.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ReadBootSector(ref byte[] buffer, out Core.FAT16Structure.BootSectorOrVBR? bootSector)
        {
            bool isSucceeded = false;

            bootSector = null;

            if (_storageReaderInstance.IsBootSignatureFound(ref buffer))
            {
                int startIndex = 0;

                Core.FAT16Structure.BootSectorOrVBR bootSectorTemp = new Core.FAT16Structure.BootSectorOrVBR();

                //- jump instruction 3 bytes
                bootSectorTemp.JumpInstruction = BitConverter.ToUInt32(buffer, startIndex);
                startIndex = startIndex + 3; //3 bytes

                //- OEM ID 8 bytes
                bootSectorTemp.OEMName = BitConverter.ToUInt64(buffer, startIndex);
                startIndex = startIndex + 8;//8 bytes

                //- Bytes Per Logical Sector 2 bytes
                bootSectorTemp.BytesPerLogicalSector = BitConverter.ToUInt16(buffer, startIndex);
                startIndex = startIndex + 2;//2 bytes

                //- Logical sectors per cluster 1 bytes
                bootSectorTemp.LogicalSectorsPerCluster = buffer[startIndex];
                startIndex = startIndex + 1;//1 byte

                //- Count of reserved logical sectors 2 bytes
                bootSectorTemp.CountOfReservedLogicalSectors = BitConverter.ToUInt16(buffer, startIndex);
                startIndex = startIndex + 2; //2 bytes

                //- Number of copies of file allocation table 1 byte
                bootSectorTemp.NumberOfCopiesOfFileAllocationTables = buffer[startIndex];
                startIndex = startIndex + 1;//1 byte

                //- Maximum number of root directory entries 2 bytes
                bootSectorTemp.MaximumRootEntries = BitConverter.ToUInt16(buffer, startIndex);
                startIndex = startIndex + 2;//2 bytes

                //- Total logical sectors 16 aka small Count of sectors in the file system 2 bytes
                bootSectorTemp.TotalSector16 = BitConverter.ToUInt16(buffer, startIndex);
                startIndex = startIndex + 2;//2 bytes

                //- Media descriptor 1 byte
                bootSectorTemp.MediaDescriptor = buffer[startIndex];
                startIndex = startIndex + 1;//1 byte

                //- Logical sectors per File Allocation Table 2 bytes
                bootSectorTemp.SectorsPerFAT = BitConverter.ToUInt16(buffer, startIndex);
                startIndex = startIndex + 2;// 2 bytes

                //- Sectors per track 2 bytes
                bootSectorTemp.SectorsPerTrack = BitConverter.ToUInt16(buffer, startIndex);
                startIndex = startIndex + 2;// 2 bytes

                //- Number of heads 2 bytes
                bootSectorTemp.NumberOfHeads = BitConverter.ToUInt16(buffer, startIndex);
                startIndex = startIndex + 2;// 2 bytes

                //- Number of hidden sectors in partition 4 bytes
                bootSectorTemp.NumberOfHiddenSectorsInPartition = BitConverter.ToUInt32(buffer, startIndex);
                startIndex = startIndex + 4;// 4 bytes

                //- Large Count of Sectors 4 bytes
                bootSectorTemp.NumberOfSectorsInPartition = BitConverter.ToUInt32(buffer, startIndex);
                startIndex = startIndex + 4;// 4 bytes

                //- Drive Number 1 byte
                bootSectorTemp.DriveNumber = buffer[startIndex];
                startIndex = startIndex + 1; // 1 byte

                //- Reserved 1 byte
                bootSectorTemp.Reserved1 = buffer[startIndex];
                startIndex = startIndex + 1;// 1 byte

                //- Boot signature 1 byte
                bootSectorTemp.BootSignature = buffer[startIndex];
                startIndex = startIndex + 1;// 1 byte

                //- Volume Id 4 bytes
                bootSectorTemp.VolumeSerialNumber = BitConverter.ToUInt32(buffer, startIndex);
                startIndex = startIndex + 4;// 4 bytes

                //- Partition Volume label
                bootSectorTemp.VolumeLabel = new byte[11];
                System.Array.Copy(buffer, startIndex, bootSectorTemp.VolumeLabel, 0, 11);
                startIndex = startIndex + 11;// 11 bytes

                //- File system type
                bootSectorTemp.FileSystemType = BitConverter.ToUInt64(buffer, startIndex);
                startIndex = startIndex + 8;// 8 bytes

                bootSector = bootSectorTemp;

                isSucceeded = true;
            }

            return isSucceeded;
        }
        /// <summary>
        /// Emits one run per cluster until the run lengths cover ActualSize, trimming the last run.
        /// For example, 10000 bytes with 4096-byte clusters give runs of 4096, 4096 and 1808, since
        /// 12288 - 10000 = 2288 is cut. A zero-size file leaves dataRuns null. Live files follow
        /// the FAT chain, while deleted files take the next cluster number, since only live files
        /// read the FAT; a failed FAT read stops the loop and returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ConvertFAT16FileClustersChainToDataRuns(SysFile currentFile, out List<DataRunAttribute> dataRuns)
        {
            bool isSucceeded = true;

            long size = 0;

            dataRuns = null;

            uint clusterForFile = (uint)currentFile.ReaderStream;

            while (size < currentFile.ActualSize)
            {
                if (_isStopScan)
                {
                    break;
                }

                long offsetToBeAdded = -1;

                GetDiskOffsetFrom(clusterForFile, out offsetToBeAdded);
                size = size + _currentPartitionInfo.BytesPerCluster;

                DataRunAttribute tempDataRun = new DataRunAttribute();
                tempDataRun.VCNOffset = offsetToBeAdded;
                tempDataRun.ClusterLength = _currentPartitionInfo.BytesPerCluster;

                if (size > currentFile.ActualSize)
                {
                    long extraSize = size - currentFile.ActualSize;

                    if (extraSize > 0)
                    {
                        tempDataRun.ClusterLength = tempDataRun.ClusterLength - extraSize;
                    }
                }

                if (dataRuns == null)
                    dataRuns = new List<DataRunAttribute>();

                dataRuns.Add(tempDataRun);

                if (!currentFile.Deleted)
                    isSucceeded = ReadNextClusterFromFAT(clusterForFile, out clusterForFile);
                else
                    clusterForFile++;

                if (!isSucceeded)
                {
                    break;
                }
            }

            return isSucceeded;
        }

        /// <summary>
        /// Each FAT16 entry is two little-endian bytes at cluster * 2, so cluster 5's successor
        /// sits at bytes 10 and 11. An out-of-range cluster or a missing table returns false with
        /// uint.MaxValue, which IsClusterChainEnd treats as an end.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool ReadNextClusterFromFAT(uint startClusterNumber, out uint nextClusterNumber)
        {
            bool isSucceeded = false;

            nextClusterNumber = uint.MaxValue;

            byte[] fileAllocationTable = GetFileAllocationTable();

            if (fileAllocationTable != null && fileAllocationTable.Length > 0)
            {
                int lowerStartIndex = (int)startClusterNumber * 2;

                if (lowerStartIndex >= 0 && fileAllocationTable.Length >= lowerStartIndex + 2)
                {
                    nextClusterNumber = BitConverter.ToUInt16(fileAllocationTable, lowerStartIndex);

                    isSucceeded = true;
                }
            }

            return isSucceeded;
        }
        /// <summary>
        /// Treats a buffer as a directory cluster when it opens with a "." entry and entry 1 starts
        /// with ".."; the buffer needs at least 64 bytes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsDirectoryClusterFound(ref byte[] buffer)
        {
            bool isSucceeded = false;

            if (buffer != null && buffer.Length >= 32 * 2)
            {
                if (buffer[0] == 0x2E && buffer[32] == 0x2E && buffer[(32) + 1] == 0x2E)
                {
                    isSucceeded = true;
                }
            }

            return isSucceeded;
        }
        #endregion
        #endregion

        #region Public Utilities Functions

        /// <summary>
        /// Returns every object in the folder's child map, which includes the folder itself under
        /// its own number, and passes each SysFile child to the disk reader's
        /// FileSystemReader_eFileFoundEvent. An unknown node number throws KeyNotFoundException.
        /// _isStopScan is cleared on entry and on exit, so a stop requested during the loop ends it
        /// and is then cleared.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public Object[] GetFolderObjects(FolderID p_objFolderID)
        {
            _isStopScan = false;

            Object[] allSysFiles = null;

            if (_isStopScan)
                return allSysFiles;


            if (_allFolders != null && _allFolders.Count > 0)
            {
                Dictionary<long, object> folder = _allFolders[p_objFolderID.FolderNodeNumber];

                foreach (Object childNode in folder.Values)
                {
                    if (_isStopScan)
                    {
                        break;
                    }

                    if (childNode is SysFile)
                        _storageReaderInstance.FileSystemReader_eFileFoundEvent(childNode as SysFile);
                }

                if (folder != null && folder.Values != null && folder.Values.Count > 0)
                    allSysFiles = folder.Values.ToArray<Object>();
            }

            _isStopScan = false;

            return allSysFiles;
        }

        #endregion

        #region Reset and StopScan

        /// <summary>
        /// Empties every per-scan collection and counter, so a new scan starts again at node 1. It
        /// keeps the cached FAT, m_listIgnoreOffsets, m_lstStrayNTFSFiles and
        /// GenericDirectoryIterator, so these carry over into a later scan.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Reset()
        {
            if (_allFiles != null && _allFiles.Count > 0)
                _allFiles.Clear();

            if (_allFolders != null && _allFolders.Count > 0)
                _allFolders.Clear();

            if (_allPendingFiles != null && _allPendingFiles.Count > 0)
                _allPendingFiles.Clear();

            if (_allPendingFolders != null && _allPendingFolders.Count > 0)
                _allPendingFolders.Clear();

            if (_allDuplicateFiles != null && _allDuplicateFiles.Count > 0)
                _allDuplicateFiles.Clear();

            if (_allDuplicateFolders != null && _allDuplicateFolders.Count > 0)
                _allDuplicateFolders.Clear();

            if (_allProcessedFolderNodeNumbers != null && _allProcessedFolderNodeNumbers.Count > 0)
                _allProcessedFolderNodeNumbers.Clear();

            if (_allPendingFolderClusters != null && _allPendingFolderClusters.Count > 0)
                _allPendingFolderClusters.Clear();

            if (RegisteredPath != null && RegisteredPath.Count > 0)
                RegisteredPath.Clear();

            if (_allProcessedDiskOffsets != null && _allProcessedDiskOffsets.Count > 0)
                _allProcessedDiskOffsets.Clear();

            _currentReadBytes = 0;

            _count = 1;

            _noNameFileIterator = 0;

            _nodeIterator = 1;

            m_boolIsRawFilesNodeCreated = false;
        }

        /// <summary>
        /// Sets the flag polled by the scan loops and the static flag on RawDataReader. NormalScan
        /// and FormattedScan clear _isStopScan when they start.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StopScan()
        {
            _isStopScan = true;
            RawDataReader.m_boolIsStopScan = true;
        }

        #region Not used functions

        /// <summary>
        /// Produces the same runs as ConvertFAT16FileClustersChainToDataRuns, by the same steps.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ConvertFAT16FileClustersChainToVHDXDataRuns(SysFile currentFile, out List<DataRunAttribute> dataRuns)
        {
            bool isSucceeded = true;

            dataRuns = null;

            long size = 0;

            uint clusterForFile = (uint)currentFile.ReaderStream;

            while (size < currentFile.ActualSize)
            {
                if (_isStopScan)
                {
                    break;
                }

                long offsetToBeAdded = -1;

                GetDiskOffsetFrom(clusterForFile, out offsetToBeAdded);

                size = size + _currentPartitionInfo.BytesPerCluster;

                DataRunAttribute tempDataRun = new DataRunAttribute();

                tempDataRun.VCNOffset = offsetToBeAdded;
                tempDataRun.ClusterLength = _currentPartitionInfo.BytesPerCluster;

                if (size > currentFile.ActualSize)
                {
                    long extraSize = size - currentFile.ActualSize;

                    if (extraSize > 0)
                    {
                        tempDataRun.ClusterLength = tempDataRun.ClusterLength - extraSize;
                    }
                }

                if (dataRuns == null)
                    dataRuns = new List<DataRunAttribute>();

                dataRuns.Add(tempDataRun);

                if (!currentFile.Deleted)
                    isSucceeded = ReadNextClusterFromFAT(clusterForFile, out clusterForFile);
                else
                    clusterForFile++;

                if (!isSucceeded)
                {
                    break;
                }
            }

            return isSucceeded;
        }

        /// <summary>
        /// Sweeps sector by sector: at every sector offset from the root region to one sector
        /// before the end, it reads one cluster and records signature hits. For an unprocessed
        /// offset that opens with dot entries, it reads the entries under parent node -1 with
        /// cluster 2 and then drains the pending queues at once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TraverseRemainingBlock()
        {
            bool isSucceeded = false;
            long rootDirectoryOffset;
            isSucceeded = GetRootDirectoryDiskOffset(out rootDirectoryOffset);
            long currentOffset = rootDirectoryOffset;
            long partitionEndOffset = _currentPartitionInfo.Offset + _currentPartitionInfo.TotalSpace - _currentPartitionInfo.BytesPerSectors;
            int percent = 0;

            if (eUpdatePercent != null)
                eUpdatePercent(percent);

            while (currentOffset < partitionEndOffset)
            {
                if (_isStopScan)
                {
                    break;
                }
                if (!_allProcessedDiskOffsets.Contains(currentOffset))
                {
                    byte[] buffer = null;

                    isSucceeded = _storageReaderInstance.GetDataBufferFromDiskOffset(currentOffset, out buffer, (int)_currentPartitionInfo.BytesPerCluster);

                    if (buffer != null && buffer.Length >= 4)
                    {
                        for (int i = 0; i < buffer.Length; i++){

                            if (i < buffer.Length - 4)
                                if (buffer[i] == 0x46 && buffer[i + 1] == 0x49 && buffer[i + 2] == 0x4C && buffer[i + 3] == 0x45 && buffer[i + 4] == 0x30)
                                {
                                    if (m_lstStrayNTFSFiles == null)
                                        m_lstStrayNTFSFiles = new List<long>();

                                    if (m_lstStrayNTFSFiles.Contains(currentOffset + i) == false)
                                    {
                                        m_lstStrayNTFSFiles.Add(currentOffset + i);
                                    }
                                }
                        }
                    }

                        if (_allProcessedDiskOffsets == null)
                        _allProcessedDiskOffsets = new HashSet<long>();

                    if (!_allProcessedDiskOffsets.Contains(currentOffset))
                        _allProcessedDiskOffsets.Add(currentOffset);
                    else
                    {
                        break;
                    }

                    isSucceeded = IsDirectoryClusterFound(ref buffer);

                    if (isSucceeded)
                    {
                        isSucceeded = ReadAllEntriesFormattedScan(ref buffer, -1, 2, true, false, false);

                        if (isSucceeded)
                            isSucceeded = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);

                        if (_allPendingFolders != null)
                            _allPendingFolders.Clear();

                        if (_allPendingFolders != null)
                            _allPendingFolderClusters.Clear();
                    }
                }

                currentOffset += _currentPartitionInfo.BytesPerSectors;

                if (eUpdatePercent != null)
                {
                    // As in the chunked sweep, progress is computed from absolute offsets.
                    percent = (int)((currentOffset * 100) / (double)partitionEndOffset);
                    if (percent >= 0 && percent <= 100)
                    {
                        eUpdatePercent(percent);
                    }
                }
            }

            return isSucceeded;
        }

        #endregion
        #endregion
    }
}
