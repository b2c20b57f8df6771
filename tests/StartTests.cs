/*
 * Checks the build wiring that Burn and the pages rely on: the assembly attribute naming
 * InstallerMain, the host config naming this assembly, and the embedded CSV, license RTF and WPF
 * bitmap.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using Microsoft.VisualBasic.FileIO;
using Xunit;

namespace Sony.InstallerBootstrapper.Tests
{
    public class StartTests
    {
        private static readonly Assembly Bootstrapper = typeof(LocalizationProvider).Assembly;

        [Fact]
        public void BurnFindsInstallerMainThroughTheConfigAndTheAttribute()
        {
            // Single fails the test when the attribute is missing or repeated; the type is read
            // from metadata without constructing the attribute.
            CustomAttributeData attribute = Bootstrapper.GetCustomAttributesData()
                .Single(a => a.AttributeType.FullName == "Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplicationAttribute");
            Assert.Equal("Sony.InstallerBootstrapper.InstallerMain", ((Type)attribute.ConstructorArguments[0].Value).FullName);

            // BootstrapperCore.config must sit beside the built assembly; CodeBase is a URI, so it
            // becomes a local path before its directory is taken.
            XDocument config = XDocument.Load(Path.Combine(Path.GetDirectoryName(new Uri(Bootstrapper.CodeBase).LocalPath), "BootstrapperCore.config"));
            Assert.Equal(Bootstrapper.GetName().Name, (string)config.Root.Element("wix.bootstrapper").Element("host").Attribute("assemblyName"));
        }

        [Fact]
        public void ThePagesFindTheResourcesTheyReadByName()
        {
            using (var parser = new TextFieldParser(Bootstrapper.GetManifestResourceStream("Sony.InstallerBootstrapper.EmbeddedAssets.scheme.csv")))
            {
                parser.SetDelimiters(",");
                // An empty scheme.csv fails here, since the loop below would otherwise pass with
                // no rows.
                Assert.False(parser.EndOfData);
                while (!parser.EndOfData)
                {
                    Assert.Equal(2, parser.ReadFields().Length);
                }
            }
            Assert.NotNull(Bootstrapper.GetManifestResourceStream("Sony.InstallerBootstrapper.EmbeddedAssets.License.rtf"));

            // XAML-compiled resources live inside the g.resources stream, keyed by lowercase
            // paths, so the bitmap is looked up by key there rather than as a manifest resource.
            using (var wpfResources = new ResourceReader(Bootstrapper.GetManifestResourceStream("Sony.InstallerBootstrapper.g.resources")))
            {
                Assert.Contains("embeddedassets/dlgbmp.bmp", wpfResources.Cast<DictionaryEntry>().Select(e => (string)e.Key));
            }
        }
    }
}
