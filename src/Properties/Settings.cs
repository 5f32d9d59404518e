/*
 * Keeps four user-scoped settings through ApplicationSettingsBase: the last folder, the last file,
 * a folder history and a help id. Each property reads and writes the base indexer under its own
 * name.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace MD_CD_PST_Rename.Properties
{
    /// <summary>
    /// The user's settings, kept from one session to the next.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialised, and
        /// all callers share this one instance.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastFolder
        {
            // The indexer key must match the property name, as nameof ensures. Renaming the
            // property renames the stored setting, so values saved under the old name no longer
            // load.
            get { return (string)this[nameof(this.LastFolder)]; }
            set { this[nameof(this.LastFolder)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastFile
        {
            get { return (string)this[nameof(this.LastFile)]; }
            set { this[nameof(this.LastFile)] = value; }
        }

        /// <summary>
        /// The default is an empty serialized string array, so FolderHistory starts as an empty
        /// collection rather than null.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection FolderHistory
        {
            get { return (StringCollection)this[nameof(this.FolderHistory)]; }
            set { this[nameof(this.FolderHistory)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public int MainWindowHelpId
        {
            get { return (int)this[nameof(this.MainWindowHelpId)]; }
            set { this[nameof(this.MainWindowHelpId)] = value; }
        }
    }
}
