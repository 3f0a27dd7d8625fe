// Stand-in for the host framework's storage contract (CDT.Storage).
// The host program is not available; only the members the plug-in uses are here.
using System.Collections.Generic;
using CDT.FileSystemItems;
using CDT.FileSystemReader;

namespace CDT.Storage
{
    public class FileSystemReaderParams
    {
        public string DriveFilePath { get; set; }
    }

    public class StorageParams
    {
        public FileSystemReaderParams FileSystemReaderParams { get; set; } = new FileSystemReaderParams();
    }

    /// <summary>What the host calls on an opened image.</summary>
    public interface IStorageReader
    {
        void RaisePartitionEvents();
        bool Scan(FSReaderScanParams p_objScanParams);
        void StopScan();
        bool GetFolderFiles(FolderID p_objFolderID, string FolderPath);
        SysFile[] GetFiles(FileID[] p_objFileIDs);
        SysFile[] GetFiles(List<KeyValuePair<FileID, string>> p_listFileIDsPath);
        int Read(FileID p_objFileID, out byte[] p_btBuffer, long p_lngOffset, int p_intSize, string FilePath);
        event FileFound eFileFound;
        event FolderFound eFolderFound;
        event PartitionFound ePartitionFound;
        event UpdateProgress eUpdatePercent;
    }

    /// <summary>Creates a storage reader; the host loads plug-ins through it.</summary>
    public abstract class IStorageFactory
    {
        public abstract IStorageReader CreateInstance(StorageParams p_objStorageParams);
    }
}
