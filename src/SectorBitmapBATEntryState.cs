/*
 * Sector-bitmap BAT entry states; only 0 and 6 are named.
 */
namespace PrinoVex.VHDXStorage
{
    public enum SectorBitmapBATEntryState
    {
        SB_BLOCK_NOT_PRESENT = 0,
        SB_BLOCK_PRESENT = 6
    }
}
