/*
 * Named states of a payload-block BAT entry; values 4 and 5 have no member here.
 */
namespace PrinoVex.VHDXStorage
{
    public enum PayLoadBATEntryState
    {
        PAYLOAD_BLOCK_NOT_PRESENT=0,
        PAYLOAD_BLOCK_UNDEFINED=1,
        PAYLOAD_BLOCK_ZERO=2,
        PAYLOAD_BLOCK_UNMAPPED=3,
        PAYLOAD_BLOCK_FULLY_PRESENT=6,
        PAYLOAD_BLOCK_PARTIALLY_PRESENT=7

    }
}
