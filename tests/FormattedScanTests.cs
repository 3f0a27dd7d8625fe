using System;
using System.IO;
using System.Linq;
using CDT.FileSystemItems;
using CDT.FileSystemReader;
using CDT.Storage;
using Xunit;

namespace PrinoVex.VHDXStorage.Tests
{
    public class FormattedScanTests
    {
        /// <summary>The manifest's file lines: partition, path, size, deleted.</summary>
        private static string[][] ManifestFiles(string image)
        {
            return File.ReadAllLines(TestImages.PathOf(Path.ChangeExtension(image, ".manifest")))
                .Select(line => line.Split('\t')).Where(item => item.Length == 5 && item[1] == "f").ToArray();
        }

        /// <summary>Finds the file by partition, name (a deleted FAT entry loses its first letter) and size, and recovers it whole.</summary>
        private static void AssertRecovered(IStorageReader reader, ScanResult result, string partition, string[] item, string source)
        {
            string name = Path.GetFileName(item[2]);
            SysFile file = result.Files.First(found => found.FolderPath.Contains(@"\Partition(" + partition + @")\")
                && string.Equals(found.Name.Substring(1), name.Substring(1), StringComparison.OrdinalIgnoreCase) && found.ActualSize == long.Parse(item[3]));
            Assert.True(item[4] == "0" || file.Deleted, file.FolderPath);
            Assert.Equal(File.ReadAllBytes(source), TestImages.Recover(reader, file));
        }

        [Fact]
        public void EachFileSystemFindsTheOldFilesOfAFormattedVolume()
        {
            IStorageReader reader = TestImages.Open("formatted.vhdx");
            ScanResult result = TestImages.Scan(reader, ScanType.FormattedScan);
            string[] systems = { null, "NTFS", "FAT32", "FAT16", "exFAT" };
            // the root folders are gone with their files; docs and samples lie in other clusters
            foreach (string[] item in ManifestFiles("formatted.vhdx").Where(item => item[2].StartsWith("docs/") || item[2].StartsWith("samples/")))
                AssertRecovered(reader, result, systems[int.Parse(item[0])], item, Path.Combine(TestImages.Folder, "src", "formatted", item[0], item[2]));
            // the lost docs directory becomes DIR0 on FAT32 and FAT16
            foreach (string fat in new[] { "FAT32", "FAT16" })
                Assert.Contains(result.Files, file => file.FolderPath == @"\formatted.vhdx\Partition(" + fat + @")\DIR0\A.TXT");
        }

        [Fact]
        public void AVolumeNotFormattedListsItsFilesAtTheirPaths()
        {
            ScanResult result = TestImages.Scan(TestImages.Open("mbr-dynamic.vhdx"), ScanType.FormattedScan);
            foreach (string partition in new[] { "NTFS", "FAT32", "FAT16", "exFAT" })
                foreach (string path in new[] { @"\docs\a.txt", @"\docs\deep\b.bin" })
                    Assert.Contains(result.Files, file => string.Equals(file.FolderPath, @"\mbr-dynamic.vhdx\Partition(" + partition + ")" + path, StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void CarvedFilesEqualTheSamples()
        {
            IStorageReader reader = TestImages.Open("ntfsonfat.vhdx");
            ScanResult result = TestImages.Scan(reader, ScanType.FormattedScan);
            foreach (string sample in Directory.GetFiles(Path.Combine(TestImages.Folder, "src", "samples")))
            {
                string type = Path.GetExtension(sample).TrimStart('.').ToUpperInvariant().Replace("JPG", "JPEG");
                SysFile carved = Assert.Single(result.Files, file => file.FolderPath.Contains(@"\Raw Files\" + type + @"\"));
                Assert.Equal(File.ReadAllBytes(sample), TestImages.Recover(reader, carved));
            }
        }

        [Fact]
        public void NtfsRemainsOnFatAreScanned()
        {
            // CrossFormatSupported is true in App.config
            IStorageReader reader = TestImages.Open("ntfsonfat.vhdx");
            ScanResult result = TestImages.Scan(reader, ScanType.FormattedScan);
            foreach (string[] item in ManifestFiles("ntfsonfat.vhdx"))
            {
                Assert.Contains(result.Files, file => file.FolderPath == @"\ntfsonfat.vhdx\Partition(NTFS)\" + item[2].Replace('/', '\\'));
                AssertRecovered(reader, result, "NTFS", item, Path.Combine(TestImages.Folder, "src", "ntfsonfat", item[0], item[2]));
            }
        }
    }
}
