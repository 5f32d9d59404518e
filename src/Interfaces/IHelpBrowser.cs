/*
 * Shows a help topic by its number, passing along a message box service.
 */
namespace MD_CD_PST_Rename.Interfaces
{
    public interface IHelpBrowser
    {
        void Show(int topicId, IMessageBoxService messageBoxService);
    }
}
