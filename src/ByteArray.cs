/*
 * Growable byte buffer for reading packed data files. writeBytes appends at the end, and the read
 * methods take signed big-endian (network order) integers from a read position that each call
 * advances. dataSize is the count of bytes not yet read.
 */
using System.Collections.Generic;

namespace IO {
    public class ByteArray {
        List<byte> bytes = new List<byte>();
        int readIndex = 0;

        public void writeBytes(byte[] data) {
            bytes.AddRange(data);
        }
        public int dataSize() {
            return bytes.Count - readIndex;
        }
        public int readInt8() {
            return (sbyte)bytes[readIndex++];
        }
        public int readInt16() {
            return (short)((bytes[readIndex++] << 8) | bytes[readIndex++]);
        }
        public int readInt32() {
            int value = 0;
            for (int i = 0; i < 4; i++)
                value = (value << 8) | bytes[readIndex++];
            return value;
        }
    }
}
