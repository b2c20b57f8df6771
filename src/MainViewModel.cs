/*
 * Drives the WPF wizard of a WiX Burn bootstrapper application. Initialize builds the single
 * instance, which hooks engine events, and then starts detection. The detection handlers fill
 * RelatedProducts and relatedMsiInstalled, and OnDetectComplete weighs them with the launch action
 * to choose the first pane and open MainView, or to start a silent uninstall. Panes advance
 * through CurrentView, whose setter swaps the bound UIContent. BeginInstallation and
 * BeginUninstallation call Plan, OnPlanComplete calls Apply when planning succeeded, and
 * OnApplyComplete stores the status and completes the progress bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System.IO;
using File = System.IO.File;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Cryptography;
using Microsoft.Deployment.WindowsInstaller;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by Initialize; Instance throws until Initialize has run, so nothing may call
        /// Instance earlier.
        /// </summary>
        static MainViewModel instance;

        /// <summary>
        /// Native MSI lookup used once in OnDetectComplete to turn an upgrade code into an
        /// installed product code; a return value of 0 means a product was found and written to the
        /// buffer.
        /// </summary>
        [DllImport("msi.dll")]
        static extern uint MsiEnumRelatedProducts(string lpUpgradeCode, uint dwReserved, uint iProductIndex, StringBuilder lpProductBuf);

        public static MainViewModel Instance()
        {
            if (instance == null)
            {
                throw new NullReferenceException("MainViewModel::Instance() was called before MainViewModel::Initialize()");
            }
            return instance;
        }

        IInstallerPane currentView;
        /// <summary>
        /// The pane currently shown. The setter fills the uiContent field directly, not the
        /// UIContent property, so it raises both notifications itself before forcing a layout pass.
        /// A null value fails at AsUserControl; NextExecute and BackExecute throw their own message
        /// before that can happen.
        /// </summary>
        public IInstallerPane CurrentView
        {
            get { return currentView; }
            set 
            { 
                currentView = value;
                uiContent = currentView.AsUserControl();

                RaisePropertyChanged("CurrentView");
                RaisePropertyChanged("UIContent");
                UIContent.UpdateLayout();
            }
        }

        /// <summary>
        /// Set once by the private constructor; all handlers below reach the engine through it.
        /// </summary>
        public static BootstrapperApplication Bootstrapper { get; private set; }
        /// <summary>
        /// Replaced by each MainView that OnDetectComplete opens.
        /// </summary>
        public static Window mainWindow;

        /// <summary>
        /// Maps a lowercased related-bundle code to its detected version. OnDetectPackage may add
        /// an entry with an empty key that holds this bundle's own version. OnDetectComplete and
        /// OnPlanRelatedBundle read the map after detection.
        /// </summary>
        internal Dictionary<string, Version> RelatedProducts = new Dictionary<string, Version>();

        /// <summary>
        /// True when a maintenance action ran with Display None or Embedded; OnApplyComplete then
        /// shuts down with no pane shown.
        /// </summary>
        internal bool IsSilent;

        /// <summary>
        /// Status of the last apply, handed to the engine as the exit code.
        /// </summary>
        internal int ApplyStatus;


        /// <summary>
        /// Cache and execute percentages, each 0 to 100; progress shows their average unless the
        /// engine's overall Progress event sets it directly.
        /// </summary>
        private int cacheProgress;
        private int executeProgress;
        private int progress;

        /// <summary>
        /// Set by OnDetectRelatedMsiPackage; together with an empty RelatedProducts it makes
        /// OnDetectComplete remove an older MSI product.
        /// </summary>
        private bool relatedMsiInstalled = false;

        private bool nextVisible;
        private bool nextEnabled;
        private bool mixpanelAcceptance;
        private bool defaultCheckState;
        private bool backVisible;
        private bool backEnabled;
        /// <summary>
        /// Placeholders only; Initialize replaces both with localized strings.
        /// </summary>
        private string nextText = "Cancel";
        private string exitText = "Cancel";
        private bool exitEnabled;
        private bool isThinking;

        private ContentControl uiContent;
        private RelayCommand nextCommand;
        private RelayCommand backCommand;
        private RelayCommand exitCommand;

        /// <summary>
        /// Private so that Initialize is the only way in. Every handler is subscribed here, before
        /// Initialize calls Detect, so no detection event can arrive unhandled.
        /// </summary>
        MainViewModel(BootstrapperApplication bootstrapper)
        {
            IsThinking = false;
            Bootstrapper = bootstrapper;
            Bootstrapper.DetectComplete += OnDetectComplete;
            Bootstrapper.DetectUpdateComplete += OnDetectUpdateComplete;
            Bootstrapper.ApplyComplete += OnApplyComplete;
            Bootstrapper.PlanComplete += OnPlanComplete;

            Bootstrapper.DetectRelatedBundle += OnDetectRelatedBundle;
            Bootstrapper.PlanRelatedBundle += OnPlanRelatedBundle;

            Bootstrapper.DetectRelatedMsiPackage += OnDetectRelatedMsiPackage;

            Bootstrapper.DetectPackageComplete += OnDetectPackage;

            // Averages both phases, e.g. cache 100 and execute 40 give (100 + 40) / 2 = 70.
            Bootstrapper.CacheAcquireProgress += (object sender, CacheAcquireProgressEventArgs args) =>
            {
                cacheProgress = args.OverallPercentage;
                Progress = (cacheProgress + executeProgress) / 2;
            };

            Bootstrapper.ExecuteProgress += (object sender, ExecuteProgressEventArgs args) =>
            {
                executeProgress = args.OverallPercentage;
                Progress = (cacheProgress + executeProgress) / 2;
            };

            // The overall event bypasses the average; whichever of the three events fired last
            // decides the bar.
            Bootstrapper.Progress += (object sender, ProgressEventArgs args) =>
            {
                Progress = args.OverallPercentage;
            };
        }

        /// <summary>
        /// The order matters: the instance and its handlers must exist and localization must load
        /// before the button texts are read and Detect is started.
        /// </summary>
        public static void Initialize(BootstrapperApplication bootstrapper)
        {
            instance = new MainViewModel(bootstrapper);
            LocalizationProvider.Initialize();
            instance.NextText = LocalizationProvider.Get("WixUINext");
            instance.ExitText = LocalizationProvider.Get("WixUICancel");
            instance.ExitEnabled = true;
            Bootstrapper.Engine.Log(LogLevel.Standard, string.Format("Requested Action: '{0}'", Bootstrapper.Command.Action));
            // Detection results come back through the handlers below and end in OnDetectComplete.
            Bootstrapper.Engine.Detect();
        }

        /// <summary>
        /// Runs when detection ends. It settles the effective action, and for Install it removes a
        /// stray related MSI and compares related versions; for maintenance actions it uninstalls
        /// silently or shows the uninstall pane. Any UI work goes through
        /// InstallerMain.BootstrapperDispatcher.Invoke.
        /// </summary>
        internal void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            List<String> CodesToRemove = new List<string>();
            LaunchAction action = Bootstrapper.Command.Action;
            // Exact, case-sensitive match on the arguments; /INSTALL is checked first, so it wins
            // if both flags are given.
            if (Bootstrapper.Command.GetCommandLineArgs().Contains("/INSTALL"))
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, "Got install override flag");
                action = LaunchAction.Install;
            }
            else if (Bootstrapper.Command.GetCommandLineArgs().Contains("/UNINSTALL"))
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, "Got uninstall override flag");
                action = LaunchAction.Uninstall;
            }

            Bootstrapper.Engine.Log(LogLevel.Standard, string.Format("Bootstrapper Command:\n\tDisplay: {0}\n\tOther: [{1}]", Bootstrapper.Command.Display, String.Join(", ", Bootstrapper.Command.GetCommandLineArgs())));
            switch (action)
            {
                // Shows the help text, stops the dispatcher and ends the process with exit code 0;
                // no window is opened.
                case LaunchAction.Help:
                    InstallerMain.BootstrapperDispatcher.Invoke(() =>
                    {
                        MessageBox.Show(InstallerMain.HelpText);
                        InstallerMain.BootstrapperDispatcher.InvokeShutdown();
                        System.Environment.Exit(0);
                    });
                    break;
                case LaunchAction.Install:
                    Bootstrapper.Engine.Log(LogLevel.Standard, "test11");
                    // Runs only when an MSI was detected as related but detection found neither a
                    // related bundle nor MainPackage.
                    if(relatedMsiInstalled && RelatedProducts.Count == 0)
                    {
                        Bootstrapper.Engine.Log(LogLevel.Standard, "Related msi installed.");
                        string upgradeCode = "";
                        string locProductName = LocalizationProvider.ProductName;
                        // The product name is matched case-insensitively in the order browse,
                        // edit, prepare; a name containing both "browse" and "prepare" takes the
                        // first code. If none matches, upgradeCode stays empty.
                        if(locProductName.ToLower().Contains("browse"))
                        {
                            upgradeCode = "{298C7676-BA34-4FCF-97B2-0F2EA893EF14}";
                        }
                        else if (locProductName.ToLower().Contains("edit"))
                        {
                            upgradeCode = "{9B039E0D-77FF-4F78-9682-E25DEE95E19C}";
                        }
                        else if (locProductName.ToLower().Contains("prepare"))
                        {
                            upgradeCode = "{D487A040-DDB0-46CE-845E-EB6D46DA40A6}";
                        }

                        StringBuilder productCode = new StringBuilder(1024);
                        // Index 0 asks for the first product registered under the upgrade code,
                        // and its product code is written into the 1024-character buffer. Zero
                        // means one was found; with no product, or no code, nothing is removed.
                        if (MsiEnumRelatedProducts(upgradeCode, 0, 0, productCode) == 0)
                        {
                            // msiexec is started with the runas verb so it can elevate;
                            // WaitForExit blocks until removal ends, so the wizard opens only
                            // afterwards.
                            using (Process process = new Process
                            {
                                StartInfo =
                                {
                                    FileName = "msiexec",
                                    WorkingDirectory = Path.GetTempPath(),
                                    Arguments = " /uninstall " + productCode.ToString(),
                                    Verb = "runas",
                                }
                            })
                            {
                                try
                                {
                                    process.Start();
                                    process.WaitForExit();
                                }
                                catch (System.ComponentModel.Win32Exception ex)
                                {
                                    // msiexec did not start, as when the user declines elevation;
                                    // the wizard is shown all the same.
                                    Bootstrapper.Engine.Log(LogLevel.Error, "Could not remove the related msi: " + ex.Message);
                                }
                            }
                        }
                    }

                    // Up to three passes over the map: newer than this bundle, then equal, then
                    // older. Each pass runs only if the earlier ones found nothing.
                    if (RelatedProducts.Count > 0)
                    {
                        Bootstrapper.Engine.Log(LogLevel.Standard, "Related products exists.");
                        bool greater = false;
                        bool less = false;
                        bool same = false;
                        foreach (KeyValuePair<String, Version> kvp in RelatedProducts)
                        {
                            // The empty-key entry is skipped here; it holds this bundle's own
                            // version and could never be newer anyway.
                            if (!string.IsNullOrEmpty(kvp.Key) && kvp.Value > Bootstrapper.Engine.VersionVariables["WixBundleVersion"])
                            {
                                greater = true;
                            }
                        }

                        if (!greater)
                        {
                            foreach (KeyValuePair<String, Version> kvp in RelatedProducts)
                            {
                                // This pass includes the empty-key entry, so a present MainPackage
                                // marks the version as the same. Example: bundle 2.0 with {a: 1.5,
                                // "": 2.0} gives same, and the uninstall pane is shown.
                                if (kvp.Value == Bootstrapper.Engine.VersionVariables["WixBundleVersion"])
                                {
                                    same = true;
                                }
                            }
                        }

                        // Only reached when nothing is newer or equal. Example: bundle 2.0 with
                        // {a: 1.5} sets less and opens WelcomeControl.
                        if(!greater && !same)
                        {
                            foreach (KeyValuePair<String, Version> kvp in RelatedProducts)
                            {
                                if (!string.IsNullOrEmpty(kvp.Key) && kvp.Value < Bootstrapper.Engine.VersionVariables["WixBundleVersion"])
                                {
                                    if (!CodesToRemove.Contains(kvp.Key))
                                    {
                                        CodesToRemove.Add(kvp.Key);
                                    }
                                    less = true;
                                }
                            }
                        }

                        Bootstrapper.Engine.Log(LogLevel.Standard, e.Status.ToString());
                        // A newer product is installed: CannotInstallControl is shown, with the
                        // Next text taken from the VerifyReadyDlgRemove string.
                        if (greater)
                        {
                            Bootstrapper.Engine.Log(LogLevel.Standard, "New version already installed.");
                            InstallerMain.BootstrapperDispatcher.Invoke(() =>
                            {
                                NextText = LocalizationProvider.Get("VerifyReadyDlgRemove");
                                CurrentView = new CannotInstallControl();
                                CurrentView.Awake();

                                // Each branch sets CurrentView before creating MainView so the
                                // content exists when the window binds to this view model. Closing
                                // the window stops the dispatcher.
                                MainView view = new MainView();
                                mainWindow = view;
                                view.DataContext = this;
                                view.Closed += (object _sender, EventArgs _e) => { InstallerMain.BootstrapperDispatcher.InvokeShutdown(); };
                                view.Show();
                            });
                        }
                        else if (same)
                        {
                            Bootstrapper.Engine.Log(LogLevel.Standard, "Same version installed, display removing current version dialog.");
                            InstallerMain.BootstrapperDispatcher.Invoke(() =>
                            {
                                // An uninstall may report no cache progress. Seeding the cache
                                // half at 100 lets execute 100 reach (100 + 100) / 2 = 100 rather
                                // than 50.
                                cacheProgress = 100;
                                CurrentView = new UninstallWelcomeControl();
                                CurrentView.Awake();

                                MainView view = new MainView();
                                mainWindow = view;
                                view.DataContext = this;
                                view.Closed += (object _sender, EventArgs _e) => { InstallerMain.BootstrapperDispatcher.InvokeShutdown(); };
                                view.Show();
                            });
                        }
                        else if(less)
                        {
                            Bootstrapper.Engine.Log(LogLevel.Standard, "Old version installed. Starting version up.");
                            InstallerMain.BootstrapperDispatcher.Invoke(() =>
                            {
                                CurrentView = new WelcomeControl();
                                CurrentView.Awake();

                                MainView view = new MainView();
                                mainWindow = view;
                                view.DataContext = this;
                                view.Closed += (object _sender, EventArgs _e) => { InstallerMain.BootstrapperDispatcher.InvokeShutdown(); };
                                view.Show();
                            });
                        }
                    }
                    else
                    {
                        InstallerMain.BootstrapperDispatcher.Invoke(() =>
                        {
                            CurrentView = new WelcomeControl();
                            CurrentView.Awake();

                            MainView view = new MainView();
                            mainWindow = view;
                            view.DataContext = this;
                            view.Closed += (object _sender, EventArgs _e) => { InstallerMain.BootstrapperDispatcher.InvokeShutdown(); };
                            view.Show();
                        });
                    }

                    break;
                // All five actions share one path, and each ends in an uninstall plan or the
                // uninstall welcome pane.
                case LaunchAction.Uninstall:
                case LaunchAction.Modify:
                case LaunchAction.Repair:
                case LaunchAction.UpdateReplace:
                case LaunchAction.UpdateReplaceEmbedded:
                    if(Bootstrapper.Command.Display == Display.None || Bootstrapper.Command.Display == Display.Embedded)
                    {
                        //Don't show UI for silent installs!
                        InstallerMain.BootstrapperDispatcher.Invoke(() =>
                        {
                            Bootstrapper.Engine.Log(LogLevel.Standard, "Received silent uninstall switch");
                            Instance().BeginUninstallation();
                        });
                        // Read by OnApplyComplete to exit without waiting for the user.
                        IsSilent = true;
                    }
                    else
                    {
                        InstallerMain.BootstrapperDispatcher.Invoke(() =>
                        {
                            cacheProgress = 100;
                            CurrentView = new UninstallWelcomeControl();
                            CurrentView.Awake();

                            MainView view = new MainView();
                            mainWindow = view;
                            view.DataContext = this;
                            view.Closed += (object _sender, EventArgs _e) => { InstallerMain.BootstrapperDispatcher.InvokeShutdown(); };
                            view.Show();
                        });
                    }
                    break;

                default:
                    // Reached by any other action, such as Layout; the exception leaves detection
                    // completion.
                    throw new InvalidOperationException(String.Format("LaunchAction {0} was not any supported value", Bootstrapper.Command.Action));
            }
        }

        /// <summary>
        /// Keys are lowercased so that OnPlanRelatedBundle finds them whatever case the engine
        /// reports. Each call logs every version collected so far.
        /// </summary>
        internal void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "Detected related bundle: " + e.ProductCode + "," + e.Version);
            RelatedProducts.Add(e.ProductCode.ToLower(), e.Version);
            foreach (KeyValuePair<String, Version> kvp in RelatedProducts)
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, kvp.Value.ToString());
            }
        }

        /// <summary>
        /// For a related bundle that detection recorded at a version no newer than this bundle, the
        /// bundle id is removed through MSI as a product code, uppercased, with MSI UI silenced.
        /// Example: against 2.0, 1.5 and 2.0 are removed and 2.1 is left. Errors from the removal
        /// are dropped, and any other error is logged.
        /// </summary>
        internal void OnPlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            try
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, string.Format("Got Related Bundle: [{0}]{1}/{2} (Current bundle: {3})", e.Result, e.BundleId, e.State, Bootstrapper.Engine.VersionVariables["WixBundleVersion"]));
                if (RelatedProducts.ContainsKey(e.BundleId.ToLower()))
                {
                    Version RelatedBundleVersion = RelatedProducts[e.BundleId.ToLower()];
                    Bootstrapper.Engine.Log(LogLevel.Standard, string.Format("... which was detected with version {0}.", RelatedBundleVersion));
                    if (RelatedBundleVersion <= Bootstrapper.Engine.VersionVariables["WixBundleVersion"])
                    {
                        try
                        {
                            Installer.SetInternalUI(InstallUIOptions.Silent);
                            Installer.ConfigureProduct(e.BundleId.ToUpper(), 0, InstallState.Absent, "");
                        }
                        catch(Exception) { }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Bootstrapper.Engine.Log(LogLevel.Error, String.Format("Exception occurred when processing related bundle '{0}': {1}", e.BundleId, ex));
            }
        }

        /// <summary>
        /// Package ids are compared case-insensitively. Only a present MainPackage adds the entry.
        /// </summary>
        private void OnDetectPackage(object sender, DetectPackageCompleteEventArgs e)
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "Detected package: " + e.PackageId);
            if (e.PackageId.ToLower().Equals("MainPackage".ToLower()) && e.State == PackageState.Present)
            {
                //old products that didn't have the registration data do not show up in the
                //related bundle detection and we get into a bad case when installing a product
                //that's already present but that is later than the one we're upgrading.
                RelatedProducts.Add("", Bootstrapper.Engine.VersionVariables["WixBundleVersion"]);
            }
        }

        /// <summary>
        /// Records only that a related MSI exists; its code and version are just logged.
        /// </summary>
        private void OnDetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "Detected related msi package: " + e.ProductCode + " , " + e.Version);
            relatedMsiInstalled = true;
        }

        /// <summary>
        /// Only logs; update detection changes no state.
        /// </summary>
        private void OnDetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e)
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "Detect update completed.");
        }

        /// <summary>
        /// Silently removes a fixed list of product codes, ignoring ArgumentException. It then
        /// writes the given content to a userLogActive file in one or two per-product folders under
        /// the local application data folder. Last it plans the install, which continues in
        /// OnPlanComplete.
        /// </summary>
        internal void BeginInstallation(String MixpanelFileContent)
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "Beginning Installation. Acceptance status: '" + MixpanelFileContent + "'");
            List<string> CodesToRemove = new List<string>();

            CodesToRemove.Add("{90638853-83E2-44C3-8FC6-D9C03A76CEC7}");
            //UNINSTALL PRIOR CONFIGURE MODULES
            foreach (var code in CodesToRemove)
            {
                try
                {
                    Installer.SetInternalUI(InstallUIOptions.Silent);
                    Installer.ConfigureProduct(code, 0, InstallState.Absent, "");
                }
                catch (ArgumentException) { }
            }

            // the finished Mixpanel File content should be available in the MixpanelFileContent argument, so going to save it to disk
            string product = LocalizationProvider.Get("Error9");

            // The folder name comes from the localized Error9 string, with a trailing version-like
            // word dropped. Example: "Foo Bar 2.1" has its last space at 7 and its last dot at 9,
            // giving "Foo Bar". "Foo Bar" has no dot (-1), so it is kept whole.
            int lastSpace = product.LastIndexOf(" ");
            string appName;
            if (product.LastIndexOf(".") > lastSpace && lastSpace != -1)
            {
                appName = product.Substring(0, lastSpace);
            }
            else
            {
                appName = product;
            }
            string BP = "Catalyst Browse Prepare Suite";
            string PS = "Catalyst Production Suite";

            // The first suite name writes the file to two product folders and the second suite
            // name to two others; any other name writes one folder named appName. Each path goes
            // from the roaming ApplicationData folder up to its sibling Local folder, and
            // GetFullPath resolves the "..".
            if(string.Compare(appName, BP) == 0 )
            {
                //Browse
                string recvSettingsPath = Path.GetFullPath(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"..\Local\Sony\Catalyst Browse\", "userLogActive"));
                FileInfo recvInfo = new FileInfo(recvSettingsPath);
                // The folders are created before File.Open because opening a file fails if its
                // directory does not exist.
                recvInfo.Directory.Parent.Create();
                recvInfo.Directory.Create();
                //WriteAllText creates a file, writes the specified string to the file, and then closes the file.
                using (FileStream fileStreamP = File.Open(recvSettingsPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    char[] updatedMixpanelFileContent = MixpanelFileContent.ToCharArray();
                    fileStreamP.Write(Encoding.UTF8.GetBytes(updatedMixpanelFileContent), 0, updatedMixpanelFileContent.Length);
                }

                string recvSettingsPath2 = Path.GetFullPath(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"..\Local\Sony\Catalyst Prepare\", "userLogActive"));
                FileInfo recvInfo2 = new FileInfo(recvSettingsPath2);
                recvInfo2.Directory.Parent.Create();
                recvInfo2.Directory.Create();
                //WriteAllText creates a file, writes the specified string to the file, and then closes the file.
                using (FileStream fileStreamP = File.Open(recvSettingsPath2, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    char[] updatedMixpanelFileContent = MixpanelFileContent.ToCharArray();
                    fileStreamP.Write(Encoding.UTF8.GetBytes(updatedMixpanelFileContent), 0, updatedMixpanelFileContent.Length);
                }

            }
            else if(string.Compare(appName, PS) == 0)
            {
                //Prepare
                string recvSettingsPath2 = Path.GetFullPath(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"..\Local\Sony\Catalyst Prepare\", "userLogActive"));
                FileInfo recvInfo2 = new FileInfo(recvSettingsPath2);
                recvInfo2.Directory.Parent.Create();
                recvInfo2.Directory.Create();
                //WriteAllText creates a file, writes the specified string to the file, and then closes the file.
                using (FileStream fileStreamP = File.Open(recvSettingsPath2, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    char[] updatedMixpanelFileContent = MixpanelFileContent.ToCharArray();
                    fileStreamP.Write(Encoding.UTF8.GetBytes(updatedMixpanelFileContent), 0, updatedMixpanelFileContent.Length);
                }

                //Edit
                string recvSettingsPath3 = Path.GetFullPath(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"..\Local\Sony\Catalyst Edit\", "userLogActive"));
                FileInfo recvInfo3 = new FileInfo(recvSettingsPath3);
                recvInfo3.Directory.Parent.Create();
                recvInfo3.Directory.Create();
                //WriteAllText creates a file, writes the specified string to the file, and then closes the file.
                using (FileStream fileStreamP = File.Open(recvSettingsPath3, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    char[] updatedMixpanelFileContent = MixpanelFileContent.ToCharArray();
                    fileStreamP.Write(Encoding.UTF8.GetBytes(updatedMixpanelFileContent), 0, updatedMixpanelFileContent.Length);
                }
            }
            else
            {
                // Fallback for any other product name; appName becomes a folder under the local
                // vendor folder.
                string userLogActive = Path.GetFullPath(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"..\Local\Sony\" + appName, "userLogActive"));

                FileInfo mixpanelFileInfo = new FileInfo(userLogActive);
                mixpanelFileInfo.Directory.Parent.Create();
                mixpanelFileInfo.Directory.Create();

                using (FileStream fileStreamP = File.Open(userLogActive, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    char[] updatedMixpanelFileContent = MixpanelFileContent.ToCharArray();
                    fileStreamP.Write(Encoding.UTF8.GetBytes(updatedMixpanelFileContent), 0, updatedMixpanelFileContent.Length);
                }
            }

            Bootstrapper.Engine.Log(LogLevel.Standard, "Saved privacy policy data");


            Bootstrapper.Engine.Log(LogLevel.Standard, "Sending install signal");
            // Planning continues in OnPlanComplete, which applies only if planning succeeded.
            Bootstrapper.Engine.Plan(LaunchAction.Install);
        }

        /// <summary>
        /// Used by the silent maintenance path in OnDetectComplete; planning then continues in
        /// OnPlanComplete like an install.
        /// </summary>
        internal void BeginUninstallation()
        {
            Bootstrapper.Engine.Log(LogLevel.Standard, "Sending uninstall signal");
            Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
        }

        /// <summary>
        /// Stores the status for the engine's exit code. A UAC cancel switches to
        /// InstallDoneControl, the bar is forced to 100, and a silent run shuts down.
        /// </summary>
        internal void OnApplyComplete(object sender, ApplyCompleteEventArgs args)
        {
            ApplyStatus = args.Status;
            if (args.Status == -2147023294) // 0x800704C2 is ERROR_CANCELLED - this means the user clicked "No" in UAC
            {
                Bootstrapper.Engine.Log(LogLevel.Standard, @"User cancelled in UAC!");
                InstallerMain.BootstrapperDispatcher.Invoke(() => {
                        Bootstrapper.Engine.Log(LogLevel.Standard, "Sending control change to dispatcher...");
                        CurrentView = new InstallDoneControl();
                        CurrentView.Awake();
                    });
            }

            // The check skips a needless dispatcher round trip when the bar is already full.
            if (Progress != 100)
            {
                Progress = 100;
            }

            if (IsSilent)
            {
                // Without UI there is no user to press Exit, so the dispatcher is stopped here.
                ExitExecute();
            }
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                // Set from Burn's engine callbacks; raised on the UI thread, where the progress
                // panes read their bars.
                InstallerMain.BootstrapperDispatcher.Invoke(() => RaisePropertyChanged("Progress"));
            }
        }
        /// <summary>
        /// Also serves as the CanExecute of NextCommand.
        /// </summary>
        public bool NextVisible
        {
            get { return nextVisible; }
            set
            {
                nextVisible = value;
                RaisePropertyChanged("NextVisible");
            }
        }
        public bool NextEnabled
        {
            get { return nextEnabled; }
            set
            {
                nextEnabled = value;
                RaisePropertyChanged("NextEnabled");
            }
        }
        public bool MixpanelAcceptance
        {
            get { return mixpanelAcceptance; }
            set
            {
                mixpanelAcceptance = value;
                RaisePropertyChanged("MixpanelAcceptance");
            }
        }
        public bool DefaultCheckState
        {
            get { return defaultCheckState; }
            set
            {
                defaultCheckState = value;
                RaisePropertyChanged("DefaultCheckState");
            }
        }
        /// <summary>
        /// Also serves as the CanExecute of BackCommand.
        /// </summary>
        public bool BackVisible
        {
            get { return backVisible; }
            set
            {
                backVisible = value;
                RaisePropertyChanged("BackVisible");
            }
        }
        public bool BackEnabled
        {
            get { return backEnabled; }
            set
            {
                backEnabled = value;
                RaisePropertyChanged("BackEnabled");
            }
        }
        public string NextText
        {
            get { return nextText; }
            set
            {
                nextText = value;
                RaisePropertyChanged("NextText");
            }
        }
        public string ExitText
        {
            get { return exitText; }
            set
            {
                exitText = value;
                RaisePropertyChanged("ExitText");
            }
        }
        /// <summary>
        /// Bound by the view; ExitCommand itself has no CanExecute and does not read this.
        /// </summary>
        public bool ExitEnabled
        {
            get { return exitEnabled; }
            set
            {
                exitEnabled = value;
                RaisePropertyChanged("ExitEnabled");
            }
        }
        public bool IsThinking
        {
            get { return isThinking; }
            set
            {
                isThinking = value;
                RaisePropertyChanged("IsThinking");
            }
        }
        public ContentControl UIContent
        {
            get { return uiContent; }
            set
            {
                uiContent = value;
                RaisePropertyChanged("UIContent");
            }
        }

        /// <summary>
        /// A pane returning null from Next throws with a clear message rather than inside the
        /// CurrentView setter. Awake runs only after the new pane is installed and bound.
        /// </summary>
        public void NextExecute()
        {
            CurrentView = CurrentView.Next() ?? throw new NullReferenceException("Next view pane was null");
            CurrentView.Awake();
        }

        /// <summary>
        /// Mirrors NextExecute, using Prev.
        /// </summary>
        public void BackExecute()
        {
            CurrentView = CurrentView.Prev() ?? throw new NullReferenceException("Previous view pane was null");
            CurrentView.Awake();
        }

        /// <summary>
        /// Stopping the dispatcher ends the UI loop; closing MainView does the same through its
        /// Closed handler.
        /// </summary>
        public void ExitExecute()
        {
            InstallerMain.BootstrapperDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// A negative status is a failed HRESULT, and then nothing is applied; otherwise Apply runs
        /// with no parent window handle.
        /// </summary>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status >= 0)
            {
                Bootstrapper.Engine.Apply(IntPtr.Zero);
            }
        }

        /// <summary>
        /// Created on first read and reused; it can execute only while NextVisible is true.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return nextCommand ?? (nextCommand = new RelayCommand(
                    () => {
                        NextExecute(); 
                    },
                    () => { 
                        return NextVisible; 
                    }
                ));
            }
        }

        public RelayCommand BackCommand
        {
            get
            {
                return backCommand ?? (backCommand = new RelayCommand(
                    () => {
                        BackExecute();
                    },
                    () => { 
                        return BackVisible;
                    }
                ));
            }
        }

        /// <summary>
        /// No CanExecute is given, so the command is always executable.
        /// </summary>
        public RelayCommand ExitCommand
        {
            get
            {
                return exitCommand ?? (exitCommand = new RelayCommand(
                    () => { 
                        ExitExecute();
                    }
                ));
            }
        }
    }
}
