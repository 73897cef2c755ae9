namespace Mivolix
{
    /// <summary>
    /// One Pbgra32 pixel, read as the word 0xAARRGGBB and split into its four 8-bit channels.
    /// A channel set above 255 (error diffusion) is held at 255.
    /// </summary>
    class _pixel
    {
        uint a, r, g, b;

        public _pixel(uint argb)
        {
            A = argb >> 24;
            R = (argb >> 16) & 0xFF;
            G = (argb >> 8) & 0xFF;
            B = argb & 0xFF;
        }

        public uint A { get { return a; } set { a = Channel(value); } }
        public uint R { get { return r; } set { r = Channel(value); } }
        public uint G { get { return g; } set { g = Channel(value); } }
        public uint B { get { return b; } set { b = Channel(value); } }

        /// <summary>
        /// Packs the channels back into 0xAARRGGBB.
        /// </summary>
        public uint getARGB()
        {
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        static uint Channel(uint value)
        {
            return value > 0xFF ? 0xFF : value;
        }
    }
}
