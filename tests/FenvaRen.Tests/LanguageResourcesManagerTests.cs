/*
 * Exercises the shared LanguageResourcesManager instance: switching to French changes its texts
 * and its menu selection, French format strings keep their placeholder, and an unknown culture
 * throws. Each test puts English back in a finally block because the instance outlives the test.
 */
using FenvaRen.DA;
using System;
using System.Linq;
using Xunit;

namespace FenvaRen.Tests
{
    public class LanguageResourcesManagerTests
    {
        [Fact]
        public void ChangingTheLanguageSwitchesTheTextsAndTheSelectedMenuEntry()
        {
            try
            {
                LanguageResourcesManager.Instance.Update(LanguageResourcesManager.Culture.fr.CultureString);

                Assert.Equal("fr", LanguageResourcesManager.Instance.GetCurrentCulture());
                Assert.Equal("Fermer", LanguageResourcesManager.Instance.Close);
                var cultures = LanguageResourcesManager.GetCultures("fr");
                // GetCultures lists the cultures in a fixed order, English first, and marks as
                // selected only the one whose string was passed.
                Assert.Equal(new[] { "Anglais", "Français" }, cultures.Select(c => c.Language));
                Assert.Equal(new[] { false, true }, cultures.Select(c => c.IsSelected));
            }
            finally
            {
                LanguageResourcesManager.Instance.Update(LanguageResourcesManager.Culture.en_US.CultureString);
            }
            Assert.Equal("Close", LanguageResourcesManager.Instance.Close);
        }

        [Fact]
        public void FrenchTextsShowTheValueFilledIn()
        {
            try
            {
                var texts = LanguageResourcesManager.Instance;
                texts.Update(LanguageResourcesManager.Culture.fr.CultureString);

                // string.Format throws on malformed braces, and Contains fails if the translation
                // lost its {0}, so each line checks that the placeholder survives.
                Assert.Contains("a&b", string.Format(texts.SearchResultFor, "a&b"));
                Assert.Contains("a&b", string.Format(texts.NoBooksWereFoundThatMatchTheSearchTerm, "a&b"));
                Assert.Contains("2.1.0", string.Format(texts.NewVersionOfZENRATORReaderIsAvailable, "2.1.0"));
            }
            finally
            {
                LanguageResourcesManager.Instance.Update(LanguageResourcesManager.Culture.en_US.CultureString);
            }
        }

        [Fact]
        public void UnknownCultureIsRefused()
        {
            try
            {
                // Assert.Throws needs the exact type, so Update must throw System.Exception
                // itself, not a subclass.
                Assert.Throws<Exception>(() => LanguageResourcesManager.Instance.Update("de-DE"));
            }
            finally
            {
                LanguageResourcesManager.Instance.Update(LanguageResourcesManager.Culture.en_US.CultureString);
            }
        }
    }
}
