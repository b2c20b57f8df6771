using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Shown when a newer version is already installed. The caller has set the Next caption to the
    /// remove text, so Next goes on to removal as on UninstallWelcomeControl.
    /// </summary>
    public partial class CannotInstallControl : UserControl, IInstallerPane
    {
        public CannotInstallControl()
        {
            InitializeComponent();
        }

        public void Awake()
        {
            var viewModel = MainViewModel.Instance();

            viewModel.BackVisible = false;
            viewModel.NextVisible = true;
            viewModel.NextEnabled = true;

            // Set font size for Title
            Title.Text = LocalizationProvider.Get("WelcomeDlgTitle");
            Title.FontSize = 18;
            Text.Text = LocalizationProvider.Get("NewerVersionInstalled");
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        public IInstallerPane Next()
        {
            return new UninstallProgressControl();
        }

        public IInstallerPane Prev()
        {
            // Back is hidden, so there is no previous page.
            return null;
        }
    }
}
