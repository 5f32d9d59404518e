/*
 * Checks versions, names and extensions; the ref methods may rewrite the caller's name, and
 * IsFileNameValid also receives an IAppliable view model.
 */
namespace MD_CD_PST_Rename.Interfaces
{
    public interface IFileValidationService
    {
        bool IsValidVersion(string filename);

        bool IsFileNameValid(ref string fileName, bool showError, IAppliable viewModel);

        bool CheckControlFileExtension(string ext);

        void FixUpFileName(ref string fileName, string ext);

        string ValidateZipFileName(string filename);

        string ValidateContentFileName(string filename);
    }
}
