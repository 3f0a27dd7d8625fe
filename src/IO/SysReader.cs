/*
 * Reads byte ranges from an existing file through one BinaryReader. The constructor only checks
 * the name, Open creates the reader with read sharing, and Read, GetLength and Close then use it;
 * Read throws until Open has run.
 */
using System;
using System.IO;

namespace PrinoVex.IO
{
    public class SysReader:ISysReader, IDisposable
    {
        private string _fileName;
        BinaryReader _binaryReader;

        public SysReader(string fileName)
        {
            _binaryReader = null;
            // An empty name or a missing file throws NotImplementedException here, so construction
            // fails instead of Open.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                throw new NotImplementedException();
            _fileName = fileName;
        }

        public bool Open()
        {
            bool isSuccess = false;
            _binaryReader = new BinaryReader(new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read));            
            if (_binaryReader != null)
                isSuccess = true;
            return isSuccess;
        }

        /// <summary>
        /// Seeks to offset and reads size bytes; when fewer remain, dataBuffer holds only what was
        /// read and the result is false. With length 100, offset 90 and size 20, it returns 10
        /// bytes and false; offset 100 gives an empty buffer and false.
        /// </summary>
        public bool Read(out byte[] dataBuffer, long offset, int size)
        {
            bool isSuccess = false;
            dataBuffer = null;
            if (_binaryReader == null)
                throw new NotSupportedException("File not opend successfully.");
            if (size <= 0)
                throw new NotSupportedException("Invalid size value.");
            if ((offset < 0 || offset > _binaryReader.BaseStream.Length))
                throw new NotSupportedException("Invalid offset value.");

            _binaryReader.BaseStream.Position = offset;
            dataBuffer = new byte[size];
            dataBuffer = _binaryReader.ReadBytes(size);
            if (dataBuffer.Length == size)
                isSuccess = true;
            return isSuccess;
        }

        public bool Close()
        {
            bool isSuccess = false;
            if (_binaryReader != null)
            {
                isSuccess = true;
                _binaryReader.Close();
            }
            return isSuccess;
        }

        public void Dispose()
        {
            Close();
            _fileName = string.Empty;
            _binaryReader = null;

        }

        public string GetFileName()
        {
            return _fileName;
        }

        /// <summary>
        /// -1 means Open has not been called or Dispose has run.
        /// </summary>
        public long GetLength()
        {
            if (_binaryReader != null)
                return _binaryReader.BaseStream.Length;
            else
                return -1;
        }
    }
}
