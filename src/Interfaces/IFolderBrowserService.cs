/*
 * Asks the user for a folder, given a title, start path and owner window.
 */
namespace MD_CD_PST_Rename.Interfaces
{
    public interface IFolderBrowserService
    {
        string BrowseForFolder(string title, string path, object ownerWindow);
    }
}
