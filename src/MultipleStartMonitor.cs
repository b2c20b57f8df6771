using System.Threading;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Keeps a second copy of the same setup from starting a second UI. The first copy holds a
    /// named system-wide mutex, named from the bundle's provider key, for the life of the process.
    /// </summary>
    public class MultipleStartMonitor
    {
        /// <summary>
        /// Static, so the mutex is neither released nor collected before the process ends.
        /// </summary>
        private static Mutex singleInstanceMutex;

        private readonly BootstrapperApplication bootstrapper;

        public MultipleStartMonitor(BootstrapperApplication bootstrapper)
        {
            this.bootstrapper = bootstrapper;
        }

        /// <summary>
        /// Returns when this is the only copy; otherwise tells the user and ends this process with
        /// exit code 0, as the help path does.
        /// </summary>
        public void EnsureSingleInstance()
        {
            bool createdNew;
            string name = @"Global\" + bootstrapper.Engine.StringVariables["WixBundleProviderKey"];
            singleInstanceMutex = new Mutex(true, name, out createdNew);
            if (!createdNew)
            {
                bootstrapper.Engine.Log(LogLevel.Standard, string.Format("Another copy of the setup holds '{0}'. Exiting.", name));
                MessageBox.Show(LocalizationProvider.Get("SetupAlreadyRunning"));
                System.Environment.Exit(0);
            }
        }
    }
}
