/*
 * Log severities; each value is a distinct bit, so values combine for filtering.
 */
using System;

namespace MD_CD_PST_Rename.Models
{
    [Flags]
    public enum LogEntryType
    {
        Fatal = 0x1,
        Error = 0x2,
        Warning = 0x4,
        Information = 0x8,
        None = 0x10
    }
}
