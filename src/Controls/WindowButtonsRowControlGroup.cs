/*
 * Declares a row of dialog buttons (OK, Cancel, Apply, Help) as dependency properties, so a window
 * can bind each button's command and flags. OK and Apply have visible and enabled flags, while
 * Cancel and Help have only a visible flag. The static constructor registers every property before
 * any instance exists. Each bool flag defaults to true and each command defaults to null. It then
 * points the default style key at this type, so the control's look comes from a style keyed by the
 * type. The CLR properties only forward to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MD_CD_PST_Rename.Controls
{
    public class WindowButtonsRowControlGroup : UserControl
    {
        /// <summary>
        /// Each of these fields is assigned in the static constructor, which runs before any
        /// instance or static member of the type is used.
        /// </summary>
        public static readonly DependencyProperty ApplyVisibleProperty;

        public static readonly DependencyProperty ApplyEnabledProperty;

        public static readonly DependencyProperty ApplyCommandProperty;

        public static readonly DependencyProperty CancelVisibleProperty;

        public static readonly DependencyProperty CancelCommandProperty;

        public static readonly DependencyProperty HelpCommandProperty;

        public static readonly DependencyProperty HelpVisibleProperty;

        public static readonly DependencyProperty OkCommandProperty;

        public static readonly DependencyProperty OkEnabledProperty;

        public static readonly DependencyProperty OkVisibleProperty;

        public bool ApplyVisible
        {
            // Unboxes the stored value; an unset flag reads as true because that is the registered
            // default.
            get => (bool)GetValue(ApplyVisibleProperty);
            set => SetValue(ApplyVisibleProperty, value);
        }

        public bool ApplyEnabled
        {
            get => (bool)GetValue(ApplyEnabledProperty);
            set => SetValue(ApplyEnabledProperty, value);
        }

        public ICommand ApplyCommand
        {
            // Reads null until a command is bound or set, because the registration gives no
            // default value.
            get => (ICommand)GetValue(ApplyCommandProperty);
            set => SetValue(ApplyCommandProperty, value);
        }

        public bool CancelVisible
        {
            get => (bool)GetValue(CancelVisibleProperty);
            set => SetValue(CancelVisibleProperty, value);
        }

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        public ICommand HelpCommand
        {
            get => (ICommand)GetValue(HelpCommandProperty);
            set => SetValue(HelpCommandProperty, value);
        }

        public bool HelpVisible
        {
            get => (bool)GetValue(HelpVisibleProperty);
            set => SetValue(HelpVisibleProperty, value);
        }

        public ICommand OkCommand
        {
            get => (ICommand)GetValue(OkCommandProperty);
            set => SetValue(OkCommandProperty, value);
        }

        public bool OkEnabled
        {
            get => (bool)GetValue(OkEnabledProperty);
            set => SetValue(OkEnabledProperty, value);
        }

        public bool OkVisible
        {
            get => (bool)GetValue(OkVisibleProperty);
            set => SetValue(OkVisibleProperty, value);
        }

        /// <summary>
        /// The order of registrations does not matter, but each one must finish before an instance
        /// is built. XAML and bindings find the property by its registered name.
        /// </summary>
        static WindowButtonsRowControlGroup()
        {
            // The registered name must match the CLR property name exactly. Otherwise XAML setters
            // and bindings for that name would not reach this dependency property.
            WindowButtonsRowControlGroup.ApplyVisibleProperty = DependencyProperty.Register("ApplyVisible",
                typeof(bool), typeof(WindowButtonsRowControlGroup), new PropertyMetadata(true));
            WindowButtonsRowControlGroup.ApplyEnabledProperty = DependencyProperty.Register("ApplyEnabled",
                typeof(bool), typeof(WindowButtonsRowControlGroup), new PropertyMetadata(true));
            WindowButtonsRowControlGroup.ApplyCommandProperty = DependencyProperty.Register("ApplyCommand",
                typeof(ICommand), typeof(WindowButtonsRowControlGroup), new PropertyMetadata((PropertyChangedCallback)null));
            WindowButtonsRowControlGroup.CancelVisibleProperty = DependencyProperty.Register("CancelVisible",
                typeof(bool), typeof(WindowButtonsRowControlGroup), new PropertyMetadata(true));
            WindowButtonsRowControlGroup.CancelCommandProperty = DependencyProperty.Register("CancelCommand",
                typeof(ICommand), typeof(WindowButtonsRowControlGroup), new PropertyMetadata((PropertyChangedCallback)null));
            WindowButtonsRowControlGroup.HelpCommandProperty = DependencyProperty.Register("HelpCommand",
                typeof(ICommand), typeof(WindowButtonsRowControlGroup), new PropertyMetadata((PropertyChangedCallback)null));
            WindowButtonsRowControlGroup.HelpVisibleProperty = DependencyProperty.Register("HelpVisible",
                typeof(bool), typeof(WindowButtonsRowControlGroup), new PropertyMetadata(true));
            WindowButtonsRowControlGroup.OkCommandProperty = DependencyProperty.Register("OkCommand",
                typeof(ICommand), typeof(WindowButtonsRowControlGroup), new PropertyMetadata((PropertyChangedCallback)null));
            WindowButtonsRowControlGroup.OkEnabledProperty = DependencyProperty.Register("OkEnabled",
                typeof(bool), typeof(WindowButtonsRowControlGroup), new PropertyMetadata(true));
            WindowButtonsRowControlGroup.OkVisibleProperty = DependencyProperty.Register("OkVisible", typeof(bool),
                typeof(WindowButtonsRowControlGroup), new PropertyMetadata(true));
            // This makes WPF look up a style keyed by this type instead of the one for
            // UserControl. Without it, the control would keep the inherited look.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowButtonsRowControlGroup),
                new FrameworkPropertyMetadata(typeof(WindowButtonsRowControlGroup)));
        }
    }
}
