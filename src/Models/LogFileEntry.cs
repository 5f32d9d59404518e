using System;

namespace MD_CD_PST_Rename.Models
{
    /// <summary>
    /// One entry of the log, as written by ILogReadWriteService.Write.
    /// </summary>
    public class LogFileEntry
    {
        public DateTime Time { get; set; }

        public LogEntryType EntryType { get; set; }

        public string Message { get; set; }
    }
}
