namespace MD_CD_PST_Rename.Models
{
    /// <summary>
    /// A file and the name it is to be renamed to; UpdatedFile is empty while there is none.
    /// </summary>
    public class FileData
    {
        public string File { get; set; } = string.Empty;

        public string UpdatedFile { get; set; } = string.Empty;
    }
}
