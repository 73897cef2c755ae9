/*
 * Windows Forms tool that gathers image and font asset files into a list, packs them into a flash
 * image (.bin) with a matching C header of address defines, and can then program that image
 * through J-Link Commander. Adding or removing files recomputes a size estimate that follows the
 * same 1 MiB banking and 16-byte alignment as the export. The estimate's label color also decides
 * whether export may run. Export reads each listed file again from disk, writes all fonts before
 * all images, and relocates offsets in each file's header by the address the file lands at. The
 * J-Link folder is found in the registry when the flash checkbox is ticked, or checked from a
 * typed or browsed path, and is kept in JLINKPATH, which must be non-null for flashing to start.
 */
namespace VELRENIASerFlashImg
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Globalization;
    using System.Linq;
    using Microsoft.Win32;

    public partial class VELRENIASerFlashImg : Form
    {
        /// <summary>
        /// Streams for the header and binary outputs of the current export; they are disposed in
        /// the export's finally block.
        /// </summary>
        private FileStream fsHfile;
        private FileStream fsBINfile;
        /// <summary>
        /// Streams for the generated command script and settings file; both are written and
        /// disposed before J-Link Commander is started.
        /// </summary>
        private FileStream controlfile;
        private FileStream settingsfile;
        /// <summary>
        /// Full paths of the script and settings files, passed as arguments to J-Link Commander.
        /// </summary>
        private string scriptFileFullName;
        private string settingsFileFullName;
        /// <summary>
        /// Export path from the save dialog with its extension removed; .h and .bin are appended to
        /// it, and the script loads fileName + ".bin".
        /// </summary>
        private string fileName;
        /// <summary>
        /// Working folder that holds the script and settings; it is deleted recursively after
        /// J-Link Commander exits.
        /// </summary>
        private string completePath;
        /// <summary>
        /// Folder of a J-Link install that passed validation, or null; while it is null, export
        /// skips flashing even with the checkbox ticked.
        /// </summary>
        private string JLINKPATH;

        /// <summary>
        /// No J-Link lookup happens here; JLINKPATH stays null until the flash checkbox is ticked.
        /// </summary>
        public VELRENIASerFlashImg()
        {
            InitializeComponent();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                foreach (string file in openFileDialog1.FileNames)
                {
                    FileInfo info = new FileInfo(file);
                    // Paths already in the list are skipped, as are files of 0x100000 bytes (1
                    // MiB) or more, which could not fit in one bank; skipped files produce no
                    // message.
                    if ((!isFileIncluded(file)) && info.Length < 0x100000)
                    {
                        // Any extension other than exactly .mdcimg or .mdcfont puts the file in
                        // the Wrong type group, which is listed but never exported; the ==
                        // comparison is case-sensitive.
                        ListViewGroup group = listView1.Groups["wrongType"];
                        if (Path.GetExtension(file) == ".mdcimg")
                        {
                            group = listView1.Groups["image"];
                        }
                        else if (Path.GetExtension(file) == ".mdcfont")
                        {
                            group = listView1.Groups["font"];
                        }

                        // The item text, the file name without extension, becomes the prefix of
                        // the #define names in the generated header.
                        ListViewItem itm = new ListViewItem(Path.GetFileNameWithoutExtension(file), 0, group);
                        itm.SubItems.Add(file);
                        // The size is stored as hex padded to at least six digits, e.g. 4660 bytes
                        // gives 0x001234; export and the size estimate parse this text back with
                        // InputRangeToInt instead of asking the file again.
                        itm.SubItems.Add(info.Length.ToString("X").PadLeft(6, '0').Insert(0, "0x"));
                        listView1.Items.Add(itm);
                    }
                }

                sizeLabelUpdate();
            }
        }

        /// <summary>
        /// Duplicate check by exact, case-sensitive comparison with the full paths in the Address
        /// column, one item at a time.
        /// </summary>
        private bool isFileIncluded(string file)
        {
            foreach (ListViewItem item in listView1.Items)
            {
                if (item.SubItems[1].Text == file)
                {
                    return true;
                }
            }

            return false;
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem itm in listView1.SelectedItems)
            {
                itm.Remove();
            }

            // Recomputing the total after removal keeps the export gate in lblOutputSize current.
            sizeLabelUpdate();
        }

        /// <summary>
        /// Writes &lt;name&gt;.bin and &lt;name&gt;.h from the listed fonts and images, then
        /// optionally flashes the .bin. Exceptions are not caught here; the finally blocks only
        /// close the files.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            if (listView1.Items.Count == 0)
            {
                return;
            }
            lblStatus.ForeColor = Color.DarkGreen;
            lblStatus.Text = "Converting";
            // lblOutputSize is black only when sizeLabelUpdate found the total at or under
            // 0x1000000, so an oversized list goes to the else branch, which clears the status
            // text.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK && Path.GetFileName(saveFileDialog1.FileName) != null && lblOutputSize.ForeColor == Color.Black)
            {
                try
                {
                    fileName = saveFileDialog1.FileName;
                    // A dot before the last separator belongs to a folder name, so C:\out.v2\img
                    // stays whole while C:\out\img.bin becomes C:\out\img.
                    int index = fileName.LastIndexOf('.');
                    if (index == -1 || index < fileName.LastIndexOf(Path.DirectorySeparatorChar))
                    {
                        index = fileName.Length;
                    }
                    fileName = fileName.Substring(0, index);
                    // Old outputs are removed first; File.Delete does nothing when the file is
                    // absent.
                    File.Delete(fileName + ".bin");
                    File.Delete(fileName + ".h");
                    fsHfile = new FileStream(fileName + ".h", FileMode.Create);
                    fsBINfile = new FileStream(fileName + ".bin", FileMode.Create);
                    // Disposing binWriter also closes fsBINfile, so the later Dispose call in
                    // finally has no further effect.
                    using (BinaryWriter binWriter = new BinaryWriter(fsBINfile))
                    using (StreamWriter HfileWriter = new StreamWriter(fsHfile))
                    {
                        HfileWriter.WriteLine("/* VELRENIASerFlashImg.exe C header generated file ( {0} ) */\n\n", Path.GetFileName(saveFileDialog1.FileName) + ".h");
                        // dataAddr is the address of the next item within the current bank and
                        // starts at 0x40000; byteCount is the number of bytes already written in
                        // the current bank; bankOffset is the bank base, a multiple of 0x100000;
                        // lastPosition is the output position where the current item starts.
                        UInt32 dataAddr = 0x40000;
                        UInt32 byteCount = 0;
                        UInt32 toWrite = 0;
                        UInt32 charCount = 0;
                        UInt32 userDataAddr = 0;
                        UInt32 uint32Data;
                        UInt16 uint16Data;
                        Byte uint8Data;
                        UInt32 bankOffset = 0;
                        long lastPosition = binWriter.BaseStream.Position;

                        HfileWriter.Write("  /* Fonts */\n");

                        // Groups[0] is the font group and Groups[1] the image group, by their
                        // order in InitializeComponent; listed files that no longer exist are
                        // skipped without notice.
                        foreach (ListViewItem item in listView1.Groups[0].Items)
                        {
                            if (File.Exists(item.SubItems[1].Text))
                            {
                                using (BinaryReader FontReader = new BinaryReader(File.OpenRead(item.SubItems[1].Text)))
                                {
                                    // toWrite is the size recorded when the file was added, not
                                    // its current size; copying stops once toWrite bytes of this
                                    // item are in the output.
                                    toWrite = (UInt32)InputRangeToInt(item.SubItems[2].Text);
                                    // Bank switch happens when the item would reach the 1 MiB bank
                                    // end or 0x100000 bytes of addresses are used. The rest of the
                                    // bank is filled with 0xFF so the next bank begins at the next
                                    // 0x100000 in the .bin, and addresses restart at 0x40000.
                                    // Example: byteCount 0xFF000 and toWrite 0x2000 give 0x101000,
                                    // so 0x1000 bytes of 0xFF are written first.
                                    if (((byteCount + toWrite) >= 0x100000) || (dataAddr >= 0x140000))
                                    {
                                        while (byteCount != 0x100000)
                                        {
                                            byteCount++;
                                            binWriter.Write((Byte)0xFF);
                                        }

                                        lastPosition = binWriter.BaseStream.Position;
                                        bankOffset = bankOffset + 0x100000;
                                        dataAddr = 0x40000;
                                        byteCount = 0;
                                    }

                                    // The 20-byte font header holds two bytes, a 16-bit field, the
                                    // 32-bit entry count, an unchanged 32-bit field, and two
                                    // 32-bit values that are relocated by adding dataAddr. For
                                    // example, 0x14 read at dataAddr 0x40000 is written as
                                    // 0x40014.
                                    uint8Data = FontReader.ReadByte();
                                    binWriter.Write(uint8Data);
                                    uint8Data = FontReader.ReadByte();
                                    binWriter.Write(uint8Data);
                                    uint16Data = FontReader.ReadUInt16();
                                    binWriter.Write(uint16Data);
                                    charCount = FontReader.ReadUInt32();
                                    binWriter.Write(charCount);
                                    userDataAddr = FontReader.ReadUInt32();
                                    binWriter.Write(userDataAddr);
                                    userDataAddr = (FontReader.ReadUInt32()) + dataAddr;
                                    binWriter.Write(userDataAddr);
                                    // uint32Data keeps the first relocated value for the
                                    // _CHARSTBL_ADDR define, because userDataAddr is overwritten
                                    // by the second.
                                    uint32Data = userDataAddr;
                                    userDataAddr = (FontReader.ReadUInt32()) + dataAddr;
                                    binWriter.Write(userDataAddr);
                                    // The defines use the item name as prefix: _RMADRH gets the
                                    // bank base, _ADDR the item start, and the other two get the
                                    // relocated values, all as 8-digit hex.
                                    HfileWriter.Write("#define {0}_RMADRH   {1} \n", item.Text, ((bankOffset).ToString("X").PadLeft(8, '0')).Insert(0, "0x"));
                                    HfileWriter.Write("#define {0}_ADDR     {1} \n", item.Text, ((dataAddr).ToString("X").PadLeft(8, '0')).Insert(0, "0x"));
                                    HfileWriter.Write("#define {0}_CHARSTBL_ADDR  {1} \n", item.Text, ((uint32Data).ToString("X").PadLeft(8, '0')).Insert(0, "0x"));
                                    HfileWriter.Write("#define {0}_PXDATA_ADDR   {1} \n\n", item.Text, ((userDataAddr).ToString("X").PadLeft(8, '0')).Insert(0, "0x"));

                                    // Counts the 20 header bytes written above.
                                    byteCount = byteCount + 20;

                                    // Each table entry is 8 bytes (two 16-bit values and one
                                    // 32-bit value), copied unchanged; the count comes from the
                                    // file itself.
                                    for (UInt32 i = 0; i < charCount; i++)
                                    {
                                        uint16Data = FontReader.ReadUInt16();
                                        binWriter.Write(uint16Data);
                                        uint16Data = FontReader.ReadUInt16();
                                        binWriter.Write(uint16Data);
                                        uint32Data = FontReader.ReadUInt32();
                                        binWriter.Write(uint32Data);
                                        byteCount = byteCount + 8;
                                    }

                                    // Copies the rest of the file byte by byte until the output
                                    // holds exactly toWrite bytes for this item, counted from
                                    // lastPosition.
                                    while (binWriter.BaseStream.Position != toWrite + lastPosition)
                                    {
                                        binWriter.Write(FontReader.ReadByte());
                                        byteCount = byteCount + 1;
                                    }

                                    // Pads with 0xFF to the next 16-byte boundary in the bank;
                                    // dataAddr grows by the padding here and by toWrite below, so
                                    // it stays at 0x40000 + byteCount. Example: toWrite 0x1234
                                    // from byteCount 0 adds 12 bytes, giving byteCount 0x1240 and
                                    // dataAddr 0x41240.
                                    while ((byteCount % 16) != 0)
                                    {
                                        byteCount = byteCount + 1;
                                        dataAddr = dataAddr + 1;
                                        binWriter.Write((Byte)0xFF);
                                    }

                                    // The next item starts after the padding.
                                    lastPosition = binWriter.BaseStream.Position;
                                    dataAddr = dataAddr + toWrite;

                                }
                            }
                        }

                        // Images follow all fonts in the same banks, so an image can share a bank
                        // with the last font.
                        HfileWriter.Write("\n  /* Images */\n");

                        foreach (ListViewItem item in listView1.Groups[1].Items)
                        {
                            if (File.Exists(item.SubItems[1].Text))
                            {
                                using (BinaryReader ImageReader = new BinaryReader(File.OpenRead(item.SubItems[1].Text)))
                                {
                                    // Same size source and bank-switch rule as for fonts.
                                    toWrite = (UInt32)InputRangeToInt(item.SubItems[2].Text);
                                    if (((byteCount + toWrite) >= 0x100000) || (dataAddr >= 0x140000))
                                    {
                                        while (byteCount != 0x100000)
                                        {
                                            byteCount++;
                                            binWriter.Write((Byte)0xFF);
                                        }

                                        lastPosition = binWriter.BaseStream.Position;
                                        bankOffset = bankOffset + 0x100000;
                                        dataAddr = 0x40000;
                                        byteCount = 0;
                                    }

                                    // The 12-byte image header holds three 16-bit fields and two
                                    // bytes copied unchanged, then one 32-bit value relocated by
                                    // dataAddr and exported as _PXDATA_ADDR.
                                    uint16Data = ImageReader.ReadUInt16();
                                    binWriter.Write(uint16Data);
                                    uint16Data = ImageReader.ReadUInt16();
                                    binWriter.Write(uint16Data);
                                    uint16Data = ImageReader.ReadUInt16();
                                    binWriter.Write(uint16Data);
                                    uint8Data = ImageReader.ReadByte();
                                    binWriter.Write(uint8Data);
                                    uint8Data = ImageReader.ReadByte();
                                    binWriter.Write(uint8Data);
                                    userDataAddr = (ImageReader.ReadUInt32()) + dataAddr;
                                    binWriter.Write(userDataAddr);
                                    byteCount = byteCount + 12;

                                    HfileWriter.Write("#define {0}_RMADRH   {1} \n", item.Text, ((bankOffset).ToString("X").PadLeft(8, '0')).Insert(0, "0x"));
                                    HfileWriter.Write("#define {0}_ADDR     {1} \n", item.Text, ((dataAddr).ToString("X").PadLeft(8, '0')).Insert(0, "0x"));
                                    HfileWriter.Write("#define {0}_PXDATA_ADDR   {1} \n", item.Text, ((userDataAddr).ToString("X").PadLeft(8, '0')).Insert(0, "0x"));

                                    // As for fonts, the rest of the file is copied, the item is
                                    // padded to 16 bytes, and dataAddr moves past it.
                                    while (binWriter.BaseStream.Position != toWrite + lastPosition)
                                    {
                                        binWriter.Write(ImageReader.ReadByte());
                                        byteCount = byteCount + 1;
                                    }

                                    while ((byteCount % 16) != 0)
                                    {
                                        byteCount = byteCount + 1;
                                        dataAddr = dataAddr + 1;
                                        binWriter.Write((Byte)0xFF);
                                    }

                                    lastPosition = binWriter.BaseStream.Position;
                                    dataAddr = dataAddr + toWrite;
                                }
                            }
                        }

                        HfileWriter.Write("\n  /* End of file */\n");
                    }
                }
                finally
                {
                    // Both outputs are closed even when a read or write throws; the exception
                    // still leaves the handler afterwards.
                    if (fsHfile != null)
                    {
                        fsHfile.Dispose();
                    }
                    if (fsBINfile != null)
                    {
                        fsBINfile.Dispose();
                    }
                }

                // Flashing needs both the checkbox and a validated JLINKPATH; with JLINKPATH null
                // the export still ends with Done, but nothing is flashed.
                if (checkBox1.Checked && JLINKPATH != null)
                {
                    lblStatus.Text = "Burning";
                    try
                    {
                        // The script and settings go in a folder under the common application data
                        // folder, created if it does not exist.
                        string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        completePath = folderPath + @"\MIVOLIX\VELRENIASerFlashImg";
                        System.IO.Directory.CreateDirectory(completePath);
                        scriptFileFullName = completePath + @"\S1C31D01_N25Q128.jlink";

                        // The command script powers the target, waits, loads the exported .bin at
                        // address 0 and powers off.
                        controlfile = new FileStream(scriptFileFullName, FileMode.Create);
                        using (StreamWriter ctrlWriter = new StreamWriter(controlfile))
                        {
                            ctrlWriter.Write("power on\n");
                            ctrlWriter.Write("sleep 250\n");
                            ctrlWriter.Write("h\n");
                            ctrlWriter.Write("loadfile \"{0}\",0\n", fileName + ".bin");
                            ctrlWriter.Write("power off\n");
                        }

                        settingsFileFullName = completePath + @"\S1C31D01_N25Q128.jlinksettings";

                        // Settings file with fixed values, including the device name and the 50000
                        // speed that is also passed on the command line.
                        settingsfile = new FileStream(settingsFileFullName, FileMode.Create);
                        using (StreamWriter settWriter = new StreamWriter(settingsfile))
                        {
                            settWriter.Write("[BREAKPOINTS]                  \n");
                            settWriter.Write("ForceImpTypeAny = 0            \n");
                            settWriter.Write("ShowInfoWin = 0                \n");
                            settWriter.Write("EnableFlashBP = 0              \n");
                            settWriter.Write("BPDuringExecution = 0          \n");
                            settWriter.Write("[CFI]                          \n");
                            settWriter.Write("CFISize = 0x00                 \n");
                            settWriter.Write("CFIAddr = 0x00                 \n");
                            settWriter.Write("[CPU]                          \n");
                            settWriter.Write("MonModeVTableAddr = 0xFFFFFFFF \n");
                            settWriter.Write("MonModeDebug = 0               \n");
                            settWriter.Write("MaxNumAPs = 0                  \n");
                            settWriter.Write("LowPowerHandlingMode = 0       \n");
                            settWriter.Write("OverrideMemMap = 0             \n");
                            settWriter.Write("AllowSimulation = 1            \n");
                            settWriter.Write("ScriptFile=\"\"                \n");
                            settWriter.Write("[FLASH]                        \n");
                            settWriter.Write("CacheExcludeSize = 0x00        \n");
                            settWriter.Write("CacheExcludeAddr = 0x00        \n");
                            settWriter.Write("MinNumBytesFlashDL = 0         \n");
                            settWriter.Write("SkipProgOnCRCMatch = 0         \n");
                            settWriter.Write("VerifyDownload = 1             \n");
                            settWriter.Write("AllowCaching = 1               \n");
                            settWriter.Write("EnableFlashDL = 2              \n");
                            settWriter.Write("Override = 0                   \n");
                            settWriter.Write("Device=\"S1C31D01_N25Q128\"    \n");
                            settWriter.Write("[GENERAL]                      \n");
                            settWriter.Write("WorkRAMSize = 0x4000           \n");
                            settWriter.Write("WorkRAMAddr = 0x20000000       \n");
                            settWriter.Write("RAMUsageLimit = 0x00           \n");
                            settWriter.Write("[SWO]                          \n");
                            settWriter.Write("SWOLogFile=\"\"                \n");
                            settWriter.Write("speed = 50000                  \n");
                            settWriter.Write("[MEM]                          \n");
                            settWriter.Write("RdOverrideOrMask = 0x00        \n");
                            settWriter.Write("RdOverrideAndMask = 0xFFFFFFFF \n");
                            settWriter.Write("RdOverrideAddr = 0xFFFFFFFF    \n");
                            settWriter.Write("WrOverrideOrMask = 0x00        \n");
                            settWriter.Write("WrOverrideAndMask = 0xFFFFFFFF \n");
                            settWriter.Write("WrOverrideAddr = 0xFFFFFFFF    \n");
                        }
                    }
                    finally
                    {
                        if (controlfile != null)
                        {
                            controlfile.Dispose();
                        }
                        if (settingsfile != null)
                        {
                            settingsfile.Dispose();
                        }
                    }
                    // Starts JLink.exe from JLINKPATH with the device, SWD interface, script and
                    // settings. WaitForExit blocks the UI thread until the tool ends, and the exit
                    // code is not checked.
                    ProcessStartInfo start = new ProcessStartInfo();
                    start.FileName = JLINKPATH + "\\JLink.exe";
                    start.Arguments = "-device S1C31D01_N25Q128 -if SWD -speed 50000 -CommanderScript \"" + scriptFileFullName + "\" -SettingsFile \"" + settingsFileFullName + "\"";
                    using (Process jLink = Process.Start(start))
                    {
                        jLink.WaitForExit();
                    }

                    // Reached only after the process has run, because an exception from
                    // Process.Start leaves the handler first.
                    Directory.Delete(completePath, true);
                }

                lblStatus.Text = "Done";
            }
            else
            {
                // Cancelled dialog or a total over the limit: the Converting text is cleared.
                lblStatus.Text = null;
            }
        }

        /// <summary>
        /// The Delete key removes the selected rows, as the Remove button does.
        /// </summary>
        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keys.Delete == e.KeyCode)
            {
                foreach (ListViewItem itm in listView1.SelectedItems)
                {
                    itm.Remove();
                }

                sizeLabelUpdate();
            }
        }

        /// <summary>
        /// Estimates the .bin length of the listed fonts and images with the export's rules and
        /// shows it as hex; its black or red color gates btnExport_Click.
        /// </summary>
        private void sizeLabelUpdate()
        {
            int result = 0;
            // One slot per item is enough: each item is under 0x100000 bytes, so the first never
            // switches bank and each later one moves groupIndex by at most one.
            int[] groupSize = new int[listView1.Items.Count];
            int groupIndex = 0;

            // Clears any earlier status, including a J-Link error.
            lblStatus.Text = null;

            // Fonts, then images, as the export writes them; "Wrong type" files are not exported.
            foreach (ListViewItem item in listView1.Groups[0].Items.Cast<ListViewItem>().Concat(listView1.Groups[1].Items.Cast<ListViewItem>()))
            {
                // Mirrors the export bank switch. Example: a bank holding 0xFFF00 and an item of
                // 0x200 give 0x100100 >= 0x100000, so the item starts bank 1.
                if ((groupSize[groupIndex] + InputRangeToInt(item.SubItems[2].Text)) >= 0x100000)
                {
                    groupIndex++;
                }

                groupSize[groupIndex] = groupSize[groupIndex] + InputRangeToInt(item.SubItems[2].Text);
                // Rounds up to 16 bytes, as the export pads each item.
                while ((groupSize[groupIndex] % 0x10) != 0)
                {
                    groupSize[groupIndex] = groupSize[groupIndex] + 1;
                }

                // The total is the full banks before the current one plus the bytes in it; in the
                // example, 0x100000 + 0x200 = 0x100200.
                result = groupIndex * 0x100000;
                result = result + groupSize[groupIndex];
            }

            // Above 0x1000000 bytes (16 banks) export is refused; an empty list yields 0 and stays
            // black.
            if (result > 0x1000000)
            {
                lblOutputSize.ForeColor = Color.DarkRed;
            }
            else
            {
                lblOutputSize.ForeColor = Color.Black;
            }

            lblOutputSize.Text = result.ToString("X").PadLeft(8, '0').Insert(0, "0x");
        }

        /// <summary>
        /// Parses a size as written in the size column: with a 0x prefix as hex ("0x001234" gives
        /// 4660), otherwise as a decimal integer in the current culture. Anything unparsable,
        /// including a 0X prefix, gives -1.
        /// </summary>
        static int InputRangeToInt(string input)
        {
            int result;
            NumberStyles style;
            if (input.StartsWith("0x"))
            {
                style = NumberStyles.HexNumber;
                input = input.Substring(2);
            }
            else
            {
                style = NumberStyles.Integer;
            }
            if (!Int32.TryParse(input, style, null, out result))
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Validates a J-Link folder: its JLinkDevices.xml must mention the target device, and that
        /// device's .FLM file must exist under Devices. On success the path is shown and kept in
        /// JLINKPATH; on any failure JLINKPATH becomes null and lblStatus gives the reason.
        /// </summary>
        private void jLinkPath_check(string jLinkPath)
        {
            string data;
            try
            {
                   // A null path skips the file checks and only clears JLINKPATH below.
                   if (jLinkPath != null)
                   {
                        // A missing folder or device list throws here and ends in the catch with
                        // the invalid path message.
                        using (StreamReader rdr = new StreamReader(jLinkPath + @"\" +  "JLinkDevices.xml"))
                        {
                            data = rdr.ReadToEnd();
                            // Plain substring search in the whole XML text, not a parse.
                            if (data.Contains("S1C31D01_N25Q128"))
                            {
                                if (!System.IO.File.Exists(jLinkPath + @"\Devices\Mivolix\S1C31D01_N25Q128.FLM"))
                                {
                                    lblStatus.Text = "error: missing: " + jLinkPath + @"Devices\Mivolix\S1C31D01_N25Q128.FLM";
                                    jLinkPath = null;
                                }
                                else
                                {
                                    lblStatus.Text = null;
                                }
                            }
                            else
                            {
                                    lblStatus.Text = "error: J-Link does not have S1C31D01_N25Q128 registered ";
                                    jLinkPath = null;
                            }
                        }
                    }
                if (jLinkPath != null)
                {
                    tbPath.Text = jLinkPath;
                    JLINKPATH = jLinkPath;
                    lblStatus.Text = null;
                }
                else
                {
                    JLINKPATH = null;
                }
            }
            catch
            {
                lblStatus.Text = "error: Invalid path, J-Link Commander not found";
                JLINKPATH = null;
            }
        }

        /// <summary>
        /// Searches J-Link installs under the current user's J-Link registry key, one subkey per
        /// install, and validates each as jLinkPath_check does. Each install that passes overwrites
        /// JLINKPATH, so the last passing one in subkey order wins; a later failure does not clear
        /// an earlier success.
        /// </summary>
        private void reg_request()
        {
            string data;
            // The not_found marker survives only if no install had an InstallPath with a device
            // list, and it decides which message is shown at the end.
            string jLinkPath = "not_found";
            try
            {
                JLINKPATH = null;
                // If the key does not exist, OpenSubKey returns null and GetSubKeyNames throws,
                // which the catch turns into the not-found message.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SEGGER\J-Link"))
                {
                    foreach (string name in key.GetSubKeyNames())
                    {
                        // An install without InstallPath or without the device list is passed
                        // over, so the others are still searched.
                        using (RegistryKey install = key.OpenSubKey(name))
                        {
                            string installPath = install.GetValue(@"InstallPath")?.ToString();
                            if (installPath == null || !File.Exists(installPath + @"\" + "JLinkDevices.xml"))
                            {
                                continue;
                            }

                            jLinkPath = installPath;
                        }
                        if (jLinkPath != null)
                        {
                            using (StreamReader rdr = new StreamReader(jLinkPath + @"\" + "JLinkDevices.xml"))
                            {
                                data = rdr.ReadToEnd();
                                if (data.Contains("S1C31D01_N25Q128"))
                                {
                                    if (!System.IO.File.Exists(jLinkPath + @"\Devices\Mivolix\S1C31D01_N25Q128.FLM"))
                                    {
                                        // Unlike jLinkPath_check, a failing path is still shown in
                                        // tbPath so it can be corrected.
                                        lblStatus.Text = "error: missing: " + jLinkPath + @"Devices\Mivolix\S1C31D01_N25Q128.FLM";
                                        tbPath.Text = jLinkPath;
                                        jLinkPath = null;
                                    }
                                    else
                                    {
                                        lblStatus.Text = null;
                                    }
                                }
                                else
                                {
                                    lblStatus.Text = "error: J-Link does not have S1C31D01_N25Q128 registered ";
                                    tbPath.Text = jLinkPath;
                                    jLinkPath = null;
                                }
                            }
                        }
                        if (jLinkPath != null)
                        {
                            tbPath.Text = jLinkPath;
                            JLINKPATH = jLinkPath;
                        }
                    }
                }
                // Success clears any error left by another install; if nothing was found the
                // not-found message is shown; otherwise the last validation error stays.
                if (JLINKPATH != null)
                {
                    lblStatus.Text = null;
                }
                else if (jLinkPath == "not_found")
                {
                    lblStatus.Text = "error: J-Link Commander not found";
                }
            }
            catch (Exception)
            {
                lblStatus.Text = "error: J-Link Commander not found";
                JLINKPATH = null;
            }
        }

        /// <summary>
        /// Ticking the box enables path entry and runs the registry search; unticking clears
        /// JLINKPATH so export will not flash. The status color is set to dark red because the path
        /// checks report only errors.
        /// </summary>
        private void checkBox1_CheckStateChanged(object sender, EventArgs e)
        {
            lblStatus.ForeColor = Color.DarkRed;
            if (this.checkBox1.Checked)
            {
                tbPath.Enabled = true;
                btnSearch.Enabled = true;
                reg_request();
            }
            else
            {
                lblStatus.Text = null;
                JLINKPATH = null;
                tbPath.Enabled = false;
                btnSearch.Enabled = false;
            }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                // The chosen folder is shown even if it fails the check that follows.
                tbPath.Text = folderBrowserDialog1.SelectedPath;
                jLinkPath_check(folderBrowserDialog1.SelectedPath);
            }
        }

        /// <summary>
        /// KeyUp is raised after the typed character has reached the box, so the check sees the
        /// text with the new key.
        /// </summary>
        private void tbPath_KeyUp(object sender, KeyEventArgs e)
        {
            // Every keystroke rereads the device list, so JLINKPATH is null while the typed path
            // is incomplete and is set once it passes.
            jLinkPath_check(tbPath.Text);
        }
    }
}
