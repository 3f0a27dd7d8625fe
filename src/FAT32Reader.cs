/*
 * Reads a FAT32 volume through a VHDXReader and turns its directory entries into SysFolder and
 * SysFile objects, reports them through eFolderFoundEvent and eFileFoundEvent, and can also write
 * them to CSV reports. GetPartitionInformation must run first, because it parses the boot sector
 * into _bootSector, and the root, cluster and FAT offset calculations all read that field.
 * NormalScan walks the live tree from the root directory: it numbers items from one shared counter
 * and queues each subdirectory with its first cluster until the queue is empty. FormattedScan does
 * the same but numbers folders by disk offset, then sweeps every data cluster not yet read;
 * clusters that start with dot entries become lost directories, and recognised raw signatures are
 * carved into per-extension folders. All found items live in _allFolders, which maps a folder node
 * number to that folder's children, and each folder is also stored under its own key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CDT.FileSystemReader;
using CDT.FileSystemItems;
using PrinoVex.VHDXStorage.Core;
using System.IO;
using log4net;
using PrinoVex.VHDXStorage.IO;
using PrinoVex.VHDXStorage.Core.FAT32Structure;
using PrinoVex.IO;
namespace PrinoVex.VHDXStorage
{
    /// <summary>
    /// Provides functions to read and retrieve FAT32 file system structures from the given storage. 
    /// This class implements the IFileSystemReader interface.
    /// </summary>
    public class FAT32Reader : IFileSystemReader
    {
        #region Public Constants
        /// <summary>
        /// Denotes the root folder node number in FAT32 file system.
        /// The root folder node number is always zero in FAT32 file system.
        /// </summary>
        public const long RootFolderNodeNumberInFAT32 = 0;
        /// <summary>
        /// Gets the constant OrphanFolderNodeNumber.
        /// </summary>
        public const long OrphanFolderNodeNumber = -1;

        /// <summary>
        /// ValidateName adds a running counter to this prefix when an entry has neither a long nor
        /// a short name, so the first such item becomes NoName1 and the next NoName2, until Reset
        /// sets the counter back to zero.
        /// </summary>
        public const string NoNameFileName = "NoName";
        public const string AllPendingFilesCSVReportFileName = "AllPendingFiles";
        public const string AllPendingFoldersCSVReportFileName = "AllPendingFolders";
        public const string AllFilesCSVReportFileName = "AllFiles";
        /// <summary>
        /// IsClusterChainEnd treats a FAT value as the end of a chain when it equals the first,
        /// second or fourth of these constants or is greater than the third. A free entry (0) and
        /// the value 1 therefore also stop a walk, and so does UInt32.MaxValue, which
        /// ReadNextClusterFromFAT returns for a cluster past the loaded table.
        /// </summary>
        public const UInt32 EndOfClusterChain1 = 0x00000000;
        public const UInt32 EndOfClusterChain2 = 0x00000001;
        public const UInt32 EndOfClusterChain3 = 0x0FFFFFEF;
        public const UInt32 EndOfClusterChain4 = 0xFFFFFFF;

        public const bool IsSystemFileShown = true;
        #endregion

        #region Internal Fields
        /// <summary>
        /// Variable to store count of number of folders identified in formatted scan
	    /// </summary>
        public int FolderCount = 0;
        /// <summary>
        /// Variable to store count of number of files identified in formatted scan
        /// </summary>
        public int FileCount = 0;
        #endregion
        #region Private Artifacts

        /// <summary>
        /// Source of every raw read. The offsets handed to it are absolute, because the offset
        /// helpers already add _currentPartitionInfo.Offset.
        /// </summary>
        private VHDXReader _storageReaderInstance = null;
        private PartitionInfo _currentPartitionInfo = null;
        private SysReader _sysStorageReaderInstance = null;

        /// <summary>
        /// Parsed boot sector, null until ReadBootSector succeeds inside GetPartitionInformation.
        /// The offset helpers read it through .Value, so running a scan before
        /// GetPartitionInformation throws InvalidOperationException.
        /// </summary>
        private BootSectorOrVBR? _bootSector = null;

        /// <summary>
        /// Node numbers of every file registered by AddFile or AddFileFormattedScan. Those methods
        /// check this set to give a clashing file a fresh number from _nodeIterator.
        /// </summary>
        private HashSet<long> _allFiles = null;
        /// <summary>
        /// Absolute disk offsets of clusters already parsed as directory data in a formatted scan.
        /// The cluster sweep skips any cluster whose offset is listed here, so a directory read
        /// through the tree is not parsed again as a lost one. ReadRootDirectoryFormattedScan
        /// creates the set, and it must run before the sweep reads it without a null check.
        /// </summary>
        private HashSet<long> _allProcessedDiskOffsets = null;
        /// <summary>
        /// Key is a folder node number; the value maps the node numbers of that folder's children
        /// to their SysFolder or SysFile objects. Each folder is also stored inside its own child
        /// map under its own key. That is why lookups read _allFolders[n][n] to reach a folder
        /// object, and why GetFolderObjects returns the folder along with its children.
        /// </summary>
        private Dictionary<long, Dictionary<long, object>> _allFolders = null;

        /// <summary>
        /// Items whose node number was already in use when they arrived with an unknown parent.
        /// They are filled only by the Raise methods, and their rows go to the duplicate CSV
        /// reports.
        /// </summary>
        private Dictionary<long, SysFile> _allDuplicateFiles = null;
        private Dictionary<long, SysFolder> _allDuplicateFolders = null;

        /// <summary>
        /// Folders waiting to have their own directory clusters read, keyed by node number;
        /// _allPendingFolderClusters holds the first cluster for the same key.
        /// RaiseFolderFoundEvent also parks folders here when their parent is not yet registered.
        /// </summary>
        private Dictionary<long, SysFolder> _allPendingFolders = null;
        private Dictionary<long, UInt32> _allPendingFolderClusters = null;
        private Dictionary<long, SysFile> _allPendingFiles = null;
        /// <summary>
        /// Node numbers whose directory data has already been read. Both queue-draining methods
        /// check it, so a folder queued twice is parsed once. In a formatted scan folders are
        /// numbered by the disk offset of their first cluster, so two entries that point at the
        /// same directory cluster share a number here.
        /// </summary>
        private List<long> _allProcessedFolderNumbers = null;

        /// <summary>
        /// Absolute offsets where the five-byte signature checked by ExamineClusterForNTFSFiles was
        /// seen. Formatted-scan sweeps fill it and ObtainStrayFileOffset hands it out. Reset does
        /// not clear it, so offsets build up across scans.
        /// </summary>
        private List<long> m_lstStrayNTFSFiles = null;
        /// <summary>
        /// Paths registered in a formatted scan. AddFolderFormattedScan and AddFileFormattedScan
        /// refuse any item whose computed FolderPath is already listed, which drops an item reached
        /// both through the tree and through the cluster sweep under the same path.
        /// </summary>
        private List<String> RegisteredPath = null;
        /// <summary>
        /// Disk offset of the first cluster of each file found by
        /// ReadFileFromFATEntryFormattedScan. The chunk sweep skips clusters at these offsets, so
        /// the start of a file that is already listed is not carved again as raw data.
        /// </summary>
        List<long> m_FileDataStartOffsets = null;
        /// <summary>
        /// CSV report generator
        /// </summary>
        private CSVWriter[] _csvWriter = new CSVWriter[Enum.GetNames(typeof(ConfigurationSettings.ReportIndex)).Length];

        /// <summary>
        /// Cached copy of the first FAT, loaded once by GetFileAllocationTable and kept even across
        /// Reset.
        /// </summary>
        private byte[] _fileAllocationTable = null;
        private int _count = 1;
        private int _noNameFileIterator = 0;

        /// <summary>
        /// Absolute disk offset of the root directory cluster during a formatted scan. It doubles
        /// as the root folder's node number, so the formatted path and registration methods compare
        /// against it where the normal ones compare against 0. It stays -1 until
        /// ReadRootDirectoryFormattedScan sets it.
        /// </summary>
        private long _rootDirectoryOffsetFormattedScan = -1;
        /// <summary>
        /// Next node number for a DIRn folder created for a lost directory cluster.
        /// CreateGenericDirectory names the folder from this value modulo 10000, so 10000 gives
        /// DIR0 and 10001 gives DIR1. Reset does not rewind it.
        /// </summary>
        public long GenericDirectoryIterator = 10000;
        /// <summary>
        /// Shared counter that numbers files and normal-scan folders and resolves node-number
        /// clashes. The constructor and Reset set it to 1, which leaves 0 for the root and -1 for
        /// the orphan folder.
        /// </summary>
        private long _nodeIterator = 10;
        private long _currentReadBytes = 0;
        public long RootFolderNodeNumberInFAT32FormattedScan = 0;

        /// <summary>
        /// Long name assembled so far. It is kept outside the parse call so that a long-name
        /// sequence crossing a cluster boundary can be resumed by the recursive call for the next
        /// cluster, which receives isLongName true.
        /// </summary>
        private String _partialName = null;
        #endregion
        #region Public
        public static string AllCSVReportDirectoryPath = @"Reports\";
        #endregion
        #region events

        /// <summary>
        /// Set by StopScan, possibly from another thread, hence volatile. Every long loop checks it
        /// and breaks, and NormalScan, FormattedScan and GetFolderObjects clear it on entry.
        /// </summary>
        private volatile bool _isStopScan = false; 
        /// <summary>
        /// Records whether the Raw Files folder exists, so carved files create it only once per
        /// scan; Reset clears it.
        /// </summary>
        private bool m_boolIsRawFilesNodeCreated = false;

        private static readonly ILog LoggerInstance = LogManager.GetLogger(typeof(FAT32Reader));
        #endregion
        #region IFileSystemReader Interface

        /// <summary>
        /// Returns the partition info this reader already holds; neither argument is read.
        /// </summary>
        public PartitionInfo GetPartitionInfo(byte[] p_btBootSector, long p_lngRelativeOffset)
        {
            return _currentPartitionInfo;
        }

        public long PartitionOffset
        {
            get
            {
                return _currentPartitionInfo.Offset;
            }
            set
            {
                // Creates the partition info on demand, so an offset can be set before any other
                // partition data exists.
                if (null == _currentPartitionInfo)
                    _currentPartitionInfo = new PartitionInfo();
                _currentPartitionInfo.Offset = value;
            }
        }

        /// <summary>
        /// Reads and writes the ID inside the stored partition info, so that info and its
        /// PartitionID must already exist.
        /// </summary>
        public string ReaderID
        {
            get
            {
                return _currentPartitionInfo.PartitionID.ReaderId;
            }
            set
            {
                _currentPartitionInfo.PartitionID.ReaderId = value;
            }
        }

        public SysReader CurrentSysStorageReaderInstance
        {
            get
            {
                return _sysStorageReaderInstance;
            }
        }

        public PartitionInfo CurrentPartitionInfo
        {
            get
            {
                return _currentPartitionInfo;
            }
        }

        /// <summary>
        /// Handlers are optional; each place in this class that raises the file, folder or percent
        /// events checks for null first.
        /// </summary>
        public event DelFileFound eFileFoundEvent;
        public event DelFolderFound eFolderFoundEvent;
        public event DelGetActualOffset eGetActualOffset;
        public event DelGetBuffer eGetBufferEvent;
        public event UpdatePercent eUpdatePercent;
        #endregion
        #region Constructor
        /// <summary>
        /// Keeps the three instances as given. When FAT32 reports are enabled, the CSV writers are
        /// created here. With error reports also on, the ScanFails writer's file name calls
        /// PartitionLabel.ToString(), so the info passed in must then already carry a non-null
        /// label.
        /// </summary>
        public FAT32Reader(VHDXReader storageReaderInstance, PartitionInfo currentPartitionInfo, SysReader sysStorageReaderInstance)
        {
            this._storageReaderInstance = storageReaderInstance;
            this._currentPartitionInfo = currentPartitionInfo;
            this._sysStorageReaderInstance = sysStorageReaderInstance;
            if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                this.CreateCSVReports();

            _nodeIterator = 1;
        }
        #endregion

        #region Destructor

        /// <summary>
        /// The finalizer only clears the in-memory collections through Reset; it does not close any
        /// disk or CSV handles.
        /// </summary>
        ~FAT32Reader()
        {
            this.Reset();
        }

        #endregion

        #region Interface Functions
        /// <summary>
        /// Parses the boot sector already stored in currentPartitionInfo, fills in sector and
        /// cluster geometry, the ID and the volume label, and stores the info on this reader. It
        /// must run before any scan because it is what sets _bootSector.
        /// </summary>
        public bool GetPartitionInformation(ref PartitionInfo currentPartitionInfo)
        {
            bool bRetVal = false;
            long rootOffest = -1;
            byte[] buffer = currentPartitionInfo.BootSector;

            // On failure ReadBootSector leaves _bootSector null and nothing inside the branch
            // runs, so the geometry fields keep whatever values they had.
            bRetVal = this.ReadBootSector(ref buffer, out this._bootSector);

            if (bRetVal)
            {
                // Get the partition ID for FAT32 as 4 bytes at 0x0043 offset.
                string partitionID = BitConverter.ToUInt32(buffer, 67).ToString("X");
                // Pads the hex form of the 32-bit value to eight digits: 0x1A2B3C formats as
                // 1A2B3C, so two zeros are put in front to give 001A2B3C. Offset 67 is the same
                // field that ReadBootSector stores as SerialNumberOfPartition.
                if (partitionID.Length != 8)
                {
                    int count = 8 - partitionID.Length;
                    for (int i = 0; i < count; i++)
                    {
                        partitionID = "0" + partitionID;
                    }
                }
                currentPartitionInfo.PartitionID.ReaderId = partitionID;

                currentPartitionInfo.BytesPerSectors = this._bootSector.Value.BytesPerLogicalSector;
                currentPartitionInfo.SectorsPerCluster = this._bootSector.Value.LogicalSectorsPerCluster;
                // Cluster size in bytes: 512 bytes per sector times 8 sectors per cluster gives
                // 4096. Every directory read and every data-run length uses this value.
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;

                this.GetRootDirectoryDiskOffset(out rootOffest);

                // Only one disk sector of the root directory is read, which is enough for its
                // leading entries; the label test below looks only at the first 32-byte entry.
                bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(rootOffest, out buffer, Common.DiskSectorSize);

                //Fetching volume label whose attribute value is 8 in Root Directory.
                currentPartitionInfo.PartitionLabel = string.Empty;
                Byte outByte = buffer[11];
                // Only the first entry is examined. If the label entry is not first,
                // PartitionLabel stays empty, and that empty label then appears in every path
                // ReadPath builds.
                outByte = (Byte)(outByte & 0x08);
                if ((int)outByte == 8)
                {
                    currentPartitionInfo.PartitionLabel = Encoding.ASCII.GetString(buffer, 0, 11);
                    currentPartitionInfo.PartitionLabel = currentPartitionInfo.PartitionLabel.Trim();
                }
            }

            // The info is stored on the reader even when parsing failed, so ReaderID and
            // PartitionOffset still work afterwards.
            this._currentPartitionInfo = currentPartitionInfo;

            return bRetVal;
        }
        /// <summary>
        /// Same steps as the one-argument overload; partitionDetails is not read.
        /// </summary>
        public bool GetPartitionInformation(ref PartitionInfo currentPartitionInfo, Dictionary<string, Dictionary<string, string>> partitionDetails)
        {
            bool bRetVal = false;
            string partitionID = string.Empty;
            long rootOffest = -1;
            byte[] buffer = currentPartitionInfo.BootSector;

            bRetVal = this.ReadBootSector(ref buffer, out this._bootSector);

            if (bRetVal)
            {
                // Get the partition ID for FAT32 as 4 bytes at 0x0043 offset.
                partitionID = BitConverter.ToUInt32(buffer, 67).ToString("X");
                if (partitionID.Length != 8)
                {
                    int count = 8 - partitionID.Length;
                    for (int i = 0; i < count; i++)
                    {
                        partitionID = "0" + partitionID;
                    }
                }
                currentPartitionInfo.PartitionID.ReaderId = partitionID;

                currentPartitionInfo.BytesPerSectors = this._bootSector.Value.BytesPerLogicalSector;
                currentPartitionInfo.SectorsPerCluster = this._bootSector.Value.LogicalSectorsPerCluster;
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;

                this.GetRootDirectoryDiskOffset(out rootOffest);

                bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(rootOffest, out buffer, Common.DiskSectorSize);

                //Fetching volume label whose attribute value is 8 in Root Directory.
                currentPartitionInfo.PartitionLabel = string.Empty;
                Byte outByte = buffer[11];
                outByte = (Byte)(outByte & 0x08);
                if ((int)outByte == 8)
                {
                    currentPartitionInfo.PartitionLabel = Encoding.ASCII.GetString(buffer, 0, 11);
                    currentPartitionInfo.PartitionLabel = currentPartitionInfo.PartitionLabel.Trim();
                }
            }

            this._currentPartitionInfo = currentPartitionInfo;

            return bRetVal;
        }

        /// <summary>
        /// Finds a file in its parent folder's child map. The parent's node number must be a key of
        /// _allFolders, otherwise the dictionary indexer throws KeyNotFoundException. A missing
        /// child returns null, and a child that is a folder also gives null through the as cast.
        /// </summary>
        public SysFile GetFile(FileID fileID)
        {
            if (null != this._allFolders[fileID.ParentFolderID.FolderNodeNumber] &&this._allFolders[fileID.ParentFolderID.FolderNodeNumber].ContainsKey(fileID.FileNodeNumber))
                return (this._allFolders[fileID.ParentFolderID.FolderNodeNumber])[fileID.FileNodeNumber] as SysFile;
            else
                return null;
        }

        /// <summary>
        /// Removes the entry from its parent's child map only. _allFiles keeps the node number, so
        /// a later file that arrives with that number is still renumbered by AddFile.
        /// </summary>
        public bool Remove(FileID fileID)
        {
            bool bRetVal = false;

            if (null != this._allFolders[fileID.ParentFolderID.FolderNodeNumber] && this._allFolders[fileID.ParentFolderID.FolderNodeNumber].ContainsKey(fileID.FileNodeNumber))
            {
                this._allFolders[fileID.ParentFolderID.FolderNodeNumber].Remove(fileID.FileNodeNumber);

                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// Clears earlier results, then registers the root (node 0) and orphan (node -1) folders in
        /// that order, parses the root directory's cluster chain, and drains the pending-folder
        /// queue that parsing filled. The orphan folder must exist before any folder with a
        /// non-zero parent is registered, because ReadPath falls back to _allFolders[-1][-1].
        /// p_objScanParams is not read.
        /// </summary>
        public bool NormalScan(FSReaderScanParams p_objScanParams)
        {
            _isStopScan = false;
            bool bRetVal = false;
            this.Reset();
            bRetVal = this.CreateRootFolder();
            if (bRetVal)
            {
                bRetVal = this.CreateOrphanFolder();
                if (bRetVal)
                {
                    bRetVal = this.ReadRootDirectory();
                    if(bRetVal)
                        bRetVal = this.ProcessPendingFolders(this._allPendingFolders, this._allPendingFolderClusters);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Registers the root as node 0 with parent 0. RaiseFolderFoundEvent accepts it
        /// unconditionally because of the node-0 test, and it creates _allFolders, which the file
        /// methods later use without a null check.
        /// </summary>
        private bool CreateRootFolder()
        {
            bool bRetVal = true;
            SysFolder sysFolder = new SysFolder();
            sysFolder.Name = "Partition";
            sysFolder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolder.Name + @"(FAT32)";
            sysFolder.FolderType = SysFolderType.Folder;
            sysFolder.FolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), RootFolderNodeNumberInFAT32.ToString());
            sysFolder.FolderID.FolderNodeNumber = RootFolderNodeNumberInFAT32;
            sysFolder.ParentFolderID = 0;
            this.RaiseFolderFoundEvent(sysFolder);
            return bRetVal;
        }

        /// <summary>
        /// Registers a catch-all folder with node -1 under the root. ReadPath uses it as the
        /// starting ancestor whenever an item's parent is not in _allFolders.
        /// </summary>
        private bool CreateOrphanFolder()
        {
            bool bRetVal = true;
            SysFolder sysFolder = new SysFolder();
            sysFolder.Name = "Orphan-Folder";
            sysFolder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolder.Name;
            sysFolder.FolderType = SysFolderType.Folder;
            sysFolder.FolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), OrphanFolderNodeNumber.ToString());
            sysFolder.FolderID.FolderNodeNumber = OrphanFolderNodeNumber;
            sysFolder.ParentFolderID = 0;
            this.RaiseFolderFoundEvent(sysFolder);
            return bRetVal;
        }

        /// <summary>
        /// Registers a folder when it is the root, sits directly under node 0, or has a parent that
        /// is already known, and then raises eFolderFoundEvent. Otherwise the folder is parked in
        /// _allPendingFolders, and if its node number is already taken in _allFolders it is also
        /// kept as a duplicate. Each outcome writes a row to its own CSV report when FAT32 reports
        /// are on.
        /// </summary>
        private void RaiseFolderFoundEvent(SysFolder folder)
        {
            bool bFoundFolder = false;
            bool bPendingFolder = false;
            bool bDuplicateFolder = false;

            if (null != folder)
            {
                if (null == this._allFolders)
                    this._allFolders = new Dictionary<long, Dictionary<long, object>>();

                if (folder.FolderID.FolderNodeNumber == 0 || folder.ParentFolderID == 0 || this._allFolders.ContainsKey(folder.ParentFolderID))
                {
                    this.AddFolder(folder, ref this._allFolders);

                    if (null != this.eFolderFoundEvent)
                        this.eFolderFoundEvent(folder);

                    bFoundFolder = true;
                }
                else
                {
                    if (null == this._allPendingFolders)
                        this._allPendingFolders = new Dictionary<long, SysFolder>();

                    bPendingFolder = true;

                    if (!this._allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        this._allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    }
                    else
                        bPendingFolder = true;

                    #region Log duplicate records.
                    // A folder reaches this check only when its parent is unknown, so duplicates
                    // are recorded among parked folders only. Registered folders with clashing
                    // numbers are renumbered in AddFolder instead.
                    if (this._allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        if (null == this._allDuplicateFolders)
                            this._allDuplicateFolders = new Dictionary<long, SysFolder>();

                        this._allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                        bDuplicateFolder = true;
                    }
                    #endregion
                }

                #region Fill the CSV.

                if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                {
                    if (bFoundFolder)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.Folders].AddRow(folder);
                    }

                    if (bDuplicateFolder)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFolders].AddRow(folder);
                    }

                    if (bPendingFolder)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFolders].AddRow(folder);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Registers a file whose parent is node 0 or a known folder and raises eFileFoundEvent.
        /// Otherwise it parks the file in _allPendingFiles and records it as a duplicate if its
        /// node number is already in _allFiles. _allFolders is read without a null check, so the
        /// root must be registered first.
        /// </summary>
        private void RaiseFileFoundEvent(SysFile file)
        {
            bool bFoundFile = false;
            bool bPendingFile = false;
            bool bDuplicateFile = false;

            if (null != file)
            {
                if (null == this._allFiles)
                    this._allFiles = new HashSet<long>();

                if (file.FileID.ParentFolderID.FolderNodeNumber == 0 || this._allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    this.AddFile(file, ref this._allFiles);

                    bFoundFile = true;

                    if (null != this.eFileFoundEvent)
                        this.eFileFoundEvent(file);
                }
                else
                {
                    if (null == this._allPendingFiles)
                        this._allPendingFiles = new Dictionary<long, SysFile>();

                    bPendingFile = true;

                    if (!this._allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        this._allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }

                    #region Log duplicate records.
                    if (this._allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        if (null == this._allDuplicateFiles)
                            this._allDuplicateFiles = new Dictionary<long, SysFile>();

                        this._allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);
                        bDuplicateFile = true;
                    }
                    #endregion
                }

                #region Fill the CSV.
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                {
                    if (bFoundFile)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.Files].AddRow(file);
                    }

                    if (bDuplicateFile)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFiles].AddRow(file);
                    }

                    if (bPendingFile)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFiles].AddRow(file);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Builds the display path of a folder or file by following ParentFolderID links up through
        /// _allFolders to the root (node 0), putting each ancestor's name in front. Folders also
        /// get PathSequence, a node-to-name map of the folder and every ancestor it passed. For a
        /// file, the full path including its name goes into FolderPath and is appended to FilePath.
        /// The method returns true only when the ancestor walk ran.
        /// </summary>
        private bool ReadPath(object node)
        {
            bool bRetVal = false;

            if (node is SysFolder)
            {
                SysFolder folder = node as SysFolder;

                if (null == folder.PathSequence)
                    folder.PathSequence = new Dictionary<long, string>();

                // Folders directly under node 0, including the root and the orphan folder, get a
                // fixed prefix. With the label DATA, the root becomes \DATA\Partition(FAT32) and a
                // child named Docs becomes \DATA\Partition(FAT32)\Docs.
                if (folder.ParentFolderID == 0)
                {
                    if (folder.FolderID.FolderNodeNumber == 0)
                    {
                        folder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)";
                    }
                    else
                    {
                        folder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + "Partition(FAT32)" + @"\" + folder.Name;
                    }
                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);

                    if (this._allFolders.ContainsKey(folder.ParentFolderID))
                    {
                        folder.PathSequence.Add(folder.ParentFolderID, (this._allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder).Name);
                    }
                }
                else
                {
                    bRetVal = true;
                    string name = "";

                    // When the parent is unknown the walk starts from the orphan folder, so an
                    // item whose parent never registered is placed under Orphan-Folder. This needs
                    // node -1 to be registered already.
                    SysFolder sysFolderTemp = this._allFolders[-1][-1] as SysFolder;

                    if (true == this._allFolders.ContainsKey(folder.ParentFolderID))
                        sysFolderTemp = this._allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder;

                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);

                    // Moves up one ancestor per pass. Example: folder A has parent Docs (node 3),
                    // and Docs sits under the root. The first pass sees Docs, which is not the
                    // root, so name becomes \Docs and Docs' parent 0 is found. The second pass
                    // sees the root and sets \DATA\Partition(FAT32)\Docs\A.
                    while (bRetVal)
                    {
                        if (this._isStopScan)
                        {
                            break;
                        }
                        if (sysFolderTemp.FolderID.FolderNodeNumber == 0)
                        {
                            folder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + "Partition(FAT32)" + name + @"\" + folder.Name;
                            folder.PathSequence.Add(sysFolderTemp.FolderID.FolderNodeNumber, sysFolderTemp.Name);
                            break;
                        }
                        else
                        {
                            name = @"\" + sysFolderTemp.Name + name;
                            folder.PathSequence.Add(sysFolderTemp.FolderID.FolderNodeNumber, sysFolderTemp.Name);
                        }

                        // If an ancestor's parent is unknown, the walk stops there and that
                        // ancestor's own stored FolderPath becomes the base, so a chain cut off
                        // from the root still gets a path.
                        if (this._allFolders.ContainsKey(sysFolderTemp.ParentFolderID))
                            sysFolderTemp = this._allFolders[sysFolderTemp.ParentFolderID][sysFolderTemp.ParentFolderID] as SysFolder;
                        else
                        {
                            folder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolderTemp.FolderPath + @"\" + folder.Name;
                            folder.PathSequence.Add(sysFolderTemp.FolderID.FolderNodeNumber, sysFolderTemp.Name);
                            break;
                        }
                    }

                    bRetVal = true;
                }
            }
            else if (node is SysFile)
            {
                SysFile file = node as SysFile;

                // A file takes its parent from _allFolders, or the orphan folder when the parent
                // is unknown. The walk then starts at the parent's parent, and the parent's own
                // name is added separately once the root is reached.
                SysFolder sysFolderParent = this._allFolders[-1][-1] as SysFolder;

                if (this._allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    sysFolderParent = this._allFolders[file.FileID.ParentFolderID.FolderNodeNumber][file.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                }

                // When the parent sits directly under node 0 no walk is needed: the path is the
                // prefix plus the file name for a file in the root, or the prefix, the parent name
                // and the file name otherwise.
                if (sysFolderParent.ParentFolderID == 0)
                {
                    if (sysFolderParent.FolderID.FolderNodeNumber == 0)
                    {
                        file.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + "Partition(FAT32)\\" + file.Name;
                    }
                    else
                    {
                        file.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + "Partition(FAT32)\\" + sysFolderParent.Name + @"\" + file.Name;
                    }
                }
                else
                {
                    bRetVal = true;
                    string name = "";

                    SysFolder sysFolderTemp = this._allFolders[-1][-1] as SysFolder;

                    if (true == this._allFolders.ContainsKey(sysFolderParent.ParentFolderID))
                        sysFolderTemp = this._allFolders[sysFolderParent.ParentFolderID][sysFolderParent.ParentFolderID] as SysFolder;

                    while (bRetVal)
                    {
                        if (this._isStopScan)
                        {
                            break;
                        }
                        if (sysFolderTemp.FolderID.FolderNodeNumber == 0)
                        {
                            file.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + "Partition(FAT32)" + name + @"\" + sysFolderParent.Name + @"\" + file.Name;
                            break;
                        }
                        else
                            name = @"\" + sysFolderTemp.Name + name;

                        if (this._allFolders.ContainsKey(sysFolderTemp.ParentFolderID))
                            sysFolderTemp = this._allFolders[sysFolderTemp.ParentFolderID][sysFolderTemp.ParentFolderID] as SysFolder;
                        else
                        {
                            file.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolderTemp.FolderPath + @"\" + file.Name;
                            break;
                        }
                    }

                    bRetVal = true;
                }

                // FilePath grows with each call: every ReadPath run appends the current
                // FolderPath, so running it twice for one file leaves two entries.
                if (null == file.FilePath)
                    file.FilePath = new List<String>();

                file.FilePath.Add(file.FolderPath);
            }

            return bRetVal;
        }

        /// <summary>
        /// Names the root Partition(FAT32) and computes the folder's path before storing it. While
        /// the folder's number is already a key, it takes a fresh number from _nodeIterator. It is
        /// then stored inside its own child map, and descendants later look it up by that final
        /// number.
        /// </summary>
        private bool AddFolder(SysFolder folder, ref Dictionary<long, Dictionary<long, object>> allFolders)
        {
            bool bRetVal = false;

            if (null != folder)
            {
                if (null == allFolders)
                    allFolders = new Dictionary<long, Dictionary<long, object>>();

                if (folder.FolderID.FolderNodeNumber == 0)
                    folder.Name = "Partition(FAT32)";

                ReadPath(folder);

                // Clash example: if node 7 is already a key and _nodeIterator is 12, the folder
                // becomes 12 and the counter moves to 13. The loop repeats until a free number is
                // found.
                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    folder.FolderID.FolderNodeNumber = this._nodeIterator++;

                if (!this._allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    this._allFolders.Add(folder.FolderID.FolderNodeNumber, null);

                if (null == allFolders[folder.FolderID.FolderNodeNumber])
                    allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<long, object>();

                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);

                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// Queues a folder for directory reading together with its first cluster, both keyed by its
        /// node number. Dictionary.Add throws if that node number is already queued.
        /// </summary>
        private bool AddFolderToPendingState(SysFolder currentFolder, UInt32 clusterNumber)
        {
            bool bRetVal = true;
            if (null == this._allPendingFolders)
                this._allPendingFolders = new Dictionary<long, SysFolder>();

            this._allPendingFolders.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder);

            if (null == this._allPendingFolderClusters)
                this._allPendingFolderClusters = new Dictionary<long, UInt32>();

            this._allPendingFolderClusters.Add(currentFolder.FolderID.FolderNodeNumber, clusterNumber);

            return bRetVal;
        }

        /// <summary>
        /// Computes the file's path, renumbers the file from _nodeIterator while its number is
        /// taken in _allFiles, then places it in its parent's child map, creating that map if the
        /// parent has no entry yet.
        /// </summary>
        private bool AddFile(SysFile file, ref HashSet<long> allFiles)
        {
            bool bRetVal = false;

            if (null != file)
            {
                if (null == allFiles)
                    allFiles = new HashSet<long>();

                if (null == file.FilePath)
                    file.FilePath = new List<String>();

                ReadPath(file);

                while (allFiles.Contains(file.FileID.FileNodeNumber))
                    file.FileID.FileNodeNumber = this._nodeIterator++;

                if (!this._allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                    this._allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, null);

                if (null == this._allFolders[file.FileID.ParentFolderID.FolderNodeNumber])
                    this._allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<long, object>();

                this._allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                this._allFiles.Add(file.FileID.FileNodeNumber);

                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// Reads the first cluster of the root directory and parses it with parent node 0;
        /// ReadAllEntries follows the FAT chain for the rest of the root directory.
        /// </summary>
        private bool ReadRootDirectory()
        {
            long offset;
            bool bRetVal = false;

            bRetVal = this.GetRootDirectoryDiskOffset(out offset);

            if (bRetVal)
            {
                byte[] directoryBuffer = null;

                bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(offset, out directoryBuffer, (int)this._currentPartitionInfo.BytesPerCluster);

                if (bRetVal)
                {
                    bRetVal = this.ReadAllEntries(ref directoryBuffer, 0, this._bootSector.Value.StartClusterNumberOfRootDirectory, false, false, false);
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Drains the pending queue one folder at a time, reading each folder's first cluster and
        /// parsing its entries. Folders found during parsing go into the same dictionaries, so the
        /// loop runs until no subdirectory is left or a stop is requested. Progress is iPercent
        /// over the starting count plus one: 9 pending at the start gives a total of 10 and 20
        /// percent on the first pass. A computed 100 is reported as 90, and values above 100 are
        /// not reported.
        /// </summary>
        private bool ProcessPendingFolders(Dictionary<long, SysFolder> pendingFolders, Dictionary<long, UInt32> pendingFoldersCluster)
        {
            bool bRetVal = true;

            long nodeNumber = -1;
            UInt32 clusterChainValue = 0;
            int iPercent = 1;
            int iTotalCountOfItems = 1;
            if (pendingFolders != null && pendingFolders.Count > 0)
            {
                iTotalCountOfItems = pendingFolders.Count + 1;
            }
            while (null != pendingFolders && pendingFolders.Count > 0)
            {
                if (this._isStopScan)
                {
                    break;
                }
                iPercent += 1;
                int iPercentProcessed = (int)((iPercent * 100.0) / iTotalCountOfItems);

                if (eUpdatePercent != null)
                {
                    if (iPercentProcessed >= 0 && iPercentProcessed <= 100)
                    {
                        if (iPercentProcessed == 100)
                            iPercentProcessed = 90;
                        this.eUpdatePercent(iPercentProcessed);
                    }

                }
                // Takes the key at the end of the dictionary's current enumeration order rather
                // than the first one.
                nodeNumber = pendingFolders.Keys.ElementAt(pendingFolders.Keys.Count - 1);

                SysFolder currentFolder = null;

                if (pendingFolders.ContainsKey(nodeNumber))
                {
                    currentFolder = pendingFolders[nodeNumber];
                    bRetVal = pendingFolders.Remove(currentFolder.FolderID.FolderNodeNumber);
                }
                
                if (null != pendingFoldersCluster && pendingFoldersCluster.Count > 0 && pendingFoldersCluster.ContainsKey(nodeNumber))
                {
                    clusterChainValue = pendingFoldersCluster[nodeNumber];
                    bRetVal = pendingFoldersCluster.Remove(nodeNumber);
                }

                // A folder whose stored cluster is a chain-end value such as 0 is dropped without
                // being read.
                if (!this.IsClusterChainEnd(clusterChainValue))
                {
                    if (null == this._allProcessedFolderNumbers)
                        this._allProcessedFolderNumbers = new List<long>();

                    // Ensures each node number is read at most once, even if the folder is queued
                    // again.
                    if (!this._allProcessedFolderNumbers.Contains(nodeNumber))
                    {
                        long offset = -1;
                        this._allProcessedFolderNumbers.Add(nodeNumber);
                        bRetVal = GetDiskOffsetFrom(clusterChainValue, out offset);

                        if (bRetVal)
                        {
                            byte[] directoryBuffer = null;

                            bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(offset, out directoryBuffer, (int)this._currentPartitionInfo.BytesPerCluster);

                            if (bRetVal)
                            {
                                // Passes the folder's Deleted flag, so entries inside a deleted
                                // folder are marked deleted as well.
                                bRetVal = this.ReadAllEntries(ref directoryBuffer, nodeNumber, clusterChainValue, currentFolder.Deleted, false, false);
                            }
                        }
                    }
                }
            }

            if (null != pendingFoldersCluster)
                pendingFoldersCluster.Clear();

            return bRetVal;
        }

        /// <summary>
        /// Parses one directory cluster of 32-byte entries, and recurses into the next cluster of
        /// the chain once the whole buffer is used up. parentNodeNumber is the node the entries
        /// belong to, and isOtherCluster marks a continuation cluster. isLongName, together with
        /// _partialName, carries a long name that began in the previous cluster. Returns false when
        /// the first cluster of a non-root directory does not start with dot entries, which rejects
        /// data that is not a directory.
        /// </summary>
        private bool ReadAllEntries(ref byte[] buffer, long parentNodeNumber, UInt32 currentClusterNumber, bool isDeleted, bool isOtherCluster, bool isLongName)
        {
            bool bRetVal = true;
                    
            if (null != buffer && buffer.Length > 0)
            {
                int index = 0;
                // A call that continues a long name from the previous cluster starts from the
                // saved part; any other call discards the saved part.
                string LongName = string.Empty; ;
                if (isLongName)
                {
                    LongName = _partialName;
                }
                else
                _partialName = string.Empty;
                // Stops once fewer than 32 bytes remain; one 4096-byte cluster holds 128 entries.
                while (index + 32 <= buffer.Length)
                {
                    if (this._isStopScan)
                    {
                        break;
                    }
                    #region Parsing Conditions

                    // First-cluster check for subdirectories: if neither the first entry nor the
                    // second looks like a dot entry, the buffer is treated as not a directory and
                    // nothing is parsed. The root (node 0) has no dot entries and is exempt, as
                    // are continuation clusters.
                    if (!isOtherCluster && index == 0 && parentNodeNumber != 0 && buffer[index] != (byte)'.' && buffer[index + 32] != (byte)'.' && buffer[index + 32 + 1] != (byte)'.')
                    {
                        bRetVal = false;
                        return bRetVal;
                    }

                    // The dot and dot-dot entries are skipped together as 64 bytes. They point
                    // back to this folder and its parent, and would otherwise be listed as
                    // folders.
                    if (buffer[index] == (byte)'.' && buffer[index + 32] == (byte)'.' && buffer[index + 32 + 1] == (byte)'.')
                    {
                        index += (32 + 32);
                        continue;
                    }

                    // index now points at the attribute byte, offset 11 of the entry; each branch
                    // below subtracts 11 again before moving on to the next entry.
                    index += 11;

                    // A zero attribute byte ends this cluster's parse. Because index then stays
                    // below buffer.Length, the chain walk after the loop is skipped too, so no
                    // later cluster of this directory is read.
                    if (buffer[index] == 0)
                    {

                        break;
                    }
                    else if (buffer[index] == 0x08)
                    {
                        // An attribute of exactly 0x08 is a volume label entry; it is skipped
                        // without creating an item.
                        index -= 11;
                        index += 32;
                        continue;
                    }


                    // A low nibble of 0x0F in the attribute marks a long-name entry. Each one
                    // holds 13 UTF-16 characters in three pieces: 5 at offset 1, 6 at offset 14
                    // and 2 at offset 28. The entries are stored last part first, so each new
                    // piece goes in front of the name gathered so far.
                    if ((buffer[index] & 0x0F) == 0x0F)
                    {
                        index -= 11;
                        String returnString = "";
                        if (LongName == null)
                            LongName = "";
                        byte[] nameCharacters = new byte[10];
                        Array.Copy(buffer, index + 1, nameCharacters, 0, 10);
                        this.Replace(ref nameCharacters);
                        returnString += Encoding.Unicode.GetString(nameCharacters);
                        nameCharacters = null;

                        nameCharacters = new byte[12];
                        Array.Copy(buffer, index + 14, nameCharacters, 0, 12);
                        this.Replace(ref nameCharacters);
                        returnString += Encoding.Unicode.GetString(nameCharacters);
                        nameCharacters = null;

                        nameCharacters = new byte[4];
                        Array.Copy(buffer, index + 28, nameCharacters, 0, 4);
                        this.Replace(ref nameCharacters);
                        returnString += Encoding.Unicode.GetString(nameCharacters);

                        // Null characters left after Replace are removed here, including the
                        // single terminator that ends a long name; a final piece of one letter,
                        // then a terminator, then 0xFFFF padding, ends up as just that letter.
                        returnString = returnString.Replace("\0", string.Empty);

                        nameCharacters = null;

                        // _partialName mirrors the running name, so a sequence cut off by the end
                        // of the cluster can resume in the next call. The index step below moves
                        // from this entry's start to the next 32-byte entry, which is either
                        // another long-name part or the short entry that takes the name.
                        LongName = returnString + LongName;
                        _partialName = LongName;
                        index += 32; // to skip the short name which follows the LongName entries.
                        isLongName = true;
                    }
                    else if ((buffer[index] & 0x10) == 0x10)
                    {
                        // Attribute bit 0x10 marks a directory. The long name, if any, is handed
                        // over and then cleared, so it is not applied to the next entry.
                        bRetVal = this.ReadDirectoryFromFATEntry(index, parentNodeNumber, buffer, isLongName, LongName, isDeleted);
                        isLongName = false;
                        LongName = null;

                        index -= 11;
                        index += 32;
                    }
                    else
                    {
                        // Any other attribute combination is read as a file, including deleted
                        // entries.
                        bRetVal = this.ReadFileFromFATEntry(index, parentNodeNumber, buffer, isLongName, LongName, isDeleted);
                        isLongName = false;
                        LongName = null;

                        index -= 11;
                        index += 32;
                    }

                    #endregion
                }

                // Once the whole buffer is used up, the next cluster of the chain is looked up in
                // the FAT and parsed recursively. isOtherCluster is passed as true so the
                // dot-entry check is skipped, and isLongName so a split long name continues.
                // Recursion depth grows with the number of clusters in the directory.
                if (index >= buffer.Length)
                {
                    UInt32 newCurrentClusterNumber = EndOfClusterChain4;
                    bRetVal = this.ReadNextClusterFromFAT(currentClusterNumber, out newCurrentClusterNumber);

                    if (!this.IsClusterChainEnd(newCurrentClusterNumber))
                    {
                        long offset = -1;
                        bRetVal = GetDiskOffsetFrom(newCurrentClusterNumber, out offset);

                        if (bRetVal)
                        {
                            bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(offset, out buffer, (int)this._currentPartitionInfo.BytesPerCluster);

                            if (bRetVal)
                                this.ReadAllEntries(ref buffer, parentNodeNumber, newCurrentClusterNumber, isDeleted, true, isLongName);
                        }
                    }
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Builds a SysFile from the 32-byte entry whose attribute byte is at startIndex, numbers
        /// it from _nodeIterator, decodes its timestamps and size, turns its cluster chain into
        /// data runs and reports it.
        /// </summary>
        private bool ReadFileFromFATEntry(int startIndex, long parentNodeNumber, byte[] buffer, bool isLongName, String name, bool isDeleted)
        {
            bool bRetVal = true;
            
            startIndex -= 11;

            SysFile file = new SysFile();

            // 0xE5 in the first name byte is the FAT marker for a deleted entry. Such an entry is
            // still parsed and reported, flagged Deleted; any other entry inherits the parent's
            // isDeleted.
            if ((char)0xE5 == (char)buffer[startIndex])
                file.Deleted = true;
            else
                file.Deleted = isDeleted;

            file.FileID = new FileID();
            // Files and normal-scan folders both take numbers from this shared counter, so the
            // counter never gives one number to two items.
            file.FileID.FileNodeNumber = this._nodeIterator;
            file.FileID.ParentFolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), parentNodeNumber.ToString());
            this._nodeIterator++;

            if (isLongName)
                file.Name = name.Trim();

            // The short name is 8 name bytes and 3 extension bytes, each trimmed and joined by a
            // dot. README plus TXT gives README.TXT, and an entry with no extension gives README.
            // with a trailing dot, so a file's ShortName is never empty.
            file.ShortName = Encoding.ASCII.GetString(buffer, startIndex, 8).Trim() + "." + Encoding.ASCII.GetString(buffer, startIndex + 8, 3).Trim();
            // Without a long name, ValidateName copies the short name into Name.
            ValidateName(file);
            file.Attributes = buffer[startIndex + 11];

            UInt16 createTime = BitConverter.ToUInt16(buffer, startIndex + 14);
            UInt16 createDate = BitConverter.ToUInt16(buffer, startIndex + 16);
            try
            {
                // In the DOS timestamps, the year is 1980 plus bits 15-9 of the date, the month is
                // bits 8-5 and the day bits 4-0. Hours are bits 15-11 of the time, minutes bits
                // 10-5, and seconds bits 4-0 times two, so a time of 0x7B2F decodes to 15:25:30. A
                // zero date gives month 0, which DateTime rejects; the catch then logs it and the
                // later timestamps of this entry stay unset.
                file.Created = new DateTime(((createDate >> 9) + 1980), ((createDate & 0x1E0) >> 5), createDate & 0x1F, createTime >> 11, ((createTime & 0x7E0) >> 5), (createTime & 0x1F) * 2);

                UInt16 lastAccessDate = BitConverter.ToUInt16(buffer, startIndex + 18);
                file.LastAccess = new DateTime(((lastAccessDate >> 9) + 1980), ((lastAccessDate & 0x1E0) >> 5), lastAccessDate & 0x1F, 0, 0, 0);

                UInt16 writeTimeZero = BitConverter.ToUInt16(buffer, startIndex + 22);
                UInt16 writeDateZero = BitConverter.ToUInt16(buffer, startIndex + 24);
                file.Modified = new DateTime(((writeDateZero >> 9) + 1980), ((writeDateZero & 0x1E0) >> 5), writeDateZero & 0x1F, writeTimeZero >> 11, ((writeTimeZero & 0x7E0) >> 5), (writeTimeZero & 0x1F) * 2);
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex.Message);
            }

            // The first cluster is split across two 16-bit fields, the high word at offset 20 and
            // the low word at offset 26. A high word of 0x0001 and a low word of 0x0002 give
            // cluster 0x00010002, that is 65538.
            UInt32 firstClusterNumber = (UInt32)BitConverter.ToUInt16(buffer, startIndex + 20) << 16;
            firstClusterNumber += BitConverter.ToUInt16(buffer, startIndex + 26);

            // ReaderStream holds the first cluster number; ConvertFAT32FileClustersChainToDataRuns
            // reads it back as the start of the chain.
            file.ReaderStream = firstClusterNumber;
            // Both sizes come from the field at offset 28, so SizeOnDisk holds the byte length
            // rather than a whole number of clusters.
            file.ActualSize = (long)BitConverter.ToUInt32(buffer, startIndex + 28);
            file.SizeOnDisk = (long)BitConverter.ToUInt32(buffer, startIndex + 28);
            file.IsDataResident = false;

            List<DataRunAttribute> dataRuns = null;
            bRetVal = this.ConvertFAT32FileClustersChainToDataRuns(file, out dataRuns);
            file.VMReaderStream = dataRuns;

            if (this.IsShown(file))
                this.RaiseFileFoundEvent(file);

            return bRetVal;
        }

        /// <summary>
        /// Builds a SysFolder from a directory entry, numbers it from _nodeIterator, registers it,
        /// and queues its first cluster for ProcessPendingFolders. The folder ID is set inside the
        /// try block ahead of the dates, so an invalid date still leaves the folder numbered.
        /// </summary>
        private bool ReadDirectoryFromFATEntry(int startIndex, long parentNodeNumber, byte[] buffer, bool isLongName, String name, bool isDeleted)
        {
            bool bRetVal = true;

            startIndex -= 11;

            SysFolder folder = new SysFolder();

            if ((char)0xE5 == (char)buffer[startIndex])
                folder.Deleted = true;
            else
                folder.Deleted = isDeleted;

            try
            {
                folder.ParentFolderID = parentNodeNumber;
                folder.FolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.Offset.ToString(), this._nodeIterator.ToString());
                folder.FolderID.FolderNodeNumber = this._nodeIterator;
                folder.FolderID.PartitionID = this._currentPartitionInfo.PartitionID;
                this._nodeIterator++;

                if (isLongName)
                    folder.Name = name;

                // A folder's short name is its 11 raw bytes trimmed, with no dot added, so DOCS
                // padded with spaces becomes DOCS.
                folder.ShortName = Encoding.ASCII.GetString(buffer, startIndex, 11).Trim();
                ValidateName(folder);
                folder.Attributes = buffer[startIndex + 11];

                UInt16 createTime = BitConverter.ToUInt16(buffer, startIndex + 14);
                UInt16 createDate = BitConverter.ToUInt16(buffer, startIndex + 16);
                folder.Created = new DateTime(((createDate >> 9) + 1980), ((createDate & 0x1E0) >> 5), createDate & 0x1F, createTime >> 11, ((createTime & 0x7E0) >> 5), (createTime & 0x1F) * 2);

                UInt16 lastAccessDate = BitConverter.ToUInt16(buffer, startIndex + 18);
                folder.LastAccess = new DateTime(((lastAccessDate >> 9) + 1980), ((lastAccessDate & 0x1E0) >> 5), lastAccessDate & 0x1F, 0, 0, 0);

                UInt16 writeTimeZero = BitConverter.ToUInt16(buffer, startIndex + 22);
                UInt16 writeDateZero = BitConverter.ToUInt16(buffer, startIndex + 24);
                folder.Modified = new DateTime(((writeDateZero >> 9) + 1980), ((writeDateZero & 0x1E0) >> 5), writeDateZero & 0x1F, writeTimeZero >> 11, ((writeTimeZero & 0x7E0) >> 5), (writeTimeZero & 0x1F) * 2);
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex.Message);
            }

            UInt32 firstClusterNumber = (UInt32)BitConverter.ToUInt16(buffer, startIndex + 20) << 16;
            firstClusterNumber += BitConverter.ToUInt16(buffer, startIndex + 26);

            // A long name of $RECYCLEBIN, in any letter case, is shown as $RECYCLE.BIN.
            if (!string.IsNullOrEmpty(folder.Name) && string.Equals(folder.Name, "$RECYCLEBIN", System.StringComparison.InvariantCultureIgnoreCase))
            {
                folder.Name = "$RECYCLE.BIN";
            }

            // Registration comes before queueing, so by the time the folder's children are parsed
            // and look it up as their parent, it is already in _allFolders or parked as pending.
            if (this.IsShown(folder))
            {
                this.RaiseFolderFoundEvent(folder);
                this.AddFolderToPendingState(folder, firstClusterNumber);
            }

            return bRetVal;
        }

        /// <summary>
        /// Parses the root and every reachable directory, numbering folders by disk offset, then
        /// clears the queues. It then sweeps the data region cluster by cluster for lost
        /// directories and data that can be carved. The shared
        /// RawDataReader.m_IsFirstSweepThroughVolumeComplete flag is set when the sweep returns,
        /// even after a stop request. p_objScanParams is not read.
        /// </summary>
        public bool FormattedScan(FSReaderScanParams p_objScanParams)
        {
            _isStopScan = false;
            bool bRetVal = false;
            this.Reset();

            bRetVal = this.ReadRootDirectoryFormattedScan();

            if (bRetVal)
            {
                bRetVal = this.ProcessPendingFoldersFormattedScan(this._allPendingFolders, this._allPendingFolderClusters);
                // The queues are emptied so the sweep starts clean; TraverseRemainingBlockInChunks
                // reuses them for each lost directory.
                if (this._allPendingFolders != null)
                    this._allPendingFolders.Clear();
                if (this._allPendingFolderClusters != null)
                    this._allPendingFolderClusters.Clear();
                
                bRetVal = this.TraverseRemainingBlockInChunks();
                RawDataReader.m_IsFirstSweepThroughVolumeComplete = true;
            }

            return bRetVal;
        }
        /// <summary>
        /// In a formatted scan the root's node number and parent are both the root directory's disk
        /// offset. That offset is also kept in RootFolderNodeNumberInFAT32FormattedScan so the
        /// generic and raw folders can hang under the root.
        /// </summary>
        private bool CreateRootFolder(long folderNodeNumber)
        {
            bool bRetVal = true;
            SysFolder sysFolder = new SysFolder();
            sysFolder.Name = "Partition";
            sysFolder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolder.Name + @"(FAT32)";
            sysFolder.FolderType = SysFolderType.Folder;
            sysFolder.FolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), folderNodeNumber.ToString());
            sysFolder.FolderID.FolderNodeNumber = folderNodeNumber;
            sysFolder.ParentFolderID = folderNodeNumber;
            RootFolderNodeNumberInFAT32FormattedScan = folderNodeNumber;
            this.RaiseFolderFoundEventFormattedScan(sysFolder);

            return bRetVal;
        }
        /// <summary>
        /// The orphan folder keeps node -1, but its parent is the root's disk offset, which
        /// RaiseFolderFoundEventFormattedScan accepts directly.
        /// </summary>
        private bool CreateOrphanFolder(long parentFolderNodeNumber)
        {
            bool bRetVal = true;
            SysFolder sysFolder = new SysFolder();
            sysFolder.Name = "Orphan-Folder";
            sysFolder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolder.Name;
            sysFolder.FolderType = SysFolderType.Folder;
            sysFolder.FolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), OrphanFolderNodeNumber.ToString());
            sysFolder.FolderID.FolderNodeNumber = OrphanFolderNodeNumber;
            sysFolder.ParentFolderID = parentFolderNodeNumber;
            this.RaiseFolderFoundEventFormattedScan(sysFolder);
            return bRetVal;
        }
        /// <summary>
        /// Creates a deleted DIRn folder under the root for a directory cluster found by the sweep,
        /// and returns its node number so the cluster's entries can be parsed into it. With
        /// GenericDirectoryIterator at 10000, the folder is DIR0 with node 10000 and the counter
        /// moves to 10001.
        /// </summary>
        private bool CreateGenericDirectory(out long p_longDirectoryNodeNumber)
        {
            bool bRetVal = true;
            p_longDirectoryNodeNumber = 0;

            SysFolder sysFolder = new SysFolder();
            sysFolder.Deleted = true;
            sysFolder.Name = "DIR" + (GenericDirectoryIterator % 10000).ToString();
            sysFolder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolder.Name;
            sysFolder.FolderType = SysFolderType.Folder;

            sysFolder.FolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), this.GenericDirectoryIterator.ToString());
            sysFolder.FolderID.FolderNodeNumber = this.GenericDirectoryIterator;
            sysFolder.ParentFolderID = this.RootFolderNodeNumberInFAT32FormattedScan;
            p_longDirectoryNodeNumber = this.GenericDirectoryIterator++;
            RaiseFolderFoundEventFormattedScan(sysFolder);
            return bRetVal;
        }
        /// <summary>
        /// Creates the Raw Files folder under the root with node Common.RawFilesParentFolderID; the
        /// per-type folders for carved files hang under it.
        /// </summary>
        private bool CreateRawFilesDirectory()
        {
            bool bRetVal = true;
            SysFolder sysFolder = new SysFolder();
            sysFolder.Deleted = true;
            sysFolder.Name = "Raw Files";
            sysFolder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolder.Name;
            sysFolder.FolderType = SysFolderType.Folder;
            sysFolder.FolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), Common.RawFilesParentFolderID.ToString());
            sysFolder.FolderID.FolderNodeNumber = Common.RawFilesParentFolderID;
            sysFolder.ParentFolderID = this.RootFolderNodeNumberInFAT32FormattedScan;
            this.RaiseFolderFoundEventFormattedScan(sysFolder);
            m_boolIsRawFilesNodeCreated = true;
            return bRetVal;
        }
        /// <summary>
        /// Creates a folder for one carved file type. It is named by the upper-cased text after the
        /// last dot of the carved file's name (photo.jpg gives JPG; a name with no dot is used
        /// whole) and numbered RawDataReader.InverseID(fileTypeID). Any exception, such as a null
        /// name, is logged and false is returned, so the file is not assigned.
        /// </summary>
        private bool CreateExtensionFolder(int p_intFileTypeID, string p_strFileName)
        {
            bool bRetVal = false;
            try
            {
                SysFolder sysFolder = new SysFolder();
                sysFolder.Deleted = true;
                sysFolder.Name = p_strFileName.Substring(p_strFileName.LastIndexOf(".")+ 1).ToUpper();
                sysFolder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolder.Name;
                sysFolder.FolderType = SysFolderType.Folder;
                sysFolder.FolderID = new FolderID(this.ReaderID,
                    this._currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(),
                    RawDataReader.InverseID(p_intFileTypeID).ToString());
                sysFolder.FolderID.FolderNodeNumber = RawDataReader.InverseID(p_intFileTypeID);
                sysFolder.ParentFolderID = Common.RawFilesParentFolderID;
                this.RaiseFolderFoundEventFormattedScan(sysFolder);
                bRetVal = true;
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex);
            }
            return bRetVal;
        }
        /// <summary>
        /// Numbers a carved file from _nodeIterator, marks it deleted, places it in the type folder
        /// whose node is RawDataReader.InverseID(fileTypeID), and reports it.
        /// </summary>
        private void AssignParentFolderToFile(int p_intFileTypeID, SysFile p_objFileFromRaw)
        {
            long lngID = -1;
           
            lngID = RawDataReader.InverseID(p_intFileTypeID);

            #region Set File details for RAW Files
            p_objFileFromRaw.Deleted = true;
            p_objFileFromRaw.FileID = new FileID();
            p_objFileFromRaw.FileID.FileNodeNumber = this._nodeIterator;
            p_objFileFromRaw.FileID.ParentFolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), lngID.ToString());
            this._nodeIterator++;
            #endregion

            if (this.IsShown(p_objFileFromRaw))
                this.RaiseFileFoundEventFormattedScan(p_objFileFromRaw);
        }

        /// <summary>
        /// Works like RaiseFolderFoundEvent, but the root test compares against the root's disk
        /// offset. When AddFolderFormattedScan refuses an item because its path is already
        /// registered, the method returns early: no event is raised and no CSV row is written.
        /// </summary>
        private void RaiseFolderFoundEventFormattedScan(SysFolder folder)
        {
            bool bFoundFolder = false;
            bool bPendingFolder = false;
            bool bDuplicateFolder = false;
            if (null != folder)
            {
                if (null == this._allFolders)
                    this._allFolders = new Dictionary<long, Dictionary<long, object>>();

                
                if (folder.FolderID.FolderNodeNumber == this._rootDirectoryOffsetFormattedScan || folder.ParentFolderID == this._rootDirectoryOffsetFormattedScan || this._allFolders.ContainsKey(folder.ParentFolderID))
                {
                    if (false == this.AddFolderFormattedScan(folder, ref this._allFolders))
                        return;

                    if (null != this.eFolderFoundEvent)
                        this.eFolderFoundEvent(folder);

                    bFoundFolder = true;
                }
                else
                {
                    if (null == this._allPendingFolders)
                        this._allPendingFolders = new Dictionary<long, SysFolder>();

                    bPendingFolder = true;

                    if (!this._allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        this._allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    }
                    else
                        bPendingFolder = true;

                    #region Log duplicate entries.
                    if (this._allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        if (null == this._allDuplicateFolders)
                            this._allDuplicateFolders = new Dictionary<long, SysFolder>();

                        this._allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                        bDuplicateFolder = true;
                    }
                    #endregion
                }

                #region Fill the CSV.
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                {
                    if (bFoundFolder)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.Folders].AddRow(folder);
                    }

                    if (bDuplicateFolder)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFolders].AddRow(folder);
                    }

                    if (bPendingFolder)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFolders].AddRow(folder);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Works like RaiseFileFoundEvent. A file whose path is already registered is dropped by
        /// the early return, with no event and no report row.
        /// </summary>
        private void RaiseFileFoundEventFormattedScan(SysFile file)
        {
            bool bFoundFile = false;
            bool bPendingFile = false;
            bool bDuplicateFile = false;

            if (null != file)
            {
                if (null == this._allFiles)
                    this._allFiles = new HashSet<long>();

                if (file.FileID.ParentFolderID.FolderNodeNumber == this._rootDirectoryOffsetFormattedScan || this._allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    if (false == this.AddFileFormattedScan(file, ref this._allFiles))
                        return;

                    bFoundFile = true;

                    if (null != this.eFileFoundEvent)
                        this.eFileFoundEvent(file);
                }
                else
                {
                    if (null == this._allPendingFiles)
                        this._allPendingFiles = new Dictionary<long, SysFile>();

                    bPendingFile = true;

                    if (!this._allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        this._allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }

                    #region Log duplicate records.
                    if (this._allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        if (null == this._allDuplicateFiles)
                            this._allDuplicateFiles = new Dictionary<long, SysFile>();

                        this._allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);
                        bDuplicateFile = true;
                    }
                    #endregion
                }

                #region Fill the CSV.
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                {
                    if (bFoundFile)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.Files].AddRow(file);
                    }

                    if (bDuplicateFile)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.DuplicateFiles].AddRow(file);
                    }

                    if (bPendingFile)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.PendingFiles].AddRow(file);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Follows the same path walk as ReadPath, but identifies the root by
        /// _rootDirectoryOffsetFormattedScan instead of 0.
        /// </summary>
        private bool ReadPathFormattedScan(object node)
        {
            bool bRetVal = false;

            if (node is SysFolder)
            {
                SysFolder folder = node as SysFolder;

                if (null == folder.PathSequence)
                    folder.PathSequence = new Dictionary<long, string>();


                if (folder.ParentFolderID == this._rootDirectoryOffsetFormattedScan)
                {
                    if (folder.FolderID.FolderNodeNumber == this._rootDirectoryOffsetFormattedScan)
                    {
                        folder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)";
                    }
                    else
                    {
                        folder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + "Partition(FAT32)" + @"\" + folder.Name;
                    }

                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);

                    if (this._allFolders.ContainsKey(folder.ParentFolderID))
                    {
                        folder.PathSequence.Add(folder.ParentFolderID, (this._allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder).Name);
                    }
                }
                else
                {
                    bRetVal = true;
                    string name = "";

                    SysFolder sysFolderTemp = this._allFolders[-1][-1] as SysFolder;

                    if (true == this._allFolders.ContainsKey(folder.ParentFolderID))
                        sysFolderTemp = this._allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder;

                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);

                    while (bRetVal)
                    {
                        if (this._isStopScan)
                        {
                            break;
                        }
                        if (sysFolderTemp.FolderID.FolderNodeNumber == this._rootDirectoryOffsetFormattedScan)
                        {
                            folder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + "Partition(FAT32)" + name + @"\" + folder.Name;
                            folder.PathSequence.Add(sysFolderTemp.FolderID.FolderNodeNumber, sysFolderTemp.Name);
                            break;
                        }
                        else
                        {
                            name = @"\" + sysFolderTemp.Name + name;
                            folder.PathSequence.Add(sysFolderTemp.FolderID.FolderNodeNumber, sysFolderTemp.Name);
                        }

                        if (this._allFolders.ContainsKey(sysFolderTemp.ParentFolderID))
                            sysFolderTemp = this._allFolders[sysFolderTemp.ParentFolderID][sysFolderTemp.ParentFolderID] as SysFolder;
                        else
                        {
                            folder.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolderTemp.FolderPath + @"\" + folder.Name;
                            folder.PathSequence.Add(sysFolderTemp.FolderID.FolderNodeNumber, sysFolderTemp.Name);
                            break;
                        }
                    }

                    bRetVal = true;
                }
            }
            else if (node is SysFile)
            {
                SysFile file = node as SysFile;

                SysFolder sysFolderParent = this._allFolders[-1][-1] as SysFolder;

                if (this._allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    sysFolderParent = this._allFolders[file.FileID.ParentFolderID.FolderNodeNumber][file.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                }

                if (sysFolderParent.ParentFolderID == this._rootDirectoryOffsetFormattedScan)
                {
                    if (sysFolderParent.FolderID.FolderNodeNumber == this._rootDirectoryOffsetFormattedScan)
                    {
                        file.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + "Partition(FAT32)\\" + file.Name;
                    }
                    else
                    {
                        file.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + "Partition(FAT32)\\" + sysFolderParent.Name + @"\" + file.Name;
                    }
                }
                else
                {
                    bRetVal = true;
                    string name = "";

                    SysFolder sysFolderTemp = this._allFolders[-1][-1] as SysFolder;

                    if (true == this._allFolders.ContainsKey(sysFolderParent.ParentFolderID))
                        sysFolderTemp = this._allFolders[sysFolderParent.ParentFolderID][sysFolderParent.ParentFolderID] as SysFolder;

                    while (bRetVal)
                    {
                        if (this._isStopScan)
                        {
                            break;
                        }
                        if (sysFolderTemp.FolderID.FolderNodeNumber == this._rootDirectoryOffsetFormattedScan)
                        {
                            file.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + "Partition(FAT32)" + name + @"\" + sysFolderParent.Name + @"\" + file.Name;
                            break;
                        }
                        else
                            name = @"\" + sysFolderTemp.Name + name;

                        if (this._allFolders.ContainsKey(sysFolderTemp.ParentFolderID))
                            sysFolderTemp = this._allFolders[sysFolderTemp.ParentFolderID][sysFolderTemp.ParentFolderID] as SysFolder;
                        else
                        {
                            file.FolderPath = @"\" + this._currentPartitionInfo.PartitionLabel + @"\" + sysFolderTemp.FolderPath + @"\" + file.Name;
                            break;
                        }
                    }

                    bRetVal = true;
                }

                if (null == file.FilePath)
                    file.FilePath = new List<String>();

                file.FilePath.Add(file.FolderPath);
            }

            return bRetVal;
        }

        /// <summary>
        /// Computes the path first and rejects the folder if that exact string is already in
        /// RegisteredPath; string.Equals compares ordinally and case-sensitively. Otherwise it
        /// renumbers on a clash, stores the folder in its own child map and registers the path. The
        /// RegisteredPath check walks the whole list, so its cost grows with the number of items.
        /// </summary>
        private bool AddFolderFormattedScan(SysFolder folder, ref Dictionary<long, Dictionary<long, object>> allFolders)
        {
            bool bRetVal = false;

            if (null != folder)
            {
                if (null == allFolders)
                    allFolders = new Dictionary<long, Dictionary<long, object>>();

                if (folder.FolderID.FolderNodeNumber == this._rootDirectoryOffsetFormattedScan)
                    folder.Name = "Partition(FAT32)";

                ReadPathFormattedScan(folder);
                if (RegisteredPath != null && RegisteredPath.Count > 0)
                {
                    foreach (String str in RegisteredPath)
                    {
                        if (string.Equals(str, folder.FolderPath))
                            return false;
                    }
                }

                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    folder.FolderID.FolderNodeNumber = this._nodeIterator++;

                if (!this._allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    this._allFolders.Add(folder.FolderID.FolderNodeNumber, null);

                if (null == allFolders[folder.FolderID.FolderNodeNumber])
                    allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<long, object>();

                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);

                if (null == RegisteredPath)
                    RegisteredPath = new List<string>();

                if (null != RegisteredPath)
                    RegisteredPath.Add(folder.FolderPath);

                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// Works like AddFolderToPendingState, but a folder or cluster already queued under the
        /// same node number is ignored instead of throwing.
        /// </summary>
        private bool AddFolderToPendingStateFormattedScan(SysFolder currentFolder, UInt32 clusterNumber)
        {
            bool bRetVal = true;
            if (null == this._allPendingFolders)
                this._allPendingFolders = new Dictionary<long, SysFolder>();

            if (!this._allPendingFolders.ContainsKey(currentFolder.FolderID.FolderNodeNumber))
                this._allPendingFolders.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder);

            if (null == this._allPendingFolderClusters)
                this._allPendingFolderClusters = new Dictionary<long, UInt32>();

            if (!this._allPendingFolderClusters.ContainsKey(currentFolder.FolderID.FolderNodeNumber))
                this._allPendingFolderClusters.Add(currentFolder.FolderID.FolderNodeNumber, clusterNumber);

            return bRetVal;
        }

        /// <summary>
        /// Applies the same rules to files: a file whose full path matches a registered path is
        /// rejected before it is numbered or stored.
        /// </summary>
        private bool AddFileFormattedScan(SysFile file, ref HashSet<long> allFiles)
        {
            bool bRetVal = false;

            if (null != file)
            {
                if (null == allFiles)
                    allFiles = new HashSet<long>();

                if (null == file.FilePath)
                    file.FilePath = new List<String>();

                ReadPathFormattedScan(file);
                if (RegisteredPath != null && RegisteredPath.Count > 0)
                {
                    foreach (String str in RegisteredPath)
                    {
                        if (string.Equals(str, file.FolderPath))
                            return false;
                    }
                }
                while (allFiles.Contains(file.FileID.FileNodeNumber))
                    file.FileID.FileNodeNumber = this._nodeIterator++;

                if (!this._allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                    this._allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, null);

                if (null == this._allFolders[file.FileID.ParentFolderID.FolderNodeNumber])
                    this._allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<long, object>();

                this._allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                this._allFiles.Add(file.FileID.FileNodeNumber);

                if (null == RegisteredPath)
                    RegisteredPath = new List<string>();

                if (null != RegisteredPath)
                    RegisteredPath.Add(file.FolderPath);

                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// Reads the root directory's first cluster, marks its offset as processed, and records
        /// that offset as the root's node number before the root and orphan folders are created,
        /// since their registration compares against it. The root entries are then parsed with that
        /// offset as their parent.
        /// </summary>
        private bool ReadRootDirectoryFormattedScan()
        {
            long offset;
            bool bRetVal = false;

            bRetVal = this.GetRootDirectoryDiskOffset(out offset);

            if (bRetVal)
            {
                byte[] directoryBuffer = null;

                bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(offset, out directoryBuffer, (int)this._currentPartitionInfo.BytesPerCluster);

                if (null == this._allProcessedDiskOffsets)
                    this._allProcessedDiskOffsets = new HashSet<long>();

                if (!this._allProcessedDiskOffsets.Contains(offset))
                    this._allProcessedDiskOffsets.Add(offset);

                this._rootDirectoryOffsetFormattedScan = offset;
                bRetVal = this.CreateRootFolder(offset);
                if (bRetVal)
                {
                    bRetVal = this.CreateOrphanFolder(offset);
                    if (bRetVal)
                    {
                        bRetVal = this.ReadAllEntriesFormattedScan(ref directoryBuffer, offset, this._bootSector.Value.StartClusterNumberOfRootDirectory, false, false, false);
                    }
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Drains the formatted-scan queue. Each not-yet-processed folder has its first cluster
        /// read and the cluster offset recorded in _allProcessedDiskOffsets so the sweep skips it.
        /// The cluster is then parsed with the folder's Deleted flag. No progress events are raised
        /// here.
        /// </summary>
        private bool ProcessPendingFoldersFormattedScan(Dictionary<long, SysFolder> pendingFolders, Dictionary<long, UInt32> pendingFoldersCluster)
        {
            bool bRetVal = true;

            long nodeNumber = -1;
            UInt32 clusterChainValue = 0;
            int iPercent = 1;
            int iTotalCountOfItems = 1;
            SysFolder currentFolder = null;
            if (pendingFolders != null && pendingFolders.Count > 0)
            {
                iTotalCountOfItems = pendingFolders.Count + 1;
            }
            while (null != pendingFolders && pendingFolders.Count > 0)
            {
                if (this._isStopScan)
                {
                    break;
                }
                iPercent += 1;
                // Picks the first key of the current enumeration, where ProcessPendingFolders
                // takes the last.
                nodeNumber = pendingFolders.Keys.ElementAt(0);

                if (pendingFolders.ContainsKey(nodeNumber))
                {
                    currentFolder = pendingFolders[nodeNumber];
                    bRetVal = pendingFolders.Remove(currentFolder.FolderID.FolderNodeNumber);
                }

                if (null != pendingFoldersCluster && pendingFoldersCluster.Count > 0 && pendingFoldersCluster.ContainsKey(nodeNumber))
                {
                    clusterChainValue = pendingFoldersCluster[nodeNumber];
                    bRetVal = pendingFoldersCluster.Remove(nodeNumber);
                }

                if (!this.IsClusterChainEnd(clusterChainValue))
                {
                    if (null == this._allProcessedFolderNumbers)
                        this._allProcessedFolderNumbers = new List<long>();

                    if (!this._allProcessedFolderNumbers.Contains(nodeNumber))
                    {
                        long offset = -1;
                        this._allProcessedFolderNumbers.Add(nodeNumber);
                        bRetVal = GetDiskOffsetFrom(clusterChainValue, out offset);

                        if (bRetVal)
                        {
                            byte[] directoryBuffer = null;

                            bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(offset, out directoryBuffer, (int)this._currentPartitionInfo.BytesPerCluster);

                            if (null == this._allProcessedDiskOffsets)
                                this._allProcessedDiskOffsets = new HashSet<long>();

                            if (!this._allProcessedDiskOffsets.Contains(offset))
                                this._allProcessedDiskOffsets.Add(offset);

                            if (bRetVal)
                            {
                                bRetVal = this.ReadAllEntriesFormattedScan(ref directoryBuffer, nodeNumber, clusterChainValue, currentFolder.Deleted, false, false);
                            }
                        }
                    }
                }
            }

            if (null != pendingFoldersCluster)
                pendingFoldersCluster.Clear();

            return bRetVal;
        }

        /// <summary>
        /// Applies the same entry rules as ReadAllEntries, with the root exemption based on the
        /// root's disk offset. An exception while reading an entry ends this cluster's parse and
        /// returns true. Every continuation cluster read is recorded in _allProcessedDiskOffsets.
        /// </summary>
        private bool ReadAllEntriesFormattedScan(ref byte[] buffer, long parentNodeNumber, UInt32 currentClusterNumber, bool isDeleted, bool isOtherCluster, bool isLongName)
        {
            bool bRetVal = true;
            if (null != buffer && buffer.Length > 0)
            {
                int index = 0;
                string LongName = string.Empty; ;
                if (isLongName)
                {
                    LongName = _partialName;
                }
                else
                _partialName = string.Empty;
                while (index + 32 <= buffer.Length)
                {
                    if (this._isStopScan)
                    {
                        break;
                    }
                    #region Parsing Conditions

                    if (!isOtherCluster && index == 0 && parentNodeNumber != this._rootDirectoryOffsetFormattedScan && buffer[index] != (byte)'.' && buffer[index + 32] != (byte)'.' && buffer[index + 32 + 1] != (byte)'.')
                    {
                        bRetVal = false;
                        return bRetVal;
                    }

                    if (buffer[index] == (byte)'.' && buffer[index + 32] == (byte)'.' && buffer[index + 32 + 1] == (byte)'.')
                    {
                        index += (32 + 32);
                        continue;
                    }

                    index += 11;

                    if (buffer[index] == 0)
                    {

                        break;
                    }
                    else if (buffer[index] == 0x08)
                    {
                        index -= 11;
                        index += 32;
                        continue;
                    }

                    if ((buffer[index] & 0x0F) == 0x0F)
                    {
                        index -= 11;
                        String returnString = "";
                        if (LongName == null)
                            LongName = "";
                        byte[] nameCharacters = new byte[10];
                        Array.Copy(buffer, index + 1, nameCharacters, 0, 10);
                        this.Replace(ref nameCharacters);
                        returnString += Encoding.Unicode.GetString(nameCharacters);
                        nameCharacters = null;

                        nameCharacters = new byte[12];
                        Array.Copy(buffer, index + 14, nameCharacters, 0, 12);
                        this.Replace(ref nameCharacters);
                        returnString += Encoding.Unicode.GetString(nameCharacters);
                        nameCharacters = null;

                        nameCharacters = new byte[4];
                        Array.Copy(buffer, index + 28, nameCharacters, 0, 4);
                        this.Replace(ref nameCharacters);
                        returnString += Encoding.Unicode.GetString(nameCharacters);

                        returnString = returnString.Replace("\0", string.Empty);

                        nameCharacters = null;

                        LongName = returnString + LongName;
                        _partialName = LongName;
                        index += 32; // to skip the short name which follows the LongName entries.
                        isLongName = true;
                    }

                    else if ((buffer[index] & 0x10) == 0x10)
                    {
                        try
                        {
                            bRetVal = this.ReadDirectoryFromFATEntryFormattedScan(index, parentNodeNumber, buffer, isLongName, LongName, isDeleted);
                            isLongName = false;
                            LongName = null;

                            index -= 11;
                            index += 32;
                        }
                        catch (Exception)
                        {
                            // The caught exception ends the parse as a success; entries after the
                            // failing one, and later clusters of the chain, are not read.
                            return true;
                        }
                    }

                    else
                    {
                        try
                        {
                            bRetVal = this.ReadFileFromFATEntryFormattedScan(index, parentNodeNumber, buffer, isLongName, LongName, isDeleted);
                        }
                        catch (Exception)
                        {
                            return true;
                        }
                        isLongName = false;
                        LongName = null;

                        index -= 11;
                        index += 32;
                    }

                    #endregion
                }

                if (index >= buffer.Length)
                {
                    UInt32 newCurrentClusterNumber = EndOfClusterChain4;
                    bRetVal = this.ReadNextClusterFromFAT(currentClusterNumber, out newCurrentClusterNumber);

                    if (!this.IsClusterChainEnd(newCurrentClusterNumber))
                    {
                        long offset = -1;
                        bRetVal = GetDiskOffsetFrom(newCurrentClusterNumber, out offset);

                        if (bRetVal)
                        {
                            bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(offset, out buffer, (int)this._currentPartitionInfo.BytesPerCluster);

                            // Continuation clusters are marked as processed here, so the sweep
                            // does not treat them as lost directories or raw data.
                            if (null == this._allProcessedDiskOffsets)
                                this._allProcessedDiskOffsets = new HashSet<long>();

                            if (!this._allProcessedDiskOffsets.Contains(offset))
                                this._allProcessedDiskOffsets.Add(offset);

                            if (bRetVal)
                                this.ReadAllEntriesFormattedScan(ref buffer, parentNodeNumber, newCurrentClusterNumber, isDeleted, true, isLongName);
                        }
                    }
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Decodes the entry the same way as ReadFileFromFATEntry, except that a bad timestamp goes
        /// to the ScanFails report when error reports are on instead of the log. The disk offset of
        /// the first data run is kept in m_FileDataStartOffsets. FileCount counts every file entry
        /// parsed here, whether or not it is registered afterwards.
        /// </summary>
        private bool ReadFileFromFATEntryFormattedScan(int startIndex, long parentNodeNumber, byte[] buffer, bool isLongName, String name, bool isDeleted)
        {
            bool bRetVal = true;

            startIndex -= 11;

            List<DataRunAttribute> dataRuns;
            SysFile file = new SysFile();

            if ((char)0xE5 == (char)buffer[startIndex])
                file.Deleted = true;
            else
                file.Deleted = isDeleted;

            file.FileID = new FileID();
            file.FileID.FileNodeNumber = this._nodeIterator;
            file.FileID.ParentFolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), parentNodeNumber.ToString());
            this._nodeIterator++;

            if (isLongName)
                file.Name = name.Trim();

            file.ShortName = Encoding.ASCII.GetString(buffer, startIndex, 8).Trim() + "." + Encoding.ASCII.GetString(buffer, startIndex + 8, 3).Trim();
            ValidateName(file);
            file.Attributes = buffer[startIndex + 11];

            try
            {
                UInt16 createTime = BitConverter.ToUInt16(buffer, startIndex + 14);
                UInt16 createDate = BitConverter.ToUInt16(buffer, startIndex + 16);
                file.Created = new DateTime(((createDate >> 9) + 1980), ((createDate & 0x1E0) >> 5), createDate & 0x1F, createTime >> 11, ((createTime & 0x7E0) >> 5), (createTime & 0x1F) * 2);

                UInt16 lastAccessDate = BitConverter.ToUInt16(buffer, startIndex + 18);
                file.LastAccess = new DateTime(((lastAccessDate >> 9) + 1980), ((lastAccessDate & 0x1E0) >> 5), lastAccessDate & 0x1F, 0, 0, 0);

                UInt16 writeTimeZero = BitConverter.ToUInt16(buffer, startIndex + 22);
                UInt16 writeDateZero = BitConverter.ToUInt16(buffer, startIndex + 24);
                file.Modified = new DateTime(((writeDateZero >> 9) + 1980), ((writeDateZero & 0x1E0) >> 5), writeDateZero & 0x1F, writeTimeZero >> 11, ((writeTimeZero & 0x7E0) >> 5), (writeTimeZero & 0x1F) * 2);
            }
            catch (Exception ex)
            {
                if (ConfigurationSettings.IsErrorReportsGenerated)
                {
                    bool isCSVEntry = true;
                    if (isCSVEntry)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.ScanFails].AddRow(file, ex.Message);
                    }
                }
            }
           
            UInt32 firstClusterNumber = (UInt32)BitConverter.ToUInt16(buffer, startIndex + 20) << 16;
            firstClusterNumber += BitConverter.ToUInt16(buffer, startIndex + 26);

            file.ReaderStream = firstClusterNumber;

            file.ActualSize = (long)BitConverter.ToUInt32(buffer, startIndex + 28);
            file.SizeOnDisk = (long)BitConverter.ToUInt32(buffer, startIndex + 28);
            file.IsDataResident = false;

            bRetVal = this.ConvertFAT32FileClustersChainToDataRuns(file, out dataRuns);
            // The loop breaks after one pass, so only the first run is recorded; its offset is the
            // file's first cluster, which the sweep then skips.
            if(dataRuns != null && dataRuns.Count > 0)
            {
                foreach(DataRunAttribute dataRun in dataRuns)
                {
                    if (m_FileDataStartOffsets == null)
                        m_FileDataStartOffsets = new List<long>();
                    if(!m_FileDataStartOffsets.Contains(dataRun.VCNOffset))
                        m_FileDataStartOffsets.Add(dataRun.VCNOffset);
                    break;
                }
            }
            file.VMReaderStream = dataRuns;

            FileCount++;
            if (this.IsShown(file))
                this.RaiseFileFoundEventFormattedScan(file);

            return bRetVal;
        }

        /// <summary>
        /// Parses a directory entry, then replaces the folder's provisional node number with the
        /// disk offset of its first cluster, so a directory reached twice gets the same number and
        /// is read once. Example: with the data region at byte 1,040,384 of a partition at offset 0
        /// and 4096-byte clusters, first cluster 5 gives node 1,040,384 + 3 × 4096 = 1,052,672.
        /// </summary>
        private bool ReadDirectoryFromFATEntryFormattedScan(int startIndex, long parentNodeNumber, byte[] buffer, bool isLongName, String name, bool isDeleted)
        {
            bool bRetVal = true;

            startIndex -= 11;

            SysFolder folder = new SysFolder();

            if ((char)0xE5 == (char)buffer[startIndex])
                folder.Deleted = true;
            else
                folder.Deleted = isDeleted;

            folder.ParentFolderID = parentNodeNumber;
            folder.FolderID = new FolderID(this.ReaderID, this._currentPartitionInfo.Offset.ToString(), this._nodeIterator.ToString());
            folder.FolderID.FolderNodeNumber = this._nodeIterator;
            folder.FolderID.PartitionID = this._currentPartitionInfo.PartitionID;
            this._nodeIterator++;

            if (isLongName)
                folder.Name = name;

            folder.ShortName = Encoding.ASCII.GetString(buffer, startIndex, 11).Trim();
            ValidateName(folder);
            folder.Attributes = buffer[startIndex + 11];

            UInt16 createTime = BitConverter.ToUInt16(buffer, startIndex + 14);
            UInt16 createDate = BitConverter.ToUInt16(buffer, startIndex + 16);
            
            try
            {
                folder.Created = new DateTime(((createDate >> 9) + 1980), ((createDate & 0x1E0) >> 5), createDate & 0x1F, createTime >> 11, ((createTime & 0x7E0) >> 5), (createTime & 0x1F) * 2);

                UInt16 lastAccessDate = BitConverter.ToUInt16(buffer, startIndex + 18);
                folder.LastAccess = new DateTime(((lastAccessDate >> 9) + 1980), ((lastAccessDate & 0x1E0) >> 5), lastAccessDate & 0x1F, 0, 0, 0);

                UInt16 writeTimeZero = BitConverter.ToUInt16(buffer, startIndex + 22);
                UInt16 writeDateZero = BitConverter.ToUInt16(buffer, startIndex + 24);
                folder.Modified = new DateTime(((writeDateZero >> 9) + 1980), ((writeDateZero & 0x1E0) >> 5), writeDateZero & 0x1F, writeTimeZero >> 11, ((writeTimeZero & 0x7E0) >> 5), (writeTimeZero & 0x1F) * 2);
            }
            catch (Exception ex)
            {
                if (ConfigurationSettings.IsErrorReportsGenerated)
                {
                    bool isCSVEntry = true;
                    if (isCSVEntry)
                    {
                        this._csvWriter[(int)ConfigurationSettings.ReportIndex.ScanFails].AddRow(folder, ex.Message);
                    }
                }
            }
            
            UInt32 firstClusterNumber = (UInt32)BitConverter.ToUInt16(buffer, startIndex + 20) << 16;
            firstClusterNumber += BitConverter.ToUInt16(buffer, startIndex + 26);

            Int64 clusterOffset = -1;

            // The provisional _nodeIterator value has already been used up, so the next file or
            // folder number skips it.
            bRetVal = this.GetDiskOffsetFrom(firstClusterNumber, out clusterOffset);

            folder.FolderID.FolderNodeNumber = clusterOffset;

            if (!string.IsNullOrEmpty(folder.Name) && string.Equals(folder.Name, "$RECYCLEBIN", System.StringComparison.InvariantCultureIgnoreCase))
            {
                folder.Name = "$RECYCLE.BIN";
            }

            // FolderCount counts the folders that reach this point, before RegisteredPath may
            // still reject them.
            if (this.IsShown(folder))
            {
                this.FolderCount++;
                this.RaiseFolderFoundEventFormattedScan(folder);
                this.AddFolderToPendingStateFormattedScan(folder, firstClusterNumber);
            }

            return bRetVal;
        }

        /// <summary>
        /// Sweeps the data region from cluster 2 up to one sector before the partition end, in
        /// reads of up to 32 MiB. Each whole cluster that is neither processed nor a known file
        /// start is checked for the five-byte signature. It is then tested as a lost directory,
        /// which is parsed into a new DIRn folder with its subfolders drained, and otherwise as raw
        /// data to carve. ReadLastChunk is then called with the offset where the loop stopped.
        /// </summary>
        private bool TraverseRemainingBlockInChunks()
        {
            bool bRetVal = false;

            long directoryNodeNo = 0;
            int iPercentTemp = 0;
            long dataRegionOffset;
            this.GetDiskOffsetFrom(2, out dataRegionOffset);

            long iCurrentOffSet = dataRegionOffset;
            // The end bound leaves out the final sector: with the partition at offset 1,048,576,
            // TotalSpace 1,073,741,824 and 512-byte sectors, the sweep stops before byte
            // 1,074,789,888.
            long partitionEndOffSet = _currentPartitionInfo.Offset +
            _currentPartitionInfo.TotalSpace -
            _currentPartitionInfo.BytesPerSectors;
            int iBytePosition = 0;
            if (eUpdatePercent != null)
                this.eUpdatePercent(iBytePosition);

            while (iCurrentOffSet < partitionEndOffSet)
            {
                if (this._isStopScan)
                {
                    break;
                }
                byte[] dataBuffer = null;
                try
                {
                    // Reads up to 32 MiB at a time. A null buffer or an exception skips a full 32
                    // MiB step, so clusters in an unreadable stretch are not examined.
                    bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(iCurrentOffSet, out dataBuffer, (int)Math.Min(32 * 1024 * 1024, partitionEndOffSet - iCurrentOffSet));
                    if (dataBuffer == null)
                    {
                        iCurrentOffSet = iCurrentOffSet + (32 * 1024 * 1024);
                        continue;
                    }
                    iBytePosition = 0;
                }
                catch (Exception)
                {
                   iCurrentOffSet = iCurrentOffSet + (32 * 1024 * 1024);
                   continue;
                }
                // Only whole clusters are walked. Trailing bytes shorter than a cluster are not
                // examined, although the offset below still advances by the full buffer length.
                while (iBytePosition + _currentPartitionInfo.BytesPerCluster <= dataBuffer.Length)
                {
                    if (m_FileDataStartOffsets != null && m_FileDataStartOffsets.Count > 0)
                    {
                        // Skips the first cluster of every file the tree scan already listed, so
                        // that content is not carved again.
                        if (m_FileDataStartOffsets.Contains(iCurrentOffSet + iBytePosition))
                        {
                            iBytePosition = iBytePosition + (int)_currentPartitionInfo.BytesPerCluster;
                            continue;
                        }
                    }

                    int fileTypeID = -1;
                    byte[] sampleBuffer = new byte[_currentPartitionInfo.BytesPerCluster];
                    Array.Copy(dataBuffer, iBytePosition, sampleBuffer, 0, sampleBuffer.LongLength);

                    // Clusters recorded as processed are skipped. This loop adds no offsets of its
                    // own; only directory parsing and, through its ref argument,
                    // GenerateFileFromRawData can add to the set.
                    if (!this._allProcessedDiskOffsets.Contains(iCurrentOffSet + iBytePosition))
                    {
                        #region Check anomalies of remanant NTFS Presence
                        bRetVal = this.ExamineClusterForNTFSFiles(ref sampleBuffer, (iCurrentOffSet + iBytePosition));
                        #endregion
                        // The signature check only records offsets; the directory test alone
                        // decides which branch below is taken.
                        bRetVal = this.IsDirectoryClusterFound(ref sampleBuffer);

                        if (bRetVal)
                            bRetVal = this.CreateGenericDirectory(out directoryNodeNo);

                        if (bRetVal)
                        {
                            // The cluster number is recovered from the offset as (offset - start
                            // of data region) / cluster size + 2. With 4096-byte clusters, a
                            // cluster 8192 bytes past the start of the data region is cluster 4.
                            // The number lets ReadAllEntriesFormattedScan follow the lost
                            // directory's FAT chain.
                            bRetVal = this.ReadAllEntriesFormattedScan(ref sampleBuffer, directoryNodeNo, (UInt32)((iCurrentOffSet + iBytePosition - dataRegionOffset) / this._currentPartitionInfo.BytesPerCluster + 2), true, false, false);

                            if (bRetVal)
                            {
                                // Folders found in the lost directory are drained at once, and
                                // both queues are then cleared so nothing carries over to the next
                                // cluster.
                                bRetVal = this.ProcessPendingFoldersFormattedScan(this._allPendingFolders, this._allPendingFolderClusters);
                            }
                            if (this._allPendingFolders != null)
                                this._allPendingFolders.Clear();
                            if (this._allPendingFolders != null)
                                this._allPendingFolderClusters.Clear();
                        }
                        else if (FileTypeSignatures.IsRawDataFound(ref sampleBuffer, out fileTypeID) && RawDataReader.CheckDuplication(iCurrentOffSet + iBytePosition))
                        {
                            // This path runs only when the cluster is not a directory, the raw
                            // signatures match, and RawDataReader.CheckDuplication accepts this
                            // offset.
                            SysFile f_objFileFromRaw = null;

                            // GenerateFileFromRawData gets _allProcessedDiskOffsets by ref, and
                            // the fileTypeID it returns selects the type folder for the carved
                            // file.
                            bRetVal = RawDataReader.GenerateFileFromRawData(this._storageReaderInstance, this.CurrentPartitionInfo.BytesPerCluster, (iCurrentOffSet + iBytePosition), out f_objFileFromRaw, ref fileTypeID, ref this._allProcessedDiskOffsets);

                            if (bRetVal)
                                if (!this.m_boolIsRawFilesNodeCreated)
                                    bRetVal = this.CreateRawFilesDirectory();

                             if (bRetVal)
                             {
                                // The type folder is created on first use; if creating it fails,
                                // the carved file is not reported.
                                if (!RawDataReader.CheckIfFolderForExtensionIsCreated(fileTypeID, ref this._allFolders))
                                {
                                    if (this.CreateExtensionFolder(fileTypeID, f_objFileFromRaw.Name))
                                        this.AssignParentFolderToFile(fileTypeID, f_objFileFromRaw);
                                }
                                else
                                    this.AssignParentFolderToFile(fileTypeID, f_objFileFromRaw);                              
                             }
                        }
                    }
                    iBytePosition = iBytePosition + (int)_currentPartitionInfo.BytesPerCluster;
                }
                if (eUpdatePercent != null)
                {
                    // Percent is computed from absolute offsets, so for a partition that starts
                    // far into the disk the first value is already above zero.
                    iPercentTemp = (int)((iCurrentOffSet * 100.0) / partitionEndOffSet);
                    if (iPercentTemp >= 0 && iPercentTemp <= 100)
                    {
                        this.eUpdatePercent(iPercentTemp);
                    }
                }
                iCurrentOffSet = iCurrentOffSet + dataBuffer.Length;
            }
            // Passes the range from the loop's final offset to the end to ReadLastChunk; its
            // result becomes this method's result.
            bRetVal =  ReadLastChunk(partitionEndOffSet, iCurrentOffSet);
            return bRetVal;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="p_longPartitionEndOffset">End offset of the partition</param>
        /// <param name="p_longStartOffset">Start Offest to chuck off the buffer</param>
        /// <returns>Returns True (if Reading is successufl) falis otherwise</returns>
        private bool ReadLastChunk(long p_longPartitionEndOffset, long p_longStartOffset)
        {
            // Reads the remaining range in one request. Each whole cluster not yet processed is
            // marked processed, checked for the signature, and parsed when it looks like a
            // directory. Unlike the chunk loop, this pass tries no raw signatures and does not
            // skip known file starts. A read that throws returns false.
            bool bRetVal = false;

            
            byte[] dataBuffer = null;
            int iPercent = 0;
            int iBytePosition = 0;
            long directoryNodeNo = 0;
            long dataRegionOffset;
            this.GetDiskOffsetFrom(2, out dataRegionOffset);
            try
            {
                bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(p_longStartOffset,
                    out dataBuffer,
                    (int)(p_longPartitionEndOffset - p_longStartOffset));
            }
            catch (Exception)
            {
                return false;
            }

            if (dataBuffer != null)
            {
                if (dataBuffer.Length > 0)
                {
                    while ((iBytePosition + _currentPartitionInfo.BytesPerCluster) <= dataBuffer.Length)
                    {
                        byte[] sampleBuffer = new byte[_currentPartitionInfo.BytesPerCluster];

                        Array.Copy(dataBuffer, iBytePosition, sampleBuffer, 0, sampleBuffer.LongLength);

                        if (!this._allProcessedDiskOffsets.Contains(p_longStartOffset + iBytePosition))
                        {
                            #region Mark the cluster as processed
                            if (null == this._allProcessedDiskOffsets)
                                this._allProcessedDiskOffsets = new HashSet<long>();

                            if (!this._allProcessedDiskOffsets.Contains(p_longStartOffset + iBytePosition))
                                this._allProcessedDiskOffsets.Add(p_longStartOffset + iBytePosition);
                            else
                                break;
                            #endregion
                            #region Check anomalies of remanant NTFS Presence
                            bRetVal = this.ExamineClusterForNTFSFiles(ref sampleBuffer, (p_longStartOffset + iBytePosition));
                            #endregion
                            bRetVal = this.IsDirectoryClusterFound(ref sampleBuffer);

                            if (bRetVal)
                                bRetVal = this.CreateGenericDirectory(out directoryNodeNo);

                            if (bRetVal)
                            {
                                bRetVal = this.ReadAllEntriesFormattedScan(ref sampleBuffer, directoryNodeNo, (UInt32)((p_longStartOffset + iBytePosition - dataRegionOffset) / this._currentPartitionInfo.BytesPerCluster + 2), true, false, false);

                                if (bRetVal)
                                {
                                    bRetVal = this.ProcessPendingFoldersFormattedScan(this._allPendingFolders, this._allPendingFolderClusters);
                                }
                                if (this._allPendingFolders != null)
                                    this._allPendingFolders.Clear();
                                if (this._allPendingFolders != null)
                                    this._allPendingFolderClusters.Clear();
                            }
                        }
                        iBytePosition = iBytePosition + (int)_currentPartitionInfo.BytesPerCluster;
                    }
                }
            }
            if (eUpdatePercent != null)
            {
                // Progress is reported once, based on the start offset of this range.
                iPercent = (int)((p_longStartOffset * 100.0) / p_longPartitionEndOffset);
                if (iPercent >= 0 && iPercent <= 100)
                {
                    this.eUpdatePercent(iPercent);
                }
            }

            return bRetVal;
        }
        /// <summary>
        /// API to Return List Of Stray NTFS remanant files offset on the specified volume
        /// </summary>
        /// <param name="p_lstStrayFilesOffset">List Output type</param>
        /// <returns>Returns True If X files NTFS Strays files are found</returns>
        public bool ObtainStrayFileOffset(out List<long> p_lstStrayFilesOffset)
        {
            bool blnRetValue = false;
            p_lstStrayFilesOffset = null;
            // Hands out the reader's own list rather than a copy, so later scans that add offsets
            // change what the caller holds. Returns false with null when nothing was recorded.
            if (null != this.m_lstStrayNTFSFiles && this.m_lstStrayNTFSFiles.Count > 0)
            {
                p_lstStrayFilesOffset = this.m_lstStrayNTFSFiles;
                blnRetValue = true;
            }

            return blnRetValue;
        }
        /// <summary>
        /// Scans the cluster buffer for the NTFS "FILE0" signature and records the disk offsets where it is found.
        /// </summary>
        /// <param name="p_byteDataBuffer">Cluster data to be examined</param>
        /// <param name="p_longOffset">Disk offset of the cluster</param>
        /// <returns>returns true if the FILE0 signature is found</returns>
        internal bool ExamineClusterForNTFSFiles(ref byte[] p_byteDataBuffer, long p_longOffset)
        {
            bool blnRetValue = false;

            if (null != p_byteDataBuffer && p_byteDataBuffer.Length >= 4)
            {
                // Every byte position is tested, so several occurrences in one cluster,
                // overlapping ones included, are each recorded as the cluster offset plus their
                // position. The bound keeps the five-byte read inside the buffer.
                for (int iCounter = 0; iCounter < p_byteDataBuffer.Length; iCounter++)
                {
                    #region Greedy Match for Sigature
                    if (iCounter < p_byteDataBuffer.Length - 4)
                        if (p_byteDataBuffer[iCounter] == (Byte)(0X46) &&
                            p_byteDataBuffer[iCounter + 1] == (Byte)(0X49) &&
                            p_byteDataBuffer[iCounter + 2] == (Byte)(0X4C) &&
                            p_byteDataBuffer[iCounter + 3] == (Byte)(0X45) &&
                            p_byteDataBuffer[iCounter + 4] == (Byte)(0X30))
                        {
                            blnRetValue = true;
                            if (null == this.m_lstStrayNTFSFiles)
                                this.m_lstStrayNTFSFiles = new List<long>();
                            if (!this.m_lstStrayNTFSFiles.Contains(p_longOffset + iCounter))
                                this.m_lstStrayNTFSFiles.Add(p_longOffset + iCounter);
                        }
                    #endregion
                }
            }

            return blnRetValue;
        }

        /// <summary>
        /// Gets cloned objects containing storage reader, partition information and sys storage reader instances.
        /// </summary>
        /// <param name="p_objStorageReader"></param>
        /// <param name="p_objPartitionInfo"></param>
        /// <param name="p_objSysStorageReader"></param>
        /// <returns></returns>
        internal bool CloneReader(out VHDXReader p_objStorageReader, out PartitionInfo p_objPartitionInfo, out SysReader p_objSysStorageReader)
        {
            bool bRetVal = false;
            p_objStorageReader = null;
            p_objPartitionInfo = null;
            p_objSysStorageReader = null;

            try
            {
                // Returns the same instances this reader holds; nothing is duplicated, so changes
                // made through them affect this reader.
                p_objStorageReader = this._storageReaderInstance;
                p_objPartitionInfo = this._currentPartitionInfo;
                p_objSysStorageReader = this._sysStorageReaderInstance;

                bRetVal = true;
            }
            catch (Exception)
            {
                throw;
            }

            return bRetVal;
        }


        #endregion

        #region Helper Functions
        /// <summary>
        /// Loads the first FAT once, starting right after the reserved sectors: a partition at
        /// 1,048,576 with 32 reserved 512-byte sectors puts it at 1,064,960. The table spans
        /// NumberOfSectorsPerFAT × BytesPerLogicalSector bytes, so 1000 sectors hold 128,000
        /// four-byte cluster entries. Later calls return the cached array.
        /// </summary>
        private byte[] GetFileAllocationTable()
        {
            bool bRetVal = true;
            byte[] data = null;

            if (null != this._fileAllocationTable)
            {
                data = this._fileAllocationTable;
            }
            else
            {
                long firstFatOffset = this._currentPartitionInfo.Offset + ((long)this._bootSector.Value.CountOfReservedLogicalSectors * this._currentPartitionInfo.BytesPerSectors);

                bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(firstFatOffset, out this._fileAllocationTable, (int)(this._bootSector.Value.NumberOfSectorsPerFAT * this._bootSector.Value.BytesPerLogicalSector));

                if (bRetVal)
                    data = this._fileAllocationTable;
            }

            return data;
        }

        /// <summary>
        /// Opens the ScanFails writer when error reports are enabled. When FAT32 reports are
        /// enabled, it also opens one writer for each report index from 1 up to, but not including,
        /// Orphans. File names combine FAT16Reader.AllCSVReportDirectoryPath, a timestamp and the
        /// partition label. Returns true only if the ScanFails writer was created.
        /// </summary>
        private bool CreateCSVReports()
        {
            bool bRetVal = false;

            //To create error reports
            if (ConfigurationSettings.IsErrorReportsGenerated)
            {
                this._csvWriter[(int)ConfigurationSettings.ReportIndex.ScanFails] = new CSVWriter(FAT16Reader.AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + this.CurrentPartitionInfo.PartitionLabel.ToString() + " - Scan Report(Failed Items).csv");
                this._count++;
                bRetVal = true;
            }
            if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                for (int index = 1; index < (int)ConfigurationSettings.ReportIndex.Orphans; index++)
                    this._csvWriter[index] = new CSVWriter(FAT16Reader.AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + this.CurrentPartitionInfo.PartitionLabel + " - Scan Report(" + (ConfigurationSettings.ReportIndex)index + ").csv");

            return bRetVal;
        }

        /// <summary>
        /// Parses the FAT32 boot sector fields in on-disk order from offset 0, with the running
        /// index giving each field's position. Bytes per sector are at 11, sectors per cluster at
        /// 13, reserved sectors at 14, FAT count at 16, sectors per FAT at 36, the root cluster at
        /// 44, the serial at 67 and the volume name at 71. The 8-byte FAT name ends at 90, and 420
        /// more bytes lead to the signature at 510. Nothing is parsed unless the storage reader
        /// finds the boot signature.
        /// </summary>
        private bool ReadBootSector(ref byte[] buffer, out BootSectorOrVBR? bootSector)
        {
            bool bRetVal = false;
            bootSector = null;

            if (this._storageReaderInstance.IsBootSignatureFound(ref buffer))
            {
                int startIndex = 0;

                BootSectorOrVBR sampleBootSector = new BootSectorOrVBR();
                // The translation is needed only for variables whose size is greater than one byte.
                sampleBootSector.JumpInstruction = BitConverter.ToUInt32(buffer, startIndex);
                // The jump field reads four bytes but only three are stepped over, so OEMName
                // starts at offset 3.
                startIndex += 3;
                sampleBootSector.OEMName = BitConverter.ToUInt64(buffer, startIndex);
                startIndex += 8;
                sampleBootSector.BytesPerLogicalSector = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.LogicalSectorsPerCluster = buffer[startIndex];
                startIndex += 1;
                sampleBootSector.CountOfReservedLogicalSectors = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.NumberOfCopiesOfFileAllocationTables = buffer[startIndex];
                startIndex += 1;
                sampleBootSector.MaximumRootEntries = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.Unused = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.MediaDescriptor = buffer[startIndex];
                startIndex += 1;
                sampleBootSector.SectorsPerFAT = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.SectorsPerTrack = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.NumberOfHeads = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.NumberOfHiddenSectorsInPartition = BitConverter.ToUInt32(buffer, startIndex);
                startIndex += 4;
                sampleBootSector.NumberOfSectorsInPartition = BitConverter.ToUInt32(buffer, startIndex);
                startIndex += 4;
                sampleBootSector.NumberOfSectorsPerFAT = BitConverter.ToUInt32(buffer, startIndex);
                startIndex += 4;
                sampleBootSector.Flags = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.VersionOfFAT32Drive = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.StartClusterNumberOfRootDirectory = BitConverter.ToUInt32(buffer, startIndex);
                startIndex += 4;
                sampleBootSector.FileInformationSectorNumber = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.BackupBootSectorNumber = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;
                sampleBootSector.Reserved = new byte[12];
                Array.Copy(buffer, startIndex, sampleBootSector.Reserved, 0, 12);
                startIndex += 12;
                sampleBootSector.LogicalDriveNumberOfPartition = buffer[startIndex];
                startIndex += 1;
                sampleBootSector.Unused1 = buffer[startIndex];
                startIndex += 1;
                sampleBootSector.ExtendedSignature = buffer[startIndex];
                startIndex += 1;
                sampleBootSector.SerialNumberOfPartition = BitConverter.ToUInt32(buffer, startIndex);
                startIndex += 4;
                sampleBootSector.VolumeNameOfPartition = new byte[11];
                Array.Copy(buffer, startIndex, sampleBootSector.VolumeNameOfPartition, 0, 11);
                startIndex += 11;
                sampleBootSector.FATName = BitConverter.ToUInt64(buffer, startIndex);
                startIndex += 8;

                startIndex += 420;
                sampleBootSector.BootRecordSignature = BitConverter.ToUInt16(buffer, startIndex);
                startIndex += 2;

                bootSector = sampleBootSector;
                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// Recognises a directory cluster by its first two entries: a name of '.' padded with
        /// spaces, then '..' padded with spaces, each with attribute 0x10 followed by a zero byte.
        /// Buffers shorter than 64 bytes never match.
        /// </summary>
        private bool IsDirectoryClusterFound(ref byte[] buffer)
        {
            bool bRetVal = false;

            if (null != buffer && buffer.Length >= 0x40)
            {
                if (buffer[0] == 0x2E && buffer[1] == 0x20 && buffer[2] == 0x20 && buffer[3] == 0x20 && buffer[4] == 0x20 && buffer[5] == 0x20 && buffer[6] == 0x20 && buffer[7] == 0x20 && buffer[8] == 0x20 && buffer[9] == 0x20 && buffer[10] == 0x20 && buffer[11] == 0x10 && buffer[12] == 0x00 &&
                    buffer[32] == 0x2E && buffer[33] == 0x2E && buffer[34] == 0x20 && buffer[35] == 0x20 && buffer[36] == 0x20 && buffer[37] == 0x20 && buffer[38] == 0x20 && buffer[39] == 0x20 && buffer[40] == 0x20 && buffer[41] == 0x20 && buffer[42] == 0x20 && buffer[43] == 0x10 && buffer[44] == 0x00)
                {
                    bRetVal = true;
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Computes the absolute offset of the root directory's first cluster as partition offset +
        /// (reserved sectors + FAT count × sectors per FAT + (root cluster − 2) × sectors per
        /// cluster) × bytes per sector. With 32 reserved sectors, 2 FATs of 1000 sectors, root
        /// cluster 2 and 512-byte sectors, this is partition offset + 2032 × 512 = partition offset
        /// + 1,040,384.
        /// </summary>
        private bool GetRootDirectoryDiskOffset(out long rootDirectoryOffset)
        {
            bool bRetVal = true;
            rootDirectoryOffset = -1;

            rootDirectoryOffset = this._currentPartitionInfo.Offset + ((this._bootSector.Value.CountOfReservedLogicalSectors + ((long)this._bootSector.Value.NumberOfCopiesOfFileAllocationTables * this._bootSector.Value.NumberOfSectorsPerFAT) + ((long)(this._bootSector.Value.StartClusterNumberOfRootDirectory - 2) * this._bootSector.Value.LogicalSectorsPerCluster)) * this._bootSector.Value.BytesPerLogicalSector);

            return bRetVal;
        }

        /// <summary>
        /// Converts a cluster number to an absolute disk offset with the same formula as the root
        /// offset. Cluster 2 is the start of the data region, which the sweep uses as its origin,
        /// and cluster 5 with 8 sectors per cluster lies 3 × 8 × 512 = 12,288 bytes past that
        /// start.
        /// </summary>
        private bool GetDiskOffsetFrom(UInt32 startClusterNumber, out long diskOffset)
        {
            bool bRetVal = true;
            diskOffset = -1;

            diskOffset = this._currentPartitionInfo.Offset;
            long offsetInPartition = this._bootSector.Value.CountOfReservedLogicalSectors + ((long)this._bootSector.Value.NumberOfCopiesOfFileAllocationTables * this._bootSector.Value.NumberOfSectorsPerFAT);
            offsetInPartition += ((long)(startClusterNumber - 2) * this._bootSector.Value.LogicalSectorsPerCluster);
            offsetInPartition *= this._bootSector.Value.BytesPerLogicalSector;
            diskOffset = diskOffset + offsetInPartition;

            return bRetVal;
        }

        /// <summary>
        /// Turns a file's cluster chain into one DataRunAttribute per cluster, each one cluster
        /// long except the last, which is cut to the file size. A 10,000-byte file with 4096-byte
        /// clusters gives runs of 4096, 4096 and 1808 bytes, since 12,288 − 10,000 = 2,288 is
        /// removed. A zero-size file leaves dataRuns null. Live files follow the FAT; deleted ones
        /// are read as consecutive clusters from the first. The loop ends at the size, on a failed
        /// FAT read, or on a stop request.
        /// </summary>
        private bool ConvertFAT32FileClustersChainToDataRuns(SysFile currentFile, out List<DataRunAttribute> dataRuns)
        {
            bool bRetVal = true;

            dataRuns = null;
            Int64 count = 0;
            UInt32 newCurrentClusterNumber = (UInt32)currentFile.ReaderStream;

            while(count < currentFile.ActualSize)
            {
                if (this._isStopScan)
                {
                    break;
                }
                Int64 vcnOffset = -1;

                this.GetDiskOffsetFrom(newCurrentClusterNumber, out vcnOffset);

                count += this._currentPartitionInfo.BytesPerCluster;

                DataRunAttribute dataRun = new DataRunAttribute();
                dataRun.VCNOffset = vcnOffset;
                dataRun.ClusterLength = this._currentPartitionInfo.BytesPerCluster;

                if (count > currentFile.ActualSize)
                {
                    long overhead = count - currentFile.ActualSize;
                    if (overhead > 0)
                    {
                        dataRun.ClusterLength -= overhead;
                    }
                }

                if (null == dataRuns)
                    dataRuns = new List<DataRunAttribute>();
                dataRuns.Add(dataRun);

                if (false == currentFile.Deleted)
                    bRetVal = this.ReadNextClusterFromFAT(newCurrentClusterNumber, out newCurrentClusterNumber);
                else
                    newCurrentClusterNumber = ++newCurrentClusterNumber;

                if (!bRetVal)
                    break;
            }

            return bRetVal;
        }

        /// <summary>
        /// Looks up a cluster's FAT entry as four bytes at cluster × 4, so cluster 5 reads bytes 20
        /// to 23. The full 32-bit value is returned without masking. A cluster past the loaded
        /// table returns false with UInt32.MaxValue, which IsClusterChainEnd treats as an end.
        /// </summary>
        private bool ReadNextClusterFromFAT(UInt32 startClusterNumber, out UInt32 nextClusterNumber)
        {
            bool bRetVal = false;
            nextClusterNumber = UInt32.MaxValue;

            byte[] fileAllocationTable = this.GetFileAllocationTable();

            if (null != fileAllocationTable && fileAllocationTable.Length > 0)
            {
                int fatOffset = (int)startClusterNumber * 4;

                if (fileAllocationTable.Length >= fatOffset + 4)
                {
                    nextClusterNumber = BitConverter.ToUInt32(fileAllocationTable, fatOffset);
                    bRetVal = true;
                }
            }

            return bRetVal;
        }

        private bool IsClusterChainEnd(UInt32 nextClusterNumber)
        {
            bool bRetVal = false;

            // For example, 0x0FFFFFF8 is above 0x0FFFFFEF and ends the walk, while 0x00000005
            // continues to cluster 5.
            if (nextClusterNumber == EndOfClusterChain1 || nextClusterNumber == EndOfClusterChain2 || nextClusterNumber > EndOfClusterChain3 || nextClusterNumber == EndOfClusterChain4)
                bRetVal = true;

            return bRetVal;
        }

        /// <summary>
        /// Zeroes each aligned two-byte pair in which both bytes equal find. With the defaults this
        /// turns the 0xFFFF padding after a long name's end into null characters, which the caller
        /// then strips. Returns true if any pair changed.
        /// </summary>
        private bool Replace(ref byte[] buffer, byte find = 0xFF, byte replace = 0x00)
        {
            bool bRetVal = false;

            if (null != buffer && buffer.Length > 0)
            {
                for (int i = 0; i + 1 < buffer.Length; i += 2)
                {
                    if (this._isStopScan)
                    {
                        break;
                    }
                    if (buffer[i] == find && buffer[i + 1] == find)
                    {
                        buffer[i] = buffer[i + 1] = replace;
                        bRetVal = true;
                    }
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Fills an empty Name from ShortName; when both are empty, it sets both to NoName followed
        /// by the next counter value. Files built by the entry readers always have a dotted
        /// ShortName, so the counter is reached only by folders whose 11 name bytes trim to
        /// nothing.
        /// </summary>
        private void ValidateName(object fileSystemItem)
        {
            string anomalyFileName = NoNameFileName;
            // Validate against the name for anomaly. If it has, then use short name else use a constant name.
            if (fileSystemItem is SysFile)
            {
                if(string.IsNullOrEmpty((fileSystemItem as SysFile).Name))
                {
                    if (string.IsNullOrEmpty((fileSystemItem as SysFile).ShortName))
                    {
                        (fileSystemItem as SysFile).Name = (fileSystemItem as SysFile).ShortName = (anomalyFileName + (++this._noNameFileIterator).ToString());
                    }
                    else
                    {
                        (fileSystemItem as SysFile).Name = (fileSystemItem as SysFile).ShortName;
                    }
                }           
            }

            if (fileSystemItem is SysFolder)
            {
                if (string.IsNullOrEmpty((fileSystemItem as SysFolder).Name))
                {
                    if (string.IsNullOrEmpty((fileSystemItem as SysFolder).ShortName))
                    {
                        (fileSystemItem as SysFolder).Name = (fileSystemItem as SysFolder).ShortName = (anomalyFileName + (++this._noNameFileIterator).ToString());
                    }
                    else
                    {
                        (fileSystemItem as SysFolder).Name = (fileSystemItem as SysFolder).ShortName;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for every item, so every parsed entry is registered and reported.
        /// </summary>
        private bool IsShown(object fileSystemItem)
        {
            bool bRetVal = false;
            bRetVal = true;
            return bRetVal;
        }

        /// <summary>
        /// Returns the contents of a folder's child map, including the folder itself because it is
        /// stored under its own key, after passing each SysFile to the storage reader's
        /// FileSystemReader_eFileFoundEvent. The stop flag is cleared on entry, so a stop left over
        /// from a scan does not cut this listing short. An unknown node number throws
        /// KeyNotFoundException from the indexer, and the method returns null when nothing has been
        /// scanned.
        /// </summary>
        public Object[] GetFolderObjects(FolderID p_objFolderID)
        {
            _isStopScan = false;
            Object[] objRetVal = null;
            if (_isStopScan)
                return objRetVal;
            else
            {
                Dictionary<long, Object> dicItems;

                if (null != this._allFolders && this._allFolders.Count > 0)
                {

                    dicItems = this._allFolders[p_objFolderID.FolderNodeNumber];

                    foreach (Object objCurrentObject in dicItems.Values)
                    {
                        if (this._isStopScan)
                        {
                            break;
                        }
                        if (objCurrentObject is SysFile)
                            this._storageReaderInstance.FileSystemReader_eFileFoundEvent(objCurrentObject as SysFile);
                    }
                    if (null != dicItems && null != dicItems.Values && dicItems.Values.Count > 0)
                        objRetVal = dicItems.Values.ToArray();
                }
                _isStopScan = false;
                return objRetVal;
            }
        }

        /// <summary>
        /// Clears the result collections and rewinds the per-scan counters, so a new scan starts
        /// numbering at 1. Left as they are: the FAT cache, the stray-signature list, the recorded
        /// file start offsets, GenericDirectoryIterator, FolderCount, FileCount and the
        /// formatted-scan root offset.
        /// </summary>
        private void Reset()
        {
            if (null != this._allFiles && this._allFiles.Count > 0)
                this._allFiles.Clear();

            if (null != this._allFolders && this._allFolders.Count > 0)
                this._allFolders.Clear();

            if (null != this._allPendingFiles && this._allPendingFiles.Count > 0)
                this._allPendingFiles.Clear();

            if (null != this._allPendingFolders && this._allPendingFolders.Count > 0)
                this._allPendingFolders.Clear();

            if (null != this._allDuplicateFiles && this._allDuplicateFiles.Count > 0)
                this._allDuplicateFiles.Clear();

            if (null != this._allDuplicateFolders && this._allDuplicateFolders.Count > 0)
                this._allDuplicateFolders.Clear();

            if (null != this._allPendingFolderClusters && this._allPendingFolderClusters.Count > 0)
                this._allPendingFolderClusters.Clear();

            if (null != this._allProcessedFolderNumbers && this._allProcessedFolderNumbers.Count > 0)
                this._allProcessedFolderNumbers.Clear();

            if (null != this.RegisteredPath && this.RegisteredPath.Count > 0)
                this.RegisteredPath.Clear();

            if (null != this._allProcessedDiskOffsets && this._allProcessedDiskOffsets.Count > 0)
                this._allProcessedDiskOffsets.Clear();
            this.m_boolIsRawFilesNodeCreated = false;
            this._currentReadBytes = 0;
            this._count = 1;
            this._noNameFileIterator = 0;
            this._nodeIterator = 1;
        }

        /// <summary>
        /// Only sets the flag; each running loop sees it at its next check and returns with what it
        /// has found so far.
        /// </summary>
        public void StopScan()
        {
            this._isStopScan = true;
        }
        #endregion

        #region IFileSystemReader Interface Functions
        /// <summary>
        /// These interface members are not supported by this reader and throw
        /// NotSupportedException.
        /// </summary>
        public bool DeSerialize(string p_filePath)
        {
            throw new NotSupportedException();
        }

        public void GetAllFiles()
        {
            throw new NotSupportedException();
        }

        public List<SysFile> GetRootDirectoryFiles()
        {
            throw new NotSupportedException();
        }

        public int Read(FileID p_objFileID, out byte[] p_btBuffer, long p_lngOffset, int p_intSize)
        {
            throw new NotSupportedException();
        }

        public SysFile[] ReadFileNodes(FileID[] p_objFileIDs)
        {
            throw new NotSupportedException();
        }

        public bool SaveFile(object p_objParam)
        {
            throw new NotSupportedException();
        }

        public bool Serialize(string p_filePath)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Formatted Scan Methods

        /// <summary>
        /// Starting at the root directory, steps one sector at a time and reads a cluster at each
        /// step, recording every offset of the five-byte signature. It marks the step offset as
        /// processed and parses the cluster when it looks like a directory, using parent -1 so the
        /// items found land under the orphan folder. _allProcessedDiskOffsets must already exist,
        /// because it is read before the null check.
        /// </summary>
        private bool TraverseRemainingBlock()
        {
            bool bRetVal = false;

            long rootDirectoryOffset;
            bRetVal = this.GetRootDirectoryDiskOffset(out rootDirectoryOffset);

            long iCurrentOffSet = rootDirectoryOffset;
            long partitionEndOffSet = this._currentPartitionInfo.Offset + 
                                      this._currentPartitionInfo.TotalSpace - 
                                      this._currentPartitionInfo.BytesPerSectors;
            int iPercent = 0;
            if(eUpdatePercent !=null)
                this.eUpdatePercent(iPercent);

            while (iCurrentOffSet < partitionEndOffSet)
            {
                if (this._isStopScan)
                {
                    break;
                }
                if (!this._allProcessedDiskOffsets.Contains(iCurrentOffSet))
                {
                    byte[] dataBuffer = null;

                    bRetVal = this._storageReaderInstance.GetDataBufferFromDiskOffset(iCurrentOffSet, out dataBuffer, (int)this._currentPartitionInfo.BytesPerCluster);

                    if (null != dataBuffer && dataBuffer.Length >= 4)
                    {
                        for (int iCounter = 0; iCounter < dataBuffer.Length; iCounter++)
                        {
                            if(iCounter < dataBuffer.Length - 4)
                            if (dataBuffer[iCounter]        == (Byte)(0x46) && 
                                dataBuffer[iCounter + 1]    == (Byte)(0x49) &&
                                dataBuffer[iCounter + 2]    == (Byte)(0x4C) &&
                                dataBuffer[iCounter + 3]    == (Byte)(0x45) &&
                                dataBuffer[iCounter + 4]    == (Byte)(0x30))
                            {
                                if (null == this.m_lstStrayNTFSFiles)
                                    this.m_lstStrayNTFSFiles = new List<long>();
                                if (!this.m_lstStrayNTFSFiles.Contains(iCurrentOffSet + iCounter))
                                    this.m_lstStrayNTFSFiles.Add(iCurrentOffSet + iCounter);
                            }
                        }
                    }

                    if (null == this._allProcessedDiskOffsets)
                        this._allProcessedDiskOffsets = new HashSet<long>();

                    if (!this._allProcessedDiskOffsets.Contains(iCurrentOffSet))
                        this._allProcessedDiskOffsets.Add(iCurrentOffSet);
                    else
                        break;

                    bRetVal = this.IsDirectoryClusterFound(ref dataBuffer);

                    if (bRetVal)
                    {
                        bRetVal = this.ReadAllEntriesFormattedScan(ref dataBuffer, -1, 2, true, false, false);

                        if (bRetVal)
                            bRetVal = this.ProcessPendingFoldersFormattedScan(this._allPendingFolders, this._allPendingFolderClusters);

                        if (null != this._allPendingFolders)
                            this._allPendingFolders.Clear();

                        if (null != this._allPendingFolders)
                            this._allPendingFolderClusters.Clear();
                    }
                }

                // Steps by one sector although a whole cluster is read, so successive reads
                // overlap and a directory cluster can be matched at any sector alignment.
                iCurrentOffSet = iCurrentOffSet + this._currentPartitionInfo.BytesPerSectors;

                if (eUpdatePercent != null)
                {
                    iPercent = (int)((iCurrentOffSet * 100.0) / partitionEndOffSet);
                    if (iPercent >= 0 && iPercent <= 100)
                    {
                        this.eUpdatePercent(iPercent);
                    }
                    
                }
            }
            return bRetVal;
        }
        #endregion

    }
}
