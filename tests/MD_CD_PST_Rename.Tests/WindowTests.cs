/*
 * Tests the dependency container, the log window, the configuration window and the settings. The
 * container must map exactly seven service interfaces besides the message box, each to its
 * registered class, and resolving the log service twice must give the same instance. The log view
 * model must show multi-line entries whole and must drop a type when its box is cleared. OK in the
 * configuration must save the backup location so that a later ReadConfig finds it. Configuration
 * changes are restored in finally, because the configuration is static and shared.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using MD_CD_PST_Rename.Extensions;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Models;
using MD_CD_PST_Rename.Properties;
using MD_CD_PST_Rename.Services;
using MD_CD_PST_Rename.ViewModels;
using Unity;
using Unity.Resolution;
using Xunit;

namespace MD_CD_PST_Rename.Tests
{
    public class WindowTests
    {
        private readonly IUnityContainer container = StandInMachine.CreateContainer();

        [Fact]
        public void ContainerResolvesEveryServiceToItsClassAndSharesTheLog()
        {
            // Only interfaces from the Interfaces namespace count. The message box is left out
            // because the test container registers it as null.
            var services = this.container.Registrations
                .Where(r => r.RegisteredType.IsInterface && r.RegisteredType.Namespace == "MD_CD_PST_Rename.Interfaces" && r.RegisteredType != typeof(IMessageBoxService))
                .ToList();
            Assert.Equal(7, services.Count);
            foreach (var registration in services)
            {
                // The file updater needs a postProcessors argument, so one is passed on every
                // resolve; Unity ignores it for constructors that have no such parameter.
                object service = this.container.Resolve(registration.RegisteredType, new ParameterOverride("postProcessors", new List<PostFileEntry>()));
                Assert.IsType(registration.MappedToType, service);
            }

            // Resolving twice gives the same object, so every consumer writes to one log service.
            Assert.Same(this.container.Resolve<ILogReadWriteService>(), this.container.Resolve<ILogReadWriteService>());
        }

        [Fact]
        public void LogWindowShowsWholeEntriesFilteredByType()
        {
            var log = this.container.Resolve<ILogReadWriteService>();
            // The first Write after setting InitializeLogFile starts the log afresh and clears the
            // flag; only these three entries are read back.
            log.InitializeLogFile = true;
            log.Write("Log file initialized.", LogEntryType.Information);
            log.Write("first line\nsecond | line", LogEntryType.Error);
            log.Write("warning", LogEntryType.Warning);
            Assert.False(log.InitializeLogFile);

            var logViewModel = this.container.Resolve<LogViewModel>();
            // A message with a newline and a bar comes back as one entry, with its line break as
            // Environment.NewLine.
            Assert.Equal(new[] { "Log file initialized.", $"first line{Environment.NewLine}second | line", "warning" }, logViewModel.LogEntries.Select(e => e.Message));
            Assert.Equal("Information Error Warning", string.Join(" ", logViewModel.LogEntries.Select(e => e.EntryType)));

            // Clearing ShowError reloads the list without the Error entry.
            logViewModel.ShowError = false;
            Assert.Equal("Information Warning", string.Join(" ", logViewModel.LogEntries.Select(e => e.EntryType)));
            bool closed = false;
            logViewModel.Close = () => closed = true;
            logViewModel.CloseCommand.Execute(null);
            Assert.True(closed);
        }

        [Fact]
        public void ConfigurationOkSavesTheBackupLocation()
        {
            // The current configuration is read and its location kept, so finally can put it back.
            ConfigReadWriteService.ReadConfig();
            string saved = ConfigData.BackupFileLocation;
            string location = Path.Combine(Path.GetTempPath(), "MD_CD_PST_Rename.Tests", "Backups");
            try
            {
                var configuration = this.container.Resolve<ConfigurationViewModel>(new ParameterOverride("currentMdPath", "/md"), new ParameterOverride("ownerWindow", new object()));
                bool closed = false;
                configuration.Close = () => closed = true;
                configuration.BackupFileLocation = location;
                configuration.OkCommand.Execute(null);
                Assert.True(closed);

                // The static value is cleared before ReadConfig, which proves the location comes
                // back from the saved configuration.
                ConfigData.BackupFileLocation = null;
                ConfigReadWriteService.ReadConfig();
                Assert.Equal(location, ConfigData.BackupFileLocation);

                configuration.BackupFileLocation = string.Empty;
                // An empty location disables OK.
                Assert.False(configuration.OkEnabled);
            }
            finally
            {
                ConfigData.BackupFileLocation = saved;
                ConfigReadWriteService.WriteConfig();
            }
        }

        [Fact]
        public void FolderHistoryKeepsTheFirstOfEachFolderAndHelpPageShips()
        {
            StringCollection history = Settings.Default.FolderHistory;
            // The expected result keeps C:\Machines and drops c:\MACHINES, so RemoveDuplicates
            // compares folders ignoring case and keeps the first spelling.
            history.AddRange(new[] { @"C:\Machines", @"D:\Other", @"c:\MACHINES" });
            history.RemoveDuplicates();
            Assert.Equal(new[] { @"C:\Machines", @"D:\Other" }, history.Cast<string>());

            // The help page named by MainWindowHelpId must ship in a Help folder beside the test
            // binaries.
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", $"{Settings.Default.MainWindowHelpId}.htm")));
        }
    }
}
