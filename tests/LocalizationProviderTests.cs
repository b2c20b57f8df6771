/*
 * Checks that the embedded localization file loads and that a privacy-policy lookup falls back to
 * the general document.
 */
using System.IO;
using Xunit;

namespace Sony.InstallerBootstrapper.Tests
{
    public class LocalizationProviderTests
    {
        private static string Read(Stream rtf)
        {
            using (var reader = new StreamReader(rtf))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void AShippedKeyGivesItsText()
        {
            // Get reads only what Initialize has loaded, so this call must come first.
            LocalizationProvider.Initialize();

            Assert.Equal("Next", LocalizationProvider.Get("WixUINext"));
            // The upgrade code of a related MSI is chosen by a word in the product name.
            Assert.Contains("prepare", LocalizationProvider.ProductName.ToLower());
        }

        [Fact]
        public void GetNewPPGivesTheRegionDocumentAndTheGeneralOneForALanguageNotShipped()
        {
            Assert.Contains("EU region", Read(LocalizationProvider.GetNewPP("EU", "en")));
            // The test expects no "PP_EU_de.rtf" asset, so GetNewPP falls back to GetPP; the texts
            // are compared because each call opens a new stream.
            Assert.Equal(Read(LocalizationProvider.GetPP()), Read(LocalizationProvider.GetNewPP("EU", "de")));
        }
    }
}
