using System;
using System.ComponentModel;
using System.IO;
using MD_CD_PST_Rename.Interfaces;

namespace MD_CD_PST_Rename.Models
{
    /// <summary>
    /// A post processor of the control definition, shown with its original name on the left and
    /// edited through BaseFileName on the right.
    /// </summary>
    public class PostFileEntry : INotifyPropertyChanged, IEditableObject
    {
        public PostFileEntry(IFileValidationService fileValidationService, FileData pst, int entId, int ctrlType, int imageIndex, bool isActivePost)
        {
            this.fileValidationService = fileValidationService;
            this.PostFileData = pst;
            this.EntId = entId;
            this.CtrlType = ctrlType;
            this.ImageIndex = imageIndex;
            this.IsActivePost = isActivePost;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised whenever BaseFileName is set, so the owner can validate the new name.
        /// </summary>
        public event EventHandler PostFileNameChanged;

        public FileData PostFileData { get; }

        public int EntId { get; }

        public int CtrlType { get; }

        public int ImageIndex { get; }

        public bool IsActivePost { get; }

        /// <summary>
        /// The post's name without folder and extension, the new one once edited. Setting it
        /// gives UpdatedFile the full path in the same folder with the same extension, or clears
        /// it when the original name is set back.
        /// </summary>
        public string BaseFileName
        {
            get
            {
                return Path.GetFileNameWithoutExtension(string.IsNullOrEmpty(this.PostFileData.UpdatedFile)
                    ? this.PostFileData.File
                    : this.PostFileData.UpdatedFile);
            }
            set
            {
                this.BeginEdit();
                if (string.Compare(value, Path.GetFileNameWithoutExtension(this.PostFileData.File), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.PostFileData.UpdatedFile = string.Empty;
                }
                else
                {
                    string newFileName = value;
                    this.fileValidationService.FixUpFileName(ref newFileName, Path.GetExtension(this.PostFileData.File));
                    this.PostFileData.UpdatedFile = Path.Combine(Path.GetDirectoryName(this.PostFileData.File) ?? string.Empty, newFileName);
                }

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.BaseFileName)));
                this.PostFileNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void BeginEdit()
        {
            if (!this.isEditing)
            {
                this.uneditedFile = this.PostFileData.UpdatedFile;
                this.isEditing = true;
            }
        }

        public void EndEdit()
        {
            this.isEditing = false;
        }

        /// <summary>
        /// Restores the name from before the edit.
        /// </summary>
        public void CancelEdit()
        {
            if (this.isEditing)
            {
                this.isEditing = false;
                this.PostFileData.UpdatedFile = this.uneditedFile;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.BaseFileName)));
            }
        }

        private readonly IFileValidationService fileValidationService;
        private bool isEditing;
        private string uneditedFile;
    }
}
