// The host's part: open an image through the plug-in's factory, list its partitions,
// scan them, and with OUTDIR recover every file found.
// Usage: Example IMAGE.vhdx [normal|formatted] [OUTDIR]
using System;
using System.Collections.Generic;
using System.IO;
using CDT.FileSystemItems;
using CDT.FileSystemReader;
using CDT.Storage;
using PrinoVex.VHDXStorage;

namespace PrinoVex.Example
{
    public static class Program
    {
        private const int ReadChunkSize = 1024 * 1024;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example IMAGE.vhdx [normal|formatted] [OUTDIR]");
                return 2;
            }
            StorageParams storageParams = new StorageParams();
            storageParams.FileSystemReaderParams.DriveFilePath = Path.GetFullPath(args[0]);
            IStorageReader reader;
            try
            {
                reader = new VHDXReaderFactory().CreateInstance(storageParams);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }

            List<SysFolder> folders = new List<SysFolder>();
            // Stays null while the scan runs, so each file found is printed; during recovery it is
            // set to a fresh list, and the eFileFound handler then collects files into it instead
            // of printing them.
            List<SysFile> browsed = null;
            // A partition whose PartitionLabelWMI is "Lost-Partition" is marked " lost" at the end
            // of its line.
            reader.ePartitionFound += partition => Console.WriteLine("partition " + partition.FileSystemType + " offset=" + partition.Offset + " size=" + partition.TotalSpace
                + " label=" + partition.PartitionLabel + (partition.PartitionLabelWMI == "Lost-Partition" ? " lost" : ""));
            reader.eFolderFound += folder =>
            {
                folders.Add(folder);
                Console.WriteLine("folder " + folder.FolderPath);
            };
            reader.eFileFound += file =>
            {
                if (browsed != null)
                    browsed.Add(file);
                else
                    Console.WriteLine("file " + file.FolderPath + " " + file.ActualSize + (file.Deleted ? " deleted" : ""));
            };
            // The handlers are attached first, so the partitions reported here are printed.
            reader.RaisePartitionEvents();

            FSReaderScanParams scanParams = new FSReaderScanParams();
            // Any second argument other than "formatted" gives a normal scan.
            scanParams.ScanType = args.Length > 1 && args[1] == "formatted" ? ScanType.FormattedScan : ScanType.NormalScan;
            scanParams.isDeletedPartitionScan = true;
            scanParams.TmpStoragePath = Path.Combine(Path.GetTempPath(), "vhdx-example");
            // Folders reported by the scan collect in folders, and the files are printed, because
            // browsed is still null.
            reader.Scan(scanParams);

            if (args.Length > 2)
            {
                foreach (SysFolder folder in folders)
                {
                    // A new list for each folder; the loop reads it right after the call, so it
                    // sees only the files that eFileFound delivers before GetFolderFiles returns.
                    browsed = new List<SysFile>();
                    reader.GetFolderFiles(folder.FolderID, folder.FolderPath);
                    foreach (SysFile file in browsed)
                        Recover(reader, file, Path.Combine(args[2], file.FolderPath.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar)));
                }
            }
            return 0;
        }

        private static void Recover(IStorageReader reader, SysFile file, string target)
        {
            // Creates the parent folders, so the nested target path can be created.
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (FileStream output = File.Create(target))
            {
                long done = 0;
                while (done < file.ActualSize)
                {
                    byte[] buffer;
                    // The cast is in range because the value is at most ReadChunkSize; for
                    // example, a 2.5 MiB file is read as 1 MiB, 1 MiB and then 0.5 MiB.
                    int size = (int)Math.Min(ReadChunkSize, file.ActualSize - done);
                    int read = reader.Read(file.FileID, out buffer, done, size, file.FolderPath);
                    // A zero or negative count, or no buffer, ends the copy early, leaving the
                    // output shorter than ActualSize.
                    if (read <= 0 || buffer == null)
                        break;
                    // Writes no more than the reader said it read, no more than the buffer holds,
                    // and nothing past the file's size.
                    int length = (int)Math.Min(Math.Min(read, buffer.Length), file.ActualSize - done);
                    output.Write(buffer, 0, length);
                    done += length;
                }
            }
        }
    }
}
