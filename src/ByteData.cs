/*
 * Packs small fields into bits of fixed-length byte buffers. ByteDatasList holds equally sized
 * ByteDatas by position. Each ByteDatas wraps one byte array that can round-trip through Base64 or
 * a file, and exposes it through a single ByteData cursor. Indexing moves that cursor to a byte
 * and returns it, and the cursor's mask and bit-range methods then change that byte in place. A
 * cursor kept from an earlier index call therefore follows any later one on the same buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;


public class ByteDatasList {
    List<ByteDatas> byteDatasList = new List<ByteDatas>();
    int bytesLength = 0;
    public ByteDatasList(int bytesCount) {
        bytesLength = bytesCount;
    }
    public ByteDatas this[int index] {
        get {
            return GetByteDatas(index);
        }
    }
    public ByteDatas GetByteDatas(int index) {
        if (index < 0 || index >= byteDatasList.Count)
            return null;
        return byteDatasList[index];
    }
    /// <summary>
    /// Every buffer gets the length given to the constructor, and the returned position is what
    /// GetByteDatas takes later.
    /// </summary>
    public int newByteDatas() {
        ByteDatas byteDatas = new ByteDatas(bytesLength);
        byteDatasList.Add(byteDatas);
        return byteDatasList.Count - 1;
    }
    public int Length {
        get {
            return bytesLength;
        }
    }
}
public class ByteDatas {
    string base64;
    byte[] bytes = null;
    ByteData byteData = null;

    public ByteDatas(int count) {
        bytes = new byte[count];
        byteData = new ByteData(bytes, 0);
    }
    public byte[] GetBytes() {
        return bytes;
    }
    public void SaveToBase64() {
        base64 = Convert.ToBase64String(bytes);
    }
    public void SaveBytesToFile(string path) {
        File.WriteAllBytes(path, bytes);
    }
    /// <summary>
    /// On a length mismatch nothing changes; otherwise the caller's array itself becomes the
    /// storage and the cursor is repointed at it.
    /// </summary>
    public bool FromBytes(byte[] data) {
        if (data.Length != bytes.Length) {
            return false;
        }
        bytes = data;

        byteData.SetBytes(bytes);

        return true;
    }
    /// <summary>
    /// With no argument it decodes the string saved by SaveToBase64, so that must have run first;
    /// the decoded array is taken whatever its length.
    /// </summary>
    public void FromBase64(string str = null) {
        if (str == null) {
            bytes = Convert.FromBase64String(base64);
        } else {
            base64 = str;
            bytes = Convert.FromBase64String(base64);
        }
        byteData.SetBytes(bytes);
    }

    public static implicit operator byte[](ByteDatas arr) {
        return arr.bytes;
    }

    /// <summary>
    /// Unlike GetByteData there is no range check here; the setter copies the byte value read from
    /// the given cursor.
    /// </summary>
    public ByteData this[int index] {
        get {
            byteData.SetIndex(index);
            return byteData;
        }
        set {
            int data = value.Value();
            byteData.SetIndex(index);
            byteData.Set(data);
        }
    }
    public int Length {
        get {
            return bytes.Length;
        }
    }
    public ByteData GetByteData(int index) {
        if (index < 0 || index >= bytes.Length)
            return null;
        byteData.SetIndex(index);
        return byteData;
    }
    public void fillData(int value = 0) {
        for (int i = 0; i < bytes.Length; i++) {
            bytes[i] = (byte)value;
        }
    }
}
public class ByteData {
    byte[] bytes = null;
    int byteIndex = 0;
    public ByteData(byte[] data, int index) {
        bytes = data;
        byteIndex = index;
    }
    public void SetBytes(byte[] data) {
        bytes = data;
    }
    public void SetIndex(int index) {
        byteIndex = index;
    }
    /// <summary>
    /// The argument is a mask: the result is true when any of its bits is set in the current byte,
    /// so 8 tests bit 3.
    /// </summary>
    public bool Test(int data) {
        if (data < 0 || data > 255)
            return false;
        return (bytes[byteIndex] & data) > 0;
    }
    public void And(int data) {
        if (data < 0 || data > 255)
            return;

        bytes[byteIndex] = (byte)(bytes[byteIndex] & data);
    }
    public void Or(int data) {
        if (data < 0 || data > 255)
            return;

        bytes[byteIndex] = (byte)(bytes[byteIndex] | data);
    }
    public void Set(int data) {
        bytes[byteIndex] = (byte)data;
    }
    /// <summary>
    /// Writes the low bits of data into bits startIndex..endIndex and keeps the other bits. For 5,
    /// 7, 3: 3 &amp; 0b111 shifted left by 5 gives 96, the keep mask becomes 0b00011111, and the
    /// old low five bits are ORed back in.
    /// </summary>
    public void Set(int startIndex, int endIndex, int data) {
        if (startIndex < 0 || startIndex > 7)
            return;
        if (startIndex < 0 || startIndex > 7)
            return;
        int length = endIndex - startIndex + 1;

        int copiedAvailableData = 0;

        int mask = 0;
        for (int i = 0; i < length; i++)
            mask |= 1 << i;

        copiedAvailableData = mask & data;
        copiedAvailableData <<= startIndex;

        mask = 0;
        for (int i = 0; i < 7 - endIndex; i++)
            mask |= 1 << i;

        for (int i = 0; i <= endIndex; i++)
            mask <<= 1;

        for (int i = 0; i < startIndex; i++)
            mask |= 1 << i;

        int current = bytes[byteIndex];
        current &= mask;
        copiedAvailableData |= current;

        bytes[byteIndex] = (byte)copiedAvailableData;
    }
    /// <summary>
    /// Returns bits startIndex..endIndex moved down to bit 0. For byte 181 (0b10110101) with 4, 6:
    /// the mask is 112, 181 &amp; 112 = 48, and four right shifts give 3.
    /// </summary>
    public int Value(int startIndex, int endIndex) {
        if (startIndex < 0 || startIndex > 7)
            return -1;
        if (startIndex < 0 || startIndex > 7)
            return -1;

        int length = endIndex - startIndex + 1;

        int copiedAvailableData = 0;

        int mask = 0;
        for (int i = 0; i < length; i++)
            mask |= 1 << i;

        mask <<= startIndex;

        int current = bytes[byteIndex];

        copiedAvailableData = mask & current;

        for (int i = 0; i < startIndex; i++)
            copiedAvailableData >>= 1;

        return copiedAvailableData;
    }
    public int Value() {
        return bytes[byteIndex];
    }
}
