/*
 * Reads an NTFS partition through a VHDXReader and turns its MFT records into SysFolder and
 * SysFile nodes, raised through events and kept in an in-memory tree. NormalScan follows the data
 * runs of the $MFT record. FormattedScan sweeps the whole partition in 32 MiB reads, parses any
 * block that carries a record header and checks the other blocks for known file signatures. A node
 * whose parent is already registered is added at once; the others wait in pending dictionaries,
 * resolved folders first and files second, and unresolved parents send them to the orphan folder.
 * NormalScan reads from MFTStartOffset, which GetPartitionInformation or StartScan sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using CDT.FileSystemReader;
using CDT.FileSystemItems;
using PrinoVex.VHDXStorage;
using PrinoVex.IO;
using PrinoVex.VHDXStorage.IO;
using log4net;
namespace PrinoVex.VHDXStorage
{
    /// <summary>
    /// Implements IFileSystemReader for NTFS. All scan state sits in instance fields that Reset
    /// clears at the start of each scan, so a second scan on the same instance replaces the first
    /// one's tree. Node numbers 5, -1 and -2 are reserved for the root, orphan and raw-files
    /// folders. Numbers counted up from 0xFFFFFFFF replace record numbers that collide.
    /// </summary>
    public class NTFSReader : IFileSystemReader
    {
        /// <summary>
        /// Source of every disk read (GetDataBufferFromDiskOffset) and of the percentage events for
        /// the MFT read and the pending passes. The constructor rejects null.
        /// </summary>
        VHDXReader _storageReaderInstance = null;
        PartitionInfo _currentPartitionInfo = null;
        SysReader _sysStorageReaderInstance = null;
        /// <summary>
        /// Record 5 is the NTFS root directory. The synthetic root folder takes this number with
        /// itself as parent, and ReadPath stops climbing when it reaches a folder with this number.
        /// </summary>
        public const long RootFolderNodeNumberInNTFS = 0x5L;
        /// <summary>
        /// Node number of the synthetic "Raw Files" folder, which is the parent of every
        /// per-extension folder built from carved data. The orphan folder takes -1.
        /// </summary>
        public const long LostPartitionNodeNumberInNTFS = -2L;
        public const bool IsSystemFileShown = false;
        public const string NoName = "NoName";
        public const string AllOrphanCSVReportHeader = "Name, MFT Record Number, Parent MFT Record Number";
        /// <summary>
        /// One writer slot per ReportIndex value. CreateCSVReports fills only the slots whose
        /// report is enabled, and every AddRow call checks that same setting before it uses a slot.
        /// </summary>
        CSVWriter[] _csvWriter = new CSVWriter[Enum.GetNames(typeof(ConfigurationSettings.ReportIndex)).Length];

        /// <summary>
        /// Next replacement number for a file or folder whose node number is already taken.
        /// Starting at 0xFFFFFFFF (4294967295) keeps it above any value an Int32 record number can
        /// hold. Reset sets it back to this start.
        /// </summary>
        long _mftNodeNumber = 0xFFFFFFFFL;
        long _currentBytesRead = 0;

        /// <summary>
        /// Node numbers of every file added to the tree. RaiseFileFoundEvent and AddFile use it to
        /// detect collisions before a file is stored.
        /// </summary>
        HashSet<long> _allFiles = null;
        public List<Int32> f_objRecordNo = new List<Int32>();
        /// <summary>
        /// Disk offsets where the slices of non-resident file data begin, collected by
        /// ReadAttributeData. ReadFormattedData skips blocks at these offsets, so contents that a
        /// record describes are not carved again as raw files. Reset does not clear this set.
        /// </summary>
        HashSet<long> m_FileDataStartOffsets = null;
        /// <summary>
        /// Contains all the parsed valid MFT entries i.e. Folder Inode Numbers only
        /// </summary>
        Dictionary<long, Dictionary<long, object>> _allFolders = null;
        Dictionary<long, SysFile> _allDuplicateFiles = null;
        Dictionary<long, SysFolder> _allDuplicateFolders = null;
        /// <summary>
        /// Folders whose parent was not registered when they were found, keyed by node number.
        /// ProcessPendingMFTFolderEntries drains it.
        /// </summary>
        Dictionary<long, SysFolder> _allPendingFolders = null;
        /// <summary>
        /// Files waiting for their parent folder, keyed by node number.
        /// ProcessPendingMFTFileEntries drains it after the folder pass.
        /// </summary>
        Dictionary<long, SysFile> _allPendingFiles = null;

        /// <summary>
        /// Carved files keyed by the disk offset where their signature was found, each paired with
        /// its file type ID. ReadDataRun drops an entry when a record's data run starts at that
        /// offset, and ProcessRawFiles turns the remaining entries into tree nodes.
        /// </summary>
        private Dictionary<Int64, KeyValuePair<int, SysFile>> _RawFiles = null;
        int _count = 1;
        /// <summary>
        /// Counter for the names given to records whose $FILE_NAME is empty: NoName1, NoName2 and
        /// so on. Reset leaves it running.
        /// </summary>
        int _noNameFileNameIter = 0;
        /// <summary>
        /// Declared volatile so that a StopScan call from another thread is seen by the scan loops.
        /// Each loop checks the flag and breaks when it is set.
        /// </summary>
        private volatile bool _isStopScan = false;
        bool m_boolIsRawFilesNodeCreated = false;
        /// <summary>
        /// Node numbers for carved files. It starts at 1 and AssignParentFolderToFile advances it;
        /// Reset does not reset it.
        /// </summary>
        long _nodeIterator = 1;
        /// <summary>
        /// Static, so every instance shares it. GetDestinationReportPath appends to it.
        /// </summary>
        public static string AllCSVReportDirectoryPath = @"Reports\";
        string _orphansReportFileName = string.Empty;

        /// <summary>
        /// Ignores both arguments and returns the partition info set by the constructor or by
        /// GetPartitionInformation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PartitionInfo GetPartitionInfo(byte[] p_btBootSector, long p_lngRelativeOffset)
        {
            return _currentPartitionInfo;
        }
        public PartitionInfo CurrentPartitionInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentPartitionInfo; }
        }
        static readonly ILog LoggerInstance = log4net.LogManager.GetLogger(typeof(NTFSReader));


        /// <summary>
        /// Absolute disk offset of the first MFT record. GetNTFSPartitionLabel sets it while
        /// GetPartitionInformation runs, and StartScan sets it directly. ReadMasterFileTable starts
        /// reading here.
        /// </summary>
        public long MFTStartOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        public SysReader CurrentSysStorageReaderInstance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sysStorageReaderInstance; }
        }

        /// <summary>
        /// The getter assumes partition info exists. The setter creates an empty PartitionInfo when
        /// there is none, so the offset can be stored.
        /// </summary>
        public long PartitionOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _currentPartitionInfo.Offset;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (null == _currentPartitionInfo)
                    _currentPartitionInfo = new PartitionInfo();
                _currentPartitionInfo.Offset = value;
            }
        }
        /// <summary>
        /// Eight-digit hex volume ID written by GetPartitionInformation. Every FolderID built in
        /// this class carries it.
        /// </summary>
        public string ReaderID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _currentPartitionInfo.PartitionID.ReaderId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _currentPartitionInfo.PartitionID.ReaderId = value;
            }
        }
        HashSet<long> _AllProcessedOffset = new HashSet<long>();
        public event DelFileFound eFileFoundEvent;
        public event DelFolderFound eFolderFoundEvent;
        public event DelGetActualOffset eGetActualOffset;
        public event DelGetBuffer eGetBufferEvent;
        /// <summary>
        /// Only the formatted sweep raises progress through this event. The MFT read and the
        /// pending passes report through the storage reader's RaisePercentageEvent instead.
        /// </summary>
        public event UpdatePercent eUpdatePercent;

        /// <summary>
        /// Configures log4net from the application configuration, then rejects a null storage
        /// reader or null partition info. The SysReader argument may be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NTFSReader(VHDXReader storageReaderInstance,
            PartitionInfo partitionInfo,
            SysReader sysStorageReaderInstance)
        {
            log4net.Config.XmlConfigurator.Configure();
            if ((null == storageReaderInstance) || (null == partitionInfo))
                throw new System.NotImplementedException("Parameters null exception");

            _storageReaderInstance = storageReaderInstance;
            _currentPartitionInfo = partitionInfo;
            _sysStorageReaderInstance = sysStorageReaderInstance;
        }


        /// <summary>
        /// Disk ranges filled by RegisterVHDRegion and tested by IsSectorBelongingToVHD.
        /// FormattedScan sets the list to null when its passes end.
        /// </summary>
        List<KeyValuePair<long, long>> OffsetsToIgnore_VHD = null;

        /// <summary>
        /// Clears the scan collections when the object is collected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~NTFSReader()
        {
            Reset();
        }
        /// <summary>
        /// Holds every path added to the tree. AddFolder and AddFile refuse a node whose computed
        /// path is already listed, so when two records resolve to the same path only the first is
        /// kept.
        /// </summary>
        List<string> RegisteredPath = null;

        /// <summary>
        /// The order of steps matters. Report writers are opened before Reset. The root and orphan
        /// folders are created before any record, because ReadPath falls back to the orphan folder.
        /// The pending folder pass runs before the file pass, so files can find folders that were
        /// resolved late.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool NormalScan(FSReaderScanParams p_objScanParams)
        {
            _isStopScan = false;
            // Writers are opened only when at least one report type is enabled; each later AddRow
            // call checks its own setting.
            if(ConfigurationSettings.IsErrorReportsGenerated || ConfigurationSettings.IsCSVReportGeneratedForNTFS || ConfigurationSettings.IsReportGeneratedForOrphans)
            {
                CreateCSVReports();
            }
            bool status = false;
            Reset();
            status = CreateRootFolder();
            if (status)
            {
                status = CreateOrphanFolder();
                if (status)
                {
                    // The status of the MFT read is overwritten by the next step, so the pending
                    // passes run even when the read failed. A stop request also ends their loops.
                    // The method returns the status of the file pass.
                    status = ReadMasterFileTable();
                    status = ProcessPendingMFTFolderEntries(null);
                    status = ProcessPendingMFTFileEntries(null);
                }
            }
            return status;
        }

        /// <summary>
        /// Registers the synthetic root with node number 5 and parent 5, which
        /// RaiseFolderFoundEvent accepts without a parent lookup. AddFolder then renames it, and
        /// ReadPath replaces the path set here. Returns true in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateRootFolder()
        {
            bool status = true;
            SysFolder folder = new SysFolder();

            folder.Name = "Partition";
            folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + folder.Name + "(NTFS)";
            folder.FolderType = SysFolderType.Actual;
            // A FolderID combines the reader ID, the partition ID and the node number, each as a
            // string.
            FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), RootFolderNodeNumberInNTFS.ToString());
            folder.FolderID = folderID;
            folderID.FolderNodeNumber = RootFolderNodeNumberInNTFS;
            folder.ParentFolderID = RootFolderNodeNumberInNTFS;
            RaiseFolderFoundEvent(folder);
            return status;
        }

        /// <summary>
        /// Registers node -1 under the root. ReadPath looks up _allFolders[-1][-1] for every node
        /// that is not the root, so this folder has to be added before any record is processed.
        /// Orphaned folders and files get parent -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateOrphanFolder()
        {
            bool status = true;
            SysFolder folder = new SysFolder();

            folder.Name = "Orphan-Folder";
            folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + folder.Name;
            folder.FolderType = SysFolderType.Actual;
            FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), (-1L).ToString());
            folderID.FolderNodeNumber = -1;
            folder.FolderID = folderID;
            folder.ParentFolderID = RootFolderNodeNumberInNTFS;
            RaiseFolderFoundEvent(folder);
            return status;
        }

        /// <summary>
        /// Registers node -2 under the root, marked deleted, as the parent of the per-extension
        /// folders. The flag set at the end keeps ProcessRawFiles from creating it a second time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateRawFilesDirectory()
        {
            bool status = true;
            SysFolder folder = new SysFolder();
            folder.Deleted = true;
            folder.Name = "Raw Files";
            folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + folder.Name;
            folder.FolderType = SysFolderType.Actual;
            FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), LostPartitionNodeNumberInNTFS.ToString());
            folderID.FolderNodeNumber = LostPartitionNodeNumberInNTFS;
            folder.FolderID = folderID;
            folder.ParentFolderID = RootFolderNodeNumberInNTFS;
            RaiseFolderFoundEvent(folder);
            m_boolIsRawFilesNodeCreated = true;
            return status;
        }

        /// <summary>
        /// Creates the folder for one carved file type under node -2. Its node number is
        /// RawDataReader.InverseID of the type ID, which is the same value AssignParentFolderToFile
        /// uses as the parent. Exceptions are logged and give false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateExtensionFolder(int p_intFileTypeID, string p_strFileName)
        {
            bool status = false;
            try
            {
                SysFolder folder = new SysFolder();
                folder.Deleted = true;
                // The name is the uppercased text after the last dot, so "photo.jpg" gives "JPG".
                // A name without a dot is used whole, because LastIndexOf returns -1 and the
                // substring then starts at 0.
                folder.Name = p_strFileName.Substring(p_strFileName.LastIndexOf(".") + 1).ToUpper();
                folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + folder.Name;
                folder.FolderType = SysFolderType.Actual;
                FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), (RawDataReader.InverseID(p_intFileTypeID).ToString()));
                folderID.FolderNodeNumber = RawDataReader.InverseID(p_intFileTypeID);
                folder.FolderID = folderID;
                folder.ParentFolderID = LostPartitionNodeNumberInNTFS;
                RaiseFolderFoundEvent(folder);
                status = true;
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex);
            }
            return status;
        }

        /// <summary>
        /// Gives a carved file the next _nodeIterator number, sets its parent to InverseID of the
        /// type ID and marks it deleted. It is then raised like any record, so a system-flagged
        /// file is dropped and a file whose parent is unknown goes to the pending list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssignParentFolderToFile(int p_intFileTypeID,SysFile p_objFileFromRaw)
        {
            long intParentFolderID = -1;
            intParentFolderID = RawDataReader.InverseID(p_intFileTypeID);
            p_objFileFromRaw.Deleted = true;

            p_objFileFromRaw.FileID = new FileID();
            p_objFileFromRaw.FileID.FileNodeNumber = _nodeIterator;
            p_objFileFromRaw.FileID.ParentFolderID = new FolderID(ReaderID,
                _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(),
                (intParentFolderID).ToString());
            _nodeIterator++;

            if (IsMFTEntryShown(p_objFileFromRaw))
                RaiseFileFoundEvent(p_objFileFromRaw);
        }

        /// <summary>
        /// Stores a folder in _allFolders. Each key is a folder node number, and its value maps
        /// child node numbers to nodes. The folder itself sits in its own map under its own number,
        /// which is how ReadPath and GetFile find folder objects. Returns false for null or for a
        /// path that is already registered, and leaves the tree unchanged in that case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddFolder(SysFolder folder, ref Dictionary<long, Dictionary<long, object>> allFolders)
        {
            bool status = false;
            if (null != folder)
            {
                if (null == allFolders)
                    allFolders = new Dictionary<long, Dictionary<long, object>>();

                // Only the node's name changes here. ReadPath builds the root path from a fixed
                // string, not from this name.
                if (folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInNTFS)
                    folder.Name = "Partition (NTFS)";

                // Computes FolderPath from ancestors that are already registered. The parent
                // therefore has to be in _allFolders first; otherwise the path falls back to the
                // orphan folder.
                ReadPath(folder);
                if (null != RegisteredPath && RegisteredPath.Count > 0)
                {
                    foreach (string registeredPath in RegisteredPath)
                    {
                        if (string.Equals(registeredPath, folder.FolderPath))
                            return false;
                    }
                }
                // A number already in use is replaced by the next value of _mftNodeNumber. For
                // example, on a fresh scan a second folder numbered 40 becomes 4294967295.
                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                {
                    folder.FolderID.FolderNodeNumber = _mftNodeNumber++;
                }


                if (!allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    allFolders.Add(folder.FolderID.FolderNodeNumber, null);

                if (null == allFolders[folder.FolderID.FolderNodeNumber])
                    allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<long, object>();

                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);

                if (null == RegisteredPath)
                    RegisteredPath = new List<string>();

                if (null != RegisteredPath)
                    RegisteredPath.Add(folder.FolderPath);

                status = true;
            }
            return status;
        }

        /// <summary>
        /// Stores a file in its parent's child map and adds its number to _allFiles. The path check
        /// compares the file's FolderPath against every registered path; ReadPath sets FolderPath
        /// to the full path ending in the file name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddFile(SysFile file, ref HashSet<long> allFiles)
        {
            bool status = false;
            if (null != file)
            {
                if (null == allFiles)
                    allFiles = new HashSet<long>();

                if (null == file.FilePath)
                    file.FilePath = new List<string>();

                // ReadPath also appends the computed path to FilePath, so the list was created
                // just above.
                ReadPath(file);
                if (null != RegisteredPath && RegisteredPath.Count > 0)
                {
                    foreach (string registeredPath in RegisteredPath)
                    {
                        if (string.Equals(registeredPath, file.FolderPath))
                            return false;
                    }
                }


                // Colliding file numbers are replaced from the same counter that folders use, so
                // replacement numbers are unique across files and folders.
                while (allFiles.Contains(file.FileID.FileNodeNumber))
                {
                    file.FileID.FileNodeNumber = _mftNodeNumber++;
                }


                // When the parent number is not yet a key, it is created with an empty map, so the
                // file is stored even though that key holds no folder object.
                if (!_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                    _allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, null);

                if (null == _allFolders[file.FileID.ParentFolderID.FolderNodeNumber])
                    _allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<long, object>();

                _allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                _allFiles.Add(file.FileID.FileNodeNumber);

                if (null == RegisteredPath)
                    RegisteredPath = new List<string>();

                if (null != RegisteredPath)
                    RegisteredPath.Add(file.FolderPath);

                status = true;
            }
            return status;
        }

        /// <summary>
        /// Reads the first MFT record at MFTStartOffset, which describes the MFT itself. It then
        /// walks that record's data runs and parses every record in them, until ActualSize bytes
        /// are covered or a stop is requested. Progress covers 0 to 50 percent: 300 records read
        /// out of 1000 is 30 percent, reported as 15.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadMasterFileTable()
        {
            bool status = false;
            byte[] dataBuffer = null;
            status = _storageReaderInstance.GetDataBufferFromDiskOffset(MFTStartOffset, out dataBuffer, Common.MFTRecordSize);
            _currentBytesRead += dataBuffer.Length;
            // Progress is reset to 0 before the first record is parsed.
            _storageReaderInstance.RaisePercentageEvent(0);
            if (status)
            {
                object mftNode = null;
                status = GetMFTFile(MFTStartOffset, 0, ref dataBuffer, out mftNode, MFTStartOffset);
                if (status)
                {
                    SysFile mftFile = mftNode as SysFile;
                    if (IsMFTEntryShown(mftNode))
                        RaiseFileFoundEvent(mftNode as SysFile);

                    int loopCount = Common.MFTRecordSize;
                    long totalMFTRead = 0;

                    // A resident $MFT has no data runs, so no further records are read.
                    if (!mftFile.IsDataResident)
                    {
                        List<DataRunAttribute> dataRun = mftFile.VMReaderStream as List<DataRunAttribute>;
                        loopCount = Common.MFTRecordSize;
                        long runDiskOffset = 0;
                        // Record 0 has already been parsed, so the first run starts one record in.
                        // Later runs start at index 0, because loopCount is reset after each run.
                        totalMFTRead = Common.MFTRecordSize;

                        int percent = 0;
                        long lngLastVal = MFTStartOffset;

                        foreach (DataRunAttribute item in dataRun)
                        {

                            if (_isStopScan)
                            {
                                break;
                            }
                            runDiskOffset = item.VCNOffset;
                            // ClusterLength holds bytes, not clusters, so it is passed directly as
                            // the read size. DoDataRunSlices has already cut each run to at most
                            // DefaultChunkSizeToWrite.
                            status = _storageReaderInstance.GetDataBufferFromDiskOffset(runDiskOffset, out dataBuffer, (int)item.ClusterLength);
                            lngLastVal = runDiskOffset;
                            if (status && null != dataBuffer && dataBuffer.Length > 0)
                            {
                                while (loopCount < dataBuffer.Length)
                                {
                                    if (_isStopScan)
                                    {
                                        break;
                                    }

                                    // Stops once the bytes walked reach the MFT's real size.
                                    // Allocated space after that point in the last run is not
                                    // parsed.
                                    if (totalMFTRead >= mftFile.ActualSize)
                                        return true;

                                    percent = (int)(totalMFTRead * 100 / mftFile.ActualSize);
                                    if (percent > 0 && percent <= 100)
                                        _storageReaderInstance.RaisePercentageEvent(percent / 2);


                                    // lngLastVal is the run's disk offset. A resident file's
                                    // ReaderStream therefore becomes that offset plus loopCount,
                                    // the record's own position on disk.
                                    status = GetMFTFile(lngLastVal, loopCount, ref dataBuffer, out mftNode, runDiskOffset);

                                    // A record with several distinct parents comes back as an
                                    // ArrayList of clones, one per parent, and each clone is
                                    // raised separately.
                                    if (mftNode is System.Collections.ArrayList)
                                    {
                                        foreach (var item1 in (mftNode as System.Collections.ArrayList))
                                        {
                                            if (_isStopScan)
                                            {
                                                break;
                                            }
                                            RaiseMFTEntry(status, item1);
                                        }
                                    }
                                    else
                                        RaiseMFTEntry(status, mftNode);

                                    loopCount += Common.MFTRecordSize;
                                    totalMFTRead += Common.MFTRecordSize;
                                }
                                loopCount = 0;
                            }
                        }
                    }
                }
            }
            return status;
        }
        /// <summary>
        /// Scans the whole partition instead of following the $MFT runs. Records are found by their
        /// header wherever they lie, and the blocks between them are checked for file signatures.
        /// CreateCSVReports is called without checking the settings, but it still opens only the
        /// enabled reports.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]  
        public bool FormattedScan(FSReaderScanParams p_objScanParams)
        {
            _isStopScan = false;
            CreateCSVReports();
            bool status = false;
            Reset();
            status = CreateRootFolder();
            if (status)
            {
                status = CreateOrphanFolder();
                if (status)
                {
                    // Carved files become nodes before the pending passes, so any that land in the
                    // pending list are resolved together with the records.
                    status = ReadFormattedData();
                    status = ProcessRawFiles();
                    status = ProcessPendingMFTFolderEntries(null);
                    status = ProcessPendingMFTFileEntries(null);
                    OffsetsToIgnore_VHD = null;
                }
                // This flag is set whenever the root was created, including when the sweep was
                // stopped.
                RawDataReader.m_IsFirstSweepThroughVolumeComplete = true;
            }
            return status;
         
        }

        /// <summary>
        /// Turns every carved file left in _RawFiles into a node under a per-type folder below "Raw
        /// Files", creating both folders on first use. It then empties and drops the dictionary.
        /// status starts false and is set only when this call creates the "Raw Files" folder, so
        /// files are placed only after that creation. The return value is true unless an exception
        /// was logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessRawFiles()
        {
            bool status = false;
            try
            {
                if (_RawFiles != null && _RawFiles.Count > 0)
                {
                    SysFile f_objFile = null;
                    int f_intFileType = 3;
                    foreach (var f_objFiles in _RawFiles.Values)
                    {
                        f_objFile = f_objFiles.Value;
                        f_intFileType = f_objFiles.Key;
                            if (f_objFile != null && f_intFileType != 3)
                                if (!m_boolIsRawFilesNodeCreated)
                                    status = CreateRawFilesDirectory();

                        // status keeps its value from earlier iterations, so once the "Raw Files"
                        // folder exists every later file reaches this block.
                        if (status)
                        {
                            if (!RawDataReader.CheckIfFolderForExtensionIsCreated(f_intFileType, ref _allFolders))
                            {
                                if (CreateExtensionFolder(f_intFileType, f_objFile.Name))
                                    AssignParentFolderToFile(f_intFileType, f_objFile);
                            }
                            else
                                 AssignParentFolderToFile(f_intFileType, f_objFile);
                        }
                    }
                }
                // Clearing the dictionary keeps a later scan from placing the same carved files
                // again.
                if (_RawFiles != null)
                {
                    _RawFiles.Clear();
                    _RawFiles = null;
                }
                status = true;
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex);
            }
            return status;
        }

        /// <summary>
        /// Reads the partition in chunks of 0x2000000 bytes (32 MiB) and tests every MFTRecordSize
        /// step. Blocks at a known data-run start are skipped. A block with a record header is
        /// parsed and raised. Any other block is tested for a file signature, and only results with
        /// type ID 21 are kept in _RawFiles. Progress covers 0 to 50 percent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadFormattedData()
        {
            bool status = false;
            // The end bound excludes the last sector. A partition at 1,048,576 with TotalSpace
            // 10,485,760 and a 512-byte DiskSectorSize stops the sweep at 11,533,824.
            long PartitionEndOffset = _currentPartitionInfo.Offset + _currentPartitionInfo.TotalSpace - Common.DiskSectorSize;
            long DynamicOffset = _currentPartitionInfo.Offset;
            long lastValue = -1;
            int percent = 0;

            int i = 0;
            SysFile f_objFileFromRaw = null;
            int f_intFileTypeID = 0;

            byte[] dataBuffer = null;
            try
            {
                if (null != eUpdatePercent)
                    eUpdatePercent(percent);
                while (DynamicOffset < PartitionEndOffset)
                {
                    if (_isStopScan)
                    {
                        break;
                    }
                    dataBuffer = null;
                    try
                    {
                        // The last read is shortened to what is left before the end bound, so no
                        // read goes past it.
                        status = _storageReaderInstance.GetDataBufferFromDiskOffset(DynamicOffset, out dataBuffer, (int)Math.Min(0x2000000L, PartitionEndOffset - DynamicOffset));
                        // A read that returns no buffer, or one that throws, skips a full chunk
                        // without parsing anything in it.
                        if (dataBuffer == null)
                        {
                            DynamicOffset += 0x2000000;
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerInstance.Error("Error in reading Dynamic Offset : " + ex.StackTrace);
                        DynamicOffset += 0x2000000;
                        continue;
                    }

                    lastValue = DynamicOffset;
                    if (status)
                    {
                        i = 0;
                        while ((i + Common.MFTRecordSize) <= dataBuffer.Length)
                        {
                            // Blocks that start a known data run are skipped so that file contents
                            // described by a record are not taken as raw files. The set grows as
                            // records are parsed, so only runs of records already seen are
                            // skipped.
                            if (null != m_FileDataStartOffsets && m_FileDataStartOffsets.Count > 0)
                            {
                                if (m_FileDataStartOffsets.Contains(DynamicOffset + i))
                                {
                                    i += Common.MFTRecordSize;
                                    continue;
                                }
                            }

                            object mftNode = null;
                            if (_isStopScan)
                            {
                                break;
                            }


                            byte[] fileSignature = new byte[512];
                            // GetMFTFile restores the update sequence values into this record's
                            // bytes of dataBuffer. mftNode stays null only when the header is
                            // absent or an exception came before the node was built, and those
                            // blocks are the ones sent to carving.
                            status = GetMFTFile(lastValue, i, ref dataBuffer, out mftNode, DynamicOffset);
                            f_intFileTypeID = 0;

                            if (mftNode != null)
                            {
                                #region MFT ENTRY EXIST
                                if (mftNode is System.Collections.ArrayList)
                                {
                                    foreach (var item in (mftNode as System.Collections.ArrayList))
                                    {
                                        if (_isStopScan)
                                        {
                                            break;
                                        }
                                        RaiseMFTEntry(status, item);
                                    }
                                }
                                else
                                    RaiseMFTEntry(status, mftNode);
                                #endregion
                            }
                            else
                            {
                                #region MFT ENTRY DOES NOT EXIST
                                fileSignature = new byte[1024];
                                // Only the first 1024 bytes of the block go to the signature test.
                                // CheckDuplication is asked about the block's disk offset before
                                // any file is built from it.
                                Array.Copy(dataBuffer, i, fileSignature, 0, 1024);
                                if (FileTypeSignatures.IsRawDataFound(ref fileSignature, out f_intFileTypeID) && RawDataReader.CheckDuplication(DynamicOffset + i))
                                {
                                    f_objFileFromRaw = null;
                                    status = RawDataReader.GenerateFileFromRawData(_storageReaderInstance,
                                        CurrentPartitionInfo.BytesPerCluster,
                                        DynamicOffset + i,
                                        out f_objFileFromRaw,
                                        ref f_intFileTypeID,
                                        ref m_FileDataStartOffsets);

                                    // Only results with type ID 21 are kept, and the first file
                                    // found at a given offset wins.
                                    if (f_intFileTypeID == 21)
                                    {
                                        if (status)
                                        {
                                            if (_RawFiles == null)
                                                _RawFiles = new Dictionary<Int64, KeyValuePair<int, SysFile>>();
                                            if (_RawFiles != null && !_RawFiles.ContainsKey(DynamicOffset + i))
                                                _RawFiles.Add(DynamicOffset + i, new KeyValuePair<int, SysFile>(f_intFileTypeID, f_objFileFromRaw));
                                        }
                                    }
                                }
                                #endregion 
                            }
                            i += Common.MFTRecordSize;
                        }
                    }
                    else
                    {
                        // A read that returned a buffer but reported failure ends the sweep.
                        break;
                    }

                    // Advances by what was actually read, so a short read moves all later block
                    // boundaries by the shortfall.
                    DynamicOffset += dataBuffer.Length;

                    if (null != eUpdatePercent)
                    {
                        // Progress is the absolute offset over the absolute end bound, halved.
                        // With the sweep at 60 of 100, 60*100/100 = 60 is shown as 30.
                        percent = (int)(((DynamicOffset*100.0) / PartitionEndOffset))/2;
                        if (percent >= 0 && percent <= 50)
                        {
                            eUpdatePercent(percent);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex.StackTrace);
            }
            return status;
        }

        /// <summary>
        /// Reads a sector count from a boot sector and multiplies it by DiskSectorSize. NTFS uses
        /// an Int64 at 40, and FAT32 and FAT16 use an Int32 at 32. Other types and a null buffer
        /// give 0. A count of 2,097,152 with 512-byte sectors gives 1,073,741,824 bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private long ObtainTotalSizeFromRecord(ref byte[] p_byteDataBuffer,FileSystemType p_objSystemType)
        {

            long actualSize = 0;
            int index = 0;
            if (null != p_byteDataBuffer)
            {
                if (FileSystemType.msDataNTFS == p_objSystemType)
                {
                    index = 40;
                    actualSize = BitConverter.ToInt64(p_byteDataBuffer, index);
                }
                else if (FileSystemType.msDataFAT32 == p_objSystemType)
                {
                    index = 32;
                    actualSize = BitConverter.ToInt32(p_byteDataBuffer, index);
                }
                else if (FileSystemType.msDataFAT16 == p_objSystemType)
                {
                    index = 32;
                    actualSize = BitConverter.ToInt32(p_byteDataBuffer, index);
                }

                actualSize *= Common.DiskSectorSize;
            }
            return actualSize;
        }


        /// <summary>
        /// Scans the partition table in a boot record for entries of type 0x07 and adds each
        /// entry's start and end byte offsets to PartitionBounds. It requires the 0x55, 0xAA pair
        /// at 0x1FE. The scan stops at the first entry whose type byte is zero or at the end of the
        /// sector. Returns true when at least one entry matched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckForBootSectors(ref byte[] p_byteBootSector, long p_longStartOffset, out long p_longEndOffset, ref Dictionary<long, long> PartitionBounds)
        {
            bool status = false;
            p_longEndOffset = 0;
            int partitionTypeIndex = 0;
            // 450 is the type byte of the first table entry: the entry starts at 446 and its type
            // byte is 4 bytes in.
            partitionTypeIndex += 450;
            while (partitionTypeIndex < Common.BootSectorSize) // Max. 4 Partitions can exist. 
            {
                if (p_byteBootSector[partitionTypeIndex] == 0x00)
                {
                    break;
                }
                else if (((p_byteBootSector[partitionTypeIndex] == 0x07)) &&
                    (p_byteBootSector[0x1FF] == 0xAA) &&
                    (p_byteBootSector[0x1FE] == 0x55))
                {
                    int index1 = partitionTypeIndex;
                    index1 += 4;
                    // The start sector is read at entry+8 and the sector count at entry+12, both
                    // scaled by DiskSectorSize. With 512-byte sectors, a relative sector of 2048
                    // and a count of 204,800 give a start of 1,048,576 and an end of 105,906,176
                    // beyond the base offset.
                    long partitionRelativeOffset = BitConverter.ToInt32(p_byteBootSector, index1);
                    p_longStartOffset += (partitionRelativeOffset * Common.DiskSectorSize);
                    index1 += 4;
                    long actualSize = BitConverter.ToInt32(p_byteBootSector, index1);
                    p_longEndOffset = (p_longStartOffset + (actualSize * Common.DiskSectorSize));
                    if (null == PartitionBounds)
                        PartitionBounds = new Dictionary<long, long>();

                    // Adds the pair when the start or the end is new. A repeated start with a new
                    // end makes Dictionary.Add throw.
                    if ((!PartitionBounds.ContainsKey(p_longStartOffset)) || (!PartitionBounds.ContainsValue(p_longEndOffset)))
                        PartitionBounds.Add(p_longStartOffset, p_longEndOffset);

                    status = true;
                    // The start is reset to 0 after each match, so later entries are measured from
                    // 0 rather than from the base offset passed in.
                    p_longStartOffset = 0;
                    p_longEndOffset = 0;
                }
                partitionTypeIndex += Common.PartitionEntrySizeInBootRecord;
            }
            return status;
        }

        /// <summary>
        /// Matches four fixed bytes at 0x03–0x06 and the 0x55, 0xAA pair at 0x1FE. There is no
        /// length check, so the buffer has to hold at least 0x200 bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsNTFSSignatureFound(ref byte[] dataBuffer)
        {
            bool status = false;

            if ((dataBuffer[0x03] == 0x4E) && (dataBuffer[0x04] == 0x54) &&
                (dataBuffer[0x05] == 0x46) && (dataBuffer[0x06] == 0x53) &&
                (dataBuffer[0x1FE] == 0x55) && (dataBuffer[0x1FF] == 0xAA))
                status = true;

            return status;
        }

        /// <summary>
        /// Matches five fixed bytes at 0x03–0x07 and does not check the end-of-sector pair. The
        /// buffer needs at least 8 bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsexFATSignatureFound(ref byte[] dataBuffer)
        {
            bool status = false;

            if ((dataBuffer[0x03] == 0x45) && (dataBuffer[0x04] == 0x58) &&
                (dataBuffer[0x05] == 0x46) && (dataBuffer[0x06] == 0x41) && (dataBuffer[0x07] == 0x54))
                status = true;

            return status;
        }

        /// <summary>
        /// Matches five fixed bytes at 0x52–0x56, so the buffer needs at least 0x57 bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsFAT32SignatureFound(ref byte[] dataBuffer)
        {
            bool status = false;

            if ((dataBuffer[0x52] == 0x46) && (dataBuffer[0x53] == 0x41) && (dataBuffer[0x54] == 0x54) && (dataBuffer[0x55] == 0x33) && (dataBuffer[0x56] == 0x32))
                status = true;

            return status;
        }

        /// <summary>
        /// Matches five fixed bytes at 0x36–0x3A, so the buffer needs at least 0x3B bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsFAT16SignatureFound(ref byte[] dataBuffer)
        {
            bool status = false;

            if ((dataBuffer[0x36] == 0x46) && (dataBuffer[0x37] == 0x41) && (dataBuffer[0x38] == 0x54) && (dataBuffer[0x39] == 0x31) && (dataBuffer[0x3A] == 0x36))
                status = true;

            return status;
        }

        /// <summary>
        /// Unlike the other signature checks, this one tests the length first and returns false for
        /// a null or short buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsBootSignatureFound(ref byte[] dataBuffer)
        {
            bool status = false;

            if (null != dataBuffer && dataBuffer.Length >= Common.BootSectorSize)
            {
                if ((dataBuffer[0x1FF] == 0xAA) && (dataBuffer[0x1FE] == 0x55))
                    status = true;
            }
            return status;
        }        

        /// <summary>
        /// Widens each bound pair by 256 * 0x1000 = 1,048,576 bytes on each side, so bounds of
        /// 10,000,000 to 20,000,000 become 8,951,424 to 21,048,576. Ranges are appended, so calling
        /// twice with the same bounds stores them twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterVHDRegion(long p_longStartOffset, long p_longEndOffset, Dictionary<long,long> PartitionBounds)
        {
            if (null == OffsetsToIgnore_VHD)
                OffsetsToIgnore_VHD = new List<KeyValuePair<long, long>>();

            foreach (KeyValuePair<long, long> item in PartitionBounds)
            {
                OffsetsToIgnore_VHD.Add(new KeyValuePair<long, long>(item.Key - (1 * 256 * 0x1000), item.Value + (1 * 256 * 0x1000)));    // 2 megabyte buffer region with the found boundaries
            }
        }

        /// <summary>
        /// True when the offset lies in any registered range, with both ends included. False when
        /// no ranges are registered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsSectorBelongingToVHD(long offset)
        {
            bool status = false;

            if (null != OffsetsToIgnore_VHD)
            {
                foreach (KeyValuePair<long, long> item in OffsetsToIgnore_VHD)
                {
                    if ((offset >= item.Key) && (offset <= item.Value))
                    {
                        status = true;
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Parses one record at an absolute offset, but only when its header passes IsNtfsFile. The
        /// return value is that header test, not the parse result, so fileNode may be null or
        /// partly filled when true is returned. Passing 0 as the buffer offset and start index
        /// makes the given offset the record's position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ProcessStrayFiles(long p_longFileOffset,out object fileNode)
        {
            bool status = false;
            fileNode = null;
            byte[] dataBuffer = null;
            try
            {
                status = _storageReaderInstance.GetDataBufferFromDiskOffset(p_longFileOffset, out dataBuffer, Common.MFTRecordSize);
                if (status)
                {

                    status = IsNtfsFile(ref dataBuffer);
                    if(status)
                    GetMFTFile(p_longFileOffset, 0, ref dataBuffer, out fileNode, 0);
                }                
            }
            catch (Exception ex)
            {

                LoggerInstance.Error(ex.StackTrace);
            }
            return status;
        }

        /// <summary>
        /// True only for a SysFile named "$MFT". Folders, other names and null give false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool CheckForMFTOffset(object mftEntry)
        {
            bool status = false;
            try
            {
                if (mftEntry is SysFile)
                    if ((mftEntry as SysFile).Name == "$MFT")
                    {                        
                        status = true;
                    }
            }
            catch (Exception ex)
            {

                LoggerInstance.Error(ex.StackTrace);
            }
            return status;
        }
        /// <summary>
        /// Sets the MFT offset and runs a full formatted sweep. FormattedScan ignores the scan
        /// parameters, so null is passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]      
        internal void StartScan(Int64 offset)
        {
            MFTStartOffset = offset;
            FormattedScan(null);
        }

        /// <summary>
        /// Checks the same four header bytes as IsMFTFileIdentifierFound plus a fifth byte at
        /// offset 4. The buffer needs at least 5 bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsNtfsFile(ref byte[]p_byteBuffer)
        {
            bool status = false;
            int index = 0;

            if (((p_byteBuffer[index + 0x00] == 0x46) && (p_byteBuffer[index + 0x01] == 0x49) &&
                (p_byteBuffer[index + 0x02] == 0x4C) && (p_byteBuffer[index + 0x03] == 0x45)) &&
                (p_byteBuffer[index + 0x04] == 0x30))
            {
                status = true;
            }

            return status;
        }
        /// <summary>
        /// Looks the file up in its parent's child map and returns null when it is not there. The
        /// parent number has to be a key of _allFolders, because the indexer throws
        /// KeyNotFoundException otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SysFile GetFile(FileID fileID)
        {
            if (_allFolders[fileID.ParentFolderID.FolderNodeNumber] != null && _allFolders[fileID.ParentFolderID.FolderNodeNumber].ContainsKey(fileID.FileNodeNumber))
                return (_allFolders[fileID.ParentFolderID.FolderNodeNumber][fileID.FileNodeNumber] as SysFile);
            else return null;
        }
        /// <summary>
        /// Returns every node stored under the folder's number, which includes the folder itself,
        /// and first reports each file child to the storage reader. The stop flag is cleared on
        /// entry and on exit, so a stop requested earlier does not affect this call. An unknown
        /// folder number throws; an empty tree gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object[] GetFolderObjects(FolderID p_objFolderID)
        {
            _isStopScan = false;
            object[] folderSubNodes = null;
            if (_isStopScan)
            {
                return folderSubNodes;
            }

            if (null != _allFolders && _allFolders.Count > 0)
            {
                Dictionary<long, object> allChildren = _allFolders[p_objFolderID.FolderNodeNumber];
                foreach (var node in allChildren.Values)
                {
                    if (_isStopScan)
                    {
                        break;
                    }
                    if (node is SysFile)
                        _storageReaderInstance.FileSystemReader_eFileFoundEvent(node as SysFile);

                }
                if (null != allChildren && null != allChildren.Values && allChildren.Values.Count > 0)
                    folderSubNodes = allChildren.Values.ToArray();
            }
            _isStopScan = false;
            return folderSubNodes;
        }

        /// <summary>
        /// Removes a file only from its parent's child map. Its number stays in _allFiles, so
        /// collision handling never gives that number to another file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Remove(FileID fileID)
        {
            bool status = false;
            if (_allFolders[fileID.ParentFolderID.FolderNodeNumber] != null && _allFolders[fileID.ParentFolderID.FolderNodeNumber].ContainsKey(fileID.FileNodeNumber))
            {
                _allFolders[fileID.ParentFolderID.FolderNodeNumber].Remove(fileID.FileNodeNumber);
                status = true;
            }
            return status;
        }

        /// <summary>
        /// Fills sector size, cluster size, label and reader ID from
        /// currentPartitionInfo.BootSector and stores the result as the current partition.
        /// BytesPerCluster has to be set before the label is read, because GetNTFSPartitionLabel
        /// uses it to find the MFT and also sets MFTStartOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetPartitionInformation(ref PartitionInfo currentPartitionInfo)
        {
            bool status = false;
            int index = 0;
            byte[] bootSectorBuffer = currentPartitionInfo.BootSector;
            index += 0x0B;

            // Bytes per sector are read at 0x0B and sectors per cluster at 0x0D; 512 and 8 give
            // 4096 bytes per cluster.
            currentPartitionInfo.BytesPerSectors = (long)BitConverter.ToUInt16(bootSectorBuffer, index);
            index += 2;
            currentPartitionInfo.SectorsPerCluster = (long)bootSectorBuffer[index];
            index += 1;
            currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;
            currentPartitionInfo.PartitionLabel = GetNTFSPartitionLabel(bootSectorBuffer, ref currentPartitionInfo);
            currentPartitionInfo.PartitionLabel = currentPartitionInfo.PartitionLabel.Trim();

            // The 32-bit value at 0x48 is formatted as uppercase hex and left-padded with zeros to
            // eight digits, so 0x1A2B gives "1A2B" and then "00001A2B".
            string strPartitionID = BitConverter.ToUInt32(bootSectorBuffer, 0x48).ToString("X");
            if (8 != strPartitionID.Length)
            {
                int count = 8 - strPartitionID.Length;
                for (int iter = 0; iter < count; iter++)
                {
                    // A stop request during padding leaves the ID shorter than eight digits.
                    if (_isStopScan)
                    {
                        break;
                    }
                    strPartitionID = "0" + strPartitionID;
                }
            }

            currentPartitionInfo.PartitionID.ReaderId = strPartitionID;


            _currentPartitionInfo = currentPartitionInfo;
            status = true;
            return status;
        }

        /// <summary>
        /// Works like the other overload, except that it stores the partition as current before the
        /// ID is set and pads the ID without checking for a stop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetPartitionInformation(ref PartitionInfo currentPartitionInfo, Dictionary<string, Dictionary<string, string>> partitionDetails)
        {
            bool status = false;
            byte[] bootSectorBuffer = currentPartitionInfo.BootSector;


            int index = 0;

            index += 0x0B;
            currentPartitionInfo.BytesPerSectors = (long)BitConverter.ToUInt16(bootSectorBuffer, index);
            index += 2;
            currentPartitionInfo.SectorsPerCluster = (long)bootSectorBuffer[index];
            index += 1;
            currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;
            currentPartitionInfo.PartitionLabel = GetNTFSPartitionLabel(bootSectorBuffer, ref currentPartitionInfo);
            currentPartitionInfo.PartitionLabel = currentPartitionInfo.PartitionLabel.Trim();
            _currentPartitionInfo = currentPartitionInfo;

            string strPartitionID = BitConverter.ToUInt32(bootSectorBuffer, 0x48).ToString("X");
            if (8 != strPartitionID.Length)
            {
                int count = 8 - strPartitionID.Length;
                for (int iter = 0; iter < count; iter++)
                {
                    strPartitionID = "0" + strPartitionID;
                }
            }

            currentPartitionInfo.PartitionID.ReaderId = strPartitionID;
            status = true;
            return status;
        }

        /// <summary>
        /// Parses one MFT record that starts at startIndex in dataBuffer into a SysFolder or
        /// SysFile. It restores the sector-end bytes, reads the header, then walks the attributes
        /// by their length fields, handling standard information, file name and data. It returns
        /// false when the header is absent, when the record has neither a name nor a short name, or
        /// when none of those three attributes appear.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetMFTFile(long currentMFTRecordDiskOffset, int startIndex, ref byte[] dataBuffer, out object mftNode, long BufferStartOffset)
        {
            bool status = false;

            #region Flags 

            bool isStandardInformationAttributeValid = false;
            bool isFileNameAttributeValid = false;
            bool isDataAttributeValid = false;
            bool isAttributeNonResident = false;
            #endregion

            int mFTRecordStartIndex = startIndex;
            int totalOffset = 0;
            int dataAttributeCounter = 0;
            mftNode = null;
            List<long> parentMFTRecordNumbers = null;

            try
            {
                status = IsMFTFileIdentifierFound(startIndex, ref dataBuffer);
                if (status)
                {
                    uint identifier = 0;
                    uint attributeLength = 0;
                    int startOfAttributeIndex = 0;
                    bool isDirectory = false;

                    // Update sequence restore: the array offset is at 0x04. The values saved at
                    // +2..+3 and +4..+5 of the array are written back over the last two bytes of
                    // each 512-byte half of the record, at 0x1FE and 0x3FE. Without this step, any
                    // field crossing those positions would read the sequence number instead of its
                    // own bytes.
                    UInt16 updateSequenceNumberOffset = BitConverter.ToUInt16(dataBuffer, mFTRecordStartIndex + 0x04);
                    dataBuffer[mFTRecordStartIndex + 0x1FE] = dataBuffer[mFTRecordStartIndex + updateSequenceNumberOffset + 0x02];
                    dataBuffer[mFTRecordStartIndex + 0x1FF] = dataBuffer[mFTRecordStartIndex + updateSequenceNumberOffset + 0x03];
                    dataBuffer[mFTRecordStartIndex + 0x3FE] = dataBuffer[mFTRecordStartIndex + updateSequenceNumberOffset + 0x04];
                    dataBuffer[mFTRecordStartIndex + 0x3FF] = dataBuffer[mFTRecordStartIndex + updateSequenceNumberOffset + 0x05];

                    // The record number is at 0x2C. It becomes the node number unless it collides
                    // later.
                    int recordNumber = BitConverter.ToInt32(dataBuffer, mFTRecordStartIndex + 0x2C);

                    // The first attribute offset is at 0x14 and the flags are at 0x16.
                    // InitializeMFTObject uses the flags to choose folder or file and in use or
                    // deleted.
                    startIndex += 0x14;
                    UInt16 offsetToAttribute = BitConverter.ToUInt16(dataBuffer, startIndex);
                    startIndex += 0x02;
                    Int16 mFTRecordFlag = BitConverter.ToInt16(dataBuffer, startIndex);
                    startIndex = (mFTRecordStartIndex + offsetToAttribute);
                    totalOffset += offsetToAttribute;

                    status = InitializeMFTObject(ref mftNode, mFTRecordFlag, ref isDirectory, recordNumber);
                    long fileNameParentRecordNumber = -1;

                    // The walk continues while the next attribute starts within the record, end
                    // included. It stops on a zero length, an unknown type or a stop request.
                    while (status && ((startIndex <= (mFTRecordStartIndex + Common.MFTRecordSize)) && !_isStopScan))
                    {
                        startOfAttributeIndex = startIndex;
                        identifier = BitConverter.ToUInt32(dataBuffer, startIndex);
                        startIndex += 0x04;
                        attributeLength = BitConverter.ToUInt32(dataBuffer, startIndex);
                        startIndex += 0x04;

                        // A zero length would leave startIndex unchanged and the loop would never
                        // end, so it ends the walk.
                        if (0 == attributeLength)
                            break;
                        if (0x10 == identifier)
                        {
                            isStandardInformationAttributeValid = true;
                            status = ReadAttributeStandardInformation(startIndex, ref dataBuffer, startOfAttributeIndex, ref mftNode, isDirectory);
                        }
                        else if (0x30 == identifier)
                        {
                            isFileNameAttributeValid = true;
                            // Each $FILE_NAME may name a different parent. The distinct parents
                            // are collected so that a record linked from several folders is cloned
                            // under each of them.
                            status = ReadAttributeFileName(startIndex, ref dataBuffer, startOfAttributeIndex, ref mftNode, isDirectory, out fileNameParentRecordNumber);

                            if (null == parentMFTRecordNumbers)
                                parentMFTRecordNumbers = new List<long>();

                            if (!parentMFTRecordNumbers.Contains(fileNameParentRecordNumber))
                                parentMFTRecordNumbers.Add(fileNameParentRecordNumber);
                        }
                        else if (0x80 == identifier)
                        {
                            // The counter lets ReadAttributeData act only on the data attribute
                            // chosen by ConsiderNTFSDataAttributeIndex, where 1 is the first.
                            dataAttributeCounter++;
                            isDataAttributeValid = true;
                            status = ReadAttributeData(currentMFTRecordDiskOffset, totalOffset, startIndex, ref dataBuffer, startOfAttributeIndex, isDirectory, ref mftNode, dataAttributeCounter, mFTRecordStartIndex);
                        }
                        else if (!IsValidAttributeIdentifier(identifier))
                            break;

                        // The next attribute is found from the start of this one, so how far the
                        // handlers read inside it does not affect the walk.
                        startIndex = startOfAttributeIndex;
                        startIndex += (int)attributeLength;
                        totalOffset += (int)attributeLength;
                    }

                    // A record that has only a DOS name uses it as Name; a record with neither
                    // name is rejected.
                    if (isDirectory)
                    {
                        // This is the case when $FILE_NAME are not initialized, so they are deleted entries. 
                        if (string.IsNullOrEmpty((mftNode as SysFolder).Name))
                        {
                            if (string.IsNullOrEmpty((mftNode as SysFolder).ShortName))
                            {
                                status = false;
                            }
                            else
                            {
                                (mftNode as SysFolder).Name = (mftNode as SysFolder).ShortName;
                            }
                        }
                    }
                    else
                    {
                        // This is the case when $FILE_NAME are not initialized, so they are deleted entries.
                        if (string.IsNullOrEmpty((mftNode as SysFile).Name))
                        {
                            if (string.IsNullOrEmpty((mftNode as SysFile).ShortName))
                            {
                                status = false;
                            }
                            else
                            {
                                (mftNode as SysFile).Name = (mftNode as SysFile).ShortName;
                            }
                        }
                    }
                }
                // This applies even when a header was found, because a record with none of these
                // attributes is not a usable node.
                if (!isStandardInformationAttributeValid && !isFileNameAttributeValid && !isDataAttributeValid)
                    status = false;



                // Cloning runs even when status is false, and callers raise each clone with that
                // same status.
                if (null != parentMFTRecordNumbers && parentMFTRecordNumbers.Count > 1)
                {
                    mftNode = CreateMultipleCopiesOfCurrentMFTRecord(parentMFTRecordNumbers, mftNode);
                }
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex.Message);
                LoggerInstance.Error(ex.StackTrace);
            }
            return status;
        }
        /// <summary>
        /// Compares the four bytes at startIndex with the record header. The length test only rules
        /// out buffers shorter than 4, so startIndex + 4 has to lie within the buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsMFTFileIdentifierFound(int startIndex, ref byte[] dataBuffer)
        {
            bool status = false;

            if ((null != dataBuffer) && (dataBuffer.Length >= 4))
            {
                if ((dataBuffer[startIndex + 0x00] == 0x46) && (dataBuffer[startIndex + 0x01] == 0x49) &&
                    (dataBuffer[startIndex + 0x02] == 0x4C) && (dataBuffer[startIndex + 0x03] == 0x45))
                    status = true;
            }
            return status;

        }

        /// <summary>
        /// Drains _allPendingFolders. While a folder's parent is also pending, the folder is put
        /// back and its parent is processed first, so ancestors tend to be added before
        /// descendants. A folder whose parent ends up neither pending nor registered is moved under
        /// the orphan folder (-1) and written to the Orphans report. Progress runs from 50 to 75
        /// percent: entry 40 of 80 gives 50 + (4000/80)/4 = 62.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessPendingMFTFolderEntries(SysFolder currentFolder)
        {
            bool status = true;
            bool isParentPending = false;
            bool isNewParentCreated = false;
            int index = 0;
            int per = 0;
            int pendingFolderCount = 0;
            // Cleared each time a fresh entry is taken from the dictionary, so it only holds the
            // folders of the current climb.
            HashSet<long> pendingParentChain = new HashSet<long>();
            if (_allPendingFolders != null)
                pendingFolderCount = _allPendingFolders.Count;
            if (_allPendingFolders != null && _allPendingFolders.Count > 0)
                _storageReaderInstance.RaisePercentageEvent(50);
            while (((null != _allPendingFolders) && (_allPendingFolders.Count > 0)))
            {
                if (_isStopScan)
                {
                    break;
                }
                index++;
                // index also counts the climbing steps, so it can pass the original count, and
                // progress stops updating from then on.
                if (index <= pendingFolderCount)
                {
                    per = 50 + (int)((index * 100 / (pendingFolderCount)) / 4.0f);

                    _storageReaderInstance.RaisePercentageEvent(per);
                }
                isParentPending = false;
                isNewParentCreated = false;

                if (null == currentFolder)
                {
                    // Takes the key at position Count - 1 of the key enumeration and removes that
                    // entry before processing it.
                    long key = _allPendingFolders.Keys.ElementAt(_allPendingFolders.Keys.Count() - 1);
                    currentFolder = _allPendingFolders[key];
                    status = _allPendingFolders.Remove(currentFolder.FolderID.FolderNodeNumber);
                    pendingParentChain.Clear();
                }
                try
                {
                    if (null != currentFolder)
                    {
                        #region Pending folder still exists
                        // a parent already passed in this chain closes a loop: the folder is then taken as an orphan
                        if (IsParentPending(_allPendingFolders, currentFolder) && pendingParentChain.Add(currentFolder.FolderID.FolderNodeNumber))
                        {
                            // The child goes back into the dictionary, and its parent is taken out
                            // and processed next. The continue skips the reset of currentFolder at
                            // the loop end; IsParentPending has already shown that the parent key
                            // exists.
                            _allPendingFolders.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder);
                            long parentFolderID = currentFolder.ParentFolderID;
                            currentFolder = _allPendingFolders[parentFolderID];
                            status = _allPendingFolders.Remove(currentFolder.FolderID.FolderNodeNumber);

                            continue;
                        }
                        #endregion

                        #region Already existing folder is available
                        // A folder whose number and parent are both registered is dropped as
                        // already added.
                        if (_allFolders.ContainsKey(currentFolder.FolderID.FolderNodeNumber) && _allFolders.ContainsKey(currentFolder.ParentFolderID))
                        {
                            currentFolder = null;
                            continue;
                        }
                        #endregion

                        #region Parent Already Found
                        // isParentPending is set when the parent was found; only such folders are
                        // written to the Folders report.
                        if (!IsParentAlreadyFoundIn(_allFolders, currentFolder))
                        {
                            if (ConfigurationSettings.IsReportGeneratedForOrphans)
                            {
                                _csvWriter[(int)ConfigurationSettings.ReportIndex.Orphans].AddRow(currentFolder);
                            }
                            // Parent -1 makes ReadPath build the path through the orphan folder.
                            currentFolder.ParentFolderID = -1;
                            isNewParentCreated = true;
                        }
                        else
                            isParentPending = true;
                        #endregion

                        // AddFolder refuses a path that is already registered, and the folder is
                        // then dropped without an event.
                        if (!AddFolder(currentFolder, ref _allFolders))
                        {
                            currentFolder = null;
                            continue;
                        }



                        if (null != eFolderFoundEvent)
                        {
                            eFolderFoundEvent(currentFolder);
                            Logging(currentFolder);
                        }

                        if (ConfigurationSettings.IsCSVReportGeneratedForNTFS)
                        {
                            // Orphans were already written to the Orphans report, so only folders
                            // that kept a registered parent go to the Folders report.
                            if (isParentPending)
                            {
                                _csvWriter[(int)ConfigurationSettings.ReportIndex.Folders].AddRow(currentFolder);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // A failure is logged with the folder's numbers, and the loop continues with
                    // the next entry.
                    LoggerInstance.Error(ex);
                    if (null != currentFolder)
                    {
                        LoggerInstance.Error("Remaining Count : " + _allPendingFolders.Count);
                        LoggerInstance.Error("FolderNodeNumber : " + currentFolder.FolderID.FolderNodeNumber, ex);
                        LoggerInstance.Error("ParentFolderID : " + currentFolder.ParentFolderID, ex);
                        LoggerInstance.Error(currentFolder, ex);
                    }
                }
                currentFolder = null;
            }
            return status;
        }

        /// <summary>
        /// Drains _allPendingFiles after the folder pass. A file whose parent folder is now
        /// registered is added and reported. Any other file is moved under the orphan folder and
        /// written to the Orphans report, unless its number and parent are both registered already.
        /// Progress runs from 75 to 100 percent and is raised only when it grows: file 10 of 40
        /// gives 75 + (1000/40)/4 = 81.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessPendingMFTFileEntries(SysFile currentFile)
        {
            bool status = true;
            bool isParentPending = false;
            int index = 0;
            int lastPercent = 0;
            int pendingFileCount = 0;
            if (_allPendingFiles != null)
                pendingFileCount = _allPendingFiles.Count;
            if (_allPendingFiles != null && _allPendingFiles.Count > 0)
                _storageReaderInstance.RaisePercentageEvent(75);
            while (((null != _allPendingFiles) && (_allPendingFiles.Count > 0)))
            {
                if (_isStopScan)
                {
                    break;
                }
                index++;
                if (index <= pendingFileCount)
                {
                    int percent = 75 + (int)((index * 100 / (pendingFileCount)) / 4.0f);
                    if (percent > lastPercent)
                    {
                        lastPercent = percent;
                        _storageReaderInstance.RaisePercentageEvent(lastPercent);
                    }
                }

                isParentPending = false;
                if (null == currentFile)
                {
                    long key = _allPendingFiles.Keys.ElementAt(_allPendingFiles.Keys.Count() - 1);
                    currentFile = _allPendingFiles[key];
                    status = _allPendingFiles.Remove(currentFile.FileID.FileNodeNumber);
                }

                if (null != currentFile)
                {
                    // Parents are looked up by number in _allFolders. The folder pass has just
                    // added the late folders, which is why it has to run first.
                    if (IsParentAlreadyFoundIn(_allFolders, currentFile))
                    {
                        if (!AddFile(currentFile, ref _allFiles))
                        {
                            currentFile = null;
                            continue;
                        }

                        if (null != eFileFoundEvent)
                        {
                            eFileFoundEvent(currentFile);
                            Logging(currentFile);
                        }
                        // Here isParentPending marks a file that kept its own parent; only those
                        // files go to the Files report.
                        isParentPending = true;
                    }
                    else
                    {
                        #region Already existing file is available
                        // A file whose number and parent are both registered already is dropped,
                        // not orphaned.
                        if (_allFiles.Contains(currentFile.FileID.FileNodeNumber) && _allFolders.ContainsKey(currentFile.FileID.ParentFolderID.FolderNodeNumber))
                        {
                            currentFile = null;
                            continue;
                        }
                        #endregion
                        if (ConfigurationSettings.IsReportGeneratedForOrphans)
                        {
                            _csvWriter[(int)ConfigurationSettings.ReportIndex.Orphans].AddRow(currentFile);
                        }
                        // The file's path is then built through the orphan folder by ReadPath in
                        // AddFile.
                        currentFile.FileID.ParentFolderID.FolderNodeNumber = -1;
                        if (!AddFile(currentFile, ref _allFiles))
                        {
                            currentFile = null;
                            continue;
                        }

                        if (null != eFileFoundEvent)
                        {
                            eFileFoundEvent(currentFile);
                            Logging(currentFile);
                        }
                    }
                    if (ConfigurationSettings.IsCSVReportGeneratedForNTFS)
                    {
                        if (isParentPending)
                        {
                            _csvWriter[(int)ConfigurationSettings.ReportIndex.Files].AddRow(currentFile);
                        }
                    }
                }
                currentFile = null;
            }
            return status;
        }

        /// <summary>
        /// Creates the node from the header flags. Bit 0x0002 makes a SysFolder and anything else a
        /// SysFile; a clear bit 0x0001 marks the node deleted. The parent stays -1 until
        /// ReadAttributeFileName sets it. Returns true in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool InitializeMFTObject(ref object mftNode, short mftRecordFlag, ref bool isDirectory, int mftRecordNumber)
        {
            bool status = true;
            bool isMFTEntryInUse = ((mftRecordFlag & 0x0001) == 0x01) ? true : false;
            if (0x0002 == (mftRecordFlag & 0x0002))
            {
                isDirectory = true;
                mftNode = new SysFolder();
                (mftNode as SysFolder).FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), mftRecordNumber.ToString());
                (mftNode as SysFolder).FolderID.FolderNodeNumber = (long)mftRecordNumber;
                (mftNode as SysFolder).ParentFolderID = -1;

                (mftNode as SysFolder).Deleted = !isMFTEntryInUse;

            }
            else
            {
                isDirectory = false;
                mftNode = new SysFile();
                (mftNode as SysFile).FileID = new FileID();
                (mftNode as SysFile).FileID.ParentFolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), mftRecordNumber.ToString());
                (mftNode as SysFile).FileID.FileNodeNumber = (long)mftRecordNumber;
                (mftNode as SysFile).FileID.ParentFolderID.FolderNodeNumber = -1;
                (mftNode as SysFile).Deleted = !isMFTEntryInUse;
            }
            return status;
        }

        /// <summary>
        /// Folders pass whenever status is true; files also need IsMFTEntryShown to pass. A folder
        /// named "." in any letter case is never raised. Entries that pass go either to the tree or
        /// to the pending lists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseMFTEntry(bool status, object mftNode)
        {
            if (status)
            {
                if (mftNode is SysFolder)
                {
                    status = true;
                }
                else
                    status = IsMFTEntryShown(mftNode);
            }
            if (status && mftNode is SysFile)
            {
                RaiseFileFoundEvent(mftNode as SysFile);
            }
            else if (status && mftNode is SysFolder)
            {
                if (0 != string.Compare((mftNode as SysFolder).Name,".",true))
                RaiseFolderFoundEvent(mftNode as SysFolder);
            }

        }

       

        /// <summary>
        /// Hides an entry whose Attributes have bit 0x0004 set, the system flag in Windows file
        /// attributes. Any other object type gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsMFTEntryShown(object mftNode)
        {
            bool status = false;

            if (mftNode is SysFile)
            {
                if (!(((mftNode as SysFile).Attributes & 0x0004) == 0x0004))
                    status = true;
            }
            else if (mftNode is SysFolder)
            {
                if (!(((mftNode as SysFolder).Attributes & 0x0004) == 0x0004))
                    status = true;
            }
            return status;
        }

        /// <summary>
        /// Returns an ArrayList with one Clone per parent number, each clone's parent set to that
        /// number. The original node is not in the list. A stop request returns the clones made so
        /// far.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private object CreateMultipleCopiesOfCurrentMFTRecord(List<long> parentRecordNumbersToCurrentMFTRecord, object mftNode)
        {
            System.Collections.ArrayList childMFTRecords = new System.Collections.ArrayList();

            for (int index = 0; index < parentRecordNumbersToCurrentMFTRecord.Count; index++)
            {
                if (_isStopScan)
                {
                    break;
                }
                if (mftNode is SysFile)
                {
                    SysFile parentMFTRecord = mftNode as SysFile;
                    SysFile childMFTRecord = parentMFTRecord.Clone() as SysFile;
                    childMFTRecord.FileID.ParentFolderID.FolderNodeNumber = parentRecordNumbersToCurrentMFTRecord[index];
                    childMFTRecords.Add(childMFTRecord);
                }
                else if (mftNode is SysFolder)
                {
                    SysFolder parentMFTRecord = mftNode as SysFolder;
                    SysFolder childMFTRecord = parentMFTRecord.Clone() as SysFolder;
                    childMFTRecord.ParentFolderID = parentRecordNumbersToCurrentMFTRecord[index];
                    childMFTRecords.Add(childMFTRecord);
                }
            }
            return childMFTRecords;
        }

        /// <summary>
        /// Reads the MFT cluster number (Int64 at 0x30), multiplies it by BytesPerCluster and adds
        /// the partition offset to set MFTStartOffset. It then reads the record at index 3 and
        /// takes the label from it. With cluster 786,432 and 4096-byte clusters, the MFT starts
        /// 3,221,225,472 bytes into the partition. A boot sector shorter than 0x39 bytes gives an
        /// empty label.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetNTFSPartitionLabel(byte[] dataBuffer, ref PartitionInfo currentPartitionInfo)
        {
            bool status = false;
            string label = string.Empty;

            int index = 0;
            index += 0x30;

            if ((index + 0x08) < dataBuffer.Length)
            {
                long mftRecordStartOffset = BitConverter.ToInt64(dataBuffer, index) * currentPartitionInfo.BytesPerCluster;
                MFTStartOffset = mftRecordStartOffset + currentPartitionInfo.Offset;
                // Record 3 is the volume record in NTFS, three record sizes past the MFT start.
                // The status of the read is not checked.
                mftRecordStartOffset = (mftRecordStartOffset + currentPartitionInfo.Offset + (3 * Common.MFTRecordSize));
                status = _storageReaderInstance.GetDataBufferFromDiskOffset(mftRecordStartOffset, out dataBuffer, Common.MFTRecordSize);

                return GetPartitionLabelFromMFTRecord(dataBuffer);
            }
            else
            {
                return label;
            }
        }

        /// <summary>
        /// Walks the attributes from the offset at 0x14, stopping at type 0 or type 0x60. For a
        /// resident 0x60 attribute, the label is UTF-16 text whose byte length is read at +0x10 and
        /// whose offset is read at +0x14, both measured from the attribute start. An empty label
        /// becomes DefaultPartitionLabel, and a non-resident attribute leaves the label empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetPartitionLabelFromMFTRecord(byte[] mftFileEntry)
        {
            string partitionLabel = string.Empty;

            int index = 0x14;
            UInt32 lengthOfCurrentAttribute = 0;

            index = BitConverter.ToUInt16(mftFileEntry, index);
            UInt32 attributeHeaderType = BitConverter.ToUInt32(mftFileEntry, index);
            index += 0x04;
            // The increment reads the length at index, backs up 4 bytes to the attribute start,
            // adds the length, then reads the next type and steps past it. The body therefore
            // always sees index 4 bytes into the attribute.
            for (; ((index) < mftFileEntry.Length); lengthOfCurrentAttribute = BitConverter.ToUInt32(mftFileEntry, index), index = index - 0x04, index += (int)lengthOfCurrentAttribute, attributeHeaderType = BitConverter.ToUInt32(mftFileEntry, index), index += 0x04)
            {
                if (_isStopScan)
                {
                    break;
                }
                if (0x00 == attributeHeaderType)  //End of Attribute List
                    break;

                if (0x60 == attributeHeaderType)   // Volume LAbel Data
                {
                    lengthOfCurrentAttribute = BitConverter.ToUInt32(mftFileEntry, index);
                    index += 0x04;

                    if (0x00 == mftFileEntry[index])    // Non-Resident( FALSE )
                    {
                        int currentPositionOfIndex = index - 0x08;
                        index += 0x08;
                        uint lengthOfVolumeData = BitConverter.ToUInt32(mftFileEntry, index);
                        index += 0x04;
                        uint attributeOffset = BitConverter.ToUInt32(mftFileEntry, index);
                        index += 0x04;

                        partitionLabel = Encoding.Unicode.GetString(mftFileEntry, currentPositionOfIndex + (int)attributeOffset, (int)lengthOfVolumeData);

                        if (string.IsNullOrEmpty(partitionLabel))
                            partitionLabel = Common.DefaultPartitionLabel;
                    }

                    index += (int)lengthOfCurrentAttribute;
                    break;
                }
            }
            return partitionLabel;
        }

        /// <summary>
        /// Handles a resident $FILE_NAME only, where byte 8 of the attribute is zero. The parent
        /// number is the low 32 bits read at attribute +0x18 and is returned before any other test,
        /// so GetMFTFile counts it even when this method returns false. The name length in UTF-16
        /// units is at content +0x40, the namespace at +0x41 and the name at +0x42.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadAttributeFileName(int startIndex, ref byte[] dataBuffer, int attributeStartIndex, ref object mftNode, bool isDirectory, out long parentMFTRecordNumber)
        {
            bool status = false;
            parentMFTRecordNumber = -1;
            if (dataBuffer[startIndex] == 0)
            {
                startIndex = attributeStartIndex + 0x14;
                UInt16 contentOffset = BitConverter.ToUInt16(dataBuffer, startIndex);

                startIndex += 0x04;


                parentMFTRecordNumber = BitConverter.ToUInt32(dataBuffer, startIndex); // Parent dir mft record

                startIndex = attributeStartIndex + contentOffset;
                startIndex += 0x38;

                uint attributes = BitConverter.ToUInt32(dataBuffer, startIndex);
                bool isFolder = ((attributes & 0x10000000) == 0x10000000 ? true : false);

                // When the name's directory bit 0x10000000 disagrees with the record's flag, the
                // node is neither named nor given a parent by this attribute.
                if (isFolder != isDirectory)
                    return false;

                startIndex = attributeStartIndex + contentOffset + 0x40;
                int nameLength = dataBuffer[startIndex];

                startIndex += 0x02;

                // Namespace 2 fills ShortName and any other namespace fills Name, so a later
                // attribute of the same kind overwrites an earlier one.
                bool isDosName = false;
                if (dataBuffer[attributeStartIndex + contentOffset + 0x41] == 0x02)
                    isDosName = true;
                else
                    isDosName = false;

                string strFileName = Encoding.Unicode.GetString(dataBuffer, startIndex, nameLength * 2);

                // An empty name becomes NoName1, NoName2 and so on, counted across scans.
                if (string.IsNullOrEmpty(strFileName))
                    strFileName = NoName + (++_noNameFileNameIter).ToString();


                if (isDirectory)
                {
                    (mftNode as SysFolder).ParentFolderID = parentMFTRecordNumber;
                    if (isDosName)
                        (mftNode as SysFolder).ShortName = strFileName;
                    else
                        (mftNode as SysFolder).Name = strFileName;
                }
                else if (!isDirectory)
                {
                    (mftNode as SysFile).FileID.ParentFolderID.FolderNodeNumber = parentMFTRecordNumber;
                    if (isDosName)
                        (mftNode as SysFile).ShortName = strFileName;
                    else
                        (mftNode as SysFile).Name = strFileName;
                }
                status = true;
            }

            return status;
        }

        /// <summary>
        /// For a resident attribute, reads creation time at +0x18, modification at +0x20, skips the
        /// 8 bytes at +0x28, then reads access at +0x30 and the 32-bit attribute flags at +0x38. A
        /// non-resident attribute returns false and sets nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadAttributeStandardInformation(int startIndex, ref byte[] dataBuffer, int attributeStartIndex, ref object mftNode, bool isDirectory)
        {
            bool status = false;
            int integerFileAttributes = 128;

            if (dataBuffer[startIndex] == 0)
            {
                startIndex = attributeStartIndex + 0x18;

                long creationTime = BitConverter.ToInt64(dataBuffer, startIndex);
                startIndex += 0x08;
                long modificationTime = BitConverter.ToInt64(dataBuffer, startIndex);
                startIndex += 0x08;
                startIndex += 0x08;
                long accessTime = BitConverter.ToInt64(dataBuffer, startIndex);
                startIndex += 0x08;
                integerFileAttributes = BitConverter.ToInt32(dataBuffer, startIndex);

                // FromFileTime converts to local time and throws for values outside its range.
                // GetMFTFile catches that, and the node keeps what was filled so far.
                DateTime created = DateTime.FromFileTime(creationTime);
                DateTime modified = DateTime.FromFileTime(modificationTime);
                DateTime lastAccess = DateTime.FromFileTime(accessTime);
                if (!isDirectory)
                {
                    (mftNode as SysFile).Modified = modified;
                    (mftNode as SysFile).LastAccess = lastAccess;
                    (mftNode as SysFile).Created = created;
                    (mftNode as SysFile).Attributes = integerFileAttributes;
                }
                else if (isDirectory)
                {
                    (mftNode as SysFolder).Modified = modified;
                    (mftNode as SysFolder).LastAccess = lastAccess;
                    (mftNode as SysFolder).Created = created;
                    (mftNode as SysFolder).Attributes = integerFileAttributes;
                }

                status = true;
            }

            return status;
        }

        /// <summary>
        /// Uses only the data attribute whose 1-based position equals
        /// ConsiderNTFSDataAttributeIndex; other data attributes return true and change nothing.
        /// For a non-resident file it reads allocated size at +0x28 and real size at +0x30 and
        /// decodes the runs from the run offset at +0x20 to the attribute end. It then slices them
        /// and stores the list in VMReaderStream. Folders get nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadAttributeData(long currentMFTRecordDiskOffset, int attributeOffsetInRecord, int startIndex, ref byte[] dataBuffer, int attributeStartIndex, bool isDirectory, ref object mftNode, int dataAttributeCounter,int mftRecordStartIndex)
        {
            bool status = true;

            bool isDataAttributeResident = false;
            // startIndex here points 8 bytes into the attribute, where zero means resident
            // content.
            if (dataBuffer[startIndex] == 0)
                isDataAttributeResident = true;
            else
                isDataAttributeResident = false;

            short attributeId = BitConverter.ToInt16(dataBuffer, attributeStartIndex + 0x0E);

            // The check comes after the resident flag is read but before any field is stored.
            if (dataAttributeCounter != ConfigurationSettings.ConsiderNTFSDataAttributeIndex)
                return true;

            if (!isDataAttributeResident && !isDirectory)
            {
                startIndex = attributeStartIndex + 0x28;
                long allocatedSize = BitConverter.ToInt64(dataBuffer, startIndex);
                startIndex += 0x08;
                long currentFileSize = BitConverter.ToInt64(dataBuffer, startIndex);
                startIndex += 0x08;

                ulong initializedSize = BitConverter.ToUInt64(dataBuffer, startIndex);


                startIndex = attributeStartIndex + 0x04;
                int attributeLength = BitConverter.ToInt16(dataBuffer, startIndex);

                startIndex = attributeStartIndex + 0x20;
                Int16 dataRunsOffSet = BitConverter.ToInt16(dataBuffer, startIndex);
                int dataRunStartIndex = attributeStartIndex + dataRunsOffSet;


                List<DataRunAttribute> dataRuns = null;
                if (ReadDataRun(dataBuffer, attributeStartIndex + attributeLength, dataRunStartIndex, out dataRuns))
                {
                    if (null != dataRuns && dataRuns.Count > 0)
                    {
                        if (!isDirectory)
                        {
                            // Runs are cut to the real size and to the chunk limit before their
                            // starts are recorded, so every slice start becomes a skipped offset
                            // in the formatted sweep.
                            DoDataRunSlices(currentFileSize, ref dataRuns);

                            if (null != dataRuns && dataRuns.Count > 0)
                            {
                                foreach (var o in dataRuns)
                                {
                                    // Offsets are recorded only for files, since the whole branch
                                    // excludes folders.
                                    if (null == m_FileDataStartOffsets)
                                        m_FileDataStartOffsets = new HashSet<long>();
                                    if (!m_FileDataStartOffsets.Contains(o.VCNOffset))
                                        m_FileDataStartOffsets.Add(o.VCNOffset);
                                }
                            }
                            (mftNode as SysFile).VMReaderStream = dataRuns;
                        }
                    }
                }

                (mftNode as SysFile).IsDataResident = isDataAttributeResident;
                (mftNode as SysFile).ActualSize = currentFileSize;
                (mftNode as SysFile).SizeOnDisk = allocatedSize;
            }
            else
            {
                // For a resident file, ActualSize is the content length at +0x10, and SizeOnDisk
                // is one record size. ReaderStream is the record's absolute position: the disk
                // offset passed in plus the record's index in the buffer. VMReaderStream is the
                // attribute's offset in the record plus 0x18, which assumes the content starts
                // 0x18 bytes into the attribute.
                if (!isDirectory)
                {
                    (mftNode as SysFile).IsDataResident = isDataAttributeResident;
                    (mftNode as SysFile).ActualSize = (long)BitConverter.ToUInt32(dataBuffer, attributeStartIndex + 0x10);
                    (mftNode as SysFile).SizeOnDisk = Common.MFTRecordSize;
                    (mftNode as SysFile).ReaderStream = currentMFTRecordDiskOffset + mftRecordStartIndex;
                    (mftNode as SysFile).VMReaderStream = attributeOffsetInRecord + 0x18;
                }

            }
            return status;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadAttributeListData(long currentMFTRecordDiskOffset, int currentMFTRecord, int startIndex, ref byte[] dataBuffer, int attributeStartIndex, bool isDirectory, ref object mftNode, int dataAttributeCounter)
        {
            bool status = false;
            int index1 = startIndex;
            if (dataBuffer[index1] == 0)
            {
                index1 += 0x08;
                UInt32 attributeListLength = BitConverter.ToUInt32(dataBuffer, index1);
                index1 += 0x04;
                UInt16 dataRunsOffSet = BitConverter.ToUInt16(dataBuffer, index1);
                index1 += 0x02;
                index1 += 0x02;

                startIndex = attributeStartIndex + dataRunsOffSet;

                uint end = ((uint)index1 + attributeListLength);
                while (index1 < end)
                {
                    if (_isStopScan)
                    {
                        break;
                    }                    
                     startIndex = index1;
                    uint hexaTypeId = BitConverter.ToUInt32(dataBuffer, startIndex);
                    startIndex += 0x04;
                    short lengthOfEntry = BitConverter.ToInt16(dataBuffer, startIndex);
                    startIndex += 0x02;
                    if (hexaTypeId == 0x30)   // File Name
                    {
                        startIndex += 0x02;
                        startIndex += 0x08;
                        int mftRecordNumber = BitConverter.ToInt32(dataBuffer, startIndex);
                    }
                    index1 += lengthOfEntry;
                }
            }
            return status;
        }

        /// <summary>
        /// Accepts the sixteen multiples of 0x10 from 0x10 to 0x100. GetMFTFile ends its attribute
        /// walk at any other value, such as 0xFFFFFFFF.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsValidAttributeIdentifier(uint attributeIdentifier)
        {
            bool status = false;

            switch (attributeIdentifier)
            {
                case 0x10:
                case 0x20:
                case 0x30:
                case 0x40:
                case 0x50:
                case 0x60:
                case 0x70:
                case 0x80:
                case 0x90:
                case 0xA0:
                case 0xB0:
                case 0xC0:
                case 0xD0:
                case 0xE0:
                case 0xF0:
                case 0x100:
                    status = true;
                    return status;
                default:
                    status = false;
                    return status;
            }
        }

        /// <summary>
        /// Trims the runs so their byte total does not exceed actualSize, then splits any run
        /// longer than DefaultChunkSizeToWrite into chunks of that size. With two runs of 8192
        /// bytes and a size of 10,000, the last run is cut to 10,000 - (16,384 - 8192) = 1808. The
        /// list is replaced through the ref parameter, an empty input becomes null, and the return
        /// value stays false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DoDataRunSlices(long actualSize, ref List<DataRunAttribute> dataRuns)
        {
            bool status = false;
            List<DataRunAttribute> finalValues = null;
            if (null == dataRuns)
                return status;
            long clusterCount = 0;

            // With a single run, the run is cut to the size only when it is longer.
            if (dataRuns.Count == 1)
            {
                if (actualSize < dataRuns[dataRuns.Count - 1].ClusterLength)
                {
                    dataRuns[dataRuns.Count - 1].ClusterLength = actualSize;
                }
            }
            else
            {

                foreach (var item in dataRuns)
                {
                    if (_isStopScan)
                    {
                        break;
                    }

                    clusterCount += item.ClusterLength;
                }

                if (actualSize < clusterCount)
                {
                    dataRuns[dataRuns.Count - 1].ClusterLength = actualSize - (clusterCount - dataRuns[dataRuns.Count - 1].ClusterLength);
                }
            }

            foreach (var item in dataRuns)
            {
                if (_isStopScan)
                {
                    break;
                }

                long relativeStartValue = item.VCNOffset;

                // A run of 10 units with a chunk size of 4 becomes three entries at start, start+4
                // and start+8, with lengths 4, 4 and 2.
                if (item.ClusterLength > ConfigurationSettings.DefaultChunkSizeToWrite)
                {
                    long currentSlicedCount = 0;
                    for (currentSlicedCount = 0; currentSlicedCount < item.ClusterLength; )
                    {
                        if (_isStopScan)
                        {
                            break;
                        }
                        currentSlicedCount += ConfigurationSettings.DefaultChunkSizeToWrite;

                        DataRunAttribute attri = new DataRunAttribute();
                        attri.VCNOffset = relativeStartValue;
                        attri.ClusterLength = ConfigurationSettings.DefaultChunkSizeToWrite;
                        if (null == finalValues)
                            finalValues = new List<DataRunAttribute>();

                        finalValues.Add(attri);
                        relativeStartValue += ConfigurationSettings.DefaultChunkSizeToWrite;
                    }

                    // The loop overshoots to 12, so the last chunk is cut to 10 - (12 - 4) = 2. An
                    // exact multiple needs no cut.
                    if (currentSlicedCount > item.ClusterLength)
                    {
                        if (null != finalValues && finalValues.Count > 0)
                        {
                            finalValues[finalValues.Count - 1].ClusterLength = item.ClusterLength - (currentSlicedCount - ConfigurationSettings.DefaultChunkSizeToWrite);
                        }
                    }
                }
                else
                {
                    if (null == finalValues)
                        finalValues = new List<DataRunAttribute>();

                    finalValues.Add(item);
                }
            }

            // The caller's list is replaced even when nothing was split; shorter runs stay as the
            // same objects.
            dataRuns = finalValues;
            return status;
        }

        /// <summary>
        /// Decodes NTFS run-list bytes from dataRunStartOffsetInMFTFileRecord up to
        /// attributeEndIndex or up to a zero header. Lengths and offsets are little-endian cluster
        /// counts scaled by BytesPerCluster, and the partition offset is added to make VCNOffset
        /// absolute. Runs without an offset field are skipped. Returns true when at least one run
        /// was read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadDataRun(byte[] dataBuffer, int attributeEndIndex, int dataRunStartOffsetInMFTFileRecord, out List<DataRunAttribute> dataRuns)
        {
            bool status = false;
            dataRuns = null;
            DataRunAttribute dataRunAttribute = null;

            byte runHeader = 0;
            byte lengthFieldSize = 0;
            byte offsetFieldSize = 0;

            byte[] eightByteBuffer = null;
            try
            {
                while (dataRunStartOffsetInMFTFileRecord < attributeEndIndex)
                {
                    if (_isStopScan)
                    {
                        break;
                    }

                    dataRunAttribute = new DataRunAttribute();
                    runHeader = dataBuffer[dataRunStartOffsetInMFTFileRecord];
                    dataRunStartOffsetInMFTFileRecord++;

                    if (runHeader == 0x00)
                        break;

                    // The low nibble gives the size of the length field and the high nibble the
                    // size of the offset field, so a header of 0x21 means a 1-byte length followed
                    // by a 2-byte offset.
                    lengthFieldSize = (byte)(runHeader & 0x0F);
                    offsetFieldSize = (byte)((runHeader & 0xF0) >> 4);

                    if (lengthFieldSize > 0)
                    {
                        eightByteBuffer = new byte[8];
                        try
                        {
                            Array.Copy(dataBuffer, dataRunStartOffsetInMFTFileRecord, eightByteBuffer, 0, lengthFieldSize);
                            // The field bytes are copied into a zeroed 8-byte buffer, so the value
                            // is read without sign extension. ClusterLength then holds bytes: 16
                            // clusters of 4096 bytes give 65,536.
                            dataRunAttribute.LogicalClusterLength = BitConverter.ToInt64(eightByteBuffer, 0);
                            dataRunAttribute.ClusterLength = dataRunAttribute.LogicalClusterLength * _currentPartitionInfo.BytesPerCluster;
                        }
                        catch (Exception ex)
                        {
                            LoggerInstance.Error( ex.Message);
                            LoggerInstance.Error(ex.StackTrace);
                        }

                    }

                    dataRunStartOffsetInMFTFileRecord += lengthFieldSize;

                    if (offsetFieldSize > 0)
                    {
                        eightByteBuffer = new byte[8];
                        try
                        {
                            // The offset field is read the same way, so the bytes 00 F0 read as
                            // 0xF000. Its sign is decided from the top byte below.
                            Array.Copy(dataBuffer, dataRunStartOffsetInMFTFileRecord, eightByteBuffer, 0, offsetFieldSize);
                            dataRunAttribute.LogicalVCNOffsetInCluster = BitConverter.ToInt64(eightByteBuffer, 0);
                            dataRunAttribute.VCNOffset = dataRunAttribute.LogicalVCNOffsetInCluster * _currentPartitionInfo.BytesPerCluster + _currentPartitionInfo.Offset;

                            // A carved file whose signature offset is the start of this run
                            // belongs to a record's data, so it is dropped from _RawFiles.
                            if (null != _RawFiles && _RawFiles.Count > 0 && _RawFiles.ContainsKey(dataRunAttribute.VCNOffset))
                            {
                                _RawFiles.Remove(dataRunAttribute.VCNOffset);
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerInstance.Error( ex.Message);
                            LoggerInstance.Error( ex.StackTrace);
                        }

                        // The last byte of the field is the most significant one; a value above
                        // 0x7F there marks a negative offset.
                        if (dataBuffer[dataRunStartOffsetInMFTFileRecord + offsetFieldSize - 0x01] > 0x7F)
                        {
                            // Data Run will have previous operation.
                            dataRunAttribute.OffsetRealtiveToPreviousOperation = DataRunAttribute.Operation.TwosComplement;
                            // DoTwosComplement turns the unsigned value into its magnitude, so
                            // 0xF000 becomes 0x1000. That magnitude is subtracted from the
                            // previous run's cluster below.
                            dataRunAttribute.LogicalVCNOffsetInCluster = DoTwosComplement(dataRunAttribute.LogicalVCNOffsetInCluster);
                            dataRunAttribute.VCNOffset = dataRunAttribute.LogicalVCNOffsetInCluster * _currentPartitionInfo.BytesPerCluster + _currentPartitionInfo.Offset;
                        }
                        else
                        {
                            // Data Run will have absolute operation.
                            dataRunAttribute.OffsetRealtiveToPreviousOperation = DataRunAttribute.Operation.Absolute;
                        }

                        if (null != dataRuns && dataRuns.Count > 0)
                        {
                            // Every run after the first is relative to the previous one. With a
                            // partition offset of 1,048,576 and 4096-byte clusters, a first offset
                            // of 16 gives a VCNOffset of 1,114,112, and a following offset of 8
                            // gives cluster 24 and 1,146,880.
                            if (dataRunAttribute.OffsetRealtiveToPreviousOperation == DataRunAttribute.Operation.Absolute)
                            {
                                dataRunAttribute.VCNOffset = dataRunAttribute.VCNOffset + dataRuns[dataRuns.Count - 1].VCNOffset;
                                dataRunAttribute.LogicalVCNOffsetInCluster = dataRunAttribute.LogicalVCNOffsetInCluster + dataRuns[dataRuns.Count - 1].LogicalVCNOffsetInCluster;
                                dataRunAttribute.VCNOffset = dataRunAttribute.LogicalVCNOffsetInCluster * _currentPartitionInfo.BytesPerCluster + _currentPartitionInfo.Offset;
                            }
                            else if (dataRunAttribute.OffsetRealtiveToPreviousOperation == DataRunAttribute.Operation.TwosComplement)
                            {
                                // A negative run lands before the previous one: a magnitude of
                                // 0x1000 after cluster 0x2000 gives cluster 0x1000.
                                dataRunAttribute.VCNOffset = dataRuns[dataRuns.Count - 1].VCNOffset - dataRunAttribute.VCNOffset;
                                dataRunAttribute.LogicalVCNOffsetInCluster = dataRuns[dataRuns.Count - 1].LogicalVCNOffsetInCluster - dataRunAttribute.LogicalVCNOffsetInCluster;
                                dataRunAttribute.VCNOffset = dataRunAttribute.LogicalVCNOffsetInCluster * _currentPartitionInfo.BytesPerCluster + _currentPartitionInfo.Offset;

                                // A result before the start of the disk throws, and the outer
                                // catch makes the method return false.
                                if (dataRunAttribute.VCNOffset < 0)
                                {
                                    throw new NotImplementedException("Unknown Sceneriofound i.e current Data Run negative offset");
                                }
                            }
                        }
                    }

                    dataRunStartOffsetInMFTFileRecord += offsetFieldSize;
                    if (null == dataRuns)
                        dataRuns = new List<DataRunAttribute>();

                    // Runs without an offset field (sparse runs) are not added, so the next
                    // relative offset is taken from the last run that was added.
                    if (offsetFieldSize > 0)
                    {
                        ReadDataRun(ref dataRunAttribute);
                        dataRuns.Add(dataRunAttribute);
                    }
                }
                if (null != dataRuns && dataRuns.Count > 0)
                    status = true;
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex.Message);
                LoggerInstance.Error(ex.StackTrace);
            }

            return status;
        }

        /// <summary>
        /// Appends the run to its own DataRuns list, creating that list when it is null. Returns
        /// true in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadDataRun(ref DataRunAttribute currentDataRunAttribute)
        {
            bool status = false;

            if (null == currentDataRunAttribute.DataRuns)
                currentDataRunAttribute.DataRuns = new List<DataRunAttribute>();
            currentDataRunAttribute.DataRuns.Add(currentDataRunAttribute);
            status = true;

            return status;
        }

        // The input offset need not be in segments of 8 bytes. It can be 1 to 8 bytes.
        //       A  A  B   Offset (given offset) 
        // 1100 0101 10 .. 

        //                 2's Complement with 8 Byte offset 
        //       0  0  -   B (2's complementary compressed value)
        // 11110100 10 .. 
        //
        //           [11][11][0100]   ( i.e. equivalent to the input three byte offset in three nibbles ) 
        //
        [MethodImpl(MethodImplOptions.NoInlining)]
        public long DoTwosComplement(long offset)
        {
            // Counts the zero nibbles at the top of the input, negates the value, then clears that
            // many nibbles from the top of the result. This leaves the magnitude of a value that
            // was read from fewer than 8 bytes. For 0xF000 from a 2-byte field, twelve zero
            // nibbles are counted; the negation 0xFFFFFFFFFFFF1000 loses those twelve nibbles, and
            // 0x1000 is returned.
            byte[] offsetByteArray = null;
            offsetByteArray = BitConverter.GetBytes(offset);

            int indexValue = offsetByteArray.Length - 1;
            int minusValue = 0;
            while (indexValue >= 0)
            {
                if (_isStopScan)
                {
                    break;
                }
                // A byte with a zero high nibble adds one to the count, and two when its low
                // nibble is zero too. Counting stops at the first byte whose high nibble is set.
                if ((offsetByteArray[indexValue] & 0xF0) == 0x00)
                {
                    minusValue++;
                    if ((offsetByteArray[indexValue] & 0x0F) == 0x00)
                        minusValue++;
                }
                else
                    break;

                indexValue--;
            }

            // Negating the unsigned field value fills the upper bytes with ones, and the loop
            // below clears them.
            long twosComplementValueFromOffset = ~(offset) + 1;

            offsetByteArray = BitConverter.GetBytes(twosComplementValueFromOffset);
            indexValue = offsetByteArray.Length - 1;

            for (int index = 0; index < minusValue; index++)
            {
                if (_isStopScan)
                {
                    break;
                }
                // Even steps clear the high nibble of the current byte. Odd steps clear its low
                // nibble too and move one byte down.
                if ((index == 0) || (index % 2 == 0))
                {
                    offsetByteArray[indexValue] = (byte)(offsetByteArray[indexValue] & 0x0F);
                }
                else
                {
                    offsetByteArray[indexValue] = (byte)(offsetByteArray[indexValue] & 0xF0);
                    indexValue--;
                }
            }

            twosComplementValueFromOffset = BitConverter.ToInt64(offsetByteArray, 0);

            return twosComplementValueFromOffset;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Logging(object sysObject)
        {
            bool status = false;

            return status;
        }

        /// <summary>
        /// Appends the label and a backslash to the static path on every call, so the path keeps
        /// growing: two calls with label "Data" give Reports\Data\Data\.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetDestinationReportPath()
        {
            AllCSVReportDirectoryPath = AllCSVReportDirectoryPath + _currentPartitionInfo.PartitionLabel + @"\";
            return AllCSVReportDirectoryPath;
        }

        /// <summary>
        /// True when the directory already exists or was created. A failed creation is logged and
        /// gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateDestinationReportPath(string reportPath)
        {
            bool status = Directory.Exists(reportPath);
            if (!status)
            {
                try
                {
                    DirectoryInfo createDirectory = Directory.CreateDirectory(reportPath);
                    status = createDirectory.Exists;
                }
                catch (Exception ex)
                {
                    LoggerInstance.Error("Failed to create path :" + reportPath);
                    LoggerInstance.Error(ex.StackTrace);
                }
            }
            return status;
        }

        /// <summary>
        /// Opens a writer for each enabled report under FAT16Reader.AllCSVReportDirectoryPath. Each
        /// name is built from the report time stamp and the partition label, such as "&lt;time&gt;
        /// &lt;label&gt; - Scan Report(Files).csv". Returns true only when the failed-items report
        /// is enabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateCSVReports()
        {
            bool status = false;
            if (ConfigurationSettings.IsErrorReportsGenerated)
            {
                // _count is advanced for each failed-items report that is opened.
                _csvWriter[(int)ConfigurationSettings.ReportIndex.ScanFails] = new CSVWriter(FAT16Reader.AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + CurrentPartitionInfo.PartitionLabel.ToString() + " - Scan Report(Failed Items).csv");
                _count++;
                status = true;
            }
            string reportPath = FAT16Reader.AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + CurrentPartitionInfo.PartitionLabel + " - Scan Report(";
            if (ConfigurationSettings.IsCSVReportGeneratedForNTFS)
            {
                _csvWriter[(int)ConfigurationSettings.ReportIndex.Files] = new CSVWriter(reportPath + "Files).csv");
                _csvWriter[(int)ConfigurationSettings.ReportIndex.Folders] = new CSVWriter(reportPath + "Folders).csv");
            }
            if (ConfigurationSettings.IsReportGeneratedForOrphans)
                _csvWriter[(int)ConfigurationSettings.ReportIndex.Orphans] = new CSVWriter(reportPath + "Orphans).csv");
            return status;
        }


        /// <summary>
        /// True when the node's parent number is a key of allFolders. A key that AddFile created
        /// for a file's parent also counts, even though it holds no folder object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsParentAlreadyFoundIn(Dictionary<long, Dictionary<long, object>> allFolders, object child)
        {
            bool status = false;

            if (child is SysFolder)
            {
                SysFolder node = child as SysFolder;

                if ((null != allFolders && allFolders.Count > 0) && allFolders.ContainsKey(node.ParentFolderID))
                    status = true;

            }
            else if (child is SysFile)
            {
                SysFile node = child as SysFile;
                if ((null != allFolders && allFolders.Count > 0) && allFolders.ContainsKey(node.FileID.ParentFolderID.FolderNodeNumber))
                    status = true;
            }
            return status;
        }

        /// <summary>
        /// Checks only the direct parent, not the rest of the chain.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsParentPending(Dictionary<long, SysFolder> pendingFolders, SysFolder child)
        {
            bool status = false;

            if ((null != pendingFolders && pendingFolders.Count > 0) && pendingFolders.ContainsKey(child.ParentFolderID))
                status = true;

            return status;
        }



        /// <summary>
        /// Builds a node's display path by climbing parents through _allFolders[n][n], prefixing
        /// each name, until it reaches the root (5) or a parent that is not registered. Folders
        /// also record each visited number and name in PathSequence, and files also get the path
        /// appended to FilePath. Exceptions are logged, and the path set before the failure is
        /// kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadPath(object mftNode)
        {
            bool status = false;

            try
            {
                if (mftNode is SysFolder)
                {
                    SysFolder folder = mftNode as SysFolder;

                    if (null == folder.PathSequence)
                        folder.PathSequence = new Dictionary<long, string>();

                    // Direct children of the root get a fixed prefix: folder "Users" under 5 on
                    // label "C" gets \C\Partition(NTFS)\Users.
                    if (folder.ParentFolderID == 5)
                    {
                        if (folder.FolderID.FolderNodeNumber == 5)
                        {
                            folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(NTFS)";
                        }
                        else
                        {
                            folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(NTFS)\" + folder.Name;
                        }

                        folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);
                        if (_allFolders.ContainsKey(folder.ParentFolderID))
                        {
                            folder.PathSequence.Add(folder.ParentFolderID, (_allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder).Name);
                        }

                        status = false;
                    }
                    else
                    {
                        status = true;
                        string otherFolderName = "";
                        // The orphan folder is the fallback parent, so it has to exist before any
                        // node other than the root and the orphan folder itself is added.
                        SysFolder otherFolder = _allFolders[-1][-1] as SysFolder;
                        if (_allFolders.ContainsKey(folder.ParentFolderID))
                            otherFolder = _allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder;
                        folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);
                        // Climbing example: for "Docs" (40) under "Users" (30) under 5, one step
                        // gives otherFolderName "\Users". The root then ends the climb with
                        // \C\Partition(NTFS)\Users\Docs.
                        while (status)
                        {
                            if (_isStopScan)
                            {
                                break;
                            }
                            if (otherFolder.FolderID.FolderNodeNumber == 5)
                            {
                                folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(NTFS)" + otherFolderName + @"\" + folder.Name;
                                folder.PathSequence.Add(otherFolder.FolderID.FolderNodeNumber, otherFolder.Name);
                                break;
                            }
                            otherFolderName = @"\" + otherFolder.Name + otherFolderName;
                            folder.PathSequence.Add(otherFolder.FolderID.FolderNodeNumber, otherFolder.Name);


                            if (_allFolders.ContainsKey(otherFolder.ParentFolderID))
                                otherFolder = _allFolders[otherFolder.ParentFolderID][otherFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                // A chain that ends at a parent that is not registered uses that
                                // ancestor's own FolderPath after the label. Names collected
                                // between the ancestor and the node are not included.
                                folder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + otherFolder.FolderPath + @"\" + folder.Name;
                                folder.PathSequence.Add(otherFolder.FolderID.FolderNodeNumber, otherFolder.Name);

                                break;
                            }
                        }
                        status = true;
                    }
                }
                else if (mftNode is SysFile)
                {
                    SysFile file = mftNode as SysFile;

                    // A file's parent is resolved the same way as a folder's, and the climb starts
                    // at the grandparent.
                    SysFolder parentFolder = _allFolders[-1][-1] as SysFolder;
                    if (_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                    {
                        parentFolder = _allFolders[file.FileID.ParentFolderID.FolderNodeNumber][file.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                    }


                    // A file directly under the root, or under a child of the root, gets the fixed
                    // prefix without climbing.
                    if (parentFolder.ParentFolderID == 5)
                    {
                        if (parentFolder.FolderID.FolderNodeNumber == 5)
                        {
                            file.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(NTFS)\" + file.Name;
                        }
                        else
                        {
                            file.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(NTFS)\" + parentFolder.Name + @"\" + file.Name;
                        }
                    }
                    else
                    {
                        status = true;
                        string otherFolderName = "";
                        SysFolder otherFolder = _allFolders[-1][-1] as SysFolder;
                        if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                            otherFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                        while (status)
                        {
                            if (_isStopScan)
                            {
                                break;
                            }
                            if (otherFolder.FolderID.FolderNodeNumber == 5)
                            {
                                file.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(NTFS)" + otherFolderName + @"\" + parentFolder.Name + @"\" + file.Name;
                                break;
                            }
                            otherFolderName = @"\" + otherFolder.Name + otherFolderName;

                            if (_allFolders.ContainsKey(otherFolder.ParentFolderID))
                                otherFolder = _allFolders[otherFolder.ParentFolderID][otherFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                file.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + otherFolder.FolderPath + @"\" + file.Name;
                                break;
                            }
                        }
                        status = true;
                    }

                    if (null == file.FilePath)
                        file.FilePath = new List<string>();

                    // Each call appends a path, so a file passed through ReadPath twice has two
                    // entries in FilePath.
                    file.FilePath.Add(file.FolderPath);
                }
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex.StackTrace);
                LoggerInstance.Error(ex.Message);
            }

            return status;
        }

        /// <summary>
        /// Adds a file to the tree when its parent is the root or a registered number, raises
        /// eFileFoundEvent and writes its Files report row. Otherwise the file waits in
        /// _allPendingFiles, where the first file stored under a number is kept. A file refused for
        /// a repeated path is dropped without an event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseFileFoundEvent(SysFile file)
        {
            bool isAdded = false;
            bool isParentPending = false;
            bool isDuplicate = false;
            if (null != file)
            {
                if (null == _allFiles)
                    _allFiles = new HashSet<long>();
                // Renumbering comes first, so the number tested below is already unused.
                while (_allFiles.Contains(file.FileID.FileNodeNumber))
                {
                    file.FileID.FileNodeNumber = _mftNodeNumber++;
                }
                // The parent test is by number only; a parent number that is a key without a
                // folder object also passes.
                if (((file.FileID.ParentFolderID.FolderNodeNumber == RootFolderNodeNumberInNTFS) || (_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber)))
                    && !_allFiles.Contains(file.FileID.FileNodeNumber))
                {
                    if (!AddFile(file, ref _allFiles))
                        return;

                    isAdded = true;

                    if (null != eFileFoundEvent)
                    {
                        eFileFoundEvent(file);
                        Logging(file);
                    }
                }
                else
                {
                    // Pending files are resolved later by ProcessPendingMFTFileEntries, after the
                    // folders.
                    if (null == _allPendingFiles)
                        _allPendingFiles = new Dictionary<long, SysFile>();

                    isParentPending = true;

                    if (!_allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        _allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }

                    if (_allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        if (null == _allDuplicateFiles)
                            _allDuplicateFiles = new Dictionary<long, SysFile>();

                        _allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);
                        isDuplicate = true;
                    }
                }

                if (ConfigurationSettings.IsCSVReportGeneratedForNTFS)
                {
                    if (isAdded)
                    {
                        _csvWriter[(int)ConfigurationSettings.ReportIndex.Files].AddRow(file);
                    }                    
                }
            }
            return;
        }

        /// <summary>
        /// Follows the same flow for folders. A folder is added at once if it is the root, a child
        /// of the root, or its parent is registered; any other folder waits in _allPendingFolders.
        /// Exceptions are logged, and the folder is then neither added nor made pending.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseFolderFoundEvent(SysFolder folder)
        {
            bool isAdded = false;
            bool isParentPending = false;
            bool isDuplicate = false;
            try
            {
                if (null != folder)
                {
                    if (null == _allFolders)
                        _allFolders = new Dictionary<long, Dictionary<long, object>>();


                    // Renumbering before the test keeps two records with the same number from
                    // overwriting one another in _allFolders.
                    while (_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        folder.FolderID.FolderNodeNumber = _mftNodeNumber++;
                    }

                    if (((folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInNTFS) ||
                        (folder.ParentFolderID == RootFolderNodeNumberInNTFS) ||
                        (_allFolders.ContainsKey(folder.ParentFolderID)))
                        && (!_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber)))
                    {
                        if (!AddFolder(folder, ref _allFolders))
                            return;
                        if (null != eFolderFoundEvent)
                        {
                            eFolderFoundEvent(folder);
                            Logging(folder);
                        }

                        isAdded = true;
                    }
                    else
                    {
                        // Only the first pending folder stored under a number is kept.
                        if (null == _allPendingFolders)
                            _allPendingFolders = new Dictionary<long, SysFolder>();

                        isParentPending = true;

                        if (!_allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                        {
                            _allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                        }
                        else
                            isParentPending = true;

                        if (_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                        {
                            if (null == _allDuplicateFolders)
                                _allDuplicateFolders = new Dictionary<long, SysFolder>();

                            _allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                            isDuplicate = true;
                        }
                    }
                    if (ConfigurationSettings.IsCSVReportGeneratedForNTFS)
                    {
                        if (isAdded)
                        {
                            _csvWriter[(int)ConfigurationSettings.ReportIndex.Folders].AddRow(folder);
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex.Message);
                LoggerInstance.Error(ex.StackTrace);
            }

        }

        /// <summary>
        /// Drops the file, folder, pending and duplicate collections and the registered paths, and
        /// restarts the collision counter at 0xFFFFFFFF. The data-run offsets, the VHD ranges,
        /// _nodeIterator, the name counter and the report writers are kept across scans.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Reset()
        {
            if (null != _allFiles && _allFiles.Count > 0)
                _allFiles.Clear();
            _allFiles = null;
            if (null != _allFolders && _allFolders.Count > 0)
                _allFolders.Clear();
            _allFolders = null;
            if (null != _allPendingFiles && _allPendingFiles.Count > 0)
                _allPendingFiles.Clear();
            _allPendingFiles = null;
            if (null != _allPendingFolders && _allPendingFolders.Count > 0)
                _allPendingFolders.Clear();
            _allPendingFolders = null;
            if (null != _allDuplicateFiles && _allDuplicateFiles.Count > 0)
                _allDuplicateFiles.Clear();
            _allDuplicateFiles = null;
            if (null != _allDuplicateFolders && _allDuplicateFolders.Count > 0)
                _allDuplicateFolders.Clear();
            if (null != RegisteredPath && RegisteredPath.Count > 0)
                RegisteredPath.Clear();
            _allDuplicateFolders = null;
            _count = 0;
            _currentBytesRead = 0;
            _mftNodeNumber = 0xFFFFFFFF;
            m_boolIsRawFilesNodeCreated = false;
        }

        /// <summary>
        /// Sets the flag that every scan loop checks. NormalScan, FormattedScan and
        /// GetFolderObjects clear it again when they start.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopScan()
        {
            _isStopScan = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DeSerialize(string p_filePath)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SysFile[] ReadFileNodes(FileID[] p_objFileIDs)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<SysFile> GetRootDirectoryFiles()
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveFile(object p_objParam)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Serialize(string p_filePath)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetAllFiles()
        {
            throw new NotImplementedException();            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Read(FileID p_objFileID, out byte[] p_btBuffer, long p_lngOffset, int p_intSize)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the pending passes with folders first, so that files can attach to folders resolved
        /// in the same call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessPendingEntries()
        {
            ProcessPendingMFTFolderEntries(null);
            ProcessPendingMFTFileEntries(null);
        }
    }
}
