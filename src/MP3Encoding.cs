namespace PrinoVex.VHDXStorage
{
    /// <summary>
    /// MPEG audio frame header tables: bitrates in kbit/s and sample rates in Hz.
    /// </summary>
    internal static class MP3Encoding
    {
        /// <summary>
        /// Bitrates by the header's bitrate index (rows) and by version and layer (columns):
        /// MPEG-1 Layer I, MPEG-1 Layer II, MPEG-1 Layer III, MPEG-2 Layer I, MPEG-2 Layer II and III.
        /// </summary>
        internal static readonly int[,] BitrateEncoding =
        {
            { 0, 0, 0, 0, 0 },
            { 32, 32, 32, 32, 8 },
            { 64, 48, 40, 48, 16 },
            { 96, 56, 48, 56, 24 },
            { 128, 64, 56, 64, 32 },
            { 160, 80, 64, 80, 40 },
            { 192, 96, 80, 96, 48 },
            { 224, 112, 96, 112, 56 },
            { 256, 128, 112, 128, 64 },
            { 288, 160, 128, 144, 80 },
            { 320, 192, 160, 160, 96 },
            { 352, 224, 192, 176, 112 },
            { 384, 256, 224, 192, 128 },
            { 416, 320, 256, 224, 144 },
            { 448, 384, 320, 256, 160 },
            { 0, 0, 0, 0, 0 }
        };

        /// <summary>
        /// Sample rates by the header's sample rate index (rows) and version bit (columns: MPEG-2, MPEG-1).
        /// </summary>
        internal static readonly int[,] FrequencyEncoding =
        {
            { 22050, 44100 },
            { 24000, 48000 },
            { 16000, 32000 },
            { 0, 0 }
        };

        /// <summary>
        /// Function that gets the column of BitrateEncoding for a frame header.
        /// </summary>
        /// <param name="p_version">Version bit: 1 for MPEG-1, 0 for MPEG-2.</param>
        /// <param name="p_layer">Layer bits: 3 for Layer I, 2 for Layer II, 1 for Layer III.</param>
        /// <returns>Returns the column index.</returns>
        internal static int ObtainColumnIndexForBitrates(byte p_version, byte p_layer)
        {
            // MPEG-1 layers map straight to columns 0..2: Layer I (3) gives 0, Layer II (2) gives
            // 1 and Layer III (1) gives 2.
            if (p_version == 1)
                return 3 - p_layer;
            // MPEG-2 shares one column for Layer II and Layer III. Only Layer I (3) gets column 3,
            // and any other value gives 4.
            return p_layer == 3 ? 3 : 4;
        }
    }
}
