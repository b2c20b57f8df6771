/*
 * Shows uninstall progress and moves the wizard on by itself once the uninstall completes. Awake
 * locks the navigation and exit buttons and starts the uninstall through the shared view model.
 * Progress notifications from the view model and the bar's own value changes both run the same
 * completion check. Once the bar reaches its maximum, that check detaches from the view model,
 * enables Next and triggers it, which leads to InstallDoneControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.ComponentModel;

namespace Sony.InstallerBootstrapper
{
    public partial class UninstallProgressControl : UserControl, IInstallerPane
    {
        public UninstallProgressControl()
        {
            InitializeComponent();
            this.UninstallProgressBar.ValueChanged += UninstallProgressBar_ValueChanged;

            this.CurrentTask.Text = LocalizationProvider.Get("ProgressDlgTextRemoving");
            // The view model is shared for the whole run, so this subscription stays until the
            // completion check removes it.
            MainViewModel.Instance().PropertyChanged += UninstallProgressControl_PropertyChanged;
        }

        private void UninstallProgressControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Progress"))
            {
                // The event arguments are placeholders; the handler only inspects the bar's
                // current Value and Maximum.
                UninstallProgressBar_ValueChanged(sender, new RoutedPropertyChangedEventArgs<double>(MainViewModel.Instance().Progress, MainViewModel.Instance().Progress));
            }
        }

        private void UninstallProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Move to next pane when progress bar reaches maximum, once, while this pane is shown
            if (this.UninstallProgressBar.Value >= this.UninstallProgressBar.Maximum && MainViewModel.Instance().CurrentView == this)
            {
                var viewModel = MainViewModel.Instance();
                // Detaching stops later Progress notifications from running this check, and
                // NextExecute again, after the wizard has moved on.
                viewModel.PropertyChanged -= UninstallProgressControl_PropertyChanged;
                viewModel.NextVisible = true;
                viewModel.NextEnabled = true;

                this.CurrentTask.Text = LocalizationProvider.Get("ProgressDlgProgressBar");

                viewModel.NextExecute();
            }
        }

        public void Awake()
        {
            var viewModel = MainViewModel.Instance();
            viewModel.BackVisible = false;
            viewModel.NextVisible = true;
            // Next stays disabled until completion enables it, so the user cannot leave
            // mid-uninstall.
            viewModel.NextEnabled = false;
            viewModel.ExitEnabled = false;

            MainViewModel.Instance().NextText = LocalizationProvider.Get("WixUINext");

            // Set font size for Title
            Title.Text = LocalizationProvider.Get("ProgressDlgTextRemoving");
            Title.FontSize = 18;

            MainViewModel.Instance().BeginUninstallation();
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
            // No previous pane; Back is hidden in Awake.
            return null;
        }
    }
}
