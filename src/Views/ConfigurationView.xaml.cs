/*
 * Gives any ICloseable view model set as this window's data context a Close action that closes the
 * configuration window.
 */
using System.Windows;
using MD_CD_PST_Rename.Interfaces;

namespace MD_CD_PST_Rename.Views
{
    public partial class ConfigurationView : Window
    {
        public ConfigurationView()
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
