/*
 * Shows the licence text with a checkbox that controls the Next button through the shared
 * MainViewModel. Awake sets the buttons from the stored acceptance, loads the embedded RTF licence
 * into the document and restores the checkbox. Clicking the checkbox updates both the stored flag
 * and NextEnabled. Next leads to PPControl and Back to WelcomeControl.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// The licence agreement. Next is enabled only while the licence is accepted.
    /// </summary>
    public partial class EULAControl : UserControl, IInstallerPane
    {
        /// <summary>
        /// Static, so the choice survives the new EULAControl instance created each time the user
        /// goes Back and then Next again.
        /// </summary>
        static private Boolean EULAAccepted = false;

        public EULAControl()
        {
            InitializeComponent();
            EULAAcceptance.Click += EULAAcceptance_Click;
        }

        private void EULAAcceptance_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and a null value counts as not accepted.
            EULAAccepted = EULAAcceptance.IsChecked ?? false;
            MainViewModel.Instance().NextEnabled = EULAAccepted;
        }

        public void Awake()
        {
            var viewModel = MainViewModel.Instance();

            viewModel.BackVisible = true;
            viewModel.BackEnabled = true;
            viewModel.NextVisible = true;
            viewModel.NextEnabled = EULAAccepted;

            Title.Text = LocalizationProvider.Get("LicenseAgreementDlgTitle");

            var textRange = new TextRange(EULAContent.ContentStart, EULAContent.ContentEnd);
            // Load replaces everything in the range, so calling Awake again shows the licence once
            // rather than appending it.
            textRange.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream("Sony.InstallerBootstrapper.EmbeddedAssets.License.rtf"), DataFormats.Rtf);

            EULACheckboxText.Text = LocalizationProvider.Get("LicenseAgreementDlgLicenseAcceptedCheckBox");
            // Setting IsChecked in code does not raise Click, so the stored flag is only read here
            // and never rewritten.
            EULAAcceptance.IsChecked = EULAAccepted;
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        public IInstallerPane Next()
        {
            return new PPControl();
        }

        public IInstallerPane Prev()
        {
            return new WelcomeControl();
        }
    }
}
