/*
 * Runs normal scans over test images and checks what the reader reports. The reported folders and
 * files must match the manifest for one partition. Damaged records of deleted NTFS folders must
 * not stop the scan from ending. Browsing a folder and looking up files by id must agree with the
 * scan. FAT modified times must keep their seconds, and a second scan of the same reader must give
 * the folders again but no files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CDT.FileSystemItems;
using CDT.FileSystemReader;
using CDT.Storage;
using Xunit;

namespace PrinoVex.VHDXStorage.Tests
{
    public class NormalScanTests
    {
        [Theory]
        [InlineData("mbr-dynamic.vhdx", "NTFS")]
        [InlineData("mbr-dynamic.vhdx", "FAT16")]
        [InlineData("mbr-dynamic.vhdx", "exFAT")]
        [InlineData("lost.vhdx", "FAT32")]
        [InlineData("lost.vhdx", "FAT16")]
        [InlineData("gpt.vhdx", "exFAT")]
        [InlineData("gpt.vhdx", "FAT32")]
        // lost's FAT32 root fills its one cluster, whose FAT entry is the end mark 0x0FFFFFF8; lost's FAT16 root
        // has all its 512 entries in use; gpt's FAT32 root is at cluster 3; mbr-dynamic's FAT16 has a name with U+04FF
        public void NormalScanReportsEveryFolderAndFileOnce(string image, string fileSystem)
        {
            ScanResult result = TestImages.Scan(TestImages.Open(image), ScanType.NormalScan);
            int partition = TestImages.PartitionNumber(image, fileSystem);
            // Each expected item becomes one string of kind, reported path, size and deleted flag,
            // so one comparison checks all four at once.
            var expected = TestImages.Manifest(image, false).Where(item => item.Partition == partition && !item.Path.Contains("$RECYCLE.BIN"))
                .Select(item => item.Kind + " " + TestImages.Reported(item, fileSystem) + " " + item.Size + " " + item.Deleted);
            // A folder counts as size 0 to match the manifest lines for folders.
            var found = result.Folders.Select(folder => "d " + TestImages.Relative(folder.FolderPath, image, fileSystem) + " 0 " + folder.Deleted)
                .Concat(result.Files.Select(file => "f " + TestImages.Relative(file.FolderPath, image, fileSystem) + " " + file.ActualSize + " " + file.Deleted))
                .Where(item => !item.StartsWith("d  ") && !item.StartsWith("f  ") && !item.Contains("orphan-folder") && !item.Contains("$extend") && !item.Contains("$recycle.bin"));
            // Both sides are sorted ordinally, so the order in which events arrive does not
            // matter; an item reported twice makes the sequences differ, which is how "once" is
            // checked.
            Assert.Equal(expected.OrderBy(item => item, StringComparer.Ordinal), found.OrderBy(item => item, StringComparer.Ordinal));
        }

        [Fact]
        public async Task DamagedRecordsOfDeletedFoldersEndTheScan()
        {
            // gpt's NTFS: loop1 and loop2 name each other as parent, loop2 has an attribute 0 bytes long, loop3's file name is not a folder's
            Task<ScanResult> scan = Task.Run(() => TestImages.Scan(TestImages.Open("gpt.vhdx"), ScanType.NormalScan));
            // If the scan does not end, the one-minute delay wins, and Assert.Same fails rather
            // than leaving the test hanging.
            Assert.Same(scan, await Task.WhenAny(scan, Task.Delay(TimeSpan.FromMinutes(1))));
            // Awaiting the finished task rethrows any exception from the scan.
            ScanResult result = await scan;
            foreach (string name in new[] { "loop1", "loop2" })
                Assert.Contains(result.Folders, folder => folder.Name == name && folder.Deleted && folder.FolderPath.Contains(@"\Orphan-Folder\"));
            Assert.DoesNotContain(result.Folders, folder => folder.Name == "loop3");
        }

        [Fact]
        public void FolderFilesAndFilesByIdComeFromTheStore()
        {
            IStorageReader reader = TestImages.Open("mbr-dynamic.vhdx");
            ScanResult result = TestImages.Scan(reader, ScanType.NormalScan);
            SysFolder docs = result.Folders.Single(folder => folder.FolderPath.EndsWith("Partition(FAT32)\\DOCS"));
            List<SysFile> browsed = new List<SysFile>();
            FileFound onFile = file => browsed.Add(file);
            // The handler is attached only around GetFolderFiles, so browsed holds the files of
            // this browse and none from the scan.
            reader.eFileFound += onFile;
            reader.GetFolderFiles(docs.FolderID, docs.FolderPath);
            reader.eFileFound -= onFile;
            // The deleted entry's first character comes back as '?'.
            Assert.Equal(new[] { "?ONE.TXT 5700 True", "A.TXT 2500 False" }, browsed.Select(file => file.Name + " " + file.ActualSize + " " + file.Deleted).OrderBy(file => file, StringComparer.Ordinal));

            SysFile scanned = result.Files.Single(file => file.FolderPath == docs.FolderPath + "\\A.TXT");
            SysFile byId = reader.GetFiles(new[] { scanned.FileID }).Single();
            // Both GetFiles overloads must match the scanned file in path, size, deleted flag,
            // time and data runs.
            SysFile byIdAndPath = reader.GetFiles(new List<KeyValuePair<FileID, string>> { new KeyValuePair<FileID, string>(scanned.FileID, scanned.FolderPath) }).Single();
            foreach (SysFile file in new[] { byId, byIdAndPath })
            {
                Assert.Equal(scanned.FolderPath + " " + scanned.ActualSize + " " + scanned.Deleted + " " + scanned.Modified, file.FolderPath + " " + file.ActualSize + " " + file.Deleted + " " + file.Modified);
                // The runs are compared as "VCNOffset+ClusterLength" strings, one for each run in
                // order.
                Assert.Equal(((List<DataRunAttribute>)scanned.VMReaderStream).Select(run => run.VCNOffset + "+" + run.ClusterLength), ((List<DataRunAttribute>)file.VMReaderStream).Select(run => run.VCNOffset + "+" + run.ClusterLength));
            }
        }

        [Fact]
        public void FatTimesKeepTheirSeconds()
        {
            // the seconds of a FAT time are kept in two-second units
            ScanResult result = TestImages.Scan(TestImages.Open("mbr-dynamic.vhdx"), ScanType.NormalScan);
            foreach (string fileSystem in new[] { "FAT32", "FAT16" })
                Assert.Equal(new DateTime(2021, 6, 15, 10, 20, 58), result.Files.Single(file => TestImages.Relative(file.FolderPath, "mbr-dynamic.vhdx", fileSystem) == "readme.txt").Modified);
        }

        [Fact]
        public void SecondScanReadsTheFoldersBackFromTheStore()
        {
            IStorageReader reader = TestImages.Open("gpt.vhdx");
            ScanResult first = TestImages.Scan(reader, ScanType.NormalScan);
            ScanResult second = TestImages.Scan(reader, ScanType.NormalScan);
            // The second scan reports no files.
            Assert.Empty(second.Files);
            // The folders must come back in the same order as in the first scan.
            Assert.Equal(first.Folders.Select(folder => folder.FolderPath), second.Folders.Select(folder => folder.FolderPath));
            // folders that hold files are marked so in the store
            Assert.True(second.Folders.Single(folder => folder.FolderPath.EndsWith("Partition(NTFS)\\docs")).ContainItems);
            Assert.False(second.Folders.Single(folder => folder.FolderPath.EndsWith("Partition(NTFS)\\Orphan-Folder")).ContainItems);
        }
    }
}
