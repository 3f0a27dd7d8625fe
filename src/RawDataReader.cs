/*
 * Carves files from raw disk data read through VHDXReader. GenerateFileFromRawData passes a disk
 * offset and file type ID to a format reader that finds where the file ends, then records the file
 * on a SysFile as one data run. An end comes from scanning clusters for a trailer signature, from
 * a size field in the header, or from walking MP3 frames. Office 2007 archives are also unpacked
 * in a temporary folder to pick the document type, and Office 97-2003 files are named from their
 * summary properties. Static stop and sweep flags, a file counter and a set of recovered start
 * offsets are shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CDT.FileSystemItems;
using log4net;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace PrinoVex.VHDXStorage
{
    /// <summary>
    /// Raw data reader class
    /// </summary>
    class RawDataReader
    {
        #region "DataMembers"
        /// <summary>
        /// holds count for number of raw files generated
        /// </summary>
        static Int64 m_longRawFilesCount;
        /// <summary>
        /// holds flag for stopping the carving process intermediately
        /// </summary>
        internal static volatile bool m_boolIsStopScan;
        /// <summary>
        /// holds flag indicating first sweep of scan process is over
        /// </summary>
        internal static volatile bool m_IsFirstSweepThroughVolumeComplete;

        /// <summary>
        /// holds already processed file addresses
        /// </summary>
        internal static HashSet<Int64> m_ProcessedDiskOffsets = new HashSet<Int64>();

        /// <summary>
        /// Most methods here catch their own exceptions and log them through this logger, so
        /// failures reach callers as a false result or a default out value rather than as an
        /// exception.
        /// </summary>
        private static readonly ILog ErrorLogger = LogManager.GetLogger(typeof(RawDataReader));

        #endregion "DataMembers"

        /// <summary>
        /// Function which checks if a folder is already created for a extension in which recovered files should be added
        /// True:Folder already exists
        /// False:Folder not exists
        /// </summary>
        /// <param name="p_intFileTypeID"></param>
        /// <param name="p_AllFolders"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckIfFolderForExtensionIsCreated(int p_intFileTypeID, ref Dictionary<Int64, Dictionary<Int64, object>> p_AllFolders)
        {
            // Starts false, so a missing key and a failed lookup give the same answer.
            bool f_boolFlag = false;
            try
            {
                // InverseID negates the type ID and the result widens to the Int64 key: type ID 5
                // is looked up as key -5, and a positive key 5 in the map would not count.
                Int64 f_longFolderID = InverseID(p_intFileTypeID);
                f_boolFlag = p_AllFolders.ContainsKey(f_longFolderID);
            }
            catch (Exception f_eException)
            {
                // A null folder map throws on the lookup and ends here as a logged false.
                ErrorLogger.Error(f_eException);
            }
            return f_boolFlag;
        }

        /// <summary>
        /// Function to convert positive ID to negative and vice-versa
        /// </summary>
        /// <param name="p_intFileTypeID"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Int32 InverseID(Int32 p_intFileTypeID)
        {
            // x - 2x equals -x, so the sign flips both ways: 7 gives -7, -7 gives 7, and zero
            // stays zero.
            try
            {
                return p_intFileTypeID - (p_intFileTypeID * 2);
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
                return -1;
            }
        }

        /// <summary>
        /// main function which starts processing the diff filetypes and generates the files
        /// </summary>
        /// <param name="p_sysStorageReaderInstance"></param>
        /// <param name="p_longClusterSize"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_objFileFromRaw"></param>
        /// <param name="p_intFileTypeID"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GenerateFileFromRawData(VHDXReader p_sysStorageReaderInstance, Int64 p_longClusterSize, Int64 p_longOffset, out SysFile p_objFileFromRaw, ref Int32 p_intFileTypeID, ref HashSet<Int64> p_hashAllProcessedDiskOffsets)
        {
            // Handles one candidate start offset. It returns false before reading anything when
            // the sweep flag is set or the offset already produced a file. Otherwise it dispatches
            // on the type ID and, on success, names the file and records the offset.
            bool isSuccess = false;
            // -1 means no end was found; the MP3 branch relies on it to tell a run of frames from
            // an immediate failure.
            Int64 p_RawDataEndOffset = -1;
            p_objFileFromRaw = null;
            string strExtension = string.Empty;
            // Because the stop flag is cleared at the start of every call, a stop request only
            // reaches the readers while a call is running; a request made between calls is
            // discarded here.
            m_boolIsStopScan = false;
            // Once the sweep flag is set, every call returns false here with the out file still
            // null.
            if (m_IsFirstSweepThroughVolumeComplete)
                return isSuccess;
            // This set holds only start offsets of files already produced, so a second hit on the
            // same start returns false and leaves the out file null.
            if (m_ProcessedDiskOffsets != null && m_ProcessedDiskOffsets.Count > 0)
                if (m_ProcessedDiskOffsets.Contains(p_longOffset))
                    return isSuccess;
            // The SysFile is created before the try block, so once past the guards the caller
            // always gets a non-null object, even when carving fails.
            p_objFileFromRaw = new SysFile();
            try
            {
                // The type ID is passed by reference because the Office branches may replace the
                // generic Office ID with DOC, XLS, PPT, DOCX, XLSX or PPTX, and the name built
                // below uses the replaced ID.
                switch (p_intFileTypeID)
                {
                    case (int)FileTypeIDEnum.FileType.MP3:
                        // ReadMP3File keeps parsing frames until one fails, so a run of valid
                        // frames normally comes back as false, with the end offset moved off -1.
                        isSuccess = ReadMP3File(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_intFileTypeID, out p_RawDataEndOffset, ref p_hashAllProcessedDiskOffsets);
                        if (!isSuccess && p_RawDataEndOffset != -1)
                        {
                            // The MP3 end value starts at -1 and gains each frame length, so
                            // adding 1 gives the summed length. Frames of 417 and 418 bytes leave
                            // -1 + 835 = 834, which is passed on as 835.
                            isSuccess = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, p_RawDataEndOffset + 1, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                        }
                        break;
                    case (int)FileTypeIDEnum.FileType.OFFICE972003:
                        // The Office 97-2003 reader sets a name from the author property; when it
                        // reports success, that name is rebuilt below from the updated type ID.
                        isSuccess = ConstructRawOfficeFiles(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, out p_RawDataEndOffset, ref p_intFileTypeID, p_objFileFromRaw, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.OFFICE2007_15:
                        isSuccess = ConstructRawOOXMLFiles(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, ref p_intFileTypeID, out p_RawDataEndOffset, p_objFileFromRaw, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.AVI:
                    case (int)FileTypeIDEnum.FileType.WAV:
                        // AVI and WAV share one reader because both take their total length from
                        // the same header size field.
                        isSuccess = ReadRIFFBasedFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.BMP:
                        isSuccess = ReadBMPFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    default:
                        // Every other type ID is carved by scanning forward cluster by cluster for
                        // its trailer signature. The absolute end offset found there becomes a run
                        // starting at p_longOffset.
                        isSuccess = ValidateFileBounds(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_intFileTypeID, out p_RawDataEndOffset, ref p_hashAllProcessedDiskOffsets);
                        if (isSuccess)
                            isSuccess = ConvertRawDataClusterToDataRuns(p_objFileFromRaw, p_longOffset, p_RawDataEndOffset, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                        break;
                }
                if (isSuccess)
                {
                    // The enum name serves as both name prefix and extension. For BMP with the
                    // counter at 7, the file becomes BMP7.bmp and the counter moves to 8.
                    strExtension = ((FileTypeIDEnum.FileType)p_intFileTypeID).ToString();
                    p_objFileFromRaw.Name = strExtension + (m_longRawFilesCount++) + "." + strExtension.ToLower();
                    // All three timestamps are set to the recovery date at local midnight rather
                    // than to any time stored on disk.
                    p_objFileFromRaw.Modified = p_objFileFromRaw.Created = p_objFileFromRaw.LastAccess = DateTime.Today;
                    // The start is recorded only after success, so an offset that failed can be
                    // tried again, for example with another type ID.
                    m_ProcessedDiskOffsets.Add(p_longOffset);
                }
            }
            catch (Exception f_eException)
            {
                // Exceptions from any reader land here, including those from
                // ConstructRawOfficeFiles, which has no handler of its own. The method then
                // returns whatever isSuccess held when the exception was thrown.
                ErrorLogger.Error(f_eException);
            }
            return isSuccess;
        }

        /// <summary>
        /// DOCX construction function
        /// </summary>
        /// <param name="p_sysStorageReaderInstance"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_longClusterSize"></param>
        /// <param name="p_intFileTypeID"></param>
        /// <param name="p_RawDataEndOffset"></param>
        /// <param name="p_objRawFile"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConstructRawOOXMLFiles(VHDXReader p_sysStorageReaderInstance, Int64 p_longOffset, Int64 p_longClusterSize, ref Int32 p_intFileTypeID, out Int64 p_RawDataEndOffset, SysFile p_objRawFile, ref HashSet<Int64> p_hashAllProcessedDiskOffsets)
        {
            // The archive is first bounded by the trailer scan, then written out, unpacked and
            // inspected only to choose between DOCX, XLSX and PPTX. The data run still points at
            // the disk bytes, not at the temporary copy.
            p_RawDataEndOffset = -1;
            bool p_boolIsSuccess = false;
            try
            {
                p_boolIsSuccess = ValidateFileBounds(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_intFileTypeID, out p_RawDataEndOffset, ref p_hashAllProcessedDiskOffsets);
                if (p_boolIsSuccess)
                {
                    // The save, extract, parse and empty steps share one fixed archive path and
                    // one extract folder, so this sequence must complete before the next archive
                    // is handled.
                    p_boolIsSuccess = SaveOOXmlAsZip(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_RawDataEndOffset);
                    if (p_boolIsSuccess)
                        p_boolIsSuccess = ExtractOOXMLArchive();
                    if (p_boolIsSuccess)
                    {
                        string p_strOOXMLContentTypeDir = GetExtractFolderPath();
                        // When the content types part is missing or matches no identifier, the
                        // type ID keeps its generic Office 2007 value and the run is still built.
                        ParseContentTypeXML(p_strOOXMLContentTypeDir, ref p_intFileTypeID);
                        p_boolIsSuccess = ConvertRawDataClusterToDataRuns(p_objRawFile, p_longOffset, p_RawDataEndOffset, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                    // Cleanup runs whenever the trailer was found, even if writing or extracting
                    // failed, so a partial archive or folder is removed before the next candidate.
                    EmptyTemporaryDirectory();
                }
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return p_boolIsSuccess;
        }

        /// <summary>
        /// function to save ooxml file to temp folder
        /// </summary>
        /// <param name="p_objSysStorageReader"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_longClusteSize"></param>
        /// <param name="p_longEndOffset"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SaveOOXmlAsZip(
           VHDXReader p_objSysStorageReader,
           Int64 p_longOffset,
           Int64 p_longClusteSize,
           Int64 p_longEndOffset
           )
        {
            bool p_boolIsSuccess = false;
            byte[] p_byteDataBuffer = null;
            try
            {
                string p_strTempArchivePath = GetTemporaryArchivePath();
                // The whole span from start to end offset is read into one buffer whose length is
                // cast to int. For example, end 1,056,868 minus start 1,048,576 reads 8,292 bytes.
                p_objSysStorageReader.GetDataBufferFromDiskOffset(p_longOffset, out p_byteDataBuffer, (int)(p_longEndOffset - p_longOffset));
                // WriteAllBytes replaces any earlier archive at this path, so only the most recent
                // candidate exists there.
                File.WriteAllBytes(p_strTempArchivePath, p_byteDataBuffer);
                p_boolIsSuccess = true;
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return p_boolIsSuccess;
        }

        /// <summary>
        /// function to read content type xml and set ooxml file ext
        /// </summary>
        /// <param name="p_strXMLDirectory"></param>
        /// <param name="p_intFileTypeID"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ParseContentTypeXML(string p_strXMLDirectory, ref Int32 p_intFileTypeID)
        {
            bool p_boolIsSuccess = false;
            try
            {
                // The directory passed in is the extract folder, so the content types part is
                // expected at the archive root. When it is absent, the method returns false and
                // the type ID is left unchanged.
                string f_strContentTypeXMLPath = Path.Combine(p_strXMLDirectory, Common.OOXMLContentTypeName);
                if (File.Exists(f_strContentTypeXMLPath))
                {
                    // With DTD processing prohibited and no resolver, carved XML that carries a
                    // DTD makes the load throw and no external resources are fetched. The
                    // exception is logged and the type ID stays as it was.
                    System.Xml.XmlReaderSettings f_objReaderSettings = new System.Xml.XmlReaderSettings();
                    f_objReaderSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                    f_objReaderSettings.XmlResolver = null;
                    System.Xml.Linq.XDocument doc;
                    using (System.Xml.XmlReader f_objReader = System.Xml.XmlReader.Create(f_strContentTypeXMLPath, f_objReaderSettings))
                    {
                        doc = System.Xml.Linq.XDocument.Load(f_objReader);
                    }
                    System.Xml.Linq.XNamespace xmlns = doc.Root.GetDefaultNamespace();
                    // Override elements are matched in the root's default namespace, so the name
                    // is built in {namespace}local form; a bare local name would match nothing in
                    // a namespaced document.
                    System.Xml.Linq.XName overrideElementName = "{" + xmlns.ToString() + "}" + Common.OOXMLOverrideAttributeName;
                    var DescendantNodes = doc.Root.Descendants(overrideElementName);
                    // Casting a missing attribute to string gives null, which the loop below
                    // skips.
                    var partNames = from e in DescendantNodes
                                                    select (string)e.Attribute(Common.OOXMLPartNameAttribute);
                    // The loop does not stop at the first match, so the last part name containing
                    // a known identifier decides the type. Each name is checked for XLSX, then
                    // PPTX, then DOCX.
                    foreach (string partName in partNames)
                    {
                        if (partName != null)
                        {
                            if (partName.Contains(Common.XLSXIdentifierInOOXML))
                                p_intFileTypeID = (int)FileTypeIDEnum.FileType.XLSX;
                            else if (partName.Contains(Common.PPTXIdentifierInOOXML))
                                p_intFileTypeID = (int)FileTypeIDEnum.FileType.PPTX;
                            else if (partName.Contains(Common.DOCXIdentifierInOOXML))
                                p_intFileTypeID = (int)FileTypeIDEnum.FileType.DOCX;
                        }
                    }
                    // True means only that the file was read and parsed; it is also returned when
                    // no part name matched.
                    p_boolIsSuccess = true;
                }
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return p_boolIsSuccess;
        }

        /// <summary>
        /// function to get the temporary archive path to extract docx(path+filename)
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetTemporaryArchivePath()
        {
            // Paths are built from the process's current directory, so changing the working
            // directory during a scan moves where the archive is written and looked for.
            string p_strTemporaryArchivePath = Path.Combine(System.Environment.CurrentDirectory, Common.TempStorageFolderName);
            string p_strTemporaryArchiveName = "Temp.zip";

            // Creating the folder is a side effect here. EmptyTemporaryDirectory also calls this
            // method, so it recreates the folder just before deleting it.
            if (!Directory.Exists(p_strTemporaryArchivePath))
            {
                Directory.CreateDirectory(p_strTemporaryArchivePath);
            }
            // The archive name is fixed, so every call returns the same path.
            return Path.Combine(p_strTemporaryArchivePath, p_strTemporaryArchiveName);
        }

        /// <summary>
        /// function to get the folder path for extracting the archive file in temp folder
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetExtractFolderPath()
        {
            // Unlike GetTemporaryArchivePath, this creates nothing; ZipFile.ExtractToDirectory
            // creates the folder when it extracts.
            string p_strTemporaryArchivePath = Path.Combine(System.Environment.CurrentDirectory, Common.TempStorageFolderName);
            string p_strExtractFolderName = "Temp";
            return Path.Combine(p_strTemporaryArchivePath, p_strExtractFolderName);
        }

        /// <summary>
        /// function to delete the files in the temp folder
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EmptyTemporaryDirectory()
        {
            // Removes the archive and then the whole temporary storage folder recursively, which
            // also removes the extract folder inside it. GetTemporaryArchivePath recreates the
            // folder at the next save.
            string p_strTemporaryArchiveFilePath = GetTemporaryArchivePath();
            string p_strTemporaryDirectoryPath = Path.GetDirectoryName(p_strTemporaryArchiveFilePath);
            try
            {
                if (File.Exists(p_strTemporaryArchiveFilePath))
                    File.Delete(p_strTemporaryArchiveFilePath);
                if (Directory.Exists(p_strTemporaryDirectoryPath))
                    Directory.Delete(p_strTemporaryDirectoryPath, true);
            }
            catch (Exception f_eException)
            {
                // An IO failure here is only logged. Any leftover archive is overwritten and any
                // leftover extract folder deleted by the next archive's save and extract steps.
                ErrorLogger.Error(f_eException);
            }
        }

        /// <summary>
        /// function to unpack ooxml archive (docx)
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ExtractOOXMLArchive()
        {
            // The earlier extract folder is removed first because extraction raises an error when
            // a destination file already exists.
            bool p_boolIsSuccess = false;
            try
            {
                string p_strTemporaryArchiveFilePath = GetTemporaryArchivePath();
                string p_strExtractFolder = GetExtractFolderPath();
                if (Directory.Exists(p_strExtractFolder))
                {
                    Directory.Delete(p_strExtractFolder, true);
                }
                // A carved span that is not a valid zip throws here. Only the message is logged
                // and false is returned, so ConstructRawOOXMLFiles skips parsing and building the
                // run.
                ZipFile.ExtractToDirectory(p_strTemporaryArchiveFilePath, p_strExtractFolder);
                p_boolIsSuccess = true;
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException.Message);
            }
            return p_boolIsSuccess;
        }

        /// <summary>
        /// MP3 construction function
        /// </summary>
        /// <param name="p_sysStorageInstance"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_longClusterSize"></param>
        /// <param name="p_intFileTypeID"></param>
        /// <param name="p_RawDataEndOffset"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadMP3File(VHDXReader p_sysStorageInstance, Int64 p_longOffset, Int64 p_longClusterSize, Int32 p_intFileTypeID, out Int64 p_RawDataEndOffset, ref HashSet<Int64> p_hashAllProcessedDiskOffsets)
        {
            // Walks consecutive MP3 frames from p_longOffset, one cluster buffer at a time.
            // p_intSignatureOffset is the position of the next expected frame header inside the
            // current buffer, and p_RawDataEndOffset accumulates frame lengths starting from -1.
            p_RawDataEndOffset = -1;
            bool p_boolIsSuccess = true;
            byte[] p_byteCurrentClusterData = null;
            bool p_boolReadNextCluster = false;
            int p_intSignatureOffset = 0;
            int p_intOffsetInNextFrame = 0;
            // If this first read fails, the loop below never runs and the method returns false
            // with the end still at -1, which GenerateFileFromRawData treats as no file.
            p_boolIsSuccess = p_sysStorageInstance.GetDataBufferFromDiskOffset(p_longOffset, out p_byteCurrentClusterData, (int)p_longClusterSize);
            if (p_boolIsSuccess)
            {
                // When the cluster begins with these three bytes, the first frame header is looked
                // for 10 bytes in instead of at 0. Those 10 bytes are not added to the accumulated
                // length.
                if (p_byteCurrentClusterData[0] == 0x49 && p_byteCurrentClusterData[1] == 0x44 && p_byteCurrentClusterData[2] == 0x33)
                    p_intSignatureOffset = 10;
            }
            // The loop continues while frames keep validating or a frame spills into the next
            // cluster. It ends when no header is found where one is expected, when a read fails,
            // or when the stop flag is set.
            while (p_boolIsSuccess || p_boolReadNextCluster)
            {
                if (m_boolIsStopScan)
                {
                    break;
                }
                if (p_boolReadNextCluster)
                {
                    // The next cluster is read at the following disk offset, so the frames are
                    // taken as lying on contiguous clusters. Each cluster reached this way is
                    // added to the shared offset set; the first cluster is not.
                    p_longOffset += p_longClusterSize;
                    p_boolIsSuccess = p_sysStorageInstance.GetDataBufferFromDiskOffset(p_longOffset, out p_byteCurrentClusterData, (int)p_longClusterSize);
                    p_boolReadNextCluster = false;
                    if (p_hashAllProcessedDiskOffsets == null)
                        p_hashAllProcessedDiskOffsets = new HashSet<Int64>();
                    if (!p_hashAllProcessedDiskOffsets.Contains(p_longOffset))
                        p_hashAllProcessedDiskOffsets.Add(p_longOffset);
                }
                if (p_boolIsSuccess)
                {
                    // ReadMP3Frames either moves p_intSignatureOffset forward within this buffer
                    // or, for a frame that crosses the boundary, sets it to the carried-over
                    // position and asks for the next cluster.
                    p_boolIsSuccess = ReadMP3Frames(ref p_byteCurrentClusterData, out p_boolReadNextCluster, ref p_intSignatureOffset, ref p_intOffsetInNextFrame, ref p_RawDataEndOffset);
                }
            }
            return p_boolIsSuccess;
        }

        /// <summary>
        /// function to fill mp3 file frames
        /// </summary>
        /// <param name="p_byteDataBuffer"></param>
        /// <param name="p_boolReadNextCluster"></param>
        /// <param name="p_intSignatureOffset"></param>
        /// <param name="p_intOffsetInNextFrame"></param>
        /// <param name="p_longRawDataEndOffset"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadMP3Frames(ref byte[] p_byteDataBuffer, out bool p_boolReadNextCluster, ref Int32 p_intSignatureOffset, ref Int32 p_intOffsetInNextFrame, ref Int64 p_longRawDataEndOffset)
        {
            bool f_boolRetValue = false;
            p_boolReadNextCluster = false;
            try
            {
                // The signature check comes first. If it fails, the method returns false with no
                // cluster request, which ends the caller's loop.
                f_boolRetValue = FileTypeSignatures.IsMP3SignatureFound(ref p_byteDataBuffer, p_intSignatureOffset);
                if (f_boolRetValue)
                {
                    int mp3FrameLength = 0;
                    // The bytes at +1 and +2 are read below, so a position in the last two bytes
                    // of the buffer is rejected. In a 4096-byte buffer, position 4094 is rejected
                    // and 4093 is accepted.
                    if (p_intSignatureOffset >= p_byteDataBuffer.Length - 2)
                        return false;
                    // From the second header byte, bit 3 gives versionBit and bits 1-2 give
                    // layerBits. For 0xFB: 0xFB & 0x0F = 0x0B, versionBit is 1, and (0x0B & 0x06)
                    // >> 1 = 1.
                    byte versionLayerBits = (byte)(p_byteDataBuffer[p_intSignatureOffset + 1] & 0x0F);
                    byte versionBit = (byte)((p_byteDataBuffer[p_intSignatureOffset + 1] & 0x08) >> 3);
                    byte layerBits = (byte)((versionLayerBits & 0x06) >> 1);

                    // From the third header byte, the high nibble is the bitrate row, bits 2-3 the
                    // sample rate row and bit 1 the padding bit. For example, 0x92 gives row 9,
                    // row 0 and padding 1.
                    byte bitrateIndex = (byte)((p_byteDataBuffer[p_intSignatureOffset + 2] & 0xF0) >> 4);
                    byte sampleRateIndex = (byte)((p_byteDataBuffer[p_intSignatureOffset + 2] & 0x0C) >> 2);
                    byte paddingBit = (byte)((p_byteDataBuffer[p_intSignatureOffset + 2] & 0x02) >> 1);

                    // The tables are indexed directly, so an index outside their bounds throws and
                    // is caught below as a failed frame.
                    int bitrateColumn = MP3Encoding.ObtainColumnIndexForBitrates(versionBit, layerBits);
                    int bitratevalue = MP3Encoding.BitrateEncoding[bitrateIndex, bitrateColumn];
                    int sampleratevalue = MP3Encoding.FrequencyEncoding[sampleRateIndex, versionBit];

                    // Frame length is 144 times the bitrate in bits per second, divided by the
                    // sample rate in integer division, plus the padding bit. Table values of 128
                    // and 44100 give 18,432,000 / 44,100 = 417, or 418 with padding. A zero sample
                    // rate throws and is caught below.
                    if (paddingBit == 0)
                    {
                        mp3FrameLength = ((144 * (bitratevalue * 1000)) / sampleratevalue);
                    }
                    else
                    {
                        mp3FrameLength = ((144 * (bitratevalue * 1000)) / sampleratevalue) + paddingBit;
                    }
                    // A frame that reaches or passes the buffer end carries over. In a 4096-byte
                    // buffer, a 417-byte frame at 4000 leaves 96 bytes here, so the next header is
                    // expected at 417 - 96 = 321 in the next cluster. A frame ending exactly at
                    // the end carries over 0.
                    if (p_intSignatureOffset + mp3FrameLength >= p_byteDataBuffer.Length)
                    {
                        p_intOffsetInNextFrame = mp3FrameLength - (p_byteDataBuffer.Length - p_intSignatureOffset);
                        p_intSignatureOffset = p_intOffsetInNextFrame;
                        p_boolReadNextCluster = true;
                    }
                    else
                    {
                        // A frame that fits moves the position to the next header in the same
                        // buffer, and the caller loops without reading more.
                        p_boolReadNextCluster = false;
                        p_intOffsetInNextFrame = 0;
                        p_intSignatureOffset = (p_intSignatureOffset + mp3FrameLength);
                    }
                    // Only frame lengths are added, so the caller receives the total length minus
                    // one rather than an absolute disk offset.
                    p_longRawDataEndOffset += mp3FrameLength;
                    f_boolRetValue = true;
                }
                else
                    f_boolRetValue = false;
            }
            catch (Exception f_eException)
            {
                // A failed table lookup, a division by zero or a read past the buffer lands here
                // and ends the frame walk with no cluster request.
                ErrorLogger.Error(f_eException);
                f_boolRetValue = false;
                p_boolReadNextCluster = false;
                return f_boolRetValue;
            }
            return f_boolRetValue;
        }

        /// <summary>
        ///  function to read avi, wave files
        /// </summary>
        /// <param name="p_sysStorageReaderInstance"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_longClusterSize"></param>
        /// <param name="p_objFileFromRaw"></param>
        /// <param name="p_intFileTypeID"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadRIFFBasedFile(VHDXReader p_sysStorageReaderInstance, Int64 p_longOffset, Int64 p_longClusterSize, SysFile p_objFileFromRaw, Int32 p_intFileTypeID, ref HashSet<Int64> p_hashAllProcessedDiskOffsets)
        {
            // Only the first cluster is read, because the total length comes from the header. The
            // file is then described as one contiguous run of that many bytes from p_longOffset,
            // with no further reads or trailer checks.
            bool isSuccess = false;
            byte[] f_byteDataBuffer = null;
            try
            {
                //read the contents in buffer
                isSuccess = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out f_byteDataBuffer, (Int32)p_longClusterSize);
                if (isSuccess)
                {
                    Int64 p_longFileSizeInBytes = 0;
                    isSuccess = ReadRIFFBasedFileSize(ref f_byteDataBuffer, out p_longFileSizeInBytes);
                    if (isSuccess)
                    {
                        // The typed overload receives a byte length, not an end offset, and uses
                        // it for both the run length and the file sizes. Nothing on this path adds
                        // the covered cluster offsets to the shared set.
                        isSuccess = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, p_longFileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return isSuccess;
        }

        /// <summary>
        /// function to read avi, wave file size
        /// </summary>
        /// <param name="p_byteDataBuffer"></param>
        /// <param name="p_longFileSizeInBytes"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadRIFFBasedFileSize(ref byte[] p_byteDataBuffer, out Int64 p_longFileSizeInBytes)
        {
            bool isSuccess = false;
            p_longFileSizeInBytes = 0;
            try
            {
                Int32 f_intOffset = 0;
                f_intOffset += 4; // to bypass RIFF signature
                // BitConverter reads in the machine's byte order, which matches the little-endian
                // size field on little-endian hosts. A stored value of 36 gives a file length of
                // 44. A buffer shorter than 8 bytes throws and is logged as false.
                p_longFileSizeInBytes = BitConverter.ToInt32(p_byteDataBuffer, f_intOffset);
                p_longFileSizeInBytes = p_longFileSizeInBytes + 8;//size of Actual length in the header+8 is size of file.
                isSuccess = true;
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return isSuccess;

        }

        /// <summary>
        /// function to read bmp file
        /// </summary>
        /// <param name="p_sysStorageReaderInstance"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_longClusterSize"></param>
        /// <param name="p_objFileFromRaw"></param>
        /// <param name="p_intFileTypeID"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadBMPFile(VHDXReader p_sysStorageReaderInstance, Int64 p_longOffset, Int64 p_longClusterSize, SysFile p_objFileFromRaw, Int32 p_intFileTypeID, ref HashSet<Int64> p_hashAllProcessedDiskOffsets)
        {
            // Follows the same pattern as ReadRIFFBasedFile: only the first cluster is read, the
            // length comes from the header, and ReadBMPFileSize limits it before the run is built.
            bool isSuccess = false;
            byte[] f_byteDataBuffer = null;
            try
            {
                //read the contents in buffer
                isSuccess = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out f_byteDataBuffer, (Int32)p_longClusterSize);
                if (isSuccess)
                {
                    Int64 p_longFileSize = 0;
                    isSuccess = ReadBMPFileSize(ref f_byteDataBuffer, out p_longFileSize);
                    if (isSuccess)
                    {
                        isSuccess = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, p_longFileSize, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return isSuccess;
        }

        /// <summary>
        /// function to read bmp file size
        /// </summary>
        /// <param name="p_byteDataBuffer"></param>
        /// <param name="p_longFileSizeInBytes"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadBMPFileSize(ref byte[] p_byteDataBuffer, out Int64 p_longFileSizeInBytes)
        {
            bool isSuccess = false;
            p_longFileSizeInBytes = 0;
            // 20971520 is 20 × 1024 × 1024 bytes; a header size above it, or a negative one,
            // rejects the candidate.
            Int64 f_longMaxFileSizeInBytes = 20971520;// i.e. 20MB
            try
            {
                Int32 f_intOffset = 0;
                f_intOffset += 2;// to bypass BM Signature
                // Reads the 32-bit size after the two signature bytes, so 0x00000436 stored there
                // gives 1078 bytes. A size of 0 passes the check and produces an empty file.
                p_longFileSizeInBytes = BitConverter.ToInt32(p_byteDataBuffer, f_intOffset);
                if (p_longFileSizeInBytes < 0 || p_longFileSizeInBytes > f_longMaxFileSizeInBytes)
                    return isSuccess;
                isSuccess = true;
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return isSuccess;
        }

        /// <summary>
        /// function to handle 97-2003 office apps
        /// </summary>
        /// <param name="p_sysStorageReaderInstance"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_longClusterSize"></param>
        /// <param name="p_longRawDataEnd"></param>
        /// <param name="p_intFileTypeID"></param>
        /// <param name="p_objFileFromRaw"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConstructRawOfficeFiles(VHDXReader p_sysStorageReaderInstance, Int64 p_longOffset, Int64 p_longClusterSize, out Int64 p_longRawDataEnd, ref Int32 p_intFileTypeID, SysFile p_objFileFromRaw, ref HashSet<Int64> p_hashAllProcessedDiskOffsets)
        {
            // There is no exception handler here, so anything thrown propagates to the catch in
            // GenerateFileFromRawData.
            bool f_boolRetValue = false;
            string p_strAuthor = string.Empty, p_strOfficeApp = string.Empty;
            p_longRawDataEnd = -1;
            // The reader reports true once its first cluster read succeeds, whether or not the
            // author or application were found.
            f_boolRetValue = ReadRawOffice97_2003Files(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, out p_longRawDataEnd, out p_strAuthor, out p_strOfficeApp);
            // The application name is matched by substring in the order Word, PowerPoint, Excel.
            // An empty or unrecognised name keeps the incoming type ID, which then supplies the
            // extension.
            if (p_strOfficeApp.Contains("Word"))
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.DOC;
            else if (p_strOfficeApp.Contains("PowerPoint"))
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.PPT;
            else if (p_strOfficeApp.Contains("Excel"))
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.XLS;
            string extension = ((FileTypeIDEnum.FileType)p_intFileTypeID).ToString();
            // The name is the author text, then the counter, then the extension, so an empty
            // author gives just the counter, as in 12.doc. The counter advances here whether or
            // not the read succeeded.
            p_objFileFromRaw.Name = p_strAuthor + (m_longRawFilesCount++) + "." + extension.ToLower();
            return f_boolRetValue;
        }

        /// <summary>
        /// function to read 97-2003 office apps file
        /// </summary>
        /// <param name="p_sysStorageReaderInstance"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_longClusterSize"></param>
        /// <param name="p_longRawDataEndOffset"></param>
        /// <param name="p_strFileAuthor"></param>
        /// <param name="p_strOfficeApp"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ReadRawOffice97_2003Files(VHDXReader p_sysStorageReaderInstance, Int64 p_longOffset, Int64 p_longClusterSize, out Int64 p_longRawDataEndOffset, out string p_strFileAuthor, out string p_strOfficeApp)
        {
            p_longRawDataEndOffset = 0;
            p_strFileAuthor = string.Empty;
            p_strOfficeApp = string.Empty;
            bool f_boolRetValue = false;
            byte[] f_byteDataBuffer = null;
            Int32 p_intOffsetInClusterStream = 0;
            Int64 p_longPropertyStreamLength = 0;
            Int32 p_intPropertyStreamOffset = 0;

            try
            {
                f_boolRetValue = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out f_byteDataBuffer, (Int32)p_longClusterSize);
                if (f_boolRetValue)
                {
                    p_intOffsetInClusterStream = 0x30; //first directory sector number offset.
                    // The +1 skips one 512-byte sector before sector 0, so first directory sector
                    // 3 puts the directory at 4 × 512 = 2048 bytes past the start, whatever the
                    // cluster size.
                    Int32 p_intFirstDirectorySector = BitConverter.ToInt32(f_byteDataBuffer, p_intOffsetInClusterStream);
                    Int64 p_longDirectoryOffset = (p_intFirstDirectorySector + 1) * 512;//512 is sector length
                    p_longDirectoryOffset += p_longOffset;
                    // When no SummaryInformation entry is found, the stream offset and length stay
                    // 0, so the property set is looked up at start + 512 with a length of 0.
                    ParseCompoundFileDirectoryEntry(p_sysStorageReaderInstance, p_longDirectoryOffset, (Int32)p_longClusterSize, out p_intPropertyStreamOffset, out p_longPropertyStreamLength);
                    //parse the property set offset

                    Int64 p_longPropertySetOffset = (p_intPropertyStreamOffset + 1) * 512;
                    // The same +1 rule applies: property sector 10 gives 11 × 512 = 5632 bytes
                    // past the start.
                    p_longPropertySetOffset += p_longOffset;
                    ParsePropertySetStream(p_sysStorageReaderInstance, p_longPropertySetOffset, p_longPropertyStreamLength, out p_strFileAuthor, out p_strOfficeApp);

                    // Success is set once the first cluster was read, regardless of what the
                    // directory and property parses found.
                    f_boolRetValue = true;
                }
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return f_boolRetValue;
        }

        /// <summary>
        /// function to parse the Compound file directory entry with the contents
        /// </summary>
        /// <param name="p_sysStorageReaderInstance"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_intClusterSize"></param>
        /// <param name="p_PropertyStreamOffset"></param>
        /// <param name="p_PropertyStreamLength"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ParseCompoundFileDirectoryEntry(VHDXReader p_sysStorageReaderInstance, Int64 p_longOffset, Int32 p_intClusterSize, out Int32 p_PropertyStreamOffset, out Int64 p_PropertyStreamLength)
        {
            p_PropertyStreamLength = 0;
            p_PropertyStreamOffset = 0;
            bool f_boolRetValue = false;

            byte[] f_byteDataBuffer = null;
            Int32 p_intCompoundFileDirectoryEntryOffset = 0;
            string SummaryInformation = "SummaryInformation";

            try
            {
                // Only one cluster-sized buffer of directory entries is searched, so an entry
                // stored beyond it is not found.
                f_boolRetValue = (p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out f_byteDataBuffer, p_intClusterSize));
                // Entries are 0x80 (128) bytes, and the loop stops before an entry would run past
                // the cluster. A 4096-byte cluster therefore allows 32 entries, at offsets 0
                // through 3968.
                while (!(p_intCompoundFileDirectoryEntryOffset + 0x80 > p_intClusterSize))
                {
                    if (m_boolIsStopScan)
                    {
                        break;
                    }
                    // Entries whose first two bytes are not 0x05 and 0x00 are skipped without
                    // reading their name.
                    if (f_byteDataBuffer[p_intCompoundFileDirectoryEntryOffset] != 0x5 || f_byteDataBuffer[p_intCompoundFileDirectoryEntryOffset + 1] != 0)
                    {
                        p_intCompoundFileDirectoryEntryOffset += 0x80;
                        continue;
                    }
                    //get the file name.
                    string p_strFileName = System.Text.Encoding.ASCII.GetString(f_byteDataBuffer, p_intCompoundFileDirectoryEntryOffset + 0x2, 38).Replace("\0", "").Trim();

                    //Compare the file name with Propertyset stream
                    if (p_strFileName.Equals(SummaryInformation))
                    {
                        // The starting sector is at 0x74 past the entry start and the 8-byte
                        // stream length directly after it; the offset is moved there in two steps.
                        p_intCompoundFileDirectoryEntryOffset += 0x74;

                        //get the starting sector offset  of the PropertySet stream
                        p_PropertyStreamOffset = BitConverter.ToInt32(f_byteDataBuffer, p_intCompoundFileDirectoryEntryOffset);
                        p_intCompoundFileDirectoryEntryOffset += 4;

                        //get the length of the PropertySet stream 
                        p_PropertyStreamLength = BitConverter.ToInt64(f_byteDataBuffer, p_intCompoundFileDirectoryEntryOffset);
                        // The first matching entry wins. The return value reports only whether the
                        // directory cluster was read.
                        break;
                    }
                    p_intCompoundFileDirectoryEntryOffset += 0x80;
                }
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }

            return f_boolRetValue;
        }

        /// <summary>
        /// function to parse the Property set stream offset for author name and office application name.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance"></param>
        /// <param name="p_longPropertySetOffset"></param>
        /// <param name="p_longPropertyStreamLength"></param>
        /// <param name="p_strAuthor"></param>
        /// <param name="p_strOfficeApp"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ParsePropertySetStream(VHDXReader p_sysStorageReaderInstance, Int64 p_longPropertySetOffset, Int64 p_longPropertyStreamLength, out string p_strAuthor, out string p_strOfficeApp)
        {
            bool f_boolRetValue = false;
            p_strAuthor = string.Empty;
            p_strOfficeApp = string.Empty;
            byte[] f_byteDataBuffer = null;
            Int32 p_intBufferOffset = 0;
            try
            {
                // The whole stream is read into one buffer of the given length, cast to int. The
                // offsets below are positions inside that buffer.
                f_boolRetValue = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longPropertySetOffset, out f_byteDataBuffer, (Int32)p_longPropertyStreamLength);
                //p_intBufferOffset is the size of the property set stream header structure. the PropertybaseOffset(32bits data present where all the starting offsets of the items of property set stream is given ). so we add 8 bytes. 
                //ReadPropertyValue will give the actual value of the property item.
                p_intBufferOffset += 0x2c;
                //PropertyBaseOffset
                Int32 p_intPropertyBaseOffset = BitConverter.ToInt32(f_byteDataBuffer, p_intBufferOffset);
                p_intBufferOffset = p_intPropertyBaseOffset;
                //size of Type and OffsetToData fields of the property item
                p_intBufferOffset += 8;
                Int32 p_intPropertyOffset = 0;// before actual value property items will have type value defining the starting bytes of the actual value in every property items
                // The scan stops at the stream length, at the stop flag, or right after the
                // application entry. An author pair listed after the application pair is therefore
                // never read.
                while (p_intBufferOffset < p_longPropertyStreamLength)
                {
                    if (m_boolIsStopScan)
                    {
                        break;
                    }
                    p_intPropertyOffset = 0;
                    // A pair whose 4-byte little-endian ID is 0x12 is read as the application
                    // name, and one with ID 0x04 as the author. The Int32 that follows is the
                    // value offset from the base.
                    if ((f_byteDataBuffer[p_intBufferOffset] == 0x12) && (f_byteDataBuffer[p_intBufferOffset + 1] == 0x00) && (f_byteDataBuffer[p_intBufferOffset + 2] == 0x00) && (f_byteDataBuffer[p_intBufferOffset + 3] == 0x00))
                    {
                        //Office application used, is in Type and OffsetToData field
                        p_intBufferOffset += 4;
                        p_intPropertyOffset = BitConverter.ToInt32(f_byteDataBuffer, p_intBufferOffset);
                        ReadPropertyValue(ref f_byteDataBuffer, p_intPropertyBaseOffset, p_intPropertyOffset, out p_strOfficeApp);
                        p_intBufferOffset += 4;
                        break;
                    }
                    else if ((f_byteDataBuffer[p_intBufferOffset] == 0x04) && (f_byteDataBuffer[p_intBufferOffset + 1] == 0x00) && (f_byteDataBuffer[p_intBufferOffset + 2] == 0x00) && (f_byteDataBuffer[p_intBufferOffset + 3] == 0x00))
                    {
                        // Office author name is present in the Type and OffsetToData fields field.
                        p_intBufferOffset += 4;
                        p_intPropertyOffset = BitConverter.ToInt32(f_byteDataBuffer, p_intBufferOffset);
                        ReadPropertyValue(ref f_byteDataBuffer, p_intPropertyBaseOffset, p_intPropertyOffset, out p_strAuthor);
                        p_intBufferOffset += 4;
                    }
                    // Each pair that matches neither ID is passed over in 8-byte steps.
                    p_intBufferOffset += 8;
                }
                // Success means only that no exception occurred; either string may still be empty.
                f_boolRetValue = true;
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return f_boolRetValue;
        }

        /// <summary>
        /// function to parse the string betweeen non zero values from property items
        /// </summary>
        /// <param name="p_byteDataBuffer"></param>
        /// <param name="p_intPropertyBaseOffset"></param>
        /// <param name="p_intPropertyOffset"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool ReadPropertyValue(ref byte[] p_byteDataBuffer, Int32 p_intPropertyBaseOffset, Int32 p_intPropertyOffset, out string Value)
        {
            Value = string.Empty;
            bool f_boolRetValue = false;

            // The value sits at the base plus the pair's offset, so base 48 and offset 120 read
            // from position 168.
            Int32 p_intActualBufferOffset = (p_intPropertyBaseOffset + p_intPropertyOffset);
            try
            {
                // Only values whose 4-byte little-endian type is 0x1E are decoded; any other type
                // leaves Value empty.
                if ((p_byteDataBuffer[p_intActualBufferOffset] == 0x1E) && (p_byteDataBuffer[p_intActualBufferOffset + 1] == 0x00) && (p_byteDataBuffer[p_intActualBufferOffset + 2] == 0x00) && (p_byteDataBuffer[p_intActualBufferOffset + 3] == 0x00))
                {
                    p_intActualBufferOffset += 4;
                    // The Int32 after the type is the byte count, including any trailing NUL. A
                    // count of 6 reads 6 bytes; NULs are then removed and whitespace trimmed, so
                    // padding does not reach the file name.
                    Int32 p_intCharacterLength = BitConverter.ToInt32(p_byteDataBuffer, p_intActualBufferOffset);
                    p_intActualBufferOffset += 4;
                    Value = System.Text.Encoding.ASCII.GetString(p_byteDataBuffer, (p_intActualBufferOffset), p_intCharacterLength).Replace("\0", "").Trim();
                }
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            // Callers use only the out string. A read past the buffer end is logged and leaves
            // Value empty.
            return f_boolRetValue;
        }

        /// <summary>
        /// function to validate bounds of the files being recovered
        /// </summary>
        /// <param name="p_sysStorageReaderInstance"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_longClusterSize"></param>
        /// <param name="p_intFileTypeID"></param>
        /// <param name="p_RawDataEndOffset"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ValidateFileBounds(VHDXReader p_sysStorageReaderInstance, Int64 p_longOffset, Int64 p_longClusterSize, Int32 p_intFileTypeID, out Int64 p_RawDataEndOffset, ref HashSet<Int64> p_hashAllProcessedDiskOffsets)
        {
            p_RawDataEndOffset = -1;
            bool isBoundsMatched = false;
            byte[] p_byteBuffer = null;
            Int32 trailerOffset = 0;
            // The end offset is computed from this count, so it must be incremented only after a
            // cluster has been checked.
            Int32 p_intNumOfClustersScanned = 0;
            Int64 p_longStartOffset = p_longOffset;
            try
            {
                // Scanning is capped at ConfigurationSettings.MaxSizeForCarving bytes. With a
                // 4096-byte cluster and a cap of 1,048,576, at most 256 clusters are read before
                // giving up.
                while (p_intNumOfClustersScanned * p_longClusterSize < ConfigurationSettings.MaxSizeForCarving)
                {
                    if (m_boolIsStopScan)
                    {
                        break;
                    }
                    // Every cluster offset visited is recorded in the caller's set, including
                    // those from a scan that ends without a trailer.
                    if (p_hashAllProcessedDiskOffsets == null)
                        p_hashAllProcessedDiskOffsets = new HashSet<Int64>();
                    if (!p_hashAllProcessedDiskOffsets.Contains(p_longOffset))
                    {
                        p_hashAllProcessedDiskOffsets.Add(p_longOffset);
                    }
                    // A failed read does not stop the scan: that cluster counts toward the cap and
                    // the next one is tried.
                    isBoundsMatched = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out p_byteBuffer, (Int32)p_longClusterSize);
                    if (isBoundsMatched)
                    {
                        // The trailer check reports through trailerOffset where in this cluster
                        // the trailer was found.
                        isBoundsMatched = FileTypeSignatures.CheckTrailerSignature(p_intFileTypeID, ref p_byteBuffer, out trailerOffset);
                        if (isBoundsMatched)
                        {
                            // The end is measured from the first cluster. A trailer at byte 100 of
                            // the third cluster, with two 4096-byte clusters scanned before it,
                            // from start 1,048,576 gives 1,048,576 + 8,192 + 100 = 1,056,868.
                            p_RawDataEndOffset = p_longStartOffset + ((p_intNumOfClustersScanned * p_longClusterSize) + trailerOffset);
                            break;
                        }
                    }
                    p_intNumOfClustersScanned++;
                    p_longOffset += p_longClusterSize;
                }
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            // Always false when the cap is reached or the stop flag ends the scan, because a true
            // result leaves the loop at once; p_RawDataEndOffset then stays -1.
            return isBoundsMatched;
        }

        /// <summary>
        /// function to convert raw file contents to data runs for generating raw file
        /// </summary>
        /// <param name="p_objFileFromRaw"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_longRawDataEnd"></param>
        /// <param name="p_longDiskClusterSize"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConvertRawDataClusterToDataRuns(SysFile p_objFileFromRaw, Int64 p_longOffset, Int64 p_longRawDataEnd, Int64 p_longDiskClusterSize, ref HashSet<Int64> p_hashAllProcessedDiskOffsets)
        {
            bool isSuccess = false;
            try
            {
                // Describes the carved file as a single run starting at the absolute start offset.
                // ClusterLength is set to end minus start in bytes, for example 1,056,868 -
                // 1,048,576 = 8,292.
                List<DataRunAttribute> p_lstDataRunAttribute = new List<DataRunAttribute>();
                DataRunAttribute f_objDataRun = new DataRunAttribute();
                f_objDataRun.VCNOffset = p_longOffset;
                f_objDataRun.ClusterLength = p_longRawDataEnd - p_longOffset;
                if (p_lstDataRunAttribute == null)
                    p_lstDataRunAttribute = new List<DataRunAttribute>();
                p_lstDataRunAttribute.Add(f_objDataRun);
                // Size on disk and actual size both receive that same byte span; the cluster size
                // parameter does not round it.
                p_objFileFromRaw.SizeOnDisk = p_objFileFromRaw.ActualSize = p_longRawDataEnd - p_longOffset;
                // The new run list replaces any earlier list on this SysFile.
                p_objFileFromRaw.VMReaderStream = p_lstDataRunAttribute;
                isSuccess = true;
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return isSuccess;
        }
        /// <summary>
        /// function to convert raw file contents to data runs for generating raw file
        /// </summary>
        /// <param name="p_intFileTypeID"></param>
        /// <param name="p_objFileFromRaw"></param>
        /// <param name="p_longOffset"></param>
        /// <param name="p_longRawDataEnd"></param>
        /// <param name="p_longDiskClusterSize"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConvertRawDataClusterToDataRuns(Int32 p_intFileTypeID, SysFile p_objFileFromRaw, Int64 p_longOffset, Int64 p_longRawDataEnd, Int64 p_longDiskClusterSize, ref HashSet<Int64> p_hashAllProcessedDiskOffsets)
        {
            // Used by the MP3, RIFF and BMP paths, where p_longRawDataEnd is already a byte length
            // rather than an end offset, so p_longOffset is not subtracted from it.
            bool isSuccess = false;
            Int64 clusterLength = 0;
            // For MP3, AVI, WAV and BMP the run length is that byte length. MP4 and any other ID
            // leave it at 0, while the sizes below still receive p_longRawDataEnd.
            switch (p_intFileTypeID)
            {
                case (int)FileTypeIDEnum.FileType.MP3:
                    clusterLength = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.AVI:
                case (int)FileTypeIDEnum.FileType.WAV:
                case (int)FileTypeIDEnum.FileType.BMP:
                    clusterLength = p_longRawDataEnd;
                    break;

                case (int)FileTypeIDEnum.FileType.MP4:
                    break;
            }
            try
            {
                List<DataRunAttribute> p_lstDataRunAttribute = new List<DataRunAttribute>();
                DataRunAttribute f_objDataRun = new DataRunAttribute();
                f_objDataRun.VCNOffset = p_longOffset;
                f_objDataRun.ClusterLength = clusterLength;
                p_objFileFromRaw.SizeOnDisk = p_objFileFromRaw.ActualSize = p_longRawDataEnd;
                if (p_lstDataRunAttribute == null)
                    p_lstDataRunAttribute = new List<DataRunAttribute>();
                p_lstDataRunAttribute.Add(f_objDataRun);
                p_objFileFromRaw.VMReaderStream = p_lstDataRunAttribute;
                isSuccess = true;
            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns true when p_longOffset has not yet produced a recovered file and false when it
        /// has, the same test as the guard in GenerateFileFromRawData. An empty set gives true, and
        /// an exception leaves the answer true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckDuplication(Int64 p_longOffset)
        {
            bool f_boolRetValue = true;
            try
            {
                if (m_ProcessedDiskOffsets != null && m_ProcessedDiskOffsets.Count > 0)
                    if (m_ProcessedDiskOffsets.Contains(p_longOffset))
                        f_boolRetValue = false;

            }
            catch (Exception f_eException)
            {
                ErrorLogger.Error(f_eException);
            }
            return f_boolRetValue;
        }
    }
}
