/*
 * Storage factory that builds a VHDXReader from StorageParams and hands it to the storage layer as
 * an IStorageReader.
 */
using CDT.FileSystemItems;
using CDT.Storage;
using log4net;
using System;
using System.Runtime.CompilerServices;
using PrinoVex.IO;
using PrinoVex.VHDXEngine;

namespace PrinoVex.VHDXStorage
{
    public class VHDXReaderFactory : IStorageFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IStorageReader CreateInstance(StorageParams p_objStorageParams)
        {
            try
            {
                // Both catch blocks only rethrow, so any constructor failure, including
                // PossiblyCorruptFileException, reaches the caller unchanged.
                return new VHDXReader(p_objStorageParams);
            }
            catch (PossiblyCorruptFileException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VHDXReaderFactory()
        {
        }
    }
}
