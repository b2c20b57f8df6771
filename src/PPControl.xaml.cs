/*
 * Drives the privacy-policy consent page of the install wizard. The nested PPRegionManager maps
 * the user's region code to a region category using an embedded CSV scheme. That category decides
 * which checkboxes show, their defaults, the policy document and the Next button label. Consent
 * state lives in static fields, so it survives when the wizard creates a fresh instance of this
 * page. Clicks update the shared view model's NextEnabled, and Next hands the MixpanelAcceptance
 * choice to the install progress page as "1" or "0".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Runtime.ConstrainedExecution;
using Microsoft.VisualBasic.FileIO;
using Sony.InstallerBootstrapper;

namespace Sony.InstallerBootstrapper
{
    public partial class PPControl : UserControl, IInstallerPane
    {
        /// <summary>
        /// Static lookup rules keyed by region category; the only cached data is the parsed scheme.
        /// </summary>
        private class PPRegionManager
        {
            public enum RegionCategory
            {
                JP,
                US,
                USOTHER,
                EU,
                AP,
                CN,
            }

            /// <summary>
            /// Category returned by GetCategory for region codes absent from the scheme.
            /// </summary>
            public static readonly RegionCategory DefaultRegionCategory = RegionCategory.AP;

            private static Dictionary<string, RegionCategory> scheme = null;
            /// <summary>
            /// Parsed once on first access and cached in the static field; later reads return the
            /// same dictionary.
            /// </summary>
            protected static Dictionary<string, RegionCategory> Scheme
            {
                get
                {
                    if (scheme == null)
                    {
                        MainViewModel.Bootstrapper.Engine.Log(LogLevel.Verbose, "Populating Schemes");

                        var bytes = new MemoryStream();
                        // GetManifestResourceStream returns null when the named resource is not
                        // embedded, so the CSV must be compiled into the assembly under exactly
                        // this name.
                        using (var resource = Assembly.GetExecutingAssembly()
                                .GetManifestResourceStream("Sony.InstallerBootstrapper.EmbeddedAssets.scheme.csv"))
                        {
                            resource.CopyTo(bytes);
                        }
                        // CopyTo leaves the position at the end; rewinding is needed or the parser
                        // would see no data.
                        bytes.Seek(0, SeekOrigin.Begin);

                        scheme = new Dictionary<string, RegionCategory>();

                        using (TextFieldParser parser = new TextFieldParser(bytes))
                        {
                            parser.TextFieldType = FieldType.Delimited;
                            parser.SetDelimiters(",");

                            while (!parser.EndOfData)
                            {
                                //Process row
                                string[] row = parser.ReadFields();

                                // Each row must be exactly a region code followed by a category
                                // name; e.g. a line with three fields is logged and dropped.
                                if (row.Length != 2)
                                {
                                    MainViewModel.Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format("Error parsing CSV scheme: Expected two fields in row \"{0}\". Row will be ignored.", row));
                                    continue;
                                }
                                // Both fields are upper-cased, so row "ab,eu" is stored as key
                                // "AB" with category EU, and lookups become case-insensitive.
                                string key = row[0].ToUpper();
                                string value = row[1].ToUpper();

                                MainViewModel.Bootstrapper.Engine.Log(LogLevel.Verbose, "Processing '" + key + "'/'" + value + "'");

                                // Duplicates are only reported; the assignments below overwrite,
                                // so the last row for a key wins.
                                if (scheme.ContainsKey(key))
                                {
                                    MainViewModel.Bootstrapper.Engine.Log(LogLevel.Verbose, "Warning: Duplicate key \"" + key + "\" in scheme. The newer value will overwrite the older one.");
                                }

                                switch (value)
                                {
                                    case "JP":
                                        scheme[key] = RegionCategory.JP;
                                        break;

                                    case "US":
                                        scheme[key] = RegionCategory.US;
                                        break;

                                    case "USOTHER":
                                        scheme[key] = RegionCategory.USOTHER;
                                        break;

                                    case "EU":
                                        scheme[key] = RegionCategory.EU;
                                        break;

                                    case "CN":
                                        scheme[key] = RegionCategory.CN;
                                        break;

                                    case "AP":
                                        scheme[key] = RegionCategory.AP;
                                        break;

                                    // Any unrecognised category name maps to AP rather than
                                    // failing the whole load.
                                    default:
                                        MainViewModel.Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format("Unknown region category \"{0}\". Defaulting to \"{1}\".", row[1], RegionCategory.AP));
                                        scheme[key] = RegionCategory.AP;
                                        break;
                                }
                            }
                        }
                    }
                    return scheme;
                }
            }

            /// <summary>
            /// Upper-cases the code to match the stored keys; a code with no row falls back to
            /// DefaultRegionCategory, e.g. an unlisted "zz" yields AP. A null code throws on
            /// ToUpper.
            /// </summary>
            public static RegionCategory GetCategory(string regionCode)
            {
                if (Scheme.ContainsKey(regionCode.ToUpper()))
                {
                    return Scheme[regionCode.ToUpper()];
                }
                MainViewModel.Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format("No PP scheme associated with region \"{0}\". Defaulting to \"{1}\".", regionCode.ToUpper(), DefaultRegionCategory));

                return DefaultRegionCategory;
            }

            /// <summary>
            /// Whether the privacy-policy checkbox is visible: hidden for EU and CN, shown for
            /// every other category including AP.
            /// </summary>
            public static bool DisplayConsentCheckbox(RegionCategory rc)
            {
                switch (rc)
                {
                    case RegionCategory.EU:
                        return false;
                    case RegionCategory.US:
                        return true;
                    case RegionCategory.USOTHER:
                        return true;
                    case RegionCategory.CN:
                        return false;
                    case RegionCategory.JP:
                        return true;
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Initial privacy-policy check state; every category, AP included through the default
            /// label, starts unchecked.
            /// </summary>
            public static bool DefaultPrivacyPolicyCheckbox(RegionCategory rc)
            {
                switch (rc)
                {
                    default:
                    case RegionCategory.EU:
                        return false;
                    case RegionCategory.US:
                        return false;
                    case RegionCategory.USOTHER:
                        return false;
                    case RegionCategory.CN:
                        return false;
                    case RegionCategory.JP:
                        return false;
                }
            }

            /// <summary>
            /// Whether the MixpanelAcceptance checkbox is visible: hidden for CN and JP only, while
            /// AP falls to the default and shows it.
            /// </summary>
            public static bool DisplayMixpanelCheckbox(RegionCategory rc)
            {
                switch (rc)
                {
                    default:
                    case RegionCategory.EU:
                        return true;
                    case RegionCategory.US:
                        return true;
                    case RegionCategory.USOTHER:
                        return true;
                    case RegionCategory.CN:
                        return false;
                    case RegionCategory.JP:
                        return false;
                }
            }

            /// <summary>
            /// Suggested starting state of the MixpanelAcceptance checkbox; only JP returns true.
            /// </summary>
            public static bool DefaultMixpanelCheckboxState(RegionCategory rc)
            {
                switch (rc)
                {
                    default:
                    case RegionCategory.AP:
                    case RegionCategory.CN:
                        return false;
                    case RegionCategory.EU:
                        return false;

                    case RegionCategory.USOTHER:
                    case RegionCategory.US:
                        return false;
                    case RegionCategory.JP:
                        return true;
                }
            }

            /// <summary>
            /// EU gets the plain Next label and every other category, AP included, the agree label,
            /// each looked up by localization key.
            /// </summary>
            public static string NextButtonText(string regionCode)
            {
                var category = GetCategory(regionCode);

                if (category == RegionCategory.EU)
                {
                    return LocalizationProvider.Get("WixUINext");
                }

                return LocalizationProvider.Get("Agree");
            }

        }

        /// <summary>
        /// Static so the choices outlive any one instance of this page, since panes are constructed
        /// anew on each move, as Next and Prev below do.
        /// </summary>
        static private Boolean PPAccepted = false;
        static private Boolean MixpanelAccepted = false;
        /// <summary>
        /// When true, Next requires both checkboxes; otherwise only the privacy-policy checkbox
        /// gates it.
        /// </summary>
        static private Boolean RequireMixpanelAccepted = false;
        static private Boolean defaultPrivacyCheck = false;

        public PPControl()
        {
            InitializeComponent();
            PPAcceptance.Click += PPAcceptance_Click;
            MixpanelAcceptance.Click += MixpanelAcceptance_Click;
        }

        private void PPAcceptance_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) check state counts as not accepted.
            PPAccepted = PPAcceptance.IsChecked ?? false;
     

            if (RequireMixpanelAccepted)
            {
                MainViewModel.Instance().NextEnabled = PPAccepted && MixpanelAccepted;
            }
            else {
                MainViewModel.Instance().NextEnabled = PPAccepted;
            }
            
        }

        private void MixpanelAcceptance_Click(object sender, RoutedEventArgs e)
        {
            MixpanelAccepted = MixpanelAcceptance.IsChecked ?? false;
            // Unless both consents are required, this click only records the choice that Next
            // later passes on.
            if (RequireMixpanelAccepted)
            {
                MainViewModel.Instance().NextEnabled = PPAccepted && MixpanelAccepted;
            }
            

        }

        public void Awake()
        {
            var mvm = MainViewModel.Instance();

            //Determine RegionCategory
            var regionCode = LocalizationProvider.RegionCode;
            PPRegionManager.RegionCategory regionCategory = PPRegionManager.GetCategory(regionCode);

            defaultPrivacyCheck = PPRegionManager.DefaultPrivacyPolicyCheckbox(regionCategory);
            // A default check is applied only when the view model has not recorded one and the
            // user has not accepted, so a returning user's choice is kept.
            if (mvm.DefaultCheckState != true)   
            {
                if (PPAccepted == false)
                {
                    if (defaultPrivacyCheck)
                    {
                        mvm.DefaultCheckState = true;
                        PPAccepted = true;
                    }                    
                }
            }
             
            // Copies the remembered choices onto this instance's checkboxes.
            PPAcceptance.IsChecked = PPAccepted;
            MixpanelAcceptance.IsChecked = MixpanelAccepted;

            mvm.BackVisible = true;
            mvm.BackEnabled = true;
            mvm.NextVisible = true;
            if (RequireMixpanelAccepted){
                mvm.NextEnabled = PPAccepted && MixpanelAccepted;
                mvm.MixpanelAcceptance = MixpanelAccepted;
            }
            else
            {
                mvm.NextEnabled = PPAccepted;
                mvm.MixpanelAcceptance = MixpanelAccepted;
            }
            

            Title.Text = LocalizationProvider.Get("WelcomeEulaDlgTitle");

            // Spans the whole rich text box, so each Load replaces its entire content.
            var textRange = new TextRange(PPContent.ContentStart, PPContent.ContentEnd);
            textRange.Load(LocalizationProvider.GetPP(), DataFormats.Rtf);

            PPCheckboxText.Text = LocalizationProvider.Get("PPAccept");
            MixpanelCheckboxText.Text = LocalizationProvider.Get("MixpanelAccept");
            
            // Keeps only the language part of the culture name, e.g. "en-US" becomes "en"; a name
            // without a hyphen is used whole.
            var cultureParts = System.Globalization.CultureInfo.CurrentCulture.Name.Split(new char[] { '-' }, 2);
            var language = cultureParts[0];

            // Replaces the document loaded just above.
            textRange.Load(LocalizationProvider.GetNewPP(PPRegionManager.GetCategory(regionCode).ToString(), language), DataFormats.Rtf);

            // Hidden keeps the checkbox's layout space, unlike Collapsed.
            PPAcceptance.Visibility = PPRegionManager.DisplayConsentCheckbox(regionCategory) ? Visibility.Visible : Visibility.Hidden;
            MixpanelAcceptance.Visibility = PPRegionManager.DisplayMixpanelCheckbox(regionCategory) ? Visibility.Visible : Visibility.Hidden;

            MixpanelAcceptance.IsChecked = PPRegionManager.DefaultMixpanelCheckboxState(regionCategory);
            MixpanelAcceptance.IsChecked = mvm.MixpanelAcceptance;
            PPAccepted = PPAcceptance.IsChecked ?? false;
            
            MixpanelAccepted = MixpanelAcceptance.IsChecked ?? false;

            mvm.NextText = PPRegionManager.NextButtonText(regionCode);

            regionCategory = PPRegionManager.GetCategory(regionCode);

            //Region Check
            if (regionCategory == PPRegionManager.RegionCategory.JP)
            {
                MixpanelAcceptance.IsChecked = true;
                MixpanelAccepted = true;
  

            }
            else if (regionCategory == PPRegionManager.RegionCategory.EU)
            {
                PPAccepted = true;
         
            }
            
            // Recomputed after the overrides so that, e.g. for EU, Next is enabled even though no
            // checkbox was clicked.
            if (RequireMixpanelAccepted)
            {
                mvm.NextEnabled = PPAccepted && MixpanelAccepted;
                mvm.MixpanelAcceptance = MixpanelAccepted;
               

            }
            else
            {
                mvm.NextEnabled = PPAccepted;
                mvm.MixpanelAcceptance = MixpanelAccepted;
             
            }
            
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        /// <summary>
        /// The MixpanelAcceptance choice travels to the progress page as the string "1" when
        /// accepted and "0" otherwise.
        /// </summary>
        public IInstallerPane Next()
        {
            
            if (MixpanelAccepted){
                return new InstallProgressControl("1");
            }
            else {
                return new InstallProgressControl("0");
            }

        }

        public IInstallerPane Prev()
        {
            // A fresh EULA page is built each time; only this page's static fields remember its
            // state.
            return new EULAControl();
        }
    }
}
