using System;
using System.IO;
using System.Linq;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Resources.Strings;

namespace MD_CD_PST_Rename.Services
{
    public class FileValidationService : IFileValidationService
    {
        /// <summary>
        /// The extensions of this version's machine and control definitions.
        /// </summary>
        private static readonly string[] DefinitionExtensions =
            { ".mcam-mmd", ".mcam-lmd", ".mcam-rmd", ".mcam-wmd", ".mcam-control" };

        private readonly IMessageBoxService messageBoxService;

        public FileValidationService(IMessageBoxService messageBoxService)
        {
            this.messageBoxService = messageBoxService;
        }

        public bool IsValidVersion(string filename)
        {
            return File.Exists(filename) && this.CheckControlFileExtension(filename);
        }

        /// <summary>
        /// Trims fileName; it is valid when not empty and free of characters a file name cannot
        /// hold. The result also sets the view model's Apply state.
        /// </summary>
        public bool IsFileNameValid(ref string fileName, bool showError, IAppliable viewModel)
        {
            fileName = (fileName ?? string.Empty).Trim();
            bool valid = fileName.Length > 0 && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
            viewModel.ApplyEnabled = valid;
            if (!valid && showError)
            {
                this.messageBoxService.ShowError(string.Format(Strings.ErrInvalidFileName, fileName));
            }

            return valid;
        }

        public bool CheckControlFileExtension(string ext)
        {
            return DefinitionExtensions.Any(e => ext.EndsWith(e, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gives fileName the extension ext, replacing a definition extension it already has.
        /// </summary>
        public void FixUpFileName(ref string fileName, string ext)
        {
            if (fileName.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (this.CheckControlFileExtension(fileName))
            {
                fileName = Path.ChangeExtension(fileName, null);
            }

            fileName += ext;
        }

        public string ValidateZipFileName(string filename)
        {
            return StampFileName(filename, ".zip");
        }

        public string ValidateContentFileName(string filename)
        {
            return StampFileName(filename, ".mcam-content");
        }

        /// <summary>
        /// Adds a date-time stamp and the extension ext to filename, dropping ext where it is
        /// there already.
        /// </summary>
        private static string StampFileName(string filename, string ext)
        {
            if (filename.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
            {
                filename = filename.Substring(0, filename.Length - ext.Length);
            }

            return $"{filename}_{DateTime.Now:yyyyMMdd_HHmmss}{ext}";
        }
    }
}
