namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    /// <summary>
    /// Interaction logic for LoginManagerDialog.xaml.
    /// </summary>
    public partial class LoginManagerDialog
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginManagerDialog"/> class.
        /// </summary>
        public LoginManagerDialog()
        {
            InitializeComponent();
            // The handler runs on every DataContext change, so each new view model that requests
            // closing gets its own subscription.
            DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(LoginManagerDialog_DataContextChanged);
        }

        private void LoginManagerDialog_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Any other view model leaves the window open until it is closed by the user.
            if (this.DataContext is Seldelio.Common.Interfaces.IRequestCloseViewModel)
            {
                ((Seldelio.Common.Interfaces.IRequestCloseViewModel)this.DataContext).RequestClose += new System.Windows.RoutedEventHandler(LoginManagerDialog_RequestClose);
            }
        }

        void LoginManagerDialog_RequestClose(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
    }
}
