/*
 * Turns a chosen system font into bitmap glyph data and writes it either as C header text or as a
 * compact binary file. Every settings change runs through SettingsChanged, which checks the size
 * and character range, rebuilds the shared globalFont and refreshes a wrapped sample label; export
 * calls it once more and stops if settingsValid ends up false. RenderCharacter draws each glyph
 * white on transparent with that font, and CutEdges trims it to its ink or cuts a fixed-width
 * window, so only the alpha channel carries the glyph. saveHFile and saveBINFile then pack alpha
 * into 1 or 2 bits per pixel with the same row and byte layout, one as C source text and one as
 * little-endian binary.
 */
namespace ElraZo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Application Form
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// The font.
        /// </summary>
        private Font globalFont;

        /// <summary>
        /// if it is growing.
        /// </summary>
        private bool mGrowing;

        /// <summary>
        /// The first char in the range selected.
        /// </summary>
        private int firstChar;

        /// <summary>
        /// The number of chars in the range selected.
        /// </summary>
        private int numChars;

        /// <summary>
        /// The global graphics object.
        /// </summary>
        private Graphics globalGraphics;
        
        /// <summary>
        /// The global bitmap, used for getting measurements and stuff.
        /// </summary>
        private Bitmap globalBitmap;

        /// <summary>
        /// Filestream out, for saving.
        /// </summary>
        private FileStream fs;

        /// <summary>
        /// If it is a fixed-width font.
        /// </summary>
        private bool isFixedWidthVar;

        /// <summary>
        /// The width it should all have.
        /// </summary>
        private int widthMonospaceVar;

        /// <summary>
        /// Initializes a new instance of the <see cref="ElraZo.Form1"/> class.
        /// </summary>
        public Form1()
        {
            // The controls must exist before anything below touches them: the loop fills
            // cmbBxFontName and SettingsChanged reads every settings control.
            this.InitializeComponent();

            // Init globals
            this.globalBitmap = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
            // The 1x1 bitmap is never drawn on; it only supplies a Graphics that RenderCharacter
            // uses to measure each character with globalFont before drawing it at full size.
            this.globalGraphics = Graphics.FromImage(this.globalBitmap);

            // Get font names
            foreach (FontFamily family in FontFamily.Families)
            {
                // Only family names are listed, but SettingsChanged builds the Font from whatever
                // text the combo box shows, so a typed name is used as well.
                this.cmbBxFontName.Items.Add(family.Name);
            }

            // Builds globalFont, the range and the sample text from the initial control values:
            // size 8 and a range from 0x0020 with 95 characters, which is 32 to 126.
            // RenderCharacter needs globalFont, so if this first rebuild fails, settingsValid
            // stays false and export is refused until a later change succeeds.
            this.SettingsChanged();
        }

            /// <summary>
            /// The components.
            /// </summary>
        private IContainer components;

        /// <summary>
        /// The combo box for the font name.
        /// </summary>
        private ComboBox cmbBxFontName;

        /// <summary>
        /// The label for font name.
        /// </summary>
        private Label lblFontName;

        /// <summary>
        /// The check box for bold.
        /// </summary>
        private CheckBox checkBoxBold;

        /// <summary>
        /// The check box for italic.
        /// </summary>
        private CheckBox checkBoxItalic;

        /// <summary>
        /// The-label for font size.
        /// </summary>
        private Label lblFontSize;

        /// <summary>
        /// The combo box for the output format.
        /// </summary>
        private ComboBox cmbBoxOutputFormat;

        /// <summary>
        /// The label for output format.
        /// </summary>
        private Label lblOutputFormat;

        /// <summary>
        /// The export button.
        /// </summary>
        private Button btnExport;

        /// <summary>
        /// The label for text sample.
        /// </summary>
        private Label lblTextSample;

        /// <summary>
        /// The combo box for the font size.
        /// </summary>
        private ComboBox cmbBoxFontSize;

        /// <summary>
        /// The check box for anti-aliased.
        /// </summary>
        private CheckBox chckBoxAntialiased;

        /// <summary>
        /// The label for first char in the range.
        /// </summary>
        private Label lblFirstChar;

        /// <summary>
        /// The label for the number of chars.
        /// </summary>
        private Label lblNumChars;

        /// <summary>
        /// The text box for the first character in the range.
        /// </summary>
        private TextBox txtBoxFirstChar;
            
        /// <summary>
        /// The text box for the number of chars.
        /// </summary>
        private TextBox txtBoxNumChars;

        /// <summary>
        /// The dialog for save file.
        /// </summary>
        private SaveFileDialog saveFileDialog1;
            
        /// <summary>
        /// The check box for monospaced font.
        /// </summary>
        private CheckBox chckBoxMono;

        /// <summary>
        /// True when the current settings are valid.
        /// </summary>
        private bool settingsValid = true;

        /// <summary>
        /// On export click.
        /// </summary>
        /// <param name="sender">
        /// Potential sender
        /// </param>
        /// <param name="e">
        /// Event args
        /// </param>
        private void btnExport_Click(object sender, EventArgs e)
        {
            // Settings are rebuilt here so that a size or range typed without pressing Enter is
            // still used. settingsValid is false after a failed rebuild, and then nothing is exported.
            this.SettingsChanged();

            // A failed rebuild has already shown its message box, so an invalid state just returns
            // here. When valid, numChars is at least 1, which the save methods rely on when they
            // read bitmaps[0].
            if (this.settingsValid)
            {
                // First set the name.
                if (this.cmbBoxOutputFormat.Text == "1-Bit Bitmap")
                {
                    // The suggested name joins the font name with spaces turned into underscores,
                    // the size and the bit depth, e.g. a 12 point font named 'Some Font' gives
                    // Some_Font_12_1bit. The header writer uses the chosen file name without
                    // extension as the prefix of its C identifiers, where a space could not
                    // appear.
                    saveFileDialog1.FileName = globalFont.OriginalFontName.Replace(" ", "_") + "_" + globalFont.Size.ToString() + "_1bit";
                }
                else
                {
                    // Any format text other than the exact 1-bit item gets the _2bit suffix; the
                    // save methods compare the same literal strings again.
                    saveFileDialog1.FileName = globalFont.OriginalFontName.Replace(" ", "_") + "_" + globalFont.Size.ToString() + "_2bit";
                }

                // Nothing below runs if the dialog is cancelled, so the monospace width and mode
                // keep their previous values.
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // Check widths, save file after.
                    this.isFixedWidthVar = false;
                    // The mode flag must be false while measuring: RenderCharacter passes it to
                    // CutEdges, which in monospace mode would crop to widthMonospaceVar, still 0
                    // here, and ask for a bitmap zero pixels wide. With the flag off each glyph
                    // comes back trimmed to its ink plus a one-column margin.
                    this.widthMonospaceVar = 0;

                    // Take the widest char from space to 'Z' as the monospace width.
                    for (char code = (char)(32); code < (char)(91); code++)
                    {
                        // render it so we get the size.
                        Bitmap bitmap = this.RenderCharacter(code);
                        // Only the widest trimmed glyph from space (32) up to 'Z' (90) sets the
                        // width; characters outside that span are not measured, and in monospace
                        // mode CutEdges cuts every exported glyph to this width around the centre
                        // of its untrimmed box.
                        this.widthMonospaceVar = Math.Max(this.widthMonospaceVar, bitmap.Width);
                        // Each measuring bitmap is freed at once; RenderCharacter hands ownership
                        // of its result to the caller.
                        bitmap.Dispose();
                    }

                    // From here on RenderCharacter produces fixed-width glyphs when the box is
                    // checked, for every character the chosen save method renders.
                    this.isFixedWidthVar = this.chckBoxMono.Checked;

                    // FilterIndex is 1-based and follows the order of the dialog filter: 1 is the
                    // C header entry and 2 the .mdcfont entry. Only this index picks the writer,
                    // not the extension typed into the file name.
                    switch (saveFileDialog1.FilterIndex)
                    {
                        case 1:
                            this.saveHFile();
                            break;
                        case 2:
                            this.saveBINFile();
                            break;
                        default:

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Save bin file method
        /// </summary>
        private void saveBINFile()
        {
            // One rendered bitmap per character in code point order; the outer finally disposes
            // them whether or not writing succeeds.
            List<Bitmap> bitmaps = new List<Bitmap>();
            List<int> offsets = new List<int>();
            try
            {
                int maxWidth = 0;
                int maxOffset = 0;       // sum of the heights so far
                // lastChar is inclusive, e.g. firstChar 32 and numChars 95 give 126.
                // SettingsChanged keeps it at most 65534, so the char counter never wraps past
                // 0xFFFF and the loop ends.
                int lastChar = this.firstChar - 1 + this.numChars;
                for (char code = (char)this.firstChar; code <= lastChar; code++)
                {
                    Bitmap bitmap = this.RenderCharacter(code);
                    bitmaps.Add(bitmap);
                    offsets.Add(maxOffset);

                    maxWidth = Math.Max(maxWidth, bitmap.Width);
                    maxOffset += bitmap.Height;
                }

                try
                {
                    // Save as a file
                    this.fs = new FileStream(this.saveFileDialog1.FileName, FileMode.Create);
                    // The writer takes over the stream and closes it at the end of the using
                    // block; BinaryWriter writes all multi-byte values little-endian.
                    using (BinaryWriter binOut = new BinaryWriter(this.fs))
                    {
                        // Only the exact item texts select a format; with any other text the file
                        // is created and left empty.
                        if (this.cmbBoxOutputFormat.Text == "1-Bit Bitmap")
                        {
                            // Write file header
                            binOut.Write((byte)0);            // bitdepth
                            // The header totals 20 bytes (1 + 1 + 2 + 4 + 4 + 4 + 4), so the glyph
                            // table written after it starts at offset 20.
                            binOut.Write((byte)0);            // compression
                            // The header stores the first glyph's height only; each glyph's own
                            // height is used for its data offset below.
                            binOut.Write((ushort)bitmaps[0].Height);// height
                            binOut.Write((uint)bitmaps.Count);                  // char count
                            binOut.Write((uint)firstChar);    // first char
                            binOut.Write((uint)20);           // data start
                            // Each table entry is 8 bytes (16-bit width, 16-bit flag, 32-bit
                            // offset), so pixel data starts at 20 + 8 × count, e.g. 95 glyphs put
                            // it at 780.
                            binOut.Write((uint)(20 + bitmaps.Count * 8)); // char data start
                            // Write char data
                            UInt32 charDataOffset = 0;
                            UInt32 charDataSize = 0;
                            for (int i = 0; i < bitmaps.Count; i++)
                            {
                                binOut.Write((ushort)bitmaps[i].Width); // char width
                                binOut.Write((ushort)0);          // flag
                                // The offset is counted from the start of pixel data and sums the
                                // sizes of all glyphs before this one.
                                binOut.Write(charDataOffset);   //char data offset
                                // Rows are padded to whole bytes, so a glyph takes ceil(width / 8)
                                // bytes per row; a glyph 10 pixels wide and 13 rows high takes 2 ×
                                // 13 = 26 bytes, and the next offset grows by 26.
                                charDataSize = (UInt32)Math.Ceiling((float)bitmaps[i].Width / 8);
                                charDataOffset += charDataSize * (UInt32)bitmaps[i].Height;
                            }

                            // Write char image data
                            byte charData = 0;
                            int bitCount = 0;
                            for (int i = 0; i < bitmaps.Count; i++)
                            {
                                // Every glyph starts on a fresh byte; the end-of-row flush below
                                // has already written any partial byte.
                                bitCount = 0;
                                for (int y = 0; y < bitmaps[i].Height; y++)
                                {
                                    for (int x = 0; x < bitmaps[i].Width; x++)
                                    {
                                        // Ink is read from alpha only, since glyphs are drawn
                                        // white on transparent: alpha 128 or more sets the pixel's
                                        // bit. The leftmost pixel of each group of eight goes into
                                        // bit 0, so the byte fills from its least significant bit
                                        // upwards.
                                        if (bitmaps[i].GetPixel(x, y).A >= 128)
                                        {
                                            charData = SetBit(charData, bitCount);
                                        }
                                        else
                                        {
                                            charData = ClearBit(charData, bitCount);
                                        }

                                        // After the eighth pixel (bitCount 7) the full byte is
                                        // written and a new one begins.
                                        if (bitCount < 7)
                                        {
                                            bitCount++;
                                        }
                                        else
                                        {
                                            binOut.Write(charData);
                                            charData = 0;
                                            bitCount = 0;
                                        }

                                        // At the last column a partly filled byte is written too,
                                        // its unused high bits zero, so each row takes exactly
                                        // ceil(width / 8) bytes as the table says; e.g. width 10
                                        // writes one full byte, then pixels 8 and 9 in bits 0 and
                                        // 1 of a second.
                                        if (x == bitmaps[i].Width - 1 && bitCount != 0)
                                        {
                                            binOut.Write(charData);
                                            charData = 0;
                                            bitCount = 0;
                                        }
                                    }
                                }
                            }
                        }
                        else if (this.cmbBoxOutputFormat.Text == "2-Bit Bitmap")
                        {
                            // Write file header
                            binOut.Write((byte)1);            // bitdepth
                            // Apart from the depth byte written just before, this header and table
                            // repeat the 1-bit layout, so the table starts at 20 and pixel data at
                            // 20 + 8 × count.
                            binOut.Write((byte)0);            // compression
                            binOut.Write((ushort)bitmaps[0].Height);// height
                            binOut.Write((uint)bitmaps.Count);                  // char count
                            binOut.Write((uint)firstChar);    // first char
                            binOut.Write((uint)20);           // data start
                            binOut.Write((uint)(20 + bitmaps.Count * 8)); // char data start
                            // Write char data
                            UInt32 charDataOffset = 0;
                            UInt32 charDataSize = 0;
                            for (int i = 0; i < bitmaps.Count; i++)
                            {
                                binOut.Write((ushort)bitmaps[i].Width); // char width
                                binOut.Write((ushort)0);          // flag
                                binOut.Write(charDataOffset);   //char data offset
                                // Four 2-bit pixels fit in a byte, so rows take ceil(width / 4)
                                // bytes; a glyph 10 pixels wide and 13 rows high takes 3 × 13 = 39
                                // bytes.
                                charDataSize = (UInt32)Math.Ceiling((float)bitmaps[i].Width / 4);
                                charDataOffset += charDataSize * (UInt32)bitmaps[i].Height;
                            }

                            // Write char image data
                            byte charData = 0;
                            int bitCount = 0;
                            for (int i = 0; i < bitmaps.Count; i++)
                            {
                                bitCount = 0;
                                for (int y = 0; y < bitmaps[i].Height; y++)
                                {
                                    for (int x = 0; x < bitmaps[i].Width; x++)
                                    {

                                        // Each pixel's alpha is reduced to its top two bits, the
                                        // same as alpha >> 6: 0–63 gives 0, 64–127 gives 1,
                                        // 128–191 gives 2 and 192–255 gives 3.
                                        Color px = bitmaps[i].GetPixel(x, y);

                                        // Alpha bit 7 becomes the high bit of the pair at position
                                        // 2 × bitCount + 1, so pixel 0 of a group uses bits 0–1 of
                                        // the byte and pixel 3 uses bits 6–7.
                                        if (px.A >= 128)
                                        {
                                            // 1
                                            charData = SetBit(charData, 2 * bitCount + 1);
                                        }
                                        else
                                        {
                                            // 0
                                            charData = ClearBit(charData, 2 * bitCount + 1);
                                        }

                                        // Masking off bit 7 and comparing with 64 isolates alpha
                                        // bit 6 as the low bit; e.g. alpha 200 sets both bits
                                        // (value 3), while alpha 100 sets only this one (value 1).
                                        if ((px.A & 127) >= 64)
                                        {
                                            // 1
                                            charData = SetBit(charData, 2 * bitCount);
                                        }
                                        else
                                        {
                                            // 0
                                            charData = ClearBit(charData, 2 * bitCount);
                                        }

                                        // A byte holds four pixels, so it is written after the
                                        // fourth (bitCount 3).
                                        if (bitCount < 3)
                                        {
                                            bitCount++;
                                        }
                                        else
                                        {
                                            binOut.Write(charData);
                                            charData = 0;
                                            bitCount = 0;
                                        }

                                        // Same end-of-row flush as the 1-bit branch, which keeps
                                        // each row at ceil(width / 4) bytes.
                                        if (x == bitmaps[i].Width - 1 && bitCount != 0)
                                        {
                                            binOut.Write(charData);
                                            charData = 0;
                                            bitCount = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // The writer normally closes the stream already; this also releases it if
                    // creating the writer throws, and a second Dispose on a FileStream has no
                    // further effect.
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
            finally
            {
                // Every rendered bitmap is released here, also when rendering or writing threw
                // part way through.
                foreach (Bitmap bitmap in bitmaps)
                {
                    bitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// Turn off bit
        /// </summary>
        /// <returns>byte data with off bit</returns>
        /// <param name='b'>Byte to be operated</param>
        /// <param name='i'>Bit to be cleared</param>
        private byte ClearBit(byte b, int i)
        {
            // The result is never larger than b, so converting back to byte cannot overflow; e.g.
            // 0x0B with i = 1 gives 0x09.
            return Convert.ToByte(b & ~(1 << i));
        }

        /// <summary>
        /// Turn on bit
        /// </summary>
        /// <returns>byte data with on bit</returns>
        /// <param name='b'>Byte to be operated</param>
        /// <param name='i'>Bit to be set</param>
        private byte SetBit(byte b, int i)
        {
            // Callers pass positions 0 to 7; a position from 8 to 31 would push the value past 255
            // and Convert.ToByte would throw OverflowException. E.g. 0x01 with i = 3 gives 0x09.
            return Convert.ToByte(b | (1 << i));
        }

        /// <summary>
        /// Save .h file method
        /// </summary>
        private void saveHFile()
        {
            List<Bitmap> bitmaps = new List<Bitmap>(); // bitmaps for each char
            List<int> offsets = new List<int>();       // offsets of bitmaps in concatenated output

            try
            {
                int maxWidth = 0;         // width of biggest bitmap
                int maxOffset = 0;        // sum of the heights so far
                // As in saveBINFile, lastChar is inclusive and at most 65534, so the char loop
                // cannot wrap.
                int lastChar = this.firstChar - 1 + this.numChars;
                for (char code = (char)this.firstChar; code <= lastChar; code++)
                {
                    Bitmap bitmap = this.RenderCharacter(code);
                    bitmaps.Add(bitmap);
                    offsets.Add(maxOffset);

                    maxWidth = Math.Max(maxWidth, bitmap.Width);
                    maxOffset += bitmap.Height;
                }

                try
                {
                    // Save as a file
                    fs = new FileStream(saveFileDialog1.FileName, FileMode.Create);
                    // The StreamWriter owns the stream and closes it at the end of the using
                    // block; everything written below is C source text.
                    using (StreamWriter streamOut = new StreamWriter(this.fs))
                    {
                        if (this.cmbBoxOutputFormat.Text == "1-Bit Bitmap")
                        {
                            // header
                            streamOut.Write("/* ElraZo.exe C header generated file ( {0} ) */\n\n", System.IO.Path.GetFileName(saveFileDialog1.FileName));

                            // char table
                            streamOut.Write("  const seVELRENIA_GFX_FontChar {0}_charstbl[] = ", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog1.FileName));
                            // The file's base name without extension prefixes all three C
                            // identifiers: name_charstbl, name_pxdata and the struct named after
                            // the file itself.
                            streamOut.Write("{\n    ");

                            int tempMaxOffset = 0;
                            // firstTimeOut suppresses the separator before the first entry. Each
                            // later separator carries a comment naming the previous entry's code
                            // point, so every entry's label appears after it on the same line.
                            bool firstTimeOut = true;

                            int tempTableOut = 0;
                            for (int i = 0; i < bitmaps.Count; i++)
                            {
                                if (!firstTimeOut)
                                {
                                    // i + firstChar - 1 is the code point of the entry written in
                                    // the previous iteration.
                                    tempTableOut = i + this.firstChar - 1;
                                    streamOut.Write(", // /* Unicode {0} */\n    ", ((uint)tempTableOut).ToString("X").PadLeft(9, '0').Insert(1, "x"));
                                }
                                else
                                {
                                    firstTimeOut = false;
                                }

                                // Hex literals are built by padding one digit beyond the wanted
                                // width and turning the first pad zero into 'x': width 10 gives
                                // 'A', then '0000A', then '0x000A'. Widths get four hex digits,
                                // offsets eight.
                                streamOut.Write(((ushort)bitmaps[i].Width).ToString("X").PadLeft(5, '0').Insert(1, "x"));
                                streamOut.Write(", ");
                                // This offset counts bytes into name_pxdata with the same
                                // ceil(width / 8) × height sum as the binary table, e.g.
                                // 0x00000000, then 0x0000001A after a 10-wide, 13-row glyph.
                                streamOut.Write(tempMaxOffset.ToString("X").PadLeft(9, '0').Insert(1, "x"));

                                tempTableOut = (int)Math.Ceiling((float)bitmaps[i].Width / 8);
                                tempMaxOffset += tempTableOut * bitmaps[i].Height;
                            }

                            // The last entry's label is written after the loop with the final code
                            // point firstChar - 1 + numChars; the comma left before the closing
                            // brace is allowed in a C initializer.
                            streamOut.Write(", // /* Unicode {0} */\n    ", ((uint)(this.firstChar - 1 + this.numChars)).ToString("X").PadLeft(9, '0').Insert(1, "x"));
                            streamOut.Write("\n    };\n");


                            streamOut.Write("\n\n");
                            // pixeldata

                            streamOut.Write("  const uint8_t {0}_pxdata[] = ", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog1.FileName));
                            streamOut.Write("{\n    ");

                            // The separator rule restarts for the pixel array but then runs across
                            // all glyphs and rows, so only the very first byte of the array has no
                            // comma before it.
                            firstTimeOut = true;


                            tempTableOut = 0;

                            // bwData holds one flag per bit of the byte being built, index 0 being
                            // the least significant bit, as FormatHexByte reads it.
                            bool[] bwData = new bool[8];
                            // The buffer is reused for every byte. FormatHexByte overwrites all
                            // four slots each time.
                            char[] formattedOut = new char[4] { '0', 'x', '0', '0', };
                            // preBitStat counts the pixels already placed in the current byte, 0
                            // to 7.
                            UInt32 preBitStat = 0;

                            for (int i = 0; i < bitmaps.Count; i++)
                            {
                                // We initialize it as 0 for each given bitmap, for each one will start by zero.
                                preBitStat = 0;

                                // Values for unicode comment in .h
                                tempTableOut = i + this.firstChar;
                                // Each glyph's bytes follow a comment line with its own code
                                // point, i + firstChar, unlike the table's previous-entry labels.
                                streamOut.Write("// /* Unicode {0} */\n  ", ((uint)tempTableOut).ToString("X").PadLeft(9, '0').Insert(1, "x"));

                                // One text character per pixel; the array is reused for each row
                                // of the glyph and fully overwritten, since every column is
                                // visited.
                                char[] tempPixelOut = new char[bitmaps[i].Width];

                                for (int y = 0; y < bitmaps[i].Height; y++)
                                {
                                    // Each row starts from a cleared byte, so its first byte
                                    // carries no bits from the row before.
                                    bwData[0] = false;
                                    bwData[1] = false;
                                    bwData[2] = false;
                                    bwData[3] = false;
                                    bwData[4] = false;
                                    bwData[5] = false;
                                    bwData[6] = false;
                                    bwData[7] = false;
                                    for (int x = 0; x < bitmaps[i].Width; x++)
                                    {
                                        // Same threshold as the binary writer: alpha 128 or more
                                        // is ink, recorded as the bit at position preBitStat and
                                        // as '#' in the row's text picture.
                                        if (bitmaps[i].GetPixel(x, y).A >= 128)
                                        {
                                            // 1
                                            bwData[preBitStat] = true;
                                            tempPixelOut[x] = '#';
                                        }
                                        else
                                        {
                                            // 0
                                            bwData[preBitStat] = false;
                                            tempPixelOut[x] = '-';
                                        }

                                        // A full byte is emitted after the eighth pixel of the
                                        // group.
                                        if (preBitStat < 7)
                                        {
                                            preBitStat++;
                                        }
                                        else
                                        {
                                            // Writes hex cell in .h
                                            this.FormatHexByte(bwData, formattedOut);

                                            // Bytes are separated by ', ' everywhere except before
                                            // the very first, which gets two spaces of indent
                                            // instead.
                                            if (firstTimeOut)
                                            {
                                                firstTimeOut = false;
                                                streamOut.Write("  ");
                                            }
                                            else
                                            {
                                                streamOut.Write(", ");
                                            }
                                            // Write(char[]) sends all four characters, e.g. 0x0B.
                                            streamOut.Write(formattedOut);

                                            // Reset vars
                                            preBitStat = 0;

                                            bwData[0] = false;
                                            bwData[1] = false;
                                            bwData[2] = false;
                                            bwData[3] = false;
                                            bwData[4] = false;
                                            bwData[5] = false;
                                            bwData[6] = false;
                                            bwData[7] = false;
                                        }

                                        // A partial byte at the end of a row is written with its
                                        // unused bits false, so each row again takes ceil(width /
                                        // 8) bytes and the offsets in name_charstbl stay correct.
                                        if (x == bitmaps[i].Width - 1 && preBitStat != 0)
                                        {
                                            // Writes hex cell in .h
                                            this.FormatHexByte(bwData, formattedOut);
                                            if (firstTimeOut)
                                            {
                                                firstTimeOut = false;
                                                streamOut.Write("  ");
                                            }
                                            else
                                            {
                                                streamOut.Write(", ");
                                            }
                                            streamOut.Write(formattedOut);

                                            // Reset vars
                                            preBitStat = 0;
                                            bwData[0] = false;
                                            bwData[1] = false;
                                            bwData[2] = false;
                                            bwData[3] = false;
                                            bwData[4] = false;
                                            bwData[5] = false;
                                            bwData[6] = false;
                                            bwData[7] = false;
                                        }
                                    }

                                    // String of the pixel representation, written as a comment next to the row.
                                    // Writes line in .h
                                    streamOut.Write(" //  {0}", new string(tempPixelOut));
                                    // Every pixel row ends its own text line, so the bytes of one
                                    // row sit next to the picture of that row.
                                    streamOut.Write("\n  ");
                                }
                            }
                            streamOut.Write("\n    };\n");

                            streamOut.Write("\n\n");
                            // font
                            streamOut.Write("  const seVELRENIA_GFX_FontStruct {0} = ", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog1.FileName));
                            streamOut.Write("{\n    ");
                            // C struct initializers are positional, so this order (depth tag,
                            // height, glyph count, first code point, table pointer, pixel pointer)
                            // has to match the field order of seVELRENIA_GFX_FontStruct.
                            streamOut.Write("seVELRENIA_BITMAP_1BIT,\n    ");
                            // As in the binary header, only the first glyph's height is stored.
                            streamOut.Write("{0},\n    ", ((ushort)bitmaps[0].Height).ToString("X").PadLeft(5, '0').Insert(1, "x"));
                            streamOut.Write("{0},\n    ", ((uint)bitmaps.Count).ToString("X").PadLeft(9, '0').Insert(1, "x"));
                            streamOut.Write("{0},\n    ", ((uint)this.firstChar).ToString("X").PadLeft(9, '0').Insert(1, "x"));
                            streamOut.Write("(seVELRENIA_GFX_FontChar *) {0}_charstbl,\n    ", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog1.FileName));
                            streamOut.Write("(uint8_t *) {0}_pxdata,", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog1.FileName));
                            streamOut.Write("\n    };\n");

                            streamOut.Write("\n/* End of file */\n");
                        }
                        else if (this.cmbBoxOutputFormat.Text == "2-Bit Bitmap")
                        {
                            // header
                            streamOut.Write("/* ElraZo.exe C header generated file ( {0} ) */\n\n", System.IO.Path.GetFileName(saveFileDialog1.FileName));

                            // char table
                            streamOut.Write("  const seVELRENIA_GFX_FontChar {0}_charstbl[] = ", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog1.FileName));
                            // The 2-bit output repeats the 1-bit text layout; only the bytes per
                            // row in the table, the pixel packing and the depth tag differ.
                            streamOut.Write("{\n    ");

                            int tempMaxOffset = 0;
                            bool firstTimeOut = true;

                            int tempTableOut = 0;
                            for (int i = 0; i < bitmaps.Count; i++)
                            {
                                if (!firstTimeOut)
                                {
                                    tempTableOut = i + this.firstChar - 1;
                                    streamOut.Write(", // /* Unicode {0} */\n    ", ((uint)tempTableOut).ToString("X").PadLeft(9, '0').Insert(1, "x"));
                                }
                                else
                                {
                                    firstTimeOut = false;
                                }

                                streamOut.Write(((ushort)bitmaps[i].Width).ToString("X").PadLeft(5, '0').Insert(1, "x"));
                                streamOut.Write(", ");
                                streamOut.Write(tempMaxOffset.ToString("X").PadLeft(9, '0').Insert(1, "x"));
                                // Offsets here count ceil(width / 4) bytes per row, matching the
                                // 2-bit binary table.
                                tempTableOut = (int)Math.Ceiling((float)bitmaps[i].Width / 4);
                                tempMaxOffset += tempTableOut * bitmaps[i].Height;
                            }

                            streamOut.Write(", // /* Unicode {0} */\n    ", ((uint)(this.firstChar - 1 + this.numChars)).ToString("X").PadLeft(9, '0').Insert(1, "x"));
                            streamOut.Write("\n    };\n");


                            streamOut.Write("\n\n");
                            // pixel data
                            streamOut.Write("  const uint8_t {0}_pxdata[] = ", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog1.FileName));
                            streamOut.Write("{\n    ");

                            firstTimeOut = true;


                            tempTableOut = 0;

                            // bwData now holds four 2-bit pairs, pair p taking indexes 2p (low
                            // bit) and 2p + 1 (high bit).
                            bool[] bwData = new bool[8];
                            char[] formattedOut = new char[4] { '0', 'x', '0', '0', };
                            // Here preBitStat counts pixels in the current byte, 0 to 3.
                            UInt32 preBitStat = 0;

                            for (int i = 0; i < bitmaps.Count; i++)
                            {
                                // We initialize it as 0 for each given bitmap, for each one will always start by zero.
                                preBitStat = 0;

                                // Values for unicode comment in .h
                                tempTableOut = i + this.firstChar;
                                streamOut.Write("// /* Unicode {0} */\n  ", ((uint)tempTableOut).ToString("X").PadLeft(9, '0').Insert(1, "x"));

                                // Two text characters per pixel, one for each bit of its pair.
                                char[] tempPixelOut = new char[2 * bitmaps[i].Width];

                                for (int y = 0; y < bitmaps[i].Height; y++)
                                {
                                    bwData[0] = false;
                                    bwData[1] = false;
                                    bwData[2] = false;
                                    bwData[3] = false;
                                    bwData[4] = false;
                                    bwData[5] = false;
                                    bwData[6] = false;
                                    bwData[7] = false;
                                    for (int x = 0; x < bitmaps[i].Width; x++)
                                    {
                                        Color px = bitmaps[i].GetPixel(x, y);

                                        // The high bit of the pair comes from alpha 128 or more
                                        // and is shown at position 2x + 1 of the row text.
                                        if (px.A >= 128)
                                        {
                                            // 1
                                            bwData[2 * (int)preBitStat + 1] = true;
                                            tempPixelOut[2 * x + 1] = '#';
                                        }
                                        else
                                        {
                                            // 0
                                            bwData[2 * (int)preBitStat + 1] = false;
                                            tempPixelOut[2 * x + 1] = '-';
                                        }

                                        // The low bit comes from alpha bit 6 and is shown at
                                        // position 2x, so each pixel appears low bit first: alpha
                                        // 200 shows '##', 150 '-#', 100 '#-' and 0 '--'.
                                        if ((px.A & 127) >= 64)
                                        {
                                            // 1
                                            bwData[2 * (int)preBitStat] = true;
                                            tempPixelOut[2 * x] = '#';
                                        }
                                        else
                                        {
                                            // 0
                                            bwData[2 * (int)preBitStat] = false;
                                            tempPixelOut[2 * x] = '-';
                                        }

                                        // After the fourth pixel (preBitStat 3) the byte is full
                                        // and written.
                                        if (preBitStat < 3)
                                        {
                                            preBitStat++;
                                        }
                                        else
                                        {
                                            // Writes hex cell in .h
                                            this.FormatHexByte(bwData, formattedOut);

                                            if (firstTimeOut)
                                            {
                                                firstTimeOut = false;
                                                streamOut.Write("  ");
                                            }
                                            else
                                            {
                                                streamOut.Write(", ");
                                            }

                                            streamOut.Write(formattedOut);

                                            // Reset vars
                                            preBitStat = 0;
                                            bwData[0] = false;
                                            bwData[1] = false;
                                            bwData[2] = false;
                                            bwData[3] = false;
                                            bwData[4] = false;
                                            bwData[5] = false;
                                            bwData[6] = false;
                                            bwData[7] = false;
                                        }

                                        // End-of-row flush with zeroed unused pairs keeps each row
                                        // at ceil(width / 4) bytes.
                                        if (x == bitmaps[i].Width - 1 && preBitStat != 0)
                                        {
                                            // Writes hex cell in .h
                                            this.FormatHexByte(bwData, formattedOut);
                                            if (firstTimeOut)
                                            {
                                                firstTimeOut = false;
                                                streamOut.Write("  ");
                                            }
                                            else
                                            {
                                                streamOut.Write(", ");
                                            }
                                            streamOut.Write(formattedOut);

                                            // Reset vars
                                            preBitStat = 0;
                                            bwData[0] = false;
                                            bwData[1] = false;
                                            bwData[2] = false;
                                            bwData[3] = false;
                                            bwData[4] = false;
                                            bwData[5] = false;
                                            bwData[6] = false;
                                            bwData[7] = false;
                                        }
                                    }

                                    // String of the pixel representation, written as a comment next to the row.
                                    // Writes line in .h
                                    streamOut.Write(" //  {0}", new string(tempPixelOut));
                                    streamOut.Write("\n  ");
                                }
                            }
                            streamOut.Write("\n    };\n");

                            streamOut.Write("\n\n");

                            // font
                            streamOut.Write("  const seVELRENIA_GFX_FontStruct {0} = ", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog1.FileName));
                            streamOut.Write("{\n    ");
                            // The depth tag is the only struct field that differs from the 1-bit
                            // output.
                            streamOut.Write("seVELRENIA_BITMAP_2BIT,\n    ");
                            streamOut.Write("{0},\n    ", ((ushort)bitmaps[0].Height).ToString("X").PadLeft(5, '0').Insert(1, "x"));
                            streamOut.Write("{0},\n    ", ((uint)bitmaps.Count).ToString("X").PadLeft(9, '0').Insert(1, "x"));
                            streamOut.Write("{0},\n    ", ((uint)this.firstChar).ToString("X").PadLeft(9, '0').Insert(1, "x"));
                            streamOut.Write("(seVELRENIA_GFX_FontChar *) {0}_charstbl,\n    ", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog1.FileName));
                            streamOut.Write("(uint8_t *) {0}_pxdata,", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog1.FileName));
                            streamOut.Write("\n    };\n");

                            streamOut.Write("\n/* End of file */\n");
                        }
                    }
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
            finally
            {
                foreach (Bitmap bitmap in bitmaps)
                {
                    bitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// Formats eight bits as a hex byte, "0xHH".
        /// </summary>
        /// <param name="inBuf">Bool array with 8 values, gotten from the pixels each 2 bit values.</param>
        /// <param name="outArray">Char array with 4 values, this will be used to output a hex byte in the .h file.</param>
        private void FormatHexByte(bool[] inBuf, char[] outArray)
        {
            // Different Bytes
            byte outByte0 = 0;
            // outByte0 becomes the high nibble from inBuf[7] to inBuf[4] and outByte1 the low
            // nibble from inBuf[3] to inBuf[0], so inBuf[k] stands for bit k of the byte.
            byte outByte1 = 0;

            // Math operations to get current byte representation
            if (inBuf[7])
            {
                outByte0 |= 8;
            }

            if (inBuf[6])
            {
                outByte0 |= 4;
            }

            if (inBuf[5])
            {
                outByte0 |= 2;
            }

            if (inBuf[4])
            {
                outByte0 |= 1;
            }

            if (inBuf[3])
            {
                outByte1 |= 8;
            }

            if (inBuf[2])
            {
                outByte1 |= 4;
            }

            if (inBuf[1])
            {
                outByte1 |= 2;
            }

            if (inBuf[0])
            {
                outByte1 |= 1;
            }

            // Hex digit logic, if it is higher, it will add 55 instead of the 48, that means that it will jump from 9 to A, in specific obviously.
            if (outByte1 > 9)
            {
                // E.g. with inBuf[0], inBuf[1] and inBuf[3] set the low nibble is 11, and 11 + 55
                // = 66 is 'B'; a high nibble of 0 becomes 48, '0', so the byte is written as 0x0B.
                outByte1 += 55;
            }
            else
            {
                outByte1 += 48;
            }

            if (outByte0 > 9)
            {
                outByte0 += 55;
            }
            else
            {
                outByte0 += 48;
            }

            // Fixed part ofr the output, it will always be the same
            outArray[0] = '0';
            outArray[1] = 'x';

            // Final values as characters.
            outArray[2] = (char)outByte0;
            // Uppercase digits go out high nibble first, the usual reading order of a hex literal.
            outArray[3] = (char)outByte1;
        }

        /// <summary>
        /// COnvert to bitmap character
        /// </summary>
        /// <returns>Bitmap rendering</returns>
        /// <param name="character">Character.</param>
        private Bitmap RenderCharacter(char character)
        {
            // Init temp values
            string temp = character.ToString();
            // The box comes from measuring the lone character with the shared 1x1 Graphics; it can
            // include blank space around the glyph, which CutEdges later trims.
            SizeF sizef = globalGraphics.MeasureString(temp, globalFont);
            // Width and height are both rounded up, e.g. a measured 9.3 × 13.6 gives a 10 × 14
            // bitmap.
            int x = (int)Math.Ceiling(sizef.Width);

            if (this.checkBoxItalic.Checked)
            {
                // Italic glyphs get twice the measured width, leaving room for slanted strokes
                // that extend past the measured box. The glyph is drawn a quarter in, so it stays
                // in the middle, where the monospace window is centred. In proportional mode
                // CutEdges trims the spare empty columns.
                x = x * 2;
            }

            int y = (int)Math.Ceiling(sizef.Height);

            // The bitmap for the char.
            Bitmap bitmap = new Bitmap(x, y, PixelFormat.Format32bppArgb);
            // Glyphs are drawn at the top with Near alignment, so every glyph of a font shares
            // the same baseline row.
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // With anti-aliasing off, glyph pixels get alpha 0 or 255 only, so 2-bit output
                // holds just values 0 and 3; with it on, edge pixels get in-between alpha that the
                // 2-bit packing keeps.
                g.TextRenderingHint = chckBoxAntialiased.Checked ? TextRenderingHint.AntiAliasGridFit : TextRenderingHint.SingleBitPerPixelGridFit;
                // Starting fully transparent and drawing in white means the alpha channel alone
                // holds the glyph, which is all that CutEdges and the writers read.
                g.Clear(Color.Transparent);
                using (Brush brush = new SolidBrush(Color.White))
                {
                    using (StringFormat format = new StringFormat())
                    {
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;
                        // Italic glyphs start a quarter of the doubled width in, e.g. a 10-pixel
                        // measure becomes a 20-pixel bitmap drawn from x = 5.
                        g.DrawString(temp, globalFont, brush, this.checkBoxItalic.Checked ? x / 4 : 0, 0, format);
                    }
                }
            }

            // CutEdges disposes this bitmap when it returns a new one, so only its result may be
            // used; the mode it applies comes from the fields btnExport_Click sets.
            return CutEdges(bitmap, this.isFixedWidthVar, this.widthMonospaceVar);
        }

        /// <summary>
        /// Cuts the edged from the bitmap.
        /// </summary>
        /// <returns>Bitmap with the margins cut out</returns>
        /// <param name="bitmapInput">Bitmap input.</param>
        /// <param name="monospace">If set to true monospace.</param>
        /// <param name="monoWidth">Mono width.</param>
        private static Bitmap CutEdges(Bitmap bitmapInput, bool monospace, int monoWidth)
        {
            int xstart = 0;
            // xstart and xend are inclusive column bounds that close in from both sides until each
            // meets a column with any nonzero alpha.
            int xend = bitmapInput.Width - 1;

            // find first non-empty column on left
            while (xstart < xend && ColumnIsEmpty(bitmapInput, xstart))
            {
                xstart++;
            }

            // find first non-empty column on right
            while (xend > xstart && ColumnIsEmpty(bitmapInput, xend))
            {
                xend--;
            }

            // all empty?
            if (xstart == xend && !monospace)
            {
                // Empty glyphs such as a space come back untouched in proportional mode, keeping
                // their full measured width. The test also holds when exactly one column has ink,
                // so such a glyph is returned untrimmed as well.
                return bitmapInput;
            }

            // there could be one empty column before and after
            xstart = Math.Max(xstart - 1, 0);
            // One blank column is kept on each side where the bitmap allows: ink in columns 6 to
            // 12 of a 20-wide bitmap gives columns 5 to 13, width 9.
            xend = Math.Min(xend + 1, bitmapInput.Width - 1);

            // -- mono --
            int finalWidth;
            int startOffset;
            if (monospace)
            {
                finalWidth = monoWidth;
                // In monospace mode the ink bounds are ignored and a monoWidth-wide window is
                // taken from the middle of the untrimmed bitmap, rounding the left offset up:
                // width 20 and monoWidth 11 give offset ceil(4.5) = 5, columns 5 to 15. Ink
                // outside the window is cut off.
                startOffset = (int)Math.Ceiling((float)(bitmapInput.Width - finalWidth) / 2);
            }
            else
            {
                finalWidth = xend - xstart + 1;
                startOffset = xstart;
            }

            // new bitmap
            Bitmap result = new Bitmap(finalWidth, bitmapInput.Height, bitmapInput.PixelFormat);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                // SourceCopy copies each pixel's alpha unchanged instead of blending it onto the
                // new bitmap, so the values the writers threshold stay exact.
                g.DrawImage(bitmapInput, 0, 0, new Rectangle(startOffset, 0, finalWidth, bitmapInput.Height), GraphicsUnit.Pixel);
            }

            // The input is disposed here, so callers must use only the returned bitmap; on the
            // early return above the input itself is the result.
            bitmapInput.Dispose();
            return result;
        }
        
        /// <summary>
        /// Checks whether a column of the bitmap is empty.
        /// </summary>
        /// <returns><c>true</c>, if the column is empty, <c>false</c> otherwise.</returns>
        /// <param name="input">Input.</param>
        /// <param name="x">The x coordinate.</param>
        private static bool ColumnIsEmpty(Bitmap input, int x)
        {
            for (int y = 0; y < input.Height; y++)
            {
                // Any nonzero alpha counts as ink, so even a faint anti-aliased pixel stops the
                // trimming, although the 1-bit writers treat alpha below 128 as empty.
                if (input.GetPixel(x, y).A != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether this instance is fixed width.
        /// </summary>
        /// <returns><c>true</c> if this instance is fixed width; otherwise, <c>false</c>.</returns>
        private bool IsFixedWidth()
        {
            char[] temp = { 'i', 'a', 'Z', '%', '#', 'a', 'B', 'l', 'm', ',', '.' };

            SizeF iWidth = this.globalGraphics.MeasureString("I", this.globalFont);

            bool isFixed = true;
            foreach (char c in temp)
            {
                if (this.globalGraphics.MeasureString(c.ToString(), this.globalFont).Width != iWidth.Width)
                {
                    isFixed = false;
                }
            }

            return isFixed;
        }

        /// <summary>
        /// New stuff when there is new settings
        /// </summary>
        private void SettingsChanged()
        {
            // settingsValid is cleared first and set again only as the last step, so any throw below
            // leaves export disabled until a later rebuild succeeds.
            try
            {
                // Could have gone with an if statement but I think this is a little more clean.
                this.settingsValid = false;

                // Check we have a valid font size
                float emSize;
                // The size must parse as a positive float in the current culture; e.g. '0', '-3'
                // or 'abc' raise the error shown in the message box below.
                if (!float.TryParse(this.cmbBoxFontSize.Text, out emSize) || emSize <= 0)
                {
                    throw new ArgumentException("Not valid font size: " + this.cmbBoxFontSize.Text);
                }

                // Select the font style
                FontStyle style;
                // Bold and italic combine as flags; italic also makes RenderCharacter double each
                // glyph's width.
                if (this.checkBoxBold.Checked && this.checkBoxItalic.Checked)
                {
                    style = FontStyle.Bold | FontStyle.Italic;
                }
                else if (this.checkBoxBold.Checked)
                {
                    style = FontStyle.Bold;
                }
                else if (this.checkBoxItalic.Checked)
                {
                    style = FontStyle.Italic;
                }
                else
                {
                    style = FontStyle.Regular;
                }

                // Create font
                Font font = new Font(this.cmbBxFontName.Text, emSize, style);
                // The old font is released only after the new one exists, so if creating the new
                // font throws, the previous globalFont stays in use.
                if (globalFont != null)
                {
                    globalFont.Dispose();
                }

                globalFont = font;
                this.lblTextSample.Font = font;

                // Get range
                this.firstChar = InputRangeToInt(this.txtBoxFirstChar.Text);
                // Both boxes accept decimal or 0x-prefixed hex; unreadable text comes back as -1
                // and fails the check below.
                this.numChars = InputRangeToInt(this.txtBoxNumChars.Text);

                // Valid ranges keep firstChar within 0 to 65534, numChars at least 1 and the last
                // code point firstChar + numChars - 1 at most 65534, which keeps the char loops
                // from wrapping. The long cast keeps the sum from overflowing int when numChars is
                // huge. E.g. 0xFFF0 with 16 fails, since 65520 + 16 = 65536.
                if (firstChar < 0 || (long)firstChar + numChars >= 65536 || numChars <= 0 || firstChar >= 65535)
                {
                    throw new ArgumentException("Invalid character range: " + Convert.ToString(firstChar) + " - " + Convert.ToString(firstChar - 1 + numChars));
                }

                // Create string
                this.lblTextSample.Text = null;
                
                int lastChar = this.firstChar - 1 + this.numChars;
                for (char code = (char)this.firstChar; code <= lastChar; code++)
                {
                    // escape ambersand otherwise it is not shown in the string
                    if (code == '&')
                    {
                        this.lblTextSample.Text += "&&";
                    }
                    else
                    {
                        this.lblTextSample.Text += code.ToString();
                    }

                    this.lblTextSample.Text += " ";
                    // From the first character on, mGrowing makes resizeLabel return early on each
                    // append's TextChanged, so the label is not measured once per character; it is
                    // cleared after the loop so the final append below resizes the label once for
                    // the whole text.
                    this.mGrowing = true;
                }

                this.mGrowing = false;
                this.lblTextSample.Text += " ";


                // The settings are valid now.
                this.settingsValid = true;
            }
            catch (Exception e)
            {
                // Any failure, including the ArgumentExceptions thrown above, ends here with
                // settingsValid still false; the message box is the only feedback.
                MessageBox.Show(e.Message, this.Text + " Error");
            }
        }

        /// <summary>
        /// Takes input from the window, changes it to an integer
        /// </summary>
        /// <returns>Thye input, as an integer.</returns>
        /// <param name="input">String input.</param>
        private static int InputRangeToInt(string input)
        {
            NumberStyles styles;
            int result;
            // The prefix test is case-sensitive; e.g. '0x0020' is read as hex 0020, which is 32,
            // and '95' as decimal 95.
            if (input.StartsWith("0x"))
            {
                styles = NumberStyles.HexNumber;
                // NumberStyles.HexNumber accepts bare hex digits only, so the 0x prefix is removed
                // before parsing.
                input = input.Substring(2);
            }
            else
            {
                styles = NumberStyles.Integer;
            }

            // Text that fails to parse, including numbers too large for an int, returns -1, which
            // the range check in SettingsChanged rejects for either box.
            if (!Int32.TryParse(input, styles, null, out result))
            {
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Resizes the label.
        /// </summary>
        private void resizeLabel()
        {
            // The guard stops recursion: setting Height below raises SizeChanged, whose handler
            // calls back here and returns at once. SettingsChanged also sets it to skip the
            // per-character updates of the sample text.
            if (this.mGrowing)
            {
                return;
            }

            try
            {
                this.mGrowing = true;
                // The width stays fixed and the height is unbounded, so the text wraps at the
                // label's width and the measured height is what the wrapped text needs.
                Size sz = new Size(this.lblTextSample.Width, int.MaxValue);
                sz = TextRenderer.MeasureText(this.lblTextSample.Text, this.lblTextSample.Font, sz, TextFormatFlags.WordBreak);
                this.lblTextSample.Height = sz.Height;
            }
            finally
            {
                // Cleared in finally so an exception while measuring cannot leave later resizes
                // switched off.
                this.mGrowing = false;
            }
        }

        /// <summary>
        /// Handles texts being changed for the sample
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void lblTextSample_TextChanged(object sender, EventArgs e)
        {
            // Text, font and size changes all resize the label, since each alters how tall the
            // wrapped sample must be.
            this.resizeLabel();
        }

        /// <summary>
        /// For font changes...
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void lblTextSample_FontChanged(object sender, EventArgs e)
        {
            this.resizeLabel();
        }

        /// <summary>
        /// Size movement
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void lblTextSample_SizeChanged(object sender, EventArgs e)
        {
            this.resizeLabel();
        }

        /// <summary>
        /// When a new font is selected...
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void cmbBxFontName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing a font name, a listed size or a style rebuilds everything at once; the
            // anti-aliasing, monospace and output format controls have no handlers and are read
            // only during export.
            this.SettingsChanged();
        }

        /// <summary>
        /// When a new font sixe is selected...
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void cmbBoxFontSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Fires for list picks only; a typed size takes effect on Enter or at export.
            this.SettingsChanged();
        }

        /// <summary>
        /// Bold checker.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void checkBoxBold_CheckedChanged(object sender, EventArgs e)
        {
            this.SettingsChanged();
        }

        /// <summary>
        /// Italic checker.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void checkBoxItalic_CheckedChanged(object sender, EventArgs e)
        {
            this.SettingsChanged();
        }

        /// <summary>
        /// Key down for first char.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void txtBoxFirstChar_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter applies a typed start value; otherwise the text is read again when export
            // rebuilds the settings.
            if (e.KeyCode == Keys.Enter)
            {
                this.SettingsChanged();
            }
        }

        /// <summary>
        /// Key down for font size.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void cmbBoxFontSize_KeyDown(object sender, KeyEventArgs e)
        {
            // Same Enter rule for a typed font size.
            if (e.KeyCode == Keys.Enter)
            {
                this.SettingsChanged();
            }
        }

        /// <summary>
        /// Key down for number of chats.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void txtBoxNumChars_KeyDown(object sender, KeyEventArgs e)
        {
            // Same Enter rule for the character count.
            if (e.KeyCode == Keys.Enter)
            {
                this.SettingsChanged();
            }
        }

        /// <summary>
        /// Clean on exit.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // disposing is true on an explicit Dispose and false from the finalizer, where other
            // managed objects must not be touched.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize, late...
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.cmbBxFontName = new ComboBox();
            this.lblFontName = new Label();
            this.checkBoxBold = new CheckBox();
            this.checkBoxItalic = new CheckBox();
            this.cmbBoxFontSize = new ComboBox();
            this.lblFontSize = new Label();
            this.cmbBoxOutputFormat = new ComboBox();
            this.lblOutputFormat = new Label();
            this.btnExport = new Button();
            this.lblTextSample = new Label();
            this.chckBoxAntialiased = new CheckBox();
            this.lblFirstChar = new Label();
            this.lblNumChars = new Label();
            this.txtBoxFirstChar = new TextBox();
            this.txtBoxNumChars = new TextBox();
            this.saveFileDialog1 = new SaveFileDialog();
            this.chckBoxMono = new CheckBox();
            this.SuspendLayout();
            // 
            // cmbBxFontName
            // 
            this.cmbBxFontName.FormattingEnabled = true;
            this.cmbBxFontName.Location = new System.Drawing.Point(90, 10);
            this.cmbBxFontName.Name = "cmbBxFontName";
            this.cmbBxFontName.Size = new System.Drawing.Size(152, 21);
            this.cmbBxFontName.TabIndex = 0;
            this.cmbBxFontName.Text = "Microsoft Sans Serif";
            this.cmbBxFontName.SelectedIndexChanged += new EventHandler(this.cmbBxFontName_SelectedIndexChanged);
            // 
            // lblFontName
            // 
            this.lblFontName.AutoSize = true;
            this.lblFontName.Location = new System.Drawing.Point(55, 13);
            this.lblFontName.Name = "lblFontName";
            this.lblFontName.Size = new System.Drawing.Size(31, 13);
            this.lblFontName.TabIndex = 1;
            this.lblFontName.Text = "Font:";
            // 
            // checkBoxBold
            // 
            this.checkBoxBold.AutoSize = true;
            this.checkBoxBold.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxBold.Location = new System.Drawing.Point(260, 15);
            this.checkBoxBold.Name = "checkBoxBold";
            this.checkBoxBold.Size = new System.Drawing.Size(51, 17);
            this.checkBoxBold.TabIndex = 2;
            this.checkBoxBold.Text = "Bold";
            this.checkBoxBold.UseVisualStyleBackColor = true;
            this.checkBoxBold.CheckedChanged += new EventHandler(this.checkBoxBold_CheckedChanged);
            // 
            // checkBoxItalic
            // 
            this.checkBoxItalic.AutoSize = true;
            this.checkBoxItalic.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxItalic.Location = new System.Drawing.Point(260, 35);
            this.checkBoxItalic.Name = "checkBoxItalic";
            this.checkBoxItalic.Size = new System.Drawing.Size(48, 17);
            this.checkBoxItalic.TabIndex = 3;
            this.checkBoxItalic.Text = "Italic";
            this.checkBoxItalic.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.checkBoxItalic.UseVisualStyleBackColor = true;
            this.checkBoxItalic.CheckedChanged += new EventHandler(this.checkBoxItalic_CheckedChanged);
            // 
            // cmbBoxFontSize
            // 
            this.cmbBoxFontSize.FormattingEnabled = true;
            this.cmbBoxFontSize.Items.AddRange(new object[] {
            "8",
            "9",
            "10",
            "11",
            "12",
            "14",
            "16",
            "18",
            "20",
            "22",
            "23",
            "24",
            "26",
            "28",
            "36",
            "48",
            "72"});
            this.cmbBoxFontSize.Location = new System.Drawing.Point(90, 40);
            this.cmbBoxFontSize.Name = "cmbBoxFontSize";
            this.cmbBoxFontSize.Size = new System.Drawing.Size(152, 21);
            this.cmbBoxFontSize.TabIndex = 4;
            this.cmbBoxFontSize.Text = "8";
            this.cmbBoxFontSize.SelectedIndexChanged += new EventHandler(this.cmbBoxFontSize_SelectedIndexChanged);
            this.cmbBoxFontSize.KeyDown += new KeyEventHandler(this.cmbBoxFontSize_KeyDown);
            // 
            // lblFontSize
            // 
            this.lblFontSize.AutoSize = true;
            this.lblFontSize.Location = new System.Drawing.Point(55, 43);
            this.lblFontSize.Name = "lblFontSize";
            this.lblFontSize.Size = new System.Drawing.Size(30, 13);
            this.lblFontSize.TabIndex = 5;
            this.lblFontSize.Text = "Size:";
            // 
            // cmbBoxOutputFormat
            // 
            this.cmbBoxOutputFormat.FormattingEnabled = true;
            this.cmbBoxOutputFormat.Items.AddRange(new object[] {
            "1-Bit Bitmap",
            "2-Bit Bitmap"});
            this.cmbBoxOutputFormat.Location = new System.Drawing.Point(90, 70);
            this.cmbBoxOutputFormat.Name = "cmbBoxOutputFormat";
            this.cmbBoxOutputFormat.Size = new System.Drawing.Size(152, 21);
            this.cmbBoxOutputFormat.TabIndex = 6;
            this.cmbBoxOutputFormat.Text = "1-Bit Bitmap";
            // 
            // lblOutputFormat
            // 
            this.lblOutputFormat.AutoSize = true;
            this.lblOutputFormat.Location = new System.Drawing.Point(11, 73);
            this.lblOutputFormat.Name = "lblOutputFormat";
            this.lblOutputFormat.Size = new System.Drawing.Size(74, 13);
            this.lblOutputFormat.TabIndex = 7;
            this.lblOutputFormat.Text = "Output format:";
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(373, 70);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(80, 25);
            this.btnExport.TabIndex = 8;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new EventHandler(this.btnExport_Click);
            // 
            // lblTextSample
            // 
            this.lblTextSample.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.lblTextSample.BackColor = SystemColors.Control;
            this.lblTextSample.Location = new System.Drawing.Point(16, 107);
            this.lblTextSample.Name = "lblTextSample";
            this.lblTextSample.Size = new System.Drawing.Size(436, 20);
            this.lblTextSample.TabIndex = 9;
            this.lblTextSample.Text = "Text Sample";
            this.lblTextSample.FontChanged += new EventHandler(this.lblTextSample_FontChanged);
            this.lblTextSample.SizeChanged += new EventHandler(this.lblTextSample_SizeChanged);
            this.lblTextSample.TextChanged += new EventHandler(this.lblTextSample_TextChanged);
            // 
            // chckBoxAntialiased
            // 
            this.chckBoxAntialiased.AutoSize = true;
            this.chckBoxAntialiased.Checked = true;
            this.chckBoxAntialiased.CheckState = CheckState.Checked;
            this.chckBoxAntialiased.Location = new System.Drawing.Point(260, 55);
            this.chckBoxAntialiased.Name = "chckBoxAntialiased";
            this.chckBoxAntialiased.Size = new System.Drawing.Size(80, 17);
            this.chckBoxAntialiased.TabIndex = 10;
            this.chckBoxAntialiased.Text = "Anti-aliased";
            this.chckBoxAntialiased.UseVisualStyleBackColor = true;
            // 
            // lblFirstChar
            // 
            this.lblFirstChar.AutoSize = true;
            this.lblFirstChar.Location = new System.Drawing.Point(328, 13);
            this.lblFirstChar.Name = "lblFirstChar";
            this.lblFirstChar.Size = new System.Drawing.Size(53, 13);
            this.lblFirstChar.TabIndex = 11;
            this.lblFirstChar.Text = "Unicode Start:";
            // 
            // lblNumChars
            // 
            this.lblNumChars.AutoSize = true;
            this.lblNumChars.Location = new System.Drawing.Point(312, 43);
            this.lblNumChars.Name = "lblNumChars";
            this.lblNumChars.Size = new System.Drawing.Size(51, 13);
            this.lblNumChars.TabIndex = 12;
            this.lblNumChars.Text = "Number of Chars:";
            // 
            // txtBoxFirstChar
            // 
            this.txtBoxFirstChar.AcceptsTab = true;
            this.txtBoxFirstChar.Location = new System.Drawing.Point(400, 10);
            this.txtBoxFirstChar.Name = "txtBoxFirstChar";
            this.txtBoxFirstChar.Size = new System.Drawing.Size(82, 20);
            this.txtBoxFirstChar.TabIndex = 13;
            this.txtBoxFirstChar.Text = "0x0020";
            this.txtBoxFirstChar.KeyDown += new KeyEventHandler(this.txtBoxFirstChar_KeyDown);
            // 
            // txtBoxNumChars
            // 
            this.txtBoxNumChars.Location = new System.Drawing.Point(400, 40);
            this.txtBoxNumChars.Name = "txtBoxNumChars";
            this.txtBoxNumChars.Size = new System.Drawing.Size(82, 20);
            this.txtBoxNumChars.TabIndex = 14;
            this.txtBoxNumChars.Text = "95";
            this.txtBoxNumChars.KeyDown += new KeyEventHandler(this.txtBoxNumChars_KeyDown);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "h";
            this.saveFileDialog1.Filter = "C Header file|*.h|MDCFONT file|*.mdcfont";
            this.saveFileDialog1.Title = "Export Font";
            // 
            // chckBoxMono
            // 
            this.chckBoxMono.AutoSize = true;
            this.chckBoxMono.Location = new System.Drawing.Point(260, 75);
            this.chckBoxMono.Name = "chckBoxMono";
            this.chckBoxMono.Size = new System.Drawing.Size(88, 17);
            this.chckBoxMono.TabIndex = 15;
            this.chckBoxMono.Text = "Monospaced";
            this.chckBoxMono.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(512, 201);
            this.Controls.Add(this.chckBoxMono);
            this.Controls.Add(this.txtBoxNumChars);
            this.Controls.Add(this.txtBoxFirstChar);
            this.Controls.Add(this.lblNumChars);
            this.Controls.Add(this.lblFirstChar);
            this.Controls.Add(this.chckBoxAntialiased);
            this.Controls.Add(this.lblTextSample);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.lblOutputFormat);
            this.Controls.Add(this.cmbBoxOutputFormat);
            this.Controls.Add(this.lblFontSize);
            this.Controls.Add(this.cmbBoxFontSize);
            this.Controls.Add(this.checkBoxItalic);
            this.Controls.Add(this.checkBoxBold);
            this.Controls.Add(this.lblFontName);
            this.Controls.Add(this.cmbBxFontName);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(510, 200);
            this.Name = "Form1";
            this.Text = "ElraZo";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
