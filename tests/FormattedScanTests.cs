using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CDT.FileSystemItems;
using CDT.FileSystemReader;
using CDT.Storage;
using Xunit;

namespace PrinoVex.VHDXStorage.Tests
{
    public class FormattedScanTests
    {
        /// <summary>Finds the file by partition, name (a deleted FAT entry loses its first letter) and size, and recovers it whole.</summary>
        private static void AssertRecovered(IStorageReader reader, ScanResult result, string partition, ManifestLine item, string image)
        {
            // Manifest paths use backslashes; turning them into slashes lets Path.GetFileName
            // split them on any platform.
            string name = Path.GetFileName(item.Path.Replace('\\', '/'));
            SysFile file = result.Files.First(found => found.FolderPath.Contains(@"\Partition(" + partition + @")\")
                && string.Equals(found.Name.Substring(1), name.Substring(1), StringComparison.OrdinalIgnoreCase) && found.ActualSize == item.Size);
            // A deleted manifest item must come back deleted; a live item may be reported either
            // way.
            Assert.True(!item.Deleted || file.Deleted, file.FolderPath);
            Assert.Equal(TestImages.Source(image, item.Partition, item.Path), TestImages.Recover(reader, file));
        }

        [Fact]
        public void EachFileSystemFindsTheOldFilesOfAFormattedVolume()
        {
            IStorageReader reader = TestImages.Open("formatted.vhdx");
            // the disk ends within MP3 frames on the NTFS volume; the scan ends all the same
            Task<ScanResult> scan = Task.Run(() => TestImages.Scan(reader, ScanType.FormattedScan));
            Assert.True(scan.Wait(TimeSpan.FromMinutes(2)), "the formatted scan does not end");
            ScanResult result = scan.Result;
            // Indexed by the manifest's partition number, which starts at 1, so slot 0 holds
            // nothing. Partitions 1 to 3 are the FAT-family volumes used further down.
            string[] systems = { null, "exFAT", "FAT32", "FAT16", "NTFS" };
            // the root folders are gone with their files; docs and samples lie in other clusters
            foreach (ManifestLine item in TestImages.Manifest("formatted.vhdx", false).Where(item => item.Kind == "f" && (item.Path.StartsWith("docs\\") || item.Path.StartsWith("samples\\"))))
                AssertRecovered(reader, result, systems[item.Partition], item, "formatted.vhdx");
            // the lost docs directory becomes DIR0 on FAT32 and FAT16, with its folder deep in it
            foreach (string fat in new[] { "FAT32", "FAT16" })
            {
                foreach (string path in new[] { @"\DIR0\A.TXT", @"\DIR0\DEEP\B.BIN" })
                    Assert.Contains(result.Files, file => file.FolderPath == @"\formatted.vhdx\Partition(" + fat + ")" + path);
                // list's full first cluster is read on through its own FAT entry, which the format cleared, not
                // through cluster 2's, which now chains the new root (FAT32) or new (FAT16)
                string dir = @"\formatted.vhdx\Partition(" + fat + @")\DIR";
                Assert.Contains(result.Files, file => file.FolderPath.StartsWith(dir) && Regex.IsMatch(file.Name, @"^F\d\d\.TXT$"));
                Assert.DoesNotContain(result.Files, file => file.FolderPath.StartsWith(dir) && file.Name.StartsWith("written after"));
            }
            // photo.png was in the roots: it is carved, also past the last whole 32 MiB of a FAT volume
            foreach (int partition in new[] { 1, 2, 3 })
            {
                // Assert.Single also fails if the same PNG is carved twice in one partition.
                SysFile photo = Assert.Single(result.Files, file => file.FolderPath.StartsWith(@"\formatted.vhdx\Partition(" + systems[partition] + @")\Raw Files\PNG\"));
                Assert.Equal(TestImages.Source("formatted.vhdx", partition, "photo.png"), TestImages.Recover(reader, photo));
            }
        }

        [Fact]
        public void ASecondFormattedScanFindsTheSameItems()
        {
            // The cast gives access to ReaderID, which names the store file deleted below.
            VHDXReader reader = (VHDXReader)TestImages.Open("formatted.vhdx");
            ScanResult first = TestImages.Scan(reader, ScanType.FormattedScan);
            // the host drops the store of the scan to scan again
            File.Delete(reader.ReaderID + "_" + ScanType.FormattedScan + "_" + DAL.DataAccessLayerClass.DatabaseFileName);
            ScanResult second = TestImages.Scan(reader, ScanType.FormattedScan);
            foreach (string fileSystem in new[] { "exFAT", "FAT32", "FAT16" })
            {
                // lost directories and carved files are numbered on
                Func<ScanResult, string[]> items = result => result.Files.Select(file => file.FolderPath).Where(path => path.Contains("Partition(" + fileSystem + ")"))
                    .Select(path => Regex.Replace(path, @"\\([A-Z]+)\d+", @"\$1")).OrderBy(path => path, StringComparer.Ordinal).ToArray();
                // Without this check, two scans that carve nothing would compare equal.
                Assert.Contains(items(first), path => path.Contains(@"\Raw Files\"));
                Assert.Equal(items(first), items(second));
            }
        }

        [Fact]
        public void AVolumeNotFormattedListsItsFilesAtTheirPaths()
        {
            ScanResult result = TestImages.Scan(TestImages.Open("mbr-dynamic.vhdx"), ScanType.FormattedScan);
            foreach (string partition in new[] { "NTFS", "FAT32", "FAT16", "exFAT" })
                foreach (string path in new[] { @"\docs\a.txt", @"\docs\deep\b.bin" })
                    Assert.Contains(result.Files, file => string.Equals(file.FolderPath, @"\mbr-dynamic.vhdx\Partition(" + partition + ")" + path, StringComparison.OrdinalIgnoreCase));
            // the exFAT root fills three clusters
            foreach (ManifestLine item in TestImages.Manifest("mbr-dynamic.vhdx", false).Where(item => item.Path.StartsWith("long file name")))
                Assert.Contains(result.Files, file => file.FolderPath == @"\mbr-dynamic.vhdx\Partition(exFAT)\" + item.Path);
            // the sweep finds the root's second cluster as an orphan and reads on into the third through its own FAT entry
            Assert.Contains(result.Files, file => file.FolderPath.StartsWith(@"\mbr-dynamic.vhdx\Partition(exFAT)\Orphan-Folder\long file name 21"));
        }

        [Fact]
        public void CarvedFilesEqualTheSamples()
        {
            IStorageReader reader = TestImages.Open("ntfsonfat.vhdx");
            ScanResult result = TestImages.Scan(reader, ScanType.FormattedScan);
            foreach (string sample in Directory.GetFiles(Path.Combine(TestImages.Folder, "src", "samples")))
            {
                // The extension gives the Raw Files folder name, e.g. "x.png" gives "PNG" and
                // "x.jpg" gives "JPEG".
                string type = Path.GetExtension(sample).TrimStart('.').ToUpperInvariant().Replace("JPG", "JPEG");
                // Only one carve per type is allowed, so the samples folder may hold at most one
                // file of each type.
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
            foreach (ManifestLine item in TestImages.Manifest("ntfsonfat.vhdx", false).Where(item => item.Kind == "f"))
            {
                // Each file must be listed at its exact path and also read back byte for byte.
                Assert.Contains(result.Files, file => file.FolderPath == @"\ntfsonfat.vhdx\Partition(NTFS)\" + item.Path);
                AssertRecovered(reader, result, "NTFS", item, "ntfsonfat.vhdx");
            }
        }
    }
}
