/*
 * Turns an image file into a packed pixel buffer for one of nine output formats, then saves that
 * buffer as raw binary, as hex text or as a C header. ImageLoad must run first. It resets the
 * write counters, rotates the image and converts it to 32-bit pixels. It turns pixels grey where
 * the format needs it, quantizes each channel with a bit mask using one of three error-diffusion
 * kernels or plain truncation, and feeds every pixel in row order to PixelWrite, which packs them
 * into Pixels. The save methods only read the Pixels, ImageWidth, ImageHeight and outPutFormat
 * state left by the last ImageLoad, and ImageLoad also returns the quantized image for display.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text;


namespace Mivolix
{
    /// <summary>
    /// Holds the state of one conversion. The instance is reused, so every ImageLoad overwrites the
    /// buffer, sizes and format left by the previous call.
    /// </summary>
    class VelreniaImageConv
    {
        /// <summary>
        /// Packed output bytes. This stays a one-byte array until ImageLoad sizes it for a format
        /// in 0..8; for any other format ImageLoad leaves the previous array in place.
        /// </summary>
        byte[] Pixels { get; set; } = new byte[1];

        /// <summary>
        /// Position of the next pixel inside the current byte for packed formats: 0..1 for two
        /// pixels per byte, 0..3 for four, 0..7 for eight. Zero means the next pixel starts a new
        /// byte and assigns it instead of OR-ing into it.
        /// </summary>
        int PixelWriteCounter { get; set; }
        /// <summary>
        /// Index in Pixels of the byte being filled. It advances when a byte is full, or when a row
        /// ends part-way through a byte.
        /// </summary>
        int PixelWriteIndexCounter { get; set; }
        /// <summary>
        /// Pixels written since the last row padding. It is compared with the unpadded source width
        /// to detect a row that ends inside a byte.
        /// </summary>
        int PixelWriteLineCounter { get; set; }

        /// <summary>
        /// Row width in pixels, rounded up to whole bytes for the chosen format rather than the
        /// source width. This padded value is what all three save methods write.
        /// </summary>
        int ImageWidth { get; set; }
        int ImageHeight { get; set; }

        /// <summary>
        /// Output format index 0..8. ImageLoad sets it, and PixelWrite and all three save methods
        /// use it to choose the packing and the header values.
        /// </summary>
        int outPutFormat { get; set; }

        /// <summary>
        /// Must run before each new image so that packing starts at byte 0, bit 0 of the new
        /// buffer.
        /// </summary>
        private void Clear()
        {
            PixelWriteCounter= 0;
            PixelWriteIndexCounter = 0;
            PixelWriteLineCounter = 0;
        }

        /// <summary>
        /// Writes the optional header and then Pixels byte for byte. FileMode.Create replaces any
        /// existing file.
        /// </summary>
        public void SaveBinFile(string filename, bool header)
        {
            FileStream fs = new FileStream(filename, FileMode.Create);
            BinaryWriter w = new BinaryWriter(fs);


            // BinaryWriter stores each value little-endian: width, height and width again as
            // 16-bit words, then a 16-bit format code, then a 32-bit 12. Convert.ToUInt16 throws
            // OverflowException for a dimension above 65535.
            if (header)
            {
                w.Write(Convert.ToUInt16(ImageWidth));
                w.Write(Convert.ToUInt16(ImageHeight));
                w.Write(Convert.ToUInt16(ImageWidth));

                // The code written is 8 minus outPutFormat, so format 0 writes 8 and format 8
                // writes 0. An index outside 0..8 writes no code word, and the header shrinks from
                // 12 to 10 bytes.
                if (this.outPutFormat == 0)
                {
                    w.Write(Convert.ToUInt16(8));
                }
                else if (this.outPutFormat == 1)
                {
                    w.Write(Convert.ToUInt16(7));
                }
                else if (this.outPutFormat == 2)
                {
                    w.Write(Convert.ToUInt16(6));
                }
                else if (this.outPutFormat == 3)
                {
                    w.Write(Convert.ToUInt16(5));
                }
                else if (this.outPutFormat == 4)
                {
                    w.Write(Convert.ToUInt16(4));
                }
                else if (this.outPutFormat == 5)
                {
                    w.Write(Convert.ToUInt16(3));
                }
                else if (this.outPutFormat == 6)
                {
                    w.Write(Convert.ToUInt16(2));
                }
                else if (this.outPutFormat == 7)
                {
                    w.Write(Convert.ToUInt16(1));
                }
                else if (this.outPutFormat == 8)
                {
                    w.Write(Convert.ToUInt16(0));
                }
                w.Write(Convert.ToUInt32(12));

            }
            // No row separators are written, because PixelWrite already pads each row to whole
            // bytes.
            foreach (byte px in Pixels)
            {
                w.Write(px);
            }
            // Closing the writer flushes its buffered bytes to the file.
            w.Close();
            fs.Close();
        }


        /// <summary>
        /// Produces the same byte sequence as SaveBinFile, but as text, with one two-digit
        /// uppercase hex byte per CRLF-terminated line.
        /// </summary>
        public void SaveHexFile(string filename, bool header)
        {
            StringBuilder sb = new StringBuilder();

            if (header)
            {
                sb.Append(String.Format("{0:X2}\r\n", ImageWidth & 0xFF));
                sb.Append(String.Format("{0:X2}\r\n", (ImageWidth & 0xFF00) >> 8));
                sb.Append(String.Format("{0:X2}\r\n", ImageHeight & 0xFF));
                sb.Append(String.Format("{0:X2}\r\n", (ImageHeight & 0xFF00) >> 8));
                sb.Append(String.Format("{0:X2}\r\n", ImageWidth & 0xFF));
                sb.Append(String.Format("{0:X2}\r\n", (ImageWidth & 0xFF00) >> 8));

                // Writes the same 8-minus-index code as the binary file, followed by a zero high
                // byte.
                if ( this.outPutFormat == 0 ){
	              sb.Append(String.Format("{0:X2}\r\n", 8));
                  sb.Append(String.Format("{0:X2}\r\n", 0));
                }
                else if ( this.outPutFormat == 1 ){
	              sb.Append(String.Format("{0:X2}\r\n", 7));
                  sb.Append(String.Format("{0:X2}\r\n", 0));
                }
                else if ( this.outPutFormat == 2 ){
	              sb.Append(String.Format("{0:X2}\r\n", 6));
                  sb.Append(String.Format("{0:X2}\r\n", 0));
                }
                else if ( this.outPutFormat == 3 ){
	              sb.Append(String.Format("{0:X2}\r\n", 5));
                  sb.Append(String.Format("{0:X2}\r\n", 0));
                }
                else if ( this.outPutFormat == 4 ){
	              sb.Append(String.Format("{0:X2}\r\n", 4));
                  sb.Append(String.Format("{0:X2}\r\n", 0));
                }
                else if ( this.outPutFormat == 5 ){
	              sb.Append(String.Format("{0:X2}\r\n", 3));
                  sb.Append(String.Format("{0:X2}\r\n", 0));
                }
                else if ( this.outPutFormat == 6 ){
	              sb.Append(String.Format("{0:X2}\r\n", 2));
                  sb.Append(String.Format("{0:X2}\r\n", 0));
                }
                else if ( this.outPutFormat == 7 ){
	              sb.Append(String.Format("{0:X2}\r\n", 1));
                  sb.Append(String.Format("{0:X2}\r\n", 0));
                }
                else if ( this.outPutFormat == 8 ){
	              sb.Append(String.Format("{0:X2}\r\n", 0));
                  sb.Append(String.Format("{0:X2}\r\n", 0));
                }



                // The 32-bit 12 as four bytes, least significant first.
                sb.Append(String.Format("{0:X2}\r\n", 12));
                sb.Append(String.Format("{0:X2}\r\n", 0));
                sb.Append(String.Format("{0:X2}\r\n", 0));
                sb.Append(String.Format("{0:X2}\r\n", 0));

            }
            foreach (byte px in Pixels)
            {
                sb.Append(String.Format("{0:X2}", px));
                sb.Append("\r\n");
            }


            // WriteAllText replaces any existing file.
            File.WriteAllText(filename, sb.ToString());
        }


        /// <summary>
        /// Writes a C source header: a uint8_t array named after the file, optionally followed by a
        /// seVELRENIA_ImgStruct that points at it. The file name without its extension is used as-is as
        /// the C identifier.
        /// </summary>
        public void SaveHFile(string filename, bool header)
        {
            StringBuilder sb = new StringBuilder();


            // The full file name appears only in the leading C comment.
            string outfileName = Path.GetFileName(filename);

            string headerName = Path.GetFileNameWithoutExtension(filename);

            sb.Append("/* VELRENIAImgConv.exe C header generated file (");
            sb.Append(outfileName);
            sb.Append(") */ \n");

            sb.Append("const uint8_t ");
            sb.Append(headerName);
            sb.Append("_pxdata[] = {\r\n  ");



            // A line break goes after every ImageWidth bytes, not after every image row. For
            // packed formats one line therefore spans several rows: format 6 with a width of 16
            // uses 2 bytes per row, so each line holds 8 rows.
            int cnt = 0;
            foreach (byte px in Pixels)
            {
                cnt++;
                sb.Append(String.Format("0x{0:X2}, ", px));
                if (cnt == ImageWidth)
                {
                    sb.Append("\r\n  ");
                    cnt = 0;
                }
            }

            // The last element keeps its trailing comma, which C initializers allow.
            sb.Append("\r\n  }; \n\n");


            // The struct gets width, height, width again, an enum name chosen by outPutFormat, and
            // a pointer to the array above, in the same order as the binary header fields.
            if (header)
            {
                sb.Append("const seVELRENIA_ImgStruct ");
                sb.Append(headerName);
                sb.Append(" = {\n");
                sb.Append("  ");
                sb.Append(ImageWidth);
                sb.Append(", ");
                sb.Append(ImageHeight);
                sb.Append(", ");
                sb.Append(ImageWidth);
                sb.Append(", ");

                // Index 0 maps to the first enum name here but to code 8 in the binary header, so
                // the two outputs use different numbering for the same format.
                if (this.outPutFormat == 0)
                {
                    sb.Append("seVELRENIA_6BIT_COLOR,\n");
                }
                else if (this.outPutFormat == 1)
                {
                    sb.Append("seVELRENIA_SPI3BIT_COLOR,\n");
                }
                else if (this.outPutFormat == 2)
                {
                    sb.Append("seVELRENIA_SPI1BIT_BW, \n");
                }
                else if (this.outPutFormat == 3)
                {
                    sb.Append("seVELRENIA_8BPP_GRSCL, \n");
                }
                else if (this.outPutFormat == 4)
                {
                    sb.Append("seVELRENIA_4BPP_GRSCL, \n");
                }
                else if (this.outPutFormat == 5)
                {
                    sb.Append("seVELRENIA_2BPP_GRSCL, \n");
                }
                else if (this.outPutFormat == 6)
                {
                    sb.Append("seVELRENIA_1BPP_GRSCL, \n");
                }
                else if (this.outPutFormat == 7)
                {
                    sb.Append("seVELRENIA_2BBIT_BITMAP, \n");
                }
                else if (this.outPutFormat == 8)
                {
                    sb.Append("seVELRENIA_1BIT_BITMAP, \n");
                }


                // The struct refers to the pixel array by name, so in C the array has to be
                // declared earlier, as it is above.
                sb.Append("  (uint8_t *) ");
                sb.Append(headerName);
                sb.Append("_pxdata\n  };\n\n");

            }


            File.WriteAllText(filename, sb.ToString());

        }

        /// <summary>
        /// Packs one pixel into Pixels according to outPutFormat and advances the counters. The
        /// uint holds a Pbgra32 pixel as read on a little-endian machine: alpha in bits 31..24, red
        /// in 23..16, green in 15..8 and blue in 7..0. Within a byte the first pixel takes the
        /// lowest bits. width is the unpadded source width.
        /// </summary>
        void PixelWrite(int width, uint pixel)
        {
	        // One byte per pixel: the top two bits of A, R, G and B become bits 7-6, 5-4, 3-2 and
	        // 1-0. The pixel 0xFF8040C0 gives 11 10 01 11, which is 0xE7.
	        if ( this.outPutFormat == 0 ){
		        Pixels[PixelWriteIndexCounter] = System.Convert.ToByte( ( (pixel & 0xC0000000)>>24  | (pixel & 0xC00000)>>18
														       | ( pixel & 0xC000) >> 12 | ( pixel & 0xC0) >> 6   )  );
		        PixelWriteIndexCounter++;
	        }else if ( this.outPutFormat == 1 ){
		        // A row that ends inside a byte leaves that byte's high bits zero, and the next
		        // row starts a fresh byte. When the width fills whole bytes, the counter is 0
		        // here, so the line counter is never reset and keeps growing; rows then never need
		        // padding.
		        if ( PixelWriteLineCounter == width && PixelWriteCounter != 0 )
		        {
			        PixelWriteLineCounter = 0;
			        PixelWriteIndexCounter++;
			        PixelWriteCounter = 0;
		        }

		        // Uses the top bit of A, R, G and B. The first pixel goes in bits 3..0, and the
		        // second is OR-ed into bits 7..4 to complete the byte.
		        if ( PixelWriteCounter == 0 )
		        {
			        Pixels[PixelWriteIndexCounter] = System.Convert.ToByte( ( (pixel & 0x80000000)>>28 | (pixel & 0x800000)>>21
							         | (pixel & 0x8000) >> 14 | (pixel & 0x80) >> 7  )  );
			        PixelWriteCounter ++;
		        }else{
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( ( (pixel & 0x80000000)>>24 | (pixel & 0x800000)>>17
							         | (pixel & 0x8000) >> 10 | (pixel & 0x80) >> 3   )  );
			        PixelWriteCounter = 0;
			        PixelWriteIndexCounter++;
		        }
	        }else if ( this.outPutFormat == 2 ){
		        if ( PixelWriteLineCounter == width && PixelWriteCounter != 0 )
		        {
			        PixelWriteLineCounter = 0;
			        PixelWriteIndexCounter++;
			        PixelWriteCounter = 0;
		        }

		        // Two bits per pixel, with A's top bit above B's top bit, four pixels per byte,
		        // starting at bits 1..0 and ending at bits 7..6. Blue alone carries the grey level
		        // because ImageLoad copies grey into R, G and B.
		        if ( PixelWriteCounter == 0 )
		        {
			        Pixels[PixelWriteIndexCounter] = System.Convert.ToByte( ( (pixel & 0x80000000)>>30 | (pixel & 0x80)>>7  )  );
			        PixelWriteCounter ++;
		        }else if ( PixelWriteCounter == 1 ){
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( ( (pixel & 0x80000000)>>28 | (pixel & 0x80)>>5 )  );
			        PixelWriteCounter ++;
		        }else if ( PixelWriteCounter == 2 ){
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( ( (pixel & 0x80000000)>>26 | (pixel & 0x80)>>3  )  );
			        PixelWriteCounter ++;
		        }else{
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( ( (pixel & 0x80000000)>>24 | (pixel & 0x80)>>1   )  );
			        PixelWriteCounter = 0;
			        PixelWriteIndexCounter++;
		        }
	        }else if ( this.outPutFormat == 3 ){
		        // The whole low byte, which holds the grey value left in blue.
		        Pixels[PixelWriteIndexCounter] = System.Convert.ToByte( pixel & 0xFF );
		        PixelWriteIndexCounter++;
	        }else if ( this.outPutFormat == 4 ){
		        if ( PixelWriteLineCounter == width && PixelWriteCounter != 0 )
		        {
			        PixelWriteLineCounter = 0;
			        PixelWriteIndexCounter++;
			        PixelWriteCounter = 0;
		        }

		        // The high nibble of blue: the first pixel goes in the low nibble and the second
		        // in the high nibble.
		        if ( PixelWriteCounter == 0 ){
			        Pixels[PixelWriteIndexCounter] = System.Convert.ToByte( (pixel & 0xF0) >> 4 );
			        PixelWriteCounter ++;
		        }else{
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( pixel & 0xF0);
			        PixelWriteCounter = 0;
			        PixelWriteIndexCounter ++;
		        }
	        }else if ( (this.outPutFormat == 5 ) || (this.outPutFormat == 7 ) ){
		        if ( PixelWriteLineCounter == width && PixelWriteCounter != 0 )
		        {
			        PixelWriteLineCounter = 0;
			        PixelWriteIndexCounter++;
			        PixelWriteCounter = 0;
		        }

		        // The top two bits of blue, four pixels per byte; the first pixel lands in bits
		        // 1..0.
		        if ( PixelWriteCounter == 0 ){
			        Pixels[PixelWriteIndexCounter] = System.Convert.ToByte( (pixel & 0xC0) >> 6 );
			        PixelWriteCounter ++;
		        }else if ( PixelWriteCounter == 1 ){
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( (pixel & 0xC0) >> 4 );
			        PixelWriteCounter ++;
		        }else if ( PixelWriteCounter == 2 ){
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( (pixel & 0xC0) >> 2 );
			        PixelWriteCounter ++;
		        }else{
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( pixel & 0xC0);
			        PixelWriteCounter = 0;
			        PixelWriteIndexCounter ++;
		        }
	        }else if ( (this.outPutFormat == 6 ) || (this.outPutFormat == 8 ) ) {

		        if ( PixelWriteLineCounter == width && PixelWriteCounter != 0 )
		        {
			        PixelWriteLineCounter = 0;
			        PixelWriteIndexCounter++;
			        PixelWriteCounter = 0;
		        }

		        // The top bit of blue, eight pixels per byte; pixel k of each group lands in bit
		        // k.
		        if ( PixelWriteCounter == 0 ){
			        Pixels[PixelWriteIndexCounter] = System.Convert.ToByte( (pixel & 0x80) >> 7 );
			        PixelWriteCounter ++;
		        }else if ( PixelWriteCounter == 1 ){
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( (pixel & 0x80) >> 6 );
			        PixelWriteCounter ++;
		        }else if ( PixelWriteCounter == 2 ){
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( (pixel & 0x80) >> 5 );
			        PixelWriteCounter ++;
		        }else if ( PixelWriteCounter == 3 ){
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( (pixel & 0x80) >> 4 );
			        PixelWriteCounter ++;
		        }else if ( PixelWriteCounter == 4 ){
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( (pixel & 0x80) >> 3 );
			        PixelWriteCounter ++;
		        }else if ( PixelWriteCounter == 5 ){
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( (pixel & 0x80) >> 2 );
			        PixelWriteCounter ++;
		        }else if ( PixelWriteCounter == 6 ){
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( (pixel & 0x80) >> 1 );
			        PixelWriteCounter ++;
		        }else{
			        Pixels[PixelWriteIndexCounter] |= System.Convert.ToByte( pixel & 0x80);
			        PixelWriteCounter = 0;
			        PixelWriteIndexCounter ++;
		        }
		    }
	        // Counted for every format, although only the packed branches read it.
	        PixelWriteLineCounter ++;
        }

        /// <summary>
        /// Round-trips the bitmap through an in-memory PNG. OnLoad makes EndInit decode the whole
        /// stream, so the stream can be disposed when the using block ends. Freeze makes the result
        /// immutable, so it can be used from other threads.
        /// </summary>
        BitmapImage ConvertWriteableBitmapToBitmapImage(WriteableBitmap wbm)
        {
            BitmapImage bmp = new BitmapImage();
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(wbm));
                encoder.Save(stream);
                // Rewinds the stream so the decoder reads the PNG from its start.
                stream.Position = 0;

                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();
                bmp.Freeze();
            }

            return bmp;
        }

        /// <summary>
        /// Loads fileName, rotates it by angle degrees, quantizes it for Format with the kernel
        /// chosen by Filter, fills Pixels and returns the quantized preview. Filter 0, 1 and 2
        /// select a diffusion kernel, and any other value selects plain truncation. Format is also
        /// stored in outPutFormat for later saves.
        /// </summary>
        public BitmapImage ImageLoad(string fileName,int angle,int Format,int Filter)
        {
            // The counters must start at zero, because PixelWrite otherwise continues from
            // wherever the previous image stopped.
            Clear();
            this.outPutFormat = Format;


	        // Source and Transform are set between BeginInit and EndInit, and the rotation is
	        // applied at EndInit.
	        TransformedBitmap src = new TransformedBitmap();
	        src.BeginInit();
	        // Converting to Pbgra32 gives four bytes per pixel, so each pixel can be copied as one
	        // uint. Pbgra32 is premultiplied, so the colour values of partly transparent pixels
	        // are already scaled by alpha.
	        src.Source= new WriteableBitmap(new FormatConvertedBitmap(new BitmapImage(new Uri(fileName)), PixelFormats.Pbgra32,null, 0));
	
	        src.Transform= new RotateTransform(angle);
	
	        src.EndInit();

	        // Width and height are read after rotation, so a 90 degree turn swaps them.
	        int h= src.PixelHeight;
	        int w= src.PixelWidth;
	        // Row-major layout: the pixel in row i and column j is at j + i * w, and the stride is
	        // 4 bytes times w.
	        System.UInt32[] rtdata= new System.UInt32[h * w];
	        int stride = 4 * w;
	        src.CopyPixels( rtdata, stride, 0);


	        int tmp_r=0,tmp_g=0,tmp_b=0;
	        // mask keeps only the bits the format stores per channel. AND-ing with it truncates a
	        // value downward; for example, 200 & 0xC0 = 192.
	        uint mask=0xFF;

	        // Rows are padded to whole bytes. For Format 2, w = 10 gives extended_width = 12 and 3
	        // bytes per row, matching the 10 pixels PixelWrite packs plus its end-of-row padding.
	        int extended_width=w;

	        // A Format outside 0..8 matches no branch: Pixels keeps its old array, mask stays
	        // 0xFF, and PixelWrite stores nothing.
	        if ( Format == 0 ){
                this.Pixels = new byte[extended_width*h];
		        mask=0xC0;
	        }else if ( Format == 1 ){
                //Round up(width/2)*2 SPI 3bit Color
		        extended_width = (int)(System.Math.Ceiling(System.Convert.ToDouble(extended_width)/2))*2;
                this.Pixels = new byte[extended_width*h/2];
		        mask=0x80;
	        }else if ( Format == 2 ){
                //Round up(width/4)*4 SPI 1bit B/W
		        extended_width = (int)(System.Math.Ceiling(System.Convert.ToDouble(extended_width)/4))*4;
                this.Pixels = new byte[extended_width*h/4];
		        mask=0x80;
	        }else if ( Format == 3 ){
                this.Pixels = new byte[extended_width*h];
		        mask=0xFF;
	        }else if ( Format == 4 ){
                //Round up(width/2)*2 4bit grayscale 
		        extended_width = (int)(System.Math.Ceiling(System.Convert.ToDouble(extended_width)/2))*2;
                this.Pixels = new byte[extended_width*h/2];
		        mask=0xF0;
	        }else if ( (Format == 5) || (Format == 7) ){
                //Round up(width/4)*4 2bit grayscale, 2bit bitmap
		        extended_width = (int)(System.Math.Ceiling(System.Convert.ToDouble(extended_width)/4))*4;
                this.Pixels = new byte[extended_width*h/4];
		        mask=0xC0;
	        }else if ( (Format == 6) || (Format == 8) ){
                //Round up(width/8)*8 1bit grayscale, 1bit bitmap
		        extended_width = (int)(System.Math.Ceiling(System.Convert.ToDouble(extended_width)/8))*8;
                this.Pixels = new byte[extended_width*h/8];
		        mask=0x80;
	        }


            // The headers and the C output record this padded width, not w.
            this.ImageWidth = extended_width;
	        this.ImageHeight = h;


	        // Floyd–Steinberg diffusion. Row h-1 and column w-1 are never the current pixel. They
	        // are greyed and masked when they receive error, in the j == w-2 and i == h-2
	        // branches.
	        if ( Filter == 0 ){
		        for (int i = 0; i < h - 1; i++){
			        for (int j = 0; j < w - 1; j++){
                        // oldPixel keeps the value from before masking, so the truncation error
                        // can be measured.
                        _pixel oldPixel = new _pixel(rtdata[j + i * w]);
                        _pixel newPixel = new _pixel(rtdata[j + i * w]);
                        _pixel pixel_right, pixel_bottomleft, pixel_bottom, pixel_bottomright;

				        if ( Format != 0 && Format != 1 ){
					        // Grey uses the weights 0.299, 0.587 and 0.114. Alpha is left as it
					        // is, but it is still masked below.
					        uint tmpgray = System.Convert.ToUInt32(newPixel.R * 0.299 + newPixel.G * 0.587 + newPixel.B * 0.114);
					        newPixel.R = tmpgray;
					        newPixel.G = tmpgray;
					        newPixel.B = tmpgray;
					        oldPixel.R = tmpgray;
					        oldPixel.G = tmpgray;
					        oldPixel.B = tmpgray;
				        }
				        // Alpha is masked too, but its loss is not diffused; only the R, G and B
				        // errors are.
				        newPixel.A &= mask;
				        newPixel.R &= mask;
				        newPixel.G &= mask;
				        newPixel.B &= mask;
				        rtdata[j + i * w] = newPixel.getARGB();

				        // Masking only clears bits, so each error is never negative and diffusion
				        // only ever adds. With mask 0x80, grey 200 becomes 128, an error of 72.
				        // Right gets 72*7/16 = 31, below-left 13, below 22 and below-right 4, so
				        // integer division loses 2 of the 72.
				        tmp_r = (System.Convert.ToInt32(oldPixel.R) - System.Convert.ToInt32(newPixel.R));
				        tmp_g = (System.Convert.ToInt32(oldPixel.G) - System.Convert.ToInt32(newPixel.G));
				        tmp_b = (System.Convert.ToInt32(oldPixel.B) - System.Convert.ToInt32(newPixel.B));
				        /*		7
				         *		3 5 1
				         *		(1/16)
				         */
				        pixel_right = new _pixel(rtdata[j + 1 + i * w]);
				        // At j = 0 this reads the last pixel of row i instead of a left neighbour.
				        // The value is only written back when j > 0.
				        pixel_bottomleft = new _pixel(rtdata[j - 1 + (i + 1) * w]);
				        pixel_bottom = new _pixel(rtdata[j + (i + 1) * w]);
				        pixel_bottomright = new _pixel(rtdata[j + 1 + (i + 1) * w]);

				        pixel_right.R = System.Convert.ToUInt32(pixel_right.R + tmp_r * 7 / 16);
				        pixel_bottomleft.R = System.Convert.ToUInt32(pixel_bottomleft.R + tmp_r * 3 / 16);
				        pixel_bottom.R = System.Convert.ToUInt32(pixel_bottom.R + tmp_r * 5 / 16);
				        pixel_bottomright.R = System.Convert.ToUInt32(pixel_bottomright.R + tmp_r / 16);

				        pixel_right.G = System.Convert.ToUInt32(pixel_right.G + tmp_g * 7 / 16);
				        pixel_bottomleft.G = System.Convert.ToUInt32(pixel_bottomleft.G + tmp_g * 3 / 16);
				        pixel_bottom.G = System.Convert.ToUInt32(pixel_bottom.G + tmp_g * 5 / 16);
				        pixel_bottomright.G = System.Convert.ToUInt32(pixel_bottomright.G + tmp_g / 16);

				        pixel_right.B = System.Convert.ToUInt32(pixel_right.B + tmp_b * 7 / 16);
				        pixel_bottomleft.B = System.Convert.ToUInt32(pixel_bottomleft.B + tmp_b * 3 / 16);
				        pixel_bottom.B = System.Convert.ToUInt32(pixel_bottom.B + tmp_b * 5 / 16);
				        pixel_bottomright.B = System.Convert.ToUInt32(pixel_bottomright.B + tmp_b / 16);

				        // Column w-1 is never visited as the current pixel, so it is greyed and
				        // masked here whenever the last visited column passes error to it.
				        if ( j == (w -   2) ){
					        if ( Format != 0 && Format != 1 ){
                                uint tmpgray = System.Convert.ToUInt32(pixel_right.R * 0.299 + pixel_right.G * 0.587 + pixel_right.B * 0.114);
						        pixel_right.R = tmpgray;
						        pixel_right.G = tmpgray;
						        pixel_right.B = tmpgray;
						        //Edgr Line Clear
					        }
					        pixel_right.A &= mask;
					        pixel_right.R &= mask;
					        pixel_right.G &= mask;
					        pixel_right.B &= mask;
				        }
				        // The last row only receives error. Each neighbour below is re-greyed and
				        // masked when it is updated on row h-2, so later diffusion into it starts
				        // from a quantized value, and the error from that masking is not passed
				        // on.
				        if ( i == ( h-2 ) ){
					        if ( Format != 0 && Format != 1 ){
						        //Pseudo Grayscale
						        uint tmpgray = System.Convert.ToUInt32(pixel_bottomleft.R * 0.299 + pixel_bottomleft.G * 0.587 + pixel_bottomleft.B * 0.114);
						        pixel_bottomleft.R = tmpgray;
						        pixel_bottomleft.G = tmpgray;
						        pixel_bottomleft.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottom.R * 0.299 + pixel_bottom.G * 0.587 + pixel_bottom.B * 0.114);
						        pixel_bottom.R = tmpgray;
						        pixel_bottom.G = tmpgray;
						        pixel_bottom.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomright.R * 0.299 + pixel_bottomright.G * 0.587 + pixel_bottomright.B * 0.114);
						        pixel_bottomright.R = tmpgray;
						        pixel_bottomright.G = tmpgray;
						        pixel_bottomright.B = tmpgray;
						        //Edgr Line Clear
					        }
					        pixel_bottomleft.A &= mask;
					        pixel_bottomleft.R &= mask;
					        pixel_bottomleft.G &= mask;
					        pixel_bottomleft.B &= mask;
					        pixel_bottom.A &= mask;
					        pixel_bottom.R &= mask;
					        pixel_bottom.G &= mask;
					        pixel_bottom.B &= mask;
					        pixel_bottomright.A &= mask;
					        pixel_bottomright.R &= mask;
					        pixel_bottomright.G &= mask;
					        pixel_bottomright.B &= mask;
				        }
				        // Writing back in place is what carries error forward, since later
				        // iterations read these updated neighbours.
				        rtdata[j + 1 + i * w] = pixel_right.getARGB();
				        // In the first column there is no pixel below-left; j - 1 would wrap to the
				        // end of the row above, so that share of the error is dropped.
				        if ( j > 0 ) rtdata[j - 1 + (i + 1) * w] = pixel_bottomleft.getARGB();
				        rtdata[j + (i + 1) * w] = pixel_bottom.getARGB();
				        rtdata[j + 1 + (i + 1) * w] = pixel_bottomright.getARGB();
			        }
		        }
	        }else if ( Filter == 1 ){
		        // Jarvis–Judice–Ninke diffusion over 12 neighbours, spanning the next two columns
		        // to the right and the two rows below, with weights summing to 48. The last two
		        // rows and columns are never the current pixel; they are quantized in the j == w-3
		        // and i == h-3 branches.
		        for (int i = 0; i < h - 2 ; i++){
			        for (int j = 0; j < w - 2; j++){
                        _pixel oldPixel = new _pixel(rtdata[j + i * w]);
                        _pixel newPixel = new _pixel(rtdata[j + i * w]);
                        _pixel pixel_right_1, pixel_right_2, pixel_bottomleft_2, pixel_bottomleft_1, pixel_bottom, pixel_bottomright_1, pixel_bottomright_2,
                            pixel_bottomleft_s2, pixel_bottomleft_s1, pixel_bottom_s, pixel_bottomright_s1, pixel_bottomright_s2;

                        if (Format != 0 && Format != 1)
                        {
                            uint tmpgray = System.Convert.ToUInt32(newPixel.R * 0.299 + newPixel.G * 0.587 + newPixel.B * 0.114);
                            newPixel.R = tmpgray;
                            newPixel.G = tmpgray;
                            newPixel.B = tmpgray;
                            oldPixel.R = tmpgray;
                            oldPixel.G = tmpgray;
                            oldPixel.B = tmpgray;
                        }
                        newPixel.A &= mask;
                        newPixel.R &= mask;
                        newPixel.G &= mask;
                        newPixel.B &= mask;
                        rtdata[j + i * w] = newPixel.getARGB();

                        tmp_r = (System.Convert.ToInt32(oldPixel.R) - System.Convert.ToInt32(newPixel.R));
                        tmp_g = (System.Convert.ToInt32(oldPixel.G) - System.Convert.ToInt32(newPixel.G));
                        tmp_b = (System.Convert.ToInt32(oldPixel.B) - System.Convert.ToInt32(newPixel.B));


				        /*	     	 X 7 5	
					     *	3 5 7 5 3 
					     *	1 3 5 3 1
					     *	(1/48)
				         */
				        pixel_right_1 = new _pixel(rtdata[j + 1 + i * w]);
				        pixel_right_2 = new _pixel(rtdata[j + 2 + i * w]);
				
				        // For j < 2 the left offsets fall into the end of earlier rows. Those
				        // reads are discarded because the matching writes below are guarded by j >
				        // 1 and j > 0.
				        pixel_bottomleft_2 = new _pixel(rtdata[j - 2 + (i + 1) * w]);
				        pixel_bottomleft_1 = new _pixel(rtdata[j - 1 + (i + 1) * w]);
				        pixel_bottom = new _pixel(rtdata[j + (i + 1) * w]);
				        pixel_bottomright_1 = new _pixel(rtdata[j + 1 + (i + 1) * w]);
				        pixel_bottomright_2 = new _pixel(rtdata[j + 2 + (i + 1) * w]);
				
				        pixel_bottomleft_s2 = new _pixel(rtdata[j - 2 + (i + 2) * w]);
				        pixel_bottomleft_s1 = new _pixel(rtdata[j - 1 + (i + 2) * w]);
				        pixel_bottom_s = new _pixel(rtdata[j + (i + 2) * w]);
				        pixel_bottomright_s1 = new _pixel(rtdata[j + 1 + (i + 2) * w]);
				        pixel_bottomright_s2 = new _pixel(rtdata[j + 2 + (i + 2) * w]);

				
				        // Each share uses integer division, as in filter 0. An error of 72 gives
				        // 10 to the right neighbour (72*7/48) and 1 to the far bottom-left one
				        // (72/48).
				        pixel_right_1.R = System.Convert.ToUInt32(pixel_right_1.R + tmp_r * 7/ 48);
				        pixel_right_2.R = System.Convert.ToUInt32(pixel_right_2.R + tmp_r * 5/ 48);
				        pixel_bottomleft_2.R = System.Convert.ToUInt32(pixel_bottomleft_2.R + tmp_r *3 / 48);
				        pixel_bottomleft_s2.R = System.Convert.ToUInt32(pixel_bottomleft_s2.R + tmp_r * 1/ 48);
				        pixel_bottomleft_1.R = System.Convert.ToUInt32(pixel_bottomleft_1.R + tmp_r * 5/ 48);
				        pixel_bottomleft_s1.R = System.Convert.ToUInt32(pixel_bottomleft_s1.R + tmp_r * 3/ 48);
				        pixel_bottom.R = System.Convert.ToUInt32(pixel_bottom.R + tmp_r * 7/ 48);
				        pixel_bottom_s.R = System.Convert.ToUInt32(pixel_bottom_s.R + tmp_r * 5/ 48);
				        pixel_bottomright_1.R = System.Convert.ToUInt32(pixel_bottomright_1.R + tmp_r * 5/ 48);
				        pixel_bottomright_s1.R = System.Convert.ToUInt32(pixel_bottomright_s1.R + tmp_r * 3/ 48);
				        pixel_bottomright_2.R = System.Convert.ToUInt32(pixel_bottomright_2.R + tmp_r * 3/ 48);
				        pixel_bottomright_s2.R = System.Convert.ToUInt32(pixel_bottomright_s2.R + tmp_r / 48);

				
				        pixel_right_1.G = System.Convert.ToUInt32(pixel_right_1.G + tmp_g * 7/ 48);
				        pixel_right_2.G = System.Convert.ToUInt32(pixel_right_2.G + tmp_g * 5/ 48);
				        pixel_bottomleft_2.G = System.Convert.ToUInt32(pixel_bottomleft_2.G + tmp_g *3 / 48);
				        pixel_bottomleft_s2.G = System.Convert.ToUInt32(pixel_bottomleft_s2.G + tmp_g * 1/ 48);
				        pixel_bottomleft_1.G = System.Convert.ToUInt32(pixel_bottomleft_1.G + tmp_g * 5/ 48);
				        pixel_bottomleft_s1.G = System.Convert.ToUInt32(pixel_bottomleft_s1.G + tmp_g * 3/ 48);
				        pixel_bottom.G = System.Convert.ToUInt32(pixel_bottom.G + tmp_g * 7/ 48);
				        pixel_bottom_s.G = System.Convert.ToUInt32(pixel_bottom_s.G + tmp_g * 5/ 48);
				        pixel_bottomright_1.G = System.Convert.ToUInt32(pixel_bottomright_1.G + tmp_g * 5/ 48);
				        pixel_bottomright_s1.G = System.Convert.ToUInt32(pixel_bottomright_s1.G + tmp_g * 3/ 48);
				        pixel_bottomright_2.G = System.Convert.ToUInt32(pixel_bottomright_2.G + tmp_g * 3/ 48);
				        pixel_bottomright_s2.G = System.Convert.ToUInt32(pixel_bottomright_s2.G + tmp_g / 48);


				        pixel_right_1.B = System.Convert.ToUInt32(pixel_right_1.B + tmp_b * 7/ 48);
				        pixel_right_2.B = System.Convert.ToUInt32(pixel_right_2.B + tmp_b * 5/ 48);
				        pixel_bottomleft_2.B = System.Convert.ToUInt32(pixel_bottomleft_2.B + tmp_b *3 / 48);
				        pixel_bottomleft_s2.B = System.Convert.ToUInt32(pixel_bottomleft_s2.B + tmp_b * 1/ 48);
				        pixel_bottomleft_1.B = System.Convert.ToUInt32(pixel_bottomleft_1.B + tmp_b * 5/ 48);
				        pixel_bottomleft_s1.B = System.Convert.ToUInt32(pixel_bottomleft_s1.B + tmp_b * 3/ 48);
				        pixel_bottom.B = System.Convert.ToUInt32(pixel_bottom.B + tmp_b * 7/ 48);
				        pixel_bottom_s.B = System.Convert.ToUInt32(pixel_bottom_s.B + tmp_b * 5/ 48);
				        pixel_bottomright_1.B = System.Convert.ToUInt32(pixel_bottomright_1.B + tmp_b * 5/ 48);
				        pixel_bottomright_s1.B = System.Convert.ToUInt32(pixel_bottomright_s1.B + tmp_b * 3/ 48);
				        pixel_bottomright_2.B = System.Convert.ToUInt32(pixel_bottomright_2.B + tmp_b * 3/ 48);
				        pixel_bottomright_s2.B = System.Convert.ToUInt32(pixel_bottomright_s2.B + tmp_b / 48);

				        // Columns w-2 and w-1 only receive error. They are greyed and masked when
				        // the last visited column updates them.
				        if ( j == (w-3) ){
					        pixel_right_2.A &= mask;
					        if ( Format != 0 && Format != 1 ){
						        //Pseudo Grayscale
						        uint tmpgray = System.Convert.ToUInt32(pixel_right_1.R * 0.299 + pixel_right_1.G * 0.587 + pixel_right_1.B * 0.114);
						        pixel_right_1.R = tmpgray;
						        pixel_right_1.G = tmpgray;
						        pixel_right_1.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_right_2.R * 0.299 + pixel_right_2.G * 0.587 + pixel_right_2.B * 0.114);
						        pixel_right_2.R = tmpgray;
						        pixel_right_2.G = tmpgray;
						        pixel_right_2.B = tmpgray;
						        //Edgr Line Clear
					        }
					        pixel_right_1.A &= mask;
					        pixel_right_1.R &= mask;
					        pixel_right_1.G &= mask;
					        pixel_right_1.B &= mask;
					        pixel_right_2.A &= mask;
					        pixel_right_2.R &= mask;
					        pixel_right_2.G &= mask;
					        pixel_right_2.B &= mask;

				        }	
				        // Rows h-2 and h-1 get the same treatment while i is on the last visited
				        // row.
				        if ( i == (h-3) ){
					        if ( Format != 0 && Format != 1 ){
						        uint tmpgray = System.Convert.ToUInt32(pixel_bottomleft_1.R * 0.299 + pixel_bottomleft_1.G * 0.587 + pixel_bottomleft_1.B * 0.114);
						        pixel_bottomleft_1.R = tmpgray;
						        pixel_bottomleft_1.G = tmpgray;
						        pixel_bottomleft_1.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomleft_s1.R * 0.299 + pixel_bottomleft_s1.G * 0.587 + pixel_bottomleft_s1.B * 0.114);
						        pixel_bottomleft_s1.R = tmpgray;
						        pixel_bottomleft_s1.G = tmpgray;
						        pixel_bottomleft_s1.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomleft_2.R * 0.299 + pixel_bottomleft_2.G * 0.587 + pixel_bottomleft_2.B * 0.114);
						        pixel_bottomleft_2.R = tmpgray;
						        pixel_bottomleft_2.G = tmpgray;
						        pixel_bottomleft_2.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomleft_s2.R * 0.299 + pixel_bottomleft_s2.G * 0.587 + pixel_bottomleft_s2.B * 0.114);
						        pixel_bottomleft_s2.R = tmpgray;
						        pixel_bottomleft_s2.G = tmpgray;
						        pixel_bottomleft_s2.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottom.R * 0.299 + pixel_bottom.G * 0.587 + pixel_bottom.B * 0.114);
						        pixel_bottom.R = tmpgray;
						        pixel_bottom.G = tmpgray;
						        pixel_bottom.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottom_s.R * 0.299 + pixel_bottom_s.G * 0.587 + pixel_bottom_s.B * 0.114);
						        pixel_bottom_s.R = tmpgray;
						        pixel_bottom_s.G = tmpgray;
						        pixel_bottom_s.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomright_1.R * 0.299 + pixel_bottomright_1.G * 0.587 + pixel_bottomright_1.B * 0.114);
						        pixel_bottomright_1.R = tmpgray;
						        pixel_bottomright_1.G = tmpgray;
						        pixel_bottomright_1.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomright_s1.R * 0.299 + pixel_bottomright_s1.G * 0.587 + pixel_bottomright_s1.B * 0.114);
						        pixel_bottomright_s1.R = tmpgray;
						        pixel_bottomright_s1.G = tmpgray;
						        pixel_bottomright_s1.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomright_2.R * 0.299 + pixel_bottomright_2.G * 0.587 + pixel_bottomright_2.B * 0.114);
						        pixel_bottomright_2.R = tmpgray;
						        pixel_bottomright_2.G = tmpgray;
						        pixel_bottomright_2.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomright_s2.R * 0.299 + pixel_bottomright_s2.G * 0.587 + pixel_bottomright_s2.B * 0.114);
						        pixel_bottomright_s2.R = tmpgray;
						        pixel_bottomright_s2.G = tmpgray;
						        pixel_bottomright_s2.B = tmpgray;
						        //Edgr Line Clear
					        }
					        pixel_bottomleft_1.A &= mask;
					        pixel_bottomleft_s1.A &= mask;
					        pixel_bottomleft_2.A &= mask;
					        pixel_bottomleft_s2.A &= mask;
					        pixel_bottom.A &= mask;
					        pixel_bottom_s.A &= mask;
					        pixel_bottomright_1.A &= mask;
					        pixel_bottomright_s1.A &= mask;
					        pixel_bottomright_2.A &= mask;
					        pixel_bottomright_s2.A &= mask;
					        pixel_bottomleft_1.R &= mask;
					        pixel_bottomleft_s1.R &= mask;
					        pixel_bottomleft_2.R &= mask;
					        pixel_bottomleft_s2.R &= mask;
					        pixel_bottom.R &= mask;
					        pixel_bottom_s.R &= mask;
					        pixel_bottomright_1.R &= mask;
					        pixel_bottomright_s1.R &= mask;
					        pixel_bottomright_2.R &= mask;
					        pixel_bottomright_s2.R &= mask;
					        pixel_bottomleft_1.G &= mask;
					        pixel_bottomleft_s1.G &= mask;
					        pixel_bottomleft_2.G &= mask;
					        pixel_bottomleft_s2.G &= mask;
					        pixel_bottom.G &= mask;
					        pixel_bottom_s.G &= mask;
					        pixel_bottomright_1.G &= mask;
					        pixel_bottomright_s1.G &= mask;
					        pixel_bottomright_2.G &= mask;
					        pixel_bottomright_s2.G &= mask;
					        pixel_bottomleft_1.B &= mask;
					        pixel_bottomleft_s1.B &= mask;
					        pixel_bottomleft_2.B &= mask;
					        pixel_bottomleft_s2.B &= mask;
					        pixel_bottom.B &= mask;
					        pixel_bottom_s.B &= mask;
					        pixel_bottomright_1.B &= mask;
					        pixel_bottomright_s1.B &= mask;
					        pixel_bottomright_2.B &= mask;
					        pixel_bottomright_s2.B &= mask;
				        }
				        // Every neighbour is stored back so that the following pixels read the
				        // diffused values.
				        rtdata[j + 1 + i * w] = pixel_right_1.getARGB();
				        rtdata[j + 2 + i * w] = pixel_right_2.getARGB();
				        if ( j > 1 ) rtdata[j - 2 + (i + 1) * w] = pixel_bottomleft_2.getARGB();
				        if ( j > 0 ) rtdata[j - 1 + (i + 1) * w] = pixel_bottomleft_1.getARGB();
				        rtdata[j + (i + 1) * w] = pixel_bottom.getARGB();
				        rtdata[j + 1 + (i + 1) * w] = pixel_bottomright_1.getARGB();
				        rtdata[j + 2 + (i + 1) * w] = pixel_bottomright_2.getARGB();
				        if ( j > 1 ) rtdata[j - 2 + (i + 2) * w] = pixel_bottomleft_s2.getARGB();
				        if ( j > 0 ) rtdata[j - 1 + (i + 2) * w] = pixel_bottomleft_s1.getARGB();
				        rtdata[j + (i + 2) * w] = pixel_bottom_s.getARGB();
				        rtdata[j + 1 + (i + 2) * w] = pixel_bottomright_s1.getARGB();
				        rtdata[j + 2 + (i + 2) * w] = pixel_bottomright_s2.getARGB();

			        }
		        }
	        }else if ( Filter == 2 ){
		        // Burkes diffusion: seven neighbours in the current and next row, with weights 8,
		        // 4 and 2, 4, 8, 4, 2 summing to 32. Rows run to h-2 and columns to w-3.
		        for (int i = 0; i < h - 1 ; i++){
			        for (int j = 0; j < w - 2; j++){
                        _pixel oldPixel = new _pixel(rtdata[j + i * w]);
                        _pixel newPixel = new _pixel(rtdata[j + i * w]);
                        _pixel pixel_right_1, pixel_right_2, pixel_bottomleft_2, pixel_bottomleft_1, pixel_bottom, pixel_bottomright_1, pixel_bottomright_2;

                        if (Format != 0 && Format != 1)
                        {
                            uint tmpgray = System.Convert.ToUInt32(newPixel.R * 0.299 + newPixel.G * 0.587 + newPixel.B * 0.114);
                            newPixel.R = tmpgray;
                            newPixel.G = tmpgray;
                            newPixel.B = tmpgray;
                            oldPixel.R = tmpgray;
                            oldPixel.G = tmpgray;
                            oldPixel.B = tmpgray;
                        }
                        newPixel.A &= mask;
                        newPixel.R &= mask;
                        newPixel.G &= mask;
                        newPixel.B &= mask;
                        rtdata[j + i * w] = newPixel.getARGB();

                        tmp_r = (System.Convert.ToInt32(oldPixel.R) - System.Convert.ToInt32(newPixel.R));
                        tmp_g = (System.Convert.ToInt32(oldPixel.G) - System.Convert.ToInt32(newPixel.G));
                        tmp_b = (System.Convert.ToInt32(oldPixel.B) - System.Convert.ToInt32(newPixel.B));



				        /*	     	  X 8 4	
					     *	  2 4 8 4 2 
					     *	(1/32)
				         */
				        pixel_right_1 = new _pixel(rtdata[j + 1 + i * w]);
				        pixel_right_2 = new _pixel(rtdata[j + 2 + i * w]);
				        pixel_bottomleft_2 = new _pixel(rtdata[j - 2 + (i + 1) * w]);
				        pixel_bottomleft_1 = new _pixel(rtdata[j - 1 + (i + 1) * w]);
				        pixel_bottom = new _pixel(rtdata[j + (i + 1) * w]);
				        pixel_bottomright_1 = new _pixel(rtdata[j + 1 + (i + 1) * w]);
				        pixel_bottomright_2 = new _pixel(rtdata[j + 2 + (i + 1) * w]);

				
				        // With an error of 72, right and below each get 72*8/32 = 18, the
				        // neighbours weighted 4 get 9, and those weighted 2 get 4.
				        pixel_right_1.R = System.Convert.ToUInt32(pixel_right_1.R + tmp_r * 8 / 32);
				        pixel_right_2.R = System.Convert.ToUInt32(pixel_right_2.R + tmp_r * 4 / 32);
				        pixel_bottomleft_2.R = System.Convert.ToUInt32(pixel_bottomleft_2.R + tmp_r * 2 / 32);
				        pixel_bottomleft_1.R = System.Convert.ToUInt32(pixel_bottomleft_1.R + tmp_r * 4 / 32);
				        pixel_bottom.R = System.Convert.ToUInt32(pixel_bottom.R + tmp_r * 8 / 32);
				        pixel_bottomright_1.R = System.Convert.ToUInt32(pixel_bottomright_1.R + tmp_r * 4 / 32);
				        pixel_bottomright_2.R = System.Convert.ToUInt32(pixel_bottomright_2.R + tmp_r * 2 / 32);
				
				        pixel_right_1.G = System.Convert.ToUInt32(pixel_right_1.G + tmp_g * 8 / 32);
				        pixel_right_2.G = System.Convert.ToUInt32(pixel_right_2.G + tmp_g * 4 / 32);
				        pixel_bottomleft_2.G = System.Convert.ToUInt32(pixel_bottomleft_2.G + tmp_g * 2 / 32);
				        pixel_bottomleft_1.G = System.Convert.ToUInt32(pixel_bottomleft_1.G + tmp_g * 4 / 32);
				        pixel_bottom.G = System.Convert.ToUInt32(pixel_bottom.G + tmp_g * 8 / 32);
				        pixel_bottomright_1.G = System.Convert.ToUInt32(pixel_bottomright_1.G + tmp_g * 4 / 32);
				        pixel_bottomright_2.G = System.Convert.ToUInt32(pixel_bottomright_2.G + tmp_g * 2 / 32);
				
				        pixel_right_1.B = System.Convert.ToUInt32(pixel_right_1.B + tmp_b * 8 / 32);
				        pixel_right_2.B = System.Convert.ToUInt32(pixel_right_2.B + tmp_b * 4 / 32);
				        pixel_bottomleft_2.B = System.Convert.ToUInt32(pixel_bottomleft_2.B + tmp_b * 2 / 32);
				        pixel_bottomleft_1.B = System.Convert.ToUInt32(pixel_bottomleft_1.B + tmp_b * 4 / 32);
				        pixel_bottom.B = System.Convert.ToUInt32(pixel_bottom.B + tmp_b * 8 / 32);
				        pixel_bottomright_1.B = System.Convert.ToUInt32(pixel_bottomright_1.B + tmp_b * 4 / 32);
				        pixel_bottomright_2.B = System.Convert.ToUInt32(pixel_bottomright_2.B + tmp_b * 2 / 32);

				        // The last two columns are quantized as they receive error, as in filter
				        // 1.
				        if ( j == (w-3) ){
					        if ( Format != 0 && Format != 1 ){
						        //Pseudo Grayscale
						        uint tmpgray = System.Convert.ToUInt32(pixel_right_1.R * 0.299 + pixel_right_1.G * 0.587 + pixel_right_1.B * 0.114);
						        pixel_right_1.R = tmpgray;
						        pixel_right_1.G = tmpgray;
						        pixel_right_1.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_right_2.R * 0.299 + pixel_right_2.G * 0.587 + pixel_right_2.B * 0.114);
						        pixel_right_2.R = tmpgray;
						        pixel_right_2.G = tmpgray;
						        pixel_right_2.B = tmpgray;
						        //Edgr Line Clear
					        }
					        pixel_right_1.A &= mask;
					        pixel_right_2.A &= mask;
					        pixel_right_1.R &= mask;
					        pixel_right_2.R &= mask;
					        pixel_right_1.G &= mask;
					        pixel_right_2.G &= mask;
					        pixel_right_1.B &= mask;
					        pixel_right_2.B &= mask;
				        }	
				        // Here the grey value is masked as it is computed and masked again with
				        // alpha below. The second AND does not change R, G or B.
				        if ( i == (h-2) ){
					        if ( Format != 0 && Format != 1 ){
						        uint tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomleft_2.R * 0.299 + pixel_bottomleft_2.G * 0.587 + pixel_bottomleft_2.B * 0.114)&mask;
						        pixel_bottomleft_2.R = tmpgray;
						        pixel_bottomleft_2.G = tmpgray;
						        pixel_bottomleft_2.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomleft_1.R * 0.299 + pixel_bottomleft_1.G * 0.587 + pixel_bottomleft_1.B * 0.114)&mask;
						        pixel_bottomleft_1.R = tmpgray;
						        pixel_bottomleft_1.G = tmpgray;
						        pixel_bottomleft_1.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottom.R * 0.299 + pixel_bottom.G * 0.587 + pixel_bottom.B * 0.114)&mask;
						        pixel_bottom.R = tmpgray;
						        pixel_bottom.G = tmpgray;
						        pixel_bottom.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomright_1.R * 0.299 + pixel_bottomright_1.G * 0.587 + pixel_bottomright_1.B * 0.114)&mask;
						        pixel_bottomright_1.R = tmpgray;
						        pixel_bottomright_1.G = tmpgray;
						        pixel_bottomright_1.B = tmpgray;
						        tmpgray = System.Convert.ToUInt32(pixel_bottomright_2.R * 0.299 + pixel_bottomright_2.G * 0.587 + pixel_bottomright_2.B * 0.114)&mask;
						        pixel_bottomright_2.R = tmpgray;
						        pixel_bottomright_2.G = tmpgray;
						        pixel_bottomright_2.B = tmpgray;
						        //Edgr Line Clear
					        }
					        pixel_bottomleft_2.A &= mask;
					        pixel_bottomleft_1.A &= mask;
					        pixel_bottom.A &= mask;
					        pixel_bottomright_1.A &= mask;
					        pixel_bottomright_2.A &= mask;
					        pixel_bottomleft_2.R &= mask;
					        pixel_bottomleft_1.R &= mask;
					        pixel_bottom.R &= mask;
					        pixel_bottomright_1.R &= mask;
					        pixel_bottomright_2.R &= mask;
					        pixel_bottomleft_2.G &= mask;
					        pixel_bottomleft_1.G &= mask;
					        pixel_bottom.G &= mask;
					        pixel_bottomright_1.G &= mask;
					        pixel_bottomright_2.G &= mask;
					        pixel_bottomleft_2.B &= mask;
					        pixel_bottomleft_1.B &= mask;
					        pixel_bottom.B &= mask;
					        pixel_bottomright_1.B &= mask;
					        pixel_bottomright_2.B &= mask;
				        }
				        rtdata[j + 1 + i * w] = pixel_right_1.getARGB();
				        rtdata[j + 2 + i * w] = pixel_right_2.getARGB();
				        if ( j > 1 ) rtdata[j - 2 + (i + 1) * w] = pixel_bottomleft_2.getARGB();
				        if ( j > 0 ) rtdata[j - 1 + (i + 1) * w] = pixel_bottomleft_1.getARGB();
				        rtdata[j + (i + 1) * w] = pixel_bottom.getARGB();
				        rtdata[j + 1 + (i + 1) * w] = pixel_bottomright_1.getARGB();
				        rtdata[j + 2 + (i + 1) * w] = pixel_bottomright_2.getARGB();

			        }
		        }
	        }else{
		        //Threshold
		        for (int i = 0; i < h; i++){
			        // No diffusion: each pixel is greyed where needed and truncated on its own.
			        // Alpha is not masked here, unlike in the diffusion branches; the formats that
			        // store alpha bits read only its top bits, which the mask would keep.
			        for (int j = 0; j < w; j ++){
                        _pixel pixel = new _pixel(rtdata[j+i*w]);
				        if ( Format != 0 && Format != 1 ){
					        //Pseudo Grayscale
					        uint tmpgray = System.Convert.ToUInt32(pixel.R * 0.299 + pixel.G * 0.587 + pixel.B * 0.114);
					        pixel.R = tmpgray;
					        pixel.G = tmpgray;
					        pixel.B = tmpgray;
				        }
				        pixel.R &= mask;
				        pixel.G &= mask;
				        pixel.B &= mask;
				        rtdata[j + i * w] = pixel.getARGB();
			        }
		        }
	        }



	        // Packing happens only after filtering, in the same row-major order. Passing the
	        // unpadded w lets PixelWrite detect where each row ends.
	        for (int i = 0; i < rtdata.Length; i++)
	        {
		        PixelWrite(w,rtdata[i]);
	        }

            // The preview uses the unpadded size and the quantized pixels, so it shows the
            // filtered image rather than the packed bytes. The 72 DPI values are only bitmap
            // metadata.
            WriteableBitmap Result = new WriteableBitmap(w, h, 72, 72, PixelFormats.Pbgra32, null);
	        Result.WritePixels(new Int32Rect(0, 0, w, h),  rtdata, stride, 0);


           return(ConvertWriteableBitmapToBitmapImage(Result));
	    }
    }
}
