// Stand-in for J-Link Commander (JLink.exe), the outside program through which VELRENIASerFlashImg
// flashes the board; neither the program nor the board is rebuilt here. It takes the arguments that
// VELRENIASerFlashImg passes, carries out the lines of the Commander script in order and prints
// each. "loadfile" writes the file's bytes at the given address into JLinkFlash.bin beside this
// executable, which stands for the flash memory, so a run shows what was flashed.
namespace JLink
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading;

    static class Program
    {
        static int Main(string[] args)
        {
            // The arguments come in pairs: -device, -if, -speed, -CommanderScript, -SettingsFile.
            Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }

            string script;
            if (!options.TryGetValue("-CommanderScript", out script) || !File.Exists(script))
            {
                Console.WriteLine("error: no Commander script");
                return 1;
            }

            string value;
            foreach (string name in new[] { "-device", "-if", "-speed", "-SettingsFile" })
            {
                Console.WriteLine("{0} {1}", name, options.TryGetValue(name, out value) ? value : "(none)");
            }

            // Started as <folder>\JLink.exe, the path keeps that backslash under Mono.
            string self = typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar);
            string flash = Path.Combine(Path.GetDirectoryName(self), "JLinkFlash.bin");
            foreach (string line in File.ReadAllLines(script))
            {
                string command = line.Trim();
                if (command.Length == 0)
                {
                    continue;
                }

                Console.WriteLine("J-Link>" + command);
                string[] parts = command.Split(new[] { ' ' }, 2);
                switch (parts[0].ToLowerInvariant())
                {
                    case "power":
                    case "h":
                        break;
                    case "sleep":
                        Thread.Sleep(int.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case "loadfile":
                        LoadFile(parts[1], flash);
                        break;
                    default:
                        Console.WriteLine("error: unknown command " + command);
                        return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Carries out loadfile "file",addr: writes the file at addr (hex) into the flash image,
        /// which is created or grown as needed.
        /// </summary>
        static void LoadFile(string arguments, string flash)
        {
            int comma = arguments.LastIndexOf(',');
            string file = arguments.Substring(0, comma).Trim().Trim('"');
            string address = arguments.Substring(comma + 1).Trim();
            if (address.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                address = address.Substring(2);
            }

            byte[] data = File.ReadAllBytes(file);
            using (FileStream image = new FileStream(flash, FileMode.OpenOrCreate))
            {
                image.Position = long.Parse(address, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                image.Write(data, 0, data.Length);
            }

            Console.WriteLine("Downloading file [{0}]... O.K. ({1} bytes)", file, data.Length);
        }
    }
}
