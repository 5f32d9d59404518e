using System;
using System.IO;
using System.Xml.Linq;
using MD_CD_PST_Rename.Models;

namespace MD_CD_PST_Rename.Services
{
    /// <summary>
    /// Keeps ConfigData in MD_CD_PST_Rename/Config.xml in the user's application-data folder.
    /// </summary>
    public static class ConfigReadWriteService
    {
        private static readonly string ConfigFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MD_CD_PST_Rename");

        private static readonly string ConfigFile = Path.Combine(ConfigFolder, "Config.xml");

        /// <summary>
        /// With no file, or no value in it, the backup location is the folder Backups beside it.
        /// </summary>
        public static void ReadConfig()
        {
            string location = File.Exists(ConfigFile)
                ? (string)XDocument.Load(ConfigFile).Root?.Element(nameof(ConfigData.BackupFileLocation))
                : null;
            ConfigData.BackupFileLocation = string.IsNullOrEmpty(location)
                ? Path.Combine(ConfigFolder, "Backups")
                : location;
        }

        public static void WriteConfig()
        {
            Directory.CreateDirectory(ConfigFolder);
            new XDocument(new XElement("Config",
                new XElement(nameof(ConfigData.BackupFileLocation), ConfigData.BackupFileLocation))).Save(ConfigFile);
        }
    }
}
