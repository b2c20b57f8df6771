/*
 * Opening page of the uninstall flow: it shows the remove prompt, labels Next as the remove action
 * and leads to the uninstall progress page. Its members are implemented explicitly, so they are
 * callable only through IInstallerPane.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Sony.InstallerBootstrapper
{
    public partial class UninstallWelcomeControl : UserControl, IInstallerPane
    {
        public UninstallWelcomeControl()
        {
            InitializeComponent();
        }

        UserControl IInstallerPane.AsUserControl()
        {
            return this;
        }

        void IInstallerPane.Awake()
        {
            MainViewModel viewModel = MainViewModel.Instance();

            viewModel.BackVisible = false;
            viewModel.NextVisible = true;
            viewModel.NextEnabled = true;
            // The localized remove label replaces the usual Next caption.
            MainViewModel.Instance().NextText = LocalizationProvider.Get("VerifyReadyDlgRemove");

            // Set font size for Title
            Title.Text = LocalizationProvider.Get("WelcomeDlgTitle");
            Title.FontSize = 18;


            this.Text.Text = LocalizationProvider.Get("VerifyReadyDlgRemoveTitle");
        }

        IInstallerPane IInstallerPane.Next()
        {
            return new UninstallProgressControl();
        }

        /// <summary>
        /// Back is hidden in Awake, so there is no previous pane; calling this throws.
        /// </summary>
        IInstallerPane IInstallerPane.Prev()
        {
            throw new NullReferenceException("Prev() should not be called by this pane");
        }
    }
}
