/*
 * Builds zip or content packages from file lists, returning a string, and unzips packages.
 */
using System.Collections.Generic;

namespace MD_CD_PST_Rename.Interfaces
{
    public interface IZippingService
    {
        string CreateZipPackage(string zipFilename, IEnumerable<string> fileList);

        string CreateContentFilePackage(string contentFileName, IList<string> fileList);

        bool UnZipFiles(string zipFilename);
    }
}
