namespace VallaNix.Utilities
{
    /// <summary>
    /// The standard CRC-32 (polynomial 0xEDB88320, reflected, start and final XOR 0xFFFFFFFF),
    /// the checksum the scale puts at the end of its weight lines.
    /// </summary>
    public class CRC32
    {
        private readonly uint[] _table = new uint[256];

        public CRC32()
        {
            for (uint i = 0; i < 256; i++)
            {
                uint value = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    value = (value & 1) != 0 ? (value >> 1) ^ 0xEDB88320 : value >> 1;
                }
                _table[i] = value;
            }
        }

        /// <summary>
        /// Checksum of all the bytes, e.g. 0xCBF43926 for the ASCII bytes of "123456789".
        /// </summary>
        public uint Calculate(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = (crc >> 8) ^ _table[(crc ^ b) & 0xFF];
            }
            return ~crc;
        }
    }
}
