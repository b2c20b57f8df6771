/*
 * Finds installed Windows Installer products that share this bundle's upgrade code and decides
 * whether installing is allowed. Initialize reads the bundle version and product code from engine
 * variables, picks an upgrade code from the localized product name, and fills the static
 * RelatedProducts list. To do so it queries WMI for every installed product and opens each one's
 * cached package to compare its UpgradeCode property. CanPerformInstallation and
 * RemoveRelatedProducts read that list, so Initialize has to run first.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    static class MSIHelper
    {
        public static Version ProgramVersion;
        public static Guid UpgradeCode;
        public static Guid ProductCode;

        public static List<MSIMetadata> RelatedProducts;

        /// <summary>
        /// One matched installed product: its product code from WMI, its name and version from the
        /// cached package, and the WMI object it came from.
        /// </summary>
        public struct MSIMetadata
        {
            public readonly Guid ProductCode;
            public readonly string DisplayName;
            public readonly Version Version;
            public readonly ManagementObject Manager;

            public MSIMetadata(Guid productCode, string displayName, string version, ManagementObject manager)
            {
                ProductCode = productCode;
                DisplayName = displayName;
                // Version.Parse throws unless the package's ProductVersion is a dotted numeric
                // string such as 2.1.0.
                Version = Version.Parse(version);
                Manager = manager;
            }

            public override string ToString()
            {
                return "MSIMetadata { ProductCode: " + ProductCode + ", DisplayName: " + DisplayName + ", Version: " + Version + " }";
            }
        }

        internal static void Initialize(System.Windows.Controls.ProgressBar renderer = null)
        {
            ProgramVersion = MainViewModel.Bootstrapper.Engine.VersionVariables["WixBundleVersion"];
            ProductCode = Guid.Parse(MainViewModel.Bootstrapper.Engine.StringVariables["ProductCode"]);

            String GUID = "";
            var productName = LocalizationProvider.ProductName;

            // Checked in order on the lower-cased name, so the first matching keyword decides;
            // e.g. a name containing both "edit" and "prepare" takes the edit branch.
            if (productName.ToLower().Contains("browse"))
            {
                GUID = "{298C7676-BA34-4FCF-97B2-0F2EA893EF14}";
            }
            else if (productName.ToLower().Contains("edit"))
            {
                GUID = "{9B039E0D-77FF-4F78-9682-E25DEE95E19C}";
            }
            else if (productName.ToLower().Contains("prepare"))
            {
                GUID = "{D487A040-DDB0-46CE-845E-EB6D46DA40A6}";
            }

            UpgradeCode = Guid.Parse(GUID);

            // Passing the progress bar lets the lengthy scan report per-product progress on the
            // caller's control.
            RelatedProducts = EnumerateRelatedProducts(UpgradeCode, renderer);

            MainViewModel.Bootstrapper.Engine.Log(LogLevel.Verbose, "test");
            foreach(var v in RelatedProducts)
            {
                MainViewModel.Bootstrapper.Engine.Log(LogLevel.Verbose, v.Version.ToString());
            }
        }

        public static List<MSIMetadata> EnumerateRelatedProducts(Guid upgradeCode, ProgressBar renderer = null)
        {
            if (renderer != null)
            {
                // The WMI query reports no progress of its own, so the bar stays indeterminate
                // until results arrive.
                renderer.IsIndeterminate = true;
            }

            var res = new List<MSIMetadata>();

            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Product");
            var mgmtObjects = searcher.Get();

            MainViewModel.Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format("mgmtObjects.Count: {0}", mgmtObjects.Count));

            if (renderer != null)
            {
                renderer.IsIndeterminate = false;
                // One bar step per returned product, matched or not, so the bar ends exactly at
                // Maximum; e.g. 40 products give Maximum 40 and 40 increments.
                renderer.Maximum = mgmtObjects.Count;
                renderer.Value = 0d;
            }

            foreach (ManagementObject m in mgmtObjects)
            {
                // Products without a cached package, or whose package has no UpgradeCode, are
                // skipped.
                if (m != null && m["PackageCode"] != null && m["PackageCache"] != null && System.IO.File.Exists(m["PackageCache"].ToString()))
                {
                    // Opens the locally cached installer database read-only; the using block
                    // closes it before the next product is examined.
                    using (var package = new Database(m["PackageCache"].ToString(), DatabaseOpenMode.ReadOnly))
                    {
                        Guid packageUpgradeCode;
                        // Products whose UpgradeCode property is missing or not a GUID fail
                        // TryParse and are skipped like non-matching ones.
                        if (Guid.TryParse(package.ExecutePropertyQuery("UpgradeCode"), out packageUpgradeCode) && packageUpgradeCode == upgradeCode)
                        {
                            // The product code comes from WMI's IdentifyingNumber, while name and
                            // version come from the package itself.
                            res.Add(new MSIMetadata(
                                Guid.Parse(m["IdentifyingNumber"].ToString()),
                                package.ExecutePropertyQuery("ProductName"),
                                package.ExecutePropertyQuery("ProductVersion"),
                                m));
                        }
                    }
                }

                if (renderer != null)
                {
                    renderer.Value += 1;
                }
            }
            return res;
        }

        public static bool CanPerformInstallation()
        {
            foreach (var r in RelatedProducts)
            {
                // Only a strictly newer installed version blocks; e.g. bundle 2.1.0 against
                // installed 2.1.0 allows, against 2.2.0 refuses, and an empty list allows.
                if (r.Version > ProgramVersion)
                {
                    return false;
                }
            }

            return true;
        }

        public static void RemoveRelatedProducts()
        {
            // Displays the upgrade code and then each related product's name from its WMI object,
            // one message box at a time.
            MessageBox.Show("Getting Related Products " + UpgradeCode);
            foreach (var r in RelatedProducts)
            {
                MessageBox.Show(r.Manager["ProductName"].ToString());
            }

            MessageBox.Show("END Getting Related Products");
        }
    }
}
