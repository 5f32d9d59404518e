/*
 * Puts WPF message boxes behind an interface, adding error, warning, abort and revert prompts plus
 * an IsSilentPosting flag. The overloads taking buttons return the user's MessageBoxResult.
 */
using System.Windows;

namespace MD_CD_PST_Rename.Interfaces
{
    public interface IMessageBoxService
    {
        bool IsSilentPosting { get; set; }

        void Show(string messageBoxText, string caption);

        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button);

        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);

        void ShowError(string messageBoxText);

        void ShowWarning(string messageBoxText);

        bool AskUserAbort(string msg);

        bool AskRevertFileUpdateErrors();
    }
}
