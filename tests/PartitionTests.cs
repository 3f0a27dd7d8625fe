/*
 * Checks that each image's partitions are reported with the manifest's types, offsets, sizes and
 * lost flags. Also checks an NTFS reader on one reported partition, the refusal of a file that is
 * not VHDX, and a FAT16 reader given an offset without a partition.
 */
using System;
using System.IO;
using System.Linq;
using CDT.FileSystemItems;
using Xunit;

namespace PrinoVex.VHDXStorage.Tests
{
    public class PartitionTests
    {
        [Theory]
        [InlineData("mbr-dynamic.vhdx")]
        [InlineData("mbr-fixed.vhdx")]
        [InlineData("gpt.vhdx")]
        [InlineData("lost.vhdx")]
        public void PartitionsComeBackWithTypesOffsetsAndSizes(string image)
        {
            ScanResult result = TestImages.Partitions(TestImages.Open(image));
            var expected = TestImages.Manifest(image, true).Where(line => line.Kind != "extended")
                .Select(line => line.Kind + " " + line.Offset + " " + line.Size + " " + line.Path.StartsWith("lost"));
            // Reduces the enum name to the manifest's kind; for example, msDataFAT16B gives
            // "fat16b" and then "fat16", msDataFAT32_LBA gives "fat32", and msDataexFAT gives
            // "exfat".
            var found = result.Partitions.Select(partition => partition.FileSystemType.ToString().ToLowerInvariant().Replace("msdata", "").Replace("_lba", "").TrimEnd('b')
                + " " + partition.Offset + " " + partition.TotalSpace + " " + (partition.PartitionLabelWMI == "Lost-Partition"));
            Assert.Equal(expected.OrderBy(line => line), found.OrderBy(line => line));
        }

        [Fact]
        public void NtfsReaderReportsWhatItRead()
        {
            VHDXReader reader = (VHDXReader)TestImages.Open("mbr-dynamic.vhdx");
            PartitionInfo partition = TestImages.Partitions(reader).Partitions.First(found => found.FileSystemType == FileSystemType.msDataNTFS);
            NTFSReader ntfs = new NTFSReader(reader, partition, null);
            Assert.True(ntfs.GetPartitionInformation(ref partition));
            Assert.True(ntfs.GetPartitionInformation(ref partition, null));
            // a stray offset is taken only where a file record lies
            object node;
            // The MFT start holds a file record, so it is taken and named $MFT.
            Assert.True(ntfs.ProcessStrayFiles(ntfs.MFTStartOffset, out node));
            Assert.Equal("$MFT", ((SysFile)node).Name);
            // The partition's first byte is not a file record, so it is refused.
            Assert.False(ntfs.ProcessStrayFiles(partition.Offset, out node));
        }

        [Fact]
        public void FileThatIsNotAVhdxIsRefused()
        {
            Assert.Throws<PossiblyCorruptFileException>(() => TestImages.Open("notvhdx.vhdx"));
            // and the refused file is not left open
            using (new FileStream(TestImages.PathOf("notvhdx.vhdx"), FileMode.Open, FileAccess.Read, FileShare.None)) { }
            // nor is a file that cannot be opened
            Assert.ThrowsAny<Exception>(() => TestImages.Open("missing.vhdx"));
            Assert.ThrowsAny<Exception>(() => new PrinoVex.IO.SysReader(TestImages.PathOf("missing.vhdx")));
        }

        [Fact]
        public void AnOffsetGivenToAFat16ReaderWithoutPartitionIsKept()
        {
            FAT16Reader reader = new FAT16Reader((VHDXReader)TestImages.Open("lost.vhdx"), null, null);
            reader.PartitionOffset = 36700160;
            Assert.Equal(36700160, reader.PartitionOffset);
        }
    }
}
