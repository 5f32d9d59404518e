/*
 * Builds backup zip packages and restores them. Both Create methods get the final package name
 * from the file validation service and hand the files to WritePackage. WritePackage stores each
 * file under an entry named by that file's own path, and UnZipFiles later extracts every entry
 * back to that path. Failures go to the shared log and come back as an empty name or false instead
 * of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Models;
using MD_CD_PST_Rename.Resources.Strings;

namespace MD_CD_PST_Rename.Services
{
    /// <summary>
    /// Backup packages: zip files whose entries are named by each file's full path, so that
    /// UnZipFiles puts every file back where it was.
    /// </summary>
    public class ZippingService : IZippingService
    {
        private readonly IFileValidationService fileValidationService;
        private readonly ILogReadWriteService logReadWriteService;

        public ZippingService(IFileValidationService fileValidationService, ILogReadWriteService logReadWriteService)
        {
            this.fileValidationService = fileValidationService;
            this.logReadWriteService = logReadWriteService;
        }

        public string CreateZipPackage(string zipFilename, IEnumerable<string> fileList)
        {
            return this.WritePackage(this.fileValidationService.ValidateZipFileName(zipFilename), fileList);
        }

        /// <summary>
        /// fileList[0] is the machine type, which names the package; the other entries are files.
        /// </summary>
        public string CreateContentFilePackage(string contentFileName, IList<string> fileList)
        {
            // fileList must hold at least the machine type. Given "/b/MD_CD_PST_Rename" and {
            // "Mill", a, b }, the name /b/MD_CD_PST_Rename_Mill is validated (NamingTests shows it
            // gaining a time stamp and .mcam-content), and only a and b are packed. The index is
            // read before WritePackage's catch, so an empty list throws here.
            return this.WritePackage(
                this.fileValidationService.ValidateContentFileName($"{contentFileName}_{fileList[0]}"),
                fileList.Skip(1));
        }

        public bool UnZipFiles(string zipFilename)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipFilename))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Entry names are the files' original paths, so the folder of each one is
                        // recreated before its file is extracted.
                        Directory.CreateDirectory(Path.GetDirectoryName(entry.FullName) ?? string.Empty);
                        // Passing true overwrites whatever is at that path now, which is what
                        // turns the package into a revert.
                        entry.ExtractToFile(entry.FullName, true);
                    }
                }

                // Success is logged only after every entry is extracted. An exception partway
                // leaves the earlier entries restored and logs ErrUnzip instead.
                this.logReadWriteService.Write(string.Format(Strings.MsgRestoredFiles, zipFilename), LogEntryType.Information);
                return true;
            }
            catch (Exception e)
            {
                this.logReadWriteService.Write(string.Format(Strings.ErrUnzip, zipFilename, e.Message), LogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns the package's name, or an empty string when it could not be written.
        /// </summary>
        private string WritePackage(string packageName, IEnumerable<string> files)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(packageName) ?? string.Empty);
                // FileMode.Create replaces any package that already has this name.
                using (var stream = new FileStream(packageName, FileMode.Create))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (string file in files)
                    {
                        // The entry name is the path exactly as given. If any file cannot be read,
                        // the whole package fails: the error is logged and an empty name is
                        // returned.
                        archive.CreateEntryFromFile(file, file);
                    }
                }

                return packageName;
            }
            catch (Exception e)
            {
                this.logReadWriteService.Write(string.Format(Strings.ErrPackage, packageName, e.Message), LogEntryType.Error);
                return string.Empty;
            }
        }
    }
}
