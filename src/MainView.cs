using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Sony.InstallerBootstrapper;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using GalaSoft.MvvmLight;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// The MainView is the main container which resides on top of the
    /// custom bootstrapper.  All other user controls are dispayed within
    /// this container according to their logic when the next or previous
    /// button is pressed.  Those controls will direct this editmethod.
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            this.InitializeComponent();

            // Button captions are set once here, so later changes to NextText in the view model do
            // not reach this button.
            this.Window.Title = LocalizationProvider.Get("AdvancedWelcomeEulaDlg_Title");
            this.NextButton.Content = MainViewModel.Instance().NextText;
            this.BackButton.Content = LocalizationProvider.Get("WixUIBack");
            MainViewModel.Instance().ExitText = LocalizationProvider.Get("WixUICancel");
        }

        public void OnCloseHandler(object sender, CancelEventArgs e)
        {
            MainViewModel.Bootstrapper.Engine.Log(LogLevel.Standard, "Got window close event!");
            // Closing is refused on either progress pane so the window cannot close mid-apply;
            // other panes close normally.
            if (MainViewModel.Instance().CurrentView is InstallProgressControl || MainViewModel.Instance().CurrentView is UninstallProgressControl)
            {
                MainViewModel.Bootstrapper.Engine.Log(LogLevel.Standard, "Cancelling window closure based on current control.");
                e.Cancel = true;
            }
        }
    }
}
