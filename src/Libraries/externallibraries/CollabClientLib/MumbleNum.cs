using System;

namespace ColabClient
{
    // Mumble's variable-length integer (PacketDataStream), as used in voice packet headers:
    //  0xxxxxxx                      7-bit
    //  10xxxxxx + 1 byte            14-bit
    //  110xxxxx + 2 bytes           21-bit
    //  1110xxxx + 3 bytes           28-bit
    //  111100__ + 4 bytes           32-bit
    //  111101__ + 8 bytes           64-bit
    //  111110__ + varint            negative recursive varint
    //  111111xx                     byte-inverted negative two-bit number (~xx)
    static class MumbleNum
    {
        // Reads the number at Offset into Value and returns the number of bytes used.
        public static int getValue(byte[] Data, int Offset, out ulong Value)
        {
            ulong v = Data[Offset];

            if ((v & 0x80) == 0x00)
            {
                Value = v & 0x7F;
                return 1;
            }
            if ((v & 0xC0) == 0x80)
            {
                Value = ((v & 0x3F) << 8) | Data[Offset + 1];
                return 2;
            }
            if ((v & 0xE0) == 0xC0)
            {
                Value = ((v & 0x1F) << 16) | ((ulong)Data[Offset + 1] << 8) | Data[Offset + 2];
                return 3;
            }
            if ((v & 0xF0) == 0xE0)
            {
                Value = ((v & 0x0F) << 24) | ((ulong)Data[Offset + 1] << 16) | ((ulong)Data[Offset + 2] << 8) | Data[Offset + 3];
                return 4;
            }
            if ((v & 0xFC) == 0xF0)
            {
                Value = ((ulong)Data[Offset + 1] << 24) | ((ulong)Data[Offset + 2] << 16) | ((ulong)Data[Offset + 3] << 8) | Data[Offset + 4];
                return 5;
            }
            if ((v & 0xFC) == 0xF4)
            {
                Value = 0;
                for (int i = 1; i <= 8; i++)
                {
                    Value = (Value << 8) | Data[Offset + i];
                }
                return 9;
            }
            if ((v & 0xFC) == 0xF8)
            {
                ulong inner;
                int used = getValue(Data, Offset + 1, out inner);
                Value = ~inner;
                return used + 1;
            }
            // 111111xx
            Value = ~(v & 0x03);
            return 1;
        }
    }
}
