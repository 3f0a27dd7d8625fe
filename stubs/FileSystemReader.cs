// Stand-in for the host framework's file-system reader contract (CDT.FileSystemReader).
// The host program is not available; only the members the plug-in uses are here.
using CDT.FileSystemItems;

namespace CDT.FileSystemReader
{
    public enum ScanType { NormalScan, FormattedScan }

    public class FSReaderScanParams
    {
        public ScanType ScanType { get; set; }
        public string TmpStoragePath { get; set; }
        public bool isDeletedPartitionScan { get; set; }
        public PartitionInfo CurrentPartitionInfoToScan { get; set; }
    }

    public class SearchReaderParams
    {
    }

    public delegate void DelFileFound(SysFile file);
    public delegate void DelFolderFound(SysFolder folder);
    public delegate void UpdatePercent(int percent);
    public delegate long DelGetActualOffset(long offset);
    public delegate bool DelGetBuffer(long offset, out byte[] buffer, int size);

    /// <summary>A reader of one partition's file system.</summary>
    public interface IFileSystemReader
    {
        string ReaderID { get; set; }
        object[] GetFolderObjects(FolderID p_objFolderID);
        bool NormalScan(FSReaderScanParams p_objScanParams);
        bool FormattedScan(FSReaderScanParams p_objScanParams);
        void StopScan();
        event DelFileFound eFileFoundEvent;
        event DelFolderFound eFolderFoundEvent;
        event UpdatePercent eUpdatePercent;
    }
}
