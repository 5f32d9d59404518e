/*
 * Deletes, renames or copies files, applies batched changes, and restores files from a zip backup,
 * reporting each outcome as bool.
 */
using MD_CD_PST_Rename.Models;

namespace MD_CD_PST_Rename.Interfaces
{
    public interface IFileUpdaterService
    {
        bool DeleteFile(string filename);

        bool RenameFile(string oldName, string newName, bool copyInsteadOfRename);

        bool ApplyFileUpdates(ChangeFiles changeFiles);

        bool RevertAllFiles(string zipBackupFileName);
    }
}
