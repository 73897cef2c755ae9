namespace Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// Shows a VELRENIASerFlashImg window and answers its Add and Export dialogs; makes .mdcfont
    /// and .mdcimg files in the formats that it reads.
    /// </summary>
    public abstract class SerFlashImgForm : IDisposable
    {
        protected SerFlashImgForm()
        {
            this.Form = new VELRENIASerFlashImg.VELRENIASerFlashImg();
            this.Form.Show();
        }

        protected Form Form { get; }

        protected string Folder { get; } = Ui.TempFolder();

        protected ListView List => Ui.Find<ListView>(this.Form, "listView1");

        protected string Status => Ui.Find<Label>(this.Form, "lblStatus").Text;

        public void Dispose()
        {
            this.Form.Dispose();
            Directory.Delete(this.Folder, true);
        }

        protected void Add(params string[] files)
        {
            using (Ui.AnswerFileDialog(string.Join(" ", files.Select(f => "\"" + f + "\""))))
            {
                Ui.Find<Button>(this.Form, "btnAdd").PerformClick();
            }
        }

        /// <summary>
        /// Exports through the save dialog and returns the path without extension.
        /// </summary>
        protected string Export(string name)
        {
            string path = Path.Combine(this.Folder, name);
            using (Ui.AnswerFileDialog(path))
            {
                Ui.Find<Button>(this.Form, "btnExport").PerformClick();
            }

            return path;
        }

        /// <summary>
        /// A font of count 8-pixel-wide, 8-row characters (8 bytes each) from the space on.
        /// </summary>
        protected string WriteFont(string name, int count)
        {
            string path = Path.Combine(this.Folder, name);
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((ushort)8);
                writer.Write((uint)count);
                writer.Write((uint)0x20);
                writer.Write(20u);
                writer.Write((uint)(20 + (count * 8)));
                for (int i = 0; i < count; i++)
                {
                    writer.Write((ushort)8);
                    writer.Write((ushort)0);
                    writer.Write((uint)(i * 8));
                }

                writer.Write(Pattern(count * 8));
            }

            return path;
        }

        /// <summary>
        /// An 8 bpp greyscale image with header (format code 5) of dataLength pixel bytes.
        /// </summary>
        protected string WriteImage(string name, int dataLength)
        {
            string path = Path.Combine(this.Folder, name);
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write((ushort)16);
                writer.Write((ushort)(dataLength / 16));
                writer.Write((ushort)16);
                writer.Write((ushort)5);
                writer.Write(12u);
                writer.Write(Pattern(dataLength));
            }

            return path;
        }

        /// <summary>
        /// Checks that item file stands in the .bin at offset in bank (1 MiB each), its pointers
        /// made absolute from 0x40000 + offset, padded with 0xFF to 16 bytes, and that the .h
        /// gives its addresses.
        /// </summary>
        protected static void AssertItem(byte[] bin, string header, string file, int bank, int offset)
        {
            byte[] item = File.ReadAllBytes(file);
            uint address = 0x40000u + (uint)offset;
            string name = Path.GetFileNameWithoutExtension(file);
            string defines = string.Format("#define {0}_RMADRH   0x{1:X8} \n#define {0}_ADDR     0x{2:X8} \n", name, bank * 0x100000, address);
            int[] pointers = file.EndsWith(".mdcfont", StringComparison.Ordinal) ? new[] { 12, 16 } : new[] { 8 };
            foreach (int pointer in pointers)
            {
                uint absolute = BitConverter.ToUInt32(item, pointer) + address;
                BitConverter.GetBytes(absolute).CopyTo(item, pointer);
                defines += string.Format("#define {0}_{1}_ADDR{2}0x{3:X8} \n", name, pointer == 12 ? "CHARSTBL" : "PXDATA", pointer == 12 ? "  " : "   ", absolute);
            }

            Assert.Contains(defines, header);
            int start = (bank * 0x100000) + offset;
            Assert.Equal(item, bin.Skip(start).Take(item.Length));
            for (int end = start + item.Length; end % 16 != 0; end++)
            {
                Assert.Equal(0xFF, bin[end]);
            }
        }

        private static byte[] Pattern(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i % 251)).ToArray();
        }
    }
}
