/*
 * Writes a comma-separated report by appending to a text file, one call per row. The constructor
 * picks a file name that does not yet exist, creates it empty and writes a three-column header.
 * Each AddRow overload then appends a row built from a name, a folder path and an optional
 * message, quoting any value that would break its column. No stream stays open between calls, and
 * after Dispose every write returns false.
 */
using System;
using System.IO;
using CDT.FileSystemItems;

namespace PrinoVex.VHDXStorage.IO
{
    public class CSVWriter : IDisposable
    {
        /// <summary>
        /// Path of the report; null before construction finishes and after Dispose, which the write
        /// methods treat as closed.
        /// </summary>
        private string _file;

        public enum CSVWriterObjectType
        {
            SysFile,
            SysFolder,
            None
        }

        private CSVWriterObjectType _writerObjectType;

        public CSVWriter(string file)
        {
            _file = null;
            _writerObjectType = CSVWriterObjectType.None;

            // Creates Reports in the current working directory, whatever folder the file path
            // points to.
            if (!Directory.Exists("Reports"))
                Directory.CreateDirectory("Reports");

            if (!File.Exists(file))
            {
                using (FileStream fs = File.Create(file))
                {
                }
            }
            else
            {
                if (File.Exists(file))
                {
                    int version = 0;
                    string extension = Path.GetExtension(file);
                    string fileNameOnly = Path.GetFileNameWithoutExtension(file);
                    string path = Path.GetDirectoryName(file);

                    string tempFullPath = string.Empty;
                    // Tries name(1), name(2) and so on until one is free; with report.csv and
                    // report(1).csv present, the report goes to report(2).csv.
                    do
                    {
                        version++;
                        tempFullPath = Path.Combine(path, fileNameOnly + "(" + version.ToString() + ")" + extension);
                    } while (File.Exists(tempFullPath));
                    file = Path.Combine(path, fileNameOnly + "(" + version.ToString() + ")" + extension);
                }

                using (FileStream fs = File.Create(file))
                {
                }
            }

            _file = file;
            // The header carries its own line break because this overload appends the text as
            // given.
            AddRow("Name , Path , Message" + Environment.NewLine);
        }

        /// <summary>
        /// Unlike AddRow(string), appends a line break after the text; empty text writes nothing
        /// and returns false.
        /// </summary>
        public bool AddReportHeader(string RowData)
        {
            bool result = false;

            if ((!string.IsNullOrEmpty(RowData)) &&
                (!string.IsNullOrEmpty(_file)))

            {
                File.AppendAllText(_file, RowData + Environment.NewLine);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Appends the text exactly, with no quoting and no line break, so the caller must supply
        /// both.
        /// </summary>
        public bool AddRow(string rowData)
        {
            bool isDataSaved = false;

            if ((!string.IsNullOrEmpty(rowData)) &&
                (!string.IsNullOrEmpty(_file)))

            {
                File.AppendAllText(_file, rowData);
                isDataSaved = true;
            }

            return isDataSaved;
        }

        /// <summary>
        /// Writes name and folder path followed by a trailing comma, leaving the Message column
        /// empty.
        /// </summary>
        public bool AddRow(SysFile file)
        {
            bool isDataSaved = false;

            if ((file != null) &&
                (!string.IsNullOrEmpty(_file)))

            {
                File.AppendAllText(_file, QuoteValue(file.Name) + "," + QuoteValue(file.FolderPath) + "," + Environment.NewLine);
                isDataSaved = true;
            }

            return isDataSaved;
        }

        public bool AddRow(SysFolder folder)
        {
            bool isDataSaved = false;

            if ((folder != null) &&
                (!string.IsNullOrEmpty(_file)))

            {
                File.AppendAllText(_file, QuoteValue(folder.Name) + "," + QuoteValue(folder.FolderPath) + "," + Environment.NewLine);
                isDataSaved = true;
            }

            return isDataSaved;
        }

        public bool AddRow(SysFolder folder, string Message)
        {
            bool isDataSaved = false;

            if ((folder != null) &&
                (!string.IsNullOrEmpty(_file)))

            {
                File.AppendAllText(_file, QuoteValue(folder.Name) + "," + QuoteValue(folder.FolderPath) + "," + QuoteValue(Message) + Environment.NewLine);
                isDataSaved = true;
            }

            return isDataSaved;
        }

        public bool AddRow(SysFile file, string Message)
        {
            bool isDataSaved = false;

            if ((file != null) &&
                (!string.IsNullOrEmpty(_file)))

            {
                File.AppendAllText(_file, QuoteValue(file.Name) + "," + QuoteValue(file.FolderPath) + "," + QuoteValue(Message) + Environment.NewLine);
                isDataSaved = true;
            }

            return isDataSaved;
        }

        /// <summary>
        /// The only overload without a null check on its inputs; a null value passes through
        /// QuoteValue unchanged and concatenates as empty text, so the row still has three columns.
        /// </summary>
        public bool AddRow(string Filename, string Path, string Message)
        {
            bool isDataSaved = false;

            if (!string.IsNullOrEmpty(_file))
            {
                File.AppendAllText(_file, QuoteValue(Filename) + "," + QuoteValue(Path) + "," + QuoteValue(Message) + Environment.NewLine);
                isDataSaved = true;
            }
            return isDataSaved;
        }

        /// <summary>
        /// Quotes a value that holds a comma, a quote or a line break, so that it stays in its column.
        /// </summary>
        private static string QuoteValue(string value)
        {
            // Doubles each quote inside and wraps the whole value, so a,"b becomes "a,""b"". Null
            // and values without these characters come back unchanged.
            if (value != null && value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
                value = "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }

        /// <summary>
        /// Each write has already closed the file, so this only clears the path so that later
        /// writes are refused.
        /// </summary>
        public void Dispose()
        {
            _file = null;
        }
    }
}
