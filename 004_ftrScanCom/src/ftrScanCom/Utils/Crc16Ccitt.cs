/*
 * Computes a 16-bit CRC over a byte array using a 256-entry table that the constructor fills from
 * poly, starting from a register value the caller picks.
 */
using System;
using System.Text;

namespace ftrScanCom.Utils
{
    // Summary: Implements the Crc-Ccitt algorithm
    // Returns: A Crc-Ccitt checksum of the buffer
    // Parameters: 
    //  initialValue: The initial value of the CRC
    public class Crc16Ccitt
    {
        const ushort poly = 4129;
        ushort[] table = new ushort[256];
        ushort initialValue = 0;

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The register's high byte XOR the input byte picks a table entry, which is XORed
                // into the register shifted left by 8; an empty array returns the initial value
                // unchanged.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            return BitConverter.GetBytes(crc);
        }

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            ushort temp, a;
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                // Entry i is byte i run through eight shift steps from zero; for i = 1 only the
                // last step sees bit 15 set, so table[1] equals poly.
                table[i] = temp;
            }
        }
    }
}
