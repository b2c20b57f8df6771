using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// The last page after install, after uninstall and after a cancelled elevation. Only Exit is
    /// left, with the finish caption, so the user closes the window.
    /// </summary>
    public partial class InstallDoneControl : UserControl, IInstallerPane
    {
        public InstallDoneControl()
        {
            InitializeComponent();
        }

        public void Awake()
        {
            var viewModel = MainViewModel.Instance();

            viewModel.BackVisible = false;
            viewModel.NextVisible = false;
            viewModel.ExitEnabled = true;
            viewModel.ExitText = LocalizationProvider.Get("WixUIFinish");

            // Set font size for Title
            Title.Text = LocalizationProvider.Get("ExitDialogTitle");
            Title.FontSize = 18;
            Text.Text = LocalizationProvider.Get("ExitDialogDescription");
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        public IInstallerPane Next()
        {
            // Next is hidden: the wizard ends here.
            return null;
        }

        public IInstallerPane Prev()
        {
            return null;
        }
    }
}
