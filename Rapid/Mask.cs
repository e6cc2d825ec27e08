/*
 * Bit helpers for int masks, where flag indices 0..31 map to single bits. A mask of -1 is treated
 * as having every flag on.
 */
namespace Rapid {
public static class Mask {
    public static int FlagOnAt(int mask, int flagIndex) {
        return mask | (1 << flagIndex);
    }

    public static int FlagOffAt(int mask, int flagIndex) {
        return mask & ~(1 << flagIndex);
    }

    public static int SetFlagAt(int mask, int flagIndex, bool on) {
        return on ? FlagOnAt(mask, flagIndex) : FlagOffAt(mask, flagIndex); 
    }

    public static bool GetFlagAt(this int mask, int flagIndex) {
        // C# uses only the low five bits of a shift count, so flagIndex 32 tests bit 0.
        return mask == -1 || (((1 << flagIndex) & mask) != 0);
    }

    public static bool GetFlags(int mask, int flags) {
        // True only when every bit in flags is set. An empty flags value always gives true.
        return (mask & flags) == flags || mask == -1;
    }

    public static int SetFlags(int mask, int flags, bool enable) {
        return enable ? mask | flags : mask & ~flags; 
    }

    //fills the flags array with the set flag indices and returns their count
    public static int GetFlagArray(int mask, int[] flags) {
        // flags must hold up to 32 entries. Example: mask 0b1010 writes [1, 3] and returns 2; mask
        // -1 writes 0..31 and returns 32.
        var index = 0;
        for (int j = 0; j < 32; j++) {
            if (mask == -1 || (mask & (1 << j)) != 0) {
                flags[index++] = j;
            }
        }
        return index;
    }
}


}
