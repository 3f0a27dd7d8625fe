/*
 * Explicit-layout structs for three VHDX records: the file parameters item, the metadata table
 * header and the region table header. Each field is pinned to a fixed byte offset so that a
 * record's bytes line up with its fields.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinoVex.VHDXEngine.Core
{
    /*
     * File parameters metadata item
     */
    [StructLayout(LayoutKind.Explicit)]
    public struct FileParametersStructure
    {
        [FieldOffset(0)]
        public UInt32 BlockSize;

        [FieldOffset(4)]
        public UInt32 LeaveBlocksAllocated;

        [FieldOffset(8)]
        public UInt32 HasParent;

        /// <summary>
        /// The four UInt32 fields sit at offsets 0, 4, 8 and 12, so this item spans 16 bytes.
        /// </summary>
        [FieldOffset(12)]
        public UInt32 Reserved;
    }

    /*
     * Metadata table header
     */
    [StructLayout(LayoutKind.Explicit)]
    public struct MetaDataTableHeader
    {
        [FieldOffset(0)]
        public UInt64 Signature;

        [FieldOffset(8)]
        public UInt16 Reserved;

        [FieldOffset(10)]
        public UInt16 EntryCount;

        [FieldOffset(32)]
        public UInt32[] Reserved2;
    }

    /*
     * Region table header
     */
    [StructLayout(LayoutKind.Explicit)]
    public struct RegionTableHeader
    {
        [FieldOffset(0)]
        public UInt32 Signature;

        [FieldOffset(4)]
        public UInt32 Checksum;

        [FieldOffset(8)]
        public UInt32 EntryCount;

        /// <summary>
        /// Reserved ends at offset 16, so the region table header spans 16 bytes.
        /// </summary>
        [FieldOffset(12)]
        public UInt32 Reserved;
    }
}
