/*
 * Backs the configuration window. It starts from the stored ConfigData.BackupFileLocation and lets
 * the user type or browse for a folder. On OK it writes the location into ConfigData, saves the
 * configuration and closes. Cancel only closes, so unsaved edits never reach ConfigData. Closing
 * goes through the Close action that the view assigns when this object becomes its data context.
 */
using System;
using System.Windows.Input;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Models;
using MD_CD_PST_Rename.Resources.Strings;
using MD_CD_PST_Rename.Services;
using Prism.Commands;

namespace MD_CD_PST_Rename.ViewModels
{
    /// <summary>
    /// Edits where the backup packages and archived logs go; OK saves it for next time.
    /// </summary>
    public class ConfigurationViewModel : ViewModelBase, ICloseable
    {
        public ConfigurationViewModel(IFolderBrowserService folderBrowserService, string currentMdPath, object ownerWindow)
        {
            this.folderBrowserService = folderBrowserService;
            this.currentMdPath = currentMdPath;
            this.ownerWindow = ownerWindow;
            this.backupFileLocation = ConfigData.BackupFileLocation;
            this.BrowseCommand = new DelegateCommand(this.BrowseCommandHandler);
            this.OkCommand = new DelegateCommand(this.OkCommandHandler);
            this.CancelCommand = new DelegateCommand(() => this.Close?.Invoke());
        }

        public Action Close { get; set; }

        public ICommand BrowseCommand { get; }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public string BackupFileLocation
        {
            get { return this.backupFileLocation; }
            set
            {
                if (this.SetProperty(ref this.backupFileLocation, value))
                {
                    // OkEnabled is derived from the location, so its change is announced with
                    // every real change of the location. Setting the same value raises neither
                    // event.
                    this.RaisePropertyChanged(nameof(this.OkEnabled));
                }
            }
        }

        /// <summary>
        /// OK is disabled while the location is empty.
        /// </summary>
        public bool OkEnabled => !string.IsNullOrWhiteSpace(this.backupFileLocation);

        private void BrowseCommandHandler()
        {
            string folder = this.folderBrowserService.BrowseForFolder(
                Strings.SelectFolderBackup,
                string.IsNullOrEmpty(this.backupFileLocation) ? this.currentMdPath : this.backupFileLocation,
                this.ownerWindow);
            // A null or empty result from the folder browser leaves the location as it was.
            if (!string.IsNullOrEmpty(folder))
            {
                // The property setter is used rather than the field, so OkEnabled is re-announced
                // too.
                this.BackupFileLocation = folder;
            }
        }

        private void OkCommandHandler()
        {
            ConfigData.BackupFileLocation = this.backupFileLocation;
            // ConfigData is set first so that the saved configuration holds the new location.
            // WindowTests confirms that a later ReadConfig returns it.
            ConfigReadWriteService.WriteConfig();
            this.Close?.Invoke();
        }

        private readonly IFolderBrowserService folderBrowserService;
        private readonly string currentMdPath;
        private readonly object ownerWindow;
        private string backupFileLocation;
    }
}
