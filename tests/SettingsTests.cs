/*
 * Tests settings storage and file transfer against the simulated controller.
 * ApplicationSettingsHandler saves and reloads a configuration per power-source and product code,
 * falling back to a release default file. Settings are synchronised with a PackageSettings proxy
 * and Setting values are converted to bool. FileSystemHelper moves files between a local folder
 * and the controller. Each file-touching test starts with SimulatedController.Reset and
 * Cell.Folders.
 */
using System.Collections.Generic;
using System.IO;
using DRAVEVIO.Robotics.AW.PowerSources;
using DRAVEVIO.Robotics.Controllers;
using Xunit;

namespace DRAVEVIO.Robotics.AW.Tests
{
    /// <summary>The settings a power-source package seeds its settings with.</summary>
    public class PackageSettings : Settings
    {
        protected override List<Setting> GetDefaultSettings()
        {
            // Two defaults: a bool ShowTrim of true and a numeric Rows of "4".
            return new List<Setting> { new Setting("ShowTrim", "Show trim", true, SettingsKind.Bool, true), new Setting("Rows", "Rows", "4", SettingsKind.Numeric, false) };
        }
    }

    public class ApplicationSettingsHandlerTests
    {
        /// <summary>
        /// Release-side folder for the default file; the home-side file lives under HOME/fpconfig
        /// of the system path.
        /// </summary>
        private const string DefaultFolder = "/options/arc/WeldEquip/PWS/IntPS/tps/";

        [Fact]
        public void SavedSettingsAreLoadedBack()
        {
            SimulatedController.Reset();
            Cell.Folders();
            // With nothing saved, GetConfig gives an empty configuration whose PowerSourceCode is
            // the first argument as text.
            PowerSourceApplicationSettings config = new ApplicationSettingsHandler().GetConfig(12, 3);
            Assert.Equal("12", config.PowerSourceCode);
            Assert.Empty(config.ViewGroups);
            config.ViewGroups.Add(new ViewGroup("Basic") { ReadOnly = true, VisibleKeys = { "Wire", "Current" } });
            config.ViewGroups.Add(new ViewGroup("Expert") { VisibleKeys = { "Trim" } });
            config.TuningKeys.AddRange(new[] { "Trim", "Arc" });
            config.Settings.SyncToProxy(new PackageSettings());
            Assert.True(new ApplicationSettingsHandler().Save());

            Assert.True(new ApplicationSettingsHandler().Load());
            PowerSourceApplicationSettings loaded = new ApplicationSettingsHandler().GetConfig(12, 3);
            // Save and Load go through separate handler instances, and the loaded configuration is
            // a different object from the saved one.
            Assert.NotSame(config, loaded);
            Assert.Equal(new[] { "Basic", "Expert" }, loaded.ViewGroups.ConvertAll(g => g.Name));
            Assert.True(loaded.ViewGroups[0].ReadOnly);
            Assert.False(loaded.ViewGroups[1].ReadOnly);
            // Keys come back sorted: Wire, Current is read as Current, Wire, and Trim, Arc as Arc,
            // Trim.
            Assert.Equal(new[] { "Current", "Wire" }, loaded.ViewGroups[0].VisibleKeys);
            Assert.Equal(new[] { "Arc", "Trim" }, loaded.TuningKeys);
            // The bool default true is stored and read back as the text "True".
            Assert.Equal("True", loaded.Settings.Find("ShowTrim").Value);
            Assert.Equal("4", loaded.Settings.Find("Rows").Value);
        }

        [Fact]
        public void WithoutAHomeFileTheReleaseDefaultIsLoaded()
        {
            SimulatedController.Reset();
            Cell.Folders();
            Directory.CreateDirectory(SimulatedController.ReleasePath + DefaultFolder);
            // No home file exists, so Load must read this release file; its keys also come back
            // sorted.
            File.WriteAllText(SimulatedController.ReleasePath + DefaultFolder + ApplicationSettingsHandler.FileName,
                "<ArcitecAppConfig><PowerSource powerSourceCode=\"7\" productCode=\"1\"><ViewGroup name=\"Basic\"><Key>Wire</Key><Key>Current</Key></ViewGroup><Tuning><Key>Trim</Key><Key>Arc</Key></Tuning></PowerSource></ArcitecAppConfig>");
            Assert.True(new ApplicationSettingsHandler().Load());
            PowerSourceApplicationSettings loaded = new ApplicationSettingsHandler().GetConfig(7, 1);
            Assert.Equal(new[] { "Arc", "Trim" }, loaded.TuningKeys);
            Assert.Equal(new[] { "Current", "Wire" }, loaded.ViewGroups[0].VisibleKeys);
        }

        /// <summary>
        /// Load fails when the home file is missing, when a power-source code is not a number, or
        /// when the same code and product pair appears twice.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("<ArcitecAppConfig><PowerSource powerSourceCode=\"x\" productCode=\"1\"/></ArcitecAppConfig>")]
        [InlineData("<ArcitecAppConfig><PowerSource powerSourceCode=\"7\" productCode=\"1\"/><PowerSource powerSourceCode=\"7\" productCode=\"1\"/></ArcitecAppConfig>")]
        public void AMissingOrBadFileDoesNotLoad(string homeFile)
        {
            SimulatedController.Reset();
            Cell.Folders();
            if (homeFile != null)
            {
                Directory.CreateDirectory(SimulatedController.SystemPath + "/HOME/fpconfig");
                File.WriteAllText(SimulatedController.SystemPath + "/HOME/fpconfig/" + ApplicationSettingsHandler.FileName, homeFile);
            }
            Assert.False(new ApplicationSettingsHandler().Load());
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SyncKeepsValuesTakesTheProxysDescriptionAndSharesTheList()
        {
            PackageSettings proxy = new PackageSettings();
            Settings settings = new Settings();
            settings.SyncToProxy(new PackageSettings());
            settings.Find("showtrim").Value = "False";
            settings.Find("Rows").Title = "Old";

            settings.SyncToProxy(proxy);
            Assert.Equal("Rows", settings.Find("ROWS").Title);
            Assert.Equal("False", proxy.Find("ShowTrim").Value);
            settings.Find("Rows").Value = "6";
            Assert.Equal("6", proxy.Find("Rows").Value);
            Assert.Null(settings.Find("Missing"));
        }

        [Fact]
        public void OnlyABoolSettingGivesABool()
        {
            bool value;
            Assert.True(new Setting("A", "", true, SettingsKind.Bool, true).GetValue(out value) && value);
            Assert.True(new Setting("A", "", "False", SettingsKind.Bool, true).GetValue(out value));
            Assert.False(value);
            Assert.False(new Setting("A", "", 1, SettingsKind.Bool, true).GetValue(out value));
            Assert.False(new Setting("A", "", "True", SettingsKind.Alpha, true).GetValue(out value));
        }
    }

    public class FileSystemHelperTests
    {
        [Fact]
        public void FilesGoUpAndComeBack()
        {
            SimulatedController.Reset();
            string root = Cell.Folders();
            string local = Path.Combine(root, "schedules.txt");
            File.WriteAllText(local, "schedule 1");
            using (FileSystemHelper files = new FileSystemHelper())
            {
                Assert.Equal(SimulatedController.SystemPath + "/HOME", files.HomePath);
                Assert.Equal(SimulatedController.ReleasePath, files.ReleasePath);
                string remote = files.HomePath + "/backup/schedules.txt";

                // With false the upload into the missing backup folder fails and nothing is
                // written; with true the same upload succeeds.
                Assert.False(files.Upload(local, remote, false));
                Assert.False(files.Exists(remote));
                Assert.True(files.Upload(local, remote, true));
                Assert.True(files.Exists(remote));
                Assert.True(files.Download(remote, local + ".back"));
                Assert.Equal("schedule 1", File.ReadAllText(local + ".back"));
                // Downloading a missing file returns false and creates no local file.
                Assert.False(files.Download(files.HomePath + "/missing.txt", local + ".missing"));
                Assert.False(File.Exists(local + ".missing"));
                // CreateDirectory returns false for a folder that already exists.
                Assert.False(files.CreateDirectory(files.HomePath + "/backup"));
                // A relative remote name resolves against the system path, not HOME.
                Assert.True(files.Upload(local, "plain.txt", true));
                Assert.True(File.Exists(SimulatedController.SystemPath + "/plain.txt"));
                Assert.True(files.Exists("plain.txt"));
                Assert.True(files.Download("plain.txt", local + ".plain"));
                Assert.Equal(SimulatedController.SystemPath, SimulatedController.RemoteDirectory);
            }
        }
    }
}
