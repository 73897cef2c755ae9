/*
 * Exercises the flash option of VELRENIASerFlashImg against copies of the JLink.exe from
 * stubs/JLink. Each copy sits in its own folder with a device list and an optional flash loader. A
 * folder reaches the form either typed into the path box or through an install key under
 * HKEY_CURRENT_USER, picked up after the flash box is clicked. When the folder passes, an export
 * runs the copied JLink.exe and its JLinkFlash.bin holds what was loaded. When it fails, the
 * status shows the error and exports still write the .bin without flashing.
 */
namespace Tests
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>
    /// "Export and Flash" through the J-Link Commander stand-in in stubs/JLink.
    /// </summary>
    public sealed class JLinkTests : SerFlashImgForm
    {
        /// <summary>
        /// This install key exists only for these tests and is deleted, with its two siblings, in
        /// the finally block whatever the outcome.
        /// </summary>
        private const string InstallKey = @"SOFTWARE\SEGGER\J-Link\V0.00-tests";

        private CheckBox Flash => Ui.Find<CheckBox>(this.Form, "checkBox1");

        private TextBox PathBox => Ui.Find<TextBox>(this.Form, "tbPath");

        [Fact]
        public void ExportAndFlashLoadsTheBinAtAddressZeroOfTheStandInsFlash()
        {
            string jlink = this.StandIn("JLink", "S1C31D01_N25Q128", true);
            this.ClickFlash();
            this.TypePath(jlink);
            // An empty status means the typed folder was accepted.
            Assert.Equal(string.Empty, this.Status);

            this.Add(this.WriteFont("a_font.mdcfont", 2), this.WriteImage("b_image.mdcimg", 12));
            string path = this.Export("flash");

            // The copied folder starts with no flash file, so the whole JLinkFlash.bin equals the
            // export's .bin only if it was loaded at address 0.
            Assert.Equal(File.ReadAllBytes(path + ".bin"), File.ReadAllBytes(Path.Combine(jlink, "JLinkFlash.bin")));
            Assert.Equal("Done", this.Status);
            string scripts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MIVOLIX", "VELRENIASerFlashImg");
            // Flashing leaves no folder behind under CommonApplicationData.
            Assert.False(Directory.Exists(scripts));
        }

        [Fact]
        public void TheLookupRefusesAFolderWithoutTheDeviceOrItsLoaderAndFindsTheRegisteredOne()
        {
            this.ClickFlash();
            this.Add(this.WriteFont("a_font.mdcfont", 2));

            // Each copy needs a folder name of its own, since File.Copy does not overwrite the
            // files of an earlier call.
            string noDevice = this.StandIn("NoDevice", "S1C31D01_OTHER", true);
            this.TypePath(noDevice);
            Assert.Equal("error: J-Link does not have S1C31D01_N25Q128 registered ", this.Status);
            this.AssertExportDoesNotFlash(noDevice, "flash1");

            string noLoader = this.StandIn("NoLoader", "S1C31D01_N25Q128", false);
            this.TypePath(noLoader);
            // StartsWith is used because the message goes on past the folder path.
            Assert.StartsWith("error: missing: " + noLoader, this.Status);
            this.AssertExportDoesNotFlash(noLoader, "flash2");

            string registered = this.StandIn("Registered", "S1C31D01_N25Q128", true);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InstallKey))
            {
                key.SetValue("InstallPath", registered);
            }

            // Installs without InstallPath or without the device list are passed over.
            Registry.CurrentUser.CreateSubKey(InstallKey + "-no-path").Dispose();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InstallKey + "-no-devices"))
            {
                key.SetValue("InstallPath", this.Folder);
            }

            try
            {
                // Flashing is still on from the start of the test, so the first click turns it off
                // and the second turns it on again, now with the registry keys in place.
                this.ClickFlash();
                this.ClickFlash();
                Assert.Equal(registered, this.PathBox.Text);
                Assert.Equal(string.Empty, this.Status);
                this.Export("flash3");
                Assert.True(File.Exists(Path.Combine(registered, "JLinkFlash.bin")));
                File.Delete(Path.Combine(registered, "JLinkFlash.bin"));

                // Turning flashing off disables the path box, and the next export does not run
                // JLink.exe.
                this.ClickFlash();
                Assert.False(this.PathBox.Enabled);
                this.AssertExportDoesNotFlash(registered, "flash4");
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(InstallKey);
                Registry.CurrentUser.DeleteSubKeyTree(InstallKey + "-no-path");
                Registry.CurrentUser.DeleteSubKeyTree(InstallKey + "-no-devices");
            }
        }

        /// <summary>
        /// A copy of the stand-in whose JLinkDevices.xml names device, with or without the
        /// device's flash loader.
        /// </summary>
        private string StandIn(string name, string device, bool loader)
        {
            string from = AppDomain.CurrentDomain.BaseDirectory;
            string folder = Path.Combine(this.Folder, name);
            // Devices\Mivolix is created either way, and holds the loader only when it is copied.
            Directory.CreateDirectory(Path.Combine(folder, "Devices", "Mivolix"));
            File.Copy(Path.Combine(from, "JLink.exe"), Path.Combine(folder, "JLink.exe"));
            string devices = File.ReadAllText(Path.Combine(from, "JLinkDevices.xml"));
            // The device list from the test output folder has its S1C31D01_N25Q128 entries renamed
            // to device.
            File.WriteAllText(Path.Combine(folder, "JLinkDevices.xml"), devices.Replace("S1C31D01_N25Q128", device));
            if (loader)
            {
                File.Copy(Path.Combine(from, "Devices", "Mivolix", "S1C31D01_N25Q128.FLM"), Path.Combine(folder, "Devices", "Mivolix", "S1C31D01_N25Q128.FLM"));
            }

            return folder;
        }

        private void ClickFlash()
        {
            Ui.Raise(this.Flash, "OnClick", EventArgs.Empty);
        }

        /// <summary>
        /// Types the folder into the path box, its last character as a key: the box takes the
        /// character after KeyPress and before KeyUp.
        /// </summary>
        private void TypePath(string folder)
        {
            this.PathBox.Text = folder.Substring(0, folder.Length - 1);
            Ui.Raise(this.PathBox, "OnKeyPress", new KeyPressEventArgs(folder[folder.Length - 1]));
            this.PathBox.Text = folder;
            Ui.Raise(this.PathBox, "OnKeyUp", new KeyEventArgs(Keys.None));
        }

        private void AssertExportDoesNotFlash(string jlink, string name)
        {
            string path = this.Export(name);
            Assert.True(File.Exists(path + ".bin"));
            Assert.Equal("Done", this.Status);
            Assert.False(File.Exists(Path.Combine(jlink, "JLinkFlash.bin")));
        }
    }
}
