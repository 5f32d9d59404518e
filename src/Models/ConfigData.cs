namespace MD_CD_PST_Rename.Models
{
    /// <summary>
    /// The configuration read and written by ConfigReadWriteService.
    /// </summary>
    public static class ConfigData
    {
        /// <summary>
        /// The folder that receives the backup packages and the archived logs.
        /// </summary>
        public static string BackupFileLocation { get; set; }
    }
}
