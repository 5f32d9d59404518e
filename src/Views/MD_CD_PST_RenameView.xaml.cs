/*
 * Gives any ICloseable view model set as this window's data context a Close action that closes the
 * main rename window.
 */
using System.Windows;
using MD_CD_PST_Rename.Interfaces;

namespace MD_CD_PST_Rename.Views
{
    public partial class MD_CD_PST_RenameView : Window
    {
        public MD_CD_PST_RenameView()
        {
            this.InitializeComponent();
            this.DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is ICloseable closeable)
                {
                    closeable.Close = this.Close;
                }
            };
        }
    }
}
