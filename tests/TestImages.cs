using System;
using System.Collections.Generic;
using System.IO;
using CDT.FileSystemItems;
using CDT.FileSystemReader;
using CDT.Storage;
using PrinoVex.VHDXStorage;
using Xunit;

// The plug-in keeps its store and its read state in singletons, as in the host: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinoVex.VHDXStorage.Tests
{
    /// <summary>What one scan reported.</summary>
    internal class ScanResult
    {
        public readonly List<PartitionInfo> Partitions = new List<PartitionInfo>();
        public readonly List<SysFolder> Folders = new List<SysFolder>();
        public readonly List<SysFile> Files = new List<SysFile>();
    }

    /// <summary>One line of an image's manifest: a partition (Kind is its file system) or an item put in it.</summary>
    internal class ManifestLine
    {
        public int Partition;
        public string Kind;
        public string Path;
        public long Offset;
        public long Size;
        public bool Deleted;
    }

    /// <summary>
    /// The images made by tests/images/make-images.sh, and the host's part run on them.
    /// </summary>
    internal static class TestImages
    {
        public static readonly string Folder = FindFolder();

        private static string FindFolder()
        {
            DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries until a folder holding tests/images/out is found.
            while (directory != null && !Directory.Exists(Path.Combine(directory.FullName, "tests", "images", "out")))
                directory = directory.Parent;
            if (directory == null)
                throw new InvalidOperationException("Run tests/images/make-images.sh first.");
            return Path.Combine(directory.FullName, "tests", "images", "out");
        }

        public static string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        /// <summary>The partitions ("# partition" lines) or the items of an image's manifest.</summary>
        public static List<ManifestLine> Manifest(string image, bool partitions)
        {
            List<ManifestLine> lines = new List<ManifestLine>();
            foreach (string line in File.ReadAllLines(PathOf(Path.GetFileNameWithoutExtension(image) + ".manifest")))
            {
                string[] fields = line.Split('\t');
                // Lines starting with "# partition" describe partitions; other '#' lines are
                // skipped.
                if (partitions && fields[0] == "# partition")
                    lines.Add(new ManifestLine { Partition = int.Parse(fields[1]), Kind = fields[2], Offset = long.Parse(fields[3]), Size = long.Parse(fields[4]), Path = fields[5] });
                else if (!partitions && !line.StartsWith("#"))
                    lines.Add(new ManifestLine { Partition = int.Parse(fields[0]), Kind = fields[1], Path = fields[2].Replace('/', '\\'), Size = long.Parse(fields[3]), Deleted = fields[4] == "1" });
            }
            return lines;
        }

        /// <summary>The number of the partition of an image that holds a file system.</summary>
        public static int PartitionNumber(string image, string fileSystem)
        {
            // Manifest kinds are lower case; if no partition matches, Find returns null and this
            // throws.
            return Manifest(image, true).Find(line => line.Kind == fileSystem.ToLowerInvariant()).Partition;
        }

        /// <summary>A reported path relative to the root of a partition, in lower case; null on another partition.</summary>
        public static string Relative(string folderPath, string image, string fileSystem)
        {
            // For image "a.vhdx" and "NTFS" the prefix is "\\a.vhdx\\Partition(NTFS)\\".
            string prefix = "\\" + image + "\\Partition(" + fileSystem + ")\\";
            return folderPath.StartsWith(prefix) ? folderPath.Substring(prefix.Length).ToLowerInvariant() : null;
        }

        /// <summary>A manifest path as a reader reports it: in lower case, and a deleted FAT entry without its first letter.</summary>
        public static string Reported(ManifestLine item, string fileSystem)
        {
            string path = item.Path.ToLowerInvariant();
            int name = path.LastIndexOf('\\') + 1;
            // The letter after the last backslash becomes '?': a deleted "docs\\abc.txt" on FAT is
            // expected as "docs\\?bc.txt". With no backslash, name is 0 and the first letter is
            // replaced.
            return item.Deleted && fileSystem.StartsWith("FAT") ? path.Substring(0, name) + "?" + path.Substring(name + 1) : path;
        }

        /// <summary>The source of an item of an image's manifest.</summary>
        public static byte[] Source(string image, int partition, string path)
        {
            return File.ReadAllBytes(Path.Combine(Folder, "src", Path.GetFileNameWithoutExtension(image), partition.ToString(), path.Replace('\\', '/')));
        }

        /// <summary>Opens an image through the factory, as the host does.</summary>
        public static IStorageReader Open(string name)
        {
            StorageParams storageParams = new StorageParams();
            storageParams.FileSystemReaderParams.DriveFilePath = PathOf(name);
            return new VHDXReaderFactory().CreateInstance(storageParams);
        }

        public static ScanResult Partitions(IStorageReader reader)
        {
            ScanResult result = new ScanResult();
            PartitionFound onPartition = partition => result.Partitions.Add(partition);
            // Handlers are detached afterwards so a reused reader does not keep adding to an old
            // result.
            reader.ePartitionFound += onPartition;
            reader.RaisePartitionEvents();
            reader.ePartitionFound -= onPartition;
            return result;
        }

        /// <summary>Scans all partitions, lost ones included, and collects what is reported.</summary>
        public static ScanResult Scan(IStorageReader reader, ScanType scanType)
        {
            ScanResult result = new ScanResult();
            FolderFound onFolder = folder => result.Folders.Add(folder);
            FileFound onFile = file => result.Files.Add(file);
            reader.eFolderFound += onFolder;
            reader.eFileFound += onFile;
            FSReaderScanParams scanParams = new FSReaderScanParams();
            scanParams.ScanType = scanType;
            // Lost partitions are scanned too.
            scanParams.isDeletedPartitionScan = true;
            reader.Scan(scanParams);
            reader.eFolderFound -= onFolder;
            reader.eFileFound -= onFile;
            return result;
        }

        /// <summary>Reads a file whole, chunk after chunk, as the host does.</summary>
        public static byte[] Recover(IStorageReader reader, SysFile file)
        {
            MemoryStream output = new MemoryStream();
            while (output.Length < file.ActualSize)
            {
                byte[] buffer;
                // Each request is at most 1 MiB and never past the end: with 2.5 MiB left it asks
                // for 1 MiB, with 0.5 MiB left it asks for 0.5 MiB.
                int read = reader.Read(file.FileID, out buffer, output.Length, (int)Math.Min(1024 * 1024, file.ActualSize - output.Length), file.FolderPath);
                // A zero or negative count, or no buffer, ends the loop, so a short read yields a
                // shorter array instead of looping forever.
                if (read <= 0 || buffer == null)
                    break;
                // Clamped by the count read, the buffer length and what remains, so the output
                // never grows past ActualSize even if a reader returns a longer buffer.
                output.Write(buffer, 0, (int)Math.Min(Math.Min(read, buffer.Length), file.ActualSize - output.Length));
            }
            return output.ToArray();
        }
    }
}
