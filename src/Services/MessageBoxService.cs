/*
 * Shows WPF message boxes through IMessageBoxService. The shorter Show overloads, ShowError,
 * ShowWarning, AskUserAbort and AskRevertFileUpdateErrors all pass their call on to the
 * four-argument Show, so the IsSilentPosting check there covers every call. While IsSilentPosting
 * is set, no box appears and every question is answered with MessageBoxResult.None.
 */
using System.Windows;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Resources.Strings;

namespace MD_CD_PST_Rename.Services
{
    /// <summary>
    /// Shows WPF message boxes; while IsSilentPosting is set nothing is shown and the default
    /// answer is taken.
    /// </summary>
    public class MessageBoxService : IMessageBoxService
    {
        public bool IsSilentPosting { get; set; }

        public void Show(string messageBoxText, string caption)
        {
            this.Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return this.Show(messageBoxText, caption, button, MessageBoxImage.None);
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return this.IsSilentPosting
                ? MessageBoxResult.None
                : MessageBox.Show(messageBoxText, caption, button, icon);
        }

        public void ShowError(string messageBoxText)
        {
            this.Show(messageBoxText, Strings.ErrError, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowWarning(string messageBoxText)
        {
            this.Show(messageBoxText, Strings.ErrWarning, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public bool AskUserAbort(string msg)
        {
            // Only an explicit Yes returns true, so No, a closed box or the None of silent posting
            // all count as "do not abort" or "do not revert".
            return this.Show(msg, Strings.ErrWarning, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public bool AskRevertFileUpdateErrors()
        {
            return this.AskUserAbort(Strings.MsgRevertFileUpdateErrors);
        }
    }
}
