/*
 * Opens a numbered help page from the Help folder beside the assembly. When that page is absent,
 * it reports the missing path through the message box service it is given.
 */
using System.Diagnostics;
using System.IO;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Resources.Strings;

namespace MD_CD_PST_Rename.Services
{
    public class HelpBrowser : IHelpBrowser
    {
        /// <summary>
        /// Opens Help/&lt;topicId&gt;.htm beside the assembly in the system's browser.
        /// </summary>
        public void Show(int topicId, IMessageBoxService messageBoxService)
        {
            // For topicId 1000 this gives <assembly folder>\Help\1000.htm.
            string page = Path.Combine(Path.GetDirectoryName(typeof(HelpBrowser).Assembly.Location) ?? string.Empty, "Help", $"{topicId}.htm");
            if (File.Exists(page))
            {
                // Hands the file to the shell, which opens it with the program associated with
                // .htm.
                Process.Start(page);
            }
            else
            {
                messageBoxService.ShowError(string.Format(Strings.ErrHelpNotFound, page));
            }
        }
    }
}
