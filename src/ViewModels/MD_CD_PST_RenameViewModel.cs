using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MD_CD_PST_Rename.Extensions;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Models;
using MD_CD_PST_Rename.Properties;
using MD_CD_PST_Rename.Resources.Strings;
using MD_CD_PST_Rename.Services;
using MD_CD_PST_Rename.Views;
using Unity;
using Unity.Resolution;
using Prism.Commands;

namespace MD_CD_PST_Rename.ViewModels
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class MD_CD_PST_RenameViewModel : ViewModelBase, ICloseable, IAppliable
    {
        #region [ Initialization ]
        /// <summary>
        /// Defaults select the Mill filter. Reading the configuration comes before LoadSettings,
        /// which loads files and may need configuration values.
        /// </summary>
        public MD_CD_PST_RenameViewModel(IMessageBoxService messageBoxService, IUnityContainer container, IHelpBrowser helpBrowser, 
            ILogReadWriteService logReadWriteService)
        {
            Unity = container;
            this.messageBoxService = messageBoxService;
            this.helpBrowser = helpBrowser;
            this.logReadWriteService = logReadWriteService;

            this.folderHistory = new HashSet<string>();

            // Defaults
            this.changesPending = false;
            this.fileTypeFilter = "*.MCAM-MMD";
            this.selectedMachineType = MachineType.Mill;
            this.selectedFolderName = string.Empty;
            this.selectedFileName = string.Empty;
            this.filteredFileNames = new List<string>();
            
            /* Setup Command functions */
            this.MillCommand = new DelegateCommand(MillCommandHandler);
            this.LatheCommand = new DelegateCommand(LatheCommandHandler);
            this.RouterCommand = new DelegateCommand(RouterCommandHandler);
            this.WireCommand = new DelegateCommand(WireCommandHandler);
            this.LogCommand = new DelegateCommand(LogCommandHandler);
            this.ConfigCommand = new DelegateCommand(ConfigCommandHandler);
            this.FolderOpenCommand = new DelegateCommand(FolderOpenCommandHandler);
            this.OkCommand = new DelegateCommand(OkCommandHandler);
            this.CancelCommand = new DelegateCommand(CancelCommandHandler);
            this.ApplyCommand = new DelegateCommand(ApplyCommandHandler);
            this.HelpCommand = new DelegateCommand(HelpCommandHandler);
            
            this.typeToIsCheckedPropertyMap = new Dictionary<MachineType, Action<bool>>
            {
                {MachineType.Mill, b => this.MillButtonIsChecked = b},
                {MachineType.Lathe, b => this.LatheButtonIsChecked = b},
                {MachineType.Router, b => this.RouterButtonIsChecked = b},
                {MachineType.Wire, b => this.WireButtonIsChecked = b}
            };

            // The type buttons start disabled and are turned on once a folder or file is loaded.
            this.EnableMachineButtons(false);
            ConfigReadWriteService.ReadConfig();
            this.LoadSettings();
        }
        #endregion [ Initialization ]

        #region [ Properties ]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public Action Close { get; set; }

        #region String properties
        public string SelectedFolderName
        {
            get { return this.selectedFolderName; }
            // Empty values and the current folder are ignored. A new folder turns on the type
            // buttons and reloads the file list, which selects the first file.
            set
            {
                if (!string.IsNullOrEmpty(value) && value != this.selectedFolderName)
                {
                    this.SetProperty(ref this.selectedFolderName, value);
                    this.RaisePropertyChanged(nameof(this.SelectedFolderNameToolTip));
                    this.EnableMachineButtons(true);
                    this.LoadMachineDefinitionFileComboBox( string.Empty );
                }
            }
        }

        // ReSharper disable once UnusedMember.Global
        public string SelectedFolderNameToolTip
        {
            get
            {
                return string.IsNullOrEmpty(this.selectedFolderName)
                    ? Strings.FolderButtonToolTip
                    : this.selectedFolderName;
            }
        }

        // ReSharper disable once UnusedMember.Global
        public string SelectedFileName
        {
            get { return this.selectedFileName; }
            // Empty input clears the field without raising PropertyChanged. A file that fails the
            // version check clears the form and never becomes the selected file.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.selectedFileName = string.Empty;
                    return;
                }
                string fileName = Path.Combine(this.selectedFolderName, value);
                IFileValidationService fileValidationService = Unity.Resolve<IFileValidationService>();
                if (fileValidationService.IsValidVersion(fileName))
                {
                    this.SetProperty(ref this.selectedFileName, value);
                    this.EnableMachineButtons(true);
                    this.LoadFileDataToForm(fileName);
                }
                else
                {
                    this.ClearDataOnForm();
                    this.ApplyEnabled = false;
                }
            }
        }

        #endregion String properties

        #region Collections
        /// <summary>
        /// Collection of MD and CD filenames.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public ObservableCollection<string> FilteredFileNames { get { return new ObservableCollection<string>(filteredFileNames); } }

        /// <summary>
        /// Work folder history collection
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public ObservableCollection<string> FolderHistory { get { return new ObservableCollection<string>(this.folderHistory); } }

        #endregion Collections

        #region  [Control Buttons]
        // ReSharper disable once UnusedMember.Global
        public bool MillButtonIsChecked
        {
            get { return this.millButtonIsChecked; }
            set { this.SetProperty(ref this.millButtonIsChecked, value); }
        }

        // ReSharper disable once UnusedMember.Global
        public bool LatheButtonIsChecked
        {
            get { return this.latheButtonIsChecked; }
            set { this.SetProperty(ref this.latheButtonIsChecked, value); }
        }

        // ReSharper disable once UnusedMember.Global
        public bool RouterButtonIsChecked
        {
            get { return this.routerButtonIsChecked; }
            set { this.SetProperty(ref this.routerButtonIsChecked, value); }
        }

        // ReSharper disable once UnusedMember.Global
        public bool WireButtonIsChecked
        {
            get { return this.wireButtonIsChecked; }
            set { this.SetProperty(ref this.wireButtonIsChecked, value); }
        }

        public bool EnableMillButton
        {
            get { return this.enableMillButton; }
            set { this.SetProperty(ref this.enableMillButton, value); }
        }

        public bool EnableLatheButton
        {
            get { return this.enableLatheButton; }
            set { this.SetProperty(ref this.enableLatheButton, value); }
        }

        public bool EnableRouterButton
        {
            get { return this.enableRouterButton; }
            set { this.SetProperty(ref this.enableRouterButton, value); }
        }

        public bool EnableWireButton
        {
            get { return this.enableWireButton; }
            set { this.SetProperty(ref this.enableWireButton, value); }
        }
        #endregion  [Control Buttons]

        /// <summary>
        /// Contains the MachineData package deserialized from MachineData.xml obtained from the actively 
        /// selected machine definition file.
        /// </summary>
        private MdCdPst machineCdPstFileData;

        #region Machine def file name and Control def names and colors

        public string RightMachineDefinitionFileName
        {
            get { return this.rightMachineDefinitionFileName; }
            set
            {
                // Empty values are accepted only while the form is clearing. Otherwise the
                // validator may rewrite the value through ref, and an invalid name leaves the old
                // value unchanged.
                if (this.isClearing && string.IsNullOrEmpty(value))
                {
                    this.SetProperty(ref this.rightMachineDefinitionFileName, string.Empty);
                }
                else
                {
                    FileValidationService fileValidationService = Unity.Resolve<FileValidationService>();
                    if (fileValidationService.IsFileNameValid(ref value, !this.isClearing, this))
                        this.SetProperty(ref this.rightMachineDefinitionFileName, value);
                }
            }
        }

        public string RightControlDefinitionFileName
        {
            get { return this.rightControlDefinitionFileName; }
            set
            {
                if (this.isClearing && string.IsNullOrEmpty(value))
                {
                    this.SetProperty(ref this.rightControlDefinitionFileName, string.Empty);
                }
                else
                {
                    FileValidationService fileValidationService = Unity.Resolve<FileValidationService>();
                    if (fileValidationService.IsFileNameValid(ref value, !this.isClearing, this))
                        this.SetProperty(ref this.rightControlDefinitionFileName, value);
                }
            }
        }

        public string LeftControlDefinitionFileName
        {
            get { return this.leftControlDefinitionFileName; }
            private set
            {
                if (this.isClearing && string.IsNullOrEmpty(value))
                {
                    this.SetProperty(ref this.leftControlDefinitionFileName, string.Empty);
                }
                else
                {
                    FileValidationService fileValidationService = Unity.Resolve<FileValidationService>();
                    if (fileValidationService.IsFileNameValid(ref value, !this.isClearing, this))
                        this.SetProperty(ref this.leftControlDefinitionFileName, value);
                }
            }
        }

        public Color LeftControlDefinitionForeColor
        {
            get { return this.leftControlDefinitionForeColor; }
            private set { this.SetProperty(ref this.leftControlDefinitionForeColor, value); }
        }
        // Backing fields
        private string rightMachineDefinitionFileName;
        private string rightControlDefinitionFileName;
        private string leftControlDefinitionFileName;
        private Color leftControlDefinitionForeColor;

        #endregion Machine def file name and Control def names and colors

        #region User Control ButtonsVisible

        public bool ApplyEnabled
        {
            get { return this.applyEnabled; }
            set { this.changesPending = value; this.SetProperty(ref this.applyEnabled, value); }
        }

        public bool OkEnabled
        {
            get { return this.okEnabled; }
            set { this.SetProperty(ref this.okEnabled, value); }
        }

        // Backing fields
        private bool applyEnabled;
        private bool okEnabled;
        #endregion User Control ButtonsVisible

        #region Collections

        public ObservableCollection<PostFileEntry> LeftPostProcessors { get; } = new ObservableCollection<PostFileEntry>();

        public ObservableCollection<PostFileEntry> RightPostProcessors { get; } = new ObservableCollection<PostFileEntry>();

        // Currently selected PostFileEntry in the left-hand list linked to Right-hand list via index
        public PostFileEntry SelectedLeftPostProcessor
        {
            get { return selectedLeftPostProcessor; }
            set { this.SetProperty(ref this.selectedLeftPostProcessor, value); }
        }

        // Property to hold the selected right-hand post processor item
        public PostFileEntry SelectedRightPostProcessor
        {
            get { return this.selectedRightPostProcessor; }
            // The handler is unsubscribed from the old item before the new one is set, so an entry
            // that is no longer selected stops validating renames.
            set
            {
                // Manually clean this one up since we're registering for an event.
                if (this.selectedRightPostProcessor != null)
                {
                    this.selectedRightPostProcessor.PostFileNameChanged -= SelectedPostFileNameChanged;
                }

                this.SetProperty(ref this.selectedRightPostProcessor, value);

                // Now subscribe to the event on the newly selected item
                if (this.selectedRightPostProcessor != null)
                {
                    this.selectedRightPostProcessor.PostFileNameChanged += SelectedPostFileNameChanged;
                }
            }
        }
        // Backing fields
        private PostFileEntry selectedLeftPostProcessor;
        private PostFileEntry selectedRightPostProcessor;
        #endregion Collections

        #endregion [ Properties ]

        #region [ Commands ]

        public ICommand MillCommand { get; }
        public ICommand LatheCommand { get; }
        public ICommand RouterCommand { get; }
        public ICommand WireCommand { get; }
        public ICommand LogCommand { get; }
        public ICommand ConfigCommand { get; }
        public ICommand FolderOpenCommand { get; }
        public ICommand ApplyCommand { get; }

        public ICommand CancelCommand { get; }
        public ICommand OkCommand { get; }
        public ICommand HelpCommand { get; }

        #endregion [ Commands ]

        #region [ Utility and support methods ]

        #region Setting saving/loading
        /// <summary>
        /// Appends this session's folders to the stored history, removes duplicates, and saves the
        /// last folder and file. An empty folder is stored as DefaultFolder.
        /// </summary>
        private void SaveSettings()
        {
            if (this.folderHistory.Count > 0)
            {
                Settings.Default.FolderHistory.AddRange(this.folderHistory.ToArray());
                // Only remove duplicates if more than one entry.
                if (Settings.Default.FolderHistory.Count > 1)
                {
                    Settings.Default.FolderHistory.RemoveDuplicates();
                }
            }

            Settings.Default.LastFolder = string.IsNullOrEmpty(this.selectedFolderName)
                ? DefaultFolder
                : this.selectedFolderName;
            if (!string.IsNullOrEmpty(this.selectedFileName))
            {
                Settings.Default.LastFile = this.selectedFileName;
            }

            Settings.Default.Save();
        }

        /// <summary>
        /// The machine type is derived from the last file's extension. LastFolder must be loaded
        /// first, because SelectedFileName combines it with the file name.
        /// </summary>
        private void LoadSettings()
        {
            if (Settings.Default.FolderHistory?.Count > 0)
            {
                this.folderHistory.UnionWith(Settings.Default.FolderHistory.Cast<string>().ToArray());
                this.RaisePropertyChanged(nameof(this.FolderHistory));
            }

            // The last file's type sets the file filter before the last folder is listed.
            if (!string.IsNullOrEmpty(Settings.Default.LastFile))
            {
                // If no filter matches the extension, FirstOrDefault yields the default
                // MachineType.
                this.selectedMachineType =
                    TypeToFilterMap.FirstOrDefault(p => p.Value.IndexOf(Path.GetExtension(Settings.Default.LastFile), StringComparison.OrdinalIgnoreCase) >= 0)
                        .Key;
                this.SetFileFilter(TypeToFilterMap[this.selectedMachineType]);
            }

            // Get the last folder that was used
            if (!string.IsNullOrEmpty(Settings.Default.LastFolder))
            {
                this.selectedFolderName = Settings.Default.LastFolder;
                this.LoadMachineDefinitionFileComboBox(string.Empty);
                this.RaisePropertyChanged(nameof(this.SelectedFolderName));
            }

            // Load the last machine definition file last used
            if (!string.IsNullOrEmpty(Settings.Default.LastFile))
            {
                this.SelectedFileName = Settings.Default.LastFile;
                this.RectifyButtonsToMachineType(this.selectedMachineType);
            }
        }
        #endregion Setting saving/loading

        // Favors the last used type even if it's not valid in the display folder, makes no sense otherwise.
        private void RectifyButtonsToMachineType(MachineType machineType)
        {
            foreach (var entry in this.typeToIsCheckedPropertyMap)
            {
                if (entry.Key == machineType)
                {
                    entry.Value(true);
                }
                else
                {
                    entry.Value(false);
                }
            }
        }

        /// <summary>
        /// Loads the files matching the current type filter. A missing folder falls back to
        /// DefaultFolder. The requested file is selected if it is present, otherwise the first one.
        /// An empty folder shows a warning and removes it from the stored last-folder and history
        /// settings.
        /// </summary>
        private void LoadMachineDefinitionFileComboBox(string fileName)
        {
            // The setter lists DefaultFolder itself, so only a missing DefaultFolder goes on.
            if (!Directory.Exists(this.selectedFolderName) && this.selectedFolderName != DefaultFolder)
            {
                SelectedFolderName = DefaultFolder;
                return;
            }

            // This forces the list to be cleared (allowing us to change the values)
            this.filteredFileNames.Clear();
            var machineEntityFiles = Directory
                .GetFiles(this.selectedFolderName, this.fileTypeFilter, SearchOption.TopDirectoryOnly).ToList();
            foreach (var machineFileName in machineEntityFiles)
            {
                this.filteredFileNames.Add(Path.GetFileName(machineFileName));
            }

            this.RaisePropertyChanged(nameof(this.FilteredFileNames));
            if (this.FilteredFileNames.Any())
            {
                int activeMachineFileIndex = 0;
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (File.Exists(Path.Combine(this.selectedFolderName, fileName)))  // Pathcat needed here.
                    {
                        var justMachineFileName = Path.GetFileName(fileName);
                        activeMachineFileIndex = this.FilteredFileNames.IndexOf(justMachineFileName);
                        // A file that is not in the list falls back to index 0 instead of -1.
                        activeMachineFileIndex = activeMachineFileIndex < 0 ? 0 : activeMachineFileIndex;
                    }
                }

                this.SelectedFileName = Path.GetFileName(this.FilteredFileNames[activeMachineFileIndex]);
            }
            else
            {
                this.messageBoxService.ShowWarning(
                    $"{Strings.MsgNoMdInFolder} {this.selectedFolderName}.");

                // silently clean up some crud
                if (Settings.Default.LastFolder == this.selectedFolderName)
                {
                    Settings.Default.LastFolder = DefaultFolder;
                }

                if (Settings.Default.FolderHistory.Contains(this.selectedFolderName))
                {
                    Settings.Default.FolderHistory.Remove(this.selectedFolderName);
                    // Have to do it this way instead of Clear(), otherwise the UI holds a stale reference..."
                    this.folderHistory.Clear();
                    this.folderHistory.UnionWith(Settings.Default.FolderHistory.Cast<string>().ToArray());
                    this.RaisePropertyChanged(nameof(this.FolderHistory));
                    this.SelectedFolderName = DefaultFolder;
                }
            }
        }

        // We will not allow discarding of pending changes unless requested and confirmed by the user
        private bool AskDiscardChanges()
        {
            return this.messageBoxService
                .Show($"{Strings.MsgDiscardPendingChanges1}\n{Strings.MsgDiscardPendingChanges2}",
                    Strings.ErrWarning,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Caller is the User Interface. We handle any post event activities also.
        /// </summary>
        /// <param name="type"></param>
        private void MachineDefTypeChanged(MachineType type)
        {
            // A type change is applied only when nothing is pending or the user confirms the
            // discard. The buttons are reset afterwards either way, so the old type's button stays
            // checked after a refusal.
            if (!this.changesPending || this.AskDiscardChanges())
            {
                this.selectedMachineType = type;
                this.SetFileFilter(TypeToFilterMap[type]);  // Important to set the extension
                this.LoadMachineDefinitionFileComboBox(string.Empty); // clean up and load to new type
            }

            this.RectifyButtonsToMachineType(this.selectedMachineType);
        }

        private bool SetFileFilter(string filter)
        {
            if (this.fileTypeFilter != filter)
            {
                this.fileTypeFilter = filter;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reloads the whole form from one machine definition. The form is cleared first and the
        /// log restarted. The C-Hook then writes MachineData.xml to the temp folder, and that file
        /// is deserialized. Posts are listed only when the control file exists in the selected
        /// folder and the active post is among the matching controls. Apply always ends up
        /// disabled.
        /// </summary>
        private void LoadFileDataToForm(string machFileName)
        {
            this.ClearDataOnForm();

            // The file name in the temp folder is fixed, so each load overwrites the previous
            // interrogation output.
            string tempFile = Path.Combine(Path.GetTempPath(), "MachineData.xml");
            this.InitLog();
            string ctrlFileName;
            if (this.InterrogateMachineDefinitionToXml(machFileName, tempFile, out ctrlFileName)) // out filled on failure
            {
                if (this.ReadMachineDataXml(tempFile))
                {
                    this.RightMachineDefinitionFileName = Path.GetFileName(this.machineCdPstFileData.MachCtrlDataPackage.MachineFile);
                    this.LoadControlNameToForm(this.machineCdPstFileData.MachCtrlDataPackage.ControlFile.File);
                    if (File.Exists(Path.Combine(this.selectedFolderName, ctrlFileName)) &&
                        this.CheckForValidActivePostProcessor())
                    {
                        this.LoadPostProcessors();
                    }
                }
                else
                {
                    this.logReadWriteService.Write(
                        string.Format(Strings.MsgErrorReadMachine, tempFile),
                        LogEntryType.Error);
                    this.messageBoxService.ShowError(string.Format(Strings.MsgErrorReadMachine, tempFile));
                }
            }
            else if (!string.IsNullOrEmpty(ctrlFileName))
            {
                // If we failed to read the file we still want to be able to do something (often it's just things like
                // the wrong Contrl was selected).
                this.LoadControlNameToForm(ctrlFileName);
            }

            this.ApplyEnabled = false;
        }

        /// <summary>
        /// A lathe machine also accepts the two-axis lathe control type. Every other type must
        /// match the enum value exactly.
        /// </summary>
        private bool IsControlTypeMatch(int controlType)
        {
            return ((int)this.selectedMachineType == controlType ||
                    (this.selectedMachineType == MachineType.Lathe && controlType == Lathe2AxisControlType));
        }

        /// <summary>
        /// Fills both the left and right lists with the same PostFileEntry instances, so edits made
        /// through the right-hand list are visible on the left. Only the left list is cleared here;
        /// callers clear the right one through ClearDataOnForm. An exception part-way through
        /// leaves the lists with the items added so far.
        /// </summary>
        private int LoadPostProcessors()
        {
            // For now, the "ActivePostProcessor" is the active PST that shows up
            // in MasterCAM settings.  The "PostProcessors" is a list of all PST files that are in the
            // virtual machine (MD)
            LeftPostProcessors.Clear();
            try
            {
                var activePostFile = machineCdPstFileData.MachCtrlDataPackage.PostFile.File;
                foreach (var cd in machineCdPstFileData.MachCtrlDataPackage.CDs)
                {
                    // restricted to only matching ControlType
                    if (IsControlTypeMatch(cd.CtrlType.Value))
                    {
                        var lPostProcessorFileName = cd.Pst.File;
                        var isActivePost = string.Compare(activePostFile, lPostProcessorFileName, StringComparison.OrdinalIgnoreCase) == 0;
                        var postImageIndex = this.GetImageIndex(lPostProcessorFileName, isActivePost);
                        var newItem = new PostFileEntry(Unity.Resolve<IFileValidationService>(), cd.Pst, cd.EntId, cd.CtrlType.Value, postImageIndex, isActivePost);
                        this.LeftPostProcessors.Add(newItem);
                        this.RightPostProcessors.Add(newItem);
                    }
                }
            }
            catch (Exception e)
            {
                var message = $"{Strings.ErrLoadList}\nMachineData.xml\n{e.Message}";
                this.messageBoxService.ShowError(message);
            }

            return this.LeftPostProcessors.Count;
        }

        // Should be checking lPostProcessorFileName to exist, but if not, the option of "add" to the
        // collection of post procs may be an issue.  Not sure what action to take if this bad
        // case occurs.
        private int GetImageIndex(string pst, bool activePostProcessor)
        {
            return activePostProcessor
                ? (File.Exists(pst) ? 4 : 5) // avoid doubling up test for only 2 possibilities
                : (File.Exists(pst) ? 0 : 2);
        }

        /// <summary>
        /// isClearing lets the file-name setters accept empty strings without validation. It must
        /// be reset at the end, or later edits would skip validation.
        /// </summary>
        private void ClearDataOnForm()
        {
            this.isClearing = true;
            // Not overly proud of this, but the whole process kind of requires we do this at once.
            // Also disable the individual content change validation to allow bypass of the FailOnError (just this 1).
            this.machineCdPstFileData = null;
            this.RightMachineDefinitionFileName = string.Empty;
            this.LeftControlDefinitionFileName = string.Empty;
            this.RightControlDefinitionFileName = string.Empty;
            this.LeftPostProcessors.Clear();
            this.RightPostProcessors.Clear();
            this.isClearing = false;
        }

        // Start new log whenever a file is loaded.  If pending updates, will be restarted on Ok/Apply.
        // Not considered a virtual action to be logged.  Might be argued either way.
        private void InitLog()
        {
            this.logReadWriteService.DeleteLog(this.logReadWriteService.LogFilePath);
            logReadWriteService.Write("Log file initialized.", LogEntryType.Information);
        }

        #region Interrogate, Load objects and files

        /// <summary>
        /// Interrogates are machine definition from C-Hook module. we get any errors and deal with them
        /// and attempt to create a valid machine data xml file from the machine definition.
        /// </summary>
        /// <param name="machFilename"></param>
        /// <param name="xmlFilename"></param>
        /// <param name="ctrlFilename"></param>
        /// <returns></returns>
        private bool InterrogateMachineDefinitionToXml(string machFilename, string xmlFilename, out string ctrlFilename)
        {
            int errorCode = -1;
            string rvalMessage = string.Empty;
            string ctrlFilenameOut = string.Empty;
            if (File.Exists(machFilename))
            {
                // Use StringBuilder to marshal the return back to us since .NET P/Invoke marshaller won't 
                // allow us to pass a string as out param... (because they're immutable)
                try
                {
                    // The buffer capacity and the size passed to the hook must match. Both are 512
                    // here, and a longer control path would not fit.
                    StringBuilder sb = new StringBuilder(512);
                    errorCode = CHookInterop.GetMachineAndControlFileData(machFilename, xmlFilename, sb, 512);
                    ctrlFilenameOut = sb.ToString();
                }
                catch (Exception x)
                {
                    rvalMessage = x.Message;
                    this.messageBoxService.ShowError($"InterrogateMachineDefinition\n{rvalMessage}");
                }
            }

            // Only the two known codes are logged. Any other failure code returns false without a
            // log entry.
            switch (errorCode)
            {
                case HookNoErrors:
                    this.logReadWriteService.Write($"\n{Strings.ScannedFile} > {machFilename}\n", LogEntryType.Information);
                    break;
                case HookInputFileNotFound:
                    if (!string.IsNullOrEmpty(ctrlFilenameOut))
                    {
                        string message = Strings.ErrFilenotexists;
                        this.logReadWriteService.Write($"\n{message} > {ctrlFilenameOut}\n",
                            LogEntryType.Error);
                        this.messageBoxService.Show($"{message}\n{ctrlFilenameOut}", Strings.ErrWarning, MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                    else
                    {
                        this.logReadWriteService.Write($"\n{Strings.ErrError}- InterrogateMachineDefinition -\n{machFilename}\n{rvalMessage}",
                            LogEntryType.Error);
                    }
                    break;
            }

            ctrlFilename = ctrlFilenameOut;
            return (errorCode == HookNoErrors);
        }

        // Deserialize the returned data set into our structure of objects
        private bool ReadMachineDataXml(string fileName)
        {
            this.machineCdPstFileData = null;
            if (File.Exists(fileName))
            {
                this.machineCdPstFileData = SerializationService.DeserializeObject<MdCdPst>(fileName);
            }

            var loaded = this.machineCdPstFileData != null;
            if (!loaded)
            {
                this.logReadWriteService.Write($"{Strings.ErrErrorFatal} - ReadMachineDataXML -\n{fileName}",
                    LogEntryType.Fatal);
            }

            return loaded;
        }

        /// <summary>
        /// Shows an error when no control of the matching type lists the active post. With zero
        /// matching controls it stays silent but still returns false, so no posts get loaded.
        /// </summary>
        private bool CheckForValidActivePostProcessor()
        {
            bool activeFound = false;
            int count = 0;
            var activePostFile = this.machineCdPstFileData.MachCtrlDataPackage.PostFile.File;

            foreach (var cd in this.machineCdPstFileData.MachCtrlDataPackage.CDs)
            {
                if (IsControlTypeMatch(cd.CtrlType.Value))
                {
                    count++;
                    if (string.Compare(activePostFile, cd.Pst.File, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        activeFound = true;
                    }
                }
            }

            if (!activeFound && count > 0)
            {
                string caption = Strings.ErrError;
                string message = string.Format(Strings.ActivePst, activePostFile, this.machineCdPstFileData.MachCtrlDataPackage.ControlFile.File);
                this.messageBoxService.Show(message, caption, MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                this.logReadWriteService.Write($"\n{caption}\n{message}", LogEntryType.Error);
            }

            return activeFound;
        }

        // Try to load the control name just in case the Hook failed...
        private void LoadControlNameToForm(string controlFilename)
        {
            IFileValidationService fileValidationService = Unity.Resolve<IFileValidationService>();
            if (File.Exists(controlFilename) && fileValidationService.IsValidVersion(controlFilename))
            {
                // shim out just the name and trim spaces...the field was too narrow for the whole path.
                controlFilename = Path.GetFileNameWithoutExtension(controlFilename)?.Trim();
                this.LeftControlDefinitionForeColor = Colors.Black;
                this.LeftControlDefinitionFileName = controlFilename;
                this.RightControlDefinitionFileName = controlFilename;
            }
            else
            {   // Possibilities:
                // a) Control file does not exists - path invalid, name garbage.
                // b) Control file is not Verion4 format
                // anything wrong with our pathing shouldn't happen because it is checked at Dlg startup.
                this.isClearing = true;
                this.LeftControlDefinitionForeColor = Colors.LightYellow;
                this.RightControlDefinitionFileName = string.Empty;
                this.ApplyEnabled = false;
                this.isClearing = false;
            }
        }

        /// <summary>
        /// Walks by index over the left list's count. This relies on both lists holding the same
        /// number of items, which LoadPostProcessors ensures.
        /// </summary>
        private List<PostFileEntry> GetUserAlteredPostProcessors()
        {
            List<PostFileEntry> alteredEntities = new List<PostFileEntry>();
            for (int i = 0; i < this.LeftPostProcessors.Count; i++)
            {
                PostFileEntry rItem = this.RightPostProcessors[i];
                if (rItem != null && !string.IsNullOrEmpty(rItem.PostFileData.UpdatedFile))
                {
                    alteredEntities.Add(rItem);
                }
            }

            return alteredEntities;
        }

        /// <summary>
        /// Do we have to write the file?
        /// </summary>
        /// <param name="changes"></param>
        /// <param name="filesToBackup"></param>
        /// <returns></returns>
        private bool CheckForFilenameChanges(ChangeFiles changes, ICollection<string> filesToBackup)
        {
            // We know they have changed properly by calling this:, but this drives creation of a package backup.
            bool hasControlFileNameChange = false;
            bool hasMachineFileNameChange = false;
            changes.MachineEntityId = this.machineCdPstFileData.MachCtrlDataPackage.EntId;
            // PostProcessors
            List<PostFileEntry> alteredEntities = this.GetUserAlteredPostProcessors();

            // Only right-hand entries with a non-empty UpdatedFile count as altered. Each one adds
            // its original post file to the backup list.
            bool hasPostFileNameChanges = alteredEntities.Any();
            if (hasPostFileNameChanges)
            {
                foreach (var rItem in alteredEntities)
                {
                    changes.PostFilesList.Add(rItem);
                    filesToBackup.Add(rItem.PostFileData.File);

                    if (rItem.IsActivePost)
                    {
                        // Deep copy immutability is lost, but as a workaround set the filename to updated here.
                        // Means the full path was auto generated in the PostFileEntry code.
                        changes.PostFile = this.machineCdPstFileData.MachCtrlDataPackage.PostFile;
                        changes.PostFile.UpdatedFile = rItem.PostFileData.UpdatedFile;
                        changes.HasActivePostNameChange = true;
                    }
                }
            }

            // Machine-Control definition file name(s)
            IFileValidationService fileValidationService = Unity.Resolve<IFileValidationService>();
            // Passing the backing field by ref lets the validator rewrite the stored right-hand
            // name without raising PropertyChanged.
            if (fileValidationService.IsFileNameValid(ref this.rightControlDefinitionFileName, true, this))
            {
                changes.ControlFile = this.machineCdPstFileData.MachCtrlDataPackage.ControlFile;
                // if the new file name doesn't have the proper extension tack it on so we compare apples to apples.
                string newControlFilename = this.rightControlDefinitionFileName;
                // A name without a control extension gets ".mcam-control" appended. The comparison
                // with the current file name is case-insensitive, so "ABC" and "abc.MCAM-CONTROL"
                // count as the same file.
                if (!fileValidationService.CheckControlFileExtension(newControlFilename))
                {
                    newControlFilename += ".mcam-control";
                }

                hasControlFileNameChange = string.Compare(Path.GetFileName(this.machineCdPstFileData.MachCtrlDataPackage.ControlFile.File), newControlFilename, StringComparison.OrdinalIgnoreCase) != 0;
                if (hasControlFileNameChange)
                {
                    fileValidationService.FixUpFileName(ref newControlFilename, Path.GetExtension(this.machineCdPstFileData.MachCtrlDataPackage.ControlFile.File));
                    var dir = Path.GetDirectoryName(this.machineCdPstFileData.MachCtrlDataPackage.ControlFile.File) ?? string.Empty;
                    this.machineCdPstFileData.MachCtrlDataPackage.ControlFile.UpdatedFile = Path.Combine(dir, newControlFilename);
                }

                // get a backup if we are changing the CD
                if (changes.HasControlNameChange || changes.HasPostNameChanges)
                {
                    hasControlFileNameChange = true;
                    changes.HasControlChange = true;
                    filesToBackup.Add(this.machineCdPstFileData.MachCtrlDataPackage.ControlFile.File);
                }

                // The machine file is checked only when the control name is valid. An invalid
                // control name skips the machine rename entirely.
                if (fileValidationService.IsFileNameValid(ref this.rightMachineDefinitionFileName, true, this))
                {
                    string oldMdFileName = Path.GetFileName(this.machineCdPstFileData.MachCtrlDataPackage.MachineFile);
                    if (fileValidationService.IsFileNameValid(ref oldMdFileName, false, this))
                    {   // Check if a subfolder was specified and edit the path with proper path.
                        changes.MachineFile.File = this.machineCdPstFileData.MachCtrlDataPackage.MachineFile;
                    }

                    string newMdFileName = this.rightMachineDefinitionFileName.Trim();
                    if (!fileValidationService.CheckControlFileExtension(newMdFileName))
                    {
                        newMdFileName += Path.GetExtension(this.machineCdPstFileData.MachCtrlDataPackage.MachineFile);
                    }

                    hasMachineFileNameChange = string.Compare(Path.GetFileName(this.machineCdPstFileData.MachCtrlDataPackage.MachineFile), newMdFileName, StringComparison.OrdinalIgnoreCase) != 0;
                    if (hasMachineFileNameChange)  // change the data-structure outright
                    {
                        fileValidationService.FixUpFileName(ref newMdFileName, Path.GetExtension(this.machineCdPstFileData.MachCtrlDataPackage.MachineFile));
                        var dir = Path.GetDirectoryName(this.machineCdPstFileData.MachCtrlDataPackage.MachineFile) ?? string.Empty;
                        this.machineCdPstFileData.MachCtrlDataPackage.MachineFileUpdated = Path.Combine(dir, newMdFileName);
                        changes.MachineFile.UpdatedFile = this.machineCdPstFileData.MachCtrlDataPackage.MachineFileUpdated;
                    }

                    // A control or active post rename also marks the machine file as changed and
                    // backs it up, because the machine definition refers to both.
                    if (changes.HasMachineNameChange || changes.HasControlNameChange ||
                        changes.HasActivePostNameChange)
                    {
                        hasMachineFileNameChange = true;
                        changes.HasMachineChange = true;
                        filesToBackup.Add(this.machineCdPstFileData.MachCtrlDataPackage.MachineFile);
                    }
                }  // new MachFile in Right-Hand box is valid.
            }  // new ControlFileName in Right-Hand box is valid

            return hasPostFileNameChanges || hasControlFileNameChange || hasMachineFileNameChange;
        }

        // Keep copies of all the important files.  We'll need them for reversions and also log the names
        // since there is no in-Wizard browser to look at the zipped contents.
        // We can zip up the archive with 7-zip and its GUI can be used to view the archived files in the
        // package.
        private bool CreateFilesBackUpPackage(ChangeFiles changeFiles)
        {
            // The first entry in the backup list is the machine type name, not a path. The zipping
            // service receives it together with the files.
            List<string> filesToBackUp = new List<string> { Enum.GetName(typeof(MachineType), this.selectedMachineType) };
            IZippingService zippingService = Unity.Resolve<IZippingService>(new ParameterOverride("postProcessors", this.LeftPostProcessors));
            if (changeFiles.HasMachineChange || changeFiles.HasMachineNameChange)
            {
                filesToBackUp.Add(changeFiles.MachineFile.File);
            }

            if (changeFiles.HasControlChange || changeFiles.HasControlNameChange)
            {
                filesToBackUp.Add(changeFiles.ControlFile.File);
            }

            if (changeFiles.HasPostNameChanges)
            {
                // Only posts that were actually renamed are archived, along with their compiled
                // sibling if one exists beside them. For example, "x.pst" brings "x.psb", and
                // "x.mcpost" brings "x.mcbpost".
                var backupUpdatedPostFiles = changeFiles.PostFilesList.Where(item => !string.IsNullOrEmpty(item.PostFileData.UpdatedFile));
                foreach (var file in backupUpdatedPostFiles)
                {
                    filesToBackUp.Add(file.PostFileData.File);  // original PST file
                    var dir = Path.GetDirectoryName(file.PostFileData.File);
                    var fileNoExt = Path.GetFileNameWithoutExtension(file.PostFileData.File);

                    // Add [.pst]'s sibling .psb filename to the backup list, if it exists
                    if (string.Compare(Path.GetExtension(file.PostFileData.File), ".pst", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        var fileBackupPsb = Path.Combine(dir, fileNoExt) + ".psb";
                        if (File.Exists(fileBackupPsb))
                        {
                            filesToBackUp.Add(fileBackupPsb);  // original PSB file
                        }

                    }

                    // Try for the .mcbpost if the pst was an .mcpost
                    if (string.Compare(Path.GetExtension(file.PostFileData.File), ".mcpost", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        var fileBackupBinary = Path.Combine(dir, fileNoExt) + ".mcbpost";
                        if (File.Exists(fileBackupBinary))
                        {
                            filesToBackUp.Add(fileBackupBinary);
                        }
                    }
                }
            }

            this.zipBackupFileName = zippingService.CreateContentFilePackage(Path.Combine(ConfigData.BackupFileLocation, "MD_CD_PST_Rename"), filesToBackUp);
            // An empty package name means the backup failed. The caller uses this result to ask
            // the user whether to abort.
            var result = !string.IsNullOrEmpty(this.zipBackupFileName);
            this.logReadWriteService.Write(result ? $"{Strings.MsgCreatedBackupPackage} -> {this.zipBackupFileName}" : Strings.MsgFailedBackupPackage, LogEntryType.Information);
            return result;
        }


        /// <summary>
        /// Reselects the machine file after an apply. The combo box holds bare file names, so
        /// comparing them with a full path finds a match only when machFilename has no directory
        /// part.
        /// </summary>
        private void ReLoadFiles(string machFilename)
        {
            if (File.Exists(machFilename))
            {
                // We should change the selected filename to this filename unless it doesn't exist)
                this.LoadMachineDefinitionFileComboBox(machFilename);
                // The MD/CD names in the combo box are renamed now, so the cd and md must match, MD should remain in control of the changed names.
                if (this.SelectedFileName != string.Empty)  // File Combo box should have just been updated to show all MDs.
                {
                    // Look for a MD whose name matches the one you just saved and select it, if found.
                    int index = this.filteredFileNames.FindIndex(x => x == machFilename);
                    if (index != -1) // we found it
                    {
                        this.SelectedFileName = this.FilteredFileNames[index]; // active change will show the new names w/o another custom cd load.
                        this.LoadFileDataToForm(machFilename);  // will change left-hand file name boxes correctly.
                    }
                }
            }
        }

        private void EnableMachineButtons(bool enable)
        {
            this.EnableMillButton = enable;
            this.EnableLatheButton = enable;
            this.EnableRouterButton = enable;
            this.EnableWireButton = enable;
        }

        // User entry of a new post processor file name in the right-hand boxes...
        // If the file name is valid, we keep it, otherwise we revert it with CancelEdit
        private void SelectedPostFileNameChanged(object sender, EventArgs e)
        {
            // Invalid post names are rolled back on the entry itself through CancelEdit.
            if (sender is PostFileEntry selectedEntryData)
            {
                string validateFilename = selectedEntryData.BaseFileName;
                FileValidationService fileValidationService = Unity.Resolve<FileValidationService>();
                if (!(fileValidationService.IsFileNameValid(ref validateFilename, true, this)))
                {
                    selectedEntryData.CancelEdit();

                }
            }
        }
        #endregion Interrogate, Load objects and files

        #endregion [ Utility and support methods ]

        #region [ Event handlers ]
        private void MillCommandHandler()
        {
            this.MachineDefTypeChanged(MachineType.Mill);
        }

        private void LatheCommandHandler()
        {
            this.MachineDefTypeChanged(MachineType.Lathe);
        }

        private void RouterCommandHandler()
        {
            this.MachineDefTypeChanged(MachineType.Router);
        }

        private void WireCommandHandler()
        {
            this.MachineDefTypeChanged(MachineType.Wire);
        }

        private void LogCommandHandler()
        {
            LogView myLog = Unity.Resolve<LogView>();
            myLog.DataContext = Unity.Resolve<LogViewModel>();
            myLog.ShowDialog();
        }

        private void ConfigCommandHandler()
        {
            ConfigurationView myConfigWindow = Unity.Resolve<ConfigurationView>();
            myConfigWindow.DataContext = Unity.Resolve<ConfigurationViewModel>(new ParameterOverride("currentMdPath", this.selectedFolderName), new ParameterOverride("ownerWindow", myConfigWindow));
            myConfigWindow.ShowDialog();
        }

        private void FolderOpenCommandHandler()
        {
            IFolderBrowserService myFolderBrowserService = Unity.Resolve<IFolderBrowserService>();
            // The folder browser may return an empty string. The setter ignores that, so the
            // current folder is kept.
            this.SelectedFolderName = myFolderBrowserService.BrowseForFolder(
                Strings.SelectFolderMd,
                this.selectedFolderName,
                System.Windows.Application.Current.MainWindow); // may come back with empty strings
            // Don't redisplay an empty name unnecessarily
            if (!string.IsNullOrEmpty(this.selectedFolderName))
            {
                this.folderHistory.Add(this.selectedFolderName);
                // Enough to handle folder jumping around without locking into a weird folder.
                // Only updates to our persistence data occur at this level, updates to the UI
                //    must be done on the GUI level...not here
                this.SaveSettings();
            }
        }

        private void CancelCommandHandler()
        {
            this.Close?.Invoke();
        }

        /// <summary>
        /// OK always applies and then saves settings before closing, even when the apply did
        /// nothing.
        /// </summary>
        private void OkCommandHandler()
        {
            this.ApplyCommandHandler();
            this.SaveSettings();
            this.Close?.Invoke();
        }

        private void HelpCommandHandler()
        {
            this.helpBrowser.Show(Settings.Default.MainWindowHelpId, this.messageBoxService);
        }

        /// <summary>
        /// Builds the change set, backs up the affected files, then applies the updates. When
        /// nothing needs updating the user only gets a "nothing to do" message. A failed backup
        /// stops the apply only if the user chooses to abort.
        /// </summary>
        private void ApplyCommandHandler()  // OK must change the file of the list selected in the left
        {
            bool okToContinue;
            ChangeFiles changes = new ChangeFiles();
            List<String> filesToBackup = new List<string>();

            var requiresUpdating = this.CheckForFilenameChanges(changes, filesToBackup);
            bool success = true;
            if (requiresUpdating)
            {
                // Create the backup, user may abort
                okToContinue = this.CreateFilesBackUpPackage(changes);
                // When the backup fails and the user declines to abort, the apply goes on with no
                // backup package, so zipBackupFileName may not point to a usable archive for a
                // later revert.
                if (!okToContinue && this.messageBoxService.AskUserAbort(Strings.MsgFailedBackupPackage))
                {
                    return;
                }

                IFileUpdaterService fileUpdaterService = Unity.Resolve<IFileUpdaterService>(new ParameterOverride("postProcessors", this.LeftPostProcessors));
                success = fileUpdaterService.ApplyFileUpdates(changes);

                if (success)
                {
                    this.OkEnabled = success;
                }
                else
                {
                    this.messageBoxService.ShowError(Strings.MsgFileProcessingErrors);
                    // backup log file (default name)
                    this.logReadWriteService.Write($"{Strings.ErrError} > {Strings.MsgFileProcessingErrors}",
                        LogEntryType.Error);
                    this.LogCommandHandler();
                    if (this.messageBoxService.AskRevertFileUpdateErrors())
                    {
                        // Revert restores from the package created just above, so it depends on
                        // CreateFilesBackUpPackage having set zipBackupFileName in this same
                        // apply.
                        fileUpdaterService.RevertAllFiles(this.zipBackupFileName);
                    }
                }
            }

            string titleResult;
            string msgResult;
            if (requiresUpdating)
            {
                titleResult = Strings.ProcessComplete;
                msgResult = success ? Strings.MsgChangesucces : Strings.MsgChangefailure;
            }
            else
            {
                titleResult = Strings.MsgNochanges;
                msgResult = Strings.MsgNothingtodo;
            }

            this.messageBoxService.Show(
                msgResult,
                titleResult,
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);

            // put something in the log before showing it, it's annoying when it's empty.
            this.logReadWriteService.Write($"\n{titleResult}\n{msgResult}\n{"--- End of Log ---"}", LogEntryType.Information);

            // The reload runs after both success and failure, so the combo box and form always
            // reflect what is on disk now.
            if (requiresUpdating)  // DON'T move this logic to the 'ready' state of the FSM
            {
                if (success)
                {
                    // To keep the log archives as meaningful as possible we have to save the log every time
                    // a rename changes anything.
                    this.logReadWriteService.SaveLog();  // archive
                    this.InitLog();  // start new log...
                }

                // force the combobox filenames to change to the new names if changes were successfully made, even the original name.
                string filenameToLocate = changes.HasMachineNameChange
                    ? changes.MachineFile.UpdatedFile
                    : changes.MachineFile.File;
                this.ReLoadFiles(filenameToLocate);
            }
        }
        #endregion [ Event Handlers ] 

        private readonly HashSet<string> folderHistory;
        /// <summary>
        /// Each machine type maps to the file extension filter used for its machine definitions.
        /// </summary>
        private static readonly Dictionary<MachineType, string> TypeToFilterMap = new Dictionary<MachineType, string>
        {
            {MachineType.Mill, "*.MCAM-MMD"},
            {MachineType.Lathe, "*.MCAM-LMD"},
            {MachineType.Router, "*.MCAM-RMD"},
            {MachineType.Wire, "*.MCAM-WMD"}
        };

        // Control type of a two-axis lathe, also accepted for the lathe machine type
        private const int Lathe2AxisControlType = 4;

        // Return codes of the C-Hook interrogation
        private const int HookNoErrors = 3;
        private const int HookInputFileNotFound = 1;

	    // Dependency injections
	    private IMessageBoxService messageBoxService;
	    private IHelpBrowser helpBrowser;
	    private ILogReadWriteService logReadWriteService;
	    private Dictionary<MachineType, Action<bool>> typeToIsCheckedPropertyMap;

	    // Common bindings
	    private List<string> filteredFileNames;
	    private string selectedFolderName;
	    private string selectedFileName;
	    private MachineType selectedMachineType;
	    private string fileTypeFilter;
	    private bool changesPending;

	    private bool millButtonIsChecked;
	    private bool routerButtonIsChecked;
	    private bool latheButtonIsChecked;
	    private bool wireButtonIsChecked;
	    private string zipBackupFileName;

	    private bool enableMillButton;
	    private bool enableLatheButton;
	    private bool enableRouterButton;
	    private bool enableWireButton;
	    private bool isClearing;
	    private static readonly string DefaultFolder = Path.Combine(Mastercam.IO.SettingsManager.SharedDirectory, @"CNC_MACHINES");

	}
}
