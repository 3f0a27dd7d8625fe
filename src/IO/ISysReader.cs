/*
 * Disposable byte-source contract: Read takes a long offset and int size and returns data through
 * an out buffer.
 */
using System;

namespace PrinoVex.IO
{
    public interface ISysReader : IDisposable
    {
        bool Open();
        bool Read(out byte[] dataBuffer, long offset, int size);
        bool Close();
        string GetFileName();
        long GetLength();
    }
}
