using System.Collections.Generic;

namespace MD_CD_PST_Rename.Models
{
    /// <summary>
    /// The renames one apply carries out.
    /// </summary>
    public class ChangeFiles
    {
        public int MachineEntityId { get; set; }

        public FileData MachineFile { get; } = new FileData();

        /// <summary>
        /// Null while the new control name is not valid.
        /// </summary>
        public FileData ControlFile { get; set; }

        /// <summary>
        /// The active post, set when it is renamed.
        /// </summary>
        public FileData PostFile { get; set; }

        public List<PostFileEntry> PostFilesList { get; } = new List<PostFileEntry>();

        public bool HasMachineChange { get; set; }

        public bool HasControlChange { get; set; }

        public bool HasActivePostNameChange { get; set; }

        public bool HasMachineNameChange => !string.IsNullOrEmpty(this.MachineFile.UpdatedFile);

        public bool HasControlNameChange => !string.IsNullOrEmpty(this.ControlFile?.UpdatedFile);

        public bool HasPostNameChanges => this.PostFilesList.Count > 0;
    }
}
