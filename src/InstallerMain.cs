/*
 * Entry point the bootstrapper engine calls to run the custom installer UI. Run captures the
 * current thread's dispatcher, sets up the shared view model and a single-instance guard, then
 * blocks in the WPF dispatcher loop until that loop is shut down. Afterwards the view model's
 * ApplyStatus becomes the exit code handed to Engine.Quit; any exception on the way is shown in a
 * message box and its HResult is used instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(Sony.InstallerBootstrapper.InstallerMain))]

namespace Sony.InstallerBootstrapper
{
    public class InstallerMain : BootstrapperApplication
    {
        public static readonly string HelpText =
            "Catalyst Prepare Plugin Installer" +
            "\r\nSetup.exe /INSTALL to force installation mode." +
            "\r\nSetup.exe /UNINSTALL to force uninstallation mode.";

        /// <summary>
        /// Captured at the start of Run from the thread that then runs the message loop, and
        /// exposed statically so it is reachable without a reference to this object.
        /// </summary>
        public static System.Windows.Threading.Dispatcher BootstrapperDispatcher { get; private set; }
        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Launching custom Installer UI");

            BootstrapperDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            int exitCode;
            try
            {
                Engine.Log(LogLevel.Verbose, "Initializing UI");
                MainViewModel.Initialize(this);
                Engine.Log(LogLevel.Verbose, "Initializing Multiple Start Monitor");
                MultipleStartMonitor monitor = new MultipleStartMonitor(this);

                monitor.EnsureSingleInstance();

                System.Windows.Threading.Dispatcher.Run();
                exitCode = MainViewModel.Instance().ApplyStatus;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                exitCode = e.HResult;
            }

            // Reports the status of the last apply to the engine, or the failure of an exception
            // caught above.
            Engine.Quit(exitCode);
        }
    }
}
