/*
 * Reads and writes tile fields as bit ranges of one byte per tile. Buffer 0 holds the level in
 * bits 0-4 and the type in bits 5-7. Buffer 1 holds the hold id or style in bits 0-6, the vector
 * as y magnitude in bits 0-2 with sign bit 3 and x magnitude in bits 4-6 with sign bit 7, and the
 * closed flag in bit 7. For an index outside a buffer, setters do nothing and getters return a
 * fallback.
 */
using System;
using UnityEngine;

public class TieldDataProto {
    public static void SetTieldLevel(TieldsData tieldsData, int index, int level) {
        var byteData = tieldsData.GetByteDatas(0).GetByteData(index);
        if (byteData == null)
            return;
        // Levels range from 0 to 31; higher values are cut to the low five bits, so 33 is stored
        // as 1.
        byteData.Set(0, 4, level);
    }
    public static int GetTieldLevel(TieldsData tieldsData, int index) {
        var byteData = tieldsData.GetByteDatas(0).GetByteData(index);
        if (byteData == null)
            return -1;
        return byteData.Value(0, 4);
    }
    public static void SetHoldId(TieldsData tieldsData, int index, int style) {
        var byteData = tieldsData.GetByteDatas(1).GetByteData(index);
        if (byteData == null)
            return;

        byteData.Set(0, 6, style);
    }
    public static int GetHoldId(TieldsData tieldsData, int index) {
        var byteData = tieldsData.GetByteDatas(1).GetByteData(index);
        if (byteData == null)
            return -1;
        return byteData.Value(0, 6);
    }
    /// <summary>
    /// Each component is stored as a sign bit plus a magnitude from 0 to 7; x = -9 stores sign 1
    /// and magnitude 9 cut to 1, and reads back as -1.
    /// </summary>
    public static void SetTieldVector(TieldsData tieldsData, int index, int x, int y) {
        var byteData = tieldsData.GetByteDatas(1).GetByteData(index);
        if (byteData == null)
            return;

        byteData.Set(3, 3, y < 0 ? 1 : 0);
        byteData.Set(0, 2, Math.Abs(y));

        byteData.Set(7, 7, x < 0 ? 1 : 0);
        byteData.Set(4, 6, Math.Abs(x));
    }
    public static Vector2 GetTieldVector(TieldsData tieldsData, int index) {
        var byteData = tieldsData.GetByteDatas(1).GetByteData(index);
        // (999, 999) marks an index outside the buffer.
        if (byteData == null)
            return new Vector2(999, 999);

        int x = byteData.Value(4, 6);
        x = byteData.Test(128) ? -x : x;//Bytes[1] low -- high 第4 - 6 位 x矢量    第7位 x方向负正

        int y = byteData.Value(0, 2);
        y = byteData.Test(8) ? -y : y;//Bytes[1] low -- high 第0 - 2 位 y矢量    第3位 y方向负正：-下 +上

        return new Vector2(x, y);
    }
    public static void SetTieldType(TieldsData tieldsData, int index, TieldsData.TieldType type) {
        var byteData = tieldsData.GetByteDatas(0).GetByteData(index);
        if (byteData == null)
            return;
        // The type's integer value must fit in three bits, 0 to 7.
        byteData.Set(5, 7, (int)type);
    }
    public static TieldsData.TieldType GetTieldType(TieldsData tieldsData, int index) {
        var byteData = tieldsData.GetByteDatas(0).GetByteData(index);
        if (byteData == null)
            return TieldsData.TieldType.flat;
        return (TieldsData.TieldType)byteData.Value(5, 7);
    }
    public static int GetTieldStyle(TieldsData tieldsData, int index) {
        var byteData = tieldsData.GetByteDatas(1).GetByteData(index);
        if (byteData == null)
            return -1;
        return byteData.Value(0, 6);
    }
    public static bool GetTieldClosed(TieldsData tieldsData, int index) {
        var byteData = tieldsData.GetByteDatas(1).GetByteData(index);
        if (byteData == null)
            return false;

        if (byteData.Test(128))
            return true;
        return false;
    }
    public static void SetTieldClosed(TieldsData tieldsData, int index, bool f) {
        var byteData = tieldsData.GetByteDatas(1).GetByteData(index);
        if (byteData == null)
            return;
        byteData.Set(7, 7, f ? 1 : 0);
    }
}
