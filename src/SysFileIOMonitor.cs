/*
 * Single shared object that reads a file's non-resident data in pieces and keeps read progress
 * between calls. Instance() creates and initializes the object on first use, and every call to it
 * resets the operation state to None and the byte count to 0. In the None state,
 * GetDataBufferFromNonResidentData collects contiguous runs up to a 128 MiB length limit and reads
 * them through StorageReaderInstance, which must be assigned first. If the file is not finished,
 * the state becomes InProgress, and each later call reads one further run through the reader
 * passed in. All progress lives on the one static instance.
 */
using CDT.FileSystemItems;
using PrinoVex.IO;
using System;
using System.Collections.Generic;

namespace PrinoVex.VHDXStorage
{
    public class SysFileIOMonitor
    {
        #region variables

        private static SysFileIOMonitor _instance;
        private SysFile m_CurrentSysFile;
        private SysFileOperation m_CurrentSysFileOperation;
        /// <summary>
        /// Data length returned so far for the current file; Initialize sets it to -1, while
        /// Instance() sets it to 0.
        /// </summary>
        long m_TotalReadCount;
        VHDXReader storageReaderInstance;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SysFileIOMonitor));

        #endregion

        #region Properties
        public SysFile CurrentSysFile
        {
            get { return m_CurrentSysFile; }
            set { m_CurrentSysFile = value; }
        }

        public SysFileOperation CurrentSysFileOperation
        {
            get { return m_CurrentSysFileOperation; }
            set { m_CurrentSysFileOperation = value; }
        }

        public long TotalReadCount
        {
            get { return m_TotalReadCount; }
            set { m_TotalReadCount = value; }
        }

        public VHDXReader StorageReaderInstance
        {
            get { return storageReaderInstance; }
            set { storageReaderInstance = value; }
        }

        #endregion

        #region Methods
        private SysFileIOMonitor()
        {
        }

        /// <summary>
        /// Calling this in the middle of a read restarts progress, because the state and count are
        /// reset on every call; CurrentSysFile is left unchanged.
        /// </summary>
        public static SysFileIOMonitor Instance()
        {
            if(_instance == null)
            {
                _instance = new SysFileIOMonitor();
                _instance.Initialize();
            }
            _instance.CurrentSysFileOperation = SysFileOperation.None;
            _instance.TotalReadCount = 0;

            return _instance;
        }

        /// <summary>
        /// Always returns true, and leaves TotalReadCount at -1 rather than the 0 that Instance()
        /// sets.
        /// </summary>
        public bool Reset()
        {
            bool isSuccess = true;
            if (_instance != null)
                _instance.Initialize();

            return isSuccess;
        }                
        /// <summary>
        /// Returns false if an exception is logged or no run matches, and adds the number of runs
        /// consumed to NumberOfRunsRead.
        /// </summary>
        public bool GetDataBufferFromNonResidentData(SysReader sysStorageReaderInstance, SysFile currentFile, out byte[] dataBuffer, ref long NumberOfRunsRead)
        {
            bool isSuccess = false;
            dataBuffer = null;
            try
            {
                if (CurrentSysFileOperation == SysFileOperation.None)
                {
                    // First Major logic is to get max 128mb from nonresident data.
                    List<DataRunAttribute> datastream = currentFile.VMReaderStream as List<DataRunAttribute>;

                    //Remove elements from List which are already read...
                    datastream.RemoveRange(0, (int)NumberOfRunsRead);
                    
                    long cnt = 0;
                    // An empty list throws here; the catch below turns that into a false result.
                    var item = datastream[0];

                    // Exact either 128 mb happens or ActualSize happens or NonResident Runs reaches end.
                    long vcnCovered = item.VCNOffset; //First VCN
                    // Runs are summed while each one starts where the previous ended. For example,
                    // runs (offset 0, length 4), (4, 8) and (20, 2) give cnt 12 and stop at offset
                    // 20, adding 2 to NumberOfRunsRead.
                    foreach (var dataRunAttribute in datastream)
                    {
                        // The limit is checked before a run's length is added, so cnt can exceed
                        // 128 MiB by the last run included.
                        if (cnt < (128 * 1024 * 1024))
                        {
                            if (vcnCovered == dataRunAttribute.VCNOffset)
                            {
                                cnt += dataRunAttribute.ClusterLength;
                                vcnCovered = dataRunAttribute.VCNOffset + dataRunAttribute.ClusterLength;
                                NumberOfRunsRead++;
                            }
                            else
                                break;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // The cast returns the same list that RemoveRange trimmed in place, so this is
                    // the first run not yet read.
                    long diskPos = (currentFile.VMReaderStream as List<DataRunAttribute>)[0].VCNOffset;
                    long totalLength = cnt;
                    // The read length is clamped to the file's actual size.
                    if (totalLength > currentFile.ActualSize)
                        totalLength = currentFile.ActualSize;

                    isSuccess = storageReaderInstance.GetDataBufferFromDiskOffset(diskPos, out dataBuffer, (int)totalLength);

                    // If dataBuffer comes back null, the Length access throws, and the exception
                    // is caught and logged.
                    TotalReadCount = 0;


                    TotalReadCount += dataBuffer.Length;
                    //If Total count is reached then comvert read status as completed
                    if (TotalReadCount == currentFile.ActualSize)
                    {
                        // When the whole file fit in this read, the state returns to None;
                        // otherwise InProgress sends the next call to the run-by-run branch.
                        CurrentSysFileOperation = SysFileOperation.None;
                        TotalReadCount = 0;
                    }
                    else
                        CurrentSysFileOperation = SysFileOperation.InProgress;
                }
                else if (CurrentSysFileOperation == SysFileOperation.InProgress)
                {
                    //Second minor logic is to get ramainder of non resident
                    if(TotalReadCount < currentFile.ActualSize)
                    {
                        // Walks cumulative run lengths to find the run after TotalReadCount. For
                        // example, with lengths 4, 8 and 2 and a count of 12, the third run is
                        // read and the count becomes 14.
                        long cnt = 0;
                        bool status = false;
                        foreach (DataRunAttribute dataRunAttribute in currentFile.VMReaderStream as List<DataRunAttribute>)
                        {
                            cnt += dataRunAttribute.ClusterLength;

                            //Logic to mind already read bytes
                            if (cnt == TotalReadCount)
                            {
                                status = true;
                                continue;
                            }
                            else if (status == true)
                            {
                                // The state is decided before the read, based on the total
                                // including this run.
                                if (cnt == currentFile.ActualSize)
                                    CurrentSysFileOperation = SysFileOperation.None;
                                else
                                    CurrentSysFileOperation = SysFileOperation.InProgress;

                                // This branch reads through the parameter, not through
                                // StorageReaderInstance.
                                isSuccess = sysStorageReaderInstance.Read(out dataBuffer, dataRunAttribute.VCNOffset, (int)dataRunAttribute.ClusterLength);
                                TotalReadCount += dataRunAttribute.ClusterLength;

                                return isSuccess;
                            }
                        }
                    }
                    
                    
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged and swallowed, and the method returns whatever isSuccess
                // held at that point.
                Logger.Error(ex);
            }
            return isSuccess;
        }

        private void Initialize()
        {
            CurrentSysFileOperation = SysFileOperation.None;
            CurrentSysFile = null;
            TotalReadCount = -1;
        }
        #endregion

        #region Enum
        /// <summary>
        /// The first branch runs when the state is None, and the continuation branch runs when it
        /// is InProgress.
        /// </summary>
        public enum SysFileOperation
        {
            InProgress = 0,
            Completed,
            Failed,
            None
        }
        #endregion
    }
}
