/*
 * Plain data holder pairing a folder node number with the folder's older and changed system names
 * and paths.
 */
namespace PrinoVex.VHDXStorage
{
    public class RecycledBinChangedFolderClass
    {
        public long FolderNodeNumber { get; set;}
        public string OlderSysFolderName { get; set; }
        public string OlderSysFolderPath { get; set; }
        public string ChangedSysFolderName { get; set; }
        public string ChangedSysFolderPath { get; set; }
    }
}
