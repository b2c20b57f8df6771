/*
 * First page of the install flow: it shows the welcome text and a desktop-shortcut option, then
 * leads to the EULA page. Next writes the shortcut choice into the engine's numeric variables
 * before building that page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Sony.InstallerBootstrapper
{
    public partial class WelcomeControl : UserControl, IInstallerPane
    {
        public WelcomeControl()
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
            Text.Text = LocalizationProvider.Get("WelcomeDlgDescription");

            CreateShortcutTextBlock.Text = LocalizationProvider.Get("CreateShortcut");
        }

        public IInstallerPane Next()
        {
            // Set desktop shortcut installation
            if (CreateShortcut.IsChecked.Value == true)
            {
                MainViewModel.Bootstrapper.Engine.NumericVariables["SF_INSTALL_DESKTOP_SHORTCUTS"] = 1;
            }
            else
            {
                MainViewModel.Bootstrapper.Engine.NumericVariables["SF_INSTALL_DESKTOP_SHORTCUTS"] = 0;
            }
            

            return new EULAControl();
        }

        public IInstallerPane Prev()
        {
            // No previous pane; Back is hidden in Awake.
            return null;
        }

        public UserControl AsUserControl()
        {
            return this;
        }
    }
}
