/*
 * Loads the shipped translation file through TranslationControl and checks its lookups. A known id
 * comes back in the selected language, an unknown id comes back unchanged, and a file that cannot
 * be loaded leaves every id as it is. The last test also checks that each language's help file
 * name points at a file under the Help folder next to the test binaries.
 */
using System;
using System.IO;
using Xunit;
using TranslationControl = Selmetra.TORRAFEN.TranslationControl.TranslationControl;

namespace TORRAFEN.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void AKnownIdIsTranslatedIntoTheSelectedLanguageAndAnUnknownIdIsKept()
        {
            var translation = new TranslationControl();
            // The path is relative, so it resolves against the process's current directory.
            Assert.True(translation.LoadTranslation(@"Translating\Translation.xml", "GER"));
            Assert.Equal("Einstellung", translation.Translate("Setup"));

            // Changing LanguageId after loading switches the language without loading the file
            // again.
            translation.LanguageId = "FRA";
            Assert.Equal("Configuration", translation.Translate("Setup"));
            Assert.Equal("NoSuchText", translation.Translate("NoSuchText"));
        }

        [Fact]
        public void WithoutTheTranslationFileTextsStayAsTheyAre()
        {
            var translation = new TranslationControl();
            // LoadTranslation reports failure instead of throwing, and Translate then returns the
            // id itself.
            Assert.False(translation.LoadTranslation(@"Translating\Missing.xml", "GER"));
            Assert.Equal("Setup", translation.Translate("Setup"));
        }

        [Fact]
        public void EachLanguageHasTheAboutModePlaceholderAndTheManualHelpOpensIsShipped()
        {
            var translation = new TranslationControl();
            Assert.True(translation.LoadTranslation(@"Translating\Translation.xml", "ENU"));
            foreach (var language in new[] { "ENU", "FRA", "GER" })
            {
                translation.LanguageId = language;
                Assert.Contains("[mode]", translation.Translate("HelpAboutInfo"));
                // The help file name comes from the translation, so each language can name its own
                // manual.
                Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", translation.Translate("SelmetraHelp"))));
            }
        }
    }
}
