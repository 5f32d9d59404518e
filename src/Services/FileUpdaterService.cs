using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Models;
using MD_CD_PST_Rename.Resources.Strings;

namespace MD_CD_PST_Rename.Services
{
    /// <summary>
    /// Carries out an apply: renames the files, points them at each other through the C-Hook and
    /// renames the control in the posts' text. It remembers the files it created, so that a
    /// revert can remove them.
    /// </summary>
    public class FileUpdaterService : IFileUpdaterService
    {
        // Return code of the C-Hook entry points on success
        private const int HookNoErrors = 3;

        /// <summary>
        /// Each post extension with that of its compiled sibling.
        /// </summary>
        private static readonly Dictionary<string, string> CompiledPostExtensions =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".pst", ".psb" },
                { ".mcpost", ".mcbpost" }
            };

        private readonly IZippingService zippingService;
        private readonly IPostTextFixUpService postTextFixUpService;
        private readonly ILogReadWriteService logReadWriteService;
        private readonly IEnumerable<PostFileEntry> postProcessors;
        private readonly List<string> createdFiles = new List<string>();

        public FileUpdaterService(IZippingService zippingService, IPostTextFixUpService postTextFixUpService,
            ILogReadWriteService logReadWriteService, IEnumerable<PostFileEntry> postProcessors)
        {
            this.zippingService = zippingService;
            this.postTextFixUpService = postTextFixUpService;
            this.logReadWriteService = logReadWriteService;
            this.postProcessors = postProcessors;
        }

        public bool DeleteFile(string filename)
        {
            File.Delete(filename);
            this.logReadWriteService.Write(string.Format(Strings.MsgDeletedFile, filename), LogEntryType.Information);
            return !File.Exists(filename);
        }

        /// <summary>
        /// Moves oldName to newName, or copies it when copyInsteadOfRename; false when oldName is
        /// missing or newName exists.
        /// </summary>
        public bool RenameFile(string oldName, string newName, bool copyInsteadOfRename)
        {
            string error = !File.Exists(oldName) ? string.Format(Strings.ErrSourceMissing, oldName)
                : File.Exists(newName) ? string.Format(Strings.ErrTargetExists, newName)
                : null;
            if (error != null)
            {
                this.logReadWriteService.Write(error, LogEntryType.Error);
                return false;
            }

            if (copyInsteadOfRename)
            {
                File.Copy(oldName, newName);
            }
            else
            {
                File.Move(oldName, newName);
            }

            this.createdFiles.Add(newName);
            this.logReadWriteService.Write(
                string.Format(copyInsteadOfRename ? Strings.MsgCopiedFile : Strings.MsgRenamedFile, oldName, newName),
                LogEntryType.Information);
            return true;
        }

        public bool ApplyFileUpdates(ChangeFiles changeFiles)
        {
            this.createdFiles.Clear();
            try
            {
                return this.RenameFiles(changeFiles) && this.UpdateReferences(changeFiles) && this.FixPostTexts(changeFiles);
            }
            catch (Exception e)
            {
                this.logReadWriteService.Write($"{Strings.ErrError} > {e.Message}", LogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Deletes the files the last apply created, then puts back the backup's files.
        /// </summary>
        public bool RevertAllFiles(string zipBackupFileName)
        {
            bool deleted = this.createdFiles.Count(file => !this.DeleteFile(file)) == 0;
            return this.zippingService.UnZipFiles(zipBackupFileName) && deleted;
        }

        /// <summary>
        /// Renames the machine and control definitions; copies each renamed post, with its compiled
        /// sibling, because other control definitions may still use the old one.
        /// </summary>
        private bool RenameFiles(ChangeFiles changeFiles)
        {
            if (changeFiles.HasMachineNameChange &&
                !this.RenameFile(changeFiles.MachineFile.File, changeFiles.MachineFile.UpdatedFile, false))
            {
                return false;
            }

            if (changeFiles.HasControlNameChange &&
                !this.RenameFile(changeFiles.ControlFile.File, changeFiles.ControlFile.UpdatedFile, false))
            {
                return false;
            }

            foreach (FileData post in changeFiles.PostFilesList.Select(entry => entry.PostFileData))
            {
                if (!this.RenameFile(post.File, post.UpdatedFile, true))
                {
                    return false;
                }

                if (CompiledPostExtensions.TryGetValue(Path.GetExtension(post.File), out string compiledExtension) &&
                    File.Exists(Path.ChangeExtension(post.File, compiledExtension)) &&
                    !this.RenameFile(Path.ChangeExtension(post.File, compiledExtension), Path.ChangeExtension(post.UpdatedFile, compiledExtension), true))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Points the control definition at each renamed post, and the machine definition at the
        /// new control definition and the new active post.
        /// </summary>
        private bool UpdateReferences(ChangeFiles changeFiles)
        {
            if (changeFiles.HasPostNameChanges)
            {
                string controlFile = CurrentName(changeFiles.ControlFile);
                foreach (PostFileEntry entry in changeFiles.PostFilesList)
                {
                    if (!this.UpdateReference(controlFile, entry.EntId, entry.PostFileData))
                    {
                        return false;
                    }
                }
            }

            string machineFile = CurrentName(changeFiles.MachineFile);
            return (!changeFiles.HasControlNameChange || this.UpdateReference(machineFile, changeFiles.MachineEntityId, changeFiles.ControlFile)) &&
                   (!changeFiles.HasActivePostNameChange || this.UpdateReference(machineFile, changeFiles.MachineEntityId, changeFiles.PostFile));
        }

        private bool UpdateReference(string definitionFile, int entId, FileData reference)
        {
            bool updated = CHookInterop.UpdateFileReference(definitionFile, entId, reference.File, reference.UpdatedFile) == HookNoErrors;
            this.logReadWriteService.Write(
                updated
                    ? string.Format(Strings.MsgReferenceUpdated, definitionFile, reference.File, reference.UpdatedFile)
                    : string.Format(Strings.ErrReferenceUpdate, definitionFile, reference.File, reference.UpdatedFile, entId),
                updated ? LogEntryType.Information : LogEntryType.Error);
            return updated;
        }

        /// <summary>
        /// When the control definition was renamed, renames it in the CTRL sections of every text
        /// post, under the post's new name.
        /// </summary>
        private bool FixPostTexts(ChangeFiles changeFiles)
        {
            if (!changeFiles.HasControlNameChange)
            {
                return true;
            }

            string oldControl = Path.GetFileNameWithoutExtension(changeFiles.ControlFile.File);
            string newControl = Path.GetFileNameWithoutExtension(changeFiles.ControlFile.UpdatedFile);
            foreach (string post in this.postProcessors.Select(entry => CurrentName(entry.PostFileData))
                         .Where(post => CompiledPostExtensions.ContainsKey(Path.GetExtension(post))))
            {
                int count = this.postTextFixUpService.FixPostTextReference(post, "CTRL", oldControl, newControl);
                if (count < 0)
                {
                    this.logReadWriteService.Write(string.Format(Strings.ErrPostTextFix, post), LogEntryType.Error);
                    return false;
                }

                this.logReadWriteService.Write(string.Format(Strings.MsgPostTextFixed, post, count, newControl), LogEntryType.Information);
            }

            return true;
        }

        /// <summary>
        /// The file's name after the renames: UpdatedFile when it has one.
        /// </summary>
        private static string CurrentName(FileData file)
        {
            return string.IsNullOrEmpty(file.UpdatedFile) ? file.File : file.UpdatedFile;
        }
    }
}
