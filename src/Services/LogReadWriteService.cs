/*
 * Keeps the rename log as plain text in the temp folder, reads it back as entries, filters them by
 * type and archives a copy into ConfigData.BackupFileLocation. Write and ReadLogFile share one
 * line format: Write turns a multi-line message into tab-led continuation lines, and ReadLogFile
 * joins them back into one message. After InitializeLogFile is set, the next Write truncates the
 * file. LogDataWritten records whether anything has been written since the last DeleteLog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Models;
using MD_CD_PST_Rename.Resources.Strings;

namespace MD_CD_PST_Rename.Services
{
    /// <summary>
    /// The log of the renames. Each entry starts with a line "time | type | message"; the further
    /// lines of a message follow, each behind a tab.
    /// </summary>
    public class LogReadWriteService : ILogReadWriteService
    {
        /// <summary>
        /// Write formats the time this way and ReadLogFile parses it back with ParseExact, so the
        /// two must stay identical; times keep only whole seconds.
        /// </summary>
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// ReadLogFile splits at the first two separators only, so a message may itself contain " |
        /// ".
        /// </summary>
        private const string Separator = " | ";

        public bool LogDataWritten { get; set; }

        /// <summary>
        /// When set, the next Write starts the file afresh.
        /// </summary>
        public bool InitializeLogFile { get; set; }

        public string LogFilePath { get; } = Path.Combine(Path.GetTempPath(), "MD_CD_PST_Rename.log");

        public void Write(string msg, LogEntryType entryType)
        {
            var entry = new StringBuilder();
            entry.Append(DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture)).Append(Separator).Append(entryType).Append(Separator);
            // CRLF is first reduced to LF, so "x\r\ny" is stored as "x", a new line, then "\ty".
            entry.Append(string.Join(Environment.NewLine + "\t", (msg ?? string.Empty).Replace("\r\n", "\n").Split('\n')));
            entry.AppendLine();
            if (this.InitializeLogFile)
            {
                File.WriteAllText(this.LogFilePath, entry.ToString());
                this.InitializeLogFile = false;
            }
            else
            {
                File.AppendAllText(this.LogFilePath, entry.ToString());
            }

            this.LogDataWritten = true;
        }

        public bool DeleteLog(string fileName)
        {
            File.Delete(fileName);
            this.LogDataWritten = false;
            return !File.Exists(fileName);
        }

        public List<LogFileEntry> ReadLogFile(string fileName)
        {
            var entries = new List<LogFileEntry>();
            if (!File.Exists(fileName))
            {
                return entries;
            }

            foreach (string line in File.ReadAllLines(fileName))
            {
                // A tab-led line extends the message of the entry before it. With no entry yet, it
                // is handled like any other line.
                if (line.StartsWith("\t") && entries.Count > 0)
                {
                    entries[entries.Count - 1].Message += Environment.NewLine + line.Substring(1);
                    continue;
                }

                string[] parts = line.Split(new[] { Separator }, 3, StringSplitOptions.None);
                // Lines without two separators are skipped. A line that has them but a malformed
                // time or type makes ParseExact or Enum.Parse throw out of ReadLogFile.
                if (parts.Length == 3)
                {
                    entries.Add(new LogFileEntry
                    {
                        Time = DateTime.ParseExact(parts[0], TimeFormat, CultureInfo.InvariantCulture),
                        EntryType = (LogEntryType)Enum.Parse(typeof(LogEntryType), parts[1]),
                        Message = parts[2]
                    });
                }
            }

            return entries;
        }

        public List<LogFileEntry> ReadLogFile(string fileName, LogEntryType types)
        {
            // An entry is kept when its type shares a bit with types, so passing 0 returns
            // nothing.
            return this.ReadLogFile(fileName).Where(entry => (entry.EntryType & types) != 0).ToList();
        }

        /// <summary>
        /// Archives the log into the backup folder as MD_CD_PST_Rename_&lt;stamp&gt;.log.
        /// </summary>
        public bool SaveLog()
        {
            // The stamp has whole seconds, and the copy overwrites, so a second save within the
            // same second replaces the first archive.
            string archive = Path.Combine(ConfigData.BackupFileLocation, $"MD_CD_PST_Rename_{DateTime.Now:yyyyMMdd_HHmmss}.log");
            try
            {
                Directory.CreateDirectory(ConfigData.BackupFileLocation);
                File.Copy(this.LogFilePath, archive, true);
                return true;
            }
            catch (Exception e)
            {
                // Any failure, a missing live log included, is written into the live log and
                // reported as false rather than thrown.
                this.Write(string.Format(Strings.ErrSaveLog, archive, e.Message), LogEntryType.Error);
                return false;
            }
        }
    }
}
