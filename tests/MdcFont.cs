namespace Tests
{
    using System.IO;

    /// <summary>
    /// Reads a .mdcfont: the 20-byte header, one 8-byte entry per character, then the pixel data.
    /// </summary>
    internal sealed class MdcFont
    {
        public MdcFont(string path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                this.Depth = reader.ReadByte();
                this.Compression = reader.ReadByte();
                this.Height = reader.ReadUInt16();
                this.Count = (int)reader.ReadUInt32();
                this.First = (int)reader.ReadUInt32();
                this.TableStart = reader.ReadUInt32();
                this.DataStart = reader.ReadUInt32();
                this.Widths = new int[this.Count];
                this.Flags = new int[this.Count];
                this.Offsets = new int[this.Count];
                for (int i = 0; i < this.Count; i++)
                {
                    this.Widths[i] = reader.ReadUInt16();
                    this.Flags[i] = reader.ReadUInt16();
                    this.Offsets[i] = (int)reader.ReadUInt32();
                }

                this.Data = reader.ReadBytes((int)reader.BaseStream.Length);
            }
        }

        public int Depth { get; }

        public int Compression { get; }

        public int Height { get; }

        public int Count { get; }

        public int First { get; }

        public uint TableStart { get; }

        public uint DataStart { get; }

        public int[] Widths { get; }

        public int[] Flags { get; }

        public int[] Offsets { get; }

        public byte[] Data { get; }

        /// <summary>
        /// The level of pixel x, y of glyph i: one bit per pixel at depth 0, two at depth 1, the
        /// first pixel of a byte in its lowest bits and each row starting a new byte.
        /// </summary>
        public int Pixel(int i, int x, int y)
        {
            int bits = this.Depth + 1;
            int perByte = 8 / bits;
            int rowBytes = (this.Widths[i] + perByte - 1) / perByte;
            byte b = this.Data[this.Offsets[i] + (y * rowBytes) + (x / perByte)];
            return (b >> ((x % perByte) * bits)) & ((1 << bits) - 1);
        }

        /// <summary>
        /// The sum of the levels of glyph i.
        /// </summary>
        public int Ink(int i)
        {
            int sum = 0;
            for (int y = 0; y < this.Height; y++)
            {
                for (int x = 0; x < this.Widths[i]; x++)
                {
                    sum += this.Pixel(i, x, y);
                }
            }

            return sum;
        }
    }
}
