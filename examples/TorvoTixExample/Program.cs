/*
 * Writes the two registry values TorvoTix reads, then loads the Turbo Gear table from the install
 * folder and prints its fields, the CPU match, the manual-mode selection and the manual-mode file
 * state. The registry writes come first because both configuration objects are built after them.
 */
using System;
using System.IO;
using Microsoft.Win32;
using TorvoTix;

namespace TorvoTixExample
{
    /// <summary>
    /// Reads the Turbo Gear table of an install folder through TorvoTix.
    /// Usage: TorvoTixExample.exe install-folder processor-name
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            // Any argument count but two prints the usage and exits with 1.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: TorvoTixExample.exe install-folder processor-name");
                return 1;
            }

            // The host's part: the installer writes InstalledDir (ending with a separator), Windows
            // writes the processor name.
            var installDir = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // TrimEnd plus one appended separator leaves exactly one, so C:\Games and C:\Games\
            // both become C:\Games\; this matters because the bool constructor appends Data to
            // GetValraRenPath with no separator between. The 32-bit view is the same one
            // CPUModelIsMatch opens.
            using (var local = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (var key = local.CreateSubKey(@"SOFTWARE\BRIVERIA\ROG Gaming Center"))
                {
                    key.SetValue("InstalledDir", installDir);
                }
                using (var key = local.CreateSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
                {
                    key.SetValue("ProcessorNameString", args[1]);
                }
            }

            var configuration = new ROGTurboGearConfiguration(true);
            Console.WriteLine("Table:            {0}", configuration.LoadXMLFilePath);
            Console.WriteLine("Loaded:           {0}", configuration.IsLoadCompleted());
            Console.WriteLine("Version:          {0}", configuration.GetConfigureVersion);
            Console.WriteLine("Required ROG GC:  {0}", configuration.RequiredROGGCVersion);
            // True when the table's CPUModel occurs inside the processor-name argument written
            // above.
            Console.WriteLine("CPU model match:  {0}", configuration.CPUModelIsMatch());
            Console.WriteLine("Manual selected:  {0}", configuration.SelectedOverClockMode(OverClockModeDefinition.MANUAL));

            var manual = new ROGTurboGearManualConfiguration();
            Console.WriteLine("Manual mode file: {0}", manual.LoadXMLFilePath);
            Console.WriteLine("Initialised:      {0}", manual.IsInitialization);
            return 0;
        }
    }
}
