/*
 * Drives the ElraZo form through its controls and reads back what it exports. Each test gets a
 * shown Form1 with DejaVu Sans picked and its own temporary folder, both removed in Dispose. Set
 * writes a control's Text, and Export clicks btnExport and returns the written file's path. Filter
 * index 1 gives the C header and index 2 the .mdcfont, which MdcFont parses. Several tests export
 * both from the same settings and compare them, or compare two .mdcfont exports that differ in one
 * setting.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using ElraZo;
    using Xunit;

    public sealed class ElraZoTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class per test, so each test builds its own form.
        /// </summary>
        private readonly Form1 form = new Form1();

        private readonly string folder = Ui.TempFolder();

        public ElraZoTests()
        {
            this.form.Show();
            // The sample label's font and every export below start from DejaVu Sans.
            Ui.Find<ComboBox>(this.form, "cmbBxFontName").SelectedItem = "DejaVu Sans";
        }

        public void Dispose()
        {
            this.form.Dispose();
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void SampleShowsTheRangeInTheChosenFontAndFollowsEnter()
        {
            Label sample = Ui.Find<Label>(this.form, "lblTextSample");
            // The default range opens with the space character, and each character is followed by
            // a space, so the text begins with two spaces. The ampersand is doubled because a
            // Label otherwise takes a single '&' as a mnemonic marker.
            Assert.StartsWith("  ! \" # $ % && ' ( ", sample.Text);
            Assert.EndsWith(" | } ~  ", sample.Text);

            Ui.Find<ComboBox>(this.form, "cmbBxFontName").SelectedItem = "DejaVu Serif";
            Assert.Equal("DejaVu Serif", sample.Font.Name);

            // First character 0x41 with a count of 3 gives A, B and C.
            this.Set("txtBoxFirstChar", "0x41");
            this.Set("txtBoxNumChars", "3");
            Ui.Raise(Ui.Find<TextBox>(this.form, "txtBoxNumChars"), "OnKeyDown", new KeyEventArgs(Keys.Enter));
            Assert.Equal("A B C  ", sample.Text);
        }

        [Theory]
        [InlineData("1-Bit Bitmap", "seVELRENIA_BITMAP_1BIT")]
        [InlineData("2-Bit Bitmap", "seVELRENIA_BITMAP_2BIT")]
        public void HeaderExportWritesTableAndPixelsOfTheMdcfontAndTheFontStruct(string format, string bitmapType)
        {
            this.Set("txtBoxFirstChar", "0x41");
            this.Set("txtBoxNumChars", "3");
            this.Set("cmbBoxOutputFormat", format);
            string header = File.ReadAllText(this.Export("Font.h", 1));
            MdcFont font = new MdcFont(this.Export("Font.mdcfont", 2));

            Assert.StartsWith("/* ElraZo.exe C header generated file ( Font.h ) */", header);
            // There is one table entry per character: the width in four hex digits, the offset
            // into the pixel data in eight, then the code point.
            MatchCollection table = Regex.Matches(header, @"0x([0-9A-F]{4}), 0x([0-9A-F]{8}), // /\* Unicode 0x([0-9A-F]{8}) \*/");
            Assert.Equal(3, table.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(font.Widths[i], Convert.ToInt32(table[i].Groups[1].Value, 16));
                Assert.Equal(font.Offsets[i], Convert.ToInt32(table[i].Groups[2].Value, 16));
                Assert.Equal(0x41 + i, Convert.ToInt32(table[i].Groups[3].Value, 16));
            }

            int start = header.IndexOf("const uint8_t Font_pxdata[] = {", StringComparison.Ordinal);
            // The pixel array runs from its declaration to the first closing brace after it. Only
            // two-digit hex tokens inside it count as bytes.
            string pixels = header.Substring(start, header.IndexOf("};", start, StringComparison.Ordinal) - start);
            byte[] bytes = Regex.Matches(pixels, @"\b0x([0-9A-F]{2})\b").Cast<Match>().Select(m => Convert.ToByte(m.Groups[1].Value, 16)).ToArray();
            Assert.Equal(font.Data, bytes);

            // The struct gives the bitmap type of the chosen format, the height, the count 3 and
            // the first code 0x41, then casts of the table and pixel arrays.
            Assert.Contains(
                "const seVELRENIA_GFX_FontStruct Font = {\n    " + bitmapType + ",\n    0x" + font.Height.ToString("X4") +
                ",\n    0x00000003,\n    0x00000041,\n    (seVELRENIA_GFX_FontChar *) Font_charstbl,\n    (uint8_t *) Font_pxdata,",
                header);
        }

        [Fact]
        public void MdcfontExportWritesHeaderTableAndRowPaddedPixels()
        {
            this.Set("txtBoxFirstChar", "0x41");
            this.Set("txtBoxNumChars", "3");
            string path = this.Export("Font.mdcfont", 2);
            MdcFont font = new MdcFont(path);

            // The default output format writes depth 0, one bit per pixel, with no compression.
            Assert.Equal(new[] { 0, 0, 3, 0x41 }, new[] { font.Depth, font.Compression, font.Count, font.First });
            // The table follows the 20-byte header at 8 bytes per character, so with 3 characters
            // the pixels start at 44.
            Assert.Equal(20u, font.TableStart);
            Assert.Equal(20u + (3 * 8), font.DataStart);
            int offset = 0;
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(offset, font.Offsets[i]);
                Assert.Equal(0, font.Flags[i]);
                // Each row is padded to whole bytes. A width of 10 takes 2 bytes per row, and the
                // shift by 10 - 8 = 2 leaves only the unused high bits of the last byte.
                int rowBytes = (font.Widths[i] + 7) / 8;
                for (int y = 0; y < font.Height; y++)
                {
                    // The bits past the glyph's width in a row's last byte stay clear.
                    int last = font.Data[offset + (y * rowBytes) + rowBytes - 1];
                    Assert.Equal(0, last >> (font.Widths[i] - (8 * (rowBytes - 1))));
                }

                // Glyphs are packed back to back, so each offset is the sum of the sizes before
                // it.
                offset += rowBytes * font.Height;
            }

            Assert.Equal(font.DataStart + offset, new FileInfo(path).Length);
            Assert.Contains(font.Data, b => b != 0);
        }

        [Theory]
        [InlineData("cmbBoxFontSize", "abc")]
        [InlineData("txtBoxFirstChar", "zz")]
        public void SettingsThatDoNotParseShowTheErrorBoxAndExportNothing(string box, string text)
        {
            this.Set(box, text);
            List<string> shown = new List<string>();
            // The handler records each dialog's caption and closes it so the click can return;
            // exactly one caption is expected.
            using (Ui.OnDialog(dialog => { shown.Add(dialog.Text); dialog.Close(); }))
            {
                Ui.Find<Button>(this.form, "btnExport").PerformClick();
            }

            Assert.Equal(new[] { "ElraZo Error" }, shown);
            Assert.Empty(Directory.GetFiles(this.folder));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MonospacedGivesEveryGlyphTheWidthOfTheWidestFromSpaceToZAndKeepsItsInk(bool italic)
        {
            Ui.Find<CheckBox>(this.form, "checkBoxItalic").Checked = italic;
            MdcFont proportional = new MdcFont(this.Export("Proportional.mdcfont", 2));
            Ui.Find<CheckBox>(this.form, "chckBoxMono").Checked = true;
            MdcFont monospaced = new MdcFont(this.Export("Monospaced.mdcfont", 2));

            // The width check below means something only if the proportional font has differing
            // widths.
            Assert.True(proportional.Widths.Distinct().Count() > 1);
            // Glyph 0 is the space, so the first 'Z' - ' ' + 1 = 59 glyphs run from space to Z.
            // Monospacing widens every glyph to the widest of those and leaves the summed levels
            // of each unchanged.
            Assert.Equal(proportional.Widths.Take('Z' - ' ' + 1).Max(), monospaced.Widths.Distinct().Single());
            for (int i = 0; i <= 'Z' - ' '; i++)
            {
                Assert.Equal(proportional.Ink(i), monospaced.Ink(i));
            }
        }

        [Fact]
        public void TwoBitLevelsTakeTheTopTwoBitsOfAlpha()
        {
            // The two exports differ only in output format, so the loop below reads the same pixel
            // positions in both.
            this.Set("cmbBoxFontSize", "16");
            this.Set("cmbBoxOutputFormat", "1-Bit Bitmap");
            MdcFont oneBit = new MdcFont(this.Export("OneBit.mdcfont", 2));
            this.Set("cmbBoxOutputFormat", "2-Bit Bitmap");
            MdcFont twoBit = new MdcFont(this.Export("TwoBit.mdcfont", 2));

            Assert.Equal(1, twoBit.Depth);
            List<int> levels = new List<int>();
            for (int i = 0; i < twoBit.Count; i++)
            {
                for (int y = 0; y < twoBit.Height; y++)
                {
                    for (int x = 0; x < twoBit.Widths[i]; x++)
                    {
                        // Alpha bit 7 is the 1-bit pixel and the level's high bit.
                        levels.Add(twoBit.Pixel(i, x, y));
                        Assert.Equal(oneBit.Pixel(i, x, y), twoBit.Pixel(i, x, y) >> 1);
                    }
                }
            }

            // Antialiased edges have partial alpha, so alpha bit 6 differs from bit 7 somewhere.
            Assert.Equal(new[] { 0, 1, 2, 3 }, levels.Distinct().OrderBy(l => l));
        }

        private void Set(string name, string text)
        {
            // Text serves for both combo boxes and text boxes, so one helper sets either kind.
            Ui.Find<Control>(this.form, name).Text = text;
        }

        private string Export(string name, int filterIndex)
        {
            // filterIndex chooses the save type: the tests pass 1 for the C header and 2 for the
            // .mdcfont.
            string path = Path.Combine(this.folder, name);
            using (Ui.AnswerFileDialog(path, filterIndex))
            {
                Ui.Find<Button>(this.form, "btnExport").PerformClick();
            }

            Assert.True(File.Exists(path), path);
            return path;
        }
    }
}
