/*
 * Tests how the VHDX reader behaves under App.config settings for recycle-bin names, database mode
 * and CSV reports, and how it behaves when a scan is stopped. Each settings test wraps its body in
 * WithSettings, which writes the given values to the executable's config, runs the body, and then
 * writes the old values back. Scans go through TestImages.Open and TestImages.Scan on
 * mbr-dynamic.vhdx. Browsing adds an eFileFound handler around the GetFolderFiles calls and
 * removes it afterwards, so later scans are not affected.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using CDT.FileSystemItems;
using CDT.FileSystemReader;
using CDT.Storage;
using PrinoVex.VHDXStorage.IO;
using Xunit;

namespace PrinoVex.VHDXStorage.Tests
{
    public class SettingsReportsStopTests
    {
        /// <summary>Runs the test with App.config's settings changed, as a user would edit them.</summary>
        private static void WithSettings(Action test, params string[] keysAndValues)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The arguments are key, value pairs. The copy starts with the new values, and each
            // swap trades them with the config's values. With "IsDataBaseMode", "false" and a
            // stored "true", the first swap stores "false" and keeps "true", and the second swap
            // stores "true" again.
            string[] values = (string[])keysAndValues.Clone();
            Action swap = () =>
            {
                for (int i = 0; i < values.Length; i += 2)
                {
                    // Each key must already exist in appSettings, and an odd number of arguments
                    // fails on the last key.
                    string value = config.AppSettings.Settings[values[i]].Value;
                    config.AppSettings.Settings[values[i]].Value = values[i + 1];
                    values[i + 1] = value;
                }
                config.Save();
                // Without the refresh, readers of ConfigurationManager.AppSettings would keep the
                // cached section and not see the saved values.
                ConfigurationManager.RefreshSection("appSettings");
            };
            swap();
            try
            {
                test();
            }
            finally
            {
                // Runs even when an assertion throws, so later tests see the original settings.
                swap();
            }
        }

        [Fact]
        public void RecycleBinNamesAreLeftWhenTheSettingIsOff()
        {
            WithSettings(() =>
            {
                ScanResult result = TestImages.Scan(TestImages.Open("mbr-dynamic.vhdx"), ScanType.NormalScan);
                // With the setting off, recycle-bin entries keep their $R names, so the name
                // report.txt, which the default-settings test finds, must not appear.
                Assert.Contains(result.Files, file => file.Name.StartsWith("$R", StringComparison.OrdinalIgnoreCase));
                Assert.DoesNotContain(result.Files, file => file.Name == "report.txt");
            }, "IsRecycledBinFileNameShown", "false");
        }

        [Fact]
        public void BlankSettingsTakeTheirDefaults()
        {
            WithSettings(() =>
            {
                IStorageReader reader = TestImages.Open("mbr-dynamic.vhdx");
                ScanResult result = TestImages.Scan(reader, ScanType.NormalScan);
                Assert.Contains(result.Files, file => file.Name == "report.txt");
                // database mode: browsing reads the files back from the store, as new objects
                List<SysFile> browsed = new List<SysFile>();
                FileFound onFile = file => browsed.Add(file);
                reader.eFileFound += onFile;
                foreach (SysFolder folder in result.Folders)
                    reader.GetFolderFiles(folder.FolderID, folder.FolderPath);
                reader.eFileFound -= onFile;
                Assert.NotEmpty(browsed);
                // Uses result.Files.Contains as the predicate, so no browsed file may equal a
                // scanned one.
                Assert.DoesNotContain(browsed, result.Files.Contains);
            }, "IsRecycledBinFileNameShown", "", "IsDataBaseMode", "");
        }

        [Fact]
        public void ReportListsTheScannedFilesAndFolders()
        {
            WithSettings(() =>
            {
                // Clears earlier reports, so only the CSVs of this scan are read.
                if (Directory.Exists("Reports"))
                    Directory.Delete("Reports", true);
                ScanResult result = TestImages.Scan(TestImages.Open("mbr-dynamic.vhdx"), ScanType.NormalScan);
                // Joins every matching CSV, because each scanned partition can write its own
                // report.
                string files = string.Concat(Directory.GetFiles("Reports", "*(Files)*.csv").Select(File.ReadAllText));
                string folders = string.Concat(Directory.GetFiles("Reports", "*(Folders)*.csv").Select(File.ReadAllText));
                Assert.Contains(result.Files, file => file.FolderPath.EndsWith(@"\docs\deep\b.bin"));
                // exFAT has no report setting; recycle-bin entries are renamed after they are reported
                foreach (SysFile file in result.Files.Where(file => !file.FolderPath.Contains("(exFAT)") && !file.FolderPath.Contains("$RECYCLE.BIN")))
                    Assert.Contains(file.Name + "," + file.FolderPath + "," + Environment.NewLine, files);
                foreach (SysFolder folder in result.Folders.Where(folder => !folder.FolderPath.Contains("(exFAT)")))
                    Assert.Contains("," + folder.FolderPath + ",", folders);
            }, "IsCSVReportGeneratedForNTFS", "true", "IsCSVReportGeneratedForFAT32", "true", "IsCSVReportGeneratedForFAT16", "true");
        }

        [Fact]
        public void ReportOfAnExistingBareNameIsVersionedBesideItAndQuotesItsValues()
        {
            // The existing file makes the writer choose the versioned name bare(1).csv.
            File.WriteAllText("bare.csv", "");
            try
            {
                using (CSVWriter writer = new CSVWriter("bare.csv"))
                    writer.AddRow("a,b.txt", @"\docs\a,b.txt", "line one\nline \"two\"");
                // Expects the header line, then each field in double quotes, with inner quotes
                // doubled and the embedded newline kept.
                Assert.Equal("Name , Path , Message" + Environment.NewLine + "\"a,b.txt\",\"\\docs\\a,b.txt\",\"line one\nline \"\"two\"\"\"" + Environment.NewLine,
                    File.ReadAllText("bare(1).csv"));
            }
            finally
            {
                File.Delete("bare.csv");
                File.Delete("bare(1).csv");
            }
        }

        [Fact]
        public void WithoutTheStoreBrowsingGivesTheFilesOfExFatSubfolders()
        {
            WithSettings(() =>
            {
                IStorageReader reader = TestImages.Open("mbr-dynamic.vhdx");
                ScanResult result = TestImages.Scan(reader, ScanType.NormalScan);
                List<string> browsed = new List<string>();
                FileFound onFile = file => browsed.Add(file.FolderPath);
                reader.eFileFound += onFile;
                // Only exFAT folders are browsed, so the two asserted paths must come from exFAT
                // subfolders.
                foreach (SysFolder folder in result.Folders.Where(folder => folder.FolderPath.Contains("(exFAT)")))
                    reader.GetFolderFiles(folder.FolderID, folder.FolderPath);
                reader.eFileFound -= onFile;
                Assert.Contains(@"\mbr-dynamic.vhdx\Partition(exFAT)\docs\a.txt", browsed);
                Assert.Contains(@"\mbr-dynamic.vhdx\Partition(exFAT)\docs\deep\b.bin", browsed);
            }, "IsDataBaseMode", "false");
        }

        [Fact]
        public void StopScanEndsTheScanAndTheReaderScansAgain()
        {
            IStorageReader reader = TestImages.Open("mbr-dynamic.vhdx");
            int found = 0;
            // Stopping in the first file event means a count of 1 shows that no file is reported
            // after StopScan.
            FileFound onFile = file => { found++; reader.StopScan(); };
            reader.eFileFound += onFile;
            ScanResult stopped = TestImages.Scan(reader, ScanType.NormalScan);
            reader.eFileFound -= onFile;
            Assert.Equal(1, found);
            // a second scan of the reader reads the folders back from its store
            ScanResult again = TestImages.Scan(reader, ScanType.NormalScan);
            Assert.NotEmpty(again.Folders);
            // Assert.Equal compares the two sequences in order, so the rescan must give the same
            // folder paths in the same order.
            Assert.Equal(stopped.Folders.Select(folder => folder.FolderPath), again.Folders.Select(folder => folder.FolderPath));
        }
    }
}
