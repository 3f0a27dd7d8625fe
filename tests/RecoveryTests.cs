/*
 * Recovers files after normal scans and compares them with the source files. Every manifest file
 * of a partition must be found once, come back byte for byte, and end its data runs at its size.
 * Reading a file twice must give the same bytes, resident NTFS data must come out of both read
 * paths, and a recycled file must keep its original name.
 */
using System.Collections.Generic;
using System.Linq;
using CDT.FileSystemItems;
using CDT.FileSystemReader;
using CDT.Storage;
using Xunit;

namespace PrinoVex.VHDXStorage.Tests
{
    public class RecoveryTests
    {
        [Theory]
        [InlineData("mbr-dynamic.vhdx", "NTFS")]
        [InlineData("mbr-dynamic.vhdx", "FAT32")]
        [InlineData("mbr-dynamic.vhdx", "FAT16")]
        [InlineData("mbr-dynamic.vhdx", "exFAT")]
        [InlineData("mbr-fixed.vhdx", "NTFS")]
        [InlineData("outoforder.vhdx", "FAT32")]
        public void RecoveredFilesEqualTheOriginals(string image, string fileSystem)
        {
            IStorageReader reader = TestImages.Open(image);
            ScanResult result = TestImages.Scan(reader, ScanType.NormalScan);
            int partition = TestImages.PartitionNumber(image, fileSystem);
            var items = TestImages.Manifest(image, false).Where(item => item.Partition == partition && item.Kind == "f" && !item.Path.Contains("$RECYCLE.BIN")).ToList();
            // For FAT32, at least one file must be larger than 1 MiB; for the other file systems
            // this only needs the list to be non-empty.
            Assert.Contains(items, item => item.Size > 1024 * 1024 || fileSystem != "FAT32");
            foreach (ManifestLine item in items)
            {
                // Single also fails if a file is reported twice.
                SysFile file = result.Files.Single(found => TestImages.Relative(found.FolderPath, image, fileSystem) == TestImages.Reported(item, fileSystem));
                Assert.Equal(TestImages.Source(image, partition, item.Path), TestImages.Recover(reader, file));
                // the data runs end where the file ends
                if (file.VMReaderStream is List<DataRunAttribute> runs)
                    Assert.Equal(file.ActualSize, runs.Sum(run => run.ClusterLength));
            }
        }

        [Fact]
        public void AFileReadAgainGivesTheSameBytes()
        {
            IStorageReader reader = TestImages.Open("gpt.vhdx");
            SysFile big = TestImages.Scan(reader, ScanType.NormalScan).Files.Single(file => file.FolderPath.EndsWith("Partition(FAT32)\\BIG.BIN"));
            Assert.Equal(TestImages.Source("gpt.vhdx", 3, "big.bin"), TestImages.Recover(reader, big));
            // A second read of the same file must give the same bytes as the first.
            Assert.Equal(TestImages.Source("gpt.vhdx", 3, "big.bin"), TestImages.Recover(reader, big));
        }

        [Fact]
        public void ResidentDataIsReadByBothReadForms()
        {
            VHDXReader reader = (VHDXReader)TestImages.Open("gpt.vhdx");
            SysFile tiny = TestImages.Scan(reader, ScanType.NormalScan).Files.Single(file => file.FolderPath.EndsWith("Partition(NTFS)\\tiny.txt"));
            byte[] buffer;
            // The four-argument Read of VHDXReader, without a path, must give the source bytes and
            // agree with the recovery path.
            reader.Read(tiny.FileID, out buffer, 0, (int)tiny.ActualSize);
            Assert.Equal(TestImages.Source("gpt.vhdx", 1, "tiny.txt"), buffer);
            Assert.Equal(buffer, TestImages.Recover(reader, tiny));
        }

        [Fact]
        public void RecycledFileGetsItsOriginalNameAndNoIEntry()
        {
            IStorageReader reader = TestImages.Open("mbr-dynamic.vhdx");
            ScanResult result = TestImages.Scan(reader, ScanType.NormalScan);
            foreach (string fileSystem in new[] { "NTFS", "FAT32" })
            {
                string bin = "$recycle.bin\\s-1-5-21-1-1-1-1001\\";
                // Single means only one file lies under the recycle-bin folder.
                SysFile recycled = result.Files.Single(file => (TestImages.Relative(file.FolderPath, "mbr-dynamic.vhdx", fileSystem) ?? "").StartsWith(bin));
                Assert.Equal("report.txt", recycled.Name);
                Assert.Equal(TestImages.Source("mbr-dynamic.vhdx", TestImages.PartitionNumber("mbr-dynamic.vhdx", fileSystem), "$RECYCLE.BIN\\S-1-5-21-1-1-1-1001\\$RABC123.txt"), TestImages.Recover(reader, recycled));
            }
        }
    }
}
