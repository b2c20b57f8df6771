using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.ComponentModel;


namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Behavior for InstallProgressControl.xaml
    /// </summary>
    public partial class InstallProgressControl : UserControl, IInstallerPane
    {
        /// <summary>
        /// Holds the mixpanel parameter
        /// </summary>
        private string mixpanelStr;

        /// <summary>
        /// Takes the string handed to BeginInstallation when Awake runs. It follows the view
        /// model's Progress until it moves on to the next pane.
        /// </summary>
        public InstallProgressControl(string mixpanelStr)
        {
            InitializeComponent();
            this.mixpanelStr = mixpanelStr;
            InstallProgressBar.ValueChanged += InstallProgressBar_ValueChanged;
            CurrentTask.Text = LocalizationProvider.Get("ProgressDlgTitleInstalling");
            MainViewModel.Instance().PropertyChanged += InstallProgressControl_PropertyChanged;
        }

        void InstallProgressControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Progress"))
            {
                // Reruns the bar handler with the view model's Progress as both old and new value.
                // The handler reads InstallProgressBar.Value, not the event args, so the bar must
                // already reflect Progress.
                InstallProgressBar_ValueChanged(sender, new RoutedPropertyChangedEventArgs<double>(MainViewModel.Instance().Progress, MainViewModel.Instance().Progress));
            }
        }

        void InstallProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            MainViewModel.Bootstrapper.Engine.Log(LogLevel.Standard, String.Format("Progress is at {0}/{1}", InstallProgressBar.Value, InstallProgressBar.Maximum));
            // Value can reach Maximum (100) more than once, from the bar's own event and from the
            // view model relay, so the step below runs only while this pane is shown.
            if (InstallProgressBar.Value >= InstallProgressBar.Maximum && MainViewModel.Instance().CurrentView == this)
            {
                MainViewModel.Instance().PropertyChanged -= InstallProgressControl_PropertyChanged;
                MainViewModel.Instance().NextVisible = true;
                MainViewModel.Instance().NextEnabled = true;
                CurrentTask.Text = LocalizationProvider.Get("ProgressDlgProgressBar");
                // Next must be visible and enabled before NextExecute, which then moves to
                // InstallDoneControl through Next.
                MainViewModel.Instance().NextExecute();
            }
        }

        /// <summary>
        /// This is now for triggering the apply.
        /// </summary>
        public void Awake()
        {
            var mainViewModel = MainViewModel.Instance();
            mainViewModel.BackVisible = false;
            mainViewModel.NextVisible = true;
            // Next stays shown but disabled until the bar is full; Exit is disabled while
            // applying.
            mainViewModel.NextEnabled = false;
            mainViewModel.ExitEnabled = false;
            Title.Text = LocalizationProvider.Get("ProgressDlgTextInstalling");
            // Starts the apply, so showing this pane begins the install.
            MainViewModel.Instance().BeginInstallation(this.mixpanelStr);
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        public IInstallerPane Next()
        {
            return new InstallDoneControl();
        }

        public IInstallerPane Prev()
        {
            // Null means there is no previous pane, matching the hidden Back button.
            return null;
        }
    }
}
