using System.Runtime.InteropServices;
using System.Text;

namespace MD_CD_PST_Rename.Services
{
    /// <summary>
    /// Entry points of the host-side C-Hook library, which reads and writes the definitions.
    /// Both return 3 on success.
    /// </summary>
    public static class CHookInterop
    {
        private const string HookLibrary = "MD_CD_PST_Rename_CHook";

        /// <summary>
        /// Writes the MachineData of machFilename to xmlFilename and fills ctrlFilename (size
        /// characters) with the control definition's path; returns 1 when that file is missing.
        /// </summary>
        [DllImport(HookLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetMachineAndControlFileData(string machFilename, string xmlFilename, StringBuilder ctrlFilename, int size);

        /// <summary>
        /// Points the reference of entity entId in definitionFile from oldFile to newFile.
        /// </summary>
        [DllImport(HookLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int UpdateFileReference(string definitionFile, int entId, string oldFile, string newFile);
    }
}
