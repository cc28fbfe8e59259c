/*
 * Bit-field buffers, tile fields and isometric grid math (ByteData.cs, TieldDataProto.cs,
 * TieldsData.cs).
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class DataTests {
    static TieldsData NewData() {
        TieldsData data = new TieldsData();
        // A 10 x 10 map, so tile indexes run from 0 to 99.
        data.Init(10, 64);
        data.newByteDatas();
        data.newByteDatas();
        return data;
    }

    [Fact]
    public void ByteDatas_SetsTestsMasksBitsAndRoundTrips() {
        // Each buffer in the list holds 4 bytes, and newByteDatas returns the new buffer's index.
        ByteDatasList list = new ByteDatasList(4);
        ByteDatas bytes = list[list.newByteDatas()];
        bytes[1].Set(0b1010);
        Assert.True(bytes[1].Test(8));
        Assert.False(bytes[1].Test(4));
        // 0b1010 & 0b0011 = 2; Or(0x80) then gives 0x82, and Set(0, 3, 5) replaces the low four
        // bits 0010 with 0101, giving 0x85.
        bytes[1].And(0b0011);
        Assert.Equal(2, bytes[1].Value());
        bytes[1].Or(0x80);
        bytes[1].Set(0, 3, 5);
        Assert.Equal(0x85, bytes[1].Value());
        Assert.Equal(5, bytes[1].Value(0, 3));

        bytes.SaveToBase64();
        bytes.fillData(0);
        // The bytes come back from the string that SaveToBase64 kept, undoing fillData(0).
        bytes.FromBase64();
        Assert.Equal(new byte[] { 0, 0x85, 0, 0 }, bytes.GetBytes());

        string path = Path.GetTempFileName();
        bytes.SaveBytesToFile(path);
        ByteDatas copy = new ByteDatas(4);
        Assert.True(copy.FromBytes(File.ReadAllBytes(path)));
        Assert.Equal(0x85, copy[1].Value());
        // Three bytes do not match the 4-byte size, so nothing is loaded.
        Assert.False(copy.FromBytes(new byte[3]));
        File.Delete(path);
    }

    [Fact]
    public void ByteData_RangeInsideTheByteKeepsTheOtherBits() {
        ByteData bd = new ByteData(new byte[] { 0xFF }, 0);
        // Clearing bit 3 alone: 0xFF becomes 0xF7.
        bd.Set(3, 3, 0);
        Assert.Equal(0xF7, bd.Value());
        bd.Set(0);
        bd.Set(3, 3, 1);
        Assert.Equal(1, bd.Value(3, 3));
        bd.Set(3, 3, 0);
        Assert.Equal(0, bd.Value());
        bd.Set(0x80);
        // Bits 4 to 6 take 3, giving 0x30, and bit 7 survives: 0x80 | 0x30 = 0xB0.
        bd.Set(4, 6, 3);
        Assert.Equal(0xB0, bd.Value());
        Assert.Equal(3, bd.Value(4, 6));
    }

    [Fact]
    public void ByteDatas_IndexerCopiesWithinTheSameBuffer() {
        ByteDatas bytes = new ByteDatas(4);
        bytes[0].Set(42);
        // The value is copied into byte 3 of the same buffer.
        bytes[3] = bytes[0];
        Assert.Equal(42, bytes[3].Value());
    }

    [Fact]
    public void TieldDataProto_FieldsPerTileAndFallbacksOffTheBuffer() {
        TieldsData data = NewData();
        // 33 does not fit the level field and reads back as 1.
        TieldDataProto.SetTieldLevel(data, 5, 33);
        TieldDataProto.SetTieldType(data, 5, TieldsData.TieldType.hill);
        Assert.Equal(1, TieldDataProto.GetTieldLevel(data, 5));
        Assert.Equal(TieldsData.TieldType.hill, TieldDataProto.GetTieldType(data, 5));
        TieldDataProto.SetHoldId(data, 6, 100);
        TieldDataProto.SetTieldClosed(data, 6, true);
        Assert.Equal(100, TieldDataProto.GetHoldId(data, 6));
        // For tile 6 the style reads the same value as the hold id.
        Assert.Equal(100, TieldDataProto.GetTieldStyle(data, 6));
        Assert.True(TieldDataProto.GetTieldClosed(data, 6));
        Assert.False(TieldDataProto.GetTieldClosed(data, 7));

        // Setters given index 100 (past 99) or -1 change nothing and do not throw, and the getters
        // return the fallbacks asserted below.
        TieldDataProto.SetTieldLevel(data, 100, 3);
        TieldDataProto.SetTieldVector(data, -1, 1, 1);
        Assert.Equal(-1, TieldDataProto.GetTieldLevel(data, 100));
        Assert.Equal(TieldsData.TieldType.flat, TieldDataProto.GetTieldType(data, 100));
        Assert.Equal(-1, TieldDataProto.GetHoldId(data, 100));
        Assert.Equal(-1, TieldDataProto.GetTieldStyle(data, -1));
        Assert.Equal(new Vector2(999, 999), TieldDataProto.GetTieldVector(data, 100));
        Assert.False(TieldDataProto.GetTieldClosed(data, 100));
    }

    [Fact]
    public void TieldVector_RoundTripsBothSignsAndClearsThem() {
        TieldsData data = NewData();
        TieldDataProto.SetTieldVector(data, 3, -3, 2);
        Assert.Equal(new Vector2(-3, 2), TieldDataProto.GetTieldVector(data, 3));
        TieldDataProto.SetTieldVector(data, 3, 3, -2);
        Assert.Equal(new Vector2(3, -2), TieldDataProto.GetTieldVector(data, 3));
        // The signs from the earlier calls must not linger when positive values are written.
        TieldDataProto.SetTieldVector(data, 3, 1, 2);
        Assert.Equal(new Vector2(1, 2), TieldDataProto.GetTieldVector(data, 3));
    }

    [Fact]
    public void GridMath_MapPointTieldNumAndIndex() {
        TieldsData data = NewData();
        Vector2 point, num;
        Assert.True(data.GetMapPointWithTieldNum(2, 3, out point));
        Assert.Equal(new Vector2(-128, 16), point);
        Assert.True(data.GetTieldNumWithMapPoint(point, out num));
        Assert.Equal(new Vector2(2, 3), num);
        // On a grid 10 tiles wide, (2, 3) gives 3 * 10 + 2 = 32.
        Assert.Equal(32, data.GetTieldIndexWithNum(num));
        Assert.True(data.GetTieldNumWithIndex(32, out num));
        Assert.Equal(new Vector2(2, 3), num);
        Assert.True(data.GetMapPointWithIndex(32, out num));
        Assert.Equal(point, num);
        // This point lies outside the map, which is 640 wide around the origin.
        Assert.False(data.GetTieldNumWithMapPoint(new Vector2(-330, 0), out num));
        Assert.True(data.validIndex(99));
        Assert.False(data.validIndex(100));
        Assert.False(data.validIndex(-1));
    }

    [Fact]
    public void GridMath_IndexPastTheEndFails() {
        TieldsData data = NewData();
        Vector2 v;
        Assert.False(data.GetTieldNumWithIndex(100, out v));
        // On failure the out value is (-1, -1).
        Assert.Equal(new Vector2(-1, -1), v);
        Assert.False(data.GetMapPointWithIndex(100, out v));
        Assert.False(data.GetTieldNumWithIndex(-1, out v));
    }

    [Fact]
    public void TieldsData_SavesToBase64AndToAFileUnderDataPath() {
        TieldsData data = NewData();
        TieldDataProto.SetTieldLevel(data, 0, 9);
        data.SaveToBase64();
        Assert.Equal(Convert.ToBase64String(data.GetByteDatas()), data.base64);
        // The name is taken relative to Application.dataPath.
        data.SaveBytesToFile("tields.bytes");
        byte[] saved = File.ReadAllBytes(Path.Combine(Application.dataPath, "tields.bytes"));
        // 100 bytes, one per tile, although two buffers were made; tile 0's level 9 is byte 0.
        Assert.Equal(100, saved.Length);
        Assert.Equal(9, saved[0]);
    }
}
