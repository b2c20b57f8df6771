/*
 * Defines the wizard page contract: preparing a page when shown, exposing its control, and
 * building neighbouring pages.
 */
using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    public interface IInstallerPane
    {
        void Awake();

        UserControl AsUserControl();

        IInstallerPane Next();

        IInstallerPane Prev();
    }
}
