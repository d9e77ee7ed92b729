namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    using System.Runtime.InteropServices;
    using Seldelio.AP.Inverter.AC30Common.plugin;
    using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;

    /// <summary>
    /// Interaction logic for LoginManagerPdqCW.xaml.
    /// </summary>
    public partial class LoginManagerPdqCW
    {
        /// <summary>
        /// Win32 values: GWL_STYLE selects the window style word and WS_SYSMENU is the system-menu
        /// bit whose removal hides the title-bar close button.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(System.IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        static extern int SetWindowLong(System.IntPtr hWnd, int nIndex, int dwNewLong);
        Seldelio.Common.Interfaces.IRequestCloseViewModel vm = null;

        public bool LoginCancel = false;

        public LoginManagerPdqCW()
        {
            InitializeComponent();
            Loaded += new System.Windows.RoutedEventHandler(LoginManagerPdqCW_Loaded);
        }

        private void LoginManagerPdqCW_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            System.IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // The handle only exists once the window is loaded, so the style is changed here and
            // not in the constructor.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            // Loaded can fire more than once, and this check keeps the view model from being
            // subscribed twice.
            if (vm == null)
            {
                vm = this.DataContext as Seldelio.Common.Interfaces.IRequestCloseViewModel;
                if (vm != null)
                {
                    vm.RequestClose += LoginManagerPdqCW_RequestClose;
                }
            }
        }

        private void LoginManagerPdqCW_RequestClose(object sender, System.Windows.RoutedEventArgs e)
        {
            // A close requested by the view model counts as a confirmed result, unlike the
            // buttons, which close without setting DialogResult.
            DialogResult = true;
            CloseWindow();
        }

        /// <summary>
        /// Handles the continue button click.
        /// </summary>
        /// <param name="sender">Sender is the button send to method (so that we know which button called the method).</param>
        /// <param name="e">Routed Event Args.</param>
        private void LoginContinue_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// Handles the cancel button click.
        /// </summary>
        /// <param name="sender">Sender is the button send to method (so that we know which button called the method).</param>
        /// <param name="e">Routed Event Args.</param>
        private void LoginCancel_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Callers read LoginCancel after the window closes to tell the cancel buttons apart
            // from continue.
            LoginCancel = true;
            CloseWindow();
        }

        private void CloseWindow()
        {
            if (vm != null)
            {
                if (vm != null)
                {
                    vm.RequestClose -= LoginManagerPdqCW_RequestClose;
                }
            }
            // Clearing the field means a later Loaded subscribes whatever view model is the
            // DataContext then.
            vm = null;
            Close();
        }
    }
}
