/*
 * Reads an exFAT volume inside a disk image, turns its directory entries into folder and file
 * objects, and reports them through the found events and optional CSV reports.
 * GetPartitionInformation has to run first: it parses the boot sector into _volumeBootRecord and
 * sets the sector and cluster sizes that every offset calculation below depends on. NormalScan
 * walks the directory tree from the root cluster, queuing each subfolder's first cluster and then
 * draining that queue. FormattedScan does the same with the root keyed by its disk offset, then
 * sweeps the rest of the volume cluster by cluster for lost directory clusters, FILE0 signatures
 * and raw file signatures. Every item found lands in the shared _allFolders map under a node
 * number handed out by _nodeIterator, and path building looks parents up in that map, so the root
 * and orphan folders must be registered before anything else.
 */
namespace PrinoVex.VHDXStorage
{
    #region NameSpaces
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using CDT.FileSystemItems;
    using System.Collections.Generic;
    using PrinoVex.VHDXStorage.Core;
    using PrinoVex.VHDXStorage.IO;
    using CDT.FileSystemReader;
    using PrinoVex.VHDXStorage.Core.exFATStructure;
    using System.Runtime.CompilerServices;
    using PrinoVex.IO;
    #endregion

    /// <summary>
    /// One instance scans one exFAT partition. The collections below persist between calls and
    /// Reset empties them at the start of each scan, while the FAT cache, the list of file data
    /// offsets and the stray record offsets are kept.
    /// </summary>
    public class exFATReader : IFileSystemReader
    {
        #region Constants
        /// <summary>
        /// Root Folder Node Number allocated to this reader
        /// </summary>
        public const long RootFolderNodeNumberInexFAT = 0;
        /// <summary>
        /// Orphan Folder Node Number allocated to this reader
        /// </summary>
        public const long OrphanFolderNodeNumber = -1;
        /// <summary>
        /// Indicates if system files should be shown or not
        /// </summary>
        public const bool IsSystemFileShown = true;
        /// <summary>
        /// End of cluster chain
        /// </summary>
        public const uint EndOfClusterChain1 = 0x0;
        /// <summary>
        /// End of cluster chain
        /// </summary>
        public const uint EndOfClusterChain2 = 0x1;
        /// <summary>
        /// End of cluster chain
        /// </summary>
        public const uint EndOfClusterChain3 = 0xFFFFFFEF;
        /// <summary>
        /// End of cluster chain
        /// </summary>
        public const uint EndOfClusterChain4 = 0xFFFFFFF;
        #endregion

        #region Variables

        #region Private
        /// <summary>
        /// VHDX Reader instance
        /// </summary>
        VHDXReader _storageReaderInstance;
        /// <summary>
        /// Partition Information which will be given to reader of from meta Data Information class
        /// </summary>
        PartitionInfo _currentPartitionInfo;
        /// <summary>
        /// SysReader instance
        /// </summary>
        SysReader _sysStorageReaderInstance;
        /// <summary>
        /// exFAT volume boot record
        /// </summary>
        private VolumeBootRecord? _volumeBootRecord;

        /// <summary>
        /// The outer key is a folder node number. The inner map holds that folder itself under its
        /// own number plus every file stored in it under the file's number. Subfolders go under
        /// their own outer key, not into the parent's inner map, and path building reads a folder
        /// back as _allFolders[n][n].
        /// </summary>
        Dictionary<long, Dictionary<long, dynamic>> _allFolders;
        /// <summary>
        /// Pending files whose node number was already in _allFiles when they arrived; they are
        /// kept for the duplicate files report.
        /// </summary>
        Dictionary<long, SysFile> _allDuplicateFiles;
        Dictionary<long, SysFolder> _allDuplicateFolders;
        /// <summary>
        /// Folders waiting for work, keyed by folder node number. The found-event methods add a
        /// folder here when its parent is not known yet, and AddFolderToPendingState adds one when
        /// its first cluster still has to be read.
        /// </summary>
        Dictionary<long, SysFolder> _allPendingFolders;
        /// <summary>
        /// First cluster of each folder queued by AddFolderToPendingState, keyed by the same node
        /// number as _allPendingFolders so the two maps can be drained together.
        /// </summary>
        Dictionary<long, uint> _allPendingFolderClusters;
        /// <summary>
        /// Files whose parent folder was not in _allFolders when they were found; they get no
        /// file-found event.
        /// </summary>
        Dictionary<long, SysFile> _allPendingFiles;
        /// <summary>
        /// Node numbers of the files stored by AddFile or AddFileFormattedScan; the add methods
        /// renumber a file whose number is already here.
        /// </summary>
        HashSet<long> _allFiles;
        /// <summary>
        /// Absolute disk offsets of clusters already handled in a formatted scan: the root
        /// directory, the first clusters of queued folders and every cluster the sweep visits, so
        /// the sweep takes no cluster twice. It is also handed to RawDataReader by reference.
        /// </summary>
        HashSet<long> _allProcessedDiskOffsets;
        /// <summary>
        /// Folder node numbers whose first cluster the formatted scan has read, so each folder is
        /// read once even if it is queued again.
        /// </summary>
        List<long> _allProcessedFolderNumbers;
        /// <summary>
        /// Folder node numbers whose first cluster the normal scan's ProcessPendingFolders has
        /// read, so each folder is read once.
        /// </summary>
        List<long> _allProcessedFolderNodeNumbers;
        /// <summary>
        /// Absolute disk offsets of the FILE0 signatures found by the sweep, without repeats,
        /// handed out by ObtainStrayFileOffset.
        /// </summary>
        List<long> m_lstStrayNTFSFiles;
        /// <summary>
        /// Paths stored during a formatted scan; an item whose computed path is already listed is
        /// not stored again.
        /// </summary>
        List<string> RegisteredPath;
        /// <summary>
        /// Disk offsets of the data clusters of files found through directory entries, the sweep shall not read these clusters as a file or folder
        /// </summary>
        List<long> m_FileDataStartOffsets;
        /// <summary>
        /// Holds CSV Reports
        /// </summary>
        CSVWriter[] _csvWriter;
        /// <summary>
        /// The whole FAT, loaded once by GetFileAllocationTable and reused for every chain lookup;
        /// Reset leaves it in place.
        /// </summary>
        byte[] _fileAllocationTable;
        /// <summary>
        /// Starts at 1, goes up when the failed-items report is created, and Reset sets it back to
        /// 1.
        /// </summary>
        int _count;
        int _noNameFileIterator;
        /// <summary>
        /// Disk offset of the root directory in a formatted scan, which also serves as the root
        /// folder's node number there; it stays -1 until ReadRootDirectoryFormattedScan sets it.
        /// </summary>
        long _rootDirectoryOffsetFormattedScan;
        /// <summary>
        /// Source of node numbers for new entries and for renumbering on clashes. It starts at 1
        /// because in a normal scan 0 is the root and -1 the orphan folder.
        /// </summary>
        long _nodeIterator;
        /// <summary>
        /// Set by StopScan and polled by each long loop. It is volatile so a loop sees a change
        /// made on another thread instead of a cached value.
        /// </summary>
        volatile bool _isStopScan;
        /// <summary>
        /// Lets the sweep create the Raw Files folder only once per scan; Reset clears it.
        /// </summary>
        bool m_boolIsRawFilesNodeCreated;
        /// <summary>
        /// Holds the name text gathered so far for the entry set being read.
        /// </summary>
        string _partialName;
        /// <summary>
        /// NoFatChain flag of the most recent stream extension entry.
        /// ConvertexFATFileClustersChainToDataRuns reads it right after that entry set completes,
        /// to choose between stepping to the next cluster and following the FAT.
        /// </summary>
        bool _isNoFatChain;
        #endregion
        #region Public
        public static string AllCSVReportDirectoryPath = @"Reports\";
        #endregion

        #region Logger
        /// <summary>
        /// Log instance to log data in file
        /// </summary>
        static readonly log4net.ILog LoggerInstance = log4net.LogManager.GetLogger(typeof(exFATReader));
        #endregion
        #endregion

        #region Properties
        public SysReader CurrentSysStorageReaderInstance
        {
          [MethodImpl(MethodImplOptions.NoInlining)] get { return _sysStorageReaderInstance; }
        }
        public PartitionInfo CurrentPartitionInfo
        {
          [MethodImpl(MethodImplOptions.NoInlining)] get { return _currentPartitionInfo; }
        }
        /// <summary>
        /// Returns the partition info held by the reader, as set by the constructor or by
        /// GetPartitionInformation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]public PartitionInfo GetPartitionInfo(byte[] p_btBootSector, long p_lngRelativeOffset)
        {
            return _currentPartitionInfo ;
        }
        /// <summary>
        /// Partition start as an absolute disk offset. Cluster, root directory and FAT offsets
        /// below all add it, so it must be set before any read.
        /// </summary>
        public long PartitionOffset
        {
          [MethodImpl(MethodImplOptions.NoInlining)]  get { return _currentPartitionInfo.Offset; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Creates the partition info when none exists, so the offset can be set before
                // GetPartitionInformation runs.
                if (_currentPartitionInfo == null)
                    _currentPartitionInfo = new PartitionInfo() { Offset = value };
                else
                    _currentPartitionInfo.Offset = value;
            }
        }
        /// <summary>
        /// Reader id kept in the partition id; GetPartitionInformation fills it with the
        /// eight-digit hex volume serial number.
        /// </summary>
        public string ReaderID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentPartitionInfo.PartitionID.ReaderId; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _currentPartitionInfo.PartitionID.ReaderId = value;
            }
        }
        #endregion

        #region Events
        #region IFileSystemReader interface members
        /// <summary>
        /// Raised for each file that passes the parent test as root-level or under a stored folder;
        /// pending files do not raise it.
        /// </summary>
        public event DelFileFound eFileFoundEvent;
        /// <summary>
        /// Raised for each folder accepted as the root, as top-level or as the child of a stored
        /// folder, including the root, orphan, Raw Files and extension folders.
        /// </summary>
        public event DelFolderFound eFolderFoundEvent;
        public event DelGetActualOffset eGetActualOffset;
        public event DelGetBuffer eGetBufferEvent;
        /// <summary>
        /// Receives progress values between 0 and 100 from ProcessPendingFolders and from the
        /// volume sweep.
        /// </summary>
        public event UpdatePercent eUpdatePercent;
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Sets every field to a known start state, then takes over the three collaborators. The
        /// partition info has to be in place before CreateCSVReports runs, because the report file
        /// names are built from its label.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]public exFATReader(VHDXReader storageReaderInstance, PartitionInfo currentPartitionInfo, SysReader sysStorageReaderInstance)
        {
            _storageReaderInstance = null;
            _currentPartitionInfo = null;
            _sysStorageReaderInstance = null;
            _volumeBootRecord = null;
            _allFolders = null;
            _allDuplicateFiles = null;
            _allDuplicateFolders = null;
            _allPendingFolders = null;
            _allPendingFolderClusters = null;
            _allPendingFiles = null;
            _allFiles = null;
            _allProcessedDiskOffsets = null;
            _allProcessedFolderNumbers = null;
            _allProcessedFolderNodeNumbers = null;
            m_lstStrayNTFSFiles = null;
            RegisteredPath = null;
            m_FileDataStartOffsets = null;
            // One slot per ReportIndex name; CreateCSVReports fills only the slots whose reports
            // are switched on.
            _csvWriter = new CSVWriter[Enum.GetNames(typeof(ConfigurationSettings.ReportIndex)).Length];
            _fileAllocationTable = null;
            _count = 1;
            _noNameFileIterator = 0;
            _rootDirectoryOffsetFormattedScan = -1;
            _nodeIterator = 1;
            _isStopScan = false;
            m_boolIsRawFilesNodeCreated = false;
            _partialName = string.Empty;
            _isNoFatChain = false;
            _storageReaderInstance = storageReaderInstance;
            _currentPartitionInfo = currentPartitionInfo;
            _sysStorageReaderInstance = sysStorageReaderInstance;

            // Reports are opened only when error reports or an exFAT or FAT32 CSV report is
            // configured; otherwise the writer slots stay null.
            if (ConfigurationSettings.IsErrorReportsGenerated || ConfigurationSettings.IsCSVReportGeneratedForexFAT || ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                CreateCSVReports();
            _nodeIterator = 1;
        }

        /// <summary>
        /// Clears the scan collections when the reader is collected; the CSV writers are not
        /// touched here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]~exFATReader()
        {
            Reset();
        }
        #endregion

        #region Methods
        #region IFileSystemReader interface members
        #region Public
        /// <summary>
        /// The reader asked to collect all necessary information about partition and passed to File manager to update meta info
        /// </summary>
        /// <param name="currentPartitionInfo"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public bool GetPartitionInformation(ref PartitionInfo currentPartitionInfo)
        {
            // Parses the boot sector held in the partition info, then writes the reader id, sector
            // size, cluster size and volume label into it. Returns false when no boot signature is
            // found, when the root directory offset cannot be computed, or when the first root
            // cluster has no label entry before its end marker. In that last case the sizes and
            // the id are still set.
            bool boolReturnType = false;
            byte[] bootSectorBuffer = currentPartitionInfo.BootSector;
            // The parse also sets _volumeBootRecord, which every later offset calculation and both
            // scans read.
            boolReturnType = ReadBootSector(ref bootSectorBuffer, out _volumeBootRecord);
            if (boolReturnType == true)
            {
                // Reads the four bytes at offset 100, the same bytes ReadBootSector stores as
                // VolumeSerialNumber, and formats them as hex. The loop below left-pads the result
                // to eight digits, so 0x1A2B becomes 00001A2B.
                var ID = BitConverter.ToUInt32(bootSectorBuffer, 100).ToString("X");
                if (ID.Length != 8)
                {
                    var paddingLength = 8 - ID.Length;
                    for (int index = 0; index < paddingLength; index++)
                    {
                        ID = "0" + ID;
                    }
                }
                currentPartitionInfo.PartitionID.ReaderId = ID;
                long bytesPerSector = -1;
                // Sector and cluster sizes come from the boot sector's shift values. For example,
                // shifts 9 and 6 give 512 bytes per sector, 64 sectors per cluster and 32,768
                // bytes per cluster. The same local carries both values in turn.
                GetBytesPerSectorFrom(_volumeBootRecord.Value, out bytesPerSector);
                currentPartitionInfo.BytesPerSectors = bytesPerSector;
                GetSectorPerClusterFrom(_volumeBootRecord.Value, out bytesPerSector);
                currentPartitionInfo.SectorsPerCluster = bytesPerSector;
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;
                long rootDirectoryOffset = -1;
                // The root offset and the read length below take the partition offset and cluster
                // size from _currentPartitionInfo, not from the parameter. The parameter is only
                // stored in the field at the end, so both must describe the same partition.
                boolReturnType = GetRootDirectoryDiskOffset(_volumeBootRecord, out rootDirectoryOffset);
                if (boolReturnType == true)
                {
                    boolReturnType = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryOffset, out bootSectorBuffer, (int)_currentPartitionInfo.BytesPerCluster);
                    var volumeLabel = string.Empty;
                    // The label is taken from the first root directory cluster, and its result
                    // replaces the result of the read.
                    boolReturnType = GetVolumeLabel(bootSectorBuffer, out volumeLabel);
                    if (boolReturnType == true)
                    {
                        currentPartitionInfo.PartitionLabel = volumeLabel;
                    }
                }
            }
            // The field is replaced even when parsing failed, so later scans work on whatever was
            // filled in.
            _currentPartitionInfo = currentPartitionInfo;
            return boolReturnType;
        }
        /// <summary>
        /// Same steps as the overload above, with the serial number padded in the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetPartitionInformation(ref PartitionInfo currentPartitionInfo, Dictionary<string, Dictionary<string, string>> partitionDetails)
        {
            bool boolReturnType = false;
            string strID = string.Empty;
            byte[] bootSectorBuffer = currentPartitionInfo.BootSector;
            boolReturnType = ReadBootSector(ref bootSectorBuffer, out _volumeBootRecord);
            if (boolReturnType == true)
            {
                strID = BitConverter.ToUInt32(bootSectorBuffer, 100).ToString("X");
                if (strID.Length != 8)
                {
                    var paddingLength = 8 - strID.Length;
                    for (var index = 0; index < paddingLength; index++)
                    {
                        strID = "0" + strID;
                    }
                }

                currentPartitionInfo.PartitionID.ReaderId = strID;
                long bytesPerSector = -1;
                GetBytesPerSectorFrom(_volumeBootRecord.Value, out bytesPerSector);
                currentPartitionInfo.BytesPerSectors = bytesPerSector;
                GetSectorPerClusterFrom(_volumeBootRecord.Value, out bytesPerSector);
                currentPartitionInfo.SectorsPerCluster = bytesPerSector;
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;
                long rootDirectoryOffset = -1;
                boolReturnType = GetRootDirectoryDiskOffset(_volumeBootRecord, out rootDirectoryOffset);
                if (boolReturnType == true)
                {
                    boolReturnType = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryOffset, out bootSectorBuffer, (int)_currentPartitionInfo.BytesPerCluster);
                    var volumeLabel = string.Empty;
                    boolReturnType = GetVolumeLabel(bootSectorBuffer, out volumeLabel);
                    if (boolReturnType == true)
                    {
                        currentPartitionInfo.PartitionLabel = volumeLabel;
                    }
                }
            }
            _currentPartitionInfo = currentPartitionInfo;
            return boolReturnType;
        }
        /// <summary>
        /// Gets the actual file object
        /// </summary>
        /// <param name="fileID">File identification number</param>
        /// <returns>Actual file object</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public SysFile GetFile(FileID fileID)
        {
            // Looks the file up in its parent folder's inner map. Returns null when that map lacks
            // the file node or when the entry there is not a file.
            if (_allFolders[fileID.ParentFolderID.FolderNodeNumber] != null && _allFolders[fileID.ParentFolderID.FolderNodeNumber].ContainsKey(fileID.FileNodeNumber))
                return _allFolders[fileID.ParentFolderID.FolderNodeNumber][fileID.FileNodeNumber] as SysFile;
            return null;
        }
        /// <summary>
        /// Normal scan operation
        /// </summary>
        /// <param name="p_objScanParams">scan parameters</param>
        /// <returns>true if operation is successful else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public bool NormalScan(FSReaderScanParams p_objScanParams)
        {
            // Order matters. The root must exist before anything can be accepted as top-level, and
            // the orphan folder must exist before any deeper item, because path building looks it
            // up unconditionally for items below the top level. Returns false as soon as one step
            // fails.
            _isStopScan = false;
            bool boolReturnType = false;
            // Empties the collections and restarts numbering at 1, so node numbers from a previous
            // scan are gone.
            Reset();
            boolReturnType = CreateRootFolder();
            if (boolReturnType == true)
            {
                boolReturnType = CreateOrphanFolder();
                if(boolReturnType == true)
                {
                    // Reads the root directory, raising its files and queuing its subfolders with
                    // their first clusters.
                    boolReturnType = ReadRootDirectory();
                    // Drains the queue. Reading each queued folder can queue more folders, so the
                    // whole reachable tree is visited.
                    if (boolReturnType == true)
                        boolReturnType = ProcessPendingFolders(_allPendingFolders, _allPendingFolderClusters);                       
                }
                  
            }
            return boolReturnType;
        }
        #endregion
        #region Private
        /// <summary>
        /// Gets the disk offset for root directory from FAT partition volume boot sector(1st cluster)
        /// </summary>
        /// <param name="volumeBootRecord">Volume boot record contatining FAT volume attributes/boot sector</param>
        /// <param name="rootDirectoryOffset">Root directory offset as output</param>
        /// <returns>true if root directory offset found successfully else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool GetRootDirectoryDiskOffset(VolumeBootRecord? volumeBootRecord, out long rootDirectoryOffset)
        {
            // Turns the root directory's first cluster into an absolute disk offset: heap start
            // plus partition offset plus (cluster − 2) × cluster size. With heap 2,097,152,
            // partition offset 1,048,576, cluster 4 and 32,768-byte clusters, this gives 3,145,728
            // + 2 × 32,768 = 3,211,264.
            bool boolResult = false;
            rootDirectoryOffset = -1;
            if (volumeBootRecord != null)
            {
                boolResult = GetClusterHeapOffsetInBytes(volumeBootRecord, out rootDirectoryOffset);
                if (boolResult == true)
                {
                    // The cluster is read from the _volumeBootRecord field, not from the
                    // parameter. The heap begins at cluster 2, hence the subtraction.
                    long clusterOffset = _volumeBootRecord.Value.RootDirectoryFirstCluster - 2;
                    // A configured start cluster replaces the computed index as it is, without
                    // subtracting 2.
                    if (ConfigurationSettings.IsExFATRootDirectoryStartClusterSet)
                        clusterOffset = ConfigurationSettings.ExFATRootDirectoryStartCluster;
                    rootDirectoryOffset = rootDirectoryOffset + (_currentPartitionInfo.Offset + (clusterOffset) * _currentPartitionInfo.BytesPerCluster);
                }

            }
            return boolResult;
        }
        /// <summary>
        /// Creates root folder
        /// </summary>
        /// <returns>true if root folder is created successfully else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool CreateRootFolder()
        {
            // Registers the normal scan's root under node 0 with parent 0, which the found-event
            // test accepts outright; AddFolder renames it Partition(exFAT).
            bool boolReturnType = true;
            SysFolder rootFolderInfo = new SysFolder();
            rootFolderInfo.Name = "Partition";
            // ReadPath rebuilds this path inside AddFolder.
            rootFolderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + rootFolderInfo.Name + "(exFAT)";
            rootFolderInfo.FolderType = SysFolderType.Normal;
            rootFolderInfo.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), RootFolderNodeNumberInexFAT.ToString());
            rootFolderInfo.FolderID.FolderNodeNumber = RootFolderNodeNumberInexFAT;
            rootFolderInfo.ParentFolderID = 0;
            RaiseFolderFoundEvent(rootFolderInfo);
            return boolReturnType;
        }
        /// <summary>
        /// Create Orphan folder
        /// </summary>
        /// <returns>true if orphan folder is created successfully else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool CreateOrphanFolder()
        {
            // Registers the orphan folder under node -1 with the root as parent, so it is accepted
            // and stored straight away. Path building falls back to it when a parent cannot be
            // found.
            bool boolReturnType = true;
            SysFolder orphanFolderInfo = new SysFolder();
            orphanFolderInfo.Name = "Orphan-Folder";
            orphanFolderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + orphanFolderInfo.Name;
            orphanFolderInfo.FolderType = SysFolderType.Normal;
            orphanFolderInfo.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), OrphanFolderNodeNumber.ToString());
            orphanFolderInfo.FolderID.FolderNodeNumber = OrphanFolderNodeNumber;
            orphanFolderInfo.ParentFolderID = 0;
            RaiseFolderFoundEvent(orphanFolderInfo);
            return boolReturnType;
        }
        /// <summary>
        /// Raises Folder found event
        /// </summary>
        /// <param name="folder">Folder found event</param>
        [MethodImpl(MethodImplOptions.NoInlining)]private void RaiseFolderFoundEvent(SysFolder folder)
        {
            // Routes a folder one of two ways. It is stored and announced if it is the root, a
            // child of the root, or a child of a folder already in _allFolders. Otherwise it is
            // parked in _allPendingFolders, and also listed as a duplicate when its own number is
            // already stored. The CSV rows follow the same outcome.
            var boolIsNormalFolder = false;
            var boolIsPendingFolder = false;
            var boolIsDuplicateFolder = false;
            if (folder != null)
            {
                if (_allFolders == null)
                    _allFolders = new Dictionary<long, Dictionary<long, dynamic>>();
                // Parent test: the root itself, a top-level folder, or a folder whose parent is
                // already stored. Folders read from a stored folder's cluster pass it, since their
                // parent number is that folder's key.
                if (folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT || folder.ParentFolderID == RootFolderNodeNumberInexFAT || _allFolders.ContainsKey(folder.ParentFolderID))
                {
                    // AddFolder can change the folder's node number, and the event and the callers
                    // read the number afterwards, so they all see the final number.
                    AddFolder(folder, ref _allFolders);
                    // Subscribers get the folder after it is stored, with its path already built.
                    eFolderFoundEvent?.Invoke(folder);                    
                    boolIsNormalFolder = true;
                }
                else
                {
                    // Parent unknown: the folder waits in the pending map under its current
                    // number. A second folder with the same number leaves the first one in place.
                    if (_allPendingFolders == null)
                        _allPendingFolders = new Dictionary<long, SysFolder>();
                    boolIsPendingFolder = true;
                    if (!_allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        _allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    }
                    else
                        boolIsPendingFolder = true;

                    // A pending folder whose number is already a stored folder is also listed as a
                    // duplicate.
                    if (_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        if (_allDuplicateFolders == null)
                            _allDuplicateFolders = new Dictionary<long, SysFolder>();
                        _allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                        boolIsDuplicateFolder = true;
                    }
                }
                // Here rows are written only for the exFAT CSV setting; the formatted-scan variant
                // also accepts the FAT32 setting.
                if (ConfigurationSettings.IsCSVReportGeneratedForexFAT)
                {
                    if (boolIsNormalFolder)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.Folders].AddRow(folder);
                    }
                    if (boolIsDuplicateFolder)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFolders].AddRow(folder);
                    }
                    if (boolIsPendingFolder)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFolders].AddRow(folder);
                    }
                }
            }
        }
        /// <summary>
        /// Raises file found event
        /// </summary>
        /// <param name="file">File found event parameter</param>
        [MethodImpl(MethodImplOptions.NoInlining)]private void RaiseFileFoundEvent(SysFile file)
        {
            // Same routing as for folders. A file is stored and announced when its parent is the
            // root or a stored folder. Otherwise it is parked in _allPendingFiles and, if its
            // number is already a stored file, listed as a duplicate.
            var boolIsNormalFile = false;
            var boolIsPendingFile = false;
            var boolIsDuplicateFile = false;
            if (file != null)
            {
                if (_allFiles == null)
                    _allFiles = new HashSet<long>();
                // _allFolders must exist at this point, which holds once the root has been
                // registered.
                if (file.FileID.ParentFolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT || _allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    // AddFile builds the path and may renumber the file before the event fires.
                    AddFile(file, ref _allFiles);
                    boolIsNormalFile = true;
                    eFileFoundEvent?.Invoke(file);
                }
                else
                {
                    if (_allPendingFiles == null)
                        _allPendingFiles = new Dictionary<long, SysFile>();
                    boolIsPendingFile = true;
                    if (!_allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        _allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }
                    // A parked file whose number is already stored is also listed as a duplicate.
                    if (_allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        if (_allDuplicateFiles == null)
                            _allDuplicateFiles = new Dictionary<long, SysFile>();
                        _allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);
                        boolIsDuplicateFile = true;
                    }
                }

                if (ConfigurationSettings.IsCSVReportGeneratedForexFAT)
                {
                    if (boolIsNormalFile)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.Files].AddRow(file);
                    }
                    if (boolIsDuplicateFile)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFiles].AddRow(file);
                    }
                    if (boolIsPendingFile)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFiles].AddRow(file);
                    }
                }
            }
        }
        /// <summary>
        /// Reads path of the file or folder
        /// </summary>
        /// <param name="node">Node whose path is the concern</param>
        /// <returns>true if folder path is read successfully else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ReadPath(dynamic node)
        {
            // Builds FolderPath and PathSequence for a folder, or FolderPath plus one FilePath
            // entry for a file, by climbing ParentFolderID links through _allFolders up to the
            // root. Example: folder B (7) under A (3) under the root gives
            // \label\Partition(exFAT)\A\B and PathSequence 7→B, 3→A, 0→Partition(exFAT). Callers
            // ignore the result.
            bool boolReturnType = false;
            if (node is SysFolder)
            {
                var folderInfo = node as SysFolder;
                if (folderInfo.PathSequence == null)
                    folderInfo.PathSequence = new Dictionary<long, string>();

                // Top-level case: the root itself, or a folder directly under it, needs no climb.
                if (folderInfo.ParentFolderID == RootFolderNodeNumberInexFAT)
                {
                    if (folderInfo.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT)
                    {
                        folderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)";
                    }
                    else
                    {
                        folderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)" + @"\" + folderInfo.Name;
                    }
                    folderInfo.PathSequence.Add(folderInfo.FolderID.FolderNodeNumber, folderInfo.Name);

                    // When the root is already stored, its name is added as the last path step.
                    // For the root itself this lookup fails, because the root is stored only after
                    // this call.
                    if (_allFolders.ContainsKey(folderInfo.ParentFolderID))
                    {
                        folderInfo.PathSequence.Add(folderInfo.ParentFolderID, (_allFolders[folderInfo.ParentFolderID][folderInfo.ParentFolderID] as SysFolder).Name);
                    }
                }
                else
                {
                    boolReturnType = true;
                    var strParentFolderName = "";
                    // Starts from the orphan folder so that a missing parent still gives a path;
                    // this lookup needs the orphan folder to be stored already.
                    var parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                    if (_allFolders.ContainsKey(folderInfo.ParentFolderID))
                        parentFolder = _allFolders[folderInfo.ParentFolderID][folderInfo.ParentFolderID] as SysFolder;
                    folderInfo.PathSequence.Add(folderInfo.FolderID.FolderNodeNumber, folderInfo.Name);
                    // Climbs one ancestor per pass, prepending its name, until the root is reached
                    // or an ancestor's parent is missing; StopScan also ends the climb.
                    while (boolReturnType == true)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }
                        if (parentFolder.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT)
                        {
                            folderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)" + strParentFolderName + @"\" + folderInfo.Name;
                            folderInfo.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                            break;
                        }
                        else
                        {
                            // Names are prepended, so after passing A and then its parent P the
                            // fragment reads \P\A.
                            strParentFolderName = @"\" + parentFolder.Name + strParentFolderName;
                            folderInfo.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                            if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                                parentFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                // When the chain breaks, the path is built from the last reachable
                                // ancestor's stored FolderPath, prefixed by the label.
                                folderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + parentFolder.FolderPath + @"\" + folderInfo.Name;
                                folderInfo.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                                break;
                            }
                        }
                    }
                    boolReturnType = true;
                }
            }
            else if (node is SysFile)
            {
                /*Parent folder will be root folder and file will be on root folder*/
                var fileInfo = node as SysFile;
                // A file's folder is its parent if that is stored, otherwise the orphan folder;
                // the path is then built from that folder in the same way as for folders.
                var folderInfo = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                if (_allFolders.ContainsKey(fileInfo.FileID.ParentFolderID.FolderNodeNumber))
                {
                    folderInfo = _allFolders[fileInfo.FileID.ParentFolderID.FolderNodeNumber][fileInfo.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                }
                // A file directly in the root gives \label\Partition(exFAT)\name; for a file in a
                // top-level folder, the folder name is inserted.
                if (folderInfo.ParentFolderID == RootFolderNodeNumberInexFAT)
                {
                    if (folderInfo.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT)
                    {
                        fileInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)" + @"\" + fileInfo.Name;
                    }
                    else
                    {
                        fileInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)" + @"\" + folderInfo.Name + @"\" + fileInfo.Name;
                    }
                }
                else
                {
                    // Deeper file: the climb starts at the folder's parent, and the folder's own
                    // name is added once the root is reached. For example, x.txt in B under A
                    // gives \label\Partition(exFAT)\A\B\x.txt.
                    boolReturnType = true;
                    var strParentFolderName = "";
                    var parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                    if (_allFolders.ContainsKey(folderInfo.ParentFolderID))
                        parentFolder = _allFolders[folderInfo.ParentFolderID][folderInfo.ParentFolderID] as SysFolder;
                    while (boolReturnType == true)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }
                        if (parentFolder.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT)
                        {
                            fileInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)" + strParentFolderName + @"\" + folderInfo.Name + @"\" + fileInfo.Name;
                            break;
                        }
                        else
                        {
                            strParentFolderName = @"\" + parentFolder.Name + strParentFolderName;
                            if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                                parentFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                fileInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + parentFolder.FolderPath + @"\" + fileInfo.Name;
                                break;
                            }
                        }
                    }
                    boolReturnType = true;
                }
                if (fileInfo.FilePath == null)
                    fileInfo.FilePath = new List<string>();
                // Each call appends one entry, so calling ReadPath twice for a file leaves two
                // paths.
                fileInfo.FilePath.Add(fileInfo.FolderPath);
            }
            return boolReturnType;
        }
        /// <summary>
        /// Adds folders into all folder items dictionary object
        /// </summary>
        /// <param name="folder">Folder instance to add</param>
        /// <param name="allFolders">Keep all folders and thier children information</param>
        /// <returns>true if folder is added successfully else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool AddFolder(SysFolder folder, ref Dictionary<long, Dictionary<long, dynamic>> allFolders)
        {
            // Stores a folder under its own key after its path is built. Callers pass _allFolders
            // itself, so the parameter and the field are one map.
            bool boolReturnType = false;
            if (folder != null)
            {
                if (allFolders == null)
                    allFolders = new Dictionary<long, Dictionary<long, dynamic>>();
                // The root is renamed here so that its path and the root name its children see
                // agree.
                if (folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT)
                    folder.Name = "Partition(exFAT)";
                // The path is built before storing, which is why the root cannot find itself in
                // _allFolders in ReadPath.
                ReadPath(folder);
                // On a number clash the folder takes fresh numbers from _nodeIterator until it
                // finds a free one. For example, if 12 is taken and the iterator is at 40, the
                // folder becomes 40 and the iterator moves to 41.
                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    folder.FolderID.FolderNodeNumber = _nodeIterator++;
                if (!_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    _allFolders.Add(folder.FolderID.FolderNodeNumber, (Dictionary<long, dynamic>)null);
                if (allFolders[folder.FolderID.FolderNodeNumber] == null)
                    allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<long, dynamic>();
                // The inner map receives the folder under its own number. Dictionary.Add would
                // throw on a repeated key, but the renumbering above guarantees this key is new.
                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);
                boolReturnType = true;
            }
            return boolReturnType;
        }
        /// <summary>
        /// Adds file object into all file items dictionary object
        /// </summary>
        /// <param name="file">File instance to add</param>
        /// <param name="allFiles">Keeps all file and thier children information</param>
        /// <returns>true if file is added successfully else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool AddFile(SysFile file, ref HashSet<long> allFiles)
        {
            // Builds a file's path, renumbers it if its number clashes with a stored file, then
            // stores it in its parent's inner map and records its number in _allFiles.
            bool boolReturnType = false;
            if (file != null)
            {
                if (allFiles == null)
                    allFiles = new HashSet<long>();
                if (file.FilePath == null)
                    file.FilePath = new List<string>();
                ReadPath(file);
                // File numbers are checked only against _allFiles.
                while (allFiles.Contains(file.FileID.FileNodeNumber))
                    file.FileID.FileNodeNumber = _nodeIterator++;
                if (!_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                    _allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, (Dictionary<long, dynamic>)null);
                if (_allFolders[file.FileID.ParentFolderID.FolderNodeNumber] == null)
                    _allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<long, dynamic>();
                // The parent key is created on demand, although RaiseFileFoundEvent calls this
                // only when the parent is the root or already stored.
                _allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                _allFiles.Add(file.FileID.FileNodeNumber);
                /*Add to files dictionary*/
                boolReturnType = true;
            }
            return boolReturnType;
        }
        /// <summary>                                                                                                  
        /// Adds the folder into pending state, this happens when given folder parent entry is still not discoverd. When coming to this method, it means that the current folder consider is an orphan folder.
        /// </summary>
        /// <param name="currentFolder">Orphan folder being processed currently</param>
        /// <returns>true if pending entry has been created successfully else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool AddFolderToPendingState(SysFolder currentFolder, uint clusterNumber)
        {
            // Queues a folder's first cluster for reading, keyed by the folder's current node
            // number. The number must not already be queued, because Dictionary.Add throws on a
            // repeated key in either map.
            bool boolReturnType = true;
            if (_allPendingFolders == null)
                _allPendingFolders = new Dictionary<long, SysFolder>();
            /*Adds the folder into pending state, this happens when given folder parent entry is still not discoverd. When coming to this method, it means that the current folder consider is an orphan folder.*/
            _allPendingFolders.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder);
            if (_allPendingFolderClusters == null)
                _allPendingFolderClusters = new Dictionary<long, uint>();
            /*Adds the clustr number into pending state, this happens when given folder parent entry is still not discoverd. When coming to this method, it means that the current folder*/
            _allPendingFolderClusters.Add(currentFolder.FolderID.FolderNodeNumber, clusterNumber);

            return boolReturnType;
        }
        /// <summary>
        /// Reads the root directory for the current partition and adds the relevent entries into tree is found. 
        /// </summary>
        /// <returns>true if read is successful else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ReadRootDirectory()
        {
            // Reads only the first root cluster here; ReadAllEntries follows the FAT chain for the
            // rest.
            bool boolReturnType = false;
            long rootDirectoryOffset;
            boolReturnType = GetRootDirectoryDiskOffset(_volumeBootRecord, out rootDirectoryOffset);
            if (boolReturnType == true)
            {
                byte[] buffer = null;
                boolReturnType = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryOffset, out buffer, (int)_currentPartitionInfo.BytesPerCluster);
                if (boolReturnType == true)
                {
                    // The chain is followed from RootDirectoryFirstCluster, even when a configured
                    // start cluster changed the offset of this first read.
                    boolReturnType = ReadAllEntries(ref buffer, RootFolderNodeNumberInexFAT, _volumeBootRecord.Value.RootDirectoryFirstCluster);
                }
            }
            return boolReturnType;
        }
        /// <summary>
        /// Processes pending folders and adds the relevent entries for these folders
        /// </summary>
        /// <param name="pendingFolders">Contains all folders which are not yet proecessed</param>
        /// <param name="pendingFoldersCluster">Contains all clusers which are not yet proecessed</param>
        /// <returns>Returns true if successful else flase</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ProcessPendingFolders(Dictionary<long, SysFolder> pendingFolders, Dictionary<long, uint> pendingFoldersCluster)
        {
            // Drains the folder queue. Each pass removes one folder, reads its first cluster and
            // lets ReadAllEntries queue the subfolders found there, until the queue is empty or
            // the scan is stopped.
            bool boolReturnType = true;
            SysFolder currentFolder = null;
            long folderNodeNumber = -1;
            uint currentCluster = 0;
            // Progress uses the queue size at entry plus one as the total. Folders queued later
            // are not counted, so the ratio can pass 100.
            var totalFolderCount = 1;
            var completedFolderCount = 1;
            if (pendingFolders != null && pendingFolders.Count > 0)
                totalFolderCount = pendingFolders.Count + 1;
            var percentage = 0;
            while (pendingFolders != null && pendingFolders.Count > 0)
            {
                if (_isStopScan)
                {
                    break;
                }
                completedFolderCount++;
                // With 4 folders queued at the start the total is 5. The first pass reports 40,
                // the fourth would give 100 and is shown as 90, and later passes give 120 and
                // above, which are not reported.
                percentage = (int)((completedFolderCount * 100.0) / totalFolderCount);
                if (eUpdatePercent != null)
                {
                    if (percentage >= 0 && percentage <= 100)
                    {
                        if (percentage == 100)
                            percentage = 90;
                        eUpdatePercent(percentage);
                    }
                }
                // Takes the key that enumerates last and removes it below, so each pass picks a
                // different folder.
                folderNodeNumber = pendingFolders.Keys.ElementAt(pendingFolders.Keys.Count - 1);// take care as we remove them below
                if (pendingFolders.ContainsKey(folderNodeNumber))
                {
                    currentFolder = pendingFolders[folderNodeNumber];
                    boolReturnType = pendingFolders.Remove(currentFolder.FolderID.FolderNodeNumber);
                }

                // If no cluster is queued for this number, currentCluster keeps the value from the
                // previous pass.
                if (pendingFoldersCluster != null && pendingFoldersCluster.Count > 0 && pendingFoldersCluster.ContainsKey(folderNodeNumber))
                {
                    currentCluster = pendingFoldersCluster[folderNodeNumber];
                    boolReturnType = pendingFoldersCluster.Remove(folderNodeNumber);
                }
                // Clusters 0 and 1 and end-of-chain values are not read, so a folder whose first
                // cluster is 0 is skipped.
                if (IsClusterChainEnd(currentCluster) == false)
                {
                    if (_allProcessedFolderNodeNumbers == null)
                        _allProcessedFolderNodeNumbers = new List<long>();
                    // A folder number is read once per scan, even if it is queued again.
                    if (_allProcessedFolderNodeNumbers.Contains(folderNodeNumber) == false)
                    {
                        _allProcessedFolderNodeNumbers.Add(folderNodeNumber);
                        long diskOffset = -1;
                        boolReturnType = GetDiskOffsetFrom(_volumeBootRecord, currentCluster, out diskOffset);
                        if (boolReturnType == true)
                        {
                            byte[] buffer = null;
                            boolReturnType = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out buffer, (int)_currentPartitionInfo.BytesPerCluster);
                            if (boolReturnType == true)
                            {
                                // The folder's deleted state carries over to the entries read from
                                // its clusters.
                                boolReturnType = ReadAllEntries(ref buffer, folderNodeNumber, currentCluster, currentFolder.Deleted);
                            }
                        }
                    }
                }
            }
            return boolReturnType;
        }

        /// <summary>
        /// Reads all file and folder items from given buffer
        /// </summary>
        /// <param name="buffer">Buffer which contains file and folder items</param>
        /// <param name="parentNodeNumber">Parent node number of the current file or folder</param>
        /// <param name="currentClusterNumber">Current cluster for a given folder</param>
        /// <param name="isDeleted">Indicates if the file or foder read is deleted or not</param>
        /// <param name="isOtherCluster">Tells if the read buffer is from second cluster onwards</param>
        /// <param name="previousNode">Contains previous file or folder for lenthy file or folder names</param>
        /// <param name="previousNameLength">Contains length of the name for previous file or folder</param>
        /// <param name="previousClusterAddressOfFirstDataBlock">Contains the first cluster number for the previous file</param>
        /// <param name="previousDataLength">Contains data length for the previous file</param>
        /// <param name="previousName">Contains previous file name, in case of lenthy file or folder</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ReadAllEntries(ref byte[] buffer, long parentNodeNumber, uint currentClusterNumber, bool isDeleted = false, bool isOtherCluster = false, object previousNode = null,
            byte previousNameLength = 0, uint previousClusterAddressOfFirstDataBlock = 0, long previousDataLength = -1, string previousName = "")
        {
            // Walks 32-byte directory entries and assembles each entry set of file, stream
            // extension and name entries into a folder or file object. When the buffer is used up
            // it follows the FAT into the next cluster. An entry set cut by a cluster boundary is
            // resumed through the previous* parameters of the recursive call.
            bool boolReturnType = true;
            if (buffer != null && buffer.Length > 0)
            {
                int startIndex = 0;
                // State of an unfinished entry set from the previous cluster, or empty values on a
                // fresh start.
                object currentNode = previousNode;
                byte nameLength = previousNameLength;
                uint clusterAddressOfFirstDataBlock = previousClusterAddressOfFirstDataBlock;
                long dataLength = previousDataLength;
                string name = previousName;
                /*an entry set begun in the previous cluster keeps the checks of the entries read there*/
                byte completionCheck = (byte)(previousNode is SysFile || previousNode is SysFolder ? (previousNameLength > 0 ? 0x3 : 0x1) : 0);
                // Bits of completionCheck: 1 marks the file entry, 2 the stream extension and 4 a
                // complete name. A value of 7 means the set is ready to emit.
                while (startIndex + 32 <= buffer.Length)
                {
                    if (_isStopScan)
                    {
                        break;
                    }
                    // 0x85 is a file directory entry in use. 0x05, 0x40 and 0x41 are 0x85, 0xC0
                    // and 0xC1 with the in-use bit 0x80 cleared, so deleted entry sets are
                    // assembled in the same way. Any other entry type, such as the label entry,
                    // matches no branch and is stepped over.
                    if (buffer[startIndex] == 0x85)
                    {
                        completionCheck |= 1 << 0;
                        InitializeFileDirectoryEntry(buffer, startIndex, parentNodeNumber, ref currentNode, isDeleted);
                    }
                    else if (buffer[startIndex] == 0x05)
                    {
                        // A deleted file entry yields a deleted object whatever the parent's
                        // state.
                        completionCheck |= 1 << 0;
                        InitializeFileDirectoryEntry(buffer, startIndex, parentNodeNumber, ref currentNode, true);
                    }
                    else if (buffer[startIndex] == 0xc0 || buffer[startIndex] == 0x40)
                    {
                        /*Set Stream extension check 1-> 0010*/
                        completionCheck |= 1 << 1;
                        // Takes the name length, first cluster and size, and sets _isNoFatChain
                        // for the conversion that follows.
                        InitializeStreamExtensionDirectory(buffer, startIndex,out nameLength,out clusterAddressOfFirstDataBlock,out dataLength);
                    }
                    else if (buffer[startIndex] == 0xc1 || buffer[startIndex] == 0x41)
                    {
                        /*file name long form*/
                        name = name + System.Text.Encoding.Unicode.GetString(buffer, startIndex + 2, 30);
                        // Each name entry carries up to 15 UTF-16 characters after its two header
                        // bytes. The NULs padding the last entry are removed, so a 20-character
                        // name is gathered from two entries as 15 + 5.
                        name = name.Replace("\0", string.Empty);
                        _partialName = name;
                        // The name counts as complete when the next slot is not another name
                        // entry. At the last slot of the buffer it counts as complete when the
                        // gathered length reaches the stated length; otherwise the set stays open
                        // and carries into the next cluster.
                        if (nameLength > 0)
                        {
                            if (startIndex + 32 < buffer.Length)
                            {
                                var boolIsMultipleNameBlock = false;
                                if (buffer[startIndex + 32] == 0xc1)
                                    boolIsMultipleNameBlock = true;
                                if (buffer[startIndex + 32] == 0x41)
                                    boolIsMultipleNameBlock = true;
                                if (!boolIsMultipleNameBlock)
                                    completionCheck |= 1 << 2;
                            }
                            else if (name.Length >= nameLength)
                                completionCheck |= 1 << 2;
                        }
                    }

                    // On completion the object gets its name. A folder is stored or parked and its
                    // first cluster queued; a file gets its size, first cluster and data runs
                    // before its event.
                    if ((completionCheck & 0x7) == 0x7)
                    {
                        if (currentNode != null)
                        {
                            if (currentNode is SysFolder)
                            {
                                var currentFolder = currentNode as SysFolder;
                                currentFolder.ShortName = name;
                                currentFolder.Name = name;
                                // The found-event runs first because AddFolder may renumber the
                                // folder, and the queue must use the final number.
                                RaiseFolderFoundEvent(currentFolder);
                                /*continue the folder search*/
                                /*start adding to the dictionary and find parent add to the parent folder and make clustor addresses as queue items */
                                AddFolderToPendingState(currentFolder, clusterAddressOfFirstDataBlock);
                            
                            }
                            else if (currentNode is SysFile)
                            {
                                var currentFile = currentNode as SysFile;
                                currentFile.ShortName = name;
                                currentFile.Name = name;
                                // Size on disk is set to the logical size from the stream
                                // extension, not rounded up to whole clusters.
                                currentFile.SizeOnDisk = currentFile.ActualSize = dataLength;
                                currentFile.IsDataResident = false;
                                // ReaderStream holds the first cluster number, which the data-run
                                // conversion starts from.
                                currentFile.ReaderStream = clusterAddressOfFirstDataBlock;
                                List<DataRunAttribute> dataRuns = null;
                                boolReturnType = ConvertexFATFileClustersChainToDataRuns(currentFile, out dataRuns);
                                currentFile.VMReaderStream = dataRuns;
                                RaiseFileFoundEvent(currentFile);
                            }
                        }
                        // Clearing the state ends the set, so the next file entry starts a new
                        // object.
                        currentNode = null;
                        nameLength = 0;
                        clusterAddressOfFirstDataBlock = 0;
                        dataLength = 0;
                        name = "";
                        completionCheck = 0;
                    }
                    // A 0x00 type with no open set marks the end of the directory. Breaking leaves
                    // startIndex short of the buffer end, so no further cluster is read.
                    if (buffer[startIndex] == 0x00 && completionCheck == 0)
                    {
                        /*Indicates the end of folder structure, do not read any further*/
                        break;
                    }
                    startIndex += 32;
                }
                // Only a fully walked buffer leads to the next cluster. The next number comes from
                // the FAT, and an end marker or a failed lookup stops the walk here.
                if (startIndex >= buffer.Length)
                {
                    var nextClusterNumber = EndOfClusterChain4;
                    /*read from disk and check if it is in fat cluster chain*/
                    boolReturnType = ReadNextClusterFromFAT(currentClusterNumber, out nextClusterNumber);
                    /*addup to the buffer and analyze next folder's content*/
                    if (!IsClusterChainEnd(nextClusterNumber))
                    {
                        long diskOffset = -1;
                        boolReturnType = GetDiskOffsetFrom(_volumeBootRecord, nextClusterNumber, out diskOffset);
                        if (boolReturnType)
                        {
                            boolReturnType = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out buffer, (int)_currentPartitionInfo.BytesPerCluster);
                            // The open entry set is passed on, so a name split across clusters is
                            // finished in the next one. buffer now refers to the new cluster, and
                            // because it is passed by reference the caller sees that too.
                            if (boolReturnType)
                                ReadAllEntries(ref buffer, parentNodeNumber, nextClusterNumber, isDeleted, true, currentNode, nameLength, clusterAddressOfFirstDataBlock, dataLength, name);
                        }
                    }
                }
            }
            return boolReturnType;
        }
        /// <summary>
        /// Scans the  partitions to analyze all the file ans folder item and return the information
        /// </summary>
        /// <param name="p_objScanParams">Scan parameters</param>
        /// <returns>true if operation is successful else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public bool FormattedScan(FSReaderScanParams p_objScanParams)
        {
            // Reads the tree from the root as NormalScan does, but with the root keyed by its disk
            // offset, then sweeps every remaining cluster of the volume. Returns false if the root
            // cannot be read; otherwise it returns the sweep's result.
            _isStopScan = false;
            bool boolReturnType = false;
            Reset();
            boolReturnType = ReadRootDirectoryFormattedScan();
            if (boolReturnType == true)
            {
                boolReturnType = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);
                // The queue is emptied before the sweep, which starts each directory it finds with
                // an empty queue.
                if (_allPendingFolders != null)
                    _allPendingFolders.Clear();
                if (_allPendingFolderClusters != null)
                    _allPendingFolderClusters.Clear();
                boolReturnType = TraverseRemainingBlockInChunks();
                // Static flag on RawDataReader, set once a pass over the volume has run, including
                // a pass that StopScan ended early.
                RawDataReader.m_IsFirstSweepThroughVolumeComplete = true;
            }
            return boolReturnType;
        }

        /// <summary>
        /// Creates root fodler for the scan enginer on demand
        /// </summary>
        /// <param name="folderNodeNumber">Folder node number</param>
        /// <returns>Returns true if success else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool CreateRootFolder(long folderNodeNumber)
        {
            // Root for the formatted scan: both the node number and the parent are the root
            // directory's disk offset, which makes it pass the top-level test.
            bool boolReturnType = true;
            SysFolder rootFolderInfo = new SysFolder();
            rootFolderInfo.Name = "Partition";
            rootFolderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + rootFolderInfo.Name + "(exFAT)";
            rootFolderInfo.FolderType = SysFolderType.Normal;
            rootFolderInfo.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), folderNodeNumber.ToString());
            rootFolderInfo.FolderID.FolderNodeNumber = folderNodeNumber;
            rootFolderInfo.ParentFolderID = folderNodeNumber;
            RaiseFolderFoundEventFormattedScan(rootFolderInfo);
            return boolReturnType;
        }
        /// <summary>
        /// Create orphan folder on demand for scan engine
        /// </summary>
        /// <param name="parentFolderNodeNumber">Parent folder node number</param>
        /// <returns>Returns true if operation is successful else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool CreateOrphanFolder(long parentFolderNodeNumber)
        {
            bool boolReturnType = true;
            SysFolder orphanFolderInfo = new SysFolder();
            orphanFolderInfo.Name = "Orphan-Folder";
            orphanFolderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + orphanFolderInfo.Name;
            orphanFolderInfo.FolderType = SysFolderType.Normal;
            orphanFolderInfo.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), OrphanFolderNodeNumber.ToString());
            orphanFolderInfo.FolderID.FolderNodeNumber = OrphanFolderNodeNumber;
            // The parent is the root offset, so the orphan folder is accepted as top-level.
            orphanFolderInfo.ParentFolderID = parentFolderNodeNumber;
            RaiseFolderFoundEventFormattedScan(orphanFolderInfo);
            return boolReturnType;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]private bool CreateRawFilesDirectory()
        {
            // Creates the Raw Files folder under the root, marked deleted, with node number
            // Common.RawFilesParentFolderID; the extension folders hang under it.
            bool boolReturnType = true;
            SysFolder rawFilesSub = new SysFolder();
            rawFilesSub.Deleted = true;
            rawFilesSub.Name = "Raw Files";
            rawFilesSub.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + rawFilesSub.Name;
            rawFilesSub.FolderType = SysFolderType.Normal;
            rawFilesSub.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), Common.RawFilesParentFolderID.ToString());
            rawFilesSub.FolderID.FolderNodeNumber = Common.RawFilesParentFolderID;
            rawFilesSub.ParentFolderID = _rootDirectoryOffsetFormattedScan;
            RaiseFolderFoundEventFormattedScan(rawFilesSub);
            // Set even if the folder was not stored, so creation is attempted once per scan.
            m_boolIsRawFilesNodeCreated = true;
            return boolReturnType;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]private bool CreateExtensionFolder(int p_intFileTypeID, string p_strFileName)
        {
            // Creates one folder per recovered file type under Raw Files, named after the file
            // name's extension in upper case. For example, photo.jpg gives JPG, and a name without
            // a dot gives the whole name. Exceptions are logged and reported as false.
            bool boolReturnType = false;
            try
            {
                SysFolder rawFilesSub = new SysFolder();
                rawFilesSub.Deleted = true;
                rawFilesSub.Name = p_strFileName.Substring(p_strFileName.LastIndexOf(".") + 1).ToUpper();
                rawFilesSub.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + rawFilesSub.Name;
                rawFilesSub.FolderType = SysFolderType.Normal;
                rawFilesSub.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), (RawDataReader.InverseID(p_intFileTypeID)).ToString());
                // The folder's node number is derived from the file type id through
                // RawDataReader.InverseID. AssignParentFolderToFile derives the same number, which
                // ties each recovered file to its folder.
                rawFilesSub.FolderID.FolderNodeNumber = RawDataReader.InverseID(p_intFileTypeID);
                rawFilesSub.ParentFolderID = Common.RawFilesParentFolderID;
                RaiseFolderFoundEventFormattedScan(rawFilesSub);
                boolReturnType = true;
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex);
            }
            return boolReturnType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]private void AssignParentFolderToFile(int p_intFileTypeID, SysFile p_objFileFromRaw)
        {
            // Puts a recovered file under the folder for its type. It gets a fresh FileID with the
            // next node number, a parent id from the same InverseID value and the deleted mark,
            // then goes through the formatted found-event.
            long lngParentFolderNodeNumber = -1;
            lngParentFolderNodeNumber = RawDataReader.InverseID(p_intFileTypeID);
            p_objFileFromRaw.Deleted = true;
            p_objFileFromRaw.FileID = new FileID();
            p_objFileFromRaw.FileID.FileNodeNumber = _nodeIterator;
            p_objFileFromRaw.FileID.ParentFolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), lngParentFolderNodeNumber.ToString());
            _nodeIterator++;
            RaiseFileFoundEventFormattedScan(p_objFileFromRaw);
        }

        /// <summary>
        /// Returns true if a path has been read properly
        /// </summary>
        /// <param name="node">Path to be read</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ReadPathFormattedScan(dynamic node)
        {
            // Same climb as ReadPath, with the formatted scan's root offset in place of node 0.
            // For example, an extension folder JPG under Raw Files gives
            // \label\Partition(exFAT)\Raw Files\JPG.
            bool boolReturnType = false;
            if (node is SysFolder)
            {
                var folderInfo = node as SysFolder;
                if (folderInfo.PathSequence == null)
                    folderInfo.PathSequence = new Dictionary<long, string>();

                if (folderInfo.ParentFolderID == _rootDirectoryOffsetFormattedScan)
                {
                    if (folderInfo.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    {
                        folderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)";
                    }
                    else
                    {
                        folderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)" + @"\" + folderInfo.Name;
                    }
                    folderInfo.PathSequence.Add(folderInfo.FolderID.FolderNodeNumber, folderInfo.Name);

                    if (_allFolders.ContainsKey(folderInfo.ParentFolderID))
                    {
                        folderInfo.PathSequence.Add(folderInfo.ParentFolderID, (_allFolders[folderInfo.ParentFolderID][folderInfo.ParentFolderID] as SysFolder).Name);
                    }
                }
                else
                {
                    boolReturnType = true;
                    var strParentFolderName = "";
                    // The orphan folder lookup needs CreateOrphanFolder(long) to have run, which
                    // ReadRootDirectoryFormattedScan does before reading any entries.
                    var parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                    if (_allFolders.ContainsKey(folderInfo.ParentFolderID))
                        parentFolder = _allFolders[folderInfo.ParentFolderID][folderInfo.ParentFolderID] as SysFolder;
                    folderInfo.PathSequence.Add(folderInfo.FolderID.FolderNodeNumber, folderInfo.Name);
                    while (boolReturnType == true)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }
                        if (parentFolder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                        {
                            folderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)" + strParentFolderName + @"\" + folderInfo.Name;
                            folderInfo.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                            break;
                        }
                        else
                        {
                            strParentFolderName = @"\" + parentFolder.Name + strParentFolderName;
                            folderInfo.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                            if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                                parentFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                folderInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + parentFolder.FolderPath + @"\" + folderInfo.Name;
                                folderInfo.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                                break;
                            }
                        }
                    }
                    boolReturnType = true;
                }
            }
            else if (node is SysFile)
            {
                /*Parent folder will be root folder and file will be on root folder*/
                var fileInfo = node as SysFile;
                var folderInfo = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                if (_allFolders.ContainsKey(fileInfo.FileID.ParentFolderID.FolderNodeNumber))
                {
                    folderInfo = _allFolders[fileInfo.FileID.ParentFolderID.FolderNodeNumber][fileInfo.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                }
                if (folderInfo.ParentFolderID == _rootDirectoryOffsetFormattedScan)
                {
                    if (folderInfo.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    {
                        fileInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)" + @"\" + fileInfo.Name;
                    }
                    else
                    {
                        fileInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)" + @"\" + folderInfo.Name + @"\" + fileInfo.Name;
                    }
                }
                else
                {
                    boolReturnType = true;
                    var strParentFolderName = "";
                    var parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                    if (_allFolders.ContainsKey(folderInfo.ParentFolderID))
                        parentFolder = _allFolders[folderInfo.ParentFolderID][folderInfo.ParentFolderID] as SysFolder;
                    while (boolReturnType == true)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }
                        if (parentFolder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                        {
                            fileInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + "Partition(exFAT)" + strParentFolderName + @"\" + folderInfo.Name + @"\" + fileInfo.Name;
                            break;
                        }
                        else
                        {
                            strParentFolderName = @"\" + parentFolder.Name + strParentFolderName;
                            if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                                parentFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                fileInfo.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + parentFolder.FolderPath + @"\" + fileInfo.Name;
                                break;
                            }
                        }
                    }
                    boolReturnType = true;
                }
                if (fileInfo.FilePath == null)
                    fileInfo.FilePath = new List<string>();
                fileInfo.FilePath.Add(fileInfo.FolderPath);
            }
            return boolReturnType;
        }
        /// <summary>
        /// Adds folder to VM's folder node
        /// </summary>
        /// <param name="folder"> SysFolder item to be added</param>
        /// <param name="allFolders"> All folders as in <FOLDER NODE NUMBER,<CHILD NODE NUMBER, SysFolder instance>></param>
        /// <returns>Returns true if folder has been added successfully else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool AddFolderFormattedScan(SysFolder folder, ref Dictionary<long, Dictionary<long, dynamic>> allFolders)
        {
            // Stores a folder as AddFolder does, but first rejects one whose computed path is
            // already in RegisteredPath, returning false. The path of each stored folder is then
            // registered.
            bool boolReturnType = false;
            if (folder != null)
            {
                if (allFolders == null)
                    allFolders = new Dictionary<long, Dictionary<long, dynamic>>();
                if (folder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    folder.Name = "Partition(exFAT)";
                ReadPathFormattedScan(folder);
                if (RegisteredPath != null && RegisteredPath.Count > 0)
                {
                    foreach (var path in RegisteredPath)
                    {
                        if (string.Equals(path, folder.FolderPath))
                            return false;
                    }
                }

                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    folder.FolderID.FolderNodeNumber = _nodeIterator++;
                if (!_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    _allFolders.Add(folder.FolderID.FolderNodeNumber, (Dictionary<long, dynamic>)null);
                if (allFolders[folder.FolderID.FolderNodeNumber] == null)
                    allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<long, dynamic>();
                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);
                if (RegisteredPath == null)
                    RegisteredPath = new List<string>();
                if (RegisteredPath != null)
                RegisteredPath.Add(folder.FolderPath);
                boolReturnType = true;
            }
            return boolReturnType;
        }
        /// <summary>
        /// Raises folder found event on demand
        /// </summary>
        /// <param name="folder">SysFolder to invoke the event</param>
        [MethodImpl(MethodImplOptions.NoInlining)]private void RaiseFolderFoundEventFormattedScan(SysFolder folder)
        {
            // Same routing as RaiseFolderFoundEvent, with the root offset as the top-level marker.
            // The event and the Folders row follow the parent test, whatever
            // AddFolderFormattedScan returns.
            var boolIsNormalFolder = false;
            var boolIsPendingFolder = false;
            var boolIsDuplicateFolder = false;
            if (folder != null)
            {
                if (_allFolders == null)
                    _allFolders = new Dictionary<long, Dictionary<long, dynamic>>();
                if (folder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan || folder.ParentFolderID == _rootDirectoryOffsetFormattedScan || _allFolders.ContainsKey(folder.ParentFolderID))
                {
                    AddFolderFormattedScan(folder, ref _allFolders);
                    eFolderFoundEvent?.Invoke(folder);
                    boolIsNormalFolder = true;
                }
                else
                {
                    if (_allPendingFolders == null)
                        _allPendingFolders = new Dictionary<long, SysFolder>();
                    boolIsPendingFolder = true;
                    if (!_allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        _allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    }
                    else
                        boolIsPendingFolder = true;

                    if (_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        if (_allDuplicateFolders == null)
                            _allDuplicateFolders = new Dictionary<long, SysFolder>();
                        _allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                        boolIsDuplicateFolder = true;
                    }
                }
                // Rows are written for either the exFAT or the FAT32 CSV setting.
                if (ConfigurationSettings.IsCSVReportGeneratedForexFAT || ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                {
                    if (boolIsNormalFolder)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.Folders].AddRow(folder);
                    }
                    if (boolIsDuplicateFolder)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFolders].AddRow(folder);
                    }
                    if (boolIsPendingFolder)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFolders].AddRow(folder);
                    }
                }
            }
        }
        /// <summary>
        /// Adds file object into VM's folder node
        /// </summary>
        /// <param name="file">File instance to add to folder node</param>
        /// <param name="allFiles">All files as in <PARENT FOLDER NODE NUMBER, <FILE NODE NUMBER, SysFile>></param>
        /// <returns>Returns true if file is added successfully else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool AddFileFormattedScan(SysFile file, ref HashSet<long> allFiles)
        {
            // Stores a file as AddFile does, but rejects it with false when its path is already
            // registered; the stored file's path is then registered.
            bool boolReturnType = false;
            if (file != null)
            {
                if (allFiles == null)
                    allFiles = new HashSet<long>();
                if (file.FilePath == null)
                    file.FilePath = new List<string>();
                ReadPathFormattedScan(file);
                if (RegisteredPath != null && RegisteredPath.Count > 0)
                {
                    foreach (var path in RegisteredPath)
                    {
                        if (string.Equals(path, file.FolderPath))
                            return false;
                    }
                }
                while (allFiles.Contains(file.FileID.FileNodeNumber))
                    file.FileID.FileNodeNumber = _nodeIterator++;
                if (!_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                    _allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, (Dictionary<long, dynamic>)null);
                if (_allFolders[file.FileID.ParentFolderID.FolderNodeNumber] == null)
                    _allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<long, dynamic>();
                _allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                _allFiles.Add(file.FileID.FileNodeNumber);
                if (RegisteredPath == null)
                    RegisteredPath = new List<string>();
                if (RegisteredPath != null)
                RegisteredPath.Add(file.FolderPath);
                boolReturnType = true;
            }
            return boolReturnType;
        }

        /// <summary>
        /// Raises file found event formatted scan
        /// </summary>
        /// <param name="file">SysFile object to raise file found event</param>
        [MethodImpl(MethodImplOptions.NoInlining)]private void RaiseFileFoundEventFormattedScan(SysFile file)
        {
            // Routes a file as RaiseFileFoundEvent does, with the formatted root offset as the
            // top-level parent.
            var boolIsNormalFile = false;
            var boolIsPendingFile = false;
            var boolIsDuplicateFile = false;
            if (file != null)
            {
                if (_allFiles == null)
                    _allFiles = new HashSet<long>();
                if (file.FileID.ParentFolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan || _allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    AddFileFormattedScan(file, ref _allFiles);
                    boolIsNormalFile = true;
                    eFileFoundEvent?.Invoke(file);
                }
                else
                {
                    if (_allPendingFiles == null)
                        _allPendingFiles = new Dictionary<long, SysFile>();
                    boolIsPendingFile = true;
                    if (!_allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        _allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }
                    if (_allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        if (_allDuplicateFiles == null)
                            _allDuplicateFiles = new Dictionary<long, SysFile>();
                        _allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);
                        boolIsDuplicateFile = true;
                    }
                }
                if (ConfigurationSettings.IsCSVReportGeneratedForexFAT || ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                {
                    if (boolIsNormalFile)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.Files].AddRow(file);
                    }
                    if (boolIsDuplicateFile)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFiles].AddRow(file);
                    }
                    if (boolIsPendingFile)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFiles].AddRow(file);
                    }
                }
            }
        }
        /// <summary>
        /// Reads root directory in formatted scan
        /// </summary>
        /// <returns>True if root directory has been successfully read else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ReadRootDirectoryFormattedScan()
        {
            // Reads the root's first cluster, marks its offset as processed and records it as the
            // formatted root number. It then registers the root and orphan folders before reading
            // entries, since entry processing needs both.
            bool boolReturnType = false;
            long rootDirectoryOffset;
            boolReturnType = GetRootDirectoryDiskOffset(_volumeBootRecord, out rootDirectoryOffset);
            if (boolReturnType == true)
            {
                byte[] buffer = null;
                boolReturnType = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryOffset, out buffer, (int)_currentPartitionInfo.BytesPerCluster);
                // The set is created here first. The sweep later calls Contains on it without a
                // null check, so this must run before TraverseRemainingBlockInChunks.
                if (_allProcessedDiskOffsets == null)
                    _allProcessedDiskOffsets = new HashSet<long>();
                if (_allProcessedDiskOffsets.Contains(rootDirectoryOffset) == false)
                    _allProcessedDiskOffsets.Add(rootDirectoryOffset);
                // Must be set before CreateRootFolder, whose parent test compares against it.
                _rootDirectoryOffsetFormattedScan = rootDirectoryOffset;
                boolReturnType = CreateRootFolder(rootDirectoryOffset);
                if (boolReturnType == true)
                {
                    boolReturnType = CreateOrphanFolder(rootDirectoryOffset);
                    if (boolReturnType == true)
                    {
                        // Entries of the root get the root offset as their parent number.
                        boolReturnType = ReadAllEntriesFormattedScan(ref buffer, rootDirectoryOffset, _volumeBootRecord.Value.RootDirectoryFirstCluster);
                    }
                }
            }
            return boolReturnType;
        }
        /// <summary>
        /// Reads all file and folder items from given buffer in formatted scan
        /// </summary>
        /// <param name="buffer">Buffer which contains file and folder items</param>
        /// <param name="parentNodeNumber">Parent node number of the current file or folder</param>
        /// <param name="currentClusterNumber">Current cluster for a given folder</param>
        /// <param name="isDeleted">Indicates if the file or foder read is deleted or not</param>
        /// <param name="isOtherCluster">Tells if the read buffer is from second cluster onwards</param>
        /// <param name="previousNode">Contains previous file or folder for lenthy file or folder names</param>
        /// <param name="previousNameLength">Contains length of the name for previous file or folder</param>
        /// <param name="previousClusterAddressOfFirstDataBlock">Contains the first cluster number for the previous file</param>
        /// <param name="previousDataLength">Contains data length for the previous file</param>
        /// <param name="previousName">Contains previous file name, in case of lenthy file or folder</param>
        /// <returns>True if buffer has been read properly else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ReadAllEntriesFormattedScan(ref byte[] buffer, long parentNodeNumber, uint currentClusterNumber, bool isDeleted = false, bool isOtherCluster = false, object previousNode = null,
            byte previousNameLength = 0, uint previousClusterAddressOfFirstDataBlock = 0, long previousDataLength = -1, string previousName = "")
        {
            // Same entry-set assembly as ReadAllEntries, with two differences: a deleted file
            // entry that throws ends the buffer, and every cluster of each file's data runs is
            // remembered so the sweep skips file data.
            bool boolReturnType = true;
            if (buffer != null && buffer.Length > 0)
            {
                int startIndex = 0;
                object currentNode = previousNode;
                byte nameLength = previousNameLength;
                uint clusterAddressOfFirstDataBlock = previousClusterAddressOfFirstDataBlock;
                long dataLength = previousDataLength;
                string name = previousName;
                /*an entry set begun in the previous cluster keeps the checks of the entries read there*/
                byte completionCheck = (byte)(previousNode is SysFile || previousNode is SysFolder ? (previousNameLength > 0 ? 0x3 : 0x1) : 0);
                while (startIndex + 32 <= buffer.Length)
                {
                    if (_isStopScan)
                    {
                        break;
                    }
                    if (buffer[startIndex] == 0x85)
                    {
                        completionCheck |= 1 << 0;
                        InitializeFileDirectoryEntry(buffer, startIndex, parentNodeNumber, ref currentNode, isDeleted);
                    }
                    else if (buffer[startIndex] == 0x05)
                    {
                        completionCheck |= 1 << 0;
                        try
                        {
                            InitializeFileDirectoryEntry(buffer, startIndex, parentNodeNumber, ref currentNode, true);
                        }
                        catch (Exception)
                        {
                            // Reports success and leaves the rest of this buffer unread; any open
                            // entry set and later clusters are dropped.
                            return true;
                        }
                    }
                    else if (buffer[startIndex] == 0xc0 || buffer[startIndex] == 0x40)
                    {
                        /*Set Stream extension check 1-> 0010*/
                        completionCheck |= 1 << 1;

                        InitializeStreamExtensionDirectory(buffer, startIndex, out nameLength, out clusterAddressOfFirstDataBlock, out dataLength);
                    }
                    else if (buffer[startIndex] == 0xc1 || buffer[startIndex] == 0x41)
                    {
                        /*file name long form*/
                        name = name + System.Text.Encoding.Unicode.GetString(buffer, startIndex + 2, 30);
                        name = name.Replace("\0", string.Empty);
                        _partialName = name;
                        if (nameLength > 0)
                        {
                            if (startIndex + 32 < buffer.Length)
                            {
                                var boolIsMultipleNameBlock = false;
                                if (buffer[startIndex + 32] == 0xc1)
                                    boolIsMultipleNameBlock = true;
                                if (buffer[startIndex + 32] == 0x41)
                                    boolIsMultipleNameBlock = true;
                                if (!boolIsMultipleNameBlock)
                                    completionCheck |= 1 << 2;
                            }
                            else if (name.Length >= nameLength)
                                completionCheck |= 1 << 2;
                        }
                    }

                    if ((completionCheck & 0x7) == 0x7)
                    {
                        if (currentNode != null)
                        {
                            if (currentNode is SysFolder)
                            {
                                var currentFolder = currentNode as SysFolder;
                                currentFolder.ShortName = name;
                                currentFolder.Name = name;
                                RaiseFolderFoundEventFormattedScan(currentFolder);
                                /*continue the folder search*/
                                /*start adding to the dictionary and find parent add to the parent folder and make clustor addresses as queue items */
                                AddFolderToPendingState(currentFolder, clusterAddressOfFirstDataBlock);
                            }
                            else if (currentNode is SysFile)
                            {
                                var currentFile = currentNode as SysFile;
                                currentFile.ShortName = name;
                                currentFile.Name = name;
                                currentFile.SizeOnDisk = currentFile.ActualSize = dataLength;
                                currentFile.IsDataResident = false;
                                currentFile.ReaderStream = clusterAddressOfFirstDataBlock;
                                List<DataRunAttribute> dataRuns = null;
                                boolReturnType = ConvertexFATFileClustersChainToDataRuns(currentFile, out dataRuns);
                                // The disk offset of each data cluster goes into
                                // m_FileDataStartOffsets without repeats, and the sweep compares
                                // cluster offsets against this list.
                                if (dataRuns != null && dataRuns.Count > 0)
                                {
                                    foreach (var dataRun in dataRuns)
                                    {
                                        if (m_FileDataStartOffsets == null)
                                            m_FileDataStartOffsets = new List<long>();
                                        if (!m_FileDataStartOffsets.Contains(dataRun.VCNOffset))
                                            m_FileDataStartOffsets.Add(dataRun.VCNOffset);
                                    }
                                }
                                currentFile.VMReaderStream = dataRuns;
                                RaiseFileFoundEventFormattedScan(currentFile);
                            }
                        }
                        currentNode = null;
                        nameLength = 0;
                        clusterAddressOfFirstDataBlock = 0;
                        dataLength = 0;
                        name = "";
                        completionCheck = 0;
                    }
                    if (buffer[startIndex] == 0x00 && completionCheck == 0)
                    {
                        /*Indicates the end of folder structure, do not read any further*/
                        break;
                    }
                    startIndex += 32;
                }
                if (startIndex >= buffer.Length)
                {
                    var nextClusterNumber = EndOfClusterChain4;
                    /*read from disk and check if it is in fat cluster chain*/
                    boolReturnType = ReadNextClusterFromFAT(currentClusterNumber, out nextClusterNumber);
                    /*addup to the buffer and analyze next folder's content*/
                    if (!IsClusterChainEnd(nextClusterNumber))
                    {
                        long diskOffset = -1;
                        boolReturnType = GetDiskOffsetFrom(_volumeBootRecord, nextClusterNumber, out diskOffset);
                        if (boolReturnType)
                        {
                            boolReturnType = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out buffer, (int)_currentPartitionInfo.BytesPerCluster);
                            if (boolReturnType)
                                ReadAllEntriesFormattedScan(ref buffer, parentNodeNumber, nextClusterNumber, isDeleted, true, currentNode, nameLength, clusterAddressOfFirstDataBlock, dataLength, name);
                        }
                    }
                }
            }
            return boolReturnType;
        }
        /// <summary>
        /// Processes pending folders and adds the relevent entries for these folders in formatted scan
        /// </summary>
        /// <param name="pendingFolders">Contains all folders which are not yet proecessed</param>
        /// <param name="pendingFoldersCluster">Contains all clusers which are not yet proecessed</param>
        /// <returns>Returns true if successful else flase</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ProcessPendingFoldersFormattedScan(Dictionary<long, SysFolder> pendingFolders, Dictionary<long, uint> pendingFoldersCluster)
        {
            // Drains the queue like ProcessPendingFolders, with these differences: it takes the
            // first key each pass, reports no progress, records each read cluster's offset in
            // _allProcessedDiskOffsets and clears the cluster map at the end.
            bool boolReturnType = true;
            SysFolder currentFolder = null;
            long folderNodeNumber = -1;
            uint currentCluster = 0;
            var totalFolderCount = 1;
            var completedFolderCount = 1;
            if (pendingFolders != null && pendingFolders.Count > 0)
                totalFolderCount = pendingFolders.Count + 1;
            var percentage = 0;
            while (pendingFolders != null && pendingFolders.Count > 0)
            {
                if (_isStopScan)
                {
                    break;
                }
                completedFolderCount++;
                percentage = (int)((completedFolderCount * 100.0) / totalFolderCount);
              
                // Takes the key that enumerates first and removes it below.
                folderNodeNumber = pendingFolders.Keys.ElementAt(0);// take care as we remove them below
                if (pendingFolders.ContainsKey(folderNodeNumber))
                {
                    currentFolder = pendingFolders[folderNodeNumber];
                    boolReturnType = pendingFolders.Remove(currentFolder.FolderID.FolderNodeNumber);
                }

                if (pendingFoldersCluster != null && pendingFoldersCluster.Count > 0 && pendingFoldersCluster.ContainsKey(folderNodeNumber))
                {
                    currentCluster = pendingFoldersCluster[folderNodeNumber];
                    boolReturnType = pendingFoldersCluster.Remove(folderNodeNumber);
                }

                if (IsClusterChainEnd(currentCluster) == false)
                {
                    if (_allProcessedFolderNumbers == null)
                        _allProcessedFolderNumbers = new List<long>();
                    if (_allProcessedFolderNumbers.Contains(folderNodeNumber) == false)
                    {
                        _allProcessedFolderNumbers.Add(folderNodeNumber);
                        long diskOffset = -1;
                        boolReturnType = GetDiskOffsetFrom(_volumeBootRecord, currentCluster, out diskOffset);
                        if (boolReturnType == true)
                        {
                            byte[] buffer = null;
                            boolReturnType = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out buffer, (int)_currentPartitionInfo.BytesPerCluster);
                            // The offset is recorded even when the read failed, so the sweep does
                            // not visit that cluster again.
                            if (_allProcessedDiskOffsets == null)
                                _allProcessedDiskOffsets = new HashSet<long>();
                            if (_allProcessedDiskOffsets.Contains(diskOffset) == false)
                                _allProcessedDiskOffsets.Add(diskOffset);
                            if (boolReturnType == true)
                            {
                                // The sixth argument fills previousNode. A bool is neither a file
                                // nor a folder, so reading starts with no open entry set.
                                boolReturnType = ReadAllEntriesFormattedScan(ref buffer, folderNodeNumber, currentCluster, currentFolder.Deleted, false, false);
                            }
                        }
                    }
                }
            }
            // Leftover clusters are cleared so a later batch does not pick them up.
            if(pendingFoldersCluster != null)
                pendingFoldersCluster.Clear();
            return boolReturnType;
        }

        /// <summary>
        /// This function traverses through the whole volume and reads all the remaining cluster in a 32 MB block size. It checks for the occurance of Directory cluster in each cluster. If a directory cluster is found and it contains valid pattern then it will be added to the virtual media node otherwise it will be added to the raw files node.
        /// </summary>
        /// <returns>Returns false if any error occurs</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool TraverseRemainingBlockInChunks()
        {
            // Sweeps the volume from the root directory offset to the end in 32 MiB reads, taking
            // each cluster once. Known file data and already processed clusters are skipped. Every
            // other cluster is searched for FILE0 signatures, then read as an orphan directory
            // when its first three entries form an entry set, or otherwise tried as the start of a
            // raw file.
            bool boolReturnType = false;
            int intFileTypeID = 0;
            long rootDirectoryOffset;
            boolReturnType = GetRootDirectoryDiskOffset(_volumeBootRecord, out rootDirectoryOffset);
            long clusterHeapOffset;
            // The heap start is needed below to turn a cluster's disk offset back into a cluster
            // number.
            GetClusterHeapOffsetInBytes(_volumeBootRecord, out clusterHeapOffset);
            /* calculate start offset for traversal */
            long diskWalkThroughOffset = rootDirectoryOffset;
            // The last sector of the partition is excluded. For example, offset 1,048,576 and
            // 1,073,741,824 bytes give an end of 1,074,789,888.
            long volumeEofOffset = _currentPartitionInfo.Offset + _currentPartitionInfo.TotalSpace - _currentPartitionInfo.BytesPerSectors;

            int percentage = 0;
            if (eUpdatePercent != null) eUpdatePercent(percentage);
            // Clusters before the root directory are not visited.
            while (diskWalkThroughOffset < volumeEofOffset)
            {
                if (_isStopScan)
                {
                    break;
                }

                byte[] buffer = null;
                try
                {
                    // Reads 33,554,432 bytes (32 MiB), or whatever is left before the end.
                    boolReturnType = _storageReaderInstance.GetDataBufferFromDiskOffset(diskWalkThroughOffset, out buffer, (int)Math.Min(33554432L, volumeEofOffset - diskWalkThroughOffset));
                    // A null buffer, like an exception, skips ahead a full 32 MiB step.
                    if (buffer == null)
                    {
                        diskWalkThroughOffset += 33554432L;
                        continue;
                    }
                }
                catch (System.Exception)
                {
                    diskWalkThroughOffset += 33554432L;
                    continue;
                }

                int startIndex = 0;
                // A trailing piece shorter than one cluster is not examined.
                while ((startIndex + _currentPartitionInfo.BytesPerCluster) <= buffer.Length)
                {
                    // Clusters holding data of files already found are neither searched nor read
                    // as directories.
                    if (m_FileDataStartOffsets != null && m_FileDataStartOffsets.Count > 0)
                    {
                        if (m_FileDataStartOffsets.Contains(diskWalkThroughOffset + startIndex))
                        {
                            startIndex += (int)_currentPartitionInfo.BytesPerCluster;
                            continue;
                        }
                    }
                    // Each cluster is copied out so it can be passed by reference to the readers
                    // without changing the chunk.
                    byte[] clusterBuffer = new byte[_currentPartitionInfo.BytesPerCluster];
                    /*copy and examine for a valid folder items*/
                    Array.Copy(buffer, startIndex, clusterBuffer, 0, _currentPartitionInfo.BytesPerCluster);
                    // Relies on the _allProcessedDiskOffsets set created by
                    // ReadRootDirectoryFormattedScan. Offsets already recorded, such as the root
                    // and the first clusters of queued folders, are skipped.
                    if (_allProcessedDiskOffsets.Contains(diskWalkThroughOffset + startIndex) == false)
                    {
                        if (_allProcessedDiskOffsets == null)
                            _allProcessedDiskOffsets = new HashSet<long>();
                        if (_allProcessedDiskOffsets.Contains(diskWalkThroughOffset + startIndex) == false)
                            _allProcessedDiskOffsets.Add(diskWalkThroughOffset + startIndex);
                        else
                        {
                            break;
                        }
                        // The result is overwritten by the next call; only the recorded offsets
                        // matter.
                        boolReturnType = ExamineClusterForNTFSFiles(ref clusterBuffer, (diskWalkThroughOffset + startIndex));
                        // A cluster whose entries at 0, 32 and 64 are file, stream extension and
                        // name entries is treated as a lost directory cluster.
                        boolReturnType = IsDirectoryClusterFound(ref clusterBuffer);
                        if (boolReturnType == true)
                        {
                            // Entries are read as deleted, with the orphan folder as parent. The
                            // cluster number is derived back from the offset, for example
                            // (3,244,032 − 1,048,576 − 2,097,152) / 32,768 + 2 = 5, which lets the
                            // FAT chain be followed.
                            boolReturnType = ReadAllEntriesFormattedScan(ref clusterBuffer, OrphanFolderNodeNumber, (uint)((diskWalkThroughOffset + startIndex - _currentPartitionInfo.Offset - clusterHeapOffset) / _currentPartitionInfo.BytesPerCluster + 2), true, false, false);
                            // Subfolders found there are read at once, then the queue is cleared
                            // before the next cluster.
                            if (boolReturnType)
                                boolReturnType = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);
                            if (_allPendingFolders != null)
                                _allPendingFolders.Clear();
                            if (_allPendingFolderClusters != null)
                                _allPendingFolderClusters.Clear();

                        }
                        else if (FileTypeSignatures.IsRawDataFound(ref clusterBuffer,out intFileTypeID) && RawDataReader.CheckDuplication(diskWalkThroughOffset + startIndex))
                        {
                            SysFile objFileFromRaw = null;
                            // Builds a file object from the raw data at this offset; the helper
                            // also receives _allProcessedDiskOffsets by reference.
                            boolReturnType = RawDataReader.GenerateFileFromRawData(_storageReaderInstance, CurrentPartitionInfo.BytesPerCluster, diskWalkThroughOffset + startIndex, out objFileFromRaw, ref intFileTypeID, ref _allProcessedDiskOffsets);
                            // The Raw Files folder is created with the first recovered file of the
                            // scan.
                            if(boolReturnType)
                                if (!m_boolIsRawFilesNodeCreated)
                                    boolReturnType = CreateRawFilesDirectory();
                            if (boolReturnType)
                            {
                                // The type folder is created only if RawDataReader finds none in
                                // _allFolders, and in that case the file is filed only if the
                                // creation succeeds.
                                if (!RawDataReader.CheckIfFolderForExtensionIsCreated(intFileTypeID, ref _allFolders))
                                {
                                    if (CreateExtensionFolder(intFileTypeID, objFileFromRaw.Name))
                                        AssignParentFolderToFile(intFileTypeID, objFileFromRaw);
                                }
                                else
                                    AssignParentFolderToFile(intFileTypeID, objFileFromRaw);
                            }
                        }
                    }
                    startIndex += (int)_currentPartitionInfo.BytesPerCluster;
                }
                if (eUpdatePercent != null)
                {
                    // Progress is the absolute walk offset over the absolute end offset, so for a
                    // partition starting deep in the disk it begins above 0 percent.
                    percentage = (int)((diskWalkThroughOffset * 100.0) / volumeEofOffset);
                    if (percentage >= 0 && percentage <= 100)
                    {
                        eUpdatePercent(percentage);
                    }
                }

                // Advances by the length actually returned.
                diskWalkThroughOffset += buffer.Length;
            }
            return boolReturnType;
        }

        /// <summary>
        /// To Read Stray file offset list
        /// </summary>
        /// <param name="p_lstStrayFilesOffset">List of Disk offset for stray NTFS file</param>
        /// <returns>Returns true if operation is successful else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public bool ObtainStrayFileOffset(out List<long> p_lstStrayFilesOffset)
        {
            // Returns true with the reader's own list when at least one FILE0 offset was recorded;
            // otherwise returns false and null.
            bool boolResult = false;
            p_lstStrayFilesOffset = null;
            if (null != m_lstStrayNTFSFiles && m_lstStrayNTFSFiles.Count > 0)
            {
                p_lstStrayFilesOffset = m_lstStrayNTFSFiles;
                boolResult = true;
            }
            return boolResult;
        }

        /// <summary>
        /// Examine the cluster if we have more than two couple of stray "FILE0" NTFS files
        /// </summary>
        /// <param name="p_byteDataBuffer">Data Buffer to be examined</param>
        /// <param name="p_longOffset">relative offset where current scanning is made</param>
        /// <returns>Returns true if number of stray files found more than 2 else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]internal bool ExamineClusterForNTFSFiles(ref byte[] p_byteDataBuffer, long p_longOffset)
        {
            // Checks every byte position for the ASCII text FILE0 and records the absolute offset
            // of each match. Returns true as soon as the buffer holds one match.
            bool boolReturnType = false;
            if (p_byteDataBuffer != null && p_byteDataBuffer.Length >= 4)
            {
                for (int count = 0; count < p_byteDataBuffer.Length; count++)
                {
                    // The guard keeps the five-byte comparison inside the buffer.
                    if (count < p_byteDataBuffer.Length - 4)
                        if (p_byteDataBuffer[count] == 0x46 && p_byteDataBuffer[count + 1] == 0x49 && p_byteDataBuffer[count + 2] == 0x4C && p_byteDataBuffer[count + 3] == 0x45 && p_byteDataBuffer[count + 4] == 0x30)
                        {
                            boolReturnType = true;
                            if (m_lstStrayNTFSFiles == null)
                                m_lstStrayNTFSFiles = new List<long>();
                            // Offsets are absolute: the cluster's disk offset plus the position
                            // within it.
                            if (!m_lstStrayNTFSFiles.Contains(p_longOffset + count))
                                m_lstStrayNTFSFiles.Add(p_longOffset + count);
                        }
                }
            }
            return boolReturnType;
        }

        /// <summary>
        /// To Clone Reader instances for generating Stray NTFS files
        /// </summary>
        /// <param name="p_objStorageReader">Storage reader instance</param>
        /// <param name="p_objPartitionInfo">Partition instance</param>
        /// <param name="p_objSysStorageReader">SysReader instance</param>
        /// <returns>Returns true if operation success else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]internal bool CloneReader(out VHDXReader p_objStorageReader, out PartitionInfo p_objPartitionInfo, out SysReader p_objSysStorageReader)
        {
            // Hands back the reader's own storage reader, partition info and SysReader by
            // reference, not copies.
            bool boolReturnType = false;
            p_objStorageReader = null;
            p_objPartitionInfo = null;
            p_objSysStorageReader = null;
            try
            {
                p_objStorageReader = _storageReaderInstance;
                p_objPartitionInfo = _currentPartitionInfo;
                p_objSysStorageReader = _sysStorageReaderInstance;
                boolReturnType = true;
            }
            catch (Exception)
            {
                throw;
            }

            return boolReturnType;
        }
        #region Generic methods
        /// <summary>
        /// Initializes file or folder directory entry from a given buffer
        /// </summary>
        /// <param name="buffer">File or folder directory items buffer</param>
        /// <param name="startIndex">Start index for which file or folder directory entry is to be scanned</param>
        /// <param name="parentNodeNumber">Parent node number for the current file or folder</param>
        /// <param name="currentNode">Instance of the current file or folder</param>
        /// <param name="isDeleted">Tells if the file or folder item for which the directory item is constructed is deleted</param>
        /// <returns>Returns true if the file or folder item is initialized properly</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool InitializeFileDirectoryEntry(byte[] buffer, int startIndex, long parentNodeNumber, ref object currentNode, bool isDeleted = false)
        {
            // Builds a folder or file from a file directory entry. The directory attribute bit
            // 0x10 picks the kind, the next node number comes from _nodeIterator, and the created,
            // modified and accessed times are decoded. Callers ignore the result and use the
            // object left in currentNode.
            bool boolResult = false;
            if (buffer != null && buffer.Length > 0 && (startIndex + 32) <= buffer.Length)
            {
                /*node number*/
                var nodeNumber = _nodeIterator++;
                // Attributes sit at offset 4 and the timestamps at 8, 12 and 16; the 10 ms
                // increments for creation and modification are at 20 and 21.
                var fileAttributes = BitConverter.ToInt16(buffer, startIndex + 4);
                var dateCreated = BitConverter.ToUInt32(buffer, startIndex + 8);
                var dateModified = BitConverter.ToUInt32(buffer, startIndex + 12);
                var dateLastAccessed = BitConverter.ToUInt32(buffer, startIndex + 16);
                // Converts the 10 ms count to whole seconds by integer division: 150 gives 1500 /
                // 1000 = 1, and 199 still gives 1.
                var elapseInSecs = (((buffer[startIndex + 20]) * 10) / 1000);
                var elapseInSecsModification = (((buffer[startIndex + 21]) * 10) / 1000);

                if ((fileAttributes & 0x0010) == 0x0010)
                {
                    /*The location is a folder*/
                    currentNode = new SysFolder();
                    (currentNode as SysFolder).Deleted = isDeleted;
                    (currentNode as SysFolder).FolderID = new FolderID();
                    (currentNode as SysFolder).FolderID.FolderNodeNumber = nodeNumber;
                    (currentNode as SysFolder).FolderID.PartitionID = new PartitionId();
                    (currentNode as SysFolder).FolderID.PartitionID.PartitionIdOrOffset = _currentPartitionInfo.PartitionID.PartitionIdOrOffset;
                    (currentNode as SysFolder).FolderID.PartitionID.ReaderId = _currentPartitionInfo.PartitionID.ReaderId;
                    (currentNode as SysFolder).ParentFolderID = parentNodeNumber;
                    // Timestamps pack the year since 1980 in bits 25–31, month in 21–24, day in
                    // 16–20, hour in 11–15, minute in 5–10 and two-second units in 0–4. For
                    // example, year field 44, double-seconds 21 and a 10 ms byte of 150 give 2024
                    // and 43 seconds. An invalid field, such as month 0, makes DateTime throw; the
                    // access time gets no 10 ms increment.
                    try
                    {
                        (currentNode as SysFolder).Created = new DateTime((((int)dateCreated) >> 25 & 0x7f) + 1980, ((int)dateCreated >> 21 & 0x0F), ((int)dateCreated >> 16 & 0x1F), ((int)dateCreated >> 11 & 0x1F), ((int)dateCreated >> 5 & 0x3F), (((int)dateCreated & 0x1f) * 2) + elapseInSecs);
                        (currentNode as SysFolder).Modified = new DateTime((((int)dateModified) >> 25 & 0x7f) + 1980, ((int)dateModified >> 21 & 0x0F), ((int)dateModified >> 16 & 0x1F), ((int)dateModified >> 11 & 0x1F), ((int)dateModified >> 5 & 0x3F), (((int)dateModified & 0x1f) * 2) + elapseInSecsModification);
                        (currentNode as SysFolder).LastAccess = new DateTime((((int)dateLastAccessed) >> 25 & 0x7f) + 1980, ((int)dateLastAccessed >> 21 & 0x0F), ((int)dateLastAccessed >> 16 & 0x1F), ((int)dateLastAccessed >> 11 & 0x1F), ((int)dateLastAccessed >> 5 & 0x3F), (((int)dateLastAccessed & 0x1f) * 2));

                    }
                    catch (Exception ex)
                    {
                        // A bad timestamp goes to the failed-items report when that report is on
                        // and is ignored otherwise; the object keeps the dates set before the
                        // failure.
                        if (ConfigurationSettings.IsErrorReportsGenerated)
                        {
                            var boolIsCsvEvent = true;
                            if (boolIsCsvEvent)
                            {
                                _csvWriter[(int)ConfigurationSettings.ReportIndex.ScanFails].AddRow(currentNode as SysFolder, ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    /*The node is a file*/
                    currentNode = new SysFile();
                    (currentNode as SysFile).Deleted = isDeleted;
                    (currentNode as SysFile).FileID = new FileID();
                    (currentNode as SysFile).FileID.FileNodeNumber = nodeNumber;
                    (currentNode as SysFile).FileID.ParentFolderID = new FolderID();
                    (currentNode as SysFile).FileID.ParentFolderID.PartitionID = _currentPartitionInfo.PartitionID;
                    (currentNode as SysFile).FileID.ParentFolderID.FolderNodeNumber = parentNodeNumber;
                    // Same decoding for a file; the file's parent id shares the current
                    // partition's id object.
                    try
                    {
                        (currentNode as SysFile).Created = new DateTime((((int)dateCreated) >> 25 & 0x7f) + 1980, ((int)dateCreated >> 21 & 0x0F), ((int)dateCreated >> 16 & 0x1F), ((int)dateCreated >> 11 & 0x1F), ((int)dateCreated >> 5 & 0x3F), (((int)dateCreated & 0x1f) * 2) + elapseInSecs);
                        (currentNode as SysFile).Modified = new DateTime((((int)dateModified) >> 25 & 0x7f) + 1980, ((int)dateModified >> 21 & 0x0F), ((int)dateModified >> 16 & 0x1F), ((int)dateModified >> 11 & 0x1F), ((int)dateModified >> 5 & 0x3F), (((int)dateModified & 0x1f) * 2) + elapseInSecsModification);
                        (currentNode as SysFile).LastAccess = new DateTime((((int)dateLastAccessed) >> 25 & 0x7f) + 1980, ((int)dateLastAccessed >> 21 & 0x0F), ((int)dateLastAccessed >> 16 & 0x1F), ((int)dateLastAccessed >> 11 & 0x1F), ((int)dateLastAccessed >> 5 & 0x3F), (((int)dateLastAccessed & 0x1f) * 2));
                    }
                    catch (Exception ex)
                    {
                        if (ConfigurationSettings.IsErrorReportsGenerated)
                        {
                            var boolIsCsvEvent = true;
                            if (boolIsCsvEvent)
                            {
                                _csvWriter[(int)ConfigurationSettings.ReportIndex.ScanFails].AddRow(currentNode as SysFile, ex.Message);
                            }
                        }

                    }
                }
            }
            return boolResult;
        }
        /// <summary>
        /// Initializes stream extension directory for extracting name length, cluster address of first data block and data length
        /// </summary>
        /// <param name="buffer">Stream which contains stream extension directory buffer</param>
        /// <param name="startIndex">Indexed location to start reading from directory buffer</param>
        /// <param name="nameLength">Name length for the file or folder</param>
        /// <param name="clusterAddressOfFirstDataBlock">Cluster address of the first data block of the file</param>
        /// <param name="dataLength">Length of the file</param>
        /// <param name="isDeleted">Tells if the file or folder item for which the directory item is constructed is deleted</param>
        /// <returns>Returns true if the file or folder item's stream extension directory is initialized properly</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool InitializeStreamExtensionDirectory(byte[] buffer, int startIndex, out byte nameLength, out uint clusterAddressOfFirstDataBlock, out long dataLength, bool isDeleted = false)
        {
            // Reads the name length at offset 3, the first cluster at 20 and the data length at 24
            // of a stream extension entry, plus the NoFatChain bit 0x2 of the flags at offset 1.
            // If the entry does not fit in the buffer, the outputs stay 0, 0 and -1.
            bool boolResult = false;
            nameLength = 0;
            clusterAddressOfFirstDataBlock = 0;
            dataLength = -1;
            if (buffer != null && buffer.Length > 0 && (startIndex + 32) <= buffer.Length)
            {
                /*file name length*/
                nameLength = buffer[startIndex + 3];
                /*cluster where the first block of continguous data is stored*/
                clusterAddressOfFirstDataBlock = BitConverter.ToUInt32(buffer, startIndex + 20);
                /*Data length of the given file*/
                dataLength = BitConverter.ToInt64(buffer, startIndex + 24);
                /*NoFatChain flag: the clusters are contiguous and have no chain in the FAT*/
                _isNoFatChain = (buffer[startIndex + 1] & 0x2) == 0x2;
                boolResult = true;
            }
            return boolResult;
        }
        /// <summary>
        /// Get volume label from the file buffer
        /// </summary>
        /// <param name="buffer">Buffer to find volume label from</param>
        /// <param name="volumeLabel">Volume label as a output parameter</param>
        /// <returns>true if volume label is found else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool GetVolumeLabel(byte[] buffer, out string volumeLabel)
        {
            // Walks 32-byte entries of the first root cluster until an end marker (0x00) or a
            // label entry (0x83). The label's character count is at offset 1 and its UTF-16 text
            // starts at offset 2, so 11 characters take 22 bytes.
            bool result = false;
            volumeLabel = null;
            if (buffer != null && buffer.Length > 0)
            {
                int startIndex = 0;
                while (startIndex < buffer.Length)
                {
                    if (_isStopScan)
                    {
                        break;
                    }
                    if (buffer[startIndex] == 0x00)
                    {
                        break;
                    }
                    if (buffer[startIndex] == 0x83)
                    {
                        int labelLength = buffer[startIndex + 1] * 2;
                        volumeLabel = System.Text.Encoding.Unicode.GetString(buffer, startIndex + 2, labelLength);
                        result = true;
                        break;
                    }
                    startIndex += 32;
                }
            }
            return result;
        }
        /// <summary>
        /// Get file allocation table from exFAT volume
        /// </summary>
        /// <returns>file allocation table/false if file allocation table is not read properly</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private byte[] GetFileAllocationTable()
        {
            // Loads the FAT on first use and serves later calls from _fileAllocationTable. For
            // example, FATOffset 2048 and FATLength 1024 with 512-byte sectors read 524,288 bytes
            // starting 1,048,576 bytes past the partition start, which hold 131,072 four-byte
            // entries.
            bool boolResult = true;
            byte[] fileAllocationTable = null;

            if (_fileAllocationTable != null)
                fileAllocationTable = _fileAllocationTable;
            else
            {
                var fatDiskOffset = _currentPartitionInfo.Offset + ((_volumeBootRecord.Value.FATOffset) * _currentPartitionInfo.BytesPerSectors);
                // The read length is FATLength sectors times the sector size, cast to int.
                boolResult = _storageReaderInstance.GetDataBufferFromDiskOffset(fatDiskOffset, out _fileAllocationTable, (int)(_volumeBootRecord.Value.FATLength * (ulong)(_currentPartitionInfo.BytesPerSectors)));
                if (boolResult == true)
                    fileAllocationTable = _fileAllocationTable;
            }
            return fileAllocationTable;
        }
        /// <summary>
        /// Create CSV reports for successful operations, failed etc
        /// </summary>
        /// <returns>returns true if success else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool CreateCSVReports()
        {
            // Opens the failed-items report when error reports are on. For the exFAT or FAT32 CSV
            // setting it also opens one report per ReportIndex value from 1 up to, but not
            // including, Orphans. File names use FAT16Reader's report folder, a report time stamp
            // and the partition label.
            bool boolResult = false;
            if (ConfigurationSettings.IsErrorReportsGenerated)
            {
                _csvWriter[(int)ConfigurationSettings.ReportIndex.ScanFails] = new CSVWriter(FAT16Reader.AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + CurrentPartitionInfo.PartitionLabel.ToString() + " - Scan Report(Failed Items).csv"); _count++;
                boolResult = true;
            }
            if (ConfigurationSettings.IsCSVReportGeneratedForexFAT || ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                for (int index = 1; index < (int)ConfigurationSettings.ReportIndex.Orphans; index++)
                    _csvWriter[index] = new CSVWriter(FAT16Reader.AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + CurrentPartitionInfo.PartitionLabel + " - Scan Report(" + (ConfigurationSettings.ReportIndex)index + ").csv");
            return boolResult;
        }
        /// <summary>
        /// Read boot section of the partition
        /// </summary>
        /// <param name="buffer">input buffer which contains partition boot sector information</param>
        /// <param name="volumeBootRecord">output volume boot sector information</param>
        /// <returns>true if boot sector is read properly else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ReadBootSector(ref byte[] buffer, out VolumeBootRecord? volumeBootRecord)
        {
            // Fills a VolumeBootRecord from fixed boot sector offsets when the storage reader
            // finds a boot signature; otherwise returns false with null.
            bool result = false;
            volumeBootRecord = null;
            if (_storageReaderInstance.IsBootSignatureFound(ref buffer))
            {
                var index = 0;
                VolumeBootRecord volRc = new VolumeBootRecord();
                volRc.JumpBoot = BitConverter.ToUInt32(buffer, index);
                index += 3;
                volRc.FileSystemName = BitConverter.ToUInt64(buffer, index);
                index += 8;
                /*Jump*/
                index += 53;
                // After the file system name and the 53 skipped bytes, reading resumes at offset
                // 64: partition offset at 64, volume length 72, FAT offset 80, FAT length 84, heap
                // offset 88, cluster count 92, root cluster 96, serial number 100, revision 104,
                // flags 106, the two shifts 108 and 109, FAT count 110, drive select 111 and
                // percent in use 112.
                volRc.PartitionOffset = BitConverter.ToUInt64(buffer, index);
                index += 8;
                volRc.VolumeLength = BitConverter.ToUInt64(buffer, index);
                index += 8;
                volRc.FATOffset = BitConverter.ToUInt32(buffer, index);
                index += 4;
                volRc.FATLength = BitConverter.ToUInt32(buffer, index);
                index += 4;
                volRc.ClusterHeapOffset = BitConverter.ToUInt32(buffer, index);
                index += 4;
                volRc.ClusterCount = BitConverter.ToUInt32(buffer, index);
                index += 4;
                volRc.RootDirectoryFirstCluster = BitConverter.ToUInt32(buffer, index);
                index += 4;
                volRc.VolumeSerialNumber = BitConverter.ToUInt32(buffer, index);
                index += 4;
                volRc.FileSystemRevision = BitConverter.ToUInt16(buffer, index);
                index += 2;
                volRc.VolumeFlags = BitConverter.ToUInt16(buffer, index);
                index += 2;
                volRc.BytesPerSectorShift = buffer[index];
                index += 1;
                volRc.SectorsPerClusterShift = buffer[index];
                index += 1;
                volRc.NumberOfFATS = buffer[index];
                index += 1;
                volRc.DriveSelect = buffer[index];
                index += 1;
                volRc.PercentageInUse = buffer[index];
                index += 1;
                volumeBootRecord = volRc;
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Get bytes per sector using partition boot record
        /// </summary>
        /// <param name="volumeBootRecord">partition boot record from which bytes per sector is obtained</param>
        /// <param name="bytesPerSector">bytes per sector as out parameter</param>
        /// <returns>tue if operation is successfull else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool GetBytesPerSectorFrom(VolumeBootRecord volumeBootRecord, out long bytesPerSector)
        {
            // The sector size is 2 to the power of the shift: 9 gives 512 and 12 gives 4096.
            bool boolResult = false;
            bytesPerSector = -1;
            try
            {
                bytesPerSector = (long)Math.Pow(2, volumeBootRecord.BytesPerSectorShift);
                boolResult = true;
            }
            catch (Exception)
            {
                boolResult = false;
            }
            return boolResult;
        }
        /// <summary>
        /// Get sectors per cluster using partition boot record
        /// </summary>
        /// <param name="volumeBootRecord">partition boot record from which sectors per cluster is obtained</param>
        /// <param name="sectorPerCluster">sectors per cluster as out parameter</param>
        /// <returns>tue if operation is successfull else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool GetSectorPerClusterFrom(VolumeBootRecord volumeBootRecord, out long sectorPerCluster)
        {
            // Sectors per cluster is 2 to the power of the shift; 6 gives 64, which makes
            // 32,768-byte clusters with 512-byte sectors.
            bool boolResult = false;
            sectorPerCluster = -1;
            try
            {
                sectorPerCluster = (long)Math.Pow(2, volumeBootRecord.SectorsPerClusterShift);
                boolResult = true;
            }
            catch (Exception)
            {
                boolResult = false;
            }
            return boolResult;
        }

        /// <summary>
        /// Get data region start offset within the partition from VolumeBootRecord class.
        /// In case of exFAT the Cluster heap dirctly starts after the VolumeBootrecord which is
        /// first sercore.
        /// </summary>
        /// <param name="volumeBootRecord">Volume Boot Record from which data region start offset is obtained</param>
        /// <param name="dataRegionStartOffset">Data regions starting offset as output from the disk</param>
        /// <returns>True if operation is successful else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool GetClusterHeapOffsetInBytes(VolumeBootRecord? volumeBootRecord, out long dataRegionStartOffset)
        {
            // The heap offset is stored in sectors and converted to bytes relative to the
            // partition start, and callers add the partition offset. For example, 4096 sectors ×
            // 512 = 2,097,152.
            bool boolResult = false;
            dataRegionStartOffset = -1;
            if (volumeBootRecord != null)
            {
                dataRegionStartOffset = (volumeBootRecord.Value.ClusterHeapOffset * CurrentPartitionInfo.BytesPerSectors);
                boolResult = true;
            }
            return boolResult;
        }
        /// <summary>
        /// Get disk offset for given cluster
        /// </summary>
        /// <param name="volumeBootRecord">Volume boot record containing FAT volume information</param>
        /// <param name="startClusterNumber">start cluster number</param>
        /// <param name="diskOffset">Disk offset as as output parameter</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool GetDiskOffsetFrom(VolumeBootRecord? volumeBootRecord, uint startClusterNumber, out long diskOffset)
        {
            // Absolute disk offset of a cluster: heap start + partition offset + (cluster − 2) ×
            // cluster size. With heap 2,097,152, partition offset 1,048,576 and 32,768-byte
            // clusters, cluster 5 gives 3,145,728 + 3 × 32,768 = 3,244,032.
            // TraverseRemainingBlockInChunks inverts this formula.
            bool boolResult = false;
            diskOffset = -1;
            if (volumeBootRecord != null)
            {
                boolResult = GetClusterHeapOffsetInBytes(volumeBootRecord, out diskOffset);
                if (boolResult == true)
                    diskOffset = diskOffset + (_currentPartitionInfo.Offset + ((startClusterNumber - 0x2) * _currentPartitionInfo.BytesPerCluster));
            }
            return boolResult;
        }
        /// <summary>
        /// Read next cluster from FAT table
        /// </summary>
        /// <param name="startClusterNumber">Start cluster for which the next cluster is read</param>
        /// <param name="nextClusterNumber">Next cluster as output parameter</param>
        /// <returns>true if operation is success else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ReadNextClusterFromFAT(uint startClusterNumber, out uint nextClusterNumber)
        {
            // Looks up a cluster's successor in the cached FAT. When the table is missing or too
            // short it returns false with uint.MaxValue, which IsClusterChainEnd treats as the
            // end.
            var boolResult = false;
            nextClusterNumber = uint.MaxValue;
            var fileAllocationTable = GetFileAllocationTable();
            if (fileAllocationTable != null && fileAllocationTable.Length > 0)
            {
                // Each FAT entry is four bytes, so cluster 5's entry occupies bytes 20–23.
                int fatIndex = (int)(startClusterNumber) * 4;
                if (fileAllocationTable.Length >= (fatIndex + 4))
                {
                    nextClusterNumber = BitConverter.ToUInt32(fileAllocationTable, fatIndex);
                    boolResult = true;
                }
            }
            return boolResult;
        }
        /// <summary>
        /// Converts SysFile fat32 cluster chains to dataruns instance
        /// </summary>
        /// <param name="currentFile">Current file whos data runs of the FAT32 cluster chains to be graped</param>
        /// <param name="dataRuns">Converted list of DataRunAttribute</param>
        /// <returns>Returns true if operation is successful else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool ConvertexFATFileClustersChainToDataRuns(SysFile currentFile, out List<DataRunAttribute> dataRuns)
        {
            // Lists one run per cluster, each holding the cluster's absolute disk offset and a
            // byte length, until the runs cover the file size. For example, 70,000 bytes with
            // 32,768-byte clusters give 32,768, 32,768 and 4,464. A size of 0 gives null and true.
            bool boolResult = true;
            dataRuns = null;
            long counter = 0;
            var currentCluster = (uint)currentFile.ReaderStream;
            // The loop is bounded by the file size; it does not look for an end-of-chain value.
            while (counter < currentFile.ActualSize)
            {
                if (_isStopScan)
                {
                    break;
                }
                long diskOffset = -1;
                GetDiskOffsetFrom(_volumeBootRecord, currentCluster, out diskOffset);
                // Each run starts at a full cluster, and the last run is cut to the bytes
                // remaining.
                counter += _currentPartitionInfo.BytesPerCluster;
                var dataRun = new DataRunAttribute();
                dataRun.VCNOffset = diskOffset;
                dataRun.ClusterLength = _currentPartitionInfo.BytesPerCluster;
                if (counter > currentFile.ActualSize)
                {
                    var excessLength = counter - currentFile.ActualSize;
                    if (excessLength > 0)
                    {
                        dataRun.ClusterLength -= excessLength;
                    }
                }
                if (dataRuns == null)
                    dataRuns = new List<DataRunAttribute>();
                dataRuns.Add(dataRun);
                // Clusters are taken as contiguous when the NoFatChain flag was set or the file is
                // deleted; otherwise the FAT gives the next one. A failed FAT lookup stops the
                // list early and returns false.
                if (_isNoFatChain || currentFile.Deleted)
                    currentCluster += 1;
                else
                    boolResult = ReadNextClusterFromFAT(currentCluster, out currentCluster);
                if (boolResult == false)
                    /*Error while moving to next cluster from FAT*/
                    break;
            }
            return boolResult;
        }
        /// <summary>
        /// Verify if the given cluster number is the last cluster number in the chain
        /// </summary>
        /// <param name="nextClusterNumber">nextClusterNumber which needs to be examined</param>
        /// <returns>TRUE if cluster number is at the last else FALSE</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool IsClusterChainEnd(uint nextClusterNumber)
        {
            // Treats 0, 1, 0x0FFFFFFF and anything above 0xFFFFFFEF as the end of a chain, so
            // 0xFFFFFFF0 through 0xFFFFFFFF all end it, including the uint.MaxValue left by a
            // failed FAT lookup.
            bool boolResult = false;
            if (nextClusterNumber == EndOfClusterChain1 || nextClusterNumber == EndOfClusterChain2 || nextClusterNumber == EndOfClusterChain4 || nextClusterNumber > EndOfClusterChain3)
                boolResult = true;
            return boolResult;
        }
        /// <summary>
        /// Verify if the given buffer has valid file/folder directory items to check if the given cluster is a valid one
        /// </summary>
        /// <param name="buffer">Buffer which needs to be examined for file/folder directory entry</param>
        /// <returns>True if the the given buffer has a valid directory items else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]private bool IsDirectoryClusterFound(ref byte[] buffer)
        {
            // Recognises a directory cluster by its first three entries, in use or deleted: a file
            // entry (0x85 or 0x05) at 0, a stream extension (0xC0 or 0x40) at 32 and a name entry
            // (0xC1 or 0x41) at 64.
            bool boolResult = false;
            if (buffer != null && buffer.Length >= 32)
            {
                var startIndex = 0;
                /*File too has either C0 or C1 on second element*/
                if (((buffer[startIndex] == 0x85 || buffer[startIndex] == 0x05) && (buffer[startIndex + 32] == 0xc0 || buffer[startIndex + 32] == 0x40)) && (buffer[startIndex + 64] == 0xc1 || buffer[startIndex + 64] == 0x41))
                {
                    boolResult = true;
                }
                return boolResult;
            }
            else
                return boolResult;
        }
        /// <summary>
        /// Obtain file and folder items for a given folder
        /// </summary>
        /// <param name="p_objFolderID">Folder id instance for which the file and folder items are obtained</param>
        /// <returns>Returns file and folder items else null if no items or folder is found</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public object[] GetFolderObjects(FolderID p_objFolderID)
        {
            // Returns the contents of one folder's inner map, which holds the folder object itself
            // and its files, after passing each file to the storage reader's file-found handler.
            // The stop flag is cleared on entry and on exit.
            _isStopScan = false;
            dynamic[] objectItems = null;
            if (_isStopScan)
                return objectItems;
            if (_allFolders != null && _allFolders.Count > 0)
            {
                // The folder number must be a key in _allFolders, since the dictionary indexer
                // throws otherwise.
                var objects = _allFolders[p_objFolderID.FolderNodeNumber];
                foreach (var obj in objects.Values)
                {
                    if (_isStopScan)
                    {
                        break;
                    }
                    if (obj is SysFile)
                        _storageReaderInstance.FileSystemReader_eFileFoundEvent(obj as SysFile);
                }
                if (objects != null)
                if (objects.Values != null && objects.Values.Count > 0)
                    objectItems = objects.Values.ToArray();
            }
            _isStopScan = false;
            return objectItems;
        }
        /// <summary>
        /// Reset all the items and initialize to new state
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]private void Reset()
        {
            // Empties the scan collections and restarts numbering. The FAT cache,
            // m_FileDataStartOffsets, the stray offsets, the CSV writers and
            // _rootDirectoryOffsetFormattedScan are left as they are.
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
            if (_allPendingFolderClusters != null && _allPendingFolderClusters.Count > 0)
                _allPendingFolderClusters.Clear();
            if (_allProcessedFolderNumbers != null && _allProcessedFolderNumbers.Count > 0)
                _allProcessedFolderNumbers.Clear();
            if (_allProcessedFolderNodeNumbers != null && _allProcessedFolderNodeNumbers.Count > 0)
                _allProcessedFolderNodeNumbers.Clear();
            if (RegisteredPath != null && RegisteredPath.Count > 0)
                RegisteredPath.Clear();
            if (_allProcessedDiskOffsets != null && _allProcessedDiskOffsets.Count > 0)
                _allProcessedDiskOffsets.Clear();
            m_boolIsRawFilesNodeCreated = false;
            _count = 1;
            _nodeIterator = 1;
        }

        /// <summary>
        /// Stops the scan process.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]public void StopScan()
        {
            // Only sets the flag; each loop checks it on its next pass and returns what it has
            // gathered so far.
            _isStopScan = true;
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
