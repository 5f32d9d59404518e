/*
 * Lists the log file's entries for the log window. A flag set of entry types decides which entries
 * are read. Each Show property reads or toggles one flag, and every real change to the set clears
 * the list and reads the log file again through the log service, with the set as the filter. All
 * four types are shown at first.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Models;
using Prism.Commands;

namespace MD_CD_PST_Rename.ViewModels
{
    /// <summary>
    /// The entries of the log, filtered by one check box per entry type.
    /// </summary>
    public class LogViewModel : ViewModelBase, ICloseable
    {
        public LogViewModel(ILogReadWriteService logReadWriteService)
        {
            this.logReadWriteService = logReadWriteService;
            this.CloseCommand = new DelegateCommand(() => this.Close?.Invoke());
            this.LoadEntries();
        }

        public Action Close { get; set; }

        public ICommand CloseCommand { get; }

        public ObservableCollection<LogFileEntry> LogEntries { get; } = new ObservableCollection<LogFileEntry>();

        public bool ShowFatal
        {
            get { return this.IsShown(LogEntryType.Fatal); }
            set { this.Show(LogEntryType.Fatal, value); }
        }

        public bool ShowError
        {
            get { return this.IsShown(LogEntryType.Error); }
            set { this.Show(LogEntryType.Error, value); }
        }

        public bool ShowWarning
        {
            get { return this.IsShown(LogEntryType.Warning); }
            set { this.Show(LogEntryType.Warning, value); }
        }

        public bool ShowInformation
        {
            get { return this.IsShown(LogEntryType.Information); }
            set { this.Show(LogEntryType.Information, value); }
        }

        private bool IsShown(LogEntryType type)
        {
            // LogEntryType is used as bit flags: a type is shown while its bit is set in
            // shownTypes.
            return (this.shownTypes & type) != 0;
        }

        /// <summary>
        /// Turns a type on or off and reloads the entries.
        /// </summary>
        private void Show(LogEntryType type, bool shown)
        {
            // With all four types set, turning Error off gives Fatal, Warning and Information.
            LogEntryType types = shown ? this.shownTypes | type : this.shownTypes & ~type;
            // The property name is built from the enum name, so Error raises ShowError; each Show
            // property must keep the name of its type. Setting a flag to its current state changes
            // nothing and skips the reload.
            if (this.SetProperty(ref this.shownTypes, types, $"Show{type}"))
            {
                this.LoadEntries();
            }
        }

        private void LoadEntries()
        {
            this.LogEntries.Clear();
            // The whole file is read again on every change, filtered by the current set.
            foreach (LogFileEntry entry in this.logReadWriteService.ReadLogFile(this.logReadWriteService.LogFilePath, this.shownTypes))
            {
                this.LogEntries.Add(entry);
            }
        }

        private readonly ILogReadWriteService logReadWriteService;
        private LogEntryType shownTypes = LogEntryType.Fatal | LogEntryType.Error | LogEntryType.Warning | LogEntryType.Information;
    }
}
