/*
 * Checks the list, the size total and the export of VELRENIASerFlashImg, using fonts and images
 * made by SerFlashImgForm. A font of n characters takes 20 + 8n + 8n bytes, and an image takes 12
 * header bytes plus its data. Each item is padded to a multiple of 16 in the total and in the
 * .bin. The last three tests trace the placement of items within 1 MiB banks through offsets,
 * padding and bank changes.
 */
namespace Tests
{
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    public sealed class SerFlashImgTests : SerFlashImgForm
    {
        /// <summary>
        /// The total appears as eight hex digits with a 0x prefix.
        /// </summary>
        private string TotalSize => Ui.Find<Label>(this.Form, "lblOutputSize").Text;

        [Fact]
        public void AddSortsFilesByTypeSkipsListedOnesAndTotalsTheirSizes()
        {
            string font = this.WriteFont("a_font.mdcfont", 2);
            string image = this.WriteImage("b_image.mdcimg", 12);
            string text = Path.Combine(this.Folder, "c_text.txt");
            File.WriteAllText(text, "abc");

            this.Add(font, image, text);
            // Adding a listed file again leaves a single entry for it.
            this.Add(font);

            Assert.Equal(new[] { "a_font" }, this.List.Groups["font"].Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal(new[] { "b_image" }, this.List.Groups["image"].Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal(new[] { "c_text" }, this.List.Groups["wrongType"].Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal(3, this.List.Items.Count);
            // The second column holds the full path and the third the size. A 2-character font is
            // 20 + 16 + 16 = 52 = 0x34 bytes, and a 12-byte image is 12 + 12 = 0x18.
            Assert.Equal(new[] { font, "0x000034" }, new[] { this.List.Items[0].SubItems[1].Text, this.List.Items[0].SubItems[2].Text });
            Assert.Equal("0x000018", this.List.Items[1].SubItems[2].Text);

            // 0x34 and 0x18, each rounded up to 16: 0x40 + 0x20; the text file is not exported.
            Assert.Equal("0x00000060", this.TotalSize);
        }

        [Fact]
        public void RemoveButtonAndDeleteKeyTakeOutTheSelectedItems()
        {
            this.Add(this.WriteFont("a_font.mdcfont", 2), this.WriteImage("b_image.mdcimg", 12), this.WriteImage("c_image.mdcimg", 36));

            this.List.Items[0].Selected = true;
            Ui.Find<Button>(this.Form, "btnRemove").PerformClick();
            Assert.Equal(new[] { "b_image", "c_image" }, this.List.Items.Cast<ListViewItem>().Select(i => i.Text));
            // Sizes 0x34, 0x18 and 0x30 pad to 0x40, 0x20 and 0x30. Removing the font leaves 0x50,
            // then the Delete key removes c_image to leave 0x20.
            Assert.Equal("0x00000050", this.TotalSize);

            this.List.Items[1].Selected = true;
            Ui.Raise(this.List, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Assert.Equal(new[] { "b_image" }, this.List.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal("0x00000020", this.TotalSize);
        }

        [Fact]
        public void ExportWritesAlignedItemsWithAbsolutePointersAndTheirAddresses()
        {
            string first = this.WriteFont("a_font.mdcfont", 2);
            string second = this.WriteFont("b_font.mdcfont", 3);
            string image = this.WriteImage("c_image.mdcimg", 12);
            string text = Path.Combine(this.Folder, "d_text.txt");
            File.WriteAllText(text, "abc");
            this.Add(first, second, image, text);

            string path;
            using (File.OpenRead(image))
            {
                // Open for reading elsewhere too.
                path = this.Export("flash");
            }

            byte[] bin = File.ReadAllBytes(path + ".bin");
            string header = File.ReadAllText(path + ".h");

            Assert.StartsWith("/* VELRENIASerFlashImg.exe C header generated file ( flash.h ) */", header);
            Assert.True(header.IndexOf("/* Fonts */") < header.IndexOf("/* Images */"));
            // a_font (0x34, padded to 0x40) sits at 0, and b_font (20 + 24 + 24 = 0x44, padded to
            // 0x50) at 0x40. The image (0x18, padded to 0x20) sits at 0x90, so the .bin ends at
            // 0xB0.
            AssertItem(bin, header, first, 0, 0);
            AssertItem(bin, header, second, 0, 0x40);
            AssertItem(bin, header, image, 0, 0x90);
            Assert.Equal(0xB0, bin.Length);
            Assert.DoesNotContain("d_text", header);
            Assert.Equal("Done", this.Status);
        }

        [Fact]
        public void AnItemThatWouldReachTheBankEndStartsANewBankAfter0xFF()
        {
            // Each image is 12 + 0x90000 - 12 = 0x90000 bytes, and two would need 0x120000 of a
            // 0x100000 bank. The second therefore moves to bank 1, and 0x70000 bytes of 0xFF fill
            // the gap, for a total of 0x190000.
            string first = this.WriteImage("a_image.mdcimg", 0x90000 - 12);
            string second = this.WriteImage("b_image.mdcimg", 0x90000 - 12);
            this.Add(first, second);
            Assert.Equal("0x00190000", this.TotalSize);

            string path = this.Export("flash");
            byte[] bin = File.ReadAllBytes(path + ".bin");
            string header = File.ReadAllText(path + ".h");

            AssertItem(bin, header, first, 0, 0);
            Assert.All(bin.Skip(0x90000).Take(0x70000), b => Assert.Equal(0xFF, b));
            AssertItem(bin, header, second, 1, 0);
            Assert.Equal(0x190000, bin.Length);
        }

        [Fact]
        public void ATotalPast16MiBTurnsTheLabelRedAndExportWritesNothing()
        {
            // Over half a bank each, so every image takes a bank of its own: 17 banks.
            this.Add(Enumerable.Range(0, 17).Select(i => this.WriteImage("image" + i + ".mdcimg", 0x80001 - 12)).ToArray());
            // Each 0x80001-byte image pads to 0x80010, too big to share a bank. Sixteen full banks
            // of 0x100000 plus the last image give 0x1080010, over 0x1000000.
            Assert.Equal("0x01080010", this.TotalSize);
            Assert.Equal(Color.DarkRed, Ui.Find<Label>(this.Form, "lblOutputSize").ForeColor);

            // Past the limit the export writes neither the .bin nor the .h.
            string path = this.Export("flash");
            Assert.False(File.Exists(path + ".bin"));
            Assert.False(File.Exists(path + ".h"));
        }
    }
}
