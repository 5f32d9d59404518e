/*
 * Writes typed log messages and reads entries back, optionally filtered by combined LogEntryType
 * flags, then saves or deletes logs. Two settable flags track written data and initialization.
 */
using System.Collections.Generic;
using MD_CD_PST_Rename.Models;

namespace MD_CD_PST_Rename.Interfaces
{
    public interface ILogReadWriteService
    {
        bool LogDataWritten { get; set; }

        bool InitializeLogFile { get; set; }

        string LogFilePath { get; }

        void Write(string msg, LogEntryType entryType);

        bool DeleteLog(string fileName);

        List<LogFileEntry> ReadLogFile(string fileName);

        List<LogFileEntry> ReadLogFile(string fileName, LogEntryType types);

        bool SaveLog();
    }
}
