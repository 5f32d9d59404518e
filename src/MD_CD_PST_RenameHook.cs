using System.Windows;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Services;
using MD_CD_PST_Rename.ViewModels;
using MD_CD_PST_Rename.Views;
using Unity;

namespace MD_CD_PST_Rename
{
    /// <summary>
    /// The start class the CAD host calls.
    /// </summary>
    public class MD_CD_PST_RenameHook
    {
        /// <summary>
        /// Shows the rename dialog as the application's main window.
        /// </summary>
        public void Run()
        {
            if (Application.Current == null)
            {
                new Application();
            }

            IUnityContainer container = CreateContainer();
            container.RegisterSingleton<IMessageBoxService, MessageBoxService>();
            MD_CD_PST_RenameView view = container.Resolve<MD_CD_PST_RenameView>();
            Application.Current.MainWindow = view;
            view.DataContext = container.Resolve<MD_CD_PST_RenameViewModel>();
            view.ShowDialog();
        }

        /// <summary>
        /// Registers each service; one log serves every window. Run adds the WPF message box,
        /// also as a single instance.
        /// </summary>
        public static IUnityContainer CreateContainer()
        {
            IUnityContainer container = new UnityContainer();
            container.RegisterSingleton<ILogReadWriteService, LogReadWriteService>();
            container.RegisterType<IFileValidationService, FileValidationService>();
            container.RegisterType<IFolderBrowserService, FolderBrowserService>();
            container.RegisterType<IHelpBrowser, HelpBrowser>();
            container.RegisterType<IZippingService, ZippingService>();
            container.RegisterType<IPostTextFixUpService, PostTextFixUpService>();
            container.RegisterType<IFileUpdaterService, FileUpdaterService>();
            return container;
        }
    }
}
