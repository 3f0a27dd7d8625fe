/*
 * Recognises file types in raw byte buffers by fixed byte patterns, in two passes. IsRawDataFound
 * tests the first bytes of a buffer against each header check in turn and reports a type id from
 * FileTypeIDEnum.FileType. CheckTrailerSignature then takes such an id and scans the buffer for
 * that type's end pattern, giving the offset just past it, so a caller can tell where the file
 * ends. The start-of-buffer checks read fixed indices with no length check and no try, while every
 * trailer scan and CheckTrailerSignature catch exceptions, log them through the shared logger and
 * report not found.
 */
using System;
using log4net;

namespace PrinoVex.VHDXStorage
{
   internal static class FileTypeSignatures
   {
        /// <summary>
        /// Shared log4net logger; the methods that catch exceptions write them here and then return
        /// their not-found result instead of rethrowing.
        /// </summary>
        static ILog ErrorLogger = LogManager.GetLogger(typeof(FileTypeSignatures));

        /// <summary>
        /// Dispatches on the type id to the matching trailer scan. Only ZIP, JPEG, GIF, PDF, PNG,
        /// OFFICE2007_15 and MPG have a scan; every other id, including values outside the enum,
        /// returns false with OffsetFromStart left at -1. The scans only read the ref buffer and
        /// never assign it.
        /// </summary>
        internal static bool CheckTrailerSignature
            (int p_intFileTypeID, ref byte[] p_byteBuffer
                                    /*File Buffer*/,out int OffsetFromStart)
        {
            bool isSignatureFound = false;
            // Every path must assign the out value; -1 marks no trailer and stays when the id has
            // no scan.
            OffsetFromStart = -1;
            try
            {
                switch (p_intFileTypeID)
                {
                    case (int)FileTypeIDEnum.FileType.ZIP:
                        if (IsZipTrailerSignatureFound(ref p_byteBuffer, out OffsetFromStart))
                            isSignatureFound = true; break;
                    case (int)FileTypeIDEnum.FileType.JPEG:
                        if (IsJPEGTrailerSignatureFound(ref p_byteBuffer, out OffsetFromStart))
                            isSignatureFound = true; break;
                    case (int)FileTypeIDEnum.FileType.GIF:
                        if (IsGIFTrailerSignatureFound(ref p_byteBuffer, out OffsetFromStart))
                            isSignatureFound = true; break;
                    case (int)FileTypeIDEnum.FileType.PDF:
                        if (IsPDFTrailerSignatureFound(ref p_byteBuffer, out OffsetFromStart))
                            isSignatureFound = true; break;
                    case (int)FileTypeIDEnum.FileType.PNG:
                        if (IsPNGTrailerSignatureFound(ref p_byteBuffer, out OffsetFromStart))
                            isSignatureFound = true; break;
                    case (int)FileTypeIDEnum.FileType.OFFICE2007_15:
                        if (IsOffice2007_2015TrailerSignatureFound(ref p_byteBuffer, out OffsetFromStart))
                            isSignatureFound = true; break;
                    case (int)FileTypeIDEnum.FileType.MPG:
                        if (IsMPEGTrailerSignatureFound(ref p_byteBuffer, out OffsetFromStart))
                            isSignatureFound = true; break;
                    // These ids have no trailer pattern here, so the result stays false and the
                    // offset -1.
                    case (int)FileTypeIDEnum.FileType.OFFICE972003:
                        break;
                    case (int)FileTypeIDEnum.FileType.DOC:
                        break;
                    case (int)FileTypeIDEnum.FileType.PPT:
                        break;
                    case (int)FileTypeIDEnum.FileType.XLS:
                        break;
                    case (int)FileTypeIDEnum.FileType.MP3:
                        break;
                    case (int)FileTypeIDEnum.FileType.DOCX:
                        break;
                    case (int)FileTypeIDEnum.FileType.PPTX:
                        break;
                    case (int)FileTypeIDEnum.FileType.XLSX:
                        break;
                    case (int)FileTypeIDEnum.FileType.WAV:
                        break;
                    case (int)FileTypeIDEnum.FileType.AVI:
                        break;
                    case (int)FileTypeIDEnum.FileType.BMP:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
               ErrorLogger.Error(ex);
            }
            return isSignatureFound;
        }

        /// <summary>
        /// Tries each header check in a fixed order and stops at the first match through ||
        /// short-circuiting, so p_intFileTypeID holds that check's type; when none match, the last
        /// check has reset it to None. JPEG and MP3 both start with 255 but differ at byte 1, WAV
        /// and AVI share bytes 0 to 3 but differ from byte 8, and BMP compares only two bytes, so
        /// it runs after every longer check. None of these checks catches, so a buffer shorter than
        /// 16 bytes can throw IndexOutOfRangeException out of this method.
        /// </summary>
        internal static bool IsRawDataFound(ref byte[] p_byteBuffer,
                                                out int p_intFileTypeID)
        {
            bool isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;

            if (IsJPEGSignatureFound(ref p_byteBuffer, out p_intFileTypeID) ||
                IsGIFSignatureFound(ref p_byteBuffer, out p_intFileTypeID) ||
                IsPDFSignatureFound(ref p_byteBuffer, out p_intFileTypeID) ||
                IsMP3SignatureFound(ref p_byteBuffer, out p_intFileTypeID) ||
                IsPNGSignatureFound(ref p_byteBuffer, out p_intFileTypeID) ||
                IsOffice2007_2015SignatureFound(ref p_byteBuffer, out p_intFileTypeID) ||
                IsPKBasedSignatureFound(ref p_byteBuffer, out p_intFileTypeID) ||
                IsWAVSignatureFound(ref p_byteBuffer, out p_intFileTypeID) ||
                IsAVISignatureFound(ref p_byteBuffer, out p_intFileTypeID) ||
                IsBMPSignatureFound(ref p_byteBuffer, out p_intFileTypeID))
            {
                isSignatureFound = true;
            }
            return isSignatureFound;
        }

        /// <summary>
        /// Returns the high four bits of a byte shifted down, e.g. 0xB3 gives (0xB3 &amp; 0xF0)
        /// &gt;&gt; 4 = 0x0B = 11.
        /// </summary>
        internal static byte GetUpperNibble(byte p_byteValue)
        {
            Byte num = 0;
            try
            {
                num = (Byte)((p_byteValue & 240) >> 4);
            }
            catch(Exception ex)
            {
               ErrorLogger.Error(ex);
            }
            return num;

        }

        /// <summary>
        /// Recognises two header forms that share their first four bytes: the eight-byte form that
        /// IsOffice2007_2015SignatureFound also checks gives OFFICE2007_15, and the first four
        /// bytes alone give ZIP. The eight-byte test comes first because the four-byte one would
        /// also match it. Bytes 4 to 7 are read only when bytes 0 to 3 match, so such a buffer must
        /// hold at least eight bytes.
        /// </summary>
        internal static bool IsPKBasedSignatureFound(ref byte[] p_byteBuffer,
                                                out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;

            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;
            if (p_byteBuffer[0] == 80 && p_byteBuffer[1] == 75 && p_byteBuffer[2] == 3 && p_byteBuffer[3] == 4 &&
                p_byteBuffer[4] == 0x14 && p_byteBuffer[5] == 0 && p_byteBuffer[6] == 6 && p_byteBuffer[7] == 0)
            {
                // OFFICE2007_15 SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.OFFICE2007_15;
                p_isSignatureFound = true;
            }
            else if (p_byteBuffer[0] == 80 && p_byteBuffer[1] == 75 && p_byteBuffer[2] == 3 && p_byteBuffer[3] == 4)
            {
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.ZIP;
                p_isSignatureFound = true;
                // ZIP SIGNATURE FOUND
            }

                return p_isSignatureFound;
        }

        /// <summary>
        /// Same four-byte test as the ZIP branch of IsPKBasedSignatureFound, without the
        /// OFFICE2007_15 case, so an OFFICE2007_15 header is reported as ZIP here.
        /// </summary>
        internal static bool IsZipSignatureFound(ref byte[] p_byteBuffer,
                                                out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;

            if (p_byteBuffer[0] == 80 && p_byteBuffer[1] == 75 && p_byteBuffer[2] == 3 && p_byteBuffer[3] == 4)
            {
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.ZIP;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// Scans from index 1 for the four-byte end pattern followed by zeros at i+18 to i+20, and
        /// returns the first hit. The offset is i+22, one past the 22 bytes that start at the
        /// match; a match at 100 gives 122. The bound Length-20 keeps i+20 inside the buffer, and
        /// index 0 is never tested.
        /// </summary>
        internal static bool IsZipTrailerSignatureFound(ref byte[] p_byteBuffer, out int OffsetFromStart)
        {
            bool p_isSignatureFound = false;
            OffsetFromStart = -1;
            try
            {
                for (int i = 1; i < (p_byteBuffer.Length - 20); i++)
                {
                    if (p_byteBuffer[i] == 80 && p_byteBuffer[i + 1] == 75 && p_byteBuffer[i + 2] == 5 && p_byteBuffer[i + 3] == 6 && p_byteBuffer[i + 18] == 0 &&
                        p_byteBuffer[i + 19] == 0 && p_byteBuffer[i + 20] == 0)
                    {
                        // ZIP TRAILER SIGNATURE FOUND
                        OffsetFromStart = i + 22;
                        p_isSignatureFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
               ErrorLogger.Error(ex);
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// Tests only the first three bytes; indices 0 to 2 must exist once byte 0 matches.
        /// </summary>
        internal static bool IsJPEGSignatureFound(ref byte[] p_byteBuffer,
                                                        out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;

            if (p_byteBuffer[0] == 255 && p_byteBuffer[1] == 216 && p_byteBuffer[2] == 255)
            {
                // JPEG SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.JPEG;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// Looks from index 1 for the two-byte end marker followed by five zero bytes, taking the
        /// first hit. The zeros must be present but are not counted: a marker at 1000 gives offset
        /// 1002, the byte right after the marker. The last i tested is Length-8, so i+6 stays in
        /// range and a marker starting in the last seven bytes is not found.
        /// </summary>
        internal static bool IsJPEGTrailerSignatureFound(ref byte[] p_byteBuffer, out int OffsetFromStart)
        {
            bool p_isSignatureFound = false;
            OffsetFromStart = -1;

            try
            {
                for (int i = 1; i < (p_byteBuffer.Length - 7); i++)
                {
                    if (p_byteBuffer[i] == 255 && p_byteBuffer[i + 1] == 217 && p_byteBuffer[i + 2] == 0 &&
                        p_byteBuffer[i + 3] == 0 && p_byteBuffer[i + 4] == 0 && p_byteBuffer[i + 5] == 0 && p_byteBuffer[i + 6] == 0)
                    {
                        // JPEG TRAILER SIGNATURE FOUND
                        OffsetFromStart = i + 2;
                        p_isSignatureFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
               ErrorLogger.Error(ex);
            }
            return p_isSignatureFound;
        }

        /// <summary>
        /// Accepts two six-byte headers that differ only at index 4 (55 or 57); indices 0 to 5 must
        /// exist once the leading bytes match.
        /// </summary>
        internal static bool IsGIFSignatureFound(ref byte[] p_byteBuffer,
                                                        out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;

            if ((p_byteBuffer[0] == 71 && p_byteBuffer[1] == 73 && p_byteBuffer[2] == 70 && p_byteBuffer[3] == 56 && p_byteBuffer[4] == 55 && p_byteBuffer[5] == 97) ||
                (p_byteBuffer[0] == 71 && p_byteBuffer[1] == 73 && p_byteBuffer[2] == 70 && p_byteBuffer[3] == 56 && p_byteBuffer[4] == 57 && p_byteBuffer[5] == 97))
            {
                // GIF SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.GIF;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }
        /// <summary>
        /// Searches from index 1 for a zero byte followed by 59, with zeros also at i+3 and i+4,
        /// while byte i+2 is not compared. The offset i+2 is the byte just after the 59; a match at
        /// 300 gives 302.
        /// </summary>
        internal static bool IsGIFTrailerSignatureFound(ref byte[] p_byteBuffer, out int OffsetFromStart)
        {
            bool p_isSignatureFound = false;
            OffsetFromStart = -1;
            try
            {
                for (int i = 1; i < (p_byteBuffer.Length - 2); i++)
                {
                    if (p_byteBuffer[i] == 0 &&
                        p_byteBuffer[i + 1] == 59 && p_byteBuffer[i + 3] == 0 && p_byteBuffer[i + 4] == 0)
                    {
                        // GIF TRAILER SIGNATURE FOUND
                        OffsetFromStart = i + 2;
                        p_isSignatureFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
               ErrorLogger.Error(ex);
            }
            return p_isSignatureFound;
        }

        /// <summary>
        /// Requires all eight bytes 0 to 7 to match and reports OFFICE972003.
        /// </summary>
        internal static bool IsOffice97_2003SignatureFound(ref byte[] p_byteBuffer,
                                                        out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;
            if (p_byteBuffer[0] == 208 && p_byteBuffer[1] == 207 && p_byteBuffer[2] == 17 && p_byteBuffer[3] == 224
                 && p_byteBuffer[4] == 161 && p_byteBuffer[5] == 177 && p_byteBuffer[6] == 26 && p_byteBuffer[7] == 225)
            {
                // OFFICE 97-2003 SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.OFFICE972003;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// The same eight-byte test as the first branch of IsPKBasedSignatureFound, so both report
        /// OFFICE2007_15 for the same buffers; a plain four-byte ZIP header fails here.
        /// </summary>
        internal static bool IsOffice2007_2015SignatureFound(ref byte[] p_byteDataBuffer, out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;

            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;
            if (p_byteDataBuffer[0] == 80 && p_byteDataBuffer[1] == 75 && p_byteDataBuffer[2] == 3 && p_byteDataBuffer[3] == 4
                && p_byteDataBuffer[4] == 0x14 && p_byteDataBuffer[5] == 0 && p_byteDataBuffer[6] == 6 && p_byteDataBuffer[7] == 0)
            {
                // OFFICE2007_15 SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.OFFICE2007_15;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }
        /// <summary>
        /// Finds the first occurrence from index 1 of the four-byte end pattern the ZIP scan uses,
        /// but without the ZIP scan's zero checks at i+18 to i+20. The offset is i+22, written as
        /// 18 + 4; a match at 40 gives 62.
        /// </summary>
        internal static bool IsOffice2007_2015TrailerSignatureFound(ref byte[] p_byteBuffer, out int OffsetFromStart)
        {
            bool p_isSignatureFound = false;
            OffsetFromStart = -1;

            try
            {
                for (int i = 1; i < (p_byteBuffer.Length - 18); i++)
                {
                    if (p_byteBuffer[i] == 80 && p_byteBuffer[i + 1] == 75 && p_byteBuffer[i + 2] == 5 && p_byteBuffer[i + 3] == 6)
                    {
                        // OFFICE2007_15 TRAILER SIGNATURE FOUND
                        OffsetFromStart = i + 18 + 4;
                        p_isSignatureFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
               ErrorLogger.Error(ex);
            }
            return p_isSignatureFound;
        }

        /// <summary>
        /// Tests only bytes 0 to 3.
        /// </summary>
        internal static bool IsPDFSignatureFound(ref byte[] p_byteBuffer,
                                                       out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;

            if (p_byteBuffer[0] == 37 && p_byteBuffer[1] == 80 && p_byteBuffer[2] == 68 && p_byteBuffer[3] == 70)
            {
                // PDF SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.PDF;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// Scans from index 1 for one of four end-line forms, tried at each position in this order:
        /// 10 … 10 (7 bytes), the same without the last 10 (6 bytes), 13 10 … 13 10 (9 bytes) and
        /// 13 … 13 (7 bytes). A form counts only when every byte after it up to the buffer's end is
        /// zero; otherwise the search moves on. The offset is the first byte after the form: a
        /// 7-byte form at 500 gives 507, with bytes 507 onward all zero.
        /// </summary>
        internal static bool IsPDFTrailerSignatureFound(ref byte[] p_byteBuffer, out int OffsetFromStart)
        {
            bool p_isSignatureFound = false;
            OffsetFromStart = -1;
            try
            {
                // Stopping at Length-10 keeps the 9-byte form's last byte, i+8, inside the buffer
                // and leaves at least one byte after every form, so the zero loop always runs and
                // always sets the flag.
                for (int i = 1; i < (p_byteBuffer.Length - 9); i++)
                {
                    if (p_byteBuffer[i] == 10 && p_byteBuffer[i + 1] == 37 && p_byteBuffer[i + 2] == 37 && p_byteBuffer[i + 3] == 69 && p_byteBuffer[i + 4] == 79 && p_byteBuffer[i + 5] == 70 && p_byteBuffer[i + 6] == 10)
                    {
                        // Because the forms are an else-if chain, when the 7-byte form matches at
                        // i but is followed by a non-zero byte, the 6-byte form is not tried at
                        // that same i.
                        for (int k = i + 7; k < p_byteBuffer.Length; k++)
                        {
                            // Each byte overwrites the flag, so it ends true only if the loop
                            // reaches the buffer's end without meeting a non-zero byte.
                            if (p_byteBuffer[k] == 0)
                            {
                                p_isSignatureFound = true;
                            }
                            else
                            {
                                p_isSignatureFound = false;
                                break;
                            }
                        }
                        if (p_isSignatureFound)
                        {
                            OffsetFromStart = i + 7;
                            break;
                        }
                    }
                    else if (p_byteBuffer[i] == 10 && p_byteBuffer[i + 1] == 37 && p_byteBuffer[i + 2] == 37 && p_byteBuffer[i + 3] == 69 && p_byteBuffer[i + 4] == 79 && p_byteBuffer[i + 5] == 70)
                    {
                        for (int k = i + 6; k < p_byteBuffer.Length; k++)
                        {
                            if (p_byteBuffer[k] == 0)
                            {
                                p_isSignatureFound = true;
                            }
                            else
                            {
                                p_isSignatureFound = false;
                                break;
                            }
                        }
                        if (p_isSignatureFound)
                        {
                            OffsetFromStart = i + 6;
                            break;
                        }
                    }
                    else if (p_byteBuffer[i] == 13 && p_byteBuffer[i + 1] == 10 && p_byteBuffer[i + 2] == 37 && p_byteBuffer[i + 3] == 37 && p_byteBuffer[i + 4] == 69 && p_byteBuffer[i + 5] == 79 && p_byteBuffer[i + 6] == 70 && p_byteBuffer[i + 7] == 13 && p_byteBuffer[i + 8] == 10)
                    {
                        for (int k = i + 9; k < p_byteBuffer.Length; k++)
                        {
                            if (p_byteBuffer[k] == 0)
                            {
                                p_isSignatureFound = true;
                            }
                            else
                            {
                                p_isSignatureFound = false;
                                break;
                            }
                        }
                        if (p_isSignatureFound)
                        {
                            OffsetFromStart = i + 9;
                            break;
                        }

                    }
                    else if (p_byteBuffer[i] == 13 && p_byteBuffer[i + 1] == 37 && p_byteBuffer[i + 2] == 37 && p_byteBuffer[i + 3] == 69 && p_byteBuffer[i + 4] == 79 && p_byteBuffer[i + 5] == 70 && p_byteBuffer[i + 6] == 13)
                    {
                        for (int k = i + 7; k < p_byteBuffer.Length; k++)
                        {
                            if (p_byteBuffer[k] == 0)
                            {
                                p_isSignatureFound = true;
                            }
                            else
                            {
                                p_isSignatureFound = false;
                                break;
                            }
                        }
                        if (p_isSignatureFound)
                        {
                            OffsetFromStart = i + 7;
                            break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
               ErrorLogger.Error(ex);
            }
            return p_isSignatureFound;
        }

        /// <summary>
        /// Accepts two forms: the two-byte frame start at index 0, or a three-byte tag at index 0
        /// with the same two bytes exactly at indices 10 and 11. A tag followed by the frame at any
        /// other position is not recognised. When bytes 0 to 2 match the tag, the buffer must hold
        /// at least 12 bytes.
        /// </summary>
        internal static bool IsMP3SignatureFound(ref byte[] p_byteBuffer,
                                                        out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;
            
            if ((p_byteBuffer[0] == 255 && p_byteBuffer[1] == 251))
            {
                // MP3 SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.MP3;
                p_isSignatureFound = true;
            }
            else if ((p_byteBuffer[0] == 73 && p_byteBuffer[1] == 68 && p_byteBuffer[2] == 51))
            {
                if (p_byteBuffer[10] == 255 && p_byteBuffer[11] == 251)
                {
                    p_intFileTypeID = (int)FileTypeIDEnum.FileType.MP3;
                    p_isSignatureFound = true;
                }
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// Searches from p_intOffset up to the second-to-last index for the two-byte frame start,
        /// returning no type id or position. A negative offset throws inside the try, is logged and
        /// yields false; an offset at or past Length-1 skips the loop and yields false.
        /// </summary>
        internal static bool IsMP3SignatureFound(ref byte[] p_byteBuffer, int p_intOffset)
        {
            bool p_isSignatureFound = false;

            try
            {
                for (int i = p_intOffset; i < (p_byteBuffer.Length - 1); i++)
                {
                    if (p_byteBuffer[i] == 255 && p_byteBuffer[i + 1] == 251)
                    {
                        // MP3 SIGNATURE FOUND
                        p_isSignatureFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
               ErrorLogger.Error(ex);
            }
            return p_isSignatureFound;
        }

        /// <summary>
        /// Requires all eight bytes 0 to 7 to match.
        /// </summary>
        internal static bool IsPNGSignatureFound(ref byte[] p_byteBuffer,
                                                       out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;

            if (p_byteBuffer[0] == 137 && p_byteBuffer[1] == 80 && p_byteBuffer[2] == 78 && p_byteBuffer[3] == 71
                && p_byteBuffer[4] == 13 && p_byteBuffer[5] == 10 && p_byteBuffer[6] == 26 && p_byteBuffer[7] == 10)
            {
                // PNG SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.PNG;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// Searches from index 1 for the eight-byte end pattern and returns the offset just past
        /// it, i+8; a match at 2000 gives 2008. The &lt;= bound lets the pattern end on the
        /// buffer's last byte, which is then reported as offset Length.
        /// </summary>
        internal static bool IsPNGTrailerSignatureFound(ref byte[] p_byteBuffer, out int OffsetFromStart)
        {
            bool p_isSignatureFound = false;
            OffsetFromStart = -1;
            try
            {
                for (int i = 1; i <= (p_byteBuffer.Length - 8); i++)
                {
                    if (p_byteBuffer[i] == 73 && p_byteBuffer[i + 1] == 69 && p_byteBuffer[i + 2] == 78 && p_byteBuffer[i + 3] == 68
                        && p_byteBuffer[i + 4] == 174 && p_byteBuffer[i + 5] == 66 && p_byteBuffer[i + 6] == 96 && p_byteBuffer[i + 7] == 130)
                    {
                        // PNG TRAILER SIGNATURE FOUND
                        OffsetFromStart = i + 8;
                        p_isSignatureFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
               ErrorLogger.Error(ex);
            }
            return p_isSignatureFound;
        }

        /// <summary>
        /// Compares bytes 0 to 3 and 8 to 15, so the buffer needs 16 bytes once the first four
        /// match, and bytes 4 to 7 may hold anything. The AVI check shares bytes 0 to 3 and differs
        /// from index 8 on, so at most one of the two matches.
        /// </summary>
        internal static bool IsWAVSignatureFound(ref byte[] p_byteBuffer,
                                                       out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;

            if (p_byteBuffer[0] == 82 && p_byteBuffer[1] == 73 && p_byteBuffer[2] == 70 && p_byteBuffer[3] == 70
                && p_byteBuffer[8] == 87 && p_byteBuffer[9] == 65 && p_byteBuffer[10] == 86 && p_byteBuffer[11] == 69
                && p_byteBuffer[12] == 102 && p_byteBuffer[13] == 109 && p_byteBuffer[14] == 116 && p_byteBuffer[15] == 32)
            {
                // WAV SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.WAV;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// Same layout as the WAV check: bytes 4 to 7 are skipped and the type is fixed by bytes 8
        /// to 15.
        /// </summary>
        internal static bool IsAVISignatureFound(ref byte[] p_byteBuffer,
                                                       out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;

            if (p_byteBuffer[0] == 82 && p_byteBuffer[1] == 73 && p_byteBuffer[2] == 70 && p_byteBuffer[3] == 70
                 && p_byteBuffer[8] == 65 && p_byteBuffer[9] == 86 && p_byteBuffer[10] == 73 && p_byteBuffer[11] == 32
                 && p_byteBuffer[12] == 76 && p_byteBuffer[13] == 73 && p_byteBuffer[14] == 83 && p_byteBuffer[15] == 84)
            {
                // AVI SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.AVI;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// Only two bytes are compared, so many buffers of other kinds can match as well.
        /// </summary>
        internal static bool IsBMPSignatureFound(ref byte[] p_byteBuffer,
                                                       out int p_intFileTypeID)
        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;
            if (p_byteBuffer[0] == 66 && p_byteBuffer[1] == 77)
            {
                // BMP SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.BMP;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// Matches three fixed bytes and then any byte at index 3 whose upper nibble is 11, i.e.
        /// values 176 to 191 (0xB0 to 0xBF); for 0xBA, GetUpperNibble returns 11 and the check
        /// passes.
        /// </summary>
        internal static bool IsMPEGSignatureFound(ref byte[] p_byteBuffer,
                                                       out int p_intFileTypeID)

        {
            bool p_isSignatureFound = false;
            p_intFileTypeID = (int)FileTypeIDEnum.FileType.None;

            if ((p_byteBuffer[0] == 0 && p_byteBuffer[1] == 0 && p_byteBuffer[2] == 1 && GetUpperNibble(p_byteBuffer[3]) == 11))
            {
                // MPEG SIGNATURE FOUND
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.MPG;
                p_isSignatureFound = true;
            }

            return p_isSignatureFound;
        }

        /// <summary>
        /// Finds the first four-byte end pattern from index 1 and returns i+4, the byte after it; a
        /// match at 8000 gives 8004. The bound Length-3 keeps i+3 inside the buffer.
        /// </summary>
        internal static bool IsMPEGTrailerSignatureFound(ref byte[] p_byteBuffer, out int OffsetFromStart)
        {
            bool p_isSignatureFound = false;
            OffsetFromStart = -1;
            try
            {
                for (int i = 1; i < (p_byteBuffer.Length - 3); i++)
                {
                    if (p_byteBuffer[i] == 0 && p_byteBuffer[i + 1] == 0 && p_byteBuffer[i + 2] == 1 &&
                        p_byteBuffer[i + 3] == 183)
                    {
                        // MPEG TRAILER SIGNATURE FOUND
                        OffsetFromStart = i + 4;
                        p_isSignatureFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
               ErrorLogger.Error(ex);
            }
            return p_isSignatureFound;
        }

   }
}
