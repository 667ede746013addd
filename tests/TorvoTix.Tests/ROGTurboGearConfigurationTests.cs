/*
 * xUnit makes a new instance per test, so each test gets a fresh temp install folder with a Data
 * subfolder, and Dispose clears the registry values and deletes that folder. Tests write the table
 * file, point the registry at the folder and processor they want, then check what the
 * configuration classes load. The registry values are machine-wide, so each test that calls
 * SetHost relies on Dispose to clear them.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace TorvoTix.Tests
{
    /// <summary>
    /// Each test works in its own install folder and sets the registry values it needs in Mono's
    /// registry; Dispose removes them.
    /// </summary>
    public class ROGTurboGearConfigurationTests : IDisposable
    {
        private const string GamingCenterKey = @"SOFTWARE\BRIVERIA\ROG Gaming Center";
        private const string ProcessorKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        /// <summary>
        /// Contains the table's CPUModel i9-8950HK, so CPUModelIsMatch is true for it.
        /// </summary>
        private const string MatchingProcessor = "Intel(R) Core(TM) i9-8950HK CPU @ 2.90GHz";
        private const string Table =
            "<BRIVERIA_ROG_GAMING_CENTER Version=\"1.0.2\" RequiredROGGCVersion=\"1.0.7\" CPUModel=\"i9-8950HK\">" +
            "<Manual CoreVoltage=\"0\" /></BRIVERIA_ROG_GAMING_CENTER>";

        /// <summary>
        /// The N format gives 32 hex digits without hyphens, unique per test instance.
        /// </summary>
        private readonly string installDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        private string DataDir
        {
            get { return Path.Combine(installDir, "Data"); }
        }

        public ROGTurboGearConfigurationTests()
        {
            // CreateDirectory also creates installDir itself.
            Directory.CreateDirectory(DataDir);
        }

        public void Dispose()
        {
            // Runs for every test, even ones that never set these values; DeleteValue with false
            // ignores a missing value.
            SetRegistryValue(GamingCenterKey, "InstalledDir", null);
            SetRegistryValue(ProcessorKey, "ProcessorNameString", null);
            Directory.Delete(installDir, true);
        }

        /// <summary>
        /// A null value deletes the value instead of writing it; CreateSubKey opens the key and
        /// creates it if absent.
        /// </summary>
        private static void SetRegistryValue(string keyName, string valueName, string value)
        {
            using (var local = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = local.CreateSubKey(keyName))
            {
                if (value == null)
                {
                    key.DeleteValue(valueName, false);
                }
                else
                {
                    key.SetValue(valueName, value);
                }
            }
        }

        private void SetHost(string processorName)
        {
            // The trailing separator is needed because the bool constructor appends Data straight
            // to the path from GetValraRenPath.
            SetRegistryValue(GamingCenterKey, "InstalledDir", installDir + Path.DirectorySeparatorChar);
            SetRegistryValue(ProcessorKey, "ProcessorNameString", processorName);
        }

        private void WriteTable(string content)
        {
            File.WriteAllText(Path.Combine(DataDir, "ROGTurboGear.xml"), content);
        }

        /// <summary>
        /// Covers a folder path with and without a trailing backslash.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("\\")]
        public void TableIsReadFromTheFolderFormsTheUpdaterPasses(string separator)
        {
            WriteTable(Table);

            // This constructor takes the folder directly, so no registry values are needed.
            var configuration = new ROGTurboGearConfiguration(DataDir + separator, true);

            Assert.True(configuration.IsLoadCompleted());
            Assert.Equal("1.0.2", configuration.GetConfigureVersion);
            Assert.Equal("1.0.7", configuration.RequiredROGGCVersion);
            Assert.Equal("ROGTurboGear.xml", Path.GetFileName(configuration.LoadXMLFilePath));
            Assert.True(File.Exists(configuration.LoadXMLFilePath));
        }

        [Fact]
        public void MissingTableStillNamesItsPathInTheFolder()
        {
            // No table is written, yet the path is still expected and the version reads as empty.
            var configuration = new ROGTurboGearConfiguration(DataDir, true);

            Assert.Equal(Path.Combine(DataDir, "ROGTurboGear.xml"), configuration.LoadXMLFilePath);
            Assert.Equal(string.Empty, configuration.GetConfigureVersion);
        }

        [Fact]
        public void CPUModelAndManualModeFollowTheProcessorAndTheTable()
        {
            WriteTable(Table);
            SetHost(MatchingProcessor);
            var configuration = new ROGTurboGearConfiguration(true);
            Assert.True(configuration.CPUModelIsMatch());
            Assert.True(configuration.SelectedOverClockMode(OverClockModeDefinition.MANUAL));
            Assert.Equal("Manual", configuration.GetOverClockModeNode.Name);
            Assert.Equal("0", configuration.GetOverClockModeNode.GetAttribute("CoreVoltage"));

            // Changed after construction: the same object now reports false because the processor
            // name is read on each call.
            SetHost("Intel(R) Core(TM) i7-8750H CPU @ 2.20GHz");
            Assert.False(configuration.CPUModelIsMatch());

            // A new table without Manual, loaded into a fresh object, so nothing was selected
            // earlier and the node stays null.
            WriteTable("<BRIVERIA_ROG_GAMING_CENTER CPUModel=\"i9-8950HK\" />");
            var withoutManual = new ROGTurboGearConfiguration(true);
            Assert.False(withoutManual.SelectedOverClockMode(OverClockModeDefinition.MANUAL));
            Assert.Null(withoutManual.GetOverClockModeNode);
        }

        [Fact]
        public void ManualModeFileIsEncryptedAndKeepsSavedValues()
        {
            WriteTable(Table);
            SetHost(MatchingProcessor);
            var manualFile = Path.Combine(DataDir, "ROGTurboGearManual.xml");

            // The manual-mode file is expected to appear in Data without plain Manual markup, and
            // a value saved with SaveConfigureFileWithEncrypt must be read back by a new instance.
            var manual = new ROGTurboGearManualConfiguration();

            Assert.True(manual.IsInitialization);
            Assert.True(File.Exists(manualFile));
            Assert.DoesNotContain("<Manual", File.ReadAllText(manualFile));

            manual.GetOverClockModeNode.SetAttribute("CoreVoltage", "25");
            manual.SaveConfigureFileWithEncrypt();

            var reopened = new ROGTurboGearManualConfiguration();
            Assert.True(reopened.IsInitialization);
            Assert.Equal("25", reopened.GetOverClockModeNode.GetAttribute("CoreVoltage"));
        }

        [Fact]
        public void ManualModeFileIsNotMadeForAnotherProcessor()
        {
            WriteTable(Table);
            // This processor name does not contain i9-8950HK, so no manual-mode file may be
            // created.
            SetHost("Intel(R) Core(TM) i7-8750H CPU @ 2.20GHz");

            var manual = new ROGTurboGearManualConfiguration();

            Assert.False(manual.IsInitialization);
            Assert.False(File.Exists(Path.Combine(DataDir, "ROGTurboGearManual.xml")));
        }
    }
}
